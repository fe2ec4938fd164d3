// Namespaces that this part's files name in using directives and that hold no class of their own.
namespace CALREFEN.Babel.Errors { }
namespace CALREFEN.Babel.Extensions { }
namespace CALREFEN.Common.Log { }
namespace CALREFEN.Common.Validation { }
namespace CALREFEN.Composables.Interfaces { }
namespace CALREFEN.Conversion { }
namespace CALREFEN.Driver.Interfaces { }
