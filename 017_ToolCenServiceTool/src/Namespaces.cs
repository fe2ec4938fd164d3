// Namespaces that files of this program name in using directives and from which they use no type.
namespace Tool.CenServiceTool.Localization { }
namespace CALREFEN.Platform.Application { }
namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.TempCtrl { }
namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Cooler { }
