using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Runtime.Versioning;
using System.Security;

namespace CALREFEN.Common
{
	/// <summary>Defines constants that can be used within the source code.</summary>
	[ExcludeFromCodeCoverage]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
	internal static class ThisAssembly
	{
		/// <summary>The version specified in the project file.</summary>
		internal const string AssemblyInformationalVersion = "2.12.0.1+99bd2a83bf";

		/// <summary>The name of the project (AssemblyName).</summary>
		internal const string AssemblyName = "CALREFEN.Common";

		/// <summary>The configuration, such as "Debug" or "Release".</summary>
		internal const string AssemblyConfiguration = "Release";

		/// <summary>The public key of the key used to sign the assembly (as hex digits).</summary>
		internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";

		/// <summary>The public key token of the key used to sign the project as a lowercase hex string.</summary>
		internal const string PublicKeyToken = "64d76205e1e1c64c";

		/// <summary>The name of the project root namespace.</summary>
		internal const string RootNamespace = "CALREFEN.Common";

		/// <summary>The git object ID from the repo at the time this assembly was built.</summary>
		internal const string GitCommitId = "99bd2a83bf0d2352bea17e5ad997034f4b22ca8c";

		/// <summary>The timestamp of the git commit from the repo at the time this assembly was built.</summary>
		internal static readonly DateTime GitCommitDate = new DateTime(638781488760000000L, DateTimeKind.Utc);

		/// <summary>True when building an assembly to be released as an official binary; or false if it is a local build or pre-release of NuGet package. Typically set on the MSBuild command line.</summary>
		internal const bool IsPublicRelease = true;

		/// <summary>True when building a pre-release version of a NuGet package; false when building an official binary.</summary>
		internal const bool IsPrerelease = false;

		/// <summary>The major version of the assembly, typically used when strongly naming.</summary>
		internal const string AssemblyVersion = "2.12.0.0";

		/// <summary>The "file version", typically used by Windows's explorer to show the version of file.</summary>
		internal const string AssemblyFileVersion = "2.12.0.1";

		/// <summary>The title, typically used when shown to humans.</summary>
		internal const string AssemblyTitle = "CALREFEN.Common";

		/// <summary>The version of the NuGet package, if built.</summary>
		internal const string NuGetPackageVersion = "2.12.0";
	}
}
