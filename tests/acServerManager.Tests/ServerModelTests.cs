using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using acServerManager.Models;
using IniParser;
using IniParser.Model;
using Xunit;

namespace acServerManager.Tests
{
    /// <summary>
    /// The jobs of the window, driven through ServerModel as MainWindow drives it.
    /// </summary>
    public class ServerModelTests : IDisposable
    {
        private GameFolder game = new GameFolder();

        public void Dispose()
        {
            game.Dispose();
        }

        private static IniData readIni(DirectoryInfo folder, string file)
        {
            return new FileIniDataParser().ReadFile(Path.Combine(folder.FullName, file));
        }

        [Fact]
        public void openingTheGameFolderReadsTracksPresetsAndSortsThem()
        {
            ServerModel sm = game.createServer();

            Assert.Equal(new[] { "Alpha GP", "Alpha Short", "Zeta Ring" }, sm.TracksValues.Select(t => t.Name));
            Assert.Equal(new ushort[] { 24, 8, 12 }, sm.TracksValues.Select(t => t.PitNumber));
            Assert.Equal(new[] { "gp", "short", "" }, sm.TracksValues.Select(t => t.Layout));
            Assert.Same(sm.TracksValues[0], sm.SelectedTrack);
            Assert.Equal("Clear", sm.Weathers[0].Graphics.Name);

            DirectoryInfo empty = game.presetFolder("SERVER_01");
            Assert.Equal("", new PresetModel(empty).Name);
            File.WriteAllText(Path.Combine(empty.FullName, "server_cfg.ini"), "[SERVER]\nCARS=car_a\n");
            Assert.Equal("", new PresetModel(empty).Name);
        }

        [Fact]
        public void presetRoundTripKeepsEverySetting()
        {
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "car_a");
            GameFolder.check(sm, "car_b");
            EntryListModel first = GameFolder.addEntry(sm, "car_a", "red");
            EntryListModel second = GameFolder.addEntry(sm, "car_b", "white");
            // a driver of the driver list dropped onto the first entry
            DriverModel driver = new DriverModel { GUID = "76561", DriverName = "Ann", Team = "Red Team" };
            sm.DriversValues.Add(driver);
            first.Driver = driver;
            second.Ballast = 40;
            sm.SelectedTrack = sm.TracksValues.First(t => t.Layout == "short");
            sm.ServerName = "Sunday Cup";
            sm.MaxClients = 2;
            sm.UDPPort = 9700;
            sm.Threads = 4;
            sm.ABSAllowed = sm.ABSAllowedValues[2];
            sm.JumpStart = sm.JumpStartValues[2];
            sm.LoopMode = false;
            sm.Practice = false;
            sm.QualifyTime = 15;
            sm.TimedRaceTime = 20;
            sm.RaceExtraLap = true;
            sm.RaceOpen = sm.RaceOpenValues[2];
            sm.SunAngle = 16;
            sm.addWeather();
            sm.Weathers[1].Graphics = sm.WeatherValues[1];
            sm.Weathers[1].BaseAmbientTemp = 26;
            sm.DynTrkStart = 95;
            sm.DynTrkLap = 30;
            sm.FTPHost = "127.0.0.1:2121";
            sm.FTPLogin = "user";
            sm.FTPPsw = "s3cret";
            sm.FTPFolder = "srv";
            sm.WelcomePath = game.write("welcome.txt", "Hello");
            DirectoryInfo folder = game.presetFolder("SERVER_01");

            Assert.Equal("", sm.saveConfig(new PresetModel(folder)));

