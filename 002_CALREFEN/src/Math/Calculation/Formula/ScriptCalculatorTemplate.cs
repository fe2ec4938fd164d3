using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Interpolation;

namespace CALREFEN.Math.Calculation.Formula
{
    using System.Collections.Generic;
    
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ScriptCalculatorTemplate : ScriptCalculatorTemplateBase
    {
        public ScriptPartCollection SourceCodeParts { get; private set; }

        public string GetCustomCode(string partName, int indentLevel)
        {
            ScriptPart part = SourceCodeParts.FirstOrDefault(x => x.Name == partName);
            string result = "// BeginCustomCodeSection " + partName + Environment.NewLine;

            if (part != null && part.Code != null)
            {
                result += RemoveIndent(part.Code);
            }
            else
            {
                result += Environment.NewLine;
            }

            if (!result.EndsWith(Environment.NewLine))
            {
                result += Environment.NewLine;
            }

            result += "// EndCustomCodeSection " + partName;
            result = Indent(result, indentLevel);
            return result;
        }

        /// <summary>
        /// Code to unwrap the inputs and executed at the beginning of the Calculate() method.
        /// </summary>
        public string CalculateUnwrapCode { get; private set; }

        /// <summary>
        /// Code to wrap the outputs and executed at the end of the Calculate() method.
        /// </summary>
        public string CalculateWrapCode { get; private set; }

        public ScriptCalculatorTemplate(ScriptCalculation calculation)
        {
            SourceCodeParts = calculation.SourceCodeParts ?? new ScriptPartCollection();
            CalculateUnwrapCode = "";
            CalculateWrapCode = "";

            ScriptInputOrOutputCollection scriptInputs = calculation.ScriptInputs;
            ScriptInputOrOutputCollection scriptOutputs = calculation.ScriptOutputs;

            if (!calculation.GenerateValueWrapUnwrap || scriptInputs == null || scriptOutputs == null)
            {
                return;
            }

            
            // First unwrap inputs.
            for (int i = 0; i < scriptInputs.Count; i++)
            {
                CalculateUnwrapCode += "var " + scriptInputs[i].Name + " = (" + ToTypeName(scriptInputs[i].Type);
                CalculateUnwrapCode += ")inputs[" + i + "].Value;" + Environment.NewLine;
            }

            if (scriptInputs.Any())
            {
                CalculateUnwrapCode += "var metaInfoInput = inputs[0];" + Environment.NewLine;
            }

            // Then define outputs.
            foreach (ScriptInputOrOutput output in scriptOutputs)
            {
                CalculateUnwrapCode += ToTypeName(output.Type) + " " + output.Name + ";" + Environment.NewLine;
            }

            if (scriptInputs.Any())
            {
                CalculateUnwrapCode += Environment.NewLine;
            }

            CalculateUnwrapCode = Indent(CalculateUnwrapCode, 2);

            // End wrap code and create outputs.
            CalculateWrapCode = Environment.NewLine;

            if (!scriptOutputs.Any())
            {
                CalculateWrapCode += "return null;";
            }
            else
            {
                CalculateWrapCode += "return new ResultCollection" + Environment.NewLine;
                CalculateWrapCode += "{" + Environment.NewLine;

                for (int i = 0; i < scriptOutputs.Count; i++)
                {
                    if (scriptInputs.Any())
                    {
                        CalculateWrapCode += "    metaInfoInput." + ToCreateMethodName(scriptOutputs[i].Type) + "(Outputs[" + i + "].Output.Clone(), " + scriptOutputs[i].Name + ")";
                    }
                    else
                    {
                        CalculateWrapCode += "    new " + ToConstructorName(scriptOutputs[i].Type) + "(" + scriptOutputs[i].Name + ", Outputs[" + i + "].Output.Clone())";
                    }

                    CalculateWrapCode += i < scriptOutputs.Count - 1 ? "," : "";
                    CalculateWrapCode += Environment.NewLine;
                }

                CalculateWrapCode += "};";
            }

            CalculateWrapCode = Indent(CalculateWrapCode, 2) + Environment.NewLine;
        }

        private static string ToTypeName(ResultType type)
        {
            switch (type)
            {
                case ResultType.Complex:
                    return "Complex";

                case ResultType.Double:
                    return "double";

                case ResultType.Spectrum:
                    return "Spectrum";

                case ResultType.SpectrumArray:
                    return "SpectrumCollection";

                case ResultType.Text:
                    return "string";

                default:
                    throw new NotSupportedException();
            }
        }

        private static string ToCreateMethodName(ResultType type)
        {
            switch (type)
            {
                case ResultType.Complex:
                    return "CreateComplexResult";

                case ResultType.Double:
                    return "CreateDoubleResult";

                case ResultType.Spectrum:
                    return "CreateSpectrumResult";

                case ResultType.SpectrumArray:
                    return "CreateSpectrumArrayResult";

                case ResultType.Text:
                    return "CreateStringResult";

                default:
                    throw new NotSupportedException();
            }
        }

        private static string ToConstructorName(ResultType type)
        {
            switch (type)
            {
                case ResultType.Complex:
                    return "ComplexResult";

                case ResultType.Double:
                    return "DoubleResult";

                case ResultType.Spectrum:
                    return "SpectrumResult";

                case ResultType.SpectrumArray:
                    return "SpectrumArrayResult";

                case ResultType.Text:
                    return "StringResult";

                default:
                    throw new NotSupportedException();
            }
        }

        private static string Indent(string code, int indentLevel)
        {
            string indent = new string(' ', indentLevel * 4);
            string[] lines = code.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return string.Join(Environment.NewLine, lines.Select(x => indent + x));
        }

        private static string RemoveIndent(string code)
        {
            string[] lines = code.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            if (lines.Length == 0)
            {
                return code;
            }

            int indent = lines.Min(x => x.Length - x.TrimStart(new char[] { ' ' }).Length);

            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = lines[i].Substring(indent);
            }

            return string.Join(Environment.NewLine, lines);
        }
        
