using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// This wrapper class holds all relevant information about a formula taking into account
    /// that symbolic functions like cos, sin have array specific versions in the background (e.g
    /// Math.ArrayCos or the formula has to be a complete expression taking into account
    /// not every function has to be changed, but only such, the user specified w/o Math. prefix like
    /// Math.Floor etc. (that don't have an array specific version). In this case the formula
    /// 'cos(SRData/2)' will be changed to 'cos(SRData,2)' (to match the overload).
    /// Note:
    /// Only explicit "white" space conforming functions (external ones with name and parameter
    /// being white space separated like "FLOOR 2 1") won't be "array-bracket" extended.
    /// Note also:
    /// You can use names (case sensitive) after a '.' (point) to avoid getting them substituted
    /// if they are function names. For example .cos stays cos and won't transformed into cosine.
    /// This is useful if you intend to create a variable or data member that must not be changed.
    /// </summary>
    public class FormulaInfo
    {
        /// <summary>
        /// Gets the formula.
        /// </summary>
        public string Formula { get; private set; }

        /// <summary>
        /// Gets the variables.
        /// </summary>
        public string[] Variables { get; private set; }

        /// <summary>
        /// Gets/sets the output.
        /// </summary>
        public string Output { get; set; }

        /// <summary>
        /// Initializes a new instance using the specified formula and its variables.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <param name="variables">The variables.</param>
        public FormulaInfo(string formula, string[] variables)
        {
            Formula = formula;
            Variables = variables;
        }

        /// <summary>
        /// Analyzes the specified formula.
        /// </summary>
        /// <param name="formula">The formula to be analyzed.</param>
        /// <returns>The formula info with the changed formula and the found variables.</returns>
        public static FormulaInfo GetFormulaInfo(string formula)
        {
            // First remove everything that matches the string definition (quotes) to avoid changing things between quotes
            MatchCollection quotes = Regex.Matches(formula, "[\"][^\"]*[\"]");
            // Matches and Split use the same pattern, so there is always one more piece than
            // quotes. For example, 'a + "x y" * b' gives the pieces 'a + ' and ' * b' around one
            // quote. A lone unmatched quote stays in the text.
            string[] quoteSplit = Regex.Split(formula, "[\"][^\"]*[\"]");

            List<string> replacedQuotes = new List<string>();
            string formulaNoQuotes = string.Empty;
            for (int i = 0; i < quoteSplit.Length; i++)
            {
                formulaNoQuotes += quoteSplit[i];
                
                if (i < quotes.Count)
                {
                    replacedQuotes.Add(quotes[i].ToString());
                    // The placeholder $i$ contains nothing the identifier pattern matches, so
                    // quoted text is never treated as a variable or function.
                    formulaNoQuotes += ("$" + i.ToString() + "$");
                }
            }
            formula = formulaNoQuotes;

            // Now go on ...
            MatchCollection matches = Regex.Matches(formula, "(?<!(?<![A-Za-z0-9_])[0-9]+[.]?[0-9]*)[.]?[A-Za-z]{1}[A-Za-z0-9]*"); // ABc1 does match ABc but not Abc_1
            // An identifier is an optional leading '.', a letter, then letters and digits. The
            // lookbehind skips letters that directly follow a number, so "2e5" yields no name.
            // Underscore is not part of a name, so "Abc_1" yields only "Abc". Because Matches and
            // Split share the pattern, piece i is always followed by match i.
            string[] split = Regex.Split(formula, "(?<!(?<![A-Za-z0-9_])[0-9]+[.]?[0-9]*)[.]?[A-Za-z]{1}[A-Za-z0-9]*"); // Omit the matches

            // Get the list of function infos
            FunctionInfoList functionInfos = FunctionProvider.GetFunctionInfoList();

            // Go through all matches in order to extract variables (non-functions).
            List<string> variables = new List<string>();
            foreach (object match in matches)
            {
                string name = match.ToString();

                // Check whether it's an existing function
                if (functionInfos.GetFunctionFullName(name) == null && !string.IsNullOrWhiteSpace(name))
                {
                    // Check whether it is a variable starting with . (point to avoid being changed), add and continue if yes.
                    if (!name[0].Equals('.') && !variables.Contains(name))
                    {
                        // Add the new variable name to the list of found variables if it has not been added yet
                        variables.Add(name);
                    }
                }
            }

            // Create the new formula string by checking all split elements for changes
            string newFormula = string.Empty;
            for (int i = 0; i < split.Length; i++)
            {
                newFormula += split[i];

                if (i < matches.Count)
                {
                    // Add the new formula part.
                    string functionFullName = functionInfos.GetFunctionFullName(matches[i].ToString());

                    if (string.IsNullOrWhiteSpace(functionFullName))
                    {
                        // Names that are not functions keep their exact text. Function names are
                        // replaced by the full name the function list returns.
                        newFormula += matches[i]; // Add as before
                    }
                    else
                    {
                        newFormula += functionFullName; // Add the modified name
                    }
                }
            }

            // Now re-insert all the quotes again task formulaNoQuotes
            string[] quoteJoin = Regex.Split(newFormula, "[$][0-9]*[$]");
            string formulaHasQuotes = string.Empty;
            for (int i = 0; i < quoteJoin.Length; i++)
            {
                formulaHasQuotes += quoteJoin[i];

                if (i < replacedQuotes.Count)
                {
                    formulaHasQuotes += replacedQuotes[i];
                }
            }

            return new FormulaInfo(formulaHasQuotes, variables.ToArray());
        }
    }
}
