/*
 * Turns a script calculation into a compiled calculator. A template regenerates the source parts
 * from the calculation, the joined source is compiled in memory, and an instance of the generated
 * ScriptCalculator type is created.
 */
using System.Reflection;
using System.IO;
using CALREFEN.Common.Utility;

namespace CALREFEN.Math.Calculation.Formula
{
    public static class ScriptCalculatorFactory
    {
        public class CreateCalculatorResult
        {
            public ScriptPartCollection SourceCodeParts { get; set; }

            public IScriptCalculator Calculator { get; set; }

            public string[] Errors { get; set; }
        }

        public static CreateCalculatorResult CreateCalculator(ScriptCalculation calculation)
        {
            ScriptCalculatorTemplate template = new ScriptCalculatorTemplate(calculation);
            template.Update();

            ScriptPartCollection sourceCodeParts = template.SourceCodeParts;
            string sourceCode = sourceCodeParts.GetSourceCode();

            // Add other assemblies only if needed
            string[] assembliesToAdd = sourceCode.Contains("OMSMapped") ? new string[] { Path.GetFullPath("PelbeVel.Core.dll") } : null;

            DynamicAssemblyCreator creator = new DynamicAssemblyCreator();
            Assembly assembly = creator.Compile(sourceCode, assembliesToAdd);

            IScriptCalculator calculator = assembly != null ? assembly.CreateInstance("ScriptCalculator") as IScriptCalculator : null;
            // Errors are set only when compilation fails; if compilation succeeds but yields no
            // usable ScriptCalculator type, both Calculator and Errors are null.
            string[] errors = assembly == null ?  creator.CompilerErrors : null;
            return new CreateCalculatorResult()
            {
                SourceCodeParts = sourceCodeParts,
                Calculator = calculator,
                Errors = errors
            };
        }
    }
}
