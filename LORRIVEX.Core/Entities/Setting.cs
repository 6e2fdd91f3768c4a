/*
 * Holds one named configuration entry whose value is kept as text, with typed getters that parse
 * it and typed setters that format it back. Every property setter goes through OnPropertyChanged,
 * which raises PropertyChanged and marks the entry as changed until Save clears the flag, so a
 * freshly constructed entry already reports IsChanged. Getters do not throw on bad text: a failed
 * parse returns zero, false or the caller's default, and a failed integer or bool parse is also
 * logged at debug level. The date setters write day-first, dot-separated text that GetDate and
 * GetDateTime read back by fixed character positions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.Core.Entities
{
    public class Setting : INotifyPropertyChanged
    {
        /// <summary>
        /// Variables
        /// </summary>
        /// 
        /// MemberVariables
        private string _name = "";
        private string _caption = "";
        private string _description = "";
        private string _value = "";
        private bool _isChanged = false;
        private int _id = 0;
        /// <summary>
        /// Used only for debug messages when a typed getter cannot convert Value.
        /// </summary>
        protected ILogger _logger;
        #region Properties
        /// <summary>
        /// True after any property assignment, including those made by the constructors; only Save
        /// resets it, and assigning the same value again still sets it.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
        }

        public int Id { get => _id;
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

        public string Value 
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
        #endregion
        #region Constructors
        public Setting(ILogger logger, int id, string name, string value, string caption, string description)
        {
            _logger = logger;
            Id = id;
            Name = name;
            Value = value;
            Caption = caption;
            Description = description;
        }
        public Setting(ILogger logger, int id, string name, string value) : this(logger, id, name, value, "","")
        { }
        public Setting(ILogger logger) : this(logger, 0, "", "", "", "") { }
        #endregion
        #region Events
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Sets the flag before notifying, so handlers that read IsChanged already see true;
        /// SettingsSection listens here to pass the change up its tree.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            _isChanged = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Methods
        public string GetString()
        {
            return Value;
        }
        /// <summary>
        /// bool.TryParse accepts "True" or "False" in any letter case, which is what SetBool
        /// writes; any other text, including empty, logs and yields false.
        /// </summary>
        public bool GetBool()
        {
            bool result = false;
            if (!(bool.TryParse(Value, out result)))
                _logger.LogDebug("The value of {Name} could not be converted to bool.", Name);
            return result;
        }
        /// <summary>
        /// Returns 0 for text int.TryParse rejects, such as empty, non-numeric or out-of-range
        /// input like "3000000000", so a caller cannot tell that from a stored 0.
        /// </summary>
        public int GetInt()
        {
            int result = 0;
            if (!(int.TryParse(Value, out result)))
                _logger.LogDebug("The value of {Name} could not be converted to int.", Name);
            return result;
        }
        public UInt32 GetUInt()
        {
            UInt32 result = 0;
            if (!(UInt32.TryParse(Value, out result)))
                _logger.LogDebug("The value of {Name} could not be converted to uint.", Name);
            return result;
        }
        /// <summary>
        /// Reads the dd.MM.yyyy shape written by SetDate by position: day from characters 0–1,
        /// month from 3–4, year from 6–9, with the separators at 2 and 5 left unchecked. Text of
        /// any length other than 10 returns defaultValue without logging, while non-digits or an
        /// impossible day or month make Convert or the DateTime constructor throw, which is logged
        /// and also yields defaultValue.
        /// </summary>
        public DateTime GetDate(DateTime defaultValue)
        {
            DateTime result = defaultValue;
            try
            {
                if ((!string.IsNullOrEmpty(Value)) && (Value.Length == 10))
                {
                    int year = Convert.ToInt32(Value.Substring(6, 4));
                    int month = Convert.ToInt32(Value.Substring(3, 2));
                    int day = Convert.ToInt32(Value.Substring(0, 2));
                    result = new DateTime(year, month, day, 0,0,0, 0, DateTimeKind.Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "The value of {Name} could not be converted to date.", Name);
            }
            return result;
        }
        /// <summary>
        /// Positional reader for the 19-character text written by SetDateTime: after the date
        /// fields as in GetDate, hours come from characters 11–12, minutes from 14–15 and seconds
        /// from 17–18. The result is marked UTC without any conversion.
        /// </summary>
        public DateTime GetDateTime(DateTime defaultValue)
        {
            DateTime result = defaultValue;
            try
            {
                if ((!string.IsNullOrEmpty(Value)) && (Value.Length == 19))
                {
                    int year = Convert.ToInt32(Value.Substring(6, 4));
                    int month = Convert.ToInt32(Value.Substring(3, 2));
                    int day = Convert.ToInt32(Value.Substring(0, 2));
                    int hour = Convert.ToInt32(Value.Substring(11, 2));
                    int minutes = Convert.ToInt32(Value.Substring(14, 2));
                    int seconds = Convert.ToInt32(Value.Substring(17, 2));
                    result = new DateTime(year, month, day, hour, minutes, seconds, DateTimeKind.Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "The value of {Name} could not be converted to date.", Name);
            }
            return result;
        }
        /// <summary>
        /// Accepts several month-first date-time patterns and the bare HH:mm:ss that SetTime
        /// writes, parsed with en-US so AM/PM markers are read. Only the time of day is kept; the
        /// date of the result is today's date from DateTime.Now. Text matching no pattern returns
        /// defaultValue without logging, because TryParseExact fails rather than throws.
        /// </summary>
        public DateTime GetTime(DateTime defaultValue)
        {
            DateTime result = defaultValue;
            try
            {
                string[] formats = new string[]
                    { "M/d/yyyy h:mm:ss tt",
                      "M/d/yyyy h:mm tt",
                      "MM/dd/yyyy hh:mm:ss",
                      "M/d/yyyy h:mm:ss",
                      "M/d/yyyy hh:mm tt",
                      "M/d/yyyy hh tt",
                      "M/d/yyyy h:mm",
                      "M/d/yyyy h:mm",
                      "MM/dd/yyyy hh:mm",
                      "M/dd/yyyy hh:mm",
                      "HH:mm:ss"};
                DateTime parsedTime;
                if ((!string.IsNullOrEmpty(Value)) && DateTime.TryParseExact(Value, formats, new CultureInfo("en-US"), 
                    DateTimeStyles.None, out parsedTime))
                {
                    int hour = parsedTime.Hour;
                    int minutes = parsedTime.Minute;
                    int seconds = parsedTime.Second;

                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minutes, seconds, DateTimeKind.Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "The value of {Name} could not be converted to date.", Name);
            }
            return result;
        }
        public void SetString(string value)
        {
            Value = value;
        }
        public void SetBool(bool value)
        {
            Value = value.ToString();
        }
        public void SetInt(int value)
        {
            Value = value.ToString();
        }
        public void SetUInt(UInt32 value)
        {
            Value = value.ToString();
        }
        public void SetDate(DateTime value)
        {
            Value = value.ToString("dd.MM.yyyy");
        }
        /// <summary>
        /// Produces the 19 characters GetDateTime needs; since that reader ignores separator
        /// characters, a culture time separator substituted for ':' still reads back.
        /// </summary>
        public void SetDateTime(DateTime value)
        {
            Value = value.ToString("dd.MM.yyyy HH:mm:ss");
        }
        public void SetTime(DateTime value)
        {
            Value = value.ToString("HH:mm:ss");
        }
        public override string ToString()
        {
            return "";
        }
        /// <summary>
        /// Only clears the changed flag; it stores nothing and raises no event.
        /// </summary>
        public void Save()
        {
            _isChanged = false;
        }
        #endregion
    }
}
