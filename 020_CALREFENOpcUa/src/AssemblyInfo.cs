using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle("CALREFEN.Opc.UA.dll")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("CALREFEN.Opc.UA")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.

[assembly: ComVisible(false)]

[assembly: NeutralResourcesLanguage("en")]

// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly: Guid("7fb94951-a70f-42e8-804f-c84798684e55")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyVersion("2.12.0.0")]
[assembly: AssemblyFileVersion("0.9.0.0")]
[assembly: InternalsVisibleTo("CALREFEN.Diagnostics")]
[assembly: InternalsVisibleTo("Robotics.Tests")]
