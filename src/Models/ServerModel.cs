/*
 * Holds the editable settings of one race-server preset as bindable properties and converts them
 * to and from two INI files, a server config and an entry list. Setters notify only on change and
 * keep linked values consistent: MaxClients is capped by the selected track's pit count, RaceLap
 * and TimedRaceTime exclude each other, SunAngle sets RaceTime for every weather, and several
 * setters recompute the bandwidth figure and entry-count label. loadConfig calls resetServer for
 * defaults, then overlays file values onto car, track and weather lists that are filled before it
 * runs. saveConfig rebuilds both files from current state, and the IDataErrorInfo indexer supplies
 * validation messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using acServerManager.Utilities;
using IniParser;
using IniParser.Model;
using System.Windows;

namespace acServerManager.Models
{
    /// <summary>
    /// Works as a view model. INotifyPropertyChanged lets bound controls follow each setter, and
    /// IDataErrorInfo lets them show the messages built by the indexer near the end of the class.
    /// The option lists are created in the constructor, while the car, track, weather and
    /// dynamic-track lists are not filled anywhere in this class.
    /// </summary>
    public class ServerModel : IDataErrorInfo, System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, or does nothing when no handler is attached.
        /// Most setters call it only after the backing field has changed; SunAngle and
        /// checkEntriesCountValidity call it unconditionally.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region Server Properties

        private string _serverName;
        /// <summary>
        /// Most setters in this region follow one pattern: compare with the backing field, store,
        /// then notify. Assigning an equal value therefore raises no event and runs none of the
        /// setter's side effects.
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
            set { if (_serverName != value) {
                    _serverName = value; 
                    OnPropertyChanged("ServerName");
                } }
        }

        /// <summary>
        /// Written to and read from the server section as given; only the FTP password further down
        /// passes through StringCipher.
        /// </summary>
        private string _serverPsw;
        public string ServerPsw
        {
            get { return _serverPsw; }
            set{if (_serverPsw != value){_serverPsw = value; OnPropertyChanged("ServerPsw");}}
        }
        private string _adminPsw;
        public string AdminPsw
        {
            get { return _adminPsw; }
            set { if (_adminPsw != value) { _adminPsw = value; OnPropertyChanged("AdminPsw"); } }
        }

        /// <summary>
        /// Paired with ExServerExe in validation: a batch path without an executable path is
        /// reported under both names unless a load is in progress. Both are kept in the data
        /// section of the config, not the server section.
        /// </summary>
        private string _exServerBat;
        public string ExServerBat
        {
            get { return _exServerBat; }
            set
            {
                if (_exServerBat != value)
                {
                    _exServerBat = value;
                    OnPropertyChanged("ExServerBat");
                }
            }
        }
        private string _exServerExe;
        public string ExServerExe
        {
            get { return _exServerExe; }
            set
            {
                if (_exServerExe != value)
                {
                    _exServerExe = value;
                    OnPropertyChanged("ExServerExe");
                }
            }
        }
        /// <summary>
        /// Stored in the data section as "1" or "0"; when the key is missing on load, the false set
        /// by resetServer stays.
        /// </summary>
        private bool _ExServerHideWin;
        public bool ExServerHideWin
        {
            get { return _ExServerHideWin; }
            set
            {
                if (_ExServerHideWin != value)
                {
                    _ExServerHideWin = value;
                    OnPropertyChanged("ExServerHideWin");
                }
            }
        }
        /// <summary>
        /// UDPPort, TCPPort and HTTPPort default to 9600, 9600 and 8081 in resetServer. A missing
        /// key on load becomes 0 through Convert.ToUInt16, which the validator then reports.
        /// </summary>
        private ushort _UDPPort;
        public ushort UDPPort
        {
            get { return _UDPPort; }
            set { if (_UDPPort != value) { _UDPPort = value; OnPropertyChanged("UDPPort"); } }
        }
        private ushort _TCPPort;
        public ushort TCPPort
        {
            get { return _TCPPort; }
            set { if (_TCPPort != value) { _TCPPort = value; OnPropertyChanged("TCPPort"); } }
        }
        private ushort _HTTPPort;
        public ushort HTTPPort
        {
            get { return _HTTPPort; }
            set { if (_HTTPPort != value) { _HTTPPort = value; OnPropertyChanged("HTTPPort"); } }
        }
        private bool _LoopMode;
        public bool LoopMode
        {
            get { return _LoopMode; }
            set { if (_LoopMode != value) { _LoopMode = value; OnPropertyChanged("LoopMode"); } }
        }
        /// <summary>
        /// loadConfig always sets this to true and saveConfig always writes "1", so the value held
        /// here never reaches the file.
        /// </summary>
        private bool _SleepTime;
        public bool SleepTime
        {
            get { return _SleepTime; }
            set { if (_SleepTime != value) { _SleepTime = value; OnPropertyChanged("SleepTime"); } }
        }
        private bool _ShowOnLobby;
        public bool ShowOnLobby
        {
            get { return _ShowOnLobby; }
            set { if (_ShowOnLobby != value) { _ShowOnLobby = value; OnPropertyChanged("ShowOnLobby"); } }
        }
        private ushort _PacketHZ;
        public ushort PacketHZ
        {get { return _PacketHZ; }
            // Changing the send rate recomputes BandWidth and the entries label through
            // checkEntriesCountValidity, because the bandwidth estimate is proportional to this
            // value.
            set { if (_PacketHZ != value) {
                    _PacketHZ = value; checkEntriesCountValidity(); OnPropertyChanged("PacketHZ");
                } }
        }
        private ushort _SendBuffer;
        public ushort SendBuffer
        {
            get { return _SendBuffer; }
            set { if (_SendBuffer != value) { _SendBuffer = value; OnPropertyChanged("SendBuffer"); } }
        }
        private ushort _RecvBuffer;
        public ushort RecvBuffer
        {
            get { return _RecvBuffer; }
            set { if (_RecvBuffer != value) { _RecvBuffer = value; OnPropertyChanged("RecvBuffer"); } }
        }
        /// <summary>
        /// Triggers the same recomputation as PacketHZ, although setBandWidth does not read it.
        /// saveConfig writes no key for it, and loadConfig resets it to false.
        /// </summary>
        private bool _BWOptimizer;
        public bool BWOptimizer
        {
            get { return _BWOptimizer; }
            set { if (_BWOptimizer != value) { _BWOptimizer = value; checkEntriesCountValidity(); OnPropertyChanged("BWOptimizer"); } }
        }
        /// <summary>
        /// Pick-up mode decides three things elsewhere: whether fewer entries than MaxClients makes
        /// the entry count invalid, whether the booking section may be written, and whether
        /// saveConfig writes every entry or only those with a driver GUID.
        /// </summary>
        private bool _PickUpMode;
        public bool PickUpMode
        {
            get { return _PickUpMode; }
            set { if (_PickUpMode != value) { _PickUpMode = value; checkEntriesCountValidity(); OnPropertyChanged("PickUpMode"); } }
        }
        private ushort _RaceOverTime;
        public ushort RaceOverTime
        {
            get { return _RaceOverTime; }
            set { if (_RaceOverTime != value) { _RaceOverTime = value; OnPropertyChanged("RaceOverTime"); } }
        }
        /// <summary>
        /// loadConfig reads this only when its key exists; otherwise the 120 set by resetServer
        /// stays. The validator accepts 1 and above.
        /// </summary>
        private ushort _QualPerc;
        public ushort QualPerc
        {
            get { return _QualPerc; }
            set { if (_QualPerc != value) { _QualPerc = value; OnPropertyChanged("QualPerc"); } }
        }
        /// <summary>
        /// Derived from SunAngle as "HH:mm" text and copied to every weather; assigning it directly
        /// does not change SunAngle.
        /// </summary>
        private string _RaceTime;
        public string RaceTime
        {
            get { return _RaceTime; }
            set { if (_RaceTime != value) { _RaceTime = value; OnPropertyChanged("RaceTime"); } }
        }
        private short _sunAngle;
        public short SunAngle
        {
            get {  return _sunAngle; }
            // Unlike the other setters there is no equality check, so every assignment, even of
            // the same angle, rebuilds RaceTime, pushes it to all weathers and raises SunAngle.
            set { 
            _sunAngle = value;
            // The computed time starts at 13:00 on a fixed date; only hour and minute are kept by
            // the format below.
            DateTime d = new DateTime(2000,1, 1, 13, 0, 0);
            // Only nonzero multiples of 8 shift the time, by 30 minutes per step of 8: 16 gives 2
            // steps and 14:00, -48 gives -6 steps and 10:00, while 12 is not a multiple and leaves
            // 13:00.
            if (_sunAngle != 0 && _sunAngle % 8 == 0)
            {
                int quarterHours = _sunAngle / 8;
                d = d.AddMinutes( 30 * quarterHours);
            }
            RaceTime = string.Format("{0:HH:mm}", d);
            // _weathers is null until resetServer creates the list, so a SunAngle set before that
            // only updates RaceTime.
            if (_weathers != null)
            {
                foreach (var w in _weathers)
                {
                    w.RaceTime = RaceTime;
                }
            }
            OnPropertyChanged("SunAngle");
            }
        }
        private ushort _KickVoteQuorum;
        public ushort KickVoteQuorum
        {
            get { return _KickVoteQuorum; }
            set { if (_KickVoteQuorum != value) { _KickVoteQuorum = value; OnPropertyChanged("KickVoteQuorum"); } }
        }
        private ushort _SessionVoteQuorum;
        public ushort SessionVoteQuorum
        {
            get { return _SessionVoteQuorum; }
            set { if (_SessionVoteQuorum != value) { _SessionVoteQuorum = value; OnPropertyChanged("SessionVoteQuorum"); } }
        }
        private ushort _VoteQuorumDuration;
        public ushort VoteQuorumDuration
        {get { return _VoteQuorumDuration; }
            set { if (_VoteQuorumDuration != value) { _VoteQuorumDuration = value; OnPropertyChanged("VoteQuorumDuration"); } }
        }
        /// <summary>
        /// Replaced in the constructor by a list of two modes with values 0 and 1; resetServer
        /// selects the first, and loadConfig picks the item whose ItemValue matches the file.
        /// </summary>
        private ObservableCollection<ComboItemShort> _BlackListValues = new ObservableCollection<ComboItemShort>();
        public ObservableCollection<ComboItemShort> BlackListValues
        {
            get { return _BlackListValues; }
            set { if (_BlackListValues != value) { _BlackListValues = value; OnPropertyChanged("BlackListValues"); } }
        }
        private ComboItemShort _BlackList;
        public ComboItemShort BlackList
        {
            get { return _BlackList; }
            set { if (_BlackList != value) { _BlackList = value; OnPropertyChanged("BlackList"); } }
        }
        /// <summary>
        /// Booking and BookingTime reach the file only when Booking is on and PickUpMode is off;
        /// loadConfig turns Booking on only when a booking section exists.
        /// </summary>
        private bool _Booking;
        public bool Booking
        {
            get { return _Booking; }
            set { if (_Booking != value) { _Booking = value; OnPropertyChanged("Booking"); } }
        }
        private ushort _BookingTime;
        public ushort BookingTime
        {
            get { return _BookingTime; }
            set
            {
                if (_BookingTime != value)
                {
                    _BookingTime = value;
                    OnPropertyChanged("BookingTime");
                }
            }
        }
        private bool _Practice;
        public bool Practice
        {
            get { return _Practice; }
            set { if (_Practice != value) { _Practice = value; OnPropertyChanged("Practice"); } }
        }
        private ushort _PracticeTime;
        public ushort PracticeTime
        {
            get { return _PracticeTime; }
            set
            {
                if (_PracticeTime != value)
                {
                    _PracticeTime = value;
                    OnPropertyChanged("PracticeTime");
                }
            }
        }
        private bool _Qualify;
        public bool Qualify
        {
            get { return _Qualify; }
            set { if (_Qualify != value) { _Qualify = value; OnPropertyChanged("Qualify"); } }
        }
        private ushort _QualifyTime;
        public ushort QualifyTime
        {
            get { return _QualifyTime; }
            set
            {
                if (_QualifyTime != value)
                {
                    _QualifyTime = value;
                    OnPropertyChanged("QualifyTime");
                }
            }
        }
        private bool _Race;
        public bool Race
        {
            get { return _Race; }
            set { if (_Race != value) { _Race = value; OnPropertyChanged("Race"); } }
        }
        private ushort _RaceLap;
        public ushort RaceLap
        {
            get { return _RaceLap; }
            set { if (_RaceLap != value) {
                    _RaceLap = value;
                    OnPropertyChanged("RaceLap");
                    // A nonzero lap count clears TimedRaceTime, whose setter then leaves RaceLap
                    // alone because it received 0. So at most one of the two race lengths is
                    // nonzero; RaceLap 10 followed by TimedRaceTime 30 leaves RaceLap 0.
                    if (value != 0)
                    {
                        TimedRaceTime = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Saved as "1" only for a timed race; loadConfig reads it only when the race section gives
        /// no laps.
        /// </summary>
        private bool _RaceExtraLap;
        public bool RaceExtraLap
        {
            get { return _RaceExtraLap; }
            set
            {
                if (_RaceExtraLap != value) { _RaceExtraLap = value; OnPropertyChanged("RaceExtraLap"); }
            }
        }
        private ushort _TimedRaceTime;
        public ushort TimedRaceTime
        {
            get { return _TimedRaceTime; }
            set
            {
                if (_TimedRaceTime != value)
                {
                    _TimedRaceTime = value;
                    OnPropertyChanged("TimedRaceTime");
                    // Mirrors RaceLap: a nonzero duration zeroes the lap count, making the race
                    // timed. Setting either one to 0 changes nothing else, which stops the two
                    // setters from calling each other without end.
                    if (value != 0)
                    {
                        RaceLap = 0;
                    }
                }
            }
        }
        private ushort _MandatoryPitStart;
        public ushort MandatoryPitStart
        {
            get { return _MandatoryPitStart; }
            set { if (_MandatoryPitStart != value) { _MandatoryPitStart = value; OnPropertyChanged("MandatoryPitStart"); } }
        }
        private ushort _MandatoryPitEnd;
        public ushort MandatoryPitEnd
        {
            get { return _MandatoryPitEnd; }
            set { if (_MandatoryPitEnd != value) { _MandatoryPitEnd = value; OnPropertyChanged("MandatoryPitEnd"); } }
        }
        private short _ReversedGrid;
        public short ReversedGrid
        {
            get { return _ReversedGrid; }
            set { if (_ReversedGrid != value) { _ReversedGrid = value; OnPropertyChanged("ReversedGrid"); } }
        }
        /// <summary>
        /// The validator wants at least 10; loadConfig keeps the reset value 60 when the key is
        /// missing.
        /// </summary>
        private ushort _ResultScreen;
        public ushort ResultScreen
        {
            get { return _ResultScreen; }
            set { if (_ResultScreen != value) { _ResultScreen = value; OnPropertyChanged("ResultScreen"); } }
        }
        private bool _DisableGasCut;
        public bool DisableGasCut
        {
            get { return _DisableGasCut; }
            set { if (_DisableGasCut != value) { _DisableGasCut = value; OnPropertyChanged("DisableGasCut"); } }
        }
        /// <summary>
        /// The validator accepts 1 to 10; loadConfig keeps 1 when the key is missing.
        /// </summary>
        private ushort _TimeOfDayMult;
        public ushort TimeOfDayMult
        {
            get { return _TimeOfDayMult; }
            set { if (_TimeOfDayMult != value) { _TimeOfDayMult = value; OnPropertyChanged("TimeOfDayMult"); } }
        }
        private bool _LockedEntry;
        public bool LockedEntry
        {
            get { return _LockedEntry; }
            set { if (_LockedEntry != value) { _LockedEntry = value; OnPropertyChanged("LockedEntry"); } }
        }
        /// <summary>
        /// Read from the race section; the validator wants at least 20 while Race is on.
        /// </summary>
        private ushort _RaceWaitTime;
        public ushort RaceWaitTime
        {
            get { return _RaceWaitTime; }
            set
            {
                if (_RaceWaitTime != value)
                {
                    _RaceWaitTime = value;
                    OnPropertyChanged("RaceWaitTime");
                }
            }
        }
        /// <summary>
        /// FuelRate and TireWearRate are valid from 0 to 500 and DamageRate from 0 to 400; all
        /// three come straight from the server section, a missing key giving 0.
        /// </summary>
        private ushort _FuelRate;
        public ushort FuelRate
        {
            get { return _FuelRate; }
            set { if (_FuelRate != value) { _FuelRate = value; OnPropertyChanged("FuelRate"); } }
        }
        private ushort _DamageRate;
        public ushort DamageRate
        {
            get { return _DamageRate; }
            set { if (_DamageRate != value) { _DamageRate = value; OnPropertyChanged("DamageRate"); } }
        }
        /// <summary>
        /// UDP_PluginAddress and AuthPluginAddress are copied straight from the file on load, so a
        /// missing key makes them null rather than empty.
        /// </summary>
        private string _UDP_PluginAddress = string.Empty;
        public string UDP_PluginAddress
        {
            get { return _UDP_PluginAddress; }
            set { if (_UDP_PluginAddress != value) { _UDP_PluginAddress = value; OnPropertyChanged("UDP_PluginAddress"); } }
        }
        private string _AuthPluginAddress = string.Empty;
        public string AuthPluginAddress
        {
            get { return _AuthPluginAddress; }
            set { if (_AuthPluginAddress != value) { _AuthPluginAddress = value; OnPropertyChanged("AuthPluginAddress"); } }
        }
        private ushort _UDP_PluginLocalPort;
        public ushort UDP_PluginLocalPort
        {
            get { return _UDP_PluginLocalPort; }
            set { if (_UDP_PluginLocalPort != value) { _UDP_PluginLocalPort = value; OnPropertyChanged("UDP_PluginLocalPort"); } }
        }
        private ushort _TireWearRate;
        public ushort TireWearRate
        {
            get { return _TireWearRate; }
            set { if (_TireWearRate != value) { _TireWearRate = value; OnPropertyChanged("TireWearRate"); } }
        }
        private string _Description = string.Empty;
        public string Description
        {
            get { return _Description; }
            set { if (_Description != value) { _Description = value; OnPropertyChanged("Description"); } }
        }
        private string _Welcome = string.Empty;
        public string Welcome
        {
            get { return _Welcome; }
            set { if (_Welcome != value) { _Welcome = value; OnPropertyChanged("Welcome"); } }
        }
        private string _WelcomePath = string.Empty;
        public string WelcomePath
        {
            get { return _WelcomePath; }
            set { if (_WelcomePath != value) {
                    _WelcomePath = value;
                    // A path also sets Welcome to "cfg/" plus its file name, so
                    // C:\msgs\welcome.txt gives cfg/welcome.txt; a blank path clears Welcome. The
                    // file itself is not checked here; loadConfig, saveConfig and the validator
                    // test File.Exists separately.
                    if (!String.IsNullOrWhiteSpace(_WelcomePath)) {
                        Welcome = @"cfg/" + Path.GetFileName(_WelcomePath);
                    }else
                    {
                        Welcome = "";
                    }
                    OnPropertyChanged("WelcomePath"); } }
        }
        /// <summary>
        /// Derived only: setHasFTP recomputes it whenever one of the four FTP fields changes, and
        /// nothing else in this class sets it.
        /// </summary>
        private bool _HasFTP;
        public bool HasFTP { get { return _HasFTP; } set { if (_HasFTP != value) { _HasFTP = value; OnPropertyChanged("HasFTP"); } } }

        private string _FTPHost = string.Empty;
        public string FTPHost
        {get { return _FTPHost; }
            // Each FTP setter calls setHasFTP, which trims all four fields, so none of them may be
            // null at the time any of them is assigned; the fields start as empty strings.
            set { if (_FTPHost != value) { _FTPHost = value;setHasFTP(); OnPropertyChanged("FTPHost"); } }
        }
        private string _FTPLogin = string.Empty;
        public string FTPLogin
        {get { return _FTPLogin; }
            set { if (_FTPLogin != value) { _FTPLogin = value; setHasFTP(); OnPropertyChanged("FTPLogin"); } }
        }
        private string _FTPPsw = string.Empty;
        public string FTPPsw
        {
            get { return _FTPPsw; }
            set { if (_FTPPsw != value) { _FTPPsw = value; setHasFTP(); OnPropertyChanged("FTPPsw"); } }
        }
        private string _FTPFolder = string.Empty;
        public string FTPFolder
        {
            get { return _FTPFolder; }
            set { if (_FTPFolder != value) { _FTPFolder = value; setHasFTP(); OnPropertyChanged("FTPFolder"); } }
        }
        private bool _IsLinux;
        public bool IsLinux { get { return _IsLinux; } set { if (_IsLinux != value) { _IsLinux = value; OnPropertyChanged("IsLinux"); } } }

        private bool _IsHTTPS;
        public bool IsHTTPS { get { return _IsHTTPS; } set { if (_IsHTTPS != value) { _IsHTTPS = value; OnPropertyChanged("IsHTTPS"); } } }

        /// <summary>
        /// True only when host, login, password and folder are all non-blank after trimming; a host
        /// and login with an empty password gives false.
        /// </summary>
        private void setHasFTP()
        {
            HasFTP = _FTPHost.Trim() != string.Empty && _FTPLogin.Trim() != string.Empty && _FTPPsw.Trim() != string.Empty && _FTPFolder.Trim() != string.Empty; 
        }
        /// <summary>
        /// Text produced by setBandWidth with two decimals in the current culture; nothing in this
        /// class reads it back.
        /// </summary>
        private string _BandWidth = string.Empty;
        public string BandWidth
        {
            get { return _BandWidth; }
            set { if (_BandWidth != value ) { _BandWidth = value; OnPropertyChanged("BandWidth"); } }
        }
        private PresetModel _selectedPreset;
        public PresetModel SelectedPreset
        {
            get { return _selectedPreset; }
            set
            {
                if (_selectedPreset != value)
                {
                    _selectedPreset = value;
                    OnPropertyChanged("SelectedPreset");
                }
            }
        }
        private ObservableCollection<PresetModel> _presetsValues = new ObservableCollection<PresetModel>();
        public ObservableCollection<PresetModel> PresetsValues
        {
            get { return _presetsValues; }
            set
            {
                if (_presetsValues != value)
                {
                    _presetsValues = value;
                    OnPropertyChanged("PresetsValues");
                }
            }
        }
        private DriverModel _selectedDriver;
        public DriverModel SelectedDriver
        {
            get { return _selectedDriver; }
            set
            {
                if (_selectedDriver != value)
                {
                    _selectedDriver = value;
                    OnPropertyChanged("SelectedDriver");
                }
            }
        }
        private ObservableSortedList<DriverModel> _DriversValues = new ObservableSortedList<DriverModel>();
        public ObservableSortedList<DriverModel> DriversValues
        {
            get { return _DriversValues; }
            set
            {
                if (_DriversValues != value)
                {
                    _DriversValues = value;
                    OnPropertyChanged("DriversValues");
                }
            }
        }
        private TrackModel _selectedTrack;
        public TrackModel SelectedTrack
        {
            get { return _selectedTrack; }
            set
            {
                if (_selectedTrack != value)
                {
                    _selectedTrack = value;
                    // Choosing a track can only lower MaxClients, to the pit count when that is
                    // smaller; a larger pit count leaves MaxClients unchanged. The new track must
                    // not be null, since its PitNumber is read here.
                    if (_selectedTrack.PitNumber < _maxClients)
                    {
                        MaxClients = _selectedTrack.PitNumber;
                    }
                    OnPropertyChanged("SelectedTrack");
                }
            }
        }
        private ObservableSortedList<TrackModel> _tracksValues = new ObservableSortedList<TrackModel>();
        public ObservableSortedList<TrackModel> TracksValues
        {
            get { return _tracksValues; }
            set
            {
                if (_tracksValues != value)
                {
                    _tracksValues = value;
                    OnPropertyChanged("TracksValues");
                }
            }
        }
        /// <summary>
        /// Public auto-properties act as backing stores for EntriesCountIsValid and EntriesLabel;
        /// writing them directly skips the change notification.
        /// </summary>
        public bool _entriesCountIsValid { get; set; }
        public bool EntriesCountIsValid
        {
            get { return _entriesCountIsValid; }
            set
            {
                if (_entriesCountIsValid != value)
                {
                    _entriesCountIsValid = value;
                    OnPropertyChanged("EntriesCountIsValid");
                }
            }
        }
        /// <summary>
        /// Holds the "[entries / MaxClients]" text built by checkEntriesCountValidity.
        /// </summary>
        public string _entriesLabel { get; set; }
        public string EntriesLabel
        {
            get { return _entriesLabel; }
            set
            {
                if (_entriesLabel != value)
                {
                    _entriesLabel = value;
                    OnPropertyChanged("EntriesLabel");
                }
            }
        }
        /// <summary>
        /// Saved trimmed in the data section; loadConfig sets it to an empty string when the key is
        /// missing.
        /// </summary>
        public string _externalLink { get; set; }
        public string ExternalLink
        {
            get { return _externalLink; }
            set
            {
                if (_externalLink != value)
                {
                    _externalLink = value;
                    OnPropertyChanged("ExternalLink");
                }
            }
        }
        /// <summary>
        /// The entry that removeEntry, moveEntryUp and moveEntryDown act on; resetServer clears it.
        /// </summary>
        private EntryListModel _selectedEntrySkin;
        public EntryListModel SelectedEntrySkin
        {
            get { return _selectedEntrySkin; }
            set
            {
                if (_selectedEntrySkin != value)
                {
                    _selectedEntrySkin = value;
                    OnPropertyChanged("SelectedEntrySkin");
                }
            }
        }

        /// <summary>
        /// Order matters: updateEntryNumbers numbers entries by position, and saveConfig writes
        /// them in this order as numbered car sections.
        /// </summary>
        private ObservableCollection<EntryListModel> _entrySkinValues = new ObservableCollection<EntryListModel>();

        public ObservableCollection<EntryListModel> EntrySkinValues
        {
            get { return _entrySkinValues; }
            set
            {
                if (_entrySkinValues != value)
                {
                    _entrySkinValues = value;
                    OnPropertyChanged("EntrySkinValues");
                }
            }
        }
        private CarModel _selectedCarModel;
        public CarModel SelectedCarModel
        {
            get { return _selectedCarModel; }
            set
            {
                if (_selectedCarModel != value)
                {
                    _selectedCarModel = value;
                    OnPropertyChanged("SelectedCarModel");
                }
            }
        }
        /// <summary>
        /// Each car's IsChecked flag marks it as part of the server; loadConfig sets it from the
        /// CARS key, and saveConfig writes the checked folder names back.
        /// </summary>
        private ObservableSortedList<CarModel> _carsValues = new ObservableSortedList<CarModel>();
        public ObservableSortedList<CarModel> CarsValues
        {
            get { return _carsValues; }
            set
            {
                if (_carsValues != value)
                {
                    _carsValues = value;
                    OnPropertyChanged("CarsValues");
                }
            }
        }
        /// <summary>
        /// Skins of the checked cars, added per car by addSkins and removed per car by removeSkins;
        /// loadConfig looks up entry skins here.
        /// </summary>
        private ObservableCollection<SkinModel> _skinsValues = new ObservableCollection<SkinModel>();
        public ObservableCollection<SkinModel> SkinsValues
        {
            get { return _skinsValues; }
            set
            {
                if (_skinsValues != value)
                {
                    _skinsValues = value;
                    OnPropertyChanged("SkinsValues");
                }
            }
        }
        /// <summary>
        /// Starts at 2, the same value resetServer sets.
        /// </summary>
        private ushort _maxClients = 2;
        public ushort MaxClients
        {
            get { return _maxClients; }
            set
            {
                if (_maxClients != value) { 
                // The clamp comes after the equality test, so a value above the pit count is cut
                // down to it: with 20 pits, 30 becomes 20. Without a selected track any value is
                // accepted, and the validator skips its range check as well.
                if (SelectedTrack != null)
                {
                    if (value > SelectedTrack.PitNumber)
                    {
                        value = SelectedTrack.PitNumber;
                    }
                }
                    _maxClients = value; checkEntriesCountValidity(); OnPropertyChanged("MaxClients");
                }
            }
        }
        private ushort _maxBallast = 150;
        public ushort MaxBallast
        {
            get { return _maxBallast; }
            set
            {
                if (_maxBallast != value)
                {
                    _maxBallast = value;
                    // Each entry in EntrySkinValues receives the new limit; entries created in
                    // loadConfig get it through their constructor argument.
                    foreach (EntryListModel s in _entrySkinValues)
                    {
                        s.MaxBallast = _maxBallast;
                    }
                    OnPropertyChanged("MaxBallast");
                }
            }
        }
        private short _maxCollisions;
        public short MaxCollisions
        {
            get { return _maxCollisions; }
            set { if (_maxCollisions != value) { _maxCollisions = value; OnPropertyChanged("MaxCollisions"); } }
        }
        private bool _DynTrk;
        public bool DynTrk
        {
            get { return _DynTrk; }
            set { if (_DynTrk != value) { _DynTrk = value; OnPropertyChanged("DynTrk"); } }
        }
        /// <summary>
        /// The validator accepts 80–100 for start, 0–10 for randomness, 0–100 for transfer and
        /// 0–1000 for lap gain; these four properties, not SelectedDynTrk, are what saveConfig
        /// writes.
        /// </summary>
        private ushort _DynTrkStart;
        public ushort DynTrkStart
        {
            get { return _DynTrkStart; }
            set { if (_DynTrkStart != value) { _DynTrkStart = value; OnPropertyChanged("DynTrkStart"); } }
        }
        private ushort _DynTrkRandom;
        public ushort DynTrkRandom
        {
            get { return _DynTrkRandom; }
            set { if (_DynTrkRandom != value) { _DynTrkRandom = value; OnPropertyChanged("DynTrkRandom"); } }
        }
        private ushort _DynTrkTransf;
        public ushort DynTrkTransf
        {
            get { return _DynTrkTransf; }
            set { if (_DynTrkTransf != value) { _DynTrkTransf = value; OnPropertyChanged("DynTrkTransf"); } }
        }
        private ushort _DynTrkLap;
        public ushort DynTrkLap
        {
            get { return _DynTrkLap; }
            set { if (_DynTrkLap != value) { _DynTrkLap = value; OnPropertyChanged("DynTrkLap"); } }
        }
        private DynTrackModel _SelectedDynTrk = new DynTrackModel();
        public DynTrackModel SelectedDynTrk {
            get { return _SelectedDynTrk; }
            set { if (_SelectedDynTrk != value) {
                    _SelectedDynTrk = value;
                    // Picking a dynamic-track model copies its four values into the individual
                    // DynTrk properties; later edits to those properties do not flow back into the
                    // model.
                    DynTrkStart = _SelectedDynTrk.StartValue;
                    DynTrkLap = _SelectedDynTrk.LapGain;
                    DynTrkRandom = _SelectedDynTrk.Randomness;
                    DynTrkTransf = _SelectedDynTrk.Transferred;
                    OnPropertyChanged("SelectedDynTrk");
                } }
        }
        /// <summary>
        /// Not created in this class; loadConfig reads its first element, so it must be assigned
        /// and non-empty before loading.
        /// </summary>
        public ObservableCollection<DynTrackModel> DynTrkValues { get; set; }
        private short _allowedTires;
        public short AllowedTires
        {
            get { return _allowedTires; }
            set { if (_allowedTires != value) { _allowedTires = value; OnPropertyChanged("AllowedTires"); } }
        }
        public ObservableCollection<short> AllowedTiresValues { get; set; }
        private short _threads;
        public short Threads
        {
            get { return _threads; }
            set { if (_threads != value) { _threads = value; OnPropertyChanged("Threads"); } }
        }
        /// <summary>
        /// Threads 2 to 8; loadConfig only accepts a file value found in this list.
        /// </summary>
        public ObservableCollection<short> ThreadValues { get; set; }
        /// <summary>
        /// These initial selections are separate ComboItemShort instances; resetServer replaces
        /// them with items taken from the value lists built in the constructor.
        /// </summary>
        private ComboItemShort _ConsoleType = new ComboItemShort("", 0);
        public ComboItemShort ConsoleType
        {
            get { return _ConsoleType; }
            set { if (_ConsoleType != value) { _ConsoleType = value; OnPropertyChanged("ConsoleType"); } }
        }
        public ObservableCollection<ComboItemShort> ConsoleTypeValues { get; set; }
        private ComboItemShort _TCAllowed  = new ComboItemShort("Factory", 1);
        public ComboItemShort TCAllowed
        {
            get { return _TCAllowed; }
            set { if (_TCAllowed != value) { _TCAllowed = value; OnPropertyChanged("TCAllowed"); } }
        }
        public ObservableCollection<ComboItemShort> TCAllowedValues { get; set; }
        private ComboItemShort _ABSAllowed  = new ComboItemShort("Factory", 1);
        public ComboItemShort ABSAllowed
        {
            get { return _ABSAllowed; }
            set { if (_ABSAllowed != value) { _ABSAllowed = value; OnPropertyChanged("ABSAllowed"); } }
        }
        public ObservableCollection<ComboItemShort> ABSAllowedValues { get; set; }
        private ComboItemShort _JumpStart = new ComboItemShort("Teleport To Pit", 1);
        public ComboItemShort JumpStart
        {
            get { return _JumpStart; }
            set { if (_JumpStart != value) { _JumpStart = value; OnPropertyChanged("JumpStart"); } }
        }
        public ObservableCollection<ComboItemShort> JumpStartValues { get; set; }
        private bool _Stability;
        public bool Stability
        {
            get { return _Stability; }
            set { if (_Stability != value) { _Stability = value; OnPropertyChanged("Stability"); } }
        }
        private bool _AutoClutch;
        public bool AutoClutch
        {
            get { return _AutoClutch; }
            set { if (_AutoClutch != value) { _AutoClutch = value; OnPropertyChanged("AutoClutch"); } }
        }
        private bool _TireBlankets;
        public bool TireBlankets
        {
            get { return _TireBlankets; }
            set { if (_TireBlankets != value) { _TireBlankets = value; OnPropertyChanged("TireBlankets"); } }
        }
        private bool _PracticeOpen;
        public bool PracticeOpen
        {
            get { return _PracticeOpen; }
            set { if (_PracticeOpen != value) { _PracticeOpen = value; OnPropertyChanged("PracticeOpen"); } }
        }
        private bool _QualifyOpen;
        public bool QualifyOpen
        {
            get { return _QualifyOpen; }
            set { if (_QualifyOpen != value) { _QualifyOpen = value; OnPropertyChanged("QualifyOpen"); } }
        }
        /// <summary>
        /// Unlike the other selections, RaceOpen starts null and gets a value only from resetServer
        /// or from a race section in loadConfig; saveConfig reads its ItemValue whenever Race is
        /// on.
        /// </summary>
        private ComboItemShort _RaceOpen;
        public ComboItemShort RaceOpen
        {
            get { return _RaceOpen; }
            set { if (_RaceOpen != value) { _RaceOpen = value; OnPropertyChanged("RaceOpen"); } }
        }
        public ObservableCollection<ComboItemShort> RaceOpenValues { get; set; }
        /// <summary>
        /// Null until resetServer creates it; SunAngle, addWeather, removeWeather and loadConfig
        /// depend on it afterwards.
        /// </summary>
        private ObservableCollection<WeatherModel> _weathers;
        public ObservableCollection<WeatherModel> Weathers
        {
            get { return _weathers; }
            set { if (_weathers != value) { _weathers = value; OnPropertyChanged("Weathers"); } }
        }
        private ObservableSortedList<TyreModel> _tyresValues = new ObservableSortedList<TyreModel>();
        public ObservableSortedList<TyreModel> TyresValues
        {
            get { return _tyresValues; }
            set
            {
                if (_tyresValues != value)
                {
                    _tyresValues = value;
                    OnPropertyChanged("TyresValues");
                }
            }
        }
        /// <summary>
        /// Weather graphics choices; resetServer and addWeather take its first element as the
        /// default, so at least one item must be present.
        /// </summary>
        public ObservableSortedList<WeatherIniModel> WeatherValues { get; set; }
        private bool _ForceMirror;
        public bool ForceMirror
        {
            get { return _ForceMirror; }
            set { if (_ForceMirror != value) { _ForceMirror = value; OnPropertyChanged("ForceMirror"); } }
        }
        /// <summary>
        /// Fixed setups from the data section; entries refer to them by car folder and name, and
        /// removeFixedSetups drops those of one car.
        /// </summary>
        private ObservableSortedList<FixedSetupModel> _fixedSetups = new ObservableSortedList<FixedSetupModel>();
        public ObservableSortedList<FixedSetupModel> FixedSetups
        {
            get { return _fixedSetups; }
            set { if (_fixedSetups != value) { _fixedSetups = value; OnPropertyChanged("FixedSetups"); } }
        }

        #endregion

        /// <summary>
        /// Builds only the option lists; settings stay at field defaults until resetServer or
        /// loadConfig runs. Each ComboItemShort pairs a text with the numeric ItemValue that
        /// loadConfig compares and saveConfig writes.
        /// </summary>
        public ServerModel()
        {
            ExServerExe = string.Empty;
            ExServerBat = string.Empty;
            WeatherValues = new ObservableSortedList<WeatherIniModel>();
            AllowedTiresValues = new ObservableCollection<short> { 0, 1, 2, 3, 4 };
            ThreadValues = new ObservableCollection<short> { 2, 3, 4, 5, 6, 7, 8 };
            JumpStartValues = new ObservableCollection<ComboItemShort>();
            JumpStartValues.Add(new ComboItemShort("Car Locked", 0));
            JumpStartValues.Add(new ComboItemShort("Teleport To Pit", 1));
            JumpStartValues.Add(new ComboItemShort("DriveThrough", 2));
            ConsoleTypeValues = new ObservableCollection<ComboItemShort>();
            ConsoleTypeValues.Add(new ComboItemShort("", 0));
            ConsoleTypeValues.Add(new ComboItemShort("xb1", 1));
            ConsoleTypeValues.Add(new ComboItemShort("ps4", 2));
            ABSAllowedValues = new ObservableCollection<ComboItemShort>();
            ABSAllowedValues.Add(new ComboItemShort("Denied", 0));
            ABSAllowedValues.Add(new ComboItemShort("Factory", 1));
            ABSAllowedValues.Add(new ComboItemShort("Forced", 2));
            TCAllowedValues = new ObservableCollection<ComboItemShort>();
            TCAllowedValues.Add(new ComboItemShort("Denied", 0));
            TCAllowedValues.Add(new ComboItemShort("Factory", 1));
            TCAllowedValues.Add(new ComboItemShort("Forced", 2));
            BlackListValues = new ObservableCollection<ComboItemShort>();
            BlackListValues.Add(new ComboItemShort("Kick Player", 0));
            BlackListValues.Add(new ComboItemShort("Kick Until Restart", 1));
            RaceOpenValues = new ObservableCollection<ComboItemShort>();
            RaceOpenValues.Add(new ComboItemShort("Close", 0));
            RaceOpenValues.Add(new ComboItemShort("Open", 1));
            RaceOpenValues.Add(new ComboItemShort("Close at Start", 2));
        }
        /// <summary>
        /// Restores defaults for every setting and clears per-car data: entries, skins, tyres,
        /// fixed setups, weathers and car selections. It goes through the setters, so side effects
        /// run: SunAngle 0 yields RaceTime 13:00, RaceLap 10 zeroes TimedRaceTime, and MaxClients 2
        /// is clamped by whichever track is still selected.
        /// </summary>
        public void resetServer()
        {
            ServerName = "New Server";
            ServerPsw = string.Empty;
            AdminPsw = "admin";
            MaxCollisions = 5;
            Threads = 2;
            BWOptimizer = false;
            ExServerExe = string.Empty;
            ExServerBat = string.Empty;
            ExServerHideWin = false;
            UDPPort = 9600;
            TCPPort = 9600;
            HTTPPort = 8081;
            ResultScreen = 60;
            DisableGasCut = false;
            TimeOfDayMult = 1;
            PickUpMode = true;
            LoopMode = true;
            SleepTime = true;
            PacketHZ = 18;
            SendBuffer = 0;
            RecvBuffer = 0;
            // Updates RaceTime before the new weather list is built; the weather created below
            // copies that time explicitly.
            SunAngle = 0;
            RaceOverTime = 60;
            KickVoteQuorum = 70;
            SessionVoteQuorum = 70;
            VoteQuorumDuration = 15;
            // The value lists already exist from the constructor; the indexes pick Kick Player
            // here, then Open, Factory, Teleport To Pit and the empty console type further down.
            BlackList = BlackListValues[0];
            ShowOnLobby = true;
            ForceMirror = true;
            Booking = false;
            BookingTime = 5;
            Practice = true;
            PracticeTime = 10;
            PracticeOpen = true;
            Qualify = true;
            QualifyTime = 10;
            QualifyOpen = true;
            Race = true;
            RaceLap = 10;
            TimedRaceTime = 0;
            RaceExtraLap = false;
            MandatoryPitStart = 0;
            MandatoryPitEnd = 0;
            ReversedGrid = 0;
            LockedEntry = false;
            RaceWaitTime = 60;
            QualPerc = 120;
            RaceOpen = RaceOpenValues[1];
            FuelRate = 100;
            DamageRate = 50;
            TireWearRate = 100;
            DynTrk = true;
            DynTrkStart = 98;
            DynTrkRandom = 2;
            DynTrkTransf = 90;
            DynTrkLap = 22;
            MaxBallast = 150;
            AllowedTires = 2;
            ABSAllowed = ABSAllowedValues[1];
            TCAllowed = TCAllowedValues[1];
            JumpStart = JumpStartValues[1];
            ConsoleType = ConsoleTypeValues[0];
            Stability = false;
            AutoClutch = false;
            TireBlankets = true;
            // Set before SelectedTrack changes below, so this clamp uses the previously selected
            // track; selecting the first track afterwards can only lower it further.
            MaxClients = 2;
            Description = string.Empty;
            WelcomePath = string.Empty;
            ExternalLink = string.Empty;
            Booking = false;
            BookingTime = 5;
            FTPFolder= string.Empty;
            FTPHost = string.Empty;
            FTPPsw = string.Empty;
            FTPLogin = string.Empty;
            IsLinux = false;
            EntrySkinValues.Clear();
            SelectedEntrySkin = null;
            SkinsValues.Clear();
            // The fresh list always holds one weather built from the first WeatherValues item, so
            // WeatherValues must not be empty; its RaceTime is copied from the 13:00 computed
            // above.
            Weathers = new ObservableCollection<WeatherModel>();
            Weathers.Add(new WeatherModel(WeatherValues[0], 20, 7, 2, 2, false, 1,0,5,45,5));
            Weathers[0].RaceTime = RaceTime;
            // A new list replaces the old one rather than clearing it, and the setter notifies
            // views bound to FixedSetups.
            FixedSetups = new ObservableSortedList<FixedSetupModel>();
            TyresValues.Clear();
            SelectedDriver = null;
            SelectedCarModel = null;
            // Unchecks every car and empties each car's own fixed-setup list, so no car remains
            // part of the server after a reset.
            foreach (CarModel ccc in CarsValues)
            {
                ccc.IsChecked = false;
                ccc.CarFixedSetups.Clear();
            }
            // With no tracks loaded, SelectedTrack keeps its previous value, which may be null.
            if (TracksValues.Count > 0)
            {
                SelectedTrack = TracksValues[0];
            }
            // Zeroes every car counter, then recomputes bandwidth and the entries label for the
            // default MaxClients and the now empty entry list.
            refreshCounters(null);
            checkEntriesCountValidity();
        }
        /// <summary>
        /// With a car, recounts how many entries use one of its skins: entries of cars A, B, A give
        /// A.Count 2. With null, sets every car's Count to 0 without counting. The callers in this
        /// class pass the car touched by an add or remove.
        /// </summary>
        public void refreshCounters(CarModel cm)
        {
            if (cm != null)
            {
                cm.Count = 0;
                foreach (EntryListModel entryC in EntrySkinValues)
                {
                    // CarModel.Equals decides the match; each entry's Skin and its Car must be
                    // non-null.
                    if (entryC.Skin.Car.Equals(cm))
                    {
                        cm.Count++;
                    }
                }
            }
            else
            {
                foreach (CarModel car in CarsValues)
                {
                    car.Count = 0;
                }
            }
        }

        /// <summary>
        /// Returning null means no object-level error; all messages come from the indexer.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        private void setBandWidth(ushort mc)
        {
            // Estimates bandwidth as 384 × PacketHZ × mc × (mc − 1) divided by 1,000,000, kept as
            // text with two decimals. At 18 Hz, 2 clients give 13,824 → "0.01" and 24 clients give
            // 3,815,424 → "3.82", so the figure grows roughly with the square of the client count.
            float bw = 384f * PacketHZ * mc * (mc-1);
            bw = bw / 1000000;
            BandWidth = bw.ToString("F");
        }

        /// <summary>
        /// Collects the entries whose skin belongs to the given car without changing anything; the
        /// result fits the elList parameter of removeSkins. A null car gives an empty list.
        /// </summary>
        public List<EntryListModel> checkSkinInEntry(CarModel car)
        {
            List<EntryListModel> toRemove = new List<EntryListModel>();
            if (car != null)
            {
                foreach (EntryListModel el in EntrySkinValues)
                {
                    if (el.Skin.Car.Equals(car))
                        toRemove.Add(el);
                }
            }
            return toRemove;
        }

        /// <summary>
        /// Every subfolder of the car's "skins" folder becomes a skin; a car without that folder
        /// has none.
        /// </summary>
        public void addSkins(CarModel car)
        {
            // car.Folder must be set; the skins folder is looked up as a "skins" subfolder joined
            // with a backslash.
            var skinsFolder = new DirectoryInfo(car.Folder.FullName + @"\skins");
            var skins = skinsFolder.Exists ? skinsFolder.GetDirectories() : new DirectoryInfo[0];
            // Skins are gathered in an ObservableSortedList first and then appended to SkinsValues
            // in the order that list holds them; skins of cars added earlier stay before them.
            ObservableSortedList<SkinModel> skinList = new ObservableSortedList<SkinModel>();
            foreach (var dirSkin in skins)
            {
                skinList.Add(new SkinModel(car, dirSkin));
            }
            foreach (SkinModel sk in skinList)
            {
                SkinsValues.Add(sk);
            }
            SelectedCarModel = null;
        }
        /// <summary>
        /// Removes the car's skins and the given entries, then recounts the car and renumbers
        /// entries from 0. elList is not checked against the car, so any entries passed are
        /// removed.
        /// </summary>
        public void removeSkins(CarModel car, List<EntryListModel> elList)
        {
            // Matches are collected first and removed in a second loop, because removing from an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            var toRemove = new List<SkinModel>();
            foreach (var skm in SkinsValues)
            {
                if (skm.Car.Equals(car))
                {
                    toRemove.Add(skm);
                }
            }
            foreach (var skm in toRemove)
            {
                SkinsValues.Remove(skm);
            }
            foreach (var el in elList)
            {
                EntrySkinValues.Remove(el);
            }
            refreshCounters(car);
            updateEntryNumbers();
            SelectedCarModel = null;
        }
        /// <summary>
        /// Loads the car's tyres from two IniData sources, ks_tyres then mod_tyres, skipping a null
        /// source. From each, only the first section whose name equals the car folder name,
        /// ignoring case, is used, and every key becomes a TyreModel built from the key's value and
        /// name.
        /// </summary>
        public void addTyres(CarModel cm)
        {
            if (ks_tyres != null)
            foreach (var sec in ks_tyres.Sections)
            {
                if (sec.SectionName.ToLower() == cm.Folder.Name.ToLower())
                {
                    foreach (var t in sec.Keys)
                    {
                        TyreModel tm = new TyreModel(cm, t.Value, t.KeyName);
                        TyresValues.Add(tm);
                        // The new tyre is marked checked together with every listed tyre sharing
                        // its ShortName, including tyres of other cars.
                        this.editTyres(tm.ShortName, true);
                    }
                    break;
                }
            }
            if (mod_tyres != null)
                foreach (var sec in mod_tyres.Sections)
                {
                    if (sec.SectionName.ToLower() == cm.Folder.Name.ToLower())
                    {
                        foreach (var t in sec.Keys)
                        {
                            TyreModel tm = new TyreModel(cm, t.Value, t.KeyName);
                            TyresValues.Add(tm);
                            // Same effect as editTyres in the first loop: the new tyre and all
                            // tyres with its ShortName become checked.
                            foreach (TyreModel ITEM in TyresValues)
                            {
                                if (ITEM.ShortName == tm.ShortName)
                                {
                                    ITEM.IsChecked = true;
                                }
                            }
                        }
                        break;
                    }
                }
        }
        public void removeTyres(CarModel cm)
        {
            // Walks backwards so RemoveAt never shifts an item not yet visited; removing index 3
            // of 5 leaves indexes 0–2 in place for the next steps.
            for (int i = TyresValues.Count - 1; i >= 0; i--)
            {
                if (TyresValues[i].Car.Equals(cm))
                {
                    TyresValues.RemoveAt(i);
                }
            }
        }
        public void removeFixedSetups(CarModel cm)
        {
            for (int i = FixedSetups.Count - 1; i >= 0; i--)
            {
                // Compares Carname with the folder name case-sensitively, unlike the
                // case-insensitive lookups in loadConfig, then clears the car's own list too.
                if (FixedSetups[i].Carname == cm.Folder.Name)
                {
                    FixedSetups.RemoveAt(i);
                }
            }
            cm.CarFixedSetups.Clear();
        }
        /// <summary>
        /// Sets IsChecked on every tyre with the short name, across all cars; with no match nothing
        /// changes.
        /// </summary>
        public void editTyres(string shortname, bool value)
        {
            foreach (TyreModel tm in TyresValues)
            {
                if (tm.ShortName == shortname)
                {
                    tm.IsChecked = value;
                }
            }
        }
        /// <summary>
        /// True when every car with at least one listed tyre also has at least one checked tyre; an
        /// empty tyre list gives true. Car A with S checked and M unchecked plus car B with only H
        /// unchecked gives false because of B.
        /// </summary>
        public bool checkTyres()
        {
            List<CarModel> carList = new List<CarModel>();
            foreach (TyreModel tyreItem in TyresValues)
            {
                if (!carList.Contains(tyreItem.Car))
                    carList.Add(tyreItem.Car);
            }
            foreach (CarModel carItem in carList)
            {
                bool isOk = false;
                foreach (TyreModel tyreItem in TyresValues)
                {
                    if (tyreItem.Car.Equals(carItem) && tyreItem.IsChecked)
                    {
                        isOk = true;
                    }
                }
                if (!isOk) return false;
            }
            return true;
        }
        /// <summary>
        /// Recomputes BandWidth for MaxClients and rebuilds the entries label. The count is valid
        /// unless pick-up mode is on and there are fewer entries than MaxClients: 3 entries with
        /// MaxClients 5 in pick-up mode give "[3 / 5]" and invalid, while outside pick-up mode any
        /// count is valid.
        /// </summary>
        public void checkEntriesCountValidity()
        {
            setBandWidth(MaxClients);
            if (EntrySkinValues != null)
            {
                EntriesLabel = @"[" + EntrySkinValues.Count + " / " + MaxClients + "]";
                // Raises EntriesLabel again even when the setter just did, and also when the text
                // did not change.
                OnPropertyChanged("EntriesLabel");
                EntriesCountIsValid = true;
                if (PickUpMode && EntrySkinValues.Count < MaxClients)
                {
                    EntriesCountIsValid = false;
                }
            }
        }
        /// <summary>
        /// Removes the selected entry, recounts its car, renumbers the rest from 0 and refreshes
        /// validity; with nothing selected it does nothing.
        /// </summary>
        public void removeEntry()
        {
            if (SelectedEntrySkin != null)
            {
                CarModel cm = SelectedEntrySkin.Skin.Car;
                EntrySkinValues.Remove(SelectedEntrySkin);
                refreshCounters(cm);
                updateEntryNumbers();
                checkEntriesCountValidity();
            }
        }
        public void moveEntryDown()
        {
            if (SelectedEntrySkin != null)
            {
                int i = EntrySkinValues.IndexOf(SelectedEntrySkin);
                // The last entry cannot move down; any other is taken out and reinserted one slot
                // later, so index 1 of 4 goes to index 2.
                if (i == EntrySkinValues.Count - 1) return;
                EntryListModel entry = SelectedEntrySkin;
                EntrySkinValues.Remove(SelectedEntrySkin);
                EntrySkinValues.Insert(i + 1, entry);
                // The moved entry is assigned again so SelectedEntrySkin refers to it after the
                // remove and insert.
                SelectedEntrySkin = entry;
                updateEntryNumbers();
            }
        }
        public void moveEntryUp()
        {
            if (SelectedEntrySkin != null)
            {
                int i = EntrySkinValues.IndexOf(SelectedEntrySkin);
                // The first entry cannot move up; an index of -1 from IndexOf also returns here.
                if (i < 1) return;
                EntryListModel entry = SelectedEntrySkin;
                EntrySkinValues.Remove(SelectedEntrySkin);
                EntrySkinValues.Insert(i - 1, entry);
                SelectedEntrySkin = entry;
                updateEntryNumbers();
            }
        }
        /// <summary>
        /// Numbers entries 0, 1, 2 by list position; run after each removal or move so numbers
        /// match the order saveConfig writes.
        /// </summary>
        public void updateEntryNumbers()
        {
                ushort i = 0;
                foreach (EntryListModel entry in EntrySkinValues)
                {
                    entry.Number = i++;
                }
        }

        /// <summary>
        /// Tyre definitions read by addTyres, one section per car folder; assigned from outside
        /// this class, and a null source is skipped.
        /// </summary>
        public IniData ks_tyres;
        public IniData mod_tyres;
        /// <summary>
        /// Loads config and entry list from the preset folder. Any exception is traced, ends the
        /// loading and gives false; settings read before the failure stay applied.
        /// </summary>
        public bool loadConfig(PresetModel preset)
        {
            try {
                // Both files are looked up inside the preset folder using the Ini file-name
                // constants.
                FileInfo configini = new FileInfo(preset.Folder.FullName + @"\" + Ini.CFG_FILENAME);
                FileInfo entryini = new FileInfo(preset.Folder.FullName + @"\" + Ini.ENTRY_FILENAME);
                this.loadConfig(configini, entryini);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Load Config " + ex.Message);
                // Reset here because an exception leaves the inner loadConfig before it clears the
                // flag itself.
                isLoading = false;
                return false;
            }
        }
        public void addWeather()
        {
            // New weathers use the first WeatherValues item and get Number Count + 1, keeping
            // numbering 1-based and contiguous; RaceTime is copied so it matches SunAngle.
            WeatherModel nw = new WeatherModel(WeatherValues[0], 20, 7, 2, 2, true,Convert.ToUInt16(Weathers.Count +1 ),0,5,45,5);
            nw.RaceTime = RaceTime;
            Weathers.Add(nw);
        }
        public void removeWeather(int index)
        {
            // index must lie within Weathers; the remaining items are renumbered from 1.
            Weathers.RemoveAt(index);
            reOrderWeather();
        }
        private void reOrderWeather()
        {
            // Removing the second of three weathers leaves Numbers 1 and 2.
            int i = 1;
            foreach (WeatherModel ww in Weathers)
            {
                ww.Number = Convert.ToUInt16(i++);
            }
        }
        /// <summary>
        /// True while loadConfig runs; the validator skips the executable and batch check while it
        /// is set.
        /// </summary>
        public bool isLoading = false;
        /// <summary>
        /// When the config file is missing, only the entry-count state is refreshed. Otherwise it
        /// resets to defaults, reads each section that exists and keeps defaults for missing ones,
        /// then reads the entry list if present. Conversion errors and required keys that are
        /// missing throw to the caller.
        /// </summary>
        public void loadConfig(FileInfo config, FileInfo entry)
        {
            if (config.Exists)
            {
                isLoading = true;
                // Resetting first means every key absent from the file keeps a known default and
                // no skins, tyres or entries from an earlier preset remain.
                resetServer();
                // Cars named in the CARS key; only these can supply skins for the entry-list
                // lookups further down.
                List<CarModel> selectedCars = new List<CarModel>();
                FileIniDataParser fileIniData = new FileIniDataParser();
                fileIniData.Parser.Configuration.AssigmentSpacer = "=";
                // A missing section reads as null, which the checks below rely on.
                fileIniData.Parser.Configuration.AllowCreateSectionsOnFly = false;
                IniData parsedDatas = fileIniData.ReadFile(config.FullName);
                if (parsedDatas[Ini.SEC_SERVER] != null)
                {
                    ServerName = parsedDatas[Ini.SEC_SERVER][Ini.NAME];
                    // CARS is split on ';' after lower-casing, and a car is checked when its
                    // lower-cased folder name is in the list, so "Car_A;car_b" checks folders
                    // car_a and CAR_B. The key must exist, since ToLower on a missing key throws.
                    // Each checked car also gets its skins and tyres loaded.
                    string[] carsValue = parsedDatas[Ini.SEC_SERVER][Ini.CARS].ToLower().Split(';');
                    foreach (CarModel car in CarsValues)
                    {
                        car.IsChecked = carsValue.Contains(car.Folder.Name.ToLower());
                        if (car.IsChecked)
                        {
                            selectedCars.Add(car);
                            this.addSkins(car);
                            this.addTyres(car);
                        }
                    }
                    string confTrack = parsedDatas[Ini.SEC_SERVER][Ini.CONFIG_TRACK];
                    if (confTrack == null)
                    {
                        // A missing layout key is read as empty, so it matches tracks whose Layout
                        // is empty.
                        confTrack = string.Empty;
                    }
                    string track = parsedDatas[Ini.SEC_SERVER][Ini.TRACK];
                    foreach (TrackModel tm in TracksValues)
                    {
                        // Folder and layout must both match ignoring case; with no match the track
                        // chosen by resetServer stays selected.
                        if (tm.Layout.ToLower() == confTrack.ToLower() && tm.Foldername.ToLower() == track.ToLower())
                        {
                            SelectedTrack = tm;
                            break;
                        }
                    }
                    // Set through the property so RaceTime is derived before the weathers below
                    // copy it.
                    SunAngle = Convert.ToInt16(parsedDatas[Ini.SEC_SERVER][Ini.SUN_ANGLE]);
                    ServerPsw = parsedDatas[Ini.SEC_SERVER][Ini.PASSWORD];
                    AdminPsw = parsedDatas[Ini.SEC_SERVER][Ini.ADMIN_PASSWORD];
                    // Convert.ToUInt16 turns a missing key (null) into 0 but throws on non-numeric
                    // or out-of-range text, which ends the whole load.
                    UDPPort = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.UDP_PORT]);
                    TCPPort = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.TCP_PORT]);
                    HTTPPort = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.HTTP_PORT]);
                    // Boolean server keys are true unless exactly "0", so a missing key reads as
                    // true.
                    ShowOnLobby = parsedDatas[Ini.SEC_SERVER][Ini.REGISTER_TO_LOBBY] != "0";
                    PickUpMode = parsedDatas[Ini.SEC_SERVER][Ini.PICKUP_MODE_ENABLED] != "0";
                    LoopMode = parsedDatas[Ini.SEC_SERVER][Ini.LOOP_MODE] != "0";
                    // SleepTime and BWOptimizer are forced rather than read.
                    SleepTime = true;
                    DisableGasCut = false;
                    // Optional keys are tested for null first so their absence keeps the default
                    // just assigned instead of becoming 0 or true.
                    if (parsedDatas[Ini.SEC_SERVER][Ini.RACE_GAS_PENALTY_DISABLED] != null)
                        DisableGasCut = parsedDatas[Ini.SEC_SERVER][Ini.RACE_GAS_PENALTY_DISABLED] != "0";
                    TimeOfDayMult = 1;
                    if (parsedDatas[Ini.SEC_SERVER][Ini.TIME_OF_DAY_MULT] != null)
                        TimeOfDayMult = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.TIME_OF_DAY_MULT]);
                    ResultScreen = 60;
                    if (parsedDatas[Ini.SEC_SERVER][Ini.RESULT_SCREEN_TIME] != null)
                        ResultScreen = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.RESULT_SCREEN_TIME]);
                    BWOptimizer = false;
                    // Threads changes only when the file value equals one of 2–8; otherwise the
                    // reset value 2 stays. The same search-and-break pattern picks BlackList,
                    // ABSAllowed, TCAllowed and JumpStart by ItemValue.
                    foreach (short item in ThreadValues)
                    {
                        if (item == Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.NUM_THREADS]))
                        {
                            Threads = item;
                            break;
                        }
                    }
                    PacketHZ = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.CLIENT_SEND_INTERVAL_HZ]);
                    SendBuffer = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.SEND_BUFFER_SIZE]);
                    RecvBuffer = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.RECV_BUFFER_SIZE]);
                    RaceOverTime = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.RACE_OVER_TIME]);
                    KickVoteQuorum = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.KICK_QUORUM]);
                    SessionVoteQuorum = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.VOTING_QUORUM]);
                    VoteQuorumDuration = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.VOTE_DURATION]);
                    foreach (ComboItemShort item in BlackListValues)
                    {
                        if (item.ItemValue == Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.BLACKLIST_MODE]))
                        {
                            BlackList = item;
                            break;
                        }
                    }
                    FuelRate = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.FUEL_RATE]);
                    DamageRate = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.DAMAGE_MULTIPLIER]);
                    TireWearRate = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.TYRE_WEAR_RATE]);
                    AllowedTires = Convert.ToInt16(parsedDatas[Ini.SEC_SERVER][Ini.ALLOWED_TYRES_OUT]);
                    foreach (ComboItemShort item in ABSAllowedValues)
                    {
                        if (item.ItemValue == Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.ABS_ALLOWED]))
                        {
                            ABSAllowed = item;
                            break;
                        }
                    }
                    foreach (ComboItemShort item in TCAllowedValues)
                    {
                        if (item.ItemValue == Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.TC_ALLOWED]))
                        {
                            TCAllowed = item;
                            break;
                        }
                    }
                    foreach (ComboItemShort item in JumpStartValues)
                    {
                        if (item.ItemValue == Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.JUMP_START]))
                        {
                            JumpStart = item;
                            break;
                        }
                    }
                    MaxCollisions = Convert.ToInt16(parsedDatas[Ini.SEC_SERVER][Ini.MAX_CONTACTS_PER_KM]);
                    Stability = parsedDatas[Ini.SEC_SERVER][Ini.STABILITY_ALLOWED] != "0";
                    AutoClutch = parsedDatas[Ini.SEC_SERVER][Ini.AUTOCLUTCH_ALLOWED] != "0";
                    TireBlankets = parsedDatas[Ini.SEC_SERVER][Ini.TYRE_BLANKETS_ALLOWED] != "0";
                    ForceMirror = parsedDatas[Ini.SEC_SERVER][Ini.FORCE_VIRTUAL_MIRROR] != "0";
                    // Read after the track was selected, so the setter clamps it to that track's
                    // pit count.
                    MaxClients = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.MAX_CLIENTS]);
                    MaxBallast = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.MAX_BALLAST_KG]);
                    if (parsedDatas[Ini.SEC_SERVER][Ini.LOCKED_ENTRY_LIST] != null)
                    {
                        LockedEntry = parsedDatas[Ini.SEC_SERVER][Ini.LOCKED_ENTRY_LIST] != "0";
                    }
                    MandatoryPitStart = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.RACE_PIT_WINDOW_START]);
                    MandatoryPitEnd = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.RACE_PIT_WINDOW_END]);
                    ReversedGrid = Convert.ToInt16(parsedDatas[Ini.SEC_SERVER][Ini.REVERSED_GRID_RACE_POSITIONS]);
                    if (parsedDatas[Ini.SEC_SERVER][Ini.QUALIFY_MAX_WAIT_PERC] != null)
                        QualPerc = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.QUALIFY_MAX_WAIT_PERC]);

                    // With a non-empty key, each tyre is checked only if its trimmed ShortName
                    // exactly equals one of the ';'-separated names, overriding the all-checked
                    // state addTyres left; an empty or missing key keeps that state.
                    if (parsedDatas[Ini.SEC_SERVER][Ini.LEGAL_TYRES] != null && parsedDatas[Ini.SEC_SERVER][Ini.LEGAL_TYRES] != string.Empty)
                    {
                        string[] legalTyres = parsedDatas[Ini.SEC_SERVER][Ini.LEGAL_TYRES].Split(';');
                        foreach (string st in legalTyres)
                        {
                            foreach (TyreModel tm in TyresValues)
                            {
                                tm.IsChecked = legalTyres.Contains(tm.ShortName.Trim());
                            }
                        }
                    }
                    UDP_PluginLocalPort = Convert.ToUInt16(parsedDatas[Ini.SEC_SERVER][Ini.UDP_PLUGIN_LOCAL_PORT]);
                    UDP_PluginAddress = parsedDatas[Ini.SEC_SERVER][Ini.UDP_PLUGIN_ADDRESS];
                    AuthPluginAddress = parsedDatas[Ini.SEC_SERVER][Ini.AUTH_PLUGIN_ADDRESS];
                }
                // The first dynamic-track model's values are copied in first; they stay, with
                // DynTrk off, when the file has no dynamic-track section.
                SelectedDynTrk = DynTrkValues[0];
                DynTrk = false;
                if (parsedDatas[Ini.SEC_DYNAMIC_TRACK] != null)
                {
                    DynTrk = true;
                    DynTrkStart = Convert.ToUInt16(parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.SESSION_START]);
                    DynTrkRandom = Convert.ToUInt16(parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.RANDOMNESS]);
                    DynTrkTransf = Convert.ToUInt16(parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.SESSION_TRANSFER]);
                    DynTrkLap = Convert.ToUInt16(parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.LAP_GAIN]);
                }
                if (parsedDatas[Ini.SEC_FTP] != null)
                {
                    FTPHost = parsedDatas[Ini.SEC_FTP][Ini.HOST];
                    FTPLogin = parsedDatas[Ini.SEC_FTP][Ini.LOGIN];
                    try
                    {
                        // The stored password is decrypted with the current user name as
                        // passphrase; any exception leaves FTPPsw at the empty reset value.
                        FTPPsw = StringCipher.Decrypt(parsedDatas[Ini.SEC_FTP][Ini.PASSWORD], Environment.UserName);
                    }
                    catch (Exception)
                    {

                    }
                    FTPFolder = parsedDatas[Ini.SEC_FTP][Ini.FOLDER];
                    IsLinux = parsedDatas[Ini.SEC_FTP][Ini.LINUX] != "0";
                }
                if (parsedDatas[Ini.SEC_DATA] != null)
                {
                    Description = parsedDatas[Ini.SEC_DATA][Ini.DESCRIPTION];
                    if (parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_EXE] != null)
                        ExServerExe = parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_EXE];
                    if (parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_BAT] != null)
                        ExServerBat = parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_BAT];
                    if (parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_HIDEWIN] != null)
                        ExServerHideWin = parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_HIDEWIN] != "0";

                    // Reads keys formed from the FIXED_SETUP_ constant plus 0, 1, 2 until the
                    // first missing one. Each value is "flag|path", so "1|C:\setups\a.ini" gives a
                    // default setup from that file. A file that no longer exists, or a model whose
                    // IsOk is false, is skipped without ending the loop.
                    int i = 0;
                    while (true) {
                        if (parsedDatas[Ini.SEC_DATA][Ini.FIXED_SETUP_ + i] != null)
                        {
                            // A value without '|' has no second part, so c[1] throws and ends the
                            // load.
                            string[] c = parsedDatas[Ini.SEC_DATA][Ini.FIXED_SETUP_ + i].ToString().Split('|');
                            string sPath = c[1];
                            if (File.Exists(sPath))
                            {
                                bool isDesfault = c[0] == "1";
                                FixedSetupModel fsm = new FixedSetupModel( new FileInfo(sPath), this, isDesfault);
                                if (fsm.IsOk)
                                FixedSetups.Add(fsm);
                            }
                            i++;
                        }else
                        {
                            break;
                        }
                    };

                    // A welcome path whose file no longer exists is cleared; setting WelcomePath
                    // also sets Welcome.
                    if (parsedDatas[Ini.SEC_DATA][Ini.WELCOME_PATH] != null)
                    {
                        WelcomePath = parsedDatas[Ini.SEC_DATA][Ini.WELCOME_PATH];
                        if (!File.Exists(WelcomePath))
                        {
                            WelcomePath = "";
                        }
                    }
                    else
                    {
                        WelcomePath = "";
                    }
                    if (parsedDatas[Ini.SEC_DATA][Ini.WEBLINK] != null)
                    {
                        ExternalLink = parsedDatas[Ini.SEC_DATA][Ini.WEBLINK];
                    }
                    else
                    {
                        ExternalLink = "";
                    }
                }
                // Each session is on only when its section exists; otherwise the flag is cleared
                // but the reset time stays.
                Booking = false;
                if (parsedDatas[Ini.SEC_BOOK] != null)
                {
                    Booking = true;
                    BookingTime = Convert.ToUInt16(parsedDatas[Ini.SEC_BOOK][Ini.TIME]);
                }
                Practice = false;
                if (parsedDatas[Ini.SEC_PRACTICE] != null)
                {
                    Practice = true;
                    PracticeTime = Convert.ToUInt16(parsedDatas[Ini.SEC_PRACTICE][Ini.TIME]);
                    // Session open flags need exactly "1", so unlike the server booleans a missing
                    // key reads as false.
                    PracticeOpen = parsedDatas[Ini.SEC_PRACTICE][Ini.IS_OPEN] == "1";
                }
                Qualify = false;
                if (parsedDatas[Ini.SEC_QUALIFY] != null)
                {
                    Qualify = true;
                    QualifyTime = Convert.ToUInt16(parsedDatas[Ini.SEC_QUALIFY][Ini.TIME]);
                    QualifyOpen = parsedDatas[Ini.SEC_QUALIFY][Ini.IS_OPEN] == "1";
                }
                RaceExtraLap = false;
                Race = false;
                if (parsedDatas[Ini.SEC_RACE] != null)
                {
                    Race = true;
                    // resetServer left RaceLap at 10, so the laps key is read here; 0 or a missing
                    // key selects a timed race.
                    if (RaceLap > 0) {
                        RaceLap = Convert.ToUInt16(parsedDatas[Ini.SEC_RACE][Ini.LAPS]);
                    }
                    // For a timed race the duration is read, which keeps RaceLap 0, and the
                    // extra-lap flag comes from the server section; a lap race leaves RaceExtraLap
                    // false.
                    if (RaceLap == 0)
                    {
                        TimedRaceTime = Convert.ToUInt16(parsedDatas[Ini.SEC_RACE][Ini.TIME]);
                        if (parsedDatas[Ini.SEC_SERVER][Ini.RACE_EXTRA_LAP] != null)
                            RaceExtraLap = parsedDatas[Ini.SEC_SERVER][Ini.RACE_EXTRA_LAP] == "1";
                    }
                    RaceWaitTime = Convert.ToUInt16(parsedDatas[Ini.SEC_RACE][Ini.WAIT_TIME]);
                    foreach (ComboItemShort item in RaceOpenValues)
                    {
                        if (item.ItemValue == Convert.ToUInt16(parsedDatas[Ini.SEC_RACE][Ini.IS_OPEN]))
                        {
                            RaceOpen = item;
                            break;
                        }
                    }
                }
                // Weathers are rebuilt from sections named by the SEC_WEATHER constant plus 0, 1,
                // 2, stopping at the first gap, so sections 0, 1 and 3 yield two weathers; Number
                // is index + 1.
                Weathers.Clear();
                for (int i = 0; i < 1000; i++)
                {
                    if (parsedDatas[Ini.SEC_WEATHER + i] != null)
                    {
                        // Numeric fields start at 0 and are filled from the keys below; the
                        // boolean argument is false only for the first section.
                        WeatherModel wm = new WeatherModel(null, 0, 0, 0, 0, (i != 0),Convert.ToUInt16(i+1),0,0,0,0);
                        foreach (WeatherIniModel wi in WeatherValues)
                        {
                            // Graphics matches on exact Foldername; with no match it keeps what
                            // the constructor made of the null argument.
                            if (wi.Foldername == parsedDatas[Ini.SEC_WEATHER + i][Ini.GRAPHICS])
                            {
                                wm.Graphics = wi;
                                break;
                            }
                        }
                        wm.RaceTime = RaceTime;
                        wm.BaseAmbientTemp = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.BASE_TEMPERATURE_AMBIENT]);
                        wm.BaseRoadTemp = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.BASE_TEMPERATURE_ROAD]);
                        wm.AmbientVar = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.VARIATION_AMBIENT]);
                        wm.RoadVar = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.VARIATION_ROAD]);
                        wm.WindBaseSpeedMin = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.WIND_BASE_SPEED_MIN]);
                        wm.WindBaseSpeedMax = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.WIND_BASE_SPEED_MAX]);
                        wm.WindBaseDirection = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.WIND_BASE_DIRECTION]);
                        wm.WindVariationDirection = Convert.ToInt16(parsedDatas[Ini.SEC_WEATHER + i][Ini.WIND_VARIATION_DIRECTION]);
                        Weathers.Add(wm);
                    }
                    else
                        break;
                }
                // Read only when the entry file exists; the same parser is reused for it.
                if (entry.Exists)
                {
                    parsedDatas = fileIniData.ReadFile(entry.FullName);
                    int i = 0;
                    bool usingEntries = true;
                    while (usingEntries)
                    {
                        // Car sections are read from index 0 until the first missing one.
                        usingEntries = parsedDatas[Ini.SEC_CAR_ + i] != null;
                        if (usingEntries)
                        {
                            DriverModel driver = new DriverModel();
                            if (parsedDatas[Ini.SEC_CAR_ + i][Ini.GUID] != null)
                                driver.GUID = parsedDatas[Ini.SEC_CAR_ + i][Ini.GUID];
                            if (parsedDatas[Ini.SEC_CAR_ + i][Ini.DRIVERNAME] != null)
                                driver.DriverName = parsedDatas[Ini.SEC_CAR_ + i][Ini.DRIVERNAME];
                            if (parsedDatas[Ini.SEC_CAR_ + i][Ini.TEAM] != null)
                                driver.Team = parsedDatas[Ini.SEC_CAR_ + i][Ini.TEAM];
                            string carModel = string.Empty, carSkin = string.Empty;
                            if (parsedDatas[Ini.SEC_CAR_ + i][Ini.MODEL] != null)
                                carModel = parsedDatas[Ini.SEC_CAR_ + i][Ini.MODEL];
                            if (parsedDatas[Ini.SEC_CAR_ + i][Ini.SKIN] != null)
                                carSkin = parsedDatas[Ini.SEC_CAR_ + i][Ini.SKIN];
                            CarModel cm = null;
                            SkinModel skm = null;
                            // An entry is kept only if its model is one of the cars in CARS,
                            // ignoring case, and that car has a skin with the given folder name;
                            // otherwise the section is dropped.
                            foreach (var car in selectedCars)
                            {
                                if (car.Folder.Name.ToLower() == carModel.ToLower())
                                {
                                    cm = car;
                                    break;
                                }
                            }
                            if (cm != null)
                            {
                                foreach (var skin in SkinsValues)
                                {
                                    if (skin.Car.Equals(cm) && skin.Foldername.ToLower() == carSkin.ToLower())
                                    {
                                        skm = skin;
                                        break;
                                    }
                                }
                                if (skm != null)
                                {
                                    // The entry number is the section index, and i still advances
                                    // for dropped sections, so numbers can skip: if the second
                                    // section names an unlisted car, the loaded entries are
                                    // numbered 0 and 2.
                                    EntryListModel newEntry = new EntryListModel(skm, Convert.ToUInt16(i), MaxBallast);
                                    // Ballast and restrictor are converted unless exactly empty; a
                                    // missing key is null, passes the test and converts to 0.
                                    if (parsedDatas[Ini.SEC_CAR_ + i][Ini.BALLAST] != string.Empty)
                                        newEntry.Ballast = Convert.ToUInt16(parsedDatas[Ini.SEC_CAR_ + i][Ini.BALLAST]);
                                    if (parsedDatas[Ini.SEC_CAR_ + i][Ini.RESTRICTOR] != string.Empty)
                                        newEntry.Restrictor = Convert.ToUInt16(parsedDatas[Ini.SEC_CAR_ + i][Ini.RESTRICTOR]);
                                    newEntry.HasFixedSetup = false;
                                    // The mere presence of the fixed-setup key marks the entry; a
                                    // non-empty value selects the setup matching both car folder
                                    // and name, the last match winning.
                                    if (parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP] != null)
                                    {
                                        newEntry.HasFixedSetup = true;
                                        if (parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP] != string.Empty)
                                            foreach (var fs in FixedSetups)
                                            {
                                                if (fs.Carname == cm.Folder.Name && fs.Name == parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP])
                                                {
                                                    newEntry.SelectedFixedSetup = fs;
                                                }
                                            }  
                                    }
                                    newEntry.Driver = driver;
                                    EntrySkinValues.Add(newEntry);
                                    refreshCounters(newEntry.Skin.Car);
                                }
                            }

                        }
                        i++;
                    }
                }
                // Cleared here only on the success path; loadConfig(preset) clears it after an
                // exception.
                isLoading = false;
            }
            // Runs even when the config file is missing, refreshing bandwidth and the entries
            // label.
            checkEntriesCountValidity();
        }
        /// <summary>
        /// Lists entries that want a fixed setup, have none selected and whose car has no default
        /// in its own setup list. Each appears as the car-section prefix plus the entry index and a
        /// newline; an empty result means none are missing. The index is the list position, which
        /// matches the section number saveConfig uses in pick-up mode.
        /// </summary>
        public string areFixedSetupsOK()
        {
            string carWithoutFS = string.Empty;
            for (int i = 0; i < EntrySkinValues.Count; i++)
            {
                EntryListModel el = EntrySkinValues[i];
                if (el.HasFixedSetup && el.SelectedFixedSetup == null)
                {
                    bool isOneDefault = false;
                    foreach (FixedSetupModel fs in el.Skin.Car.CarFixedSetups)
                    {
                        if (fs.isDefault)
                        {
                            isOneDefault = true;
                        }
                    }
                    if (!isOneDefault)
                    {
                        carWithoutFS = carWithoutFS + Ini.SEC_CAR_ + i+"\n";
                    }
                }
            }
            return carWithoutFS;
        }
        public string saveConfig(PresetModel preset)
        {
            // Builds both file paths inside the preset folder and returns the inner saveConfig
            // result.
            FileInfo configini = new FileInfo(preset.Folder.FullName + @"\" + Ini.CFG_FILENAME);
            FileInfo entryini = new FileInfo(preset.Folder.FullName + @"\" + Ini.ENTRY_FILENAME);
            return this.saveConfig(configini, entryini);
        }
        /// <summary>
        /// Writes both files from scratch, so keys the model does not hold are not kept. Returns an
        /// empty string on success or the exception message. A failure before the first write
        /// leaves both files untouched, while one during the entry-list part can leave the new
        /// config beside the old entry list.
        /// </summary>
        public string saveConfig(FileInfo config, FileInfo entry)
        {
            string error;
            List<string> carsToSave = new List<string>();
            try
            {
                FileIniDataParser fileIniData = new FileIniDataParser();
                fileIniData.Parser.Configuration.AssigmentSpacer = string.Empty;
                IniData parsedDatas = new IniData();
                parsedDatas.Configuration.AssigmentSpacer = string.Empty;
                parsedDatas.Sections.AddSection(Ini.SEC_SERVER);
                parsedDatas[Ini.SEC_SERVER].AddKey(Ini.NAME, ServerName);
                // Collects checked cars whose folder is one of four specific names; mixing any of
                // them with another model throws below, and the message is returned before any
                // file is written. Two of them plus one other car gives 3 > 2 and fails; two of
                // them alone passes.
                List<string> ferrariF1CarIds = new List<string>();

                foreach (CarModel car in CarsValues)
                {
                    if (car.IsChecked)
                    {
                        carsToSave.Add(car.Folder.Name);

                        string folderName = car.Folder.Name;
                        if (folderName == "ks_ferrari_f138" || folderName == "ks_ferrari_sf15t" || folderName == "ks_ferrari_f2004" || folderName == "ks_ferrari_sf70h")
                        {
                            ferrariF1CarIds.Add(car.Folder.Name);
                        }
                    }
                }
                if (ferrariF1CarIds.Count > 0 && carsToSave.Count > ferrariF1CarIds.Count)
                {
                    throw new Exception("You are not allowed to race Ferrari F1 cars against other car models");
                }
                parsedDatas[Ini.SEC_SERVER].AddKey(Ini.CARS, string.Join(";", carsToSave));

                // SelectedTrack must be set; a null track throws and its message is returned.
                parsedDatas[Ini.SEC_SERVER][Ini.CONFIG_TRACK] = SelectedTrack.Layout;
                parsedDatas[Ini.SEC_SERVER][Ini.TRACK] = SelectedTrack.Foldername;

                parsedDatas[Ini.SEC_SERVER][Ini.SUN_ANGLE] = SunAngle.ToString();


                parsedDatas[Ini.SEC_SERVER][Ini.PASSWORD] = ServerPsw;
                parsedDatas[Ini.SEC_SERVER][Ini.ADMIN_PASSWORD] = AdminPsw;
                parsedDatas[Ini.SEC_SERVER][Ini.UDP_PORT] = UDPPort.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.TCP_PORT] = TCPPort.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.HTTP_PORT] = HTTPPort.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.MAX_BALLAST_KG] = MaxBallast.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.QUALIFY_MAX_WAIT_PERC] = QualPerc.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RACE_PIT_WINDOW_START] = MandatoryPitStart.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RACE_PIT_WINDOW_END] = MandatoryPitEnd.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.REVERSED_GRID_RACE_POSITIONS] = ReversedGrid.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.LOCKED_ENTRY_LIST] = LockedEntry ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.PICKUP_MODE_ENABLED] = PickUpMode ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.LOOP_MODE] = LoopMode ? "1" : "0";
                // Always written as "1", independent of the SleepTime property.
                parsedDatas[Ini.SEC_SERVER][Ini.SLEEP_TIME] = "1";
                parsedDatas[Ini.SEC_SERVER][Ini.CLIENT_SEND_INTERVAL_HZ] = PacketHZ.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.SEND_BUFFER_SIZE] = SendBuffer.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RECV_BUFFER_SIZE] = RecvBuffer.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RACE_OVER_TIME] = RaceOverTime.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.KICK_QUORUM] = KickVoteQuorum.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.VOTING_QUORUM] = SessionVoteQuorum.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.VOTE_DURATION] = VoteQuorumDuration.ToString();
                // Selections store their ItemValue; loadConfig maps it back to the matching list
                // item.
                parsedDatas[Ini.SEC_SERVER][Ini.BLACKLIST_MODE] = BlackList.ItemValue.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.FUEL_RATE] = FuelRate.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.DAMAGE_MULTIPLIER] = DamageRate.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.TYRE_WEAR_RATE] = TireWearRate.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.ALLOWED_TYRES_OUT] = AllowedTires.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.ABS_ALLOWED] = ABSAllowed.ItemValue.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.TC_ALLOWED] = TCAllowed.ItemValue.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.JUMP_START] = JumpStart.ItemValue.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RACE_GAS_PENALTY_DISABLED] = DisableGasCut ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.TIME_OF_DAY_MULT] = TimeOfDayMult.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.RESULT_SCREEN_TIME] = ResultScreen.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.MAX_CONTACTS_PER_KM] = MaxCollisions.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.STABILITY_ALLOWED] = Stability ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.AUTOCLUTCH_ALLOWED] = AutoClutch ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.TYRE_BLANKETS_ALLOWED] = TireBlankets ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.FORCE_VIRTUAL_MIRROR] = ForceMirror ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.REGISTER_TO_LOBBY] = ShowOnLobby ? "1" : "0";
                parsedDatas[Ini.SEC_SERVER][Ini.MAX_CLIENTS] = MaxClients.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.NUM_THREADS] = Threads.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.UDP_PLUGIN_LOCAL_PORT] = UDP_PluginLocalPort.ToString();
                parsedDatas[Ini.SEC_SERVER][Ini.UDP_PLUGIN_ADDRESS] = UDP_PluginAddress;
                parsedDatas[Ini.SEC_SERVER][Ini.AUTH_PLUGIN_ADDRESS] = AuthPluginAddress;
                List<string> tyresOk = new List<string>();
                foreach (TyreModel tyre in TyresValues)
                {
                    if (tyre.IsChecked) tyresOk.Add(tyre.ShortName);
                }
                // LEGAL_TYRES stays empty when all tyres or none are checked; otherwise it lists
                // the checked short names once each. Tyres S, M, H with S and H checked give
                // "S;H", and a short name shared by two cars appears once because of Distinct.
                if (tyresOk.Count == TyresValues.Count || tyresOk.Count == 0)
                {
                    parsedDatas[Ini.SEC_SERVER][Ini.LEGAL_TYRES] = string.Empty;
                }
                else
                {
                    parsedDatas[Ini.SEC_SERVER][Ini.LEGAL_TYRES] = string.Join(";", tyresOk.Distinct().ToArray());
                }
                /* FTP STUFF */
                parsedDatas.Sections.AddSection(Ini.SEC_FTP);
                parsedDatas[Ini.SEC_FTP][Ini.HOST] = FTPHost;
                parsedDatas[Ini.SEC_FTP][Ini.LOGIN] = FTPLogin;
                // The FTP section is always written, with the password encrypted under the current
                // user name, the same passphrase loadConfig decrypts with.
                parsedDatas[Ini.SEC_FTP][Ini.PASSWORD] = StringCipher.Encrypt(FTPPsw, Environment.UserName);
                parsedDatas[Ini.SEC_FTP][Ini.FOLDER] = FTPFolder;
                parsedDatas[Ini.SEC_FTP][Ini.LINUX] = IsLinux ? "1" : "0";
                /* BOOK STUFF */
                if (Booking && !PickUpMode)
                {
                    // Written only outside pick-up mode, so booking settings are dropped from the
                    // file while pick-up mode is on.
                    parsedDatas.Sections.AddSection(Ini.SEC_BOOK);
                    parsedDatas[Ini.SEC_BOOK][Ini.NAME] = "Booking";
                    parsedDatas[Ini.SEC_BOOK][Ini.TIME] = BookingTime.ToString();
                }
                /* PRACTICE STUFF */
                if (Practice)
                {
                    parsedDatas.Sections.AddSection(Ini.SEC_PRACTICE);
                    parsedDatas[Ini.SEC_PRACTICE][Ini.NAME] = "Practice";
                    parsedDatas[Ini.SEC_PRACTICE][Ini.TIME] = PracticeTime.ToString();
                    parsedDatas[Ini.SEC_PRACTICE][Ini.IS_OPEN] = PracticeOpen ? "1" : "0";
                }
                /* QUALIFY STUFF */
                if (Qualify)
                {
                    parsedDatas.Sections.AddSection(Ini.SEC_QUALIFY);
                    parsedDatas[Ini.SEC_QUALIFY][Ini.NAME] = "Qualify";
                    parsedDatas[Ini.SEC_QUALIFY][Ini.TIME] = QualifyTime.ToString();
                    parsedDatas[Ini.SEC_QUALIFY][Ini.IS_OPEN] = QualifyOpen ? "1" : "0";
                }
                /* RACE STUFF */
                if (Race)
                {
                    parsedDatas.Sections.AddSection(Ini.SEC_RACE);
                    parsedDatas[Ini.SEC_RACE][Ini.NAME] = "Race";
                    // Both laps and time are written; the setters keep at most one of them
                    // nonzero.
                    parsedDatas[Ini.SEC_RACE][Ini.LAPS] = RaceLap.ToString();
                    parsedDatas[Ini.SEC_RACE][Ini.TIME] = TimedRaceTime.ToString();
                    // RACE_EXTRA_LAP lives in the server section and is "1" only when the flag is
                    // set and the race time is nonzero; a lap race writes "0".
                    parsedDatas[Ini.SEC_SERVER][Ini.RACE_EXTRA_LAP] =
                        RaceExtraLap && parsedDatas[Ini.SEC_RACE][Ini.TIME] != "0" ? "1" : "0";
                    parsedDatas[Ini.SEC_RACE][Ini.WAIT_TIME] = RaceWaitTime.ToString();
                    parsedDatas[Ini.SEC_RACE][Ini.IS_OPEN] = RaceOpen.ItemValue.ToString();
                }
                /* DYNTRACK STUFF */
                if (DynTrk)
                {
                    parsedDatas.Sections.AddSection(Ini.SEC_DYNAMIC_TRACK);
                    parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.SESSION_START] = DynTrkStart.ToString();
                    parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.RANDOMNESS] = DynTrkRandom.ToString();
                    parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.SESSION_TRANSFER] = DynTrkTransf.ToString();
                    parsedDatas[Ini.SEC_DYNAMIC_TRACK][Ini.LAP_GAIN] = DynTrkLap.ToString();
                }
                /* WEATHERS STUFF */
                //remove sections related with weather
                for (int i = parsedDatas.Sections.Count - 1; i >= 0; i--)
                {
                    string sectionName = parsedDatas.Sections.ElementAt(i).SectionName;
                    if (sectionName.IndexOf(Ini.SEC_WEATHER) > -1)
                        parsedDatas.Sections.RemoveSection(sectionName);
                }
                // Weather sections are numbered 0, 1, 2 by list position, the scheme loadConfig
                // reads back; every weather's Graphics must be set because its Foldername is
                // written.
                int j = 0;
                foreach (WeatherModel wm in Weathers)
                {
                    parsedDatas.Sections.AddSection(Ini.SEC_WEATHER + j);
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.GRAPHICS] = Weathers[j].Graphics.Foldername;
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.BASE_TEMPERATURE_AMBIENT] = Weathers[j].BaseAmbientTemp.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.BASE_TEMPERATURE_ROAD] = Weathers[j].BaseRoadTemp.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.VARIATION_AMBIENT] = Weathers[j].AmbientVar.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.VARIATION_ROAD] = Weathers[j].RoadVar.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.WIND_BASE_SPEED_MIN] = Weathers[j].WindBaseSpeedMin.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.WIND_BASE_SPEED_MAX] = Weathers[j].WindBaseSpeedMax.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.WIND_BASE_DIRECTION] = Weathers[j].WindBaseDirection.ToString();
                    parsedDatas[Ini.SEC_WEATHER + j][Ini.WIND_VARIATION_DIRECTION] = Weathers[j].WindVariationDirection.ToString();
                    j++;
                }

                /* SERVER DATA */
                parsedDatas.Sections.AddSection(Ini.SEC_DATA);
                parsedDatas[Ini.SEC_DATA][Ini.DESCRIPTION] = Description;
                parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_EXE] = ExServerExe;
                parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_BAT] = ExServerBat;
                parsedDatas[Ini.SEC_DATA][Ini.EX_SERVER_HIDEWIN] = ExServerHideWin ? "1" : "0";
                parsedDatas[Ini.SEC_DATA][Ini.WEBLINK] = ExternalLink.Trim();
                parsedDatas[Ini.SEC_SERVER][Ini.WELCOME_MESSAGE] = "";
                parsedDatas[Ini.SEC_DATA][Ini.WELCOME_PATH] = "";
                // Both welcome keys stay blank unless the welcome file exists now; the server key
                // then gets Welcome ("cfg/" plus file name) and the data key the full local path.
                if (!string.IsNullOrWhiteSpace(WelcomePath) && File.Exists(WelcomePath))
                {
                    parsedDatas[Ini.SEC_DATA][Ini.WELCOME_PATH] = WelcomePath;
                    parsedDatas[Ini.SEC_SERVER][Ini.WELCOME_MESSAGE] = Welcome.ToString();
                }
                j = 0;
                foreach (var fss in FixedSetups)
                {
                    // Written as "1|path" or "0|path", the format loadConfig splits on '|'; keys
                    // are numbered from 0 without gaps.
                    parsedDatas[Ini.SEC_DATA][Ini.FIXED_SETUP_ + j++] = (fss.isDefault?"1|":"0|") + fss.File.FullName;
                }

                // UTF8Encoding(false) writes no byte-order mark.
                fileIniData.WriteFile(config.FullName, parsedDatas, new System.Text.UTF8Encoding(false));
                /* ---------------------- ENTRY LIST -------------- */
                fileIniData = new FileIniDataParser();
                fileIniData.Parser.Configuration.AssigmentSpacer = String.Empty;
                parsedDatas = new IniData();
                parsedDatas.Configuration.AssigmentSpacer = string.Empty;
                // In pick-up mode every entry is written in list order as a numbered car section;
                // otherwise only entries whose driver has a non-blank GUID are written, renumbered
                // without gaps.
                if (PickUpMode) 
                {
                for (int i = 0; i < EntrySkinValues.Count; i++)
                    {
                        EntryListModel el = EntrySkinValues[i];
                        parsedDatas.Sections.AddSection(Ini.SEC_CAR_ + i);
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.MODEL] = el.Skin.Car.Folder.Name;
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.SKIN] = el.Skin.Foldername;
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.SPECTATOR_MODE] = "0";
                        // Driver fields are written empty first and overwritten below when the
                        // entry has a driver.
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.DRIVERNAME] = string.Empty;
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.TEAM] = string.Empty;
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.GUID] = string.Empty;
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.BALLAST] = el.Ballast.ToString();
                        parsedDatas[Ini.SEC_CAR_ + i][Ini.RESTRICTOR] = el.Restrictor.ToString();
                            if (el.HasFixedSetup)
                            {
                                // The selected setup's name is written; with none selected, the
                                // car's default setup is used, the last one if several are
                                // default, and with no default the key is removed entirely.
                                parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP] = string.Empty;
                                if (el.SelectedFixedSetup != null)
                                {
                                    parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP] =
                                        el.SelectedFixedSetup.Name;
                                }else
                                {
                                    bool isOneDefault = false;
                                    foreach (FixedSetupModel fs in el.Skin.Car.CarFixedSetups)
                                    {
                                        if (fs.isDefault)
                                        {
                                            parsedDatas[Ini.SEC_CAR_ + i][Ini.FIXED_SETUP] = fs.Name;
                                            isOneDefault = true;
                                        }
                                    }
                                    if (!isOneDefault)
                                    {
                                        parsedDatas[Ini.SEC_CAR_ + i].RemoveKey(Ini.FIXED_SETUP);
                                    }
                                }
                            }
                        if (el.Driver != null)
                        {
                            parsedDatas[Ini.SEC_CAR_ + i][Ini.DRIVERNAME] = el.Driver.DriverName;
                            parsedDatas[Ini.SEC_CAR_ + i][Ini.TEAM] = el.Driver.Team;
                            parsedDatas[Ini.SEC_CAR_ + i][Ini.GUID] = el.Driver.GUID;
                        }
                    }
                }else
                {
                    j = 0;
                    for (int i = 0; i < EntrySkinValues.Count; i++)
                    {
                        EntryListModel el = EntrySkinValues[i];
                        // With GUIDs on entries 0 and 2 only, two sections numbered 0 and 1 are
                        // written; j counts written sections.
                        if (el.Driver != null && el.Driver.GUID.Trim() != string.Empty)
                        {
                            parsedDatas.Sections.AddSection(Ini.SEC_CAR_ + j);
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.MODEL] = el.Skin.Car.Folder.Name;
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.SKIN] = el.Skin.Foldername;
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.SPECTATOR_MODE] = "0";
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.DRIVERNAME] = el.Driver.DriverName;
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.TEAM] = el.Driver.Team;
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.GUID] = el.Driver.GUID;
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.BALLAST] = el.Ballast.ToString();
                            parsedDatas[Ini.SEC_CAR_ + j][Ini.RESTRICTOR] = el.Restrictor.ToString();
                            // Same fixed-setup rule as the pick-up branch.
                            if (el.HasFixedSetup)
                            {
                                parsedDatas[Ini.SEC_CAR_ + j][Ini.FIXED_SETUP] = string.Empty;
                                if (el.SelectedFixedSetup != null)
                                {
                                    parsedDatas[Ini.SEC_CAR_ + j][Ini.FIXED_SETUP] =
                                        el.SelectedFixedSetup.Name;
                                }
                                else
                                {
                                    bool isOneDefault = false;
                                    foreach (FixedSetupModel fs in el.Skin.Car.CarFixedSetups)
                                    {
                                        if (fs.isDefault)
                                        {
                                            parsedDatas[Ini.SEC_CAR_ + j][Ini.FIXED_SETUP] = fs.Name;
                                            isOneDefault = true;
                                        }
                                    }
                                    if (!isOneDefault)
                                    {
                                        parsedDatas[Ini.SEC_CAR_ + j].RemoveKey(Ini.FIXED_SETUP);
                                    }
                                }
                            }
                            j++;
                        }
                    }
                }
                // With no car sections, an existing entry file is deleted and recreated as a
                // zero-length file; Create().Close() releases the handle at once.
                if (parsedDatas.Sections.Count > 0)
                {
                    fileIniData.WriteFile(entry.FullName, parsedDatas, new System.Text.UTF8Encoding(false));
                }else
                {
                    if (entry.Exists)
                    {
                        entry.Delete();
                    }
                    entry.Create().Close();
                }
                error = "" ;
            }
            catch (Exception e)
            {
                // Any exception, the car-mix rule included, becomes the returned message; files
                // already written are not restored.
                error = e.Message;
            }
            return error;
        }
        /// <summary>
        /// An empty string means valid. The keys are the names the view binds.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Each case checks one bound property; names without a case give an empty string.
                string result = string.Empty;
                switch (columnName)
                {
                    case "ServerName":
                        if (string.IsNullOrEmpty(ServerName))
                        {
                            result = "Server must have a name";
                            
                        }
                        break;
                    case "AdminPsw":
                        if (string.IsNullOrEmpty(AdminPsw))
                        {
                            result = "Server must have a valid admin password";
                        }
                        break;
                    case "UDPPort":
                        // Ports are unsigned, so only 0 fails these checks, and 0 is what a
                        // missing key becomes on load.
                        if (UDPPort <= 0)
                        {
                            result = "The UDP Port must be valid";
                        }
                        break;
                    case "TCPPort":
                        if (TCPPort <= 0)
                        {
                            result = "The TCP Port must be valid";
                        }
                        break;
                    case "HTTPPort":
                        if (HTTPPort <= 0)
                        {
                            result = "The HTTP Port must be valid";
                        }
                        break;
                    case "PacketHZ":
                        // Bounds are inclusive: 10 and 35 pass, 9 and 36 fail.
                        if (PacketHZ < 10 || PacketHZ > 35)
                            result = "The Packet HZ must be between 10 and 35";
                        break;
                    case "RaceOverTime":
                        if (RaceOverTime < 30)
                            result = "The Race Over Time must be equal or greater than 30";
                        break;
                    case "ResultScreen":
                        if (ResultScreen < 10)
                            result = "The Result Screen Time must be equal or greater than 10";
                        break;
                    case "KickVoteQuorum":
                        if (KickVoteQuorum < 0 || KickVoteQuorum > 101)
                            result = "The KickVoteQuorum must be between 0 and 101";
                        break;
                    case "SessionVoteQuorum":
                        if (SessionVoteQuorum < 0 || SessionVoteQuorum > 101)
                            result = "The KickVoteQuorum must be between 0 and 101";
                        break;
                    case "VoteQuorumDuration":
                        if (VoteQuorumDuration < 10 || VoteQuorumDuration > 30)
                            result = "The KickVoteQuorum must be between 10 and 30";
                        break;
                    case "BookingTime":
                        // Session times are checked only while that session is on; a disabled
                        // session with time 0 passes.
                        if (BookingTime < 1 && Booking)
                            result = "The time of Booking session must be equal or greater than 1";
                        break;
                    case "PracticeTime":
                        if (PracticeTime < 1 && Practice)
                            result = "The time of Practice session must be equal or greater than 1";
                        break;
                    case "QualifyTime":
                        if (QualifyTime < 1 && Qualify)
                            result = "The time of Qualify session must be equal or greater than 1";
                        break;
                    case "RaceLap":
                        // Checked only for an enabled lap race, meaning TimedRaceTime is 0; laps
                        // must be 1 to 999.
                        if (Race && TimedRaceTime == 0 && (RaceLap < 1 || RaceLap > 999))
                            result = "The number of Laps must be between 1 and 999";
                        break;
                    case "TimedRaceTime":
                        // A timed race needs at least 1 only when RaceLap is 0; with both at 0 and
                        // Race on, both names report an error.
                        if (TimedRaceTime < 1 && Race && RaceLap == 0)
                            result = "The time of Race session must be equal or greater than 1";
                        break;
                    case "RaceWaitTime":
                        if (RaceWaitTime < 20 && Race)
                            result = "The Wait Time of Race session must be equal or greater than 20";
                        break;
                    case "QualPerc":
                        if (QualPerc < 1)
                            result = "The Qualify percentage must be equal or greater than 0";
                        break;
                    case "TimeOfDayMult":
                        if (TimeOfDayMult < 1 || TimeOfDayMult > 10)
                            result = "The Time of Day multiplier must be between 1 and 10";
                        break;
                    case "DamageRate":
                        if (DamageRate < 0 || DamageRate > 400)
                            result = "The Damage Rate must be between 0 and 400";
                        break;
                    case "FuelRate":
                        if (FuelRate < 0 || FuelRate > 500)
                            result = "The Fuel Rate must be between 0 and 500";
                        break;
                    case "TireWearRate":
                        if (TireWearRate < 0 || TireWearRate > 500)
                            result = "The Tire Wear Rate must be between 0 and 500";
                        break;
                    case "DynTrkStart":
                        if (DynTrkStart < 80 || DynTrkStart > 100)
                            result = "The Start value must be between 80 and 100";
                        break;
                    case "DynTrkRandom":
                        if (DynTrkRandom < 0 || DynTrkRandom > 10)
                            result = "The Randomness must be between 0 and 10";
                        break;
                    case "DynTrkTransf":
                        if (DynTrkTransf < 0 || DynTrkTransf > 100)
                            result = "The percentage of tranferred grip must be between 0 and 100";
                        break;
                    case "DynTrkLap":
                        if (DynTrkLap < 0 || DynTrkLap > 1000)
                            result = "The number of laps needed must be between 0 and 1000";
                        break;
                    case "SendBuffer":
                        // Only 0 passes for either buffer.
                        if (SendBuffer < 0 || SendBuffer > 0)
                            result = "This Buffer must be 0";
                        break;
                    case "RecvBuffer":
                        if (RecvBuffer < 0 || RecvBuffer > 0)
                            result = "This Buffer must be 0";
                        break;
                    case "MaxBallast":
                        if (MaxBallast < 0 || MaxBallast > 300)
                            result = "This max ballast must be between 0 and 300";
                        break;
                    case "WelcomePath":
                        // A blank path is valid; otherwise the file must exist.
                        if (WelcomePath.Trim() != string.Empty && !File.Exists(WelcomePath))
                            result = "Welcome message need to be valid file";
                        break;
                    case "ExServerExe":
                        // Reports a batch path without an executable path under both names, but
                        // never while isLoading is true.
                        if (!isLoading && ExServerExe.Trim() == string.Empty && ExServerBat.Trim() != string.Empty)
                            result = "To use a batch as starter, also a the Server Path needs to be filled";
                        break;
                    case "ExServerBat":
                        if (!isLoading && ExServerExe.Trim() == string.Empty && ExServerBat.Trim() != string.Empty)
                            result = "To use a batch as starter, also a the Server Path needs to be filled";
                        break;
                    case "MaxClients":
                        // Without a selected track no range check is done; with one, values from 1
                        // up to its pit count pass.
                        if (_selectedTrack != null)
                        if (MaxClients < 1 || MaxClients > _selectedTrack.PitNumber)
                            result = "The max clients must be between 1 and Pit number of the selected track";
                        break;
                    case "MaxCollisions":
                        // -1 is the lowest accepted value, 128 the highest.
                        if (MaxCollisions < -1 || MaxCollisions > 128)
                            result = "This Max Collisions x KM must be between -1 (disabled) and 128";
                        break;
                    default:
                        break;
                }
                if (result != "")
                {
                    // Non-empty messages are also written to the console output.
                    Console.WriteLine(result);
                }
                    return result; 
            }
        }

    }
}
