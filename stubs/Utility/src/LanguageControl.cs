// Stand-in for the maker's Utility library: the language control. Each language is a string table
// that ships with the program as Language\<name>.xaml beside the exe (a ResourceDictionary of
// strings); the chosen language's name is kept under the registry key the program gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// One language of the program: its name is the file name of its string table, e.g. "en-US".
    /// </summary>
    public class LanguageInfo
    {
        public string name;
    }

    public class LanguageControl
    {
        #region Constants
        private const string DEFAULT_LANGUAGE = "en-US";
        private const string LANGUAGE_FOLDER = "Language";
        private const string VAL_LANGUAGE = "Language";
        #endregion

        #region private member
        /// <summary>
        /// Strings of the loaded language by key; empty until LoadLanguage runs, so Get_String
        /// then returns the key itself.
        /// </summary>
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();

        private bool _bUseRegistry;
        private string _registryKey;
        private ResourceDictionary _curDictionary;
        #endregion

        /// <summary>
        /// The language LoadLanguage loaded last, or before that the one to load at start.
        /// </summary>
        public LanguageInfo currentLanguage = new LanguageInfo();

        /// <summary>
        /// When bUseRegistry is true, the language stored under registryKey (HKCU) is the current
        /// one and LoadLanguage stores each choice there. A stored name without its string table,
        /// or none, gives the default language.
        /// </summary>
        public LanguageControl(bool bUseRegistry, string registryKey)
        {
            _bUseRegistry = bUseRegistry;
            _registryKey = registryKey;

            string name = null;
            if (_bUseRegistry)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_registryKey))
                {
                    name = (key == null) ? null : key.GetValue(VAL_LANGUAGE) as string;
                }
            }
            currentLanguage.name = ((name != null) && File.Exists(Get_Language_Path(name))) ? name : DEFAULT_LANGUAGE;
        }

        /// <summary>
        /// Names of the languages whose string tables are in the Language folder.
        /// </summary>
        public List<string> Get_Language_List()
        {
            return Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LANGUAGE_FOLDER), "*.xaml")
                            .Select(x => Path.GetFileNameWithoutExtension(x))
                            .ToList();
        }

        /// <summary>
        /// Reads Language\&lt;name&gt;.xaml, puts it in the application's resources in place of the
        /// language loaded before (so TryFindResource and DynamicResource find its keys), fills the
        /// table Get_String reads, and makes it the current language.
        /// </summary>
        public void LoadLanguage(string name)
        {
            ResourceDictionary dictionary;
            using (FileStream fs = File.OpenRead(Get_Language_Path(name)))
            {
                dictionary = (ResourceDictionary)XamlReader.Load(fs);
            }

            if (_curDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_curDictionary);
            }
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
            _curDictionary = dictionary;

            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (DictionaryEntry entry in dictionary)
            {
                if (entry.Value is string)
                {
                    strings[entry.Key.ToString()] = (string)entry.Value;
                }
            }
            _strings = strings;

            currentLanguage.name = name;
            if (_bUseRegistry)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKey))
                {
                    key.SetValue(VAL_LANGUAGE, name);
                }
            }
        }

        /// <summary>
        /// The string of the loaded language for key, or key itself when it has none.
        /// </summary>
        public static string Get_String(string key)
        {
            string value;
            return _strings.TryGetValue(key, out value) ? value : key;
        }

        private static string Get_Language_Path(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LANGUAGE_FOLDER, name + ".xaml");
        }
    }
}
