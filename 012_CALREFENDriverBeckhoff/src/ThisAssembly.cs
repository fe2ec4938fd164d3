namespace CALREFEN.Driver.Beckhoff {
    using System;
    
    
    /// <summary>
    /// Provides programmatic access to assembly metadata captured at compile time.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
    internal static class ThisAssembly {
        /// <summary>
        /// Gets the Git source code repository commit ID SHA-1 hash string.
        /// </summary>
        internal const string GitCommitId = "99bd2a83bf0d2352bea17e5ad997034f4b22ca8c";
        
        /// <summary>
        /// Gets the Git source code repository commit timestamp.
        /// </summary>
        internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638781488760000000L, global::System.DateTimeKind.Utc);
        
        /// <summary>
        /// Gets the name of this assembly.
        /// </summary>
        internal const string AssemblyName = "CALREFEN.Driver.Beckhoff";
        
        /// <summary>
        /// Gets the fully qualified name of this assembly.
        /// </summary>
        internal const string AssemblyTitle = "CALREFEN.Driver.Beckhoff";
        
        /// <summary>
        /// Gets the private full version string. This may match the <see cref="AssemblyInformationalVersion"/> value,
        /// but will always include all elements (major.minor.build.revision).
        /// </summary>
        internal const string AssemblyVersion = "2.12.0.0";
        
        /// <summary>
        /// Gets the full version string of this assembly.
        /// </summary>
        internal const string AssemblyFileVersion = "2.12.0.1";
        
        /// <summary>
        /// Gets the informational version of this assembly, including source revision information.
        /// </summary>
        /// <remarks>
        /// This is the value of the <see cref="global::System.Reflection.AssemblyInformationalVersionAttribute"/> on the compiled assembly.
        /// It is usually used to display in all user-visible respresentations of the assembly's version.
        /// </remarks>
        internal const string AssemblyInformationalVersion = "2.12.0.1+99bd2a83bf";
        
        /// <summary>
        /// Gets the build configuration (Debug or Release) of this assembly.
        /// </summary>
        internal const string AssemblyConfiguration =
        #if DEBUG
            "Debug"
        #else
            "Release"
        #endif
            ;
        
        /// <summary>
        /// Gets a value indicating whether this build of the assembly was built with all optimizations enabled.
        /// </summary>
        internal const bool AssemblyOptimized =
        #if DEBUG
            false
        #else
            true
        #endif
            ;
        
        /// <summary>
        /// Gets the root namespace of the project.
        /// </summary>
        internal const string RootNamespace = "CALREFEN.Driver.Beckhoff";
        
        /// <summary>
        /// Gets the version of this assembly for publicly releasable builds, or a string
        /// with wildcards if not applicable.
        /// </summary>
        internal const string NuGetPackageVersion = "2.12.0";
        
        /// <summary>
        /// Gets a value indicating whether this build has been identified as an official
        /// public release.
        /// </summary>
        internal const bool IsPublicRelease = true;
        
        /// <summary>
        /// Gets a value indicating whether this build has been identified as a pre-release.
        /// </summary>
        internal const bool IsPrerelease = false;
        
        /// <summary>
        /// Gets the public key used to sign this assembly.
        /// </summary>
        internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100e95f35153d14b61317" +
            "d9c6bdb72c8ffc2b5bf2e71a3a5061184e44f61901823e38a1f566500a21bd2b12a0add818ea4011" +
            "3c5e24555e82df156bdcb3342b37116fecf2a2916e9061431882c6a3125e00235f156e8fd3a223a7" +
            "1ea03d2e476c64b0b365015fa21dff9880b246856be5451b4acacc6d66a0b3ce1b890679bd07e6";

        /// <summary>
        /// Gets the public key token for this assembly, if it has a public key and is signed.
        /// </summary>
        /// <remarks>
        /// This token is how strong-named assemblies refer to other referenced assemblies.
        /// </remarks>
        internal const string PublicKeyToken = "64d76205e1e1c64c";
        
        /// <summary>
        /// Gets a value indicating whether this assembly is signed.
        /// </summary>
        internal const bool IsSigned = true;
    }
}
