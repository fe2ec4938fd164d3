/*
 * Compiles C# source strings into an in-memory assembly with the CodeDOM C# provider and keeps the
 * last compiler results so callers can read the messages afterwards. Compile builds a reference
 * list from two framework names, two paths found by ResolveAssemblyPath and any extra references,
 * then compiles, returning null when the results hold errors. CompilerErrors formats whatever the
 * most recent Compile stored, so it has to be read after Compile and before the next call on the
 * same instance.
 */
using System.Linq;

namespace CALREFEN.Common.Utility
{
    public class CalrefenAssemblyCreator
    {
        /// <summary>
        /// Null until Compile reaches the compiler, and reset at the start of every Compile so a
        /// call that throws while resolving references leaves no stale results behind.
        /// </summary>
        private System.CodeDom.Compiler.CompilerResults _compilerResults;

        /// <summary>
        /// Lists every entry of the errors collection, warnings included, ordered by error number
        /// and formatted as line, column and text, e.g. "12,5: ; expected"; it is null before any
        /// compile.
        /// </summary>
        public string[] CompilerErrors => _compilerResults?.Errors?.OfType<System.CodeDom.Compiler.CompilerError>()
            .OrderBy(x => x.ErrorNumber)
            .Select(x => $"{x.Line},{x.Column}: {x.ErrorText}")
            .ToArray();

        public System.Reflection.Assembly Compile(string[] sourceCode, string[] additionalReferencedAssemblies = null)
        {
            _compilerResults = null;

            // Both ResolveAssemblyPath calls run here, so a missing netstandard.dll or
            // CALREFEN.dll throws FileNotFoundException before anything is compiled.
            var referencedAssemblies = new System.Collections.Generic.List<string>
            {
                "System.dll",
                "System.Core.dll",
                ResolveAssemblyPath("netstandard.dll"),
                ResolveAssemblyPath("CALREFEN.dll"),
            };

            if (additionalReferencedAssemblies != null && additionalReferencedAssemblies.Length > 0)
            {
                foreach (var ass in additionalReferencedAssemblies)
                {
                    // Duplicates are found by exact, case-sensitive string match, so the same file
                    // given by another path or casing is still added.
                    if (!referencedAssemblies.Contains(ass))
                    {
                        referencedAssemblies.Add(ass);
                    }
                }
            }

            var compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
            foreach (var refAsm in referencedAssemblies)
            {
                compilerParameters.ReferencedAssemblies.Add(refAsm);
            }

            //Do not generate an executable
            compilerParameters.GenerateExecutable = false;
            //Generate the assembly in memory
            compilerParameters.GenerateInMemory = true;

            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {

                _compilerResults = provider.CompileAssemblyFromSource(compilerParameters, sourceCode);
            }

            //Get any error messages from the compiler
            if (_compilerResults.Errors.HasErrors)
            {
                // The error collection also holds warnings, so only actual errors make this return
                // null.
                return null;
            }

            return _compilerResults.CompiledAssembly;
        }

        private static string ResolveAssemblyPath(string assemblyName)
        {
            // Dynamic assemblies are left out because their Location cannot be read; the rest
            // match when their file path ends with the name, ignoring case.
            var asm = System.AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(
                    x => !x.IsDynamic && x.Location.EndsWith(assemblyName,
                    System.StringComparison.InvariantCultureIgnoreCase));
            if (asm != null)
            {
                return asm.Location;
            }

            // Try to find the assembly in the entry assembly path
            var path = System.IO.Path.Combine(FileSystemUtility.GetEntryAssemblyPath(), assemblyName);
            if (System.IO.File.Exists(path))
            {
                return path;
            }

            // Try to find the assembly in the executing assemblies path
            path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), assemblyName);
            if (System.IO.File.Exists(path))
            {
                return path;
            }

            throw new System.IO.FileNotFoundException($"Could not locate assembly {assemblyName} for compilation!");
        }
    }
}
