// Namespaces that files of the first commit import but that hold none of the types they use (an
// empty namespace of a referenced assembly is not visible here); declared so those imports resolve.

namespace CALREFEN.Driver.Helpers
{
}
