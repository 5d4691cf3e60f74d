using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Solvira.PatientManager.Settings;
using Solvira.Utility;

namespace Solvira.PatientManager
{
    // GP -> GetParameter
    public static class GPv3
    {
        /// <summary>
        /// OnParameterValueChanged of GPv3. Call back Key as string.
        /// </summary>
        public static System.Action<string> OnParameterValueChanged = null;
        /// <summary>
        /// OnResultValueChanged of GPv3. Call back Key as string.
        /// </summary>
        public static System.Action<string> OnResultValueChanged = null;

        private static bool s_isInitialized = false;
        private static Dictionary<string, Parameter> s_parameters = new Dictionary<string, Parameter>();
        private static Dictionary<string, Result> s_result = new Dictionary<string, Result>();
        private static Dictionary<string, string> s_translations = new Dictionary<string, string>();

        public static long lastInitTick = 0;

        /// <summary>
        /// Retrieves a parameter from GPv3 if exists, else an exception is thrown.
        /// </summary>
        /// <typeparam name="T">Wanted type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        public static T GetValue<T>(string key)
        {
            Initialize();

            // If parameter does not exist
            if (!ExistsAsParameter(key))
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            // If parameter can't be converted as T
            Type wantedType = typeof(T);
            // GetType here returns the declared type of the entry, read from its "type" string,
            // not the runtime type of the stored value. T must match it exactly, so asking for
            // float on an "int" entry throws even though the number would convert.
            if (GetType(key) != wantedType)
                throw new InvalidTypeException("" + key + " can't be converted as " + wantedType + " from " + GetType(key));

            object finalParameter = GetParameterAsObject(key);

            // If parameter is null
            if (finalParameter == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");


            // Dispatch goes through dynamic, so the boxed value is bound to Convert at run time,
            // which returns it as is for object and otherwise calls System.Convert.ChangeType. A
            // stored long of 5 read as int therefore comes back as 5.
            dynamic value = finalParameter;
            return Convert(value, wantedType);
        }

        /// <summary>
        /// Try to get a parameter from GPv3, and return a default value if it exists (or null) 
        /// </summary>
        /// <typeparam name="T">Wanted type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="defaultValue">Value to return if parameter doesn't exist</param>
        public static T TryGetParameter<T>(string key, T defaultValue = default(T))
        {
            try
            {
                // Any failure gives defaultValue, whatever its cause: an unknown key, a type
                // mismatch, a null value or a failed conversion.
                return GetParameter<T>(key);
            }
            catch (Exception e)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Retrieves a parameter from GPv3, or default value if exists, else an exception is thrown.
        /// </summary>
        /// <typeparam name="T">Wanted type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        public static T GetParameter<T>(string key)
        {
            Initialize();

            // If parameter does not exist
            if (!ExistsAsParameter(key))
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            // If parameter can't be converted as T
            Type wantedType = typeof(T);
            if (GetType(key) != wantedType)
                throw new InvalidTypeException("" + key + " can't be converted as " + wantedType + " from " + GetType(key));

            object finalParameter = GetParameterAsObject(key);

            // For T of object the null check is skipped and the raw value is returned through a
            // cast, so a null value comes back as null and never throws.
            if (wantedType == typeof(object))
            {
                return (T)finalParameter;
            }
            // If parameter is null
            else if (finalParameter == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");

            dynamic value = finalParameter;
            return Convert(value, wantedType);
        }

        /// <summary>
        /// Retrieves a result value of GPv3, else an exception is thrown.
        /// </summary>
        /// <typeparam name="T">Type of the result value</typeparam>
        /// <param name="key">Result name</param>
        public static T GetResult<T>(string key)
        {
            Initialize();

            // If parameter does not exist
            if (!ExistsAsResult(key))
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            // If parameter can't be converted as T
            Type wantedType = typeof(T);
            if (GetType(key) != wantedType)
                throw new InvalidTypeException("" + key + " can't be converted as " + wantedType + " from " + GetType(key));

            object finalParameter = GetResultAsObject(key);

            // If parameter is null
            if (finalParameter == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");

            dynamic value = finalParameter;
            return Convert(value, wantedType);
        }

        /// <summary>
        /// Sets a specific parameter of GPv3, an exception is thrown if the parameter does not exist.
        /// </summary>
        /// <typeparam name="T">Type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="value">The value of the parameter to change</param>
        public static void SetValue<T>(string key, T value)
        {
            Initialize();

            Type wantedType = typeof(T);
            // The declared type is checked before existence, so an unknown key throws
            // InvalidParameterException from GetType rather than from the last branch below.
            if (GetType(key) != wantedType)
                throw new InvalidTypeException("" + key + " can't be converted as " + wantedType + " from " + GetType(key));

            // If parameter is null
            if (value == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");


            // A key present in both tables is written only as a parameter. This path raises the
            // change callback only inside the AsObject setter, never a second time here.
            if (ExistsAsParameter(key))
            {
                SetParameterAsObject(key, value);
            }
            else if (ExistsAsResult(key))
            {
                SetResultAsObject(key, value);
            }
            else throw new InvalidParameterException("The key " + key + " doesn't exist.");
        }

        /// <summary>
        /// Sets a specific parameter of GPv3, a debug log is called if the parameter does not exist.
        /// </summary>
        /// <typeparam name="T">Type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="value">The value of the parameter to change</param>
        public static void TrySetParameter<T>(string key, T value)
        {
            try
            {
                SetParameter(key, value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Sets a specific parameter of GPv3, an exception is thrown if the parameter does not exist.
        /// </summary>
        /// <typeparam name="T">Type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="value">The value of the parameter to change</param>
        public static void SetParameter<T>(string key, T value)
        {
            Initialize();

            Type wantedType = typeof(T);
            if (!ExistsAsParameter(key))
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            // This Parameter.GetType returns the declared type, not object.GetType. If the
            // declared type is unknown it logs an error and gives object, so only T of object will
            // match.
            Type type = s_parameters[key].GetType();

            if (wantedType != type)
                throw new InvalidTypeException($"{key} can't be converted as {wantedType} from {GetType(key)}");

            // If parameter is null
            if (value == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");

            // The setter below fires OnParameterValueChanged once, and only when the value differs.
            SetParameterAsObject(key, value);
        }

        /// <summary>
        /// Sets a specific result of GPv3, a debug log is called if the result does not exist.
        /// </summary>
        /// <typeparam name="T">Type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="value">The value of the parameter to change</param>
        public static void TrySetResult<T>(string key, T value)
        {
            try
            {
                SetResult(key, value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Sets a specific result of GPv3, an exception is thrown if the result does not exist.
        /// </summary>
        /// <typeparam name="T">Type of parameter</typeparam>
        /// <param name="key">Parameter name</param>
        /// <param name="value">The value of the parameter to change</param>
        public static void SetResult<T>(string key, T value)
        {
            Initialize();

            Type wantedType = typeof(T);
            if (!ExistsAsResult(key))
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            // Results accept only int, float, bool and object; a "string" result logs an error and
            // is treated as object.
            Type type = s_result[key].GetType();

            if (wantedType != type)
                throw new InvalidTypeException($"{key} can't be converted as {wantedType} from {GetType(key)}");

            // If parameter is null
            if (value == null && (!IsNullable<T>()))
                throw new System.NullReferenceException("" + $"Value extracted from {key} is NULL and can't be converted to {wantedType}");

            SetResultAsObject(key, value);
        }

        /// <summary>
        /// Get unity UI name for the specified key 
        /// </summary>
        public static string GetName(string key)
        {
            string name;
            if (ExistsAsParameter(key))
                name = s_parameters[key].displayName;
            else if (ExistsAsResult(key))
                name = s_result[key].displayName;
            else
                throw new InvalidParameterException("The key " + key + " doesn't exist.");

            if (string.IsNullOrEmpty(name))
                return key;

            // Display names are used as translation terms. An empty translation falls back to the
            // key instead of showing a blank label.
            if (s_translations.ContainsKey(name))
                name = s_translations[name];
            
            if(string.IsNullOrEmpty(name)) 
                return key;
            
            return name;
        }
        
        /// <summary>
        /// Get translation for the specified term, with possible format variables. Ex : GetTranslation("hello {0} !", "world") return "hello world !"
        /// </summary>
        public static string GetTranslation(string term, params object[] variables)
        {
            if (term == null)
                return "";

            // During play the files load only once. Outside play this forces a reload, so edits to
            // the files show up in the editor.
            Initialize(!Application.isPlaying);
            if (s_translations.ContainsKey(term))
            {
                // Translation files hold a literal backslash followed by n, and this line turns it
                // into a real line break. Placeholders are then replaced in order, so "hi {0}"
                // with "Ann" becomes "hi Ann". A null entry in variables throws here.
                string result = s_translations[term].Replace("\\n", "\n");
                for (int i = 0; i < variables.Length; i++)
                {
                    result = result.Replace("{" + i + "}", variables[i].ToString());
                }
                return result;
            }
            return term;
        }
        /// <summary>
        /// Try to converts value to the Units enum and return the corresponding value, or Units.Custom if the value is not in the enum
        /// </summary>
        public static Units GetUnit(string key)
        {   
            if (ExistsAsParameter(key))
                return s_parameters[key].GetUnit();
            else if (ExistsAsResult(key))
                return s_result[key].GetUnit();
            else throw new InvalidParameterException("The key " + key + " doesn't exist.");
        }
        /// <summary>
        /// Checks if the parameter exists in GPv3
        /// </summary>
        /// <param name="parameterKey">Parameter name</param>
        public static bool ExistsAsParameter(string parameterKey)
        {
            return s_parameters.ContainsKey(parameterKey);
        }

        /// <summary>
        /// Checks if the result exists in GPv3
        /// </summary>
        /// <param name="resultKey">Result name</param>
        public static bool ExistsAsResult(string resultKey)
        {
            return s_result.ContainsKey(resultKey);
        }

        /// <summary>
        /// Returns all parameter keys in GPv3
        /// </summary>
        public static List<string> GetParameterKeys()
        {
            Initialize(!Application.isPlaying);

            return s_parameters.Keys.ToList();
        }

        /// <summary>
        /// Returns all results keys in GPv3
        /// </summary>
        public static List<string> GetResultKeys()
        {
            Initialize(!Application.isPlaying);

            return s_result.Keys.ToList();
        }

        /// <summary>
        /// Returns all translation terms in GPv3
        /// </summary>
        public static List<string> GetTranslationTerms()
        {
            Initialize(!Application.isPlaying);

            return s_translations.Keys.ToList();
        }

        /// <summary>
        /// Update all parameters values from given dictionnary. Every keys not in GPv3 or with wrong type will be ignored.
        /// </summary>
        /// <param name="dictionary">Dictionnary with key/value of parameters</param>
        public static void OnReceivedParameterValues(Dictionary<string, object> dictionary)
        {
            Initialize();

            // Values arrive untyped and are stored converted to the declared type. Unknown keys and
            // values that do not convert are logged and skipped, and the remaining pairs still apply.
            foreach (KeyValuePair<string, object> pair in dictionary)
            {
                try
                {
                    SetParameterAsObject(pair.Key, Convert(pair.Value, GetType(pair.Key)));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Return Key/Value of the parameter as <string, object>
        /// </summary>
        public static KeyValuePair<string, object> GetParameterTuple(string parameterKey)
        {
            Initialize();

            // If parameter does not exist
            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");

            return new KeyValuePair<string, object>(parameterKey, s_parameters[parameterKey].value);
        }

        /// <summary>
        /// Return Key/Value of the result as <string, object>
        /// </summary>
        public static KeyValuePair<string, object> GetResultTuple(string resultKey)
        {
            Initialize();

            // If parameter does not exist
            if (!ExistsAsResult(resultKey))
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");

            return new KeyValuePair<string, object>(resultKey, s_result[resultKey].value);
        }

        /// <summary>
        /// Return a dictionnary of all Key/Value parameters as <string, object>
        /// </summary>
        public static Dictionary<string, object> GetParameterTuples()
        {
            Initialize();

            // Values are copied into a new dictionary, so callers cannot change the stored entries
            // by editing it.
            var list = s_parameters.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.value));
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (var item in list)
            {
                dict.Add(item.Key, item.Value);
            }
            return dict;
        }

        /// <summary>
        /// Get the constraints of the parameter, or null if it doesn't exist
        /// </summary>
        public static Parameter GetParameterConstraint(string key)
        {
            Initialize();

            try
            {
                return s_parameters[key];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Return a dictionnary of all Key/Constraints parameters as <string, Parameter>
        /// </summary>
        public static Dictionary<string, Parameter> GetParametersConstraints()
        {
            Initialize();
            // This returns the live table. Changes to it, or to its Parameter objects, bypass the
            // type checks and the change callbacks.
            return s_parameters;
        }

        /// <summary>
        /// Get the constraints of result
        /// </summary>
        public static Result GetResultConstraints(string key)
        {
            Initialize();
            try
            {
                return s_result[key];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Return a dictionnary of all Key/Constraints results as <string, Result>
        /// </summary>
        public static Dictionary<string, Result> GetResultsConstraints()
        {
            Initialize();
            return s_result;
        }

        /// <summary>
        /// Return a dictionnary of all Key/Value results as <string, object>
        /// </summary>
        public static Dictionary<string, object> GetResultTuples()
        {
            Initialize();

            var list = s_result.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.value));
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (var item in list)
            {
                dict.Add(item.Key, item.Value);
            }
            return dict;
        }

        /// <summary>
        /// Initializes GPv3 from files
        /// </summary>
        /// <param name="force">If true, it will overwrite data stored in memory with file data</param>
        public static void Initialize(bool force = false)
        {
            // The tick stamp keeps a second forced load within the same clock tick from reading
            // the files again.
            long time = DateTime.Now.Ticks;
            if (s_isInitialized == false || (force && lastInitTick != time))
            {
                lastInitTick = time;
                // If a file fails to load, the previous table stays in place and initialization
                // still counts as done.
                LoadParametersFromFile();
                CheckCommonParameters();
                LoadResultsFromFile();
                LoadTranslation();
                s_isInitialized = true;
            }
        }

        /// <summary>
        /// Informs whenever GPv3 is initialized correctly
        /// </summary>
        public static bool IsInitialized()
        {
            return s_isInitialized;
        }

        #region Private methods

        private static void LoadParametersFromFile()
        {
            Dictionary<string, Parameter> temp = FileLoader.ImportParametersFile();
            if (temp == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load parameters file");
                return;
            }
            s_parameters = new Dictionary<string, Parameter>(temp);
        }

        private static void LoadResultsFromFile()
        {
            Dictionary<string, Result> temp = FileLoader.ImportResultsFile();
            if (temp == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load results file");
                return;
            }
            s_result = new Dictionary<string, Result>(temp);
        }

        private static void LoadTranslation()
        {
            var translations = FileLoader.ImportTranslationFile(CommonSettings.Singleton.localization.language, true);

            Debug.Log($"Translation imported from {CommonSettings.Singleton.localization.language}");
            // A null result from the loader makes this constructor throw, which leaves
            // s_isInitialized false, so the next call tries again.
            s_translations = new Dictionary<string, string>(translations);
        }


        private static void CheckCommonParameters()
        {
            CheckCommonParameter("SESSION_DURATION");
            CheckCommonParameter("SCREEN_MODE");
        }

        private static void CheckCommonParameter(string officialName, params string[] possibleNames)
        {
            if (ExistsAsParameter(officialName))
                return;

            string key = null;
            // Keys are compared with case and spaces ignored, so "Session Duration" is caught as a
            // misspelling of SESSION_DURATION and a warning is logged.
            if ((key = s_parameters.Keys.ToList().Find(x => FormattedKey(x) == FormattedKey(officialName))) != null)
            {
                Debug.LogWarning($"<b>[GPv3]</b> Malformed parameter key {key} must be {officialName}. Please correct this mistake.");
                return;
            }
            foreach (var possibleName in possibleNames)
            {
                if ((key = s_parameters.Keys.ToList().Find(x => FormattedKey(x) == FormattedKey(possibleName))) != null)
                {
                    Debug.LogWarning($"<b>[GPv3]</b> Malformed parameter key {key} must be {officialName}. Please correct this mistake.");
                    return;
                }
            }
            if (Application.isPlaying)
                SolviraPackageDebug.LogWarning("Cannot found the parameter key " + officialName, "Please add it to the params.json file, if there is a mistake.");
        }

        private static string FormattedKey(string key)
        {
            return key.ToLowerInvariant().Replace(" ", "");
        }

        private static object GetParameterAsObject(string parameterKey)
        {
            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");

            return s_parameters[parameterKey].value;
        }

        private static void SetParameterAsObject(string parameterKey, object value)
        {
            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");

            var parameter = s_parameters[parameterKey];
            // Boxed values are compared by value, so setting an equal number raises no callback.
            if (!Equals(parameter.value, value))
            {
                parameter.value = value;
                if (GPv3.OnParameterValueChanged != null)
                    OnParameterValueChanged(parameterKey);
            }
        }

        private static object GetResultAsObject(string resultKey)
        {
            if (!ExistsAsResult(resultKey))
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");

            return s_result[resultKey].value;
        }

        private static void SetResultAsObject(string resultKey, object value)
        {
            if (!ExistsAsResult(resultKey))
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");

            var result = s_result[resultKey];

            if (!Equals(result.value, value))
            {
                result.value = value;
                if (GPv3.OnResultValueChanged != null)
                    OnResultValueChanged(resultKey);
            }
        }

        private static Type GetType(string key)
        {
            if (ExistsAsParameter(key))
                return s_parameters[key].GetType();
            else if (ExistsAsResult(key))
                return s_result[key].GetType();
            else throw new InvalidParameterException("The key " + key + " doesn't exist.");
        }

        private static object Convert(object value, Type type)
        {
            if (type == typeof(object))
                return value;
            
            return System.Convert.ChangeType(value, type);
        }

        private static bool IsNullable<T>()
        {
            Type type = typeof(T);
            // If T is a value type and is not Nullable<>
            if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                return false;

            return true;
        }
        #endregion
    }

    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Name of type
        /// </summary>
        public string type;
        /// <summary>
        /// Default value
        /// </summary>
        public object @default;
        /// <summary>
        /// Min value when construct a slider, or an unique gage.
        /// </summary>
        public float min;
        /// <summary>
        /// Max value when construct a slider, or an unique gage.
        /// </summary>
        public float max;
        /// <summary>
        /// Step (custom or fixed between 1 and 2) value when construct a slider.
        /// </summary>
        public float step = -1;
        /// <summary>
        /// Unit name. Unit enum is Units.
        /// </summary>
        public string unit;
        /// <summary>
        /// UI Name (will be Key if this attribute is null). 
        /// </summary>
        public string displayName;

        /// <summary>
        /// this is the current value, or Default if it is not modified
        /// </summary>
        private object _value = null;
        public object value
        {
            get
            {
                // A stored null falls back to @default, so a value cannot be cleared once a
                // default exists.
                return _value != null ? _value : @default;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// For string type, contains all options to put on this parameter if a dropdown is built. Key must be the result and the value must be the UI name.
        /// </summary>
        public Dictionary<string, string> options;

        /// <summary>
        /// Get type as Type
        /// </summary>
        public Type GetType()
        {
            switch (type)
            {
                case "int": return typeof(int);
                case "float": return typeof(float);
                case "bool": return typeof(bool);
                case "string": return typeof(string);
                case "object": return typeof(object);
                default:
                    // An unknown type name does not throw. It falls back to object, which lets any
                    // value through.
                    Debug.LogError("Cannot convert " + type + " to a standard C# type, please add a new option.");
                    return typeof(object);
            }
        }

        /// <summary>
        /// Try to converts unit to the Units enum and return the corresponding value, or Units.Custom if the value is not in the enum
        /// </summary>
        public Units GetUnit()
        {
            // A missing or unknown unit name gives Units.Custom.
            return EnumParser.Parse<Units>(unit, Units.Custom);
        }

        public override string ToString()
        {
            return value + " as " + type + "(" + GetType() + ")";
        }
    }

    [Serializable]
    public class Result
    {
        /// <summary>
        /// Name of type
        /// </summary>
        public string type;
        /// <summary>
        /// Default value
        /// </summary>
        public object @default;

        /// <summary>
        /// Unit name. Unit enum is Units.
        /// </summary>
        public string unit;
        /// <summary>
        /// UI Name (will be Key if this attribute is null).
        /// </summary>
        public string displayName;

        /// <summary>
        /// Get type as Type
        /// </summary>
        public Type GetType()
        {
            switch (type)
            {
                case "int": return typeof(int);
                case "float": return typeof(float);
                case "bool": return typeof(bool);
                case "object": return typeof(object);
                default:
                    Debug.LogError("Cannot convert " + type + " to a standard C# type, please add a new option.");
                    return typeof(object);
            }
        }

        /// <summary>
        /// this is the Result value or Default if it is not modified
        /// </summary>
        private object _value = null;
        public object value
        {
            get
            {
                return _value != null ? _value : @default;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Try to converts unit to the Units enum and return the corresponding value, or Units.Custom if the value is not in the enum
        /// </summary>
        public Units GetUnit()
        {
            return EnumParser.Parse<Units>(unit, Units.Custom);
        }

        public override string ToString()
        {
            return @default + " as " + type + "(" + GetType() + ")";
        }
    }
}
