/*
 * String constants shared by the code that reads and writes ini files, so each file, section and
 * key name is spelled in one place. Prefixes such as SEC_CAR_, SEC_WEATHER, SEC_FRONT_IDX and
 * FIXED_SETUP_ are completed with a number to name a numbered section or key.
 */
namespace acServerManager.Utilities
{
    /// <summary>
    /// Names of the files, sections and keys of the server's ini files.
    /// </summary>
    public static class Ini
    {
        // files
        public const string CFG_FILENAME = "server_cfg.ini";
        /// <summary>
        /// Like CFG_FILENAME, these are bare names without a folder; PresetModel, for one, joins
        /// CFG_FILENAME to its folder with a backslash.
        /// </summary>
        public const string DRIVERLIST_FILENAME = "driver_list.ini";
        public const string ENTRY_FILENAME = "entry_list.ini";
        public const string KS_TYRES_FILENAME = "ks_tyres.ini";
        public const string MOD_TYRES_FILENAME = "mod_tyres.ini";

        // sections; the prefixes of numbered sections and keys end in an underscore
        public const string FIXED_SETUP_ = "FIXED_SETUP_";
        /// <summary>
        /// SEC_ constants name whole sections; readers such as PresetModel test the section for
        /// null before reading any key in it.
        /// </summary>
        public const string SEC_BOOK = "BOOK";
        /// <summary>
        /// The number is appended directly: for entry 0 the section is CAR_0.
        /// </summary>
        public const string SEC_CAR_ = "CAR_";
        public const string SEC_CONSOLE = "CONSOLE";
        public const string SEC_DATA = "DATA";
        public const string SEC_DYNAMIC_TRACK = "DYNAMIC_TRACK";
        public const string SEC_FRONT = "FRONT";
        /// <summary>
        /// SEC_FRONT is a plain section name and SEC_FRONT_IDX its numbered prefix, so FRONT_ plus
        /// 2 gives FRONT_2.
        /// </summary>
        public const string SEC_FRONT_IDX = "FRONT_";
        public const string SEC_FTP = "FTP";
        public const string SEC_LAUNCHER = "LAUNCHER";
        public const string SEC_PRACTICE = "PRACTICE";
        public const string SEC_QUALIFY = "QUALIFY";
        public const string SEC_RACE = "RACE";
        public const string SEC_SERVER = "SERVER";
        /// <summary>
        /// Its constant name has no trailing underscore but its value does: WEATHER_ plus 0 gives
        /// WEATHER_0.
        /// </summary>
        public const string SEC_WEATHER = "WEATHER_";

