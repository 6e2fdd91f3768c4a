/*
 * Models a node in a tree of configuration sections: each node holds child sections and named
 * Setting entries in sorted lists, and concrete subclasses decide through two factory methods
 * which Setting and section types get created. Child sections may share a base name; they are
 * stored under keys made unique by a numeric suffix and looked up by occurrence. Each child added
 * through AddSubSection or AddSetting has its PropertyChanged routed to this node's
 * OnPropertyChanged, so a change below marks each ancestor as changed and re-raises the event up
 * the tree. Typed Get/Set wrappers create missing settings on first access, and Save clears the
 * changed flags recursively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.Core.Entities
{
    public abstract class SettingsSection : INotifyPropertyChanged
    {
        #region MemberVariables
        protected ILogger<SettingsSection> _logger;
        private int _id = 0;
        private bool _isChanged = false;
        private string _name = "";
        private string _caption = "";
        private string _description = "";
        #endregion
        #region Properties
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
        }
        public int Id
        { get => _id;
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        /// <summary>
        /// Keys are the child's name plus the suffix from GetNextSubSectionSuffix, so a key can
        /// differ from the child's own Name.
        /// </summary>
        public SortedList<string, SettingsSection> SubSections { get; private set; }
        /// <summary>
        /// Keyed by the setting's name with no suffix, so a second setting with the same name
        /// cannot be added.
        /// </summary>
        public SortedList<string, Setting> Settings { get; private set; }
        #endregion
        #region Constructors
        /// <summary>
        /// SubSections uses ordinal ordering, which keeps all keys sharing a prefix next to each
        /// other for the occurrence scans; Settings uses the default string comparer. The property
        /// setters run before the lists exist, which is harmless because OnPropertyChanged never
        /// touches them.
        /// </summary>
        protected SettingsSection(ILogger<SettingsSection> logger, int id, string name, string caption, string description)
        {
            Id = id;
            Name = name;
            Caption = caption;
            Description = description;
            SubSections = new SortedList<string, SettingsSection>(StringComparer.Ordinal);
            Settings = new SortedList<string, Setting>();
            _logger = logger;
        }
        protected SettingsSection(ILogger<SettingsSection> logger):this(logger, 0, "","","") { }
        #endregion
        #region Events
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            _isChanged = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Methods
        /// <summary>
        /// Rejects null or an empty Name with a debug log and false. A failing Add, such as a
        /// duplicate key after the suffix lookup returned "", is caught and logged, and the handler
        /// is attached only after the child is stored.
        /// </summary>
        public bool AddSubSection(SettingsSection subSection)
        {
            bool result = false;
            string nextSuffix = "";
            try
            {
                if ((subSection != null)&&(subSection.Name!=""))
                {
                    nextSuffix = GetNextSubSectionSuffix(subSection.Name);
                    SubSections.Add(subSection.Name + nextSuffix, subSection);
                    subSection.PropertyChanged += Setting_PropertyChanged;
                    _isChanged = true;
                    result = true;
                }
                else
                {
                    _logger.LogDebug("Cannot create a settingssection with no name.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Implemented by subclasses; a null return makes the overload below add nothing and return
        /// null.
        /// </summary>
        protected abstract SettingsSection CreateSettingsSection(int id, string name, string caption, string description);
        /// <summary>
        /// Builds the child through CreateSettingsSection and files it like the other overload,
        /// returning the new section, or null when the name is empty, the factory returns null or
        /// the insertion throws.
        /// </summary>
        public virtual SettingsSection AddSubSection(int id, string name, string caption, string description)
        {
            SettingsSection result = null;
            SettingsSection newSubSection;
            string nextSuffix = "";
            try
            {
                if (name != "")
                {
                    newSubSection = CreateSettingsSection(id,name,caption,description);
                    if (newSubSection!=null)
                    {
                        nextSuffix = GetNextSubSectionSuffix(name);
                        SubSections.Add(name + nextSuffix, newSubSection);
                        newSubSection.PropertyChanged += Setting_PropertyChanged;
                        _isChanged = true;
                        result = newSubSection;
                    }
                }
                else
                {
                    _logger.LogDebug("Cannot create a settingssection with no name.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Returns "" when no key is name plus digits; otherwise one more than the largest numeric
        /// suffix. The bare name counts as "0", so "Db" alone gives "1", and "Db" plus "Db1" gives
        /// "2".
        /// </summary>
        private string GetNextSubSectionSuffix(string name)
        {
            string result = "";
            try
            {
                // Keys that share the prefix but carry a non-numeric rest, such as "DbCache" for
                // "Db", are other sections and are skipped.
                if (SubSections.Where(section => section.Key.StartsWith(name, StringComparison.Ordinal) && section.Key.Substring(name.Length).All(char.IsAsciiDigit)).Count() > 0)
                {
                    // Convert.ToInt32 throws OverflowException for a digit run too long for int;
                    // the catch then returns "", so the caller tries the bare name as the key.
                    int nextSuffix = SubSections.Where(section => section.Key.StartsWith(name, StringComparison.Ordinal) && section.Key.Substring(name.Length).All(char.IsAsciiDigit)).Max(section => Convert.ToInt32("0" + section.Key.Substring(name.Length)));
                    nextSuffix++;
                    result = nextSuffix.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Detaches the handler before the membership check, and returns true and marks this
        /// section changed for any non-null argument, whether or not it was stored here.
        /// </summary>
        public bool RemoveSubSection(SettingsSection subSection)
        {
            bool result = false;
            try
            {
                if (subSection != null)
                {
                    subSection.PropertyChanged -= Setting_PropertyChanged;
                    if (SubSections.ContainsValue(subSection))
                    {
                        SubSections.RemoveAt(SubSections.IndexOfValue(subSection));
                    }
                    _isChanged = true;
                    result = true;
                }
                else
                {
                    _logger.LogDebug("Cannot remove a settingssection with no name.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Implemented by subclasses; also used by GetSetting(string, string) to create missing
        /// entries.
        /// </summary>
        protected abstract Setting CreateSetting(int id,string name, string caption, string description,string value);
        /// <summary>
        /// A duplicate name makes Settings.Add throw ArgumentException, which is caught and logged,
        /// so the method returns false and the new setting is not stored.
        /// </summary>
        public bool AddSetting(int id, string name, string caption, string description,string value)
        {
            bool result = false;
            try
            {
                if (name != "")
                {
                    Setting newSetting = CreateSetting(id, name, caption, description, value);

                    if (newSetting!=null)
                    {
                        newSetting.PropertyChanged += Setting_PropertyChanged;
                        Settings.Add(name, newSetting);
                        _isChanged = true;
                        result = true;
                    }
                }
                else
                {
                    _logger.LogDebug("Cannot create a null setting or a setting with no name.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Same rules for a caller-built Setting: null or an empty Name logs and returns false, and
        /// a duplicate name returns false through the catch.
        /// </summary>
        public bool AddSetting(Setting setting)
        {
            bool result = false;
            try
            {
                if ((setting!=null)&&(setting.Name != ""))
                {
                    setting.PropertyChanged += Setting_PropertyChanged;
                    Settings.Add(setting.Name, setting);
                    _isChanged = true;
                    result = true;
                }
                else
                {
                    _logger.LogDebug("Cannot create a null setting or a setting with no name.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        public SettingsSection GetSettingsSection(string name)
        {
            return GetSettingsSection(name,1);
        }
        /// <summary>
        /// Walks the ordinal-sorted keys, counting those that start with name and stopping at the
        /// first non-matching key after a match; occurrence is 1-based, so 0 or less returns null.
        /// Order follows the strings, not the suffix values: with keys Db, Db1, Db10, Db2,
        /// occurrence 3 returns Db10. Unlike the suffix lookup, any key with the prefix counts, so
        /// DbCache would follow Db2 as occurrence 5.
        /// </summary>
        public SettingsSection GetSettingsSection(string name, int occurrence)
        {
            SettingsSection result = null;
            int occur = 1;
            bool startTesting = false;
            try
            {
                // Surrounding spaces are ignored; a null name throws here and the catch returns
                // null.
                name = name.Trim();
                if (name.Length > 0)
                {
                    foreach (KeyValuePair<string, SettingsSection> section in SubSections)
                    {
                        if (section.Key.StartsWith(name))
                        {
                            startTesting = true;
                            if (occur == occurrence)
                            {
                                result = section.Value;
                                break;
                            }
                            else
                            {
                                occur++;
                            }
                        }
                        else
                        if (startTesting)
                            break;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// A missing setting is created with defaultValue and saved; pending edits elsewhere keep
        /// their IsChanged.
        /// </summary>
        public Setting GetSetting(string name, string defaultValue)
        {
            Setting result = null;
            try
            {
                // Takes the first entry whose key equals name ignoring case; only when none exists
                // is a new one created.
                result = GetSetting(name, 1);
                if (result == null)
                {
                    result = CreateSetting(0, name, "", "", defaultValue);
                    Settings.Add(name, result);
                    result.PropertyChanged += Setting_PropertyChanged;
                    _logger.LogDebug("No {0} setting was found. It will be created.", name);
                    // Construction left IsChanged true; clearing it keeps a default that was only
                    // read from counting as an edit.
                    result.Save();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        /// <summary>
        /// Compares keys after ToLower, so Port and port both match; they are separate entries
        /// under the default comparer, and occurrence picks among them in sorted order, stopping at
        /// the first non-matching key after a match. A null name throws inside the loop when
        /// Settings is not empty, and the catch returns null.
        /// </summary>
        public Setting GetSetting(string name, int occurrence)
        {
            Setting result = null;
            int occur = 1;
            bool startTesting = false;
            try
            {
                foreach (KeyValuePair<string, Setting> setting in Settings)
                {
                    if (setting.Key.ToLower() == name.ToLower())
                    {
                        startTesting = true;
                        if (occur == occurrence)
                        {
                            result = setting.Value;
                            break;
                        }
                        else
                        {
                            occur++;
                        }
                    }
                    else
                    if (startTesting)
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
            return result;
        }
        public override string ToString()
        {
            return "";
        }
        #region Wrappers
        /// <summary>
        /// String Settings
        /// </summary>
        public string GetStringSetting(string settingName, string defaultValue)
        {
            // A missing setting is stored with defaultValue, so later reads return that text even
            // if a caller passes a different default.
            string result = defaultValue;
            Setting setting = GetSetting(settingName, defaultValue);
            if (setting != null)
            {
                result = setting.GetString();
            }
            return result;
        }
        public void SetStringSetting(string settingName, string value)
        {
            Setting setting = GetSetting(settingName, value);
            if (setting != null)
            {
                // When the setting was missing it was just created with value and saved, so this
                // assignment marks it, this section and, through the handler chain, its ancestors
                // as changed even though nothing differs.
                setting.Value = value;
            }
        }
        /// <summary>
        /// Bool Settings
        /// </summary>
        public bool GetBoolSetting(string settingName, bool defaultValue)
        {
            bool result = defaultValue;
            Setting setting = GetSetting(settingName, defaultValue.ToString());
            if (setting != null)
            {
                // defaultValue is returned only when no setting could be obtained; existing text
                // that does not parse yields false from GetBool, not defaultValue.
                result = setting.GetBool();
            }
            return result;
        }
        public void SetBoolSetting(string settingName, bool value)
        {
            Setting setting = GetSetting(settingName, value.ToString());
            if (setting != null)
            {
                setting.Value = value.ToString();
            }
        }
        /// <summary>
        /// Int Settings
        /// </summary>
        public int GetIntSetting(string settingName, int defaultValue)
        {
            Setting? setting;
            int result = defaultValue;
            setting = GetSetting(settingName, defaultValue.ToString());
            if (setting != null)
            {
                // As with bool, unparseable stored text gives 0 rather than defaultValue: stored
                // "abc" with defaultValue 5 returns 0.
                result = setting.GetInt();
            }
            return result;
        }
        public void SetIntSetting(string settingName, int value)
        {
            Setting setting = GetSetting(settingName, value.ToString());

            if (setting != null)
            {
                // Example: SetIntSetting("Port", 80) on a missing entry creates it holding "80",
                // clears its flag, then assigns "80" again, which marks it changed.
                setting.Value = value.ToString();
            }
        }
        /// <summary>
        /// UInt Settings
        /// </summary>
        public UInt32 GetUIntSetting(string settingName, UInt32 defaultValue)
        {
            Setting? setting;
            UInt32 result = defaultValue;
            setting = GetSetting(settingName, defaultValue.ToString());
            if (setting != null)
            {
                // An unparseable or negative stored value gives 0, not defaultValue.
                result = setting.GetUInt();
            }
            return result;
        }
        public void SetUIntSetting(string settingName, UInt32 value)
        {
            Setting setting = GetSetting(settingName, value.ToString());
            if (setting != null)
            {
                setting.Value = value.ToString();
            }
        }
        #endregion
        /// <summary>
        /// Clears flags depth-first: every child section, then every setting, then this node,
        /// raising no events. If a child throws, the catch logs and this node's flag stays as it
        /// was.
        /// </summary>
        public void Save()
        {
            try
            {
                foreach (KeyValuePair<string, SettingsSection> section in SubSections)
                {
                    section.Value.Save();
                }
                foreach (KeyValuePair<string, Setting> setting in Settings)
                {
                    setting.Value.Save();
                }
                _isChanged = false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "", null);
            }
        }
        /// <summary>
        /// Re-raises under the child's property name, such as "Value", so listeners on this section
        /// learn that something below changed but not which child.
        /// </summary>
        private void Setting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }
}
