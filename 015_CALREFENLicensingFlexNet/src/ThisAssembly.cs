namespace CALREFEN.Licensing.FlexNet
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.CodeDom.Compiler;
    /// <summary>
    /// A strongly-typed description of some aspects of the project and its build.
    /// This is meant to complement `System.Reflection.Assembly` and allow access to useful info
    /// that otherwise would require reflection on the consuming side.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
    internal static class ThisAssembly
    {
        /// <summary>
        /// The public key used to sign this assembly.
        /// </summary>
        internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";

        /// <summary>
        /// The public key token of the public key that was used to sign this assembly.
        /// </summary>
        internal const string PublicKeyToken = "64d76205e1e1c64c";

        /// <summary>
        /// The version of the assembly file.
        /// </summary>
        internal const string AssemblyFileVersion = "2.12.0.1";

        /// <summary>
        /// The version of the assembly.
        /// </summary>
        internal const string AssemblyVersion = "2.12.0.0";

        /// <summary>
        /// The informational version of the assembly.
        /// </summary>
        internal const string AssemblyInformationalVersion = "2.12.0.1+99bd2a83bf";

        /// <summary>
        /// The title of the assembly.
        /// </summary>
        internal const string AssemblyTitle = "CALREFEN.Licensing.FlexNet";

        /// <summary>
        /// The name of the assembly.
        /// </summary>
        internal const string AssemblyName = "CALREFEN.Licensing.FlexNet";

        /// <summary>
        /// The configuration of the build.
        /// </summary>
        internal const string AssemblyConfiguration = "Release";

        /// <summary>
        /// The Git commit ID of the source used to build this assembly.
        /// </summary>
        internal const string GitCommitId = "99bd2a83bf0d2352bea17e5ad997034f4b22ca8c";

        /// <summary>
        /// The root namespace of the project.
        /// </summary>
        internal const string RootNamespace = "CALREFEN.Licensing.FlexNet";

        /// <summary>
        /// The <see cref="DateTime"/> of the source of the build for this assembly.
        /// </summary>
        internal static readonly DateTime GitCommitDate = new DateTime(638781488760000000, DateTimeKind.Utc);

        /// <summary>
        /// A value indicating whether the build is a prerelease (i.e. not a final release version).
        /// </summary>
        internal const bool IsPrerelease = false;

        /// <summary>
        /// A value indicating whether the build is a public release.
        /// </summary>
        internal const bool IsPublicRelease = true;

        /// <summary>
        /// The NuGet package version (e.g. SemVer) to use for this project when it is packed.
        /// </summary>
        internal const string NuGetPackageVersion = "2.12.0";
    }
}