        // keys
        public const string ABS_ALLOWED = "ABS_ALLOWED";
        /// <summary>
        /// Keys are looked up inside a section, and one key name can serve several sections:
        /// PresetModel reads NAME under SERVER, and FixedSetupModel reads MODEL under CAR.
        /// </summary>
        public const string ADMIN_PASSWORD = "ADMIN_PASSWORD";
        public const string ALLOWED_TYRES_OUT = "ALLOWED_TYRES_OUT";
        public const string AUTH_PLUGIN_ADDRESS = "AUTH_PLUGIN_ADDRESS";
        public const string AUTOCLUTCH_ALLOWED = "AUTOCLUTCH_ALLOWED";
        public const string BALLAST = "BALLAST";
        public const string BASE_TEMPERATURE_AMBIENT = "BASE_TEMPERATURE_AMBIENT";
        public const string BASE_TEMPERATURE_ROAD = "BASE_TEMPERATURE_ROAD";
        public const string BLACKLIST_MODE = "BLACKLIST_MODE";
        public const string CARS = "CARS";
        public const string CLIENT_SEND_INTERVAL_HZ = "CLIENT_SEND_INTERVAL_HZ";
        public const string CONFIG_TRACK = "CONFIG_TRACK";
        public const string DAMAGE_MULTIPLIER = "DAMAGE_MULTIPLIER";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string DRIVERNAME = "DRIVERNAME";
        public const string EX_SERVER_BAT = "EX_SERVER_BAT";
        public const string EX_SERVER_EXE = "EX_SERVER_EXE";
        public const string EX_SERVER_HIDEWIN = "EX_SERVER_HIDEWIN";
        /// <summary>
        /// The plain key, distinct from the FIXED_SETUP_ prefix: FIXED_SETUP plus 1 would give
        /// FIXED_SETUP1, not FIXED_SETUP_1.
        /// </summary>
        public const string FIXED_SETUP = "FIXED_SETUP";
        public const string FOLDER = "FOLDER";
        public const string FORCE_VIRTUAL_MIRROR = "FORCE_VIRTUAL_MIRROR";
        public const string FUEL_RATE = "FUEL_RATE";
        public const string GRAPHICS = "GRAPHICS";
        public const string GUID = "GUID";
        public const string HOST = "HOST";
        public const string HTTPS = "HTTPS";
        public const string HTTP_PORT = "HTTP_PORT";
        public const string IS_OPEN = "IS_OPEN";
        // The jump start rule is read and written under this key.
        public const string JUMP_START = "START_RULE";
        public const string KICK_QUORUM = "KICK_QUORUM";
        public const string LAPS = "LAPS";
        public const string LAP_GAIN = "LAP_GAIN";
        public const string LEGAL_TYRES = "LEGAL_TYRES";
        public const string LINUX = "LINUX";
        public const string LOCKED_ENTRY_LIST = "LOCKED_ENTRY_LIST";
        public const string LOGIN = "LOGIN";
        public const string LOOP_MODE = "LOOP_MODE";
        public const string MAX_BALLAST_KG = "MAX_BALLAST_KG";
        public const string MAX_CLIENTS = "MAX_CLIENTS";
        public const string MAX_CONTACTS_PER_KM = "MAX_CONTACTS_PER_KM";
        /// <summary>
        /// FixedSetupModel reads it under the literal section "CAR", which has no constant here,
        /// unlike the CAR_ prefix.
        /// </summary>
        public const string MODEL = "MODEL";
        /// <summary>
        /// Under SEC_SERVER it gives a preset's display name in PresetModel.
        /// </summary>
        public const string NAME = "NAME";
        public const string NUM_THREADS = "NUM_THREADS";
        public const string PASSWORD = "PASSWORD";
        public const string PICKUP_MODE_ENABLED = "PICKUP_MODE_ENABLED";
        public const string PLATFORM = "PLATFORM";
        public const string QUALIFY_MAX_WAIT_PERC = "QUALIFY_MAX_WAIT_PERC";
        public const string RACE_EXTRA_LAP = "RACE_EXTRA_LAP";
        public const string RACE_GAS_PENALTY_DISABLED = "RACE_GAS_PENALTY_DISABLED";
        public const string RACE_OVER_TIME = "RACE_OVER_TIME";
        public const string RACE_PIT_WINDOW_END = "RACE_PIT_WINDOW_END";
        public const string RACE_PIT_WINDOW_START = "RACE_PIT_WINDOW_START";
        public const string RANDOMNESS = "RANDOMNESS";
        public const string RECV_BUFFER_SIZE = "RECV_BUFFER_SIZE";
        public const string REGISTER_TO_LOBBY = "REGISTER_TO_LOBBY";
        public const string RESTRICTOR = "RESTRICTOR";
        public const string RESULT_SCREEN_TIME = "RESULT_SCREEN_TIME";
        public const string REVERSED_GRID_RACE_POSITIONS = "REVERSED_GRID_RACE_POSITIONS";
        public const string SEND_BUFFER_SIZE = "SEND_BUFFER_SIZE";
        public const string SESSION_START = "SESSION_START";
        public const string SESSION_TRANSFER = "SESSION_TRANSFER";
        public const string SHORT_NAME = "SHORT_NAME";
        public const string SKIN = "SKIN";
        public const string SLEEP_TIME = "SLEEP_TIME";
        public const string SPECTATOR_MODE = "SPECTATOR_MODE";
        public const string STABILITY_ALLOWED = "STABILITY_ALLOWED";
        public const string SUN_ANGLE = "SUN_ANGLE";
        public const string TCP_PORT = "TCP_PORT";
        public const string TC_ALLOWED = "TC_ALLOWED";
        public const string TEAM = "TEAM";
        public const string TEMPERATURE_COEFF = "TEMPERATURE_COEFF";
        public const string TIME = "TIME";
        public const string TIME_OF_DAY_MULT = "TIME_OF_DAY_MULT";
        public const string TRACK = "TRACK";
        public const string TYRE_BLANKETS_ALLOWED = "TYRE_BLANKETS_ALLOWED";
        public const string TYRE_WEAR_RATE = "TYRE_WEAR_RATE";
        public const string UDP_PLUGIN_ADDRESS = "UDP_PLUGIN_ADDRESS";
        public const string UDP_PLUGIN_LOCAL_PORT = "UDP_PLUGIN_LOCAL_PORT";
        public const string UDP_PORT = "UDP_PORT";
        public const string VARIATION_AMBIENT = "VARIATION_AMBIENT";
        public const string VARIATION_ROAD = "VARIATION_ROAD";
        public const string VOTE_DURATION = "VOTE_DURATION";
        public const string VOTING_QUORUM = "VOTING_QUORUM";
        public const string WAIT_TIME = "WAIT_TIME";
        public const string WEBLINK = "WEBLINK";
        public const string WELCOME_MESSAGE = "WELCOME_MESSAGE";
        public const string WELCOME_PATH = "WELCOME_PATH";
        public const string WIND_BASE_DIRECTION = "WIND_BASE_DIRECTION";
        public const string WIND_BASE_SPEED_MAX = "WIND_BASE_SPEED_MAX";
        public const string WIND_BASE_SPEED_MIN = "WIND_BASE_SPEED_MIN";
        /// <summary>
        /// Keys are listed in alphabetical order of their constant names, so JUMP_START sits among
        /// the J names although its value is START_RULE.
        /// </summary>
        public const string WIND_VARIATION_DIRECTION = "WIND_VARIATION_DIRECTION";
    }
}
