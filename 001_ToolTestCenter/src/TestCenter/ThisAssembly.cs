using System;
namespace TestCenter
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
    static partial class ThisAssembly
    {
        internal const string AssemblyConfiguration = "Release";
        internal const string AssemblyFileVersion = "1.5.4.1";
        internal const string AssemblyInformationalVersion = "1.5.4.1+8d6e16fe6e";
        internal const string AssemblyName = "TestCenter";
        internal const string AssemblyTitle = "TestCenter";
        internal const string AssemblyVersion = "1.5.0.0";
        internal static readonly System.DateTime GitCommitDate = new System.DateTime(638917170820000000, System.DateTimeKind.Utc);
        internal const string GitCommitId = "8d6e16fe6e352c205b0c787c87e08170e817a077";
        internal const bool IsPrerelease = false;
        internal const bool IsPublicRelease = false;
        internal const string NuGetPackageVersion = "1.5.4-g8d6e16fe6e";
        internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";
        internal const string PublicKeyToken = "64d76205e1e1c64c";
        internal const string RootNamespace = "TestCenter";
    }
}
