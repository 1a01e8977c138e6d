using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using acServerManager.Models;
using IniParser;

namespace acServerManager.Tests
{
    /// <summary>
    /// A small game folder in a temp dir: cars with skins, a track with one layout and one with
    /// two, weathers and a tyre table, read into a ServerModel as MainWindow's constructor does.
    /// </summary>
    internal class GameFolder : IDisposable
    {
        public DirectoryInfo Root { get; private set; }

        public GameFolder()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "acsm_" + Guid.NewGuid().ToString("N")));
            addCar("car_a", "red", "blue");
            addCar("car_b", "white");
            addCar("ks_ferrari_sf15t", "rosso");
            write(@"content/tracks/zeta_ring/ui/ui_track.json", "{\"name\": \"Zeta Ring\", \"pitboxes\": \"12\"}");
            write(@"content/tracks/alpha/ui/gp/ui_track.json", "{\"name\": \"Alpha GP\", \"pitboxes\": 24}");
            write(@"content/tracks/alpha/ui/short/ui_track.json", "{\"name\": \"Alpha Short\", \"pitboxes\": 8}");
            write(@"content/weather/3_clear/weather.ini", "[LAUNCHER]\nNAME=Clear\nTEMPERATURE_COEFF=0.8\n");
            write(@"content/weather/7_heavy_clouds/weather.ini", "[LAUNCHER]\nNAME=Heavy Clouds\nTEMPERATURE_COEFF=0.4\n");
            write(@"server/manager/ks_tyres.ini", "[car_a]\nS=Soft\nM=Medium\n[car_b]\nM=Medium\nH=Hard\n");
        }

        private void addCar(string name, params string[] skins)
        {
            foreach (string skin in skins)
                Directory.CreateDirectory(Path.Combine(Root.FullName, "content", "cars", name, "skins", skin));
        }

        public string write(string relativePath, string text)
        {
            string path = Path.Combine(Root.FullName, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public ServerModel createServer()
        {
            ServerModel sm = new ServerModel();
            foreach (DirectoryInfo folder in new DirectoryInfo(Path.Combine(Root.FullName, "content", "tracks")).GetDirectories())
            {
                DirectoryInfo ui = new DirectoryInfo(Path.Combine(folder.FullName, "ui"));
                if (File.Exists(Path.Combine(ui.FullName, "ui_track.json")))
                    sm.TracksValues.Add(new TrackModel(folder.Name, "", ui));
                else
                    foreach (DirectoryInfo layout in ui.GetDirectories())
                        sm.TracksValues.Add(new TrackModel(folder.Name, layout.Name, layout));
            }
            foreach (DirectoryInfo folder in new DirectoryInfo(Path.Combine(Root.FullName, "content", "cars")).GetDirectories())
                sm.CarsValues.Add(new CarModel(folder.Name, folder));
            FileIniDataParser parser = new FileIniDataParser();
            foreach (DirectoryInfo folder in new DirectoryInfo(Path.Combine(Root.FullName, "content", "weather")).GetDirectories())
            {
                var data = parser.ReadFile(Path.Combine(folder.FullName, "weather.ini"));
                sm.WeatherValues.Add(new WeatherIniModel(folder.Name, data["LAUNCHER"]["NAME"], float.Parse(data["LAUNCHER"]["TEMPERATURE_COEFF"], System.Globalization.CultureInfo.InvariantCulture)));
            }
            parser.Parser.Configuration.AssigmentSpacer = "";
            sm.ks_tyres = parser.ReadFile(Path.Combine(Root.FullName, "server", "manager", "ks_tyres.ini"), new UTF8Encoding(false));
            DynTrackModel custom = new DynTrackModel { PresetName = "CUSTOM", StartValue = 96, Randomness = 2, Transferred = 100, LapGain = 22 };
            sm.DynTrkValues = new ObservableCollection<DynTrackModel> { custom };
            sm.SelectedTrack = sm.TracksValues[0];
            sm.SelectedDynTrk = custom;
            sm.resetServer();
            return sm;
        }

        public static CarModel car(ServerModel sm, string folder)
        {
            return sm.CarsValues.First(c => c.Folder.Name == folder);
        }

        // checking a car in the car list, as CheckBox_Checked does
        public static CarModel check(ServerModel sm, string folder)
        {
            CarModel car = GameFolder.car(sm, folder);
            car.IsChecked = true;
            sm.addSkins(car);
            sm.addTyres(car);
            return car;
        }

        // clicking a skin, as skin_ClickedEventHandlerMethod does
        public static EntryListModel addEntry(ServerModel sm, string carFolder, string skinFolder)
        {
            SkinModel skin = sm.SkinsValues.First(s => s.Car.Folder.Name == carFolder && s.Foldername == skinFolder);
            EntryListModel entry = new EntryListModel(skin, Convert.ToUInt16(sm.EntrySkinValues.Count), sm.MaxBallast);
            sm.EntrySkinValues.Add(entry);
            sm.refreshCounters(skin.Car);
            sm.checkEntriesCountValidity();
            return entry;
        }

        public DirectoryInfo presetFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root.FullName, "server", "presets", name));
        }

        public void Dispose()
        {
            Root.Delete(true);
        }
    }
}
