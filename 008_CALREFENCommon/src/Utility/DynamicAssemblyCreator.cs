/*
 * Compiles C# source text in memory with Roslyn into a DLL and loads it as an Assembly. Compile
 * parses the text and references a fixed set of runtime assemblies, this library, the CALREFEN
 * assembly and any caller-supplied paths. It then emits to a memory stream. On failure it returns
 * null and keeps the errors for CompilerErrors to read; a later failure overwrites that list, and
 * a success leaves it unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    public class DynamicAssemblyCreator
    {
        private List<Diagnostic> _compilerErrors;

        /// <summary>
        /// Null until a compile has failed; sorted by diagnostic id so the order is stable.
        /// </summary>
        public string[] CompilerErrors => _compilerErrors?.OrderBy(x => x.Id).Select(x=>x.ToString()).ToArray();

        public Assembly Compile(string sourceCode, string[] additionalReferencedAssemblyLocations = null)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(sourceCode);
            var referenceAssemblies = new List<MetadataReference>
            {
                MetadataReference.CreateFromFile(Assembly.Load("netstandard").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.Private.CoreLib").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.Collections").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.Linq").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.Runtime").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.Core").Location),
                MetadataReference.CreateFromFile(Assembly.Load("System.ObjectModel").Location),
                MetadataReference.CreateFromFile(Assembly.Load("CALREFEN").Location),
                MetadataReference.CreateFromFile(typeof(DynamicAssemblyCreator).Assembly.Location),

            };

            // A null list adds no references beyond the fixed set.
            foreach (string assemblyLocation in additionalReferencedAssemblyLocations ?? new string[0])
                referenceAssemblies.Add(MetadataReference.CreateFromFile(assemblyLocation));

            CSharpCompilation compilation = CSharpCompilation.Create(
                Path.GetRandomFileName(),
                syntaxTrees: new[] { tree },
                references: referenceAssemblies,
                options: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var ms = new MemoryStream())
            {
                EmitResult result = compilation.Emit(ms);

                if (!result.Success)
                {
                    // Only errors and warnings promoted to errors are kept; plain warnings are
                    // dropped.
                    _compilerErrors = result.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error || (x.Severity == DiagnosticSeverity.Warning && x.IsWarningAsError)).ToList();
                    return null;
                }

                ms.Seek(0, SeekOrigin.Begin);
                // The assembly is loaded from a byte copy of the emitted image, so the stream can
                // be disposed afterwards.
                return Assembly.Load(ms.ToArray());
            }
        }
    }
}
