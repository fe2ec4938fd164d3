// Namespaces that this program's files name in using directives and that hold no class of their own.
namespace CALREFEN.ExecutionManager { }
namespace CALREFEN.Common.Exceptions { }
namespace CALREFEN.Driver.Spectrometer.Centaurus.ExtensionMethods { }
namespace CALREFEN.Driver.Spectrometer.Centaurus.Frames.ContinuousLampData { }
namespace CALREFEN.Driver.Spectrometer.Frames { }
namespace CALREFEN.Driver.Spectrometer.GrassGreenGolfControl { }
namespace CALREFEN.Driver.Spectrometer.Protocols { }
namespace CALREFEN.Driver.Spectrometer.Protocols.Convert { }
namespace CALREFEN.Toolkit.ThreadBuilder { }
namespace CALREFEN.Toolkit.ThreadBuilder.Continuation { }
namespace CALREFEN.UI.Base.UIEnumValue { }
namespace CALREFEN.UI.Base.ViewModels.Controller { }
namespace CALREFEN.UI.Component.Generic { }
namespace CALREFEN.UI.ViewModel.Generic { }
namespace CALREFEN.UI.ViewModel.ResultView { }
namespace CALREFEN.UI.WPF.Graph { }
namespace CALREFEN.UI.WPF.UIDialogService.Dialogs { }
