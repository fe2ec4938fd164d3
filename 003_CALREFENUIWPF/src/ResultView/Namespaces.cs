// Namespaces of other parts that hold no class in the sources (or none these files use); the result
// view and measurement dialog files import them.
namespace CALREFEN.Common.Input
{
}

namespace CALREFEN.Messaging
{
}

namespace CALREFEN.Toolkit.Measurement
{
}

namespace CALREFEN.Toolkit.ProductInformationModel.Characteristics
{
}

namespace CALREFEN.Toolkit.ProductInformationModel.Core
{
}

namespace CALREFEN.Toolkit.Utilities
{
}

namespace CALREFEN.Messaging.ApplicationEvents
{
}