                public void Update()
                {
                    string generatedSourceCode = TransformText();

                    SourceCodeParts = new ScriptPartCollection();
                    string[] sourceCodeLines = generatedSourceCode.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    List<string> partLines = new List<string>();

                    foreach (string line in sourceCodeLines)
                    {
                        if (line.Contains("// BeginCustomCodeSection ") && partLines.Any())
                        {
                            AddPart(partLines, null, true, 0);
                        }
                        else if (line.Contains("// EndCustomCodeSection "))
                        {
                            AddPart(partLines, line.Substring(line.IndexOf("// EndCustomCodeSection ", StringComparison.Ordinal) + "// EndCustomCodeSection ".Length), false, 0);
                        }
                        else
                        {
                            partLines.Add(line.Replace("\t", "    "));
                        }
                    }

                    if (partLines.Any())
                    {
                        AddPart(partLines, null, true, 0);
                    }
                }
        
        private void AddPart(List<string> partLines, string name, bool isReadOnly, int indent)
        {
            SourceCodeParts.Add(new ScriptPart(name, isReadOnly, string.Join(Environment.NewLine, partLines), indent));
            partLines.Clear();
        }

        public virtual string TransformText()
        {
            
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\n\r\nusing OS" +
                    "IS.Common.Data;\r\nusing CALREFEN.Math.Calculation;\r\nusing CALREFEN.Math.Interpolation;" +
                    "\r\n\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(GetCustomCode("Usings", 0)));
            this.Write("\r\n\r\npublic class ScriptCalculator : CALREFEN.Math.Calculation.Formula.IScriptCalculator\r\n{\r\n" +
                    "    public OutputResultDefinitionCollection Outputs { get; private set; }\r\n\r\n" +
                    "    public bool IsInitialized { get; private set; }\r\n\r\n" +
                    "    public void Init(OutputResultDefinitionCollection outputs)\r\n    {\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(GetCustomCode("Init", 2)));
            this.Write("\r\n\r\n        Outputs = outputs;\r\n        IsInitialized = true;\r\n    }\r\n\r\n" +
                    "    public void DeInit()\r\n    {\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(GetCustomCode("DeInit", 2)));
            this.Write("\r\n\r\n        IsInitialized = false;\r\n    }\r\n\r\n    public ResultCollection Calculate(Re" +
                    "sultCollection inputs)\r\n    {\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(CalculateUnwrapCode));
            this.Write(this.ToStringHelper.ToStringWithCulture(GetCustomCode("Calculate", 2)));
            this.Write("\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(CalculateWrapCode));
            this.Write("    }\r\n\r\n");
            this.Write(this.ToStringHelper.ToStringWithCulture(GetCustomCode("Class", 1)));
            this.Write("\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
    }
}
