using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    public static class ApplicationSettings
    {
        public static class CommandLineOptions
        {
            public static string UseAllCalculations = "-useAllCalculations";
            public static string WriteFormulaCalculatorCodeToTemp = "-formulaToFile";
        }

        public static class AppConfigSettingKeys
        {
            public static string CalculationInclusionList = "CalculationInclusionList";
            public static string CalculationExclusionList = "CalculationExclusionList";
            public static string LogCenCommandToFile = "LogCenCommandToFile";
            public static string LogCenCommandToTrace = "LogCenCommandToTrace";
            public static string TraceMissingBabelKeys = "TraceMissingBabelKeys";
            public static string TrendLength = "TrendLength";
        }

        public static string GetAppSetting(string key, bool suppressException = true)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] == null ? null : ConfigurationManager.AppSettings[key];
            }
            catch (Exception e)
            {
                Logger.Warning(e);
                if (!suppressException) throw;
                return null;
            }
        }

        public static List<string> GetAppSettingListSeparatedBySemicolon(string key, bool suppressException = true)
        {
            try
            {
                var items = GetAppSetting(key);
                return items == null ? null : GetSeparatedItems(items);
            }
            catch (Exception e)
            {
                Logger.Warning(e);
                if (!suppressException) throw;
                return null;
            }
        }

        public static List<string> GetSeparatedItems(string data, char separator = ';')
        {
            if (data == null)
            {
                return null; //do not throw exception for data being null.
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                return new List<string>();
            }

            var tempList = data.Split(separator);
            
            if (tempList.Length == 0)
            {
                return new List<string>();
            }

            var result = new List<string>();

            foreach (var idxItem in tempList)
            {
                var trimmed = idxItem.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    result.Add(trimmed);
                }
            }
            return result;
        }

        public static bool IsCommandLineArgSpecified(string commandLineOption)
        {
        
            try
            {
                return Environment.GetCommandLineArgs().Any(arg => arg.ToLower().Equals(commandLineOption.ToLower()));
            }
            catch (Exception e)
            {
                Logger.Warning(e);
                return false;
            }
        }

        public static bool IsDebug()
        {
            #if DEBUG
            return true;
            #else
            return false;
            #endif
        }

        public class CommandLine
        {
            
            public CommandLine(string[] Args)
            {
                Parameters = new System.Collections.Specialized.StringDictionary();
                var splitter = new System.Text.RegularExpressions.Regex(@"^-{1,2}|^/|=|:",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                
                var remover = new System.Text.RegularExpressions.Regex(@"^['""]?(.*?)['""]?$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                string parameter = null;

                // Valid parameters forms:
                // {-,/,--}param{ ,=,:}((",')value(",'))
                
                //Parse the arguments
                foreach (string idxArg in Args)
                {
                    // Look for new parameters (-,/ or --) and a possible enclosed value (=,:)
                    var parts = (idxArg.StartsWith("-") || idxArg.StartsWith("/")) ? splitter.Split(idxArg, 3) : new[] { idxArg };

                    switch (parts.Length)
                    {
                        // Found a value (for the last parameter found (space separator))
                        case 1:
                            if (parameter != null)
                            {
                                if (!Parameters.ContainsKey(parameter))
                                {
                                    parts[0] = remover.Replace(parts[0], "$1");
                                    Parameters.Add(parameter, parts[0]);
                                }
                                parameter = null;
                            }
                            // else Error: no parameter waiting for a value (skipped)
                            break;
                        // Found just a parameter
                        case 2:
                            // The last parameter is still waiting. With no value, set it to true.
                            if (parameter != null)
                            {
                                if (!Parameters.ContainsKey(parameter)) Parameters.Add(parameter, "true");
                            }
                            parameter = parts[1];
                            break;
                        // Parameter with enclosed value
                        case 3:
                            // The last parameter is still waiting. With no value, set it to true.
                            if (parameter != null)
                            {
                                if (!Parameters.ContainsKey(parameter)) Parameters.Add(parameter, "true");
                            }

                            parameter = parts[1];

                            // Remove possible enclosing characters (",')
                            if (!Parameters.ContainsKey(parameter))
                            {
                                parts[2] = remover.Replace(parts[2], "$1");
                                Parameters.Add(parameter, parts[2]);
                            }

                            parameter = null;
                            break;
                    }
                }
                // In case a parameter is still waiting
                if (parameter != null)
                {
                    if (!Parameters.ContainsKey(parameter)) Parameters.Add(parameter, "true");
                }
            }

            // Retrieve a parameter value if it exists 
            public string this[string param]
            {
                get
                {
                    return (Parameters[param]);
                }
            }
        
            private readonly System.Collections.Specialized.StringDictionary Parameters;
        }
    }
}
