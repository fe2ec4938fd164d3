using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Math.Base;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Interpolation;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// This class creates an expression wrapper to a calculation description.
    /// If for example f(g(x)) is the formula connecting a calculation input x
    /// with a calculation output variable y like: y = f(g(x)), this class
    /// creates an expression wrapper that will return y (in dependency of
    /// x etc. coming from a CalculationDescription input.
    /// </summary>
    public class FormulaCalculatorFactory
    {
        public string[] Errors { get; protected set; }

        /// <summary>
        /// Creates a new expression wrapper.
        /// </summary>
        /// <param name="calculationDescription">The calculation description containing inputs and outputs (run time and current values etc.)</param>
        /// <returns>An expression wrapper.</returns>
        public FormulaCalculatorInfo CreateFormulaCalculator(CalculationDescription calculationDescription)
        {
            if (calculationDescription == null)
            {
                throw new ArgumentNullException("calculationDescription");
            }

            if (!calculationDescription.Options.Contains("Formula") || calculationDescription.Options["Formula"].Value == null)
            {
                throw new ArgumentException("Formula not set");
            }

            // Get the formula from the end user by the options member
            string formula = calculationDescription.Options["Formula"].Value.ToString();

            Errors = null;

            // Analyze the formula enhances it with array brackets if necessary etc.
            FormulaInfo formulaInfo = FormulaInfo.GetFormulaInfo(formula);

            // Create the output list
            FormulaCalculatorInfo result = new FormulaCalculatorInfo();

            // Add all variables enhanced by FormulaInfo to the input list
            foreach (string name in formulaInfo.Variables)
            {
                result.Inputs.Add(new FormulaVariableInfo(name, ResultType.Unknown));
            }

            // Set input variable types
            foreach (FormulaVariableInfo input in result.Inputs)
            {
                InputResultDefinition def = calculationDescription.Inputs[input.Name];

                // Input should have been added
                if (def == null)
                {
                    Errors = new string[] { "Input not specified for '" + input.Name + "'" };
                    return result;
                }

                if (def.Output == null || def.Output.ResultType.Equals(ResultType.Unknown))
                {
                    Errors = new string[] { "Type not specified for input '" + input.Name + "'" };
                    return result;
                }

                input.ResultType = def.Output.ResultType;
            }

            // The formula is compiled as the value assigned to the output, so it must be one
            // expression (a closing semicolon aside): statements and anonymous functions are rejected.
            ExpressionSyntax expression = SyntaxFactory.ParseExpression(formulaInfo.Formula.TrimEnd().TrimEnd(';'));
            if (expression.GetDiagnostics().Any() || expression.DescendantNodesAndSelf().Any(x => x is StatementSyntax || x is AnonymousFunctionExpressionSyntax))
            {
                Errors = new string[] { "Formula is not a single expression." };
                return result;
            }

            // Initialize the code string with the content from the calculation description inputs
            string code = string.Empty;

            // Iterate through each input and append it's declaring code to the current code
            foreach (FormulaVariableInfo fvi in result.Inputs)
            {
                string inputCode = GetInputCode(fvi);

                if (string.IsNullOrWhiteSpace(inputCode))
                {
                    Errors = new string[] { "At least one input not specified." };
                    return result;
                }

                code += inputCode;
            }

            // Set the name of the output variable
            formulaInfo.Output = "result";

            // Start the measurement
            Stopwatch.StartNew();

            // Create the assembly (dynamic type coding for the formula wrapper).
            Assembly ass = null;
            string useCode = null;
            DynamicAssemblyCreator creator = new DynamicAssemblyCreator();

            // Start with the most preferred output type
            ResultType possibleResultType = ResultType.Unknown;
            int numberOfTries = 0;
            while (ass == null)
            {
                numberOfTries++;
                switch (numberOfTries)
                {
                    case 1:
                        possibleResultType = ResultType.Double;
                        break;
                    case 2:
                        possibleResultType = ResultType.Spectrum;
                        break;
                    default:
                        possibleResultType = ResultType.Unknown;
                        break;
                }

                if (possibleResultType == ResultType.Unknown)
                {
                    break;
                }

                FormulaVariableInfo resultVariable = new FormulaVariableInfo(formulaInfo.Output, possibleResultType);
                string outputDeclareCode = GetOutputDeclarationCode(resultVariable); // e.g. double result;
                string outputCode = GetOutputCode(resultVariable); // e.g. resultCollection.Add( input[0].CreateDoubleResult(result));

                useCode = ClassTemplateHeader + code + outputDeclareCode + "\r\n\t\t" + formulaInfo.Output + " = " +
                          formulaInfo.Formula + ";\r\n\r\n" + "\t\tResultCollection results = new ResultCollection();\r\n" +
                          outputCode + ClassTemplateFooter;
                
                if (ApplicationSettings.IsCommandLineArgSpecified(ApplicationSettings.CommandLineOptions.WriteFormulaCalculatorCodeToTemp))
                {
                    try
                    {
                        FileSystemUtility.WriteToTempFile("_code_" + possibleResultType.ToString() + ".cs", useCode);
                    }
                    catch
                    {
                    }
                }

                ass = creator.Compile(useCode, null);
            }

            if (ass == null)
            {
                if (creator.CompilerErrors != null)
                {
                    List<string> errors = new List<string>();
                    foreach (string compilerError in creator.CompilerErrors)
                    {
                        errors.Add(ReplaceUnusedNamespaces(compilerError));
                        Logger.Warning("FormulaCalculatorFactory: " + compilerError);
                    }

                    Errors = errors.ToArray();
                }

                return result;
            }

            // Create instance of the type
            IFormulaCalculator wrapper = ass.CreateInstance("FormulaCalculator") as IFormulaCalculator;

            if (wrapper == null)
            {
                return result;
            }

            // Add the output variables to the output list (so far only 1, no multiple results)
            result.Outputs.Add(new FormulaVariableInfo(formulaInfo.Output, possibleResultType));

            foreach (FormulaVariableInfo output in result.Outputs)
            {
                OutputResultDefinition def = calculationDescription.Outputs[output.Name];

                // Output should have been added
                if (def == null)
                {
                    Errors = new string[] { "Output not specified for '" + output.Name + "'" };
                    return result;
                }

                if (def.Output == null)
                {
                    Errors = new string[] { "Type not specified for output '" + output.Name + "'" };
                    return result;
                }

                if (!def.Output.ResultType.Equals(possibleResultType))
                {
                    Errors = new string[]
                        { "Wrong type specified for output '" + output.Name + "'" };
                    return result;
                }
            }

            // Tell the type the description
            wrapper.Description = calculationDescription;
            wrapper.Code = useCode;

            // Save the new instance and return
            result.Calculator = wrapper;
            return result;
        }

        private static string ReplaceUnusedNamespaces(string errorText)
        {
            return errorText.Replace(CALREFEN.Math.Base.Math.FunctionPrefix, "").Replace("CALREFEN.Common.Data.", "");
        }

        /// <summary>
        /// Gets the input code for a single input variable.
        /// </summary>
        /// <param name="variable">The input variable to get the code for.</param>
        /// <returns>The code for the input.</returns>
        private static string GetInputCode(FormulaVariableInfo variable)
        {
            // Just in case verify the input variable
            if (variable == null || string.IsNullOrWhiteSpace(variable.Name))
            {
                return null;
            }

            // Return the declaration code for the specified variable (used in the wrapper)
            switch (variable.ResultType)
            {
                case ResultType.Double:
                    return string.Format(@"		double {0} = (input[Inputs[""{0}""].Output.ResultID] as IDoubleResult).Value;
", variable.Name);
                case ResultType.Spectrum:
                    return string.Format(@"		Spectrum {0} = (input[Inputs[""{0}""].Output.ResultID] as ISpectrumResult).Value;
", variable.Name);
                case ResultType.Text:
                    return string.Format(@"		string {0} = (input[Inputs[""{0}""].Output.ResultID] as IStringResult).Value;
", variable.Name);
                default:
                    throw new NotSupportedException(string.Format("Input type '{0}' not supported.", variable.ResultType));
            }
        }

        /// <summary>
        /// Gets the output declaration code for a single output variable.
        /// </summary>
        /// <param name="variable">The output variable to get the code for.</param>
        /// <returns>The output coed for the variable.</returns>
        private static string GetOutputDeclarationCode(FormulaVariableInfo variable)
        {
            if (variable == null || string.IsNullOrWhiteSpace(variable.Name))
            {
                return null;
            }

            switch (variable.ResultType)
            {
                case ResultType.Double:
                    return string.Format(@"		double {0};
", variable.Name);
                case ResultType.Spectrum:
                    return string.Format(@"		Spectrum {0};
", variable.Name);
                case ResultType.Text:
                    return string.Format(@"		string {0};
", variable.Name);
                default:
                    throw new NotSupportedException(string.Format("Output type '{0}' not supported.", variable.ResultType));
            }
        }

        /// <summary>
        /// Gets the output code for a single output variable.
        /// </summary>
        /// <param name="variable">The output variable to get the code for.</param>
        /// <returns>The code for the output.</returns>
        private static string GetOutputCode(FormulaVariableInfo variable)
        {
            if (variable == null || string.IsNullOrWhiteSpace(variable.Name))
            {
                return null;
            }

            string requirementCode = string.Format(@"		if(Outputs[""{0}""].IsEnabled)
", variable.Name); // Check whether the requested output was generated.

            switch (variable.ResultType)
            {
                case ResultType.Double:
                    requirementCode += string.Format(@"			results.Add(input[0].CreateDoubleResult(Outputs[""{0}""].Output.Clone(), {0}));
", variable.Name);
                    return requirementCode;
                case ResultType.Spectrum:
                    requirementCode += string.Format(@"			results.Add(input[0].CreateSpectrumResult(Outputs[""{0}""].Output.Clone(), {0}));
", variable.Name);
                    return requirementCode;
                case ResultType.Text:
                    requirementCode += string.Format(@"			results.Add(input[0].CreateStringResult(Outputs[""{0}""].Output.Clone(), {0}));
", variable.Name);
                    return requirementCode;
                default:
                    throw new NotSupportedException(string.Format("Output type '{0}' not supported.", variable.ResultType));
            }
        }

        /// <summary>
        /// this constant defines the wrapper template header.
        /// </summary>
        private const string ClassTemplateHeader = @"using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.Math.Interpolation;

public class FormulaCalculator : IFormulaCalculator
{
	public CalculationDescription Description { get; set; }
	public InputResultDefinitionCollection Inputs { get { return Description.Inputs; } }
	public OutputResultDefinitionCollection Outputs { get { return Description.Outputs; } }
	public PropertyCollection Options { get { return Description.Options; } }
	public string Code { get; set; }

	public ResultCollection Calculate(ResultCollection input)
	{
";

        /// <summary>
        /// this constant defines the wrapper template footer.
        /// </summary>
        private const string ClassTemplateFooter = @"
		return results;
	}
}
";
    }
}
