// Namespaces that files of the first commit import but that hold none of its classes; declared
// here so those imports resolve.

// 005's only class of this namespace (ViewItemSettingReflector) is not built yet; 003's files import it
// without using that class.
namespace CALREFEN.Platform.Windows.Toolkit.Product
{
}

// Namespaces of other parts that hold no class in the sources (or none this part's files use); 003's
// files import them.
namespace CALREFEN.Common.Entity
{
}

namespace CALREFEN.Math.Calculation.CalibrationAlgorithm
{
}

namespace CALREFEN.Math.Calculation.Source
{
}

namespace CALREFEN.Math.Calculation.ValueObject
{
}

namespace CALREFEN.Platform.Windows.UserInterface
{
}

namespace CALREFEN.Toolkit.EvaluationModel
{
}

namespace CALREFEN.Common.Exceptions
{
}

namespace CALREFEN.Common.Interfaces
{
}

namespace CALREFEN.Drawing
{
}

namespace CALREFEN.Licensing.Condition
{
}

namespace CALREFEN.Math.Calculation.Operation
{
}

namespace CALREFEN.Math.Calculation.Operation.Lowpass
{
}

namespace CALREFEN.Modules.LVDT
{
}

namespace CALREFEN.Platform.Windows.Application
{
}

namespace CALREFEN.Platform.Windows.Controllers
{
}

namespace CALREFEN.Platform.Windows.Dialog
{
}

namespace CALREFEN.Platform.Windows.Licensing
{
}

namespace CALREFEN.Toolkit.Device
{
}

namespace CALREFEN.Toolkit.Setup
{
}

namespace CALREFEN.UI.Base.CustomEvents
{
}

namespace CALREFEN.UI.Base.Extensions
{
}

namespace CALREFEN.UI.Base.MVVM
{
}

namespace CALREFEN.UI.Base.UIEnumValue
{
}

namespace CALREFEN.UI.Base.Utility
{
}

namespace CALREFEN.UI.Base.ViewModels.Controller
{
}

namespace CALREFEN.UI.Component.Generic
{
}

namespace CALREFEN.UI.Model
{
}

namespace CALREFEN.UI.Processes
{
}

namespace CALREFEN.UI.ResultView.Interfaces
{
}

namespace CALREFEN.UI.UIRequirements
{
}

namespace CALREFEN.UI.ViewModel.Generic
{
}

namespace CALREFEN.UI.ViewModel.ResultView
{
}

namespace CALREFEN.UI.WPF.Appearance.Default
{
}

namespace CALREFEN.UI.WPF.Apps.Common.MessageDialogs
{
}

namespace CALREFEN.UI.WPF.Controllers.MenuCommands
{
}

namespace CALREFEN.UI.WPF.Converters.Charting
{
}

namespace CALREFEN.UI.WPF.DrawingEngine
{
}

namespace CALREFEN.UI.WPF.Extensions.Timer
{
}

namespace CALREFEN.UI.WPF.Extentions
{
}

namespace CALREFEN.UI.WPF.Factories
{
}

namespace CALREFEN.UI.WPF.Generic
{
}

namespace CALREFEN.UI.WPF.Graph
{
}

namespace CALREFEN.UI.WPF.IO
{
}

namespace CALREFEN.UI.WPF.Interop
{
}

namespace CALREFEN.UI.WPF.LocalizedSource
{
}

namespace CALREFEN.UI.WPF.Model
{
}

namespace CALREFEN.UI.WPF.Models
{
}

namespace CALREFEN.UI.WPF.Modifiers
{
}

namespace CALREFEN.UI.WPF.Navigation
{
}

namespace CALREFEN.UI.WPF.Platform
{
}

namespace CALREFEN.UI.WPF.PropertyEditor.Mods
{
}

namespace CALREFEN.UI.WPF.Services
{
}

namespace CALREFEN.UI.WPF.Transitions
{
}

namespace CALREFEN.UI.WPF.UIDialogService.Dialogs
{
}

namespace CALREFEN.UI.WPF.Units
{
}

namespace CALREFEN.UI.WPF.Utilities
{
}

namespace CALREFEN.UI.WPF.Utility
{
}

namespace CALREFEN.UI.WPF.ViewItems.Controls
{
}

namespace CALREFEN.UI.WPF.ViewModels.MathView
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.CurveSetup
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.Main
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductMeasurementPage
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGeneric
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep.ViewType
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.Result
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.SystemSettings
{
}

namespace CALREFEN.UI.WPF.ViewModels.Pages.SystemSetup
{
}

namespace CALREFEN.UI.WPF.ViewModels.ProductGraphView
{
}

namespace CALREFEN.UI.WPF.ViewModels.SelectionListItemViewModels
{
}

namespace CALREFEN.UI.WPF.ViewModels.Settings
{
}

namespace CALREFEN.UI.WPF.ViewModels.Sidebars
{
}

namespace CALREFEN.UI.WPF.ViewModels.Theming
{
}

namespace CALREFEN.UI.WPF.Views.Control
{
}

namespace CALREFEN.UI.WPF.Views.ResultDisplay
{
}

namespace CALREFEN.UI.WPF.Views.Theming
{
}
