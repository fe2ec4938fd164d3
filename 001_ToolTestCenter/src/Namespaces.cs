// Namespaces that this program's files name in using directives and that hold no class of their own.
namespace CALREFEN.ExecutionManager { }
