namespace CALREFEN.GalmeDor;

using System;
using System.CodeDom.Compiler;

/// <summary>
/// Provides programmatic access to assembly metadata.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
internal static class ThisAssembly
{
    /// <summary>
    /// The version (as a string) of the assembly, as specified in the AssemblyVersionAttribute.
    /// </summary>
    internal const string AssemblyVersion = "2.12.0.0";

    /// <summary>
    /// The version (as a string) of the assembly, expressed in a way that may be different than and also consistent with <see cref="AssemblyVersion"/>.
    /// </summary>
    /// <remarks>
    /// For instance, this may include a <c>-prerelease</c> or <c>-rc.1</c> style suffix.
    /// </remarks>
    internal const string AssemblyInformationalVersion = "2.12.0.1+99bd2a83bf";

    /// <summary>
    /// The filever of the assembly, as specified in the AssemblyFileVersionAttribute.
    /// </summary>
    internal const string AssemblyFileVersion = "2.12.0.1";

    /// <summary>
    /// The configuration of the assembly, as provided in the AssemblyConfigurationAttribute.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The timestamp for the git commit.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638781488760000000L, DateTimeKind.Utc);

    /// <summary>
    /// The Git commit hash (i.e. SHA-1) that this assembly and its dependencies was built with.
    /// </summary>
    internal const string GitCommitId = "99bd2a83bf0d2352bea17e5ad997034f4b22ca8c";

    /// <summary>
    /// The name (without file extension) of the assembly.
    /// </summary>
    internal const string AssemblyName = "GalmeDor";

    /// <summary>
    /// The title of the assembly, as provided in the AssemblyTitleAttribute.
    /// </summary>
    internal const string AssemblyTitle = "GalmeDor";

    /// <summary>
    /// The root namespace of the assembly.
    /// </summary>
    internal const string RootNamespace = "CALREFEN.GalmeDor";

    /// <summary>
    /// The NuGetPackageVersion of the assembly.
    /// </summary>
    internal const string NuGetPackageVersion = "2.12.0";

    internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";
    internal const string PublicKeyToken = "64d76205e1e1c64c";
    internal const System.Boolean IsPublicRelease = true;
    internal const System.Boolean IsPrerelease = false;
}
