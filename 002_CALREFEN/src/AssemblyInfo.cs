using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CALREFEN.Common;

[assembly: System.Reflection.AssemblyCompany("BRADAVEL AG")]
[assembly: System.Reflection.AssemblyConfiguration("")]
[assembly: System.Reflection.AssemblyDescription("")]
[assembly: GlobalLocalization("")]
[assembly: System.Reflection.AssemblyFileVersion("2.12.0.0")]
[assembly: System.Reflection.AssemblyInformationalVersion("2.12.0.0")]
[assembly: System.Reflection.AssemblyProduct("2.12.0.0")]
[assembly: System.Reflection.AssemblyTitle("CALREFEN")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Behaviors")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Compensations")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Devices")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.IO.Xml")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Loaders")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Math")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Measurements")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Performance")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.Repositories")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CALREFEN.Test.References")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GalmeDor")]
[assembly: System.Runtime.InteropServices.ComVisible(false)]
