/*
 * Holds the application settings as a single instance. Load reads that instance with
 * DataContractSerializer from an XML file in the user's application data folder, and Save writes
 * it back. A missing or unreadable file yields a fresh instance with default window geometry, and
 * OnDeserialized refills defaults for members that are absent from the file. Command-line options
 * are kept apart in the static Volatile property, which is not part of the contract. Instance is
 * null until Load runs.
 */
using EmberPlusView.Aop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;

namespace EmberPlusView
{
    /// <summary>
    /// DataContractSerializer creates instances without running constructors or field initializers,
    /// so the private constructor's defaults apply only to the instance made by Load's fallback.
    /// </summary>
    [NotifyPropertyChanged]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/GlowView")]
    class Settings : INotifyPropertyChanged
    {
        static Settings s_instance;
        /// <summary>
        /// This initializer runs only for new Settings(); a deserialized instance that lacks this
        /// member gets null here, which OnDeserialized replaces.
        /// </summary>
        [DataMember(Name = "EndPoints")] List<EndPointSettings> _endPoints = new List<EndPointSettings>();
        /// <summary>
        /// Sizes are stored as two GridLength strings joined by ';'. For example, "*;*" gives two
        /// equal columns and "4*;*" a first row four times the second.
        /// </summary>
        [DataMember(Name = "MainWindowColumnWidths")] string _mainWindowColumnWidths;
        [DataMember(Name = "MainWindowRowHeights")] string _mainWindowRowHeights;

        Settings()
        {
            MainWindowLeft = 100;
            MainWindowTop = 100;
            MainWindowWidth = 700;
            MainWindowHeight = 500;
            _mainWindowColumnWidths = "*;*";
            _mainWindowRowHeights = "4*;*";
        }

        public static Settings Instance { get { return s_instance; } }

        /// <summary>
        /// Any failure, such as a missing file, bad XML or an I/O error, replaces the instance with
        /// defaults, and nothing reports the error.
        /// </summary>
        public static void Load()
        {
            var dcs = new DataContractSerializer(typeof(Settings));
            try
            {
                using (var fs = File.OpenRead(FilePath))
                    s_instance = (Settings)dcs.ReadObject(fs);
            }
            catch (Exception)
            {
                s_instance = new Settings();
            }
        }

        /// <summary>
        /// File.Create truncates any existing file before writing. Failures are swallowed, so
        /// callers get no indication of whether the settings reached disk.
        /// </summary>
        public static void Save()
        {
            var dcs = new DataContractSerializer(typeof(Settings));
            try
            {
                using (var fs = File.Create(FilePath))
                    dcs.WriteObject(fs, s_instance);
            }
            catch (Exception)
            {
            }
        }

        public static void ReadCommandLine(IEnumerable<string> args)
        {
            Volatile = VolatileSettings.FromCommandLine(args);
        }

        /// <summary>
        /// Set only by ReadCommandLine and null until then; Port's root handler reads it for every
        /// received tree.
        /// </summary>
        public static VolatileSettings Volatile { get; private set; }

        /// <summary>
        /// Getter only: callers edit the list in place, and no change notification is raised for
        /// edits to it.
        /// </summary>
        public List<EndPointSettings> EndPoints { get { return _endPoints; } }

        [DataMember]
        public bool IsQualifiedModeEnabled { get { return _IsQualifiedModeEnabled; } set { if (_IsQualifiedModeEnabled != value) { _IsQualifiedModeEnabled = value; OnPropertyChanged("IsQualifiedModeEnabled"); } } }
        bool _IsQualifiedModeEnabled;

        [DataMember]
        public bool IsKeepAliveEnabled { get { return _IsKeepAliveEnabled; } set { if (_IsKeepAliveEnabled != value) { _IsKeepAliveEnabled = value; OnPropertyChanged("IsKeepAliveEnabled"); } } }
        bool _IsKeepAliveEnabled;

        [DataMember]
        public double MainWindowLeft { get { return _MainWindowLeft; } set { if (_MainWindowLeft != value) { _MainWindowLeft = value; OnPropertyChanged("MainWindowLeft"); } } }
        double _MainWindowLeft;

        [DataMember]
        public double MainWindowTop { get { return _MainWindowTop; } set { if (_MainWindowTop != value) { _MainWindowTop = value; OnPropertyChanged("MainWindowTop"); } } }
        double _MainWindowTop;

