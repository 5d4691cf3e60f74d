/*
 * Loads and saves the program's JSON data: three settings singletons, a translation table, and
 * parameter and result dictionaries. Each settings type is read first from a command-line argument
 * holding JSON, otherwise from an encrypted file. ExportSerializable writes that file through .tmp
 * and .old copies, so ImportSerializable can recover the data if a save stops partway. Import is
 * strict: the export converter tags every nested object with a "__TYPE__" property,
 * IgnoreJSONProperties strips it before deserializing, and any missing or extra member drops to a
 * lenient parse whose result is rewritten to disk. Translation, parameter and result files are
 * each cached in a static tuple keyed by path and last write time.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Solvira.PatientManager.Settings;
using Newtonsoft.Json.Serialization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Solvira.PatientManager
{
    /// <summary>
    /// Permet de charger et sauvegarder les fichiers de réglages, de traductions, de paramètres et de résultats
    /// </summary>
    public class FileLoader
    {
        /// <summary>
        /// Outcome of reading one settings file. INCOMPLETE means the strict parse failed on
        /// members and a lenient parse filled what it could; the settings importers then save the
        /// object back so the file gains the missing members.
        /// </summary>
        public enum ImportationResult 
        {
            SUCESS,
            ERROR,
            INCOMPLETE
        }

        #region Solvira folders
        /// <summary>
        /// Per-user folder for the settings files; it is created on every read if it is missing.
        /// </summary>
        public static string SolviraLocalFolder
        {
            get
            {
                return CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create) + "/Solvira/SolviraGPv3");
            }
        }

        /// <summary>
        /// "Low" is appended straight onto the local application data path, so the folder lands in
        /// the sibling folder whose name ends in "Low" (LocalLow on Windows).
        /// </summary>
        private static string DefaultSolviraDataFolder
        {
            get
            {
                return CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create) + "Low/Solvira/SolviraData");
            }
        }

        
        /// <summary>
        /// Uses the solviraData path from LocalSettings when one is set, otherwise the default
        /// folder. Until ImportLocalSettings has run, every caller, including ImportCommonSettings,
        /// gets the default folder.
        /// </summary>
        public static string SolviraDataFolder
        {
            get
            {
                return CreateDirectory((LocalSettings.Singleton? .paths == null || string.IsNullOrEmpty(LocalSettings.Singleton ?.paths.solviraData)) ? DefaultSolviraDataFolder : LocalSettings.Singleton ?.paths.solviraData);
            }
        }

        
        /// <summary>
        /// True only while a gp.lock file exists in the folder one level above Unity's data folder.
        /// </summary>
        public static bool IsStartedFromGPv2
        {
            get
            {
                return File.Exists(Application.dataPath + "/../gp.lock");
            }
        }

        #endregion


        /// <summary>
        /// Sets LocalSettings.Singleton and returns true when a source is found. The order is a
        /// "--localSettings" argument first, then local.settings with its .tmp and .old copies,
        /// then, if createDefault is set, a new default that is also saved. Otherwise it returns
        /// false and leaves the singleton unchanged. Settings taken from the argument are not
        /// written to disk.
        /// </summary>
        public static bool ImportLocalSettings(bool createDefault = false)
        {
            List<string> vs = Environment.GetCommandLineArgs().ToList();
            // IndexOf gives -1 when the flag is absent, so index is 0 and the argument branch is
            // skipped; otherwise index points at the value after the flag. If the flag is the last
            // argument, vs[index] throws and the catch turns that into the warning below.
            int index = vs.IndexOf("--localSettings") + 1;
            if (index > 0)
            {
                try
                {
                    // The argument is plain JSON, not encrypted. "__TYPE__" is removed because
                    // MissingMemberHandling.Error would otherwise reject it as an unknown member.
                    string filteredJSON = IgnoreJSONProperties(vs[index], new string[] { "__TYPE__" });
                    // Same strict rules as ImportFromFile, but with no lenient fallback: any
                    // missing or extra member makes the argument rejected.
                    JsonSerializerSettings bs = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new FileLoader.RequireObjectPropertiesContractResolver()
                    };
                    LocalSettings settings = JsonConvert.DeserializeObject<LocalSettings>(filteredJSON, bs);
                    if (settings != null)
                    {
                        LocalSettings.Singleton = settings;
                        return true;
                    }
                }
                catch(Exception e)
                {
                }
                // Reached when parsing threw or produced null. It logs the argument's position,
                // not its text, and then falls through to the file.
                SolviraPackageDebug.LogWarning("Can't parse received argument", "--localSettings " + index);
            }

            var result = FileLoader.ImportSerializable<LocalSettings>(SolviraLocalFolder + "/local.settings", out FileLoader.ImportationResult resultCode);
            if (result != null)
            {
                LocalSettings.Singleton = result;
                // The file lacked members or had unknown ones. Saving the object back writes it in
                // T's complete current shape, so the next load passes the strict parse.
                if (resultCode == FileLoader.ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");
                }
                return true;
            }
            else if (createDefault)
            {
                // The default is written at once so that later loads find a file.
                LocalSettings.Singleton = new LocalSettings() { };
                FileLoader.ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same order and rules as ImportLocalSettings, applied to DeviceSettings, the
        /// "--deviceSettings" argument and devices.settings.
        /// </summary>
        public static bool ImportDeviceSettings(bool createDefault = false)
        {
            List<string> vs = Environment.GetCommandLineArgs().ToList();
            int index = vs.IndexOf("--deviceSettings") + 1;
            if (index > 0)
            {
                try
                {
                    string filteredJSON = IgnoreJSONProperties(vs[index], new string[] { "__TYPE__" });
                    JsonSerializerSettings bs = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new FileLoader.RequireObjectPropertiesContractResolver()
                    };
                    DeviceSettings settings = JsonConvert.DeserializeObject<DeviceSettings>(filteredJSON, bs);
                    if (settings != null)
                    {
                        DeviceSettings.Singleton = settings;
                        return true;
                    }
                }
                catch (Exception e)
                {
                }
                SolviraPackageDebug.LogWarning("Can't parse received argument", "--deviceSettings " + index);
            }

            var result = FileLoader.ImportSerializable<DeviceSettings>(SolviraLocalFolder + "/devices.settings", out FileLoader.ImportationResult resultCode);
            if (result != null)
            {
                DeviceSettings.Singleton = result;
                if (resultCode == FileLoader.ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
                }
                return true;
            }
            else if(createDefault){
                DeviceSettings.Singleton = new DeviceSettings() {  };
                FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no device settings have been loaded or created.
        /// </summary>
        public static void SaveDeviceSettings()
        {
            if(DeviceSettings.Singleton != null)
            {
                FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
            }
        }

        /// <summary>
        /// Unlike the other settings, common.settings is read from SolviraDataFolder, but the
        /// rewrite and the default are saved to SolviraLocalFolder.
        /// </summary>
        public static bool ImportCommonSettings(bool createDefault = false)
        {
            List<string> vs = Environment.GetCommandLineArgs().ToList();
            int index = vs.IndexOf("--commonSettings") + 1;
            if (index > 0)
            {
                try
                {
                    string filteredJSON = IgnoreJSONProperties(vs[index], new string[] { "__TYPE__" });
                    JsonSerializerSettings bs = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new FileLoader.RequireObjectPropertiesContractResolver()
                    };
                    CommonSettings settings = JsonConvert.DeserializeObject<CommonSettings>(filteredJSON, bs);
                    if (settings != null)
                    {
                        CommonSettings.Singleton = settings;
                        return true;
                    }
                }
                catch (Exception e)
                {
                }
                SolviraPackageDebug.LogWarning("Can't parse received argument", "--commonSettings " + index);
            }

            var result = FileLoader.ImportSerializable<CommonSettings>(SolviraDataFolder + "/common.settings", out FileLoader.ImportationResult resultCode);
            if (result != null)
            {
                CommonSettings.Singleton = result;
                if (resultCode == FileLoader.ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(CommonSettings.Singleton, SolviraLocalFolder + "/common.settings");
                }
                return true;
            }
            else if (createDefault)
            {
                CommonSettings.Singleton = new CommonSettings() { };
                FileLoader.ExportSerializable(CommonSettings.Singleton, SolviraLocalFolder + "/common.settings");
                return true;
            }
            else
            {
                return false;
            }
        }
        

        #region File Common operations
        /// <summary>
        /// Tries path, then path.tmp, then path.old, and returns the first one that loads (SUCESS
        /// or INCOMPLETE) together with its code. If none loads, it logs, sets ERROR and returns
        /// default. Trying .tmp first matches ExportSerializable, where .tmp holds the newest
        /// content until it is moved into place.
        /// </summary>
        private static T ImportSerializable<T>(string path, out FileLoader.ImportationResult resultCode, bool encryption = true)
        {
            if(!encryption)
            {
                Debug.LogError("Encryption must be set to true before release !");
            }
            try
            {
                T result;
                resultCode = ImportFromFile<T>(path, out result, encryption);
                if (resultCode != FileLoader.ImportationResult.ERROR)
                {
                    return result;
                }
                // The main file is missing or unreadable; a save that stopped after writing .tmp
                // leaves the new content there.
                resultCode = ImportFromFile<T>(path + ".tmp", out result, encryption);
                if(resultCode != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        // Promotes the recovered copy to the main path so that later loads take
                        // the first branch. If the move fails, the loaded result is still
                        // returned.
                        File.Move(path + ".tmp", path);
                    }
                    catch(Exception innerE)
                    {

                    }

                    Debug.LogWarning("[FileLoader] File " + path + " imported from tmp file");
                    return result;
                }

                // A save that stopped after moving the main file aside leaves the previous content
                // in .old.
                resultCode = ImportFromFile<T>(path + ".old", out result, encryption);
                if (resultCode != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        File.Move(path + ".old", path);
                    }
                    catch (Exception innerE)
                    {

                    }
                    Debug.LogWarning("[FileLoader] File " + path + " imported from old file");
                    return result;
                }
            }
            catch (Exception e)
            { }
            Debug.LogWarning("Unabled to import file form " + path);
            resultCode = FileLoader.ImportationResult.ERROR;
            return default;
        }

        /// <summary>
        /// Reads one file and deserializes it strictly. It returns ERROR, with result left at
        /// default, when the file is absent or when anything other than a member mismatch fails,
        /// such as decryption or unreadable JSON.
        /// </summary>
        private static FileLoader.ImportationResult ImportFromFile<T>(string path, out T result, bool encryption = true)
        {
            if (!encryption)
            {
                Debug.LogError("Encryption must be set to true before release !");
            }
            string text = "";
            result = default;
            if (!File.Exists(path))
            {
                return FileLoader.ImportationResult.ERROR;
            }
            try
            {
                var encryptedText = File.ReadAllText(path);
                // The stripping step parses with JObject.Parse, so text that is not a JSON object
                // throws here and ends in the general catch rather than the lenient path.
                text = IgnoreJSONProperties(encryption ? Encryption.Decrypt(encryptedText) : encryptedText , new string[] { "__TYPE__"});
                JsonSerializerSettings bs = new JsonSerializerSettings();
                bs.MissingMemberHandling = MissingMemberHandling.Error;
                // Every member is required and unknown members are errors, so a file whose members
                // differ from T's throws JsonSerializationException instead of loading quietly.
                bs.ContractResolver = new FileLoader.RequireObjectPropertiesContractResolver();
                result = JsonConvert.DeserializeObject<T>(text, bs);
                return FileLoader.ImportationResult.SUCESS;
            }
            catch(JsonSerializationException jsonException)
            {
                // At this point text already holds the decrypted, filtered JSON, so the lenient
                // JsonUtility parse sees no "__TYPE__" entries; members it can't match keep T's
                // defaults.
                Debug.LogError("Malformed JSON found : " + jsonException.Message);
                try
                {
                    result = JsonUtility.FromJson<T>(text);
                    return FileLoader.ImportationResult.INCOMPLETE;
                }
                catch(Exception e)
                {
                    Debug.LogError("Unable to load a partial JSON file.");
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
            result = default;
            return FileLoader.ImportationResult.ERROR;
        }

        /// <summary>
        /// Writes the object as indented JSON, encrypted by default, in steps: clear stale .old and
        /// .tmp, write .tmp, move the current file to .old, move .tmp into place, then delete .old.
        /// At every step a full copy exists under path, .tmp or .old, which are the names
        /// ImportSerializable searches. Null is refused, and any exception is logged rather than
        /// thrown.
        /// </summary>
        private static void ExportSerializable(object serializable, string path, bool encryption = true)
        {
            if (!encryption)
            {
                Debug.LogError("Encryption must be set to true before release !");
            }
            if (serializable == null)
            {
                Debug.LogError("Can't export null as " + path);
                return;
            }
            try
            {
                // Leftovers from an interrupted save are removed so that the File.Move calls below
                // do not fail on an existing target.
                if (File.Exists(path + ".old"))
                {
                    File.Delete(path + ".old");
                }

                if (File.Exists(path + ".tmp"))
                {
                    File.Delete(path + ".tmp");
                }
                // The converter adds a "__TYPE__" property to each object; import removes it
                // again.
                string rawText = Newtonsoft.Json.JsonConvert.SerializeObject(serializable, Formatting.Indented, new FileLoader.CustomGPv3Converter_ExportOnly());

                File.WriteAllText(path + ".tmp", encryption ? Encryption.Encrypt(rawText) : rawText);

                if (File.Exists(path))
                {
                    File.Move(path, path + ".old");
                }
                if (File.Exists(path + ".tmp"))
                {
                    File.Move(path + ".tmp", path);
                }
                
                if (File.Exists(path + ".old"))
                {
                    File.Delete(path + ".old");
                }
            }
            catch(Exception e)
            {
                Debug.LogError("Can't export file as " + path + " : " + e.Message);
            }
        }

        /// <summary>
        /// Returns path unchanged after making sure the folder exists.
        /// </summary>
        private static string CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        #endregion

        #region TranslationFiles

        /// <summary>
        /// Single-entry cache holding the key string and the dictionary built for it. Switching
        /// language replaces the entry, so alternating between languages parses the file each time.
        /// </summary>
        private static Tuple<string, object> _translationFileData = null;

        /// <summary>
        /// Reads translations/&lt;languageKey&gt;.js under the project's data path and falls back
        /// to en.js when that file is missing or can't be parsed. The result is cached under the
        /// requested language's key until that file's write time changes. This holds for the en.js
        /// fallback too, and for null when both files fail.
        /// </summary>
        public static Dictionary<string, string> ImportTranslationFile(string languageKey, bool encryption = true)
        {
            string folder = Path.Combine(Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath, "translations") + '/';
            string path1 = folder + languageKey + ".js";
            var translationFile = new FileInfo(path1);
            // The cache key joins the path with the file's last write time, so editing the file
            // invalidates the cache.
            string key = path1 + "_" + translationFile?.LastWriteTime.ToString();
            if(_translationFileData?.Item1 == key)
            {
                return _translationFileData.Item2 as Dictionary<string, string>;
            }

            var result = new Dictionary<string, string>();

            bool isOk = ParseTranslationFile(path1, out result, encryption);
            if (!isOk)
            {
                Debug.LogError("Unable to load translation file : " + path1);
                var default_path = folder + "en.js";
                bool isDefaultOk = ParseTranslationFile(default_path, out result, encryption);
                if (!isDefaultOk)
                {
                    Debug.LogError("Unable to load default translation file : " + default_path);
                }
            }
            _translationFileData = new Tuple<string, object>(key, result);
            return result;
        }

        /// <summary>
        /// Line comments are removed first, each together with its ending newline, and block
        /// comments after that.
        /// </summary>
        private static string IgnoreComments(string text)
        {
            return RemoveSections(RemoveSections(text, "//", "\n"), "/*", "*/");
        }

        /// <summary>
        /// Removes every section from the marker up to and including the terminator. When no
        /// terminator follows the marker, the text is returned unchanged from that point on. For
        /// example, "a//b\nc" becomes "ac". A marker inside a quoted value, such as the "//" of
        /// a web link, is kept.
        /// </summary>
        private static string RemoveSections(string text, string from, string to)
        {
            string remaining = text;
            int searchFrom = 0;
            while (true)
            {
                int start = remaining.IndexOf(from, searchFrom);
                if (start == -1)
                {
                    return remaining;
                }
                // An odd number of double quotes before the marker means it lies inside a quoted
                // value. The search resumes after the marker and the marker is kept.
                if (remaining.Substring(0, start).Count(c => c == '"') % 2 == 1)
                {
                    searchFrom = start + from.Length;
                    continue;
                }
                // IndexOf returns -1 when no terminator follows, which makes length equal to
                // to.Length - 1; the check below catches that case.
                int length = remaining.Substring(start).IndexOf(to) + to.Length;
                if (length < to.Length)
                {
                    return remaining;
                }
                // Removing from start leaves the text before start unchanged, so searchFrom still
                // points at a position that has already been scanned.
                remaining = remaining.Remove(start, length);
            }
        }

        /// <summary>
        /// Parses a JavaScript object literal of key: "value" pairs by hand. It returns false when
        /// the file is missing, when more than 10000 pairs are read, or on an exception. A later
        /// duplicate key overwrites the earlier value.
        /// </summary>
        private static bool ParseTranslationFile(string path, out Dictionary<string, string> result, bool encryption = true)
        {
            var i = 0;
            try
            {
                if (!File.Exists(path))
                {
                    result = null;
                    return false;
                }
                result = new Dictionary<string, string>();
                string text = File.ReadAllText(path);
                text = encryption ? Encryption.Decrypt(text) : text;

                // Removes useless brackets
                int key_idx_begin = text.IndexOf('{');
                int key_idx_end = text.LastIndexOf('}');
                // Keeps only the text between the first "{" and the last "}".
                string relevant_data = text.Substring(key_idx_begin + 1, key_idx_end - key_idx_begin - 1);

                // Removing potential useless comments
                relevant_data = IgnoreComments(relevant_data);

                // Remove tabs and line breaks
                relevant_data = relevant_data.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                while(relevant_data.Length > 0)
                {
                    i++;
                    // Each pass consumes one pair, so this limits a file to 10000 entries.
                    if(i > 10000)
                    {
                        Debug.Log("Can't parse translation file ! Infinte loop ! \n" + relevant_data);
                        return false;
                    }
                    // BlockBody\":\"`Body\"
                    int key_idx = relevant_data.IndexOf(":");
                    if (key_idx == -1)
                    {
                        break;
                    }
                    // string can't be empty, since translation keys are generated
                    string key = relevant_data.Substring(0, key_idx);
                    relevant_data = relevant_data.Substring(key_idx + 1); // ':' this character is not inclued in the key

                    // The value starts at the first double quote after the colon.
                    var val_idx_start = relevant_data.IndexOf("\"");
                    // string can't be empty, since translation keys are generated
                    var val_idx_end = relevant_data.Substring(val_idx_start + 1).IndexOf("\"") + val_idx_start;
                    // A missing closing quote makes IndexOf return -1, so val_idx_end becomes
                    // val_idx_start - 1 and the loop stops. Example: for ' "Body",' val_idx_start
                    // is 1 and the next quote is 4 places further on, so val_idx_end is 5, the
                    // index of the value's last letter.
                    if(val_idx_end == -1 || val_idx_end - val_idx_start < 0)
                    {
                        break;
                    }

                    // With that example, Substring(2, 4) yields "Body"; an empty value "" gives a
                    // length of 0 and an empty string.
                    string translation_key = relevant_data.Substring(val_idx_start+1, val_idx_end - val_idx_start) ;  //The first `"` and `"` is not included since we need them to parse
                    while (key.StartsWith(" "))
                    {
                        key = key.Substring(1);
                    }
                    while (key.EndsWith(" "))
                    {
                        key = key.Substring(0, key.Length - 1);
                    }
                    while (translation_key.StartsWith(" "))
                    {
                        translation_key = translation_key.Substring(1);
                    }
                    while (translation_key.EndsWith(" "))
                    {
                        translation_key = translation_key.Substring(0, translation_key.Length - 1);
                    }

                    if(result.ContainsKey(key))
                    {
                        result[key] = translation_key;
                    }
                    else
                    {
                        result.Add(key, translation_key);
                    }

                    // Absolute position of the first comma after the closing quote. With no comma
                    // left, IndexOf gives -1 and this equals val_idx_end. The remaining text then
                    // still holds the closing quote and has no colon, so the loop stops on the
                    // next pass.
                    int next_key_idx = relevant_data.Substring(val_idx_end + 1).IndexOf(",") + val_idx_end + 1;
                    if (next_key_idx == -1)
                    {
                        break;
                    }
                    relevant_data = relevant_data.Substring(next_key_idx + 1);


                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Can't parse file " + path + ": " + e.Message);
                Debug.LogException(e);
                result = null;
                return false;
            }
            
        }

        #endregion

        #region Parameters FIles

        /// <summary>
        /// Single-entry cache for params.json, keyed the same way as the translation cache.
        /// </summary>
        private static Tuple<string, object> _parametersFileData = null;

        /// <summary>
        /// Returns the parsed params.json and reparses it only when its write time changes. A
        /// missing file yields null, which is cached too; decryption or JSON errors from
        /// ImportDictionnary propagate to the caller.
        /// </summary>
        public static Dictionary<string, Parameter> ImportParametersFile()
        {
            string path1 = Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath + "/params" + ".json";
            var translationFile = new FileInfo(path1);
            string key = path1 + "_" + translationFile?.LastWriteTime.ToString();
            if (_parametersFileData?.Item1 == key)
            {
                return _parametersFileData.Item2 as Dictionary<string, Parameter>;
            }

            var result = FileLoader.ImportDictionnary<string, Parameter>(path1);

            _parametersFileData = new Tuple<string, object>(key, result);
            return result;
        }
        #endregion

        #region Results files

        private static Tuple<string, object> _resultsFileData = null;

        /// <summary>
        /// Same as ImportParametersFile, for results.json and Result values.
        /// </summary>
        public static Dictionary<string, Result> ImportResultsFile()
        {
            string path1 = Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath + "/results" + ".json";
            var translationFile = new FileInfo(path1);
            string key = path1 + "_" + translationFile?.LastWriteTime.ToString();
            if (_resultsFileData?.Item1 == key)
            {
                return _resultsFileData.Item2 as Dictionary<string, Result>;
            }

            var result = FileLoader.ImportDictionnary<string, Result>(path1);

            _resultsFileData = new Tuple<string, object>(key, result);
            return result;
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Unlike the settings import, this uses Json.NET defaults: no required members, unknown
        /// members ignored, no "__TYPE__" stripping, and no .tmp or .old recovery.
        /// </summary>
        private static Dictionary<TKey, TValue> ImportDictionnary<TKey, TValue>(string path, bool encryption = true)
        {
            if (!encryption)
            {
                Debug.LogError("Encryption must be set to true before release !");
            }
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to load JSON file : " + path);
                return null;
            }
            string text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(encryption ? Encryption.Decrypt(text) : text);
        }

        #endregion

        #region Contract Resolver

        /// <summary>
        /// Makes every member of every object contract Required.Always unless the type already sets
        /// ItemRequired to another value, so a member absent from the JSON throws
        /// JsonSerializationException.
        /// </summary>
        private class RequireObjectPropertiesContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);

                // ItemRequired is null when the type sets nothing, and both null and Default count
                // as unset here.
                if ((contract.ItemRequired ?? Required.Default) == Required.Default)
                {
                    contract.ItemRequired = Required.Always;
                }

                return contract;
            }
        }

        #endregion


        #region Json Converter
        /// <summary>
        /// Export-only converter. It writes the object's JSON with a "__TYPE__" entry holding the
        /// short type name, on the root object and on every nested object reached through fields.
        /// </summary>
        public class CustomGPv3Converter_ExportOnly : Newtonsoft.Json.JsonConverter
        {
            /// <summary>
            /// Claims every type, so SerializeObject sends the root object through WriteJson;
            /// reading always throws.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException("This converter is only used for export.");
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Values that are not objects, such as arrays or plain values, are written
                // unchanged.
                JToken obj = JToken.FromObject(value);
                if (obj.Type == JTokenType.Object)
                {
                    JObject json = (JObject)obj;
                    json = AddTypeRecursively(json, value.GetType());
                    json.WriteTo(writer);
                }
                else
                {
                    obj.WriteTo(writer);
                }
            }

            /// <summary>
            /// Tags objects depth-first: children first, then this object, with "__TYPE__" placed
            /// as the first property. Objects inside arrays are not visited.
            /// </summary>
            private JObject AddTypeRecursively(JObject jObject, Type type)
            {
                foreach (var property in jObject)
                {
                    string propertyName = property.Key;
                    if (property.Value is JObject jObjectOfProperty)
                    {
                        // The child's type comes from a field of the same name on type, so JSON
                        // property names must match field names. The child is edited in place, so
                        // rebinding jObjectOfProperty has no further effect.
                        jObjectOfProperty = AddTypeRecursively(jObjectOfProperty, type.GetField(propertyName).FieldType);
                    }
                }
                jObject.AddFirst(new JProperty("__TYPE__", type.Name));
                return jObject;
            }
        }
        #endregion

        #region commonMethods
        /// <summary>
        /// Returns the JSON text with the named properties removed at every object level; the
        /// contents of arrays are not visited. JObject.Parse throws when the text is not a JSON
        /// object.
        /// </summary>
        private static string IgnoreJSONProperties(string json, string[] ignoredNames)
        {
            return IgnoreJObjectProperties(JObject.Parse(json), ignoredNames)?.ToString() ?? "";
        }
        /// <summary>
        /// Edits jObject in place and returns the same instance.
        /// </summary>
        private static JObject IgnoreJObjectProperties(JObject jObject, string[] ignoredNames)
        {
            foreach (string n in ignoredNames)
            {
                jObject.Remove(n);
            }
            foreach (var property in jObject)
            {
                if (property.Value is JObject jObjectOfProperty)
                {
                    jObjectOfProperty = IgnoreJObjectProperties(jObjectOfProperty, ignoredNames);
                }
            }
            return jObject;
        }
        #endregion
    }
}
