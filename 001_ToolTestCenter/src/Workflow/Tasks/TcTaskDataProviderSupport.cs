/*
 * Fills a task's public properties from test-spec parameters by reflection, and reads selected
 * property values back out. InitializeParameters fetches a key/value dictionary for a spec from
 * the shared data provider and caches it with the property list. Each property is then passed to
 * InitializeParameter, which picks a setter by attribute: TestSpecParam goes to the
 * array-or-scalar TrySetPropertyValue, and TestSpecParamRangeSet gets a new ParamDoubleRangeSet
 * whose items are filled one by one. Both setters turn strings into typed values through
 * ConvertStringToElementType. They share _loggedParameters, so a missing key is reported once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALREFEN.Common.Extensions;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;

namespace Tool.TestCenter.Workflow.Tasks
{
    /// <summary>
    /// TcTaskDataProviderSupport
    /// </summary>
    public abstract class TcTaskDataProviderSupport : TcCenterTaskBase
    {
        #region private members

        /// <summary>
        /// Parameter dictionary from the last InitializeParameters call, keyed "Table.Name"; null
        /// until then, or after a call with an empty spec name.
        /// </summary>
        private Dictionary <string, string> _tsParamsInCfg = null!;
        /// <summary>
        /// Public properties of the runtime type, cached so the protected InitializeParameter
        /// overload can find a property by name without reflecting again.
        /// </summary>
        private PropertyInfo[] _propInfosInClass = null!;

        #endregion private members

        #region Constructor

        protected TcTaskDataProviderSupport()
            : base()
        {
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Clears both caches first, so a call with an empty spec name leaves them null and later
        /// single-parameter calls return false.
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            _tsParamsInCfg = null !;
            _propInfosInClass = null !;

            if (string.IsNullOrEmpty(specName))
            {
                // With no spec, no property is assigned, and the result depends only on whether
                // the task is running as a developer task.
                return UsedAsDeveloperTask;
            }

            var dataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider(); 
            // Both filter arguments are null, and the whole dictionary is cached for the later
            // per-property lookups.
            _tsParamsInCfg = dataProvider.GetTestSpecParameters(specName, null, null);
            //iterate over all properties
            _propInfosInClass = GetType().GetProperties();
            foreach (var propInfoInClass in _propInfosInClass)
            {
                // -1 adds no forced length, so each array's length comes from the attribute's
                // index range and the keys present.
                InitializeParameter(_tsParamsInCfg, propInfoInClass, -1);
            }
            return true;
        }

        /// <summary>
        /// Re-initializes one property by name, matched case-insensitively, with a caller-chosen
        /// minimum array length; returns false if InitializeParameters has not cached a dictionary
        /// or no property matches.
        /// </summary>
        protected bool InitializeParameter(string paraNameInClass, int forcedArrayLength)
        {
            if (_tsParamsInCfg == null || _propInfosInClass == null)
            {
                return false;
            }

            var propInfoInClass = _propInfosInClass.FirstOrDefault(x => x.Name.Equals(paraNameInClass, StringComparison.InvariantCultureIgnoreCase));
            if (propInfoInClass == default)
            {
                return false;
            }

            InitializeParameter(_tsParamsInCfg, propInfoInClass, forcedArrayLength);
            return true;
        }

        /// <summary>
        /// A property can carry several attributes, and each recognised one triggers its own
        /// assignment; TestSpecParam and TestSpecParamRangeSet are handled independently.
        /// </summary>
        private void InitializeParameter(Dictionary<string, string> tsParamsInCfg, PropertyInfo propInfoInClass, int forcedArrayLength)
        {
            var attributes = propInfoInClass.GetCustomAttributes(false);

            // Parameters from these tables are still assigned, but missing-value warnings and
            // errors for them are not logged.
            var tableNamesIgnoredTables = new string[]
            {
                "max1",
                "maxJ",
                "min1",
                "minJ"
            };

            foreach (var attribute in attributes)
            {
                if (attribute is TestSpecParam tsParamForPropInfo)
                {
                    // logWarnErr is true only when the attribute's table matches none of the
                    // ignored names, compared case-insensitively.
                    bool logWarnErr = tableNamesIgnoredTables.All(x => string.Compare(x, tsParamForPropInfo.Table, StringComparison.InvariantCultureIgnoreCase) != 0);
                    TrySetPropertyValue(tsParamsInCfg, this, propInfoInClass, tsParamForPropInfo, UsedAsDeveloperTask, forcedArrayLength, logWarnErr);
                }

                if (attribute is TestSpecParamRangeSet tsParamForPropInfoOptRange)
                {
                    ParamDoubleRangeSet paramValue = new ParamDoubleRangeSet();
                    // The new range set is assigned to the property before its items are read, so
                    // items without a key keep their default values.
                    propInfoInClass.SetValue(this, paramValue);

                    if (propInfoInClass.PropertyType == typeof(ParamDoubleRangeSet))
                    {
                        //iterate over all properties of ParamDoubleRangeSet
                        var propInfosDoubleRangeSet = typeof(ParamDoubleRangeSet).GetProperties();
                        foreach (var prop in propInfosDoubleRangeSet)
                        {
                            var subAttributes = prop.GetCustomAttributes(false);
                            foreach (var subAttribute in subAttributes)
                            {
                                if (subAttribute is TestSpecParamRangeSetItem tsItemParam)
                                {
                                    // The key joins the item attribute's table with the range-set
                                    // attribute's name; for example, item table "min1" and range
                                    // name "U" give "min1.U".
                                    string paramName = tsItemParam.Table + "." + tsParamForPropInfoOptRange.Name;

                                    bool logWarnErr = tableNamesIgnoredTables.All(x => string.Compare(x, tsItemParam.Table, StringComparison.InvariantCultureIgnoreCase) != 0);
                                    // Developer test value is null here, so range-set items are
                                    // always read from the config dictionary.
                                    TrySetPropertyValue(tsParamsInCfg, paramValue, paramName, prop, null, UsedAsDeveloperTask, logWarnErr);
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Representation of Testcase

        /// <summary>
        /// Collects properties named root+index for index = start..end, stopping at the first name
        /// that is missing, has a type other than T, or holds null. For example, root "aT", 1..3
        /// with aT1 and aT2 set and aT3 null returns two items. Name matching is case-sensitive.
        /// </summary>
        public List<T> GetMemberValuesToList<T>(string root, int start, int end)
        {
            var retVal = new List<T>();
            var allProps = GetType().GetProperties();
            for (int index = start; index <= end; index++)
            {
                var actName = $"{root}{index}";
                var propInfo = allProps.FirstOrDefault(x => x.Name.Equals(actName));
                if (propInfo == default || propInfo.PropertyType != typeof(T))
                {
                    break;
                }

                var value = (T)propInfo.GetValue(this);
                if (value == null)
                {
                    break;
                }

                retVal.Add(value);
            }

            return retVal;
        }

        #endregion

        #region private members

        /// <summary>
        /// Converts a config string to the property's type, or to its element type for arrays. An
        /// empty or null string gives null for nullable types and 0, 0u or false otherwise. Types
        /// that are not double, int, uint or bool get the string unchanged.
        /// </summary>
        private static object? ConvertStringToElementType(string paramVal, PropertyInfo pInfo)
        {
            object? retVal;
            Type parameterType = pInfo.PropertyType;

            if (parameterType.IsArray)
            {
                parameterType = parameterType.GetElementType()!;
            }

            if (parameterType == typeof(double?) ||
                parameterType == typeof(double))
            {
                if (string.IsNullOrEmpty(paramVal))
                {
                    retVal = parameterType == typeof(double?) ? null : 0.0;
                }
                else
                {
                    // A comma is read as the decimal separator and parsing uses the invariant
                    // culture, so "1,5" and "1.5" both give 1.5.
                    retVal = Convert.ToDouble(paramVal.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    // Rounds to 15 fractional digits, with midpoint values rounded to even.
                    retVal = Math.Round((double)retVal, 15, MidpointRounding.ToEven);
                }
            }
            else if (parameterType == typeof(int?) ||
                     parameterType == typeof(int))
            {
                if (string.IsNullOrEmpty(paramVal))
                {
                    retVal = parameterType == typeof(int?) ? null : 0;
                }
                else
                {
                    retVal = Convert.ToInt32(paramVal);
                }
            }
            else if (parameterType == typeof(uint?) ||
                     parameterType == typeof(uint))
            {
                if (string.IsNullOrEmpty(paramVal))
                {
                    retVal = parameterType == typeof(uint?) ? null : 0u;
                }
                else
                {
                    retVal = Convert.ToUInt32(paramVal);
                }
            }
            
            else if (parameterType == typeof(bool?) ||
                     parameterType == typeof(bool))
            {
                if (string.IsNullOrEmpty(paramVal))
                {
                    retVal = parameterType == typeof(bool?) ? null : false;
                }
                else
                {
                    // Numeric strings map to bool by non-zero test ("0" is false, "2" is true);
                    // any other text goes to Convert.ToBoolean, which accepts "True"/"False".
                    if (int.TryParse(paramVal, out var i))
                    {
                        retVal = (i != 0);
                    }
                    else if (uint.TryParse(paramVal, out var u))
                    {
                        retVal = (u != 0);
                    }
                    else
                    {
                        retVal = Convert.ToBoolean(paramVal);
                    }
                }
            }
            else
            {
                retVal = paramVal;
            }

            return retVal;
        }

        /// <summary>
        /// Builds the key for array element index, numbered from the attribute's IndexFrom. A name
        /// with a {0} placeholder is formatted; for example "aT{0}x" with IndexFrom 1 and index 0
        /// gives "aT1x". A name with no placeholder comes back from Format unchanged, so the number
        /// is appended ("aT" gives "aT1"). The result is prefixed with "Table.".
        /// </summary>
        private static string GetCombinedKeyForArray(TestSpecParam tsParamForPropInfo, int index)
        {
            var name = string.Format(tsParamForPropInfo.Name, index + tsParamForPropInfo.IndexFrom);
            if (string.Compare(name, tsParamForPropInfo.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                name = $"{tsParamForPropInfo.Name}{index + tsParamForPropInfo.IndexFrom}";
            }

            return tsParamForPropInfo.Table + "." + name;
        }

        /// <summary>
        /// Covers every TypeCode from SByte to Decimal: the integer types, Single, Double and
        /// Decimal. A Nullable&lt;T&gt; reports TypeCode.Object, so it counts as not numeric.
        /// </summary>
        public static bool IsNumeric(Type value)
        {
            var typeCode = Type.GetTypeCode(value);
            var isNumeric = typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
            return isNumeric;
        }

        /// <summary>
        /// Now assign the values of the properties which are marked with TestSpecParam
        /// This contains arrays and multiple entries for different phonotons like "aT1-5,aT6-11,aT12-17,aT18-23".
        /// </summary>
        /// <param name="tsParamsInCfg">contains key value pairs of parameter name and value from spec testsheet</param>
        /// <param name="objOfClass">object of a TcTask derived class</param>
        /// <param name="propInfoInClass">the name of the property to set</param>
        /// <param name="tsParamForPropInfo">the attribute to lookup the parameter name in the testsheet</param>
        /// <param name="usedAsDeveloperTask">use the developer test values of the attribute</param>
        /// <param name="forcedArrLength">length of the arrays to be used. This will cut or extend the array retrieved from testsheet to meet the required length.</param>
        /// <param name="logWarnErr">log warnings and errors for missing values</param>
        /// <returns>true: all ok / false: error</returns>
        private bool TrySetPropertyValue(Dictionary<string, string> tsParamsInCfg, object objOfClass, PropertyInfo propInfoInClass, TestSpecParam tsParamForPropInfo, bool usedAsDeveloperTask, int forcedArrLength, bool logWarnErr)
        {
            object? value = null;
            Array? arrOfTypedValues = null;
            try
            {
                // Target length is the attribute's index span or the forced length, whichever is
                // larger; for example, IndexFrom 1 and IndexTo 3 with forced -1 gives 3.
                int arrayLength = Math.Max((tsParamForPropInfo.IndexTo - tsParamForPropInfo.IndexFrom) + 1, forcedArrLength);
                if ((tsParamForPropInfo.DeveloperTestValue != null) && usedAsDeveloperTask)
                {
                    // A non-negative IndexFrom marks an array property; otherwise a single value
                    // is assigned.
                    if (tsParamForPropInfo.IndexFrom >= 0)
                    {
                        var arrElementType = propInfoInClass.PropertyType.GetElementType() !;

                        if (arrayLength <= 0)
                        {
                            // If neither the index range nor the forced length gives a positive
                            // size, the developer array's own length is used, or 1 for a scalar
                            // developer value.
                            arrayLength = (tsParamForPropInfo.DeveloperTestValue as Array)?.Length ?? 1;
                        }

                        arrOfTypedValues = Array.CreateInstance(arrElementType!, arrayLength);
                        for (int i = 0; i < arrayLength; i++)
                        {
                            string? devValueString;
                            if (tsParamForPropInfo.DeveloperTestValue is Array devValues)
                            {
                                if (i < devValues.Length)
                                {
                                    devValueString = devValues.GetValue(i)?.ToString();
                                }
                                else
                                {
                                    if (logWarnErr)
                                    {
                                        var devValueKey = GetCombinedKeyForArray(tsParamForPropInfo, i);
                                        if (arrElementType.IsGenericType && arrElementType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                        {
                                            LogWarn("InitializeParameters: cannot find developer value for key=" + devValueKey);
                                        }
                                        else
                                        {
                                            LogError("InitializeParameters: cannot find developer value for key=" + devValueKey);
                                        }
                                    }

                                    // Positions beyond the developer array become null, which the
                                    // conversion turns into null, 0 or false depending on the
                                    // element type.
                                    devValueString = null;
                                }
                            }
                            else
                            {
                                // A scalar developer value is repeated into every element of the
                                // array.
                                devValueString = tsParamForPropInfo.DeveloperTestValue.ToString();
                            }

                            arrOfTypedValues.SetValue(ConvertStringToElementType(devValueString!, propInfoInClass), i);
                        }
                    }
                    else
                    {
                        value = ConvertStringToElementType(tsParamForPropInfo.DeveloperTestValue.ToString() !, propInfoInClass);
                    }
                }
                else
                {
                    string paramName = tsParamForPropInfo.Table + "." + tsParamForPropInfo.Name;

                    if (tsParamForPropInfo.IndexFrom >= 0)
                    {
                        var arrElementType = propInfoInClass.PropertyType.GetElementType()!;

                        // Create a generic List<T> to collect the values.
                        var listType = typeof(List<>);
                        var constructedListType = listType.MakeGenericType(arrElementType);
                        System.Collections.IList listOfValues = (IList)Activator.CreateInstance(constructedListType)!;

                        var actArrayLength = 0;

                        // Reads consecutive keys from index 0 and stops at the first missing or
                        // unusable key once at least arrayLength entries exist. So the array can
                        // grow past IndexTo when more keys exist, and a gap below the target
                        // length is filled with a default. For example, with length 3 and keys a1,
                        // a2 present: a3 missing is logged and filled with 0, and then missing a4
                        // ends the loop, giving length 3.
                        while (true)
                        {
                            var type = propInfoInClass.PropertyType;
                            if (type.IsArray && type.HasElementType)
                            {
                                type = type.GetElementType()!;
                            }

                            paramName = GetCombinedKeyForArray(tsParamForPropInfo, actArrayLength);

                            bool error = false;
                            if (!tsParamsInCfg.TryGetValue(paramName, out var paramValue))
                            {
                                error = true;
                            }
                            else if (string.IsNullOrEmpty(paramValue))
                            {
                                if (IsNumeric(type))
                                {
                                    // Empty values for numeric element types become the string
                                    // form of that type's default from GetDefault, so they parse
                                    // like any other value.
                                    var paramValueDefault = type.GetDefault().ToString();
                                    if (logWarnErr)
                                    {
                                        LogWarn("InitializeParameters: Use default value=" + paramValueDefault + " for key=" + paramName);
                                    }

                                    paramValue = paramValueDefault;
                                }
                                else
                                {
                                    // Empty values for non-numeric types, including nullable ones,
                                    // are treated like a missing key.
                                    error = true;
                                }
                            }

                            if (error)
                            {
                                if (actArrayLength >= arrayLength)
                                {
                                    // The lookup failed at or beyond the target length, so the
                                    // array ends here and this key is neither added nor logged.
                                    break;
                                }
                                else if (!_loggedParameters.Contains(paramName))
                                {
                                    if (logWarnErr)
                                    {
                                        // Missing elements of a nullable type are only warnings;
                                        // for other types they are errors.
                                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                                        {
                                            LogWarn("InitializeParameters: Cannot find value for key=" + paramName);
                                        }
                                        else
                                        {
                                            LogError("InitializeParameters: Cannot find value for key=" + paramName);
                                        }
                                    }

                                    _loggedParameters.Add(paramName);
                                }
                            }

                            // paramValue is null when the key was missing, and the conversion maps
                            // that to null, 0 or false.
                            listOfValues.Add(ConvertStringToElementType(paramValue!, propInfoInClass) !);
                            actArrayLength++;
                        }

                        // The List<T> is copied into a typed array so that SetValue receives the
                        // exact array type of the property.
                        arrOfTypedValues = Array.CreateInstance(arrElementType, actArrayLength);
                        listOfValues.CopyTo(arrOfTypedValues, 0);
                    }
                    else
                    {
                        if (!tsParamsInCfg.TryGetValue(paramName, out var paramValue))
                        {
                            if (!_loggedParameters.Contains(paramName))
                            {
                                var type = propInfoInClass.PropertyType;
                                if (logWarnErr)
                                {
                                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                                    {
                                        LogWarn("InitializeParameters: cannot find value for key=" + paramName);
                                    }
                                    else
                                    {
                                        LogError("InitializeParameters: cannot find value for key=" + paramName);
                                    }
                                }

                                _loggedParameters.Add(paramName);
                            }
                            // A missing scalar key leaves the property unchanged and returns
                            // false.
                            return false;
                        }

                        value = ConvertStringToElementType(paramValue, propInfoInClass);
                    }
                }

                // Exactly one of the two is set: the array on the array paths, the converted value
                // on the scalar paths.
                propInfoInClass.SetValue(objOfClass, arrOfTypedValues ?? value);

                return true;
            }
            catch (Exception)
            {
                string paramName = tsParamForPropInfo.Table + "." + tsParamForPropInfo.Name;
                var message = $"Cannot assign value={value} of parameter={paramName} to Property={propInfoInClass.Name} of PropertyType={propInfoInClass.PropertyType}";
                LogError(message);
                return false;
            }
        }

        /// <summary>
        /// Scalar setter used for range-set items, with the key already built by the caller. A
        /// non-null developer value is used only when running as a developer task; otherwise a
        /// missing key is logged once and returns false.
        /// </summary>
        private bool TrySetPropertyValue(Dictionary<string, string> tsParamsInCfg, object objOfClass, string combinedKey, PropertyInfo propInfoInClass, object? developerTestValue, bool usedAsDeveloperTask, bool logWarnErr)
        {
            string? strValue;
            if ((developerTestValue != null) && usedAsDeveloperTask)
            {
                strValue = developerTestValue.ToString();
            }
            else if (!tsParamsInCfg.TryGetValue(combinedKey, out strValue))
            {
                if (!_loggedParameters.Contains(combinedKey))
                {
                    var type = propInfoInClass.PropertyType;
                    if (logWarnErr)
                    {
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            LogWarn("InitializeParameters: cannot find value for key=" + combinedKey);
                        }
                        else
                        {
                            LogError("InitializeParameters: cannot find value for key=" + combinedKey);
                        }
                    }

                    _loggedParameters.Add(combinedKey);
                }

                return false;
            }

            try
            {
                var typedValue = ConvertStringToElementType(strValue!, propInfoInClass);
                propInfoInClass.SetValue(objOfClass, typedValue);
                return true;
            }
            catch (Exception)
            {
                var message = $"Cannot assign value={strValue} of parameter={combinedKey} to Property={propInfoInClass.Name} of PropertyType={propInfoInClass.PropertyType}";
                LogError(message);
                return false;
            }
        }
        #endregion // private members

        /// <summary>
        /// Sends "Name=value" to the callback for each property that carries a TestSpecParam
        /// attribute. Values are formatted by string interpolation, so arrays show their type name.
        /// A null callback produces no output.
        /// </summary>
        public void GetAllPropertyValues(Action<string>? valueAsString)
        {
            var props = GetType().GetProperties();
            foreach (var prop in props)
            {
                var attributes = prop.GetCustomAttributes(false);
                foreach (var attribute in attributes)
                {
                    if (attribute is TestSpecParam tsParamForPropInfo)
                    {
                        if (valueAsString != null)
                        {
                            valueAsString($"{prop.Name}={prop.GetValue(this)}");
                        }
                    }
                }
            }
        }

        #endregion // Methods
    }

}