        [DataMember]
        public double MainWindowWidth { get { return _MainWindowWidth; } set { if (_MainWindowWidth != value) { _MainWindowWidth = value; OnPropertyChanged("MainWindowWidth"); } } }
        double _MainWindowWidth;

        [DataMember]
        public double MainWindowHeight { get { return _MainWindowHeight; } set { if (_MainWindowHeight != value) { _MainWindowHeight = value; OnPropertyChanged("MainWindowHeight"); } } }
        double _MainWindowHeight;

        [DataMember]
        public int MainWindowState { get { return _MainWindowState; } set { if (_MainWindowState != value) { _MainWindowState = value; OnPropertyChanged("MainWindowState"); } } }
        int _MainWindowState;

        [DataMember]
        public bool IsDescriptionShownInTree { get { return _IsDescriptionShownInTree; } set { if (_IsDescriptionShownInTree != value) { _IsDescriptionShownInTree = value; OnPropertyChanged("IsDescriptionShownInTree"); } } }
        bool _IsDescriptionShownInTree;

        [DataMember]
        public bool IsTreeClearedOnDisconnect { get { return _IsTreeClearedOnDisconnect; } set { if (_IsTreeClearedOnDisconnect != value) { _IsTreeClearedOnDisconnect = value; OnPropertyChanged("IsTreeClearedOnDisconnect"); } } }
        bool _IsTreeClearedOnDisconnect;

        /// <summary>
        /// Parses the stored string on every get, so each call returns a new tuple. The setter
        /// raises PropertyChanged even for equal values, unlike the other setters.
        /// </summary>
        public Tuple<GridLength, GridLength> MainWindowColumnWidths { get { return ConvertStringToGridLengths(_mainWindowColumnWidths); } set { _mainWindowColumnWidths = ConvertGridLengthsToString(value.Item1, value.Item2); OnPropertyChanged("MainWindowColumnWidths"); } }

        public Tuple<GridLength, GridLength> MainWindowRowHeights { get { return ConvertStringToGridLengths(_mainWindowRowHeights); } set { _mainWindowRowHeights = ConvertGridLengthsToString(value.Item1, value.Item2); OnPropertyChanged("MainWindowRowHeights"); } }

        /// <summary>
        /// Resolved on each call from the current user's roaming application data folder.
        /// </summary>
        static string FilePath { get { var dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); return Path.Combine(dir, "GlowView.settings.xml"); } }

        /// <summary>
        /// Needs at least two ';'-separated parts: without a ';', parts[1] throws
        /// IndexOutOfRangeException, and any parts past the second are ignored. For example, "4*;*"
        /// gives (4*, 1*).
        /// </summary>
        static Tuple<GridLength, GridLength> ConvertStringToGridLengths(string str)
        {
            var glc = new GridLengthConverter();
            var parts = str.Split(';');
            var a = (GridLength)glc.ConvertFromInvariantString(parts[0]);
            var b = (GridLength)glc.ConvertFromInvariantString(parts[1]);
            return Tuple.Create(a, b);
        }

        /// <summary>
        /// Inverse of ConvertStringToGridLengths and uses the invariant culture, so 150.5 pixels
        /// and one star become "150.5;*" whatever the UI culture.
        /// </summary>
        static string ConvertGridLengthsToString(GridLength first, GridLength second)
        {
            var glc = new GridLengthConverter();
            var a = glc.ConvertToInvariantString(first);
            var b = glc.ConvertToInvariantString(second);
            return a + ";" + b;
        }

        /// <summary>
        /// Zero counts as absent because a missing double member stays 0, so a genuinely saved left
        /// or top of 0 also reverts to 100.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (MainWindowLeft == 0) MainWindowLeft = 100;
            if (MainWindowTop == 0) MainWindowTop = 100;
            if (MainWindowWidth == 0) MainWindowWidth = 700;
            if (MainWindowHeight == 0) MainWindowHeight = 500;
            if (_mainWindowColumnWidths == null) _mainWindowColumnWidths = "*;*";
            if (_mainWindowRowHeights == null) _mainWindowRowHeights = "4*;*";
            if (_endPoints == null) _endPoints = new List<EndPointSettings>();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One saved end point, its host name and TCP port, stored in Settings.EndPoints and serialized
    /// with it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/GlowView")]
    class EndPointSettings
    {
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public int Port { get; set; }
    }
}
