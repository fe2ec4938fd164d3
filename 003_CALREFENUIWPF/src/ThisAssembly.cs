#if !SKIP_VERSION

using System;
using System.CodeDom.Compiler;
using System.Reflection;

[assembly: AssemblyTitle("CALREFEN.UI.WPF")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyFileVersion("2.12.0.1")]
[assembly: AssemblyInformationalVersion("2.12.0.1+99bd2a83bf")]
[assembly: AssemblyVersion("2.12.0.0")]
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

namespace CALREFEN.UI.WPF
{
	[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
	internal static partial class ThisAssembly
	{
		internal const string AssemblyConfiguration = "Release";
		internal const string AssemblyFileVersion = "2.12.0.1";
		internal const string AssemblyInformationalVersion = "2.12.0.1+99bd2a83bf";
		internal const string AssemblyName = "CALREFEN.UI.WPF";
		internal const string AssemblyTitle = "CALREFEN.UI.WPF";
		internal const string AssemblyVersion = "2.12.0.0";
		internal const string GitCommitId = "99bd2a83bf0d2352bea17e5ad997034f4b22ca8c";
		internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638781488760000000L, global::System.DateTimeKind.Utc);
		internal const bool IsPrerelease = false;
		internal const bool IsPublicRelease = true;
		internal const string NuGetPackageVersion = "2.12.0";
		internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";
		internal const string PublicKeyToken = "64d76205e1e1c64c";

		/// <summary>The namespace for this project.</summary>
		internal const string RootNamespace = "CALREFEN.UI.WPF";
	}
}
#endif
