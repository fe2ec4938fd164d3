// Namespaces that files of the first commit import but that hold none of the types they use (an
// empty namespace of a referenced assembly is not visible here); declared so those imports resolve.

namespace CALREFEN.ComponentModel
{
}

namespace CALREFEN.GalmeDor.Models.MeasurementEditor
{
}

namespace CALREFEN.GalmeDor.Presenters
{
}

namespace CALREFEN.UI.Model
{
}

namespace CALREFEN.UI.UIRequirements
{
}

namespace CALREFEN.UI.WPF.Extentions
{
}

namespace CALREFEN.UI.WPF.Interop
{
}

namespace CALREFEN.UI.WPF.Platform
{
}

namespace CALREFEN.UI.WPF.ViewModels.Settings
{
}

namespace CALREFEN.Windows
{
}

namespace CALREFEN.Common.Configurations
{
}

namespace CALREFEN.Common.Presentation
{
}

namespace CALREFEN.Common.UI.Constants
{
}

namespace CALREFEN.Composables.UI
{
}

namespace CALREFEN.Config
{
}

namespace CALREFEN.Driver.ValueTypes
{
}

namespace CALREFEN.Extension
{
}

namespace CALREFEN.GalmeDor.Models
{
}

namespace CALREFEN.Math.InformedMath
{
}

namespace CALREFEN.Toolkit.SystemConfigurations
{
}

namespace CALREFEN.UI.Base.MVVM
{
}

namespace CALREFEN.UI.ResultView.Interfaces
{
}

namespace CALREFEN.Units
{
}

namespace CALREFEN.Windows.Dialogs
{
}

namespace Telerik.Windows.Controls.PropertyGrid
{
}
