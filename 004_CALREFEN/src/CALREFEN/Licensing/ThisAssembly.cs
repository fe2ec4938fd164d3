using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

[assembly: AssemblyCompany("renlarel.de")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCopyright("© renlarel.de. All rights reserved.")]
[assembly: AssemblyFileVersion("2.12.0")]
[assembly: AssemblyInformationalVersion("2.12.0-alpha.2+a8b7a1b604")]
[assembly: AssemblyProduct("CALREFEN.Licensing")]
[assembly: AssemblyTitle("CALREFEN.Licensing")]
[assembly: AssemblyVersion("2.12.0.0")]
#pragma warning disable MSBuild002 // MSBuild item ItemGroup/AssemblyAttribute doesn't specify a specific target framework.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo(@"CALREFEN.Licensing.Tests, PublicKey=0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6")]
#pragma warning restore MSBuild002 // MSBuild item ItemGroup/AssemblyAttribute doesn't specify a specific target framework.

namespace CALREFEN.Licensing
{
    [ExcludeFromCodeCoverage]
    [GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
    internal static class ThisAssembly
    {
        /// <summary>
        /// The version string used for packaging.
        /// </summary>
        /// <example>
        /// "1.2.3-beta.4+commitid"
        /// </example>
        internal const string NuGetPackageVersion = "2.12.0-alpha.2";

        /// <summary>
        /// The version string with as much detail as the Git history can offer.
        /// </summary>
        /// <example>
        /// "1.2.3-beta.4+gCommitIsh"
        /// "1.2.3-beta.4+gCommitIsh.UncommittedChanges"
        /// "1.2.3-beta.4+gCommitIsh.2019-01-05.3.PRODUCTION_OCTOPUS!So-custom~stuff"
        /// </example>
        internal const string AssemblyInformationalVersion = "2.12.0-alpha.2+a8b7a1b604";

        /// <summary>
        /// The <see cref="System.Reflection.AssemblyTitleAttribute"/> value.
        /// </summary>
        internal const string AssemblyTitle = "CALREFEN.Licensing";

        /// <summary>
        /// The <see cref="System.Version"/> of the assembly.
        /// </summary>
        /// <example>
        /// "1.2"
        /// "1.2.3"
        /// "1.2.3.4"
        /// </example>
        internal const string AssemblyVersion = "2.12.0.0";

        /// <summary>
        /// The <see cref="System.Reflection.AssemblyFileVersionAttribute"/> value.
        /// </summary>
        internal const string AssemblyFileVersion = "2.12.0";

        /// <summary>
        /// The <see cref="System.Reflection.AssemblyConfigurationAttribute"/> value.
        /// </summary>
        internal const string AssemblyConfiguration = "Release";

        /// <summary>
        /// The git commit ID that produced this assembly.
        /// </summary>
        internal const string GitCommitId = "a8b7a1b604007759b22bf5a351f3ff6cff9a0582";

        /// <summary>
        /// The date of the git commit in UTC.
        /// </summary>
        internal static readonly DateTime GitCommitDate = new DateTime(638654668240000000L, DateTimeKind.Utc);

        /// <summary>
        /// The name of the project that produced this assembly.
        /// </summary>
        internal const string AssemblyName = "CALREFEN.Licensing";

        /// <summary>
        /// The default namespace of the project that produced this assembly.
        /// </summary>
        internal const string RootNamespace = "CALREFEN.Licensing";

        /// <summary>
        /// A value indicating whether this is a prerelease build.
        /// </summary>
        internal const bool IsPrerelease = true;

        /// <summary>
        /// A value indicating whether this is a public release.
        /// </summary>
        internal const bool IsPublicRelease = true;

        /// <summary>
        /// The public key in the form "002400000480...".
        /// </summary>
        internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";

        /// <summary>
        /// The public key token in the form "oig46d2z0efh3w9v".
        /// </summary>
        internal const string PublicKeyToken = "64d76205e1e1c64c";
    }
}
