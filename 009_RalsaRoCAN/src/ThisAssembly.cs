[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.119.9565")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyVersion = "147.2.0.0";
    internal const string AssemblyFileVersion = "147.2.0";
    internal const string AssemblyConfiguration = "Release";
    internal const bool IsPublicRelease = true;
    internal const string GitCommitId = "7d61e20484e87b01941fd7579e2ab0abfbef35d4";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638155049490000000, System.DateTimeKind.Utc);
    internal const string AssemblyInformationalVersion = "147.2.0-alpha.21+7d61e20484";
    internal const string AssemblyTitle = "RalsaRo.CAN";
    internal const bool IsPrerelease = true;
    internal const string RootNamespace = "RalsaRo.CAN";
    internal const string AssemblyName = "RalsaRo.CAN";
    internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea40113c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a71ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";
    internal const string PublicKeyToken = "64d76205e1e1c64c";
}