            Assert.Equal("Sunday Cup", new PresetModel(folder).Name);
            Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(folder.FullName, "server_cfg.ini")));
            ServerModel loaded = game.createServer();
            Assert.True(loaded.loadConfig(new PresetModel(folder)));
            Assert.Equal("Sunday Cup", loaded.ServerName);
            Assert.Equal(new[] { "car_a", "car_b" }, loaded.CarsValues.Where(c => c.IsChecked).Select(c => c.Folder.Name));
            Assert.Equal("Alpha Short", loaded.SelectedTrack.Name);
            Assert.Equal(2, loaded.MaxClients);
            Assert.Equal(9700, loaded.UDPPort);
            Assert.Equal(4, loaded.Threads);
            Assert.Same(loaded.ABSAllowedValues[2], loaded.ABSAllowed);
            Assert.Same(loaded.JumpStartValues[2], loaded.JumpStart);
            Assert.False(loaded.LoopMode);
            Assert.False(loaded.Practice);
            Assert.Equal(15, loaded.QualifyTime);
            Assert.Equal(0, loaded.RaceLap);
            Assert.Equal(20, loaded.TimedRaceTime);
            Assert.True(loaded.RaceExtraLap);
            Assert.Same(loaded.RaceOpenValues[2], loaded.RaceOpen);
            Assert.Equal("14:00", loaded.RaceTime);
            Assert.Equal(2, loaded.Weathers.Count);
            Assert.Equal("7_heavy_clouds", loaded.Weathers[1].Graphics.Foldername);
            Assert.Equal(26, loaded.Weathers[1].BaseAmbientTemp);
            Assert.Equal("14:00", loaded.Weathers[1].RaceTime);
            Assert.True(loaded.DynTrk);
            Assert.Equal(95, loaded.DynTrkStart);
            Assert.Equal(30, loaded.DynTrkLap);
            Assert.Equal("s3cret", loaded.FTPPsw);
            Assert.True(loaded.HasFTP);
            Assert.Equal("cfg/welcome.txt", loaded.Welcome);
            Assert.Equal(2, loaded.EntrySkinValues.Count);
            Assert.Equal("red", loaded.EntrySkinValues[0].Skin.Foldername);
            Assert.Equal("Ann", loaded.EntrySkinValues[0].Driver.DriverName);
            Assert.Equal(40, loaded.EntrySkinValues[1].Ballast);
            Assert.Equal(1, GameFolder.car(loaded, "car_b").Count);
        }

        [Fact]
        public void entryListNumbersCountsAndUncheckingACar()
        {
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "car_a");
            CarModel b = GameFolder.check(sm, "car_b");
            // a car folder without skins gives no skins
            sm.CarsValues.Add(new CarModel("car_c", Directory.CreateDirectory(Path.Combine(game.Root.FullName, "content", "cars", "car_c"))));
            GameFolder.check(sm, "car_c");
            Assert.Equal(3, sm.SkinsValues.Count);
            GameFolder.addEntry(sm, "car_a", "red");
            GameFolder.addEntry(sm, "car_b", "white");
            GameFolder.addEntry(sm, "car_a", "blue");
            EntryListModel last = GameFolder.addEntry(sm, "car_a", "red");
            Assert.Equal(3, GameFolder.car(sm, "car_a").Count);

            sm.SelectedEntrySkin = last;
            sm.moveEntryUp();
            Assert.Equal(2, sm.EntrySkinValues.IndexOf(last));
            Assert.Equal(new ushort[] { 0, 1, 2, 3 }, sm.EntrySkinValues.Select(e => e.Number));
            sm.SelectedEntrySkin = sm.EntrySkinValues[3];
            sm.moveEntryDown();
            sm.SelectedEntrySkin = sm.EntrySkinValues[0];
            sm.moveEntryUp();
            Assert.Equal(new[] { "red", "white", "red", "blue" }, sm.EntrySkinValues.Select(e => e.Skin.Foldername));

            sm.SelectedEntrySkin = last;
            sm.removeEntry();
            Assert.Equal(new ushort[] { 0, 1, 2 }, sm.EntrySkinValues.Select(e => e.Number));
            Assert.Equal(2, GameFolder.car(sm, "car_a").Count);

            sm.MaxClients = 5;
            Assert.False(sm.EntriesCountIsValid);
            Assert.Equal("[3 / 5]", sm.EntriesLabel);
            sm.PickUpMode = false;
            Assert.True(sm.EntriesCountIsValid);

            var inEntries = sm.checkSkinInEntry(b);
            Assert.Single(inEntries);
            b.IsChecked = false;
            sm.removeSkins(b, inEntries);
            sm.removeTyres(b);
            sm.removeFixedSetups(b);
            Assert.DoesNotContain(sm.SkinsValues, s => s.Car == b);
            Assert.DoesNotContain(sm.EntrySkinValues, e => e.Skin.Car == b);
            Assert.DoesNotContain(sm.TyresValues, t => t.Car == b);
            Assert.Equal(0, b.Count);
            Assert.Equal(new ushort[] { 0, 1 }, sm.EntrySkinValues.Select(e => e.Number));

            // without pick-up mode only the entries with a GUID are written
            DirectoryInfo folder = game.presetFolder("SERVER_01");
            Assert.Equal("", sm.saveConfig(new PresetModel(folder)));
            // the empty entry list is closed, so it can be opened at once
            using (FileStream empty = File.Open(Path.Combine(folder.FullName, "entry_list.ini"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(0, empty.Length);
            sm.EntrySkinValues[1].Driver.GUID = "76561";
            Assert.Equal("", sm.saveConfig(new PresetModel(folder)));
            IniData entries = readIni(folder, "entry_list.ini");
            Assert.Equal("blue", entries["CAR_0"]["SKIN"]);
            Assert.Equal("76561", entries["CAR_0"]["GUID"]);
            Assert.False(entries.Sections.ContainsSection("CAR_1"));
        }

        [Fact]
        public void legalTyresAtLeastOnePerCar()
        {
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "car_a");
            GameFolder.check(sm, "car_b");
            Assert.Equal(new[] { "M", "S", "H", "M" }, sm.TyresValues.Select(t => t.ShortName));
            Assert.True(sm.TyresValues.All(t => t.IsChecked));
            Assert.Equal("Soft", sm.TyresValues[1].Name);
            DirectoryInfo folder = game.presetFolder("SERVER_01");
            sm.saveConfig(new PresetModel(folder));
            Assert.Equal("", readIni(folder, "server_cfg.ini")["SERVER"]["LEGAL_TYRES"]);

            sm.editTyres("M", false);
            Assert.Equal(2, sm.TyresValues.Count(t => !t.IsChecked));
            Assert.True(sm.checkTyres());
            sm.saveConfig(new PresetModel(folder));
            Assert.Equal("S;H", readIni(folder, "server_cfg.ini")["SERVER"]["LEGAL_TYRES"]);
            ServerModel loaded = game.createServer();
            loaded.loadConfig(new PresetModel(folder));
            Assert.Equal(new[] { "S", "H" }, loaded.TyresValues.Where(t => t.IsChecked).Select(t => t.ShortName));

            sm.editTyres("H", false);
            Assert.False(sm.checkTyres());
        }

        [Fact]
        public void carFolderWithCapitalsGetsItsTyres()
        {
            Directory.CreateDirectory(Path.Combine(game.Root.FullName, "content", "cars", "Mod_GT", "skins", "grey"));
            game.write(@"server/manager/ks_tyres.ini", "[Mod_GT]\nSM=Semislick\n");
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "Mod_GT");
            Assert.Equal(new[] { "SM" }, sm.TyresValues.Select(t => t.ShortName));
        }

        [Fact]
        public void fixedSetupsNeedACarModelAndADefault()
        {
            ServerModel sm = game.createServer();
            CarModel a = GameFolder.check(sm, "car_a");
            FileInfo noModel = new FileInfo(game.write("setups/empty.ini", "[FUEL]\nVALUE=30\n"));
            Assert.False(new FixedSetupModel(noModel, sm, false).IsOk);

            FileInfo file = new FileInfo(game.write("setups/race.ini", "[FUEL]\nVALUE=30\n[CAR]\nMODEL=CAR_A\n"));
            FixedSetupModel setup = new FixedSetupModel(file, sm, false);
            Assert.True(setup.IsOk);
            Assert.Equal("car_a", setup.Carname);
            Assert.Contains(setup, a.CarFixedSetups);
            sm.FixedSetups.Add(setup);
            EntryListModel entry = GameFolder.addEntry(sm, "car_a", "red");
            GameFolder.addEntry(sm, "car_a", "blue");
            entry.HasFixedSetup = true;
            Assert.Equal("CAR_0\n", sm.areFixedSetupsOK());

            setup.isDefault = true;
            Assert.Equal("", sm.areFixedSetupsOK());
            DirectoryInfo folder = game.presetFolder("SERVER_01");
            Assert.Equal("", sm.saveConfig(new PresetModel(folder)));
            IniData entries = readIni(folder, "entry_list.ini");
            Assert.Equal("race.ini", entries["CAR_0"]["FIXED_SETUP"]);
            Assert.Null(entries["CAR_1"]["FIXED_SETUP"]);

            ServerModel loaded = game.createServer();
            loaded.loadConfig(new PresetModel(folder));
            Assert.True(loaded.FixedSetups[0].isDefault);
            Assert.Same(loaded.FixedSetups[0], loaded.EntrySkinValues[0].SelectedFixedSetup);
        }

        [Fact]
        public void removedOrEarlierFixedSetupsLeaveTheirCar()
        {
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "car_a");
            sm.FixedSetups.Add(new FixedSetupModel(new FileInfo(game.write("setups/race.ini", "[CAR]\nMODEL=car_a\n")), sm, true));
            GameFolder.addEntry(sm, "car_a", "red").HasFixedSetup = true;
            PresetModel preset = new PresetModel(game.presetFolder("SERVER_01"));
            Assert.Equal("", sm.saveConfig(preset));

            ServerModel loaded = game.createServer();
            CarModel a = GameFolder.car(loaded, "car_a");
            loaded.loadConfig(preset);
            loaded.removeFixedSetups(a);
            Assert.Empty(a.CarFixedSetups);

            loaded.loadConfig(preset);
            Assert.Single(a.CarFixedSetups);
            loaded.resetServer();
            Assert.Empty(a.CarFixedSetups);
            GameFolder.check(loaded, "car_a");
            GameFolder.addEntry(loaded, "car_a", "red").HasFixedSetup = true;
            Assert.Equal("CAR_0\n", loaded.areFixedSetupsOK());
        }

        [Fact]
        public void maxClientsFollowsTheTrackPitsAndGivesTheBandwidth()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            ServerModel sm = game.createServer();
            sm.MaxClients = 20;
            Assert.Equal(20, sm.MaxClients);
            sm.SelectedTrack = sm.TracksValues.First(t => t.Name == "Alpha Short");
            Assert.Equal(8, sm.MaxClients);
            sm.MaxClients = 30;
            Assert.Equal(8, sm.MaxClients);
            // 384 * 18 Hz * 8 * 7 / 1,000,000
            Assert.Equal("0.39", sm.BandWidth);
        }

        [Fact]
        public void weathersAreNumberedAndTakeTheTimeOfDay()
        {
            ServerModel sm = game.createServer();
            sm.addWeather();
            sm.addWeather();
            Assert.Equal(new ushort[] { 1, 2, 3 }, sm.Weathers.Select(w => w.Number));
            Assert.Equal(new[] { false, true, true }, sm.Weathers.Select(w => w.IsRemovable));
            WeatherModel third = sm.Weathers[2];
            sm.removeWeather(1);
            Assert.Equal(2, third.Number);

            sm.SunAngle = -48;
            Assert.All(sm.Weathers, w => Assert.Equal("10:00", w.RaceTime));
            sm.SunAngle = 10;
            Assert.Equal("13:00", sm.RaceTime);
        }

        [Fact]
        public void checksRefuseWrongValues()
        {
            ServerModel sm = game.createServer();
            IDataErrorInfo errors = sm;
            Assert.Equal("", errors["PacketHZ"]);
            sm.PacketHZ = 5;
            Assert.NotEqual("", errors["PacketHZ"]);
            sm.ServerName = "";
            Assert.NotEqual("", errors["ServerName"]);
            sm.MaxClients = 0;
            Assert.NotEqual("", errors["MaxClients"]);
            sm.DynTrkStart = 70;
            Assert.NotEqual("", errors["DynTrkStart"]);
            sm.RaceLap = 0;
            Assert.NotEqual("", errors["RaceLap"]);
            sm.TimedRaceTime = 10;
            Assert.Equal("", errors["RaceLap"]);
            sm.WelcomePath = Path.Combine(game.Root.FullName, "missing.txt");
            Assert.NotEqual("", errors["WelcomePath"]);
        }

        [Fact]
        public void saveRefusesMixingTheListedCarsWithOthers()
        {
            ServerModel sm = game.createServer();
            GameFolder.check(sm, "ks_ferrari_sf15t");
            GameFolder.check(sm, "car_a");
            DirectoryInfo folder = game.presetFolder("SERVER_01");

            Assert.Contains("not allowed", sm.saveConfig(new PresetModel(folder)));
            Assert.False(File.Exists(Path.Combine(folder.FullName, "server_cfg.ini")));
        }
    }
}
