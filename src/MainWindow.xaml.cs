/*
 * Manages a dedicated racing server's setup from one WPF window whose data model is a ServerModel.
 * The constructor checks for the game executable in the parent of the program's folder. It then
 * fills the model from the driver list, track, car and weather folders, presets, tyre files and
 * dynamic track templates, and sets it as DataContext. Every handler casts DataContext back to
 * ServerModel, and most return at once while its isLoading flag is set. Presets are SERVER_n
 * folders holding a config file and an entry list, and runPackager shares the folders,
 * directoryServer and messages fields with workCars and workTracks.
 */
using acServerManager.Controls;
using acServerManager.Models;
using acServerManager.Properties;
using acServerManager.Utilities;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics.Contracts;
using System.Windows.Markup;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace acServerManager
{
    public partial class MainWindow : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Root folder that holds the game executable, found as the parent of the program's own
        /// folder. Every content, server, preset, image and backup path is built by appending to
        /// its FullName. runPackager reassigns it to the parent of its server subfolder, which
        /// resolves to the same folder.
        /// </summary>
        private DirectoryInfo mainDirectory;
        /// <summary>
        /// Car or track directories for workCars and workTracks to process. Those methods take no
        /// parameters, so runPackager must assign this array right before each call, once for the
        /// base game and again for each DLC root.
        /// </summary>
        private DirectoryInfo[] folders;
        /// <summary>
        /// Destination root for packaged content, set by runPackager to the server subfolder of
        /// mainDirectory before workCars and workTracks append their content paths to it.
        /// </summary>
        private DirectoryInfo directoryServer;
        /// <summary>
        /// Each path suffix starts with a backslash because it is appended straight to a FullName,
        /// which has no trailing separator.
        /// </summary>
        private const string CARS_FOLDER = "\\content\\cars";
        private const string TRACK_FOLDER = "\\content\\tracks";
        private const string DATA_ACD = "data.acd";
        private const string SURFACES_INI = "surfaces.ini";
        /// <summary>
        /// Used as a GetFiles search pattern, so it matches every file ending in .ini rather than a
        /// single named file.
        /// </summary>
        private const string MODEL_INI = "*.ini";
        private const string DRS_INI = "drs_zones.ini";

        /// <summary>
        /// Names the constructor stage now running. It is reassigned before each stage, so the
        /// outer catch and the car-loading catch can log where an exception came from.
        /// </summary>
        private string codesec = "";
        /// <summary>
        /// Collects one line for each car or track folder that workCars or workTracks could not
        /// copy. runPackager clears it at the start of each run and appends the joined lines to its
        /// completion message.
        /// </summary>
        private List<string> messages = new List<string>();
        /// <summary>
        /// With loadUI false, only mainDirectory is set: nothing is read, no DataContext is
        /// assigned and the window is never shown, so runPackager or genTyres can still be called
        /// on the instance. With loadUI true, each stage labels itself in codesec, and any
        /// exception is traced with that label before the window closes.
        /// </summary>
        public MainWindow(bool loadUI)
        {
            try
            {
                // Sets en-US as the default culture for threads that have no culture of their own,
                // so numbers in those threads format and parse with a dot as the decimal
                // separator.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
                InitializeComponent();
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                ObservableCollection<DynTrackModel> dynTrkValues = new ObservableCollection<DynTrackModel>();

                // The executing assembly's folder is the starting point. Example: with the program
                // in C:\Game\server, the game executable is looked for in C:\Game, and
                // mainDirectory becomes C:\Game when it is found.
                FileInfo runDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo rootRunDirectoryI = new DirectoryInfo(runDirectory.DirectoryName);
                runDirectory = new FileInfo(rootRunDirectoryI.Parent.FullName + "\\AssettoCorsa.exe");
                if (runDirectory.Exists)
                {
                    mainDirectory = rootRunDirectoryI.Parent;
                    if (loadUI)
                    {
                        ServerModel serverconfig = new ServerModel();
                        FileIniDataParser parser = new FileIniDataParser();
                        // An empty assignment spacer writes pairs as KEY=VALUE with no spaces
                        // around the equals sign, the same format genTyres, SaveDriver and the
                        // image tools use.
                        parser.Parser.Configuration.AssigmentSpacer = "";

                        // The driver list is read from a manager folder beside the program. With
                        // the program in C:\Game\server, this is C:\Game\server\manager, the same
                        // folder SaveDriver writes to through mainDirectory.
                        rootRunDirectoryI = new DirectoryInfo(rootRunDirectoryI.FullName + "\\manager");
                        if (!rootRunDirectoryI.Exists)
                            rootRunDirectoryI.Create();

                        //driver list
                        codesec = "Driver List";
                        runDirectory = new FileInfo(rootRunDirectoryI.FullName + "\\" + Ini.DRIVERLIST_FILENAME);
                        IniData data;
                        if (runDirectory.Exists)
                        {
                            data = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                            // Each section is one driver. SaveDriver writes section names as "D"
                            // followed by the GUID, so Substring(1) removes that prefix: section
                            // "D123" gives GUID "123".
                            foreach (SectionData section in data.Sections)
                            {
                                DriverModel driver = new DriverModel();
                                driver.GUID = section.SectionName.Substring(1);
                                // Any key other than name and team is one car/skin pair, stored as
                                // the upper-case car folder name mapped to the lower-case skin
                                // folder, as SaveDriver writes them.
                                foreach (KeyData key in data.Sections.GetSectionData(section.SectionName).Keys)
                                {
                                    if (key.KeyName == Ini.DRIVERNAME)
                                    {
                                        driver.DriverName = data[section.SectionName][Ini.DRIVERNAME];
                                    }
                                    else if (key.KeyName == Ini.TEAM)
                                    {
                                        driver.Team = data[section.SectionName][Ini.TEAM];
                                    }
                                    else
                                    {
                                        Pair<string, string> skin = new Pair<string, string>(key.KeyName, key.Value);
                                        driver.Skins.Add(skin);
                                    }
                                }
                                serverconfig.DriversValues.Add(driver);
                            }
                        }

                        // tracks list
                        codesec = "Tracks";
                        DirectoryInfo trackFolder = new DirectoryInfo(mainDirectory.FullName + TRACK_FOLDER);
                        foreach (DirectoryInfo folder in trackFolder.GetDirectories())
                        {
                            if (folder.Name != "ks_drag")
                            {
                                runDirectory = new FileInfo(folder.FullName + "\\ui\\ui_track.json");
                                if (runDirectory.Exists)
                                {
                                    TrackModel track = new TrackModel(folder.Name, "", new DirectoryInfo(folder.FullName + "\\ui"));
                                    serverconfig.TracksValues.Add(track);
                                }
                                else // track with subfolders
                                {
                                    DirectoryInfo Info = new DirectoryInfo(folder.FullName + "\\ui");
                                    if (Info.Exists)
                                    {
                                        foreach (DirectoryInfo subFolder in Info.GetDirectories())
                                        {
                                            runDirectory = new FileInfo(subFolder.FullName + "\\ui_track.json");
                                            if (runDirectory.Exists)
                                            {
                                                TrackModel track = new TrackModel(folder.Name, subFolder.Name, new DirectoryInfo(subFolder.FullName));
                                                serverconfig.TracksValues.Add(track);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Presets
                        codesec = "Presets";
                        // Each subfolder of server\presets becomes a PresetModel, and any whose
                        // Name comes back empty is left out of the list. A missing presets folder
                        // leaves the list empty.
                        serverconfig.PresetsValues = new ObservableCollection<PresetModel>();
                        DirectoryInfo presetDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\presets");
                        if (presetDir.Exists)
                        {
                            foreach (DirectoryInfo folder in presetDir.GetDirectories())
                            {
                                PresetModel preset = new PresetModel(folder);
                                if (preset.Name != "")
                                    serverconfig.PresetsValues.Add(preset);
                            }
                        }

                        //Console
                        grpConsole.Visibility = Visibility.Hidden;

                        //TYRES
                        codesec = "Tyres";
                        // Both tyre files are optional. When one is absent, the matching model
                        // field keeps whatever ServerModel started with. genTyres is what writes
                        // the KS file to this path.
                        runDirectory = new FileInfo(mainDirectory.FullName + "\\server\\manager\\" + Ini.KS_TYRES_FILENAME);
                        if (runDirectory.Exists)
                        {
                            serverconfig.ks_tyres = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                        }

                        runDirectory = new FileInfo(mainDirectory.FullName + "\\server\\manager\\" + Ini.MOD_TYRES_FILENAME);
                        if (runDirectory.Exists)
                        {
                            serverconfig.mod_tyres = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                        }

                        // Dynamic track
                        codesec = "Dyn tracks";
                        // The CUSTOM preset is added before any template, so it sits at index 0
                        // and becomes the selected dynamic track preset once loading ends.
                        DynTrackModel custom = new DynTrackModel();
                        custom.PresetName = "CUSTOM";
                        custom.LapGain = 22;
                        custom.StartValue = 96;
                        custom.Transferred = 100;
                        custom.Randomness = 2;
                        custom.Description = "You're free to change the values manually";
                        dynTrkValues.Add(custom);
                        // The template file is read without an existence check. If the read fails,
                        // the exception reaches the outer catch, which logs "Dyn tracks" and
                        // closes the window.
                        runDirectory = new FileInfo(mainDirectory.FullName + "\\cfg\\templates\\tracks.ini");
                        IniData data2 = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                        foreach (SectionData section in data2.Sections)
                        {
                            DynTrackModel dynTrkValue = new DynTrackModel();
                            dynTrkValue.PresetName = section.SectionName;
                            // A missing key converts to 0. A value that is not a number or does
                            // not fit in 0..65535, such as "-1", throws, and the whole section is
                            // skipped rather than added with partial values.
                            try
                            {
                                dynTrkValue.LapGain = Convert.ToUInt16(data2[section.SectionName][Ini.LAP_GAIN]);
                                dynTrkValue.StartValue = Convert.ToUInt16(data2[section.SectionName][Ini.SESSION_START]);
                                dynTrkValue.Transferred = Convert.ToUInt16(data2[section.SectionName][Ini.SESSION_TRANSFER]);
                                dynTrkValue.Randomness = Convert.ToUInt16(data2[section.SectionName][Ini.RANDOMNESS]);
                                dynTrkValue.Description = Convert.ToString(data2[section.SectionName][Ini.DESCRIPTION]);
                                dynTrkValues.Add(dynTrkValue);
                            }
                            catch (Exception ex) { }
                        }

                        //Weather
                        codesec = "Weather";
                        // The list is cleared before refilling, so entries already in the model
                        // are not duplicated.
                        serverconfig.WeatherValues.Clear();
                        DirectoryInfo weatherPath = new DirectoryInfo(mainDirectory.FullName + "\\content\\weather");
                        DirectoryInfo[] weatherDirectories = weatherPath.GetDirectories();
                        foreach (DirectoryInfo weatherDirectory in weatherDirectories)
                        {
                            runDirectory = new FileInfo(weatherDirectory.FullName + "\\weather.ini");
                            if (runDirectory.Exists)
                            {
                                // Both the parser and the parsed data use ';' as the comment
                                // marker. Each value is also cut at its first ';' and trimmed, so
                                // "0.8 ; note" becomes "0.8" before conversion.
                                parser.Parser.Configuration.CommentString = ";";
                                data = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                                data.Configuration.CommentString = ";";

                                string name = data[Ini.SEC_LAUNCHER][Ini.NAME].Split(';')[0].Trim();
                                // The coefficient is parsed with an explicit en-US culture, so
                                // "0.8" reads as eight tenths whatever the system's decimal
                                // separator.
                                float tempCoef = Convert.ToSingle(data[Ini.SEC_LAUNCHER][Ini.TEMPERATURE_COEFF].Split(';')[0].Trim(), new CultureInfo("en-US"));
                                serverconfig.WeatherValues.Add(new WeatherIniModel(weatherDirectory.Name, name, tempCoef));
                            }
                        }

                        //Cars
                        string currCarname = "";
                        // Car loading has its own catch so the trace can name the car involved
                        // before the exception is rethrown to the outer catch. currCarname is set
                        // only after the CarModel constructor returns, so a throw inside it
                        // reports the car read before.
                        try
                        {
                            codesec = "Cars List";
                            DirectoryInfo carsFolder = new DirectoryInfo(mainDirectory.FullName + CARS_FOLDER);
                            foreach (DirectoryInfo folder in carsFolder.GetDirectories())
                            {
                                CarModel value = new CarModel(folder.Name, folder);
                                currCarname = value.Name;
                                // A CarModel whose Name comes back empty is skipped rather than
                                // listed.
                                if (value.Name != "")
                                    serverconfig.CarsValues.Add(value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(codesec + " " + currCarname + "\n" + ex.Message);
                            throw ex;
                        }

                        //Set here what have to be setted after tracks and cars initializing
                        codesec = "Set Track";
                        // The first track found is selected in the model and in the track list.
                        // With no tracks, SelectedTrack keeps its initial value.
                        if (serverconfig.TracksValues.Count > 0)
                        {
                            serverconfig.SelectedTrack = serverconfig.TracksValues[0];
                            wrapTracks.SelectedItem = serverconfig.SelectedTrack;
                        }

                        codesec = "Set Dynamic Track";
                        // The dynamic track list is attached only after the CUSTOM entry and all
                        // templates are in, and its first item, CUSTOM, is selected.
                        serverconfig.DynTrkValues = dynTrkValues;
                        if (dynTrkValues.Count > 0)
                            serverconfig.SelectedDynTrk = dynTrkValues[0];

                        //Set Data Context here
                        codesec = "DataContext";
                        // DataContext is assigned only after every collection is filled. Until
                        // then, the handlers' casts of DataContext have no model to work on.
                        this.DataContext = serverconfig;

                        codesec = "Navigate";
                        // Opens a fixed help page in the embedded web panel. This is separate from
                        // webUserPanel, which shows the preset's own link.
                        webPanel.Navigate(new Uri("http://www.simforum.example/forum/index.php?faq/dedicated-server-manual.28/"));

                        //All must be setted before here
                        codesec = "Reset";
                        serverconfig.resetServer();
                        // "<<" matches the labels btnOpenDriver_Click sets when the skins and cars
                        // columns are shown, which is the layout the window starts in.
                        lblArrow1.Content = "<<";
                        lblArrow2.Content = "<<";

                        codesec = "WinStatus";
                        // Reads the value Window_StateChanged stores: -1 starts minimized, 0
                        // starts normal at the saved height and width, 1 starts maximized, and any
                        // other value starts normal at the default size.
                        switch (Settings.Default.WinStatus)
                        {
                            case -1:
                                this.WindowState = WindowState.Minimized;
                                break;
                            case 0:
                                this.WindowState = WindowState.Normal;
                                this.Height = Settings.Default.WinHeight;
                                this.Width = Settings.Default.WinWidth;
                                break;
                            case 1:
                                this.WindowState = WindowState.Maximized;
                                break;
                            default:
                                this.WindowState = WindowState.Normal;
                                break;
                        }
                        // The window is shown only on this path. A missing game executable, loadUI
                        // false or any loading exception leaves it unshown.
                        this.Show();
                    }
                }
                else
                {
                    MessageBox.Show("Can't find \"AssettoCorsa.exe\" in the parent folder!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(codesec + "\n" + ex.Message + "\n" + ex.StackTrace);
                this.Close();
            }
        }

        #region event handlers

        // adding an entry from the skins list
        private void skin_ClickedEventHandlerMethod(object sender, RoutedEventArgs e)
        {
            // Clicking a skin appends an entry whose index is the current count of the entry list,
            // so the first entry gets 0 and the next gets 1. The entry's ballast limit comes from
            // the model's MaxBallast. The car's counters and the entry count check are refreshed
            // after the add.
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            var skin = (SkinModel)((SkinControl)sender).DataContext;
            var entry = new EntryListModel(skin, Convert.ToUInt16(wrapEntries.Items.Count), serverconfig.MaxBallast);
            serverconfig.EntrySkinValues.Add(entry);

            serverconfig.refreshCounters(skin.Car);
            serverconfig.checkEntriesCountValidity();
        }

        // removing an entry on double click
        private void entrySkin_DoubleClickedEventHandlerMethod(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            serverconfig.removeEntry();
        }

        // accept only positive integer
        private void numeric_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ushort uintValue = 0;
            // PreviewTextInput sees only the newly typed text, not the whole field. Any chunk that
            // does not parse as a ushort, such as a letter, '-', '.' or pasted text above 65535,
            // is swallowed by marking it handled.
            if (!ushort.TryParse(e.Text, out uintValue))
                e.Handled = true;
        }

        // accept negative and positive integer
        private void numeric_short_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            short shortValue = 0;
            // A lone "-" is let through so a minus sign can be typed. Every other chunk must parse
            // as a short, in the range -32768..32767.
            if (e.Text != "-" && !short.TryParse(e.Text, out shortValue))
                e.Handled = true;
        }

        // moving entry up
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            // Focus is handed back to the entry list after the model reorders its entries.
            serverconfig.moveEntryUp();
            wrapEntries.Focus();
        }

        // moving enterk down
        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            serverconfig.moveEntryDown();
            wrapEntries.Focus();
        }

        // add the skins and tyres of the checked car
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            CarModel car = null;
            // The checkbox lives inside a list item template, so FindParent climbs to the
            // ListBoxItem, whose DataContext is the car. If no item is found or it holds no car,
            // nothing changes.
            ListBoxItem lstBxItem = Helpers.FindParent<ListBoxItem>((DependencyObject)sender);
            if (lstBxItem != null)
                car = (CarModel)lstBxItem.DataContext;

            if (car != null)
            {
                serverconfig.addSkins(car);
                serverconfig.addTyres(car);
            }
        }

        // remove all skins if are not in entries
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            CarModel car = null;
            ListBoxItem lstBxItem = Helpers.FindParent<ListBoxItem>((DependencyObject)sender);
            if (lstBxItem != null)
                car = (CarModel)lstBxItem.DataContext;

            if (car != null)
            {
                // The list of entries using this car's skins decides whether to ask first. With no
                // such entries, the car is removed without a prompt.
                List<EntryListModel> res = serverconfig.checkSkinInEntry(car);
                if (res.Count > 0)
                {
                    if (MessageBox.Show("This action will remove this car from the entry list. Do you want to continue?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        // When the user declines, the checkbox is set back to checked while
                        // isLoading is true. CheckBox_Checked then returns early instead of adding
                        // the skins and tyres again, and the flag is cleared afterwards.
                        serverconfig.isLoading = true;
                        ((System.Windows.Controls.CheckBox)sender).IsChecked = true;
                        serverconfig.isLoading = false;
                        return;
                    }
                }

                // The entries found above are passed along with the car, so removing the skins can
                // also deal with those entries. The car's tyres and fixed setups are then removed.
                serverconfig.removeSkins(car, res);
                serverconfig.removeTyres(car);
                serverconfig.removeFixedSetups(car);
            }
        }

        // bring the skins in the selected car
        private void lstCars_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            CarModel val = (CarModel)lstCars.SelectedItem;

            if (val != null)
            {
                // An unchecked car cannot stay selected. Clearing the selection raises this
                // handler again with no selected item, which does nothing.
                if (!val.IsChecked)
                {
                    lstCars.SelectedIndex = -1;
                    return;
                }

                //Moved here to workaround issue with focus synch between skins and cars
                int index = -1;
                int selectedIndex = -1;
                bool checkSel = true;
                foreach (var item in lstCars.Items)
                {
                    index++;
                    if (((CarModel)item).IsSelected)
                    {
                        selectedIndex = index;
                    }
                    if (serverconfig.SelectedCarModel.Equals((CarModel)item))
                    {
                        checkSel = (selectedIndex > index || selectedIndex == -1) ? true : false;
                    }
                    ((CarModel)item).IsSelected = serverconfig.SelectedCarModel.Equals((CarModel)item);
                }

                if (checkSel)
                {
                    for (int i = 0; i < serverconfig.SkinsValues.Count; i++)
                    {
                        if (serverconfig.SkinsValues[i].Car.Equals(serverconfig.SelectedCarModel))
                        {
                            wrapSkins.ScrollIntoView(serverconfig.SkinsValues[i]);
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = serverconfig.SkinsValues.Count - 1; i > -1; i--)
                    {
                        if (serverconfig.SkinsValues[i].Car.Equals(serverconfig.SelectedCarModel))
                        {
                            wrapSkins.ScrollIntoView(serverconfig.SkinsValues[i]);
                            break;
                        }
                    }
                }

                // Rebuilds the setup shortcut list. An empty item at index 0 means no fixed setup
                // in btnShortCut_Click, and it is followed by the names of fixed setups whose car
                // name equals this car's folder name.
                cmbShortCutSetups.Items.Clear();
                cmbShortCutSetups.Items.Add("");
                foreach (var setup in serverconfig.FixedSetups)
                {
                    if (setup.Carname == val.Folder.Name)
                        cmbShortCutSetups.Items.Add(setup.Name);
                }
            }
        }

        // add the ability to use the mouse wheel on scroll bars
        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            // Subtracting Delta turns a wheel-up notch (positive delta) into upward scrolling.
            // Example: offset 300 with delta 120 becomes 180. Marking the event handled stops
            // nested controls from scrolling it again.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        // add a new preset button
        private void btnAddPreset_Click(object sender, RoutedEventArgs e)
        {
            // The preset selection is cleared before the isLoading check, so it is cleared even
            // during loading. The model is then reset for a new preset.
            lstPresets.SelectedValue = null;
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            serverconfig.resetServer();
        }

        // when a preset is selected
        private void lstPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            // loadConfig is queued at ContextIdle priority, so it runs after the selection change
            // and the pending layout and binding work finish. Once the preset is loaded, the view
            // scrolls to its track, opens its link if that link is a valid absolute URI, and
            // refreshes the running buttons.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                serverconfig.loadConfig((PresetModel)lstPresets.SelectedItem);

                for (int i = 0; i < serverconfig.TracksValues.Count; i++)
                {
                    if (serverconfig.TracksValues[i].Equals(serverconfig.SelectedTrack))
                    {
                        wrapTracks.ScrollIntoView(serverconfig.TracksValues[i]);
                        break;
                    }
                }

                Uri link;
                // Blank or relative link text fails TryCreate with UriKind.Absolute, so the user
                // panel keeps its current page.
                if (Uri.TryCreate(serverconfig.ExternalLink.Trim(), UriKind.Absolute, out link))
                {
                    webUserPanel.Navigate(link);
                }

                this.isServerRunning();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        // import button, creating a preset with config and entry list files
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.DefaultExt = ".ini";
            // The filter accepts only a file named exactly like the server config. The entry list
            // is expected beside it. If it is missing, createPreset copies only the config.
            fileDialog.Filter = "Settings Files (" + Ini.CFG_FILENAME + ")|" + Ini.CFG_FILENAME;

            Nullable<bool> result = fileDialog.ShowDialog();

            if (result == true)
            {
                FileInfo config = new FileInfo(fileDialog.FileName);
                FileInfo entry = new FileInfo(config.Directory + "\\" + Ini.ENTRY_FILENAME);

                PresetModel newPreset = createPreset(config, entry);
                if (newPreset != null && newPreset.Name != "")
                {
                    serverconfig.PresetsValues.Add(newPreset);
                    serverconfig.SelectedPreset = newPreset;
                    lstPresets.ScrollIntoView(newPreset);
                }
            }
        }

        /// <summary>
        /// Creates the next SERVER_n folder under server\presets and copies in whichever of the two
        /// files exist, under the standard config and entry list names. It returns the PresetModel
        /// read from that folder. Callers list the preset only when its Name is not empty, but the
        /// folder stays on disk either way.
        /// </summary>
        private PresetModel createPreset(FileInfo config, FileInfo entry)
        {
            DirectoryInfo presetDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\presets");
            if (!presetDir.Exists)
                presetDir.Create();

            DirectoryInfo[] presets = presetDir.GetDirectories();
            ushort maxFolder = 0;
            ushort number;
            string[] split;
            string accodamento;
            foreach (DirectoryInfo preset in presets)
            {
                split = preset.Name.Split('_');
                // Only names made of exactly "SERVER", one underscore and a ushort count.
                // "SERVER_01_old" splits into three parts and "server_03" fails the case-sensitive
                // match, so neither affects the next number.
                if (split.Length == 2 && split[0] == "SERVER" && ushort.TryParse(split[1], out number) && number > maxFolder)
                    maxFolder = number;
            }

            maxFolder++;
            // Takes the largest number of the SERVER_nn folders, then adds one; "SERVER_07" gives
            // "SERVER_08", and PadLeft(2) only pads, so 100 becomes "SERVER_100".
            accodamento = "SERVER_" + maxFolder.ToString().PadLeft(2, '0');
            presetDir = new DirectoryInfo(presetDir.FullName + "\\" + accodamento);
            presetDir.Create();

            // CopyTo does not overwrite here, but the folder was just created, so it holds no
            // files yet.
            if (config.Exists)
                config.CopyTo(presetDir.FullName + "\\" + Ini.CFG_FILENAME);

            if (entry.Exists)
                entry.CopyTo(presetDir.FullName + "\\" + Ini.ENTRY_FILENAME);

            PresetModel newPreset = new PresetModel(presetDir);
            return newPreset;
        }

        // removing a preset
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            PresetModel selectedPreset = (PresetModel)lstPresets.SelectedItem;
            if (selectedPreset != null && MessageBox.Show("Do you want to delete this preset?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // The folder is deleted recursively first. Only when that succeeds are the
                    // selection cleared and the item removed, so any exception leaves the list as
                    // it was and shows an error instead.
                    selectedPreset.Folder.Delete(true);
                    serverconfig.SelectedPreset = null;
                    serverconfig.PresetsValues.Remove(selectedPreset);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Can't delete the preset", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Walks the logical tree depth first. It returns false when the element or any logical
        /// descendant has a validation error, and All stops at the first such element. Logical
        /// children that are not DependencyObjects, such as plain strings, are filtered out by
        /// OfType.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().All(IsValid);
        }

        // do the controls on how we can save
        private bool canSave()
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            bool res = IsValid(cnvSettings);
            if (res)
            {
                Console.WriteLine("IsVAlid?");
                res = IsValid(gridSessions);
            }
            if (res)
                res = IsValid(cnvAdvanced);
            if (!res)
                MessageBox.Show("Some values are not valid", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

            if (res && !serverconfig.EntriesCountIsValid)
            {
                res = false;
                MessageBox.Show("Number of cars in the Entry List can't be lower than the Clients Allowed", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (res && !serverconfig.checkTyres())
            {
                res = false;
                MessageBox.Show("Some selected cars have no legal tyres", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // A blank external path is allowed. Otherwise the lower-cased extension must be
            // ".exe": "D:\srv\acServer.EXE" passes, while "D:\srv\start.bat" is refused.
            if (res && serverconfig.ExServerExe.Trim() != String.Empty && Path.GetExtension(serverconfig.ExServerExe.Trim().ToLower()) != ".exe")
            {
                res = false;
                MessageBox.Show("External server path must point to an Executable file (.exe)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (res)
            {
                res = false;
                foreach (CarModel car in serverconfig.CarsValues)
                {
                    if (car.IsChecked)
                    {
                        res = true;
                        break;
                    }
                }
                if (!res)
                    MessageBox.Show("At least one car must be checked", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (res)
            {
                // areFixedSetupsOK signals success with an empty string. Any other text is shown
                // as the list of cars that need a default setup.
                string outValue = serverconfig.areFixedSetupsOK();
                if (outValue != String.Empty)
                {
                    res = false;
                    MessageBox.Show("The listed cars need a valid default setup:\n" + outValue, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            return res;
        }

        // saving the preset to file
        private string saveServer()
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;

            string err = "";
            FileInfo config = null;
            FileInfo entry = null;
            if (serverconfig.SelectedPreset == null)
            {
                // creating a new preset
                config = new FileInfo(mainDirectory.FullName + "\\server\\ctemp.tmp");
                entry = new FileInfo(mainDirectory.FullName + "\\server\\etemp.tmp");
                err = serverconfig.saveConfig(config, entry);

                // createPreset runs only after the first save succeeded. Otherwise no folder is
                // created and the error is returned.
                PresetModel newPreset = err == "" ? createPreset(config, entry) : null;
                if (newPreset != null && newPreset.Name != "")
                {
                    serverconfig.PresetsValues.Add(newPreset);
                    err = serverconfig.saveConfig(config, entry);
                    serverconfig.SelectedPreset = newPreset;
                }

                config.Delete();
                entry.Delete();
            }
            else
            {
                // saving an existing preset
                config = new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.CFG_FILENAME);
                entry = new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.ENTRY_FILENAME);

                err = serverconfig.saveConfig(config, entry);
                if (err == "")
                {
                    // reload preset after update
                    PresetModel updatedPreset = new PresetModel(serverconfig.SelectedPreset.Folder);
                    if (updatedPreset.Name != "")
                    {
                        int index = serverconfig.PresetsValues.IndexOf(serverconfig.SelectedPreset);
                        serverconfig.PresetsValues.RemoveAt(index);
                        serverconfig.PresetsValues.Insert(index, updatedPreset);
                        serverconfig.SelectedPreset = updatedPreset;
                    }
                }
            }

            Uri link;
            // The user panel follows the saved link only when ExternalLink trims to a valid
            // absolute URI.
            if (Uri.TryCreate(serverconfig.ExternalLink.Trim(), UriKind.Absolute, out link))
            {
                webUserPanel.Navigate(link);
            }

            return err;
        }

        // the save button
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            if (canSave())
            {
                string err = saveServer();
                if (err == "")
                {
                    // The upload offer appears only when the model reports FTP settings. Declining
                    // the prompt shows no further message.
                    if (serverconfig.HasFTP)
                    {
                        if (MessageBox.Show("Do you want upload the new server?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            if (uploadServer())
                                MessageBox.Show("Server saved and uploaded correctly", "Completed", MessageBoxButton.OK, MessageBoxImage.None);
                            else
                                MessageBox.Show("Server saved correctly but not uploaded", "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Server saved correctly", "Completed", MessageBoxButton.OK, MessageBoxImage.None);
                    }
                }
                else
                {
                    MessageBox.Show("Server not saved! \n" + err, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // the export button
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.isLoading)
                return;

            if (canSave())
            {
                // Export writes the config and the entry list straight into a chosen folder,
                // without creating a preset. It asks first if either file is already there, and
                // answering No writes nothing.
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DirectoryInfo folder = new DirectoryInfo(dialog.SelectedPath);
                    if (folder.Exists)
                    {
                        FileInfo config = new FileInfo(folder.FullName + "\\" + Ini.CFG_FILENAME);
                        FileInfo entry = new FileInfo(folder.FullName + "\\" + Ini.ENTRY_FILENAME);
                        bool res = true;
                        if (config.Exists || entry.Exists)
                        {
                            res = MessageBox.Show("Do you want to overwrite the existing files?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
                        }

                        if (res)
                        {
                            string err = serverconfig.saveConfig(config, entry);
                            if (err == "")
                            {

                                MessageBox.Show("Server copied correctly", "Completed", MessageBoxButton.OK, MessageBoxImage.None);
                            }
                            else
                            {
                                MessageBox.Show("Server not saved! \n" + err, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds server\system and server\content from the game install. Both folders are
        /// deleted and recreated, the surfaces and DRS data files are copied, and then car and
        /// track data are copied from the base game and from each DLC root, which must have the
        /// same content\cars and content\tracks layout. noMessage suppresses the completion and
        /// not-found dialogs, but any exception message is still shown.
        /// </summary>
        public void runPackager(bool noMessage, List<DirectoryInfo> DLCpaths)
        {
            try
            {
                messages.Clear();
                // Example: mainDirectory C:\Game gives directoryServer C:\Game\server, whose
                // parent resolves back to C:\Game.
                directoryServer = new DirectoryInfo(mainDirectory.FullName + "\\server");
                mainDirectory = Directory.GetParent(directoryServer.FullName);
                if (File.Exists(mainDirectory.FullName + "\\AssettoCorsa.exe"))
                {
                    // deleting
                    DirectoryInfo folderVerify = new DirectoryInfo(directoryServer.FullName + "\\system");
                    // Deleting the system folder first removes stale files, and it is why the
                    // CopyTo calls that follow, which do not overwrite, cannot collide.
                    if (folderVerify.Exists)
                        folderVerify.Delete(true);
                    Directory.CreateDirectory(directoryServer.FullName + "\\system");
                    Directory.CreateDirectory(directoryServer.FullName + "\\system\\data");

                    FileInfo surfaces = new FileInfo(mainDirectory.FullName + "\\system\\data\\surfaces.ini");
                    if (surfaces.Exists)
                        surfaces.CopyTo(directoryServer.FullName + "\\system\\data\\surfaces.ini");
                    surfaces = new FileInfo(mainDirectory.FullName + "\\system\\data\\drs_zones.ini");
                    if (surfaces.Exists)
                        surfaces.CopyTo(directoryServer.FullName + "\\system\\data\\drs_zones.ini");

                    // The whole content tree under the server folder is regenerated on each run.
                    // Anything placed there by hand is lost.
                    folderVerify = new DirectoryInfo(directoryServer.FullName + "\\content");
                    if (folderVerify.Exists)
                        folderVerify.Delete(true);
                    Directory.CreateDirectory(directoryServer.FullName + "\\content");

                    DirectoryInfo folderData = new DirectoryInfo(mainDirectory.FullName + CARS_FOLDER);
                    Directory.CreateDirectory(directoryServer.FullName + CARS_FOLDER);
                    folders = folderData.GetDirectories();
                    // workCars reads the folders field, so the car directories are stored there
                    // immediately before the call. The same is done for tracks before workTracks.
                    workCars();

                    folderData = new DirectoryInfo(mainDirectory.FullName + TRACK_FOLDER);
                    Directory.CreateDirectory(directoryServer.FullName + TRACK_FOLDER);
                    folders = folderData.GetDirectories();
                    workTracks();

                    // adding DLC?
                    if (DLCpaths != null)
                    {
                        // A DLC root without content\cars or content\tracks makes GetDirectories
                        // throw. The outer catch then shows the exception message and ends the
                        // run.
                        foreach (var dlc in DLCpaths)
                        {
                            folderData = new DirectoryInfo(dlc.FullName + CARS_FOLDER);
                            folders = folderData.GetDirectories();
                            workCars();
                            folderData = new DirectoryInfo(dlc.FullName + TRACK_FOLDER);
                            folders = folderData.GetDirectories();
                            workTracks();
                        }
                    }

                    string errCars, errTracks;
                    errCars = errTracks = string.Empty;
                    // Each collected line starts with a newline, so joining them with no separator
                    // lists one failed folder per line under the main message.
                    if (messages.Count > 0)
                    {
                        errCars = string.Join("", messages);
                    }
                    if (!noMessage)
                        MessageBox.Show("Content has been updated! Please restart the application." + errTracks + errCars, "Completed", MessageBoxButton.OK);
                }
                else
                {
                    if (!noMessage)
                        MessageBox.Show("Can't find the content folder", "Error", MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each car gets a destination folder even when nothing is copied into it. data.acd is
        /// copied when present. Otherwise every .ini in the car's data folder is copied, and with
        /// neither, a failure line is recorded. CopyTo does not overwrite, so a DLC car whose
        /// folder name already exists in the destination with the same file throws.
        /// </summary>
        private void workCars()
        {
            foreach (DirectoryInfo folder in folders)
            {
                string destPath = directoryServer.FullName + "\\content\\cars\\" + folder.Name;
                Directory.CreateDirectory(destPath);
                FileInfo dataAcd = new FileInfo(folder.FullName + "\\" + DATA_ACD);
                if (dataAcd.Exists)
                    dataAcd.CopyTo(destPath + "\\" + DATA_ACD);
                else
                {
                    DirectoryInfo data = new DirectoryInfo(folder.FullName + "\\data");
                    if (data.Exists)
                    {
                        Directory.CreateDirectory(destPath + "\\data");
                        foreach (FileInfo file in data.GetFiles(MODEL_INI))
                            file.CopyTo(destPath + "\\data\\" + file.Name);
                    }
                    else
                    {
                        messages.Add("\nCARS -> Can't update " + folder.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a track's top-level .ini files with overwrite, then its surfaces and DRS files.
        /// Each data file is taken from the track's data folder when present. Otherwise, for each
        /// ui subfolder, it is looked for under the track root. Example: trackA with ui\long and
        /// ui\short copies trackA\long\data\surfaces.ini to the destination's trackA\long\data
        /// folder.
        /// </summary>
        private void workTracks()
        {
            foreach (DirectoryInfo folder in folders)
            {
                string destPath = directoryServer.FullName + "\\content\\tracks\\" + folder.Name;
                Directory.CreateDirectory(destPath);
                foreach (FileInfo file in folder.GetFiles(MODEL_INI))
                    file.CopyTo(destPath + "\\" + file.Name, true);

                FileInfo dataAcd;
                dataAcd = new FileInfo(folder.FullName + "\\data\\" + SURFACES_INI);
                if (dataAcd.Exists)
                {
                    // CreateDirectory does nothing when the folder exists, so the surfaces and DRS
                    // steps can both create the same data folder safely.
                    Directory.CreateDirectory(destPath + "\\data");
                    dataAcd.CopyTo(destPath + "\\data\\" + SURFACES_INI);
                }
                else
                {
                    DirectoryInfo data = new DirectoryInfo(folder.FullName + "\\ui");
                    if (data.Exists)
                    {
                        foreach (DirectoryInfo subFolder in data.GetDirectories())
                        {
                            dataAcd = new FileInfo(folder.FullName + "\\" + subFolder.Name + "\\data\\" + SURFACES_INI);
                            if (dataAcd.Exists)
                            {
                                Directory.CreateDirectory(destPath + "\\" + subFolder.Name);
                                Directory.CreateDirectory(destPath + "\\" + subFolder.Name + "\\data");
                                dataAcd.CopyTo(destPath + "\\" + subFolder.Name + "\\data\\" + SURFACES_INI);
                            }
                        }
                    }
                    else
                    {
                        // A track with neither the data file nor a ui folder is recorded once here
                        // and again by the DRS step, so it shows two lines in the message.
                        messages.Add("\nTRACKS -> Can't update " + folder.Name);
                    }
                }

                dataAcd = new FileInfo(folder.FullName + "\\data\\" + DRS_INI);
                if (dataAcd.Exists)
                {
                    Directory.CreateDirectory(destPath + "\\data");
                    dataAcd.CopyTo(destPath + "\\data\\" + DRS_INI);
                }
                else
                {
                    DirectoryInfo data = new DirectoryInfo(folder.FullName + "\\ui");
                    if (data.Exists)
                    {
                        foreach (DirectoryInfo subFolder in data.GetDirectories())
                        {
                            dataAcd = new FileInfo(folder.FullName + "\\" + subFolder.Name + "\\data\\" + DRS_INI);
                            if (dataAcd.Exists)
                            {
                                Directory.CreateDirectory(destPath + "\\" + subFolder.Name);
                                Directory.CreateDirectory(destPath + "\\" + subFolder.Name + "\\data");
                                dataAcd.CopyTo(destPath + "\\" + subFolder.Name + "\\data\\" + DRS_INI);
                            }
                        }
                    }
                    else
                    {
                        messages.Add("\nTRACKS -> Can't update " + folder.Name);
                    }
                }
            }
        }

        // packer: create the server / content directory and copy folder inside
        private void btnPack_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            // Packaging runs on the UI thread, so the window is disabled and the wait cursor is
            // shown until it returns. runPackager catches its own exceptions, so the window and
            // cursor are restored after it.
            this.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;

            runPackager(false, null);

            Mouse.OverrideCursor = null;
            this.IsEnabled = true;
        }

        // generate the tyre.ini file
        public void genTyres()
        {
            DirectoryInfo folderData = new DirectoryInfo(mainDirectory.FullName + CARS_FOLDER);
            DirectoryInfo[] folders = folderData.GetDirectories();
            bool usingAcd = false;
            FileInfo runDirectory = null;
            DirectoryInfo DIRdata = new DirectoryInfo(mainDirectory.FullName + "\\server\\manager");
            if (!DIRdata.Exists)
                DIRdata.Create();
            FileIniDataParser parser = new FileIniDataParser();
            IniData data2;
            IniData res = new IniData();
            res.Configuration.AssigmentSpacer = "";
            parser.Parser.Configuration.AssigmentSpacer = "";
            // A missing FRONT_ section reads as null, which ends the scan below.
            parser.Parser.Configuration.AllowCreateSectionsOnFly = false;

            // first: for each car
            foreach (DirectoryInfo folder in folders)
            {
                try
                {
                    bool driverIsOn = false;
                    runDirectory = new FileInfo(folder.FullName + "\\" + DATA_ACD);
                    if (runDirectory.Exists)
                    {
                        driverIsOn = true;
                    }
                    if (!usingAcd)
                        usingAcd = driverIsOn;
                    if (!driverIsOn)
                    {
                        runDirectory = new FileInfo(folder.FullName + "\\data\\tyres.ini");
                        if (runDirectory.Exists)
                        {
                            string section = folder.Name;
                            // The section is added before the tyre file is read. If reading
                            // throws, the catch below logs it and the car's section stays in the
                            // output with whatever keys were added.
                            res.Sections.AddSection(section);
                            SectionData secData = res.Sections.GetSectionData(section);
                            data2 = parser.ReadFile(runDirectory.FullName, new UTF8Encoding(false));
                            if (data2[Ini.SEC_FRONT] != null)
                            {
                                string key = data2[Ini.SEC_FRONT][Ini.SHORT_NAME].ToString().Trim();
                                // Compounds with an empty short name are left out of the section.
                                if (key != "")
                                    secData.Keys.AddKey(key, data2[Ini.SEC_FRONT][Ini.NAME].ToString().Trim());
                            }
                            int i = 1;
                            // Example: indexed sections 1 and 2 present and 3 absent give the base
                            // compound plus two more, and the loop stops at 3 even if a later
                            // index exists.
                            while (data2[Ini.SEC_FRONT_IDX + i] != null)
                            {
                                string key = data2[Ini.SEC_FRONT_IDX + i][Ini.SHORT_NAME].ToString().Trim();
                                if (key != "")
                                    secData.Keys.AddKey(key, data2[Ini.SEC_FRONT_IDX + i][Ini.NAME].ToString().Trim());
                                i++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Gen tyres " + ex.Message);
                }
            }

            // second: write the tyres file
            runDirectory = new FileInfo(mainDirectory.FullName + "\\server\\manager\\" + Ini.KS_TYRES_FILENAME);
            // A README key is added to the global section before writing, pointing readers to the
            // mod tyres file name.
            res.Global.AddKey("README", "Insert your mod's data in " + Ini.MOD_TYRES_FILENAME);
            parser.WriteFile(runDirectory.FullName, res, new UTF8Encoding(false));
        }

        // button for verify the connection
        private void btnFTPVerify_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            FTP ftp = new FTP("ftp://" + serverconfig.FTPHost + "/", serverconfig.FTPLogin, serverconfig.FTPPsw);
            // The connection counts as working when the first item of the folder listing is not
            // the FTP.ERROR marker.
            if (ftp.directoryListSimple(serverconfig.FTPFolder)[0] != FTP.ERROR)
                MessageBox.Show("Connection is working", "Completed", MessageBoxButton.OK, MessageBoxImage.None);
            else
                MessageBox.Show("Connection is not working", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // opening and closing the driver panel
        private void btnOpenDriver_Click(object sender, RoutedEventArgs e)
        {
            // A skins column wider than zero means the car/skin layout is showing. In that case
            // skins and cars are hidden, a 220-pixel drivers column appears and the entries fill
            // the rest. Otherwise the widths are swapped back, and the arrow labels and the
            // shortcut panel follow the layout.
            if (skinsCol.Width.Value > 0)
            // close
            {
                btnOpenDriver.Content = "CLOSE CAR / DRIVER VIEW";
                skinsCol.Width = new GridLength(0, GridUnitType.Pixel);
                entriesCol.Width = new GridLength(100, GridUnitType.Star);
                carsCol.Width = new GridLength(0, GridUnitType.Pixel);
                driversCol.Width = new GridLength(220, GridUnitType.Pixel);
                lblArrow1.Content = ">>";
                lblArrow2.Content = ">>";
                cvsShortcuts.Visibility = Visibility.Collapsed;
            }
            else
            // open
            {
                btnOpenDriver.Content = "OPEN CAR / DRIVER VIEW";
                skinsCol.Width = new GridLength(100, GridUnitType.Star);
                entriesCol.Width = new GridLength(220, GridUnitType.Pixel);
                carsCol.Width = new GridLength(220, GridUnitType.Pixel);
                driversCol.Width = new GridLength(0, GridUnitType.Pixel);
                lblArrow1.Content = "<<";
                lblArrow2.Content = "<<";
                cvsShortcuts.Visibility = Visibility.Visible;
            }
        }

        // the drag event for drivers 
        private void lstDrivers_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only list items start a drag, with the item's DataContext as the dragged data and
            // Move as the only allowed effect. DoDragDrop returns when the drag ends.
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, System.Windows.DragDropEffects.Move);
            }
        }

        // save driver: add a new entry or update an existing driver
        private void EntryListSkinDriverControl_SaveDriver(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            EntryListModel model = (EntryListModel)((EntryListSkinDriverControl)sender).DataContext;

            bool res = true;
            DriverModel driver = null;

            // verify that no other driver uses the same GUID
            foreach (DriverModel d in serverconfig.DriversValues)
            {
                // Equals identifies the driver being saved. Every other driver is only compared by
                // GUID, so a GUID clash with any of them stops the loop and the save.
                if (!d.Equals(model.Driver))
                {

                    if (d.GUID == model.Driver.GUID)
                    {
                        MessageBox.Show("Driver GUID is already in the list", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        res = false;
                        break;
                    }

                }
                else
                {
                    driver = d;
                }
            }

            if (res)
            {
                if (driver == null)
                {
                    serverconfig.DriversValues.Add(model.Driver);
                }


                FileIniDataParser parser = new FileIniDataParser();
                IniData data = new IniData();
                data.Configuration.AssigmentSpacer = "";
                parser.Parser.Configuration.AssigmentSpacer = "";

                DirectoryInfo driverDirectory = new DirectoryInfo(mainDirectory.FullName + "\\server\\manager");
                if (!driverDirectory.Exists)
                    driverDirectory.Create();

                FileInfo driverFile = new FileInfo(driverDirectory.FullName + "\\" + Ini.DRIVERLIST_FILENAME);
                if (driverFile.Exists)
                    data = parser.ReadFile(driverFile.FullName, new UTF8Encoding(false));

                // The "D" prefix is what the constructor strips with Substring(1) when it reads
                // the list back.
                string section = "D" + model.Driver.GUID;
                if (data.Sections.GetSectionData(section) == null)
                    data.Sections.AddSection(section);
                SectionData sectionData = data.Sections.GetSectionData(section);
                data[section][Ini.DRIVERNAME] = model.Driver.DriverName;
                data[section][Ini.TEAM] = model.Driver.Team;

                // add or update skins
                if (sectionData.Keys.ContainsKey(model.Skin.Car.Folder.Name.ToUpper()))
                {
                    sectionData.Keys.GetKeyData(model.Skin.Car.Folder.Name.ToUpper()).Value = model.Skin.Foldername.ToLower();
                    // update driver model
                    foreach (Pair<string, string> p in model.Driver.Skins)
                    {
                        if (p.First == model.Skin.Car.Folder.Name.ToUpper())
                        {
                            p.Second = model.Skin.Foldername.ToLower();
                            break;
                        }
                    }

                }
                else
                {
                    sectionData.Keys.AddKey(model.Skin.Car.Folder.Name.ToUpper(), model.Skin.Foldername.ToLower());
                    model.Driver.Skins.Add(new Pair<string, string>(model.Skin.Car.Folder.Name.ToUpper(), model.Skin.Foldername.ToLower()));
                }

                MessageBox.Show("Driver data and current model/skin have been saved!", "Completed", MessageBoxButton.OK, MessageBoxImage.None);

                // The file is rewritten from the merged data, so sections for other drivers that
                // were read in are kept.
                parser.WriteFile(driverFile.FullName, data, new UTF8Encoding(false));

            }
        }

        // remove driver 
        private void btnRemoveDriver_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected driver's section from the file and the driver from the model.
            // If the file does not exist yet, a file is written without that section. Removing a
            // section the file lacks leaves the data unchanged.
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.SelectedDriver != null)
            {
                FileIniDataParser parser = new FileIniDataParser();
                IniData data = new IniData();
                data.Configuration.AssigmentSpacer = "";
                parser.Parser.Configuration.AssigmentSpacer = "";

                DirectoryInfo driverDirectory = new DirectoryInfo(mainDirectory.FullName + "\\server\\manager");
                if (!driverDirectory.Exists)
                    driverDirectory.Create();

                FileInfo driverFile = new FileInfo(driverDirectory.FullName + "\\" + Ini.DRIVERLIST_FILENAME);
                if (driverFile.Exists)
                    data = parser.ReadFile(driverFile.FullName, new UTF8Encoding(false));

                string section = "D" + serverconfig.SelectedDriver.GUID;
                data.Sections.RemoveSection(section);
                parser.WriteFile(driverFile.FullName, data, new UTF8Encoding(false));

                serverconfig.DriversValues.Remove(serverconfig.SelectedDriver);
                serverconfig.SelectedDriver = null;
            }
        }

        /// <summary>
        /// Fills in how to start and find the server. The default is the built-in server folder,
        /// starter acServer.bat, process name acServer and server\acServer.exe. An external exe
        /// that exists replaces all of these, and its file name minus extension becomes the process
        /// name, so "D:\srv\acServer2.exe" gives acServer2. An external batch file that exists then
        /// replaces only the starter and its folder.
        /// </summary>
        private void setDataProcess(ref string starter, ref string processname, ref DirectoryInfo serverfolder, ref DirectoryInfo starterfolder, ref string exe)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;

            serverfolder = new DirectoryInfo(mainDirectory.FullName + "\\server");
            starterfolder = new DirectoryInfo(mainDirectory.FullName + "\\server");
            starter = "acServer.bat";
            processname = "acServer";
            exe = serverfolder.FullName + "\\" + "acServer.exe";

            if (serverconfig.ExServerExe.Trim() != String.Empty)
            {
                FileInfo tmp = new FileInfo(serverconfig.ExServerExe.Trim());
                if (tmp.Exists)
                {
                    exe = tmp.FullName;
                    serverfolder = tmp.Directory;
                    processname = Path.GetFileNameWithoutExtension(tmp.Name);
                    starter = exe;
                    starterfolder = tmp.Directory;
                }

                // The batch file is considered whenever the external exe path is non-blank, even
                // if that exe file does not exist.
                if (serverconfig.ExServerBat.Trim() != String.Empty)
                {
                    tmp = new FileInfo(serverconfig.ExServerBat.Trim());
                    if (tmp.Exists)
                    {
                        starter = tmp.FullName;
                        starterfolder = tmp.Directory;
                    }
                }
            }
        }

        // starting the server as a process
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ServerModel serverconfig = (ServerModel)this.DataContext;
            string starter, processname;
            starter = processname = String.Empty;
            DirectoryInfo serverfolder, starterfolder;
            serverfolder = starterfolder = null;
            string exe = String.Empty;
            setDataProcess(ref starter, ref processname, ref serverfolder, ref starterfolder, ref exe);

            // A process matches when its name equals the expected one and its main module path
            // equals the exe path, ignoring case. Where is lazy, so Count() and the foreach below
            // each scan the process list again.
            var process = Process.GetProcesses().Where(pr => pr.ProcessName == processname && pr.Modules[0].FileName.ToLower() == exe.ToLower());
            bool questionok = true;
            if (process.Count() > 0)
                questionok = MessageBox.Show("The server seems already running. Do you want to restart it?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

            // Answering No leaves everything as it was. With Yes, or when nothing was running,
            // each match is killed before the configuration is copied and the starter is launched.
            if (questionok)
            {
                foreach (Process p in process)
                {
                    p.Kill();
                }

                // config file management
                if (serverconfig.SelectedPreset != null)
                {
                    FileInfo configFile = new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.CFG_FILENAME);

                    if (configFile.Exists)
                    {
                        // The entry list is copied only when the config and the entry list exist.
                        configFile.CopyTo(serverfolder.FullName + "\\cfg\\" + Ini.CFG_FILENAME, true);
                        configFile = new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.ENTRY_FILENAME);
                        if (configFile.Exists)
                            configFile.CopyTo(serverfolder.FullName + "\\cfg\\" + Ini.ENTRY_FILENAME, true);

                        if (!String.IsNullOrWhiteSpace(serverconfig.WelcomePath))
                        {
                            configFile = new FileInfo(serverconfig.WelcomePath);
                            // The welcome file is copied into cfg under its own name, but not when
                            // it already is that destination file, since a file is not copied onto
                            // itself.
                            string destpath = serverfolder.FullName + "\\cfg\\" + configFile.Name;
                            if (configFile.Exists && destpath != configFile.FullName)
                            {
                                configFile.CopyTo(destpath, true);
                            }
                        }

                        // Fixed setups go into a setups folder next to the server. The folder is
                        // created if missing, and a setup whose file already sits at its
                        // destination path is skipped.
                        DirectoryInfo setupsDest = new DirectoryInfo(serverfolder.FullName + "\\setups");
                        if (!setupsDest.Exists)
                            setupsDest.Create();
                        foreach (var setup in serverconfig.FixedSetups)
                        {
                            if (setup.File.Exists && setup.File.FullName != Path.Combine(setupsDest.FullName, setup.Name))
                                setup.File.CopyTo(Path.Combine(setupsDest.FullName, setup.Name), true);
                        }
                    }
                }

                // The starter is checked only after the configuration files have been copied. If
                // it is missing, the running buttons are hidden and nothing is launched.
                FileInfo starterBat = new FileInfo(starter);
                if (!starterBat.Exists)
                {
                    MessageBox.Show("Starter does not exist", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    setRunningButton(false);
                    return;
                }

                // Shell execution lets a .bat starter run as well as an exe. The window is hidden
                // only when ExServerHideWin is set. The working directory is the starter's folder,
                // so relative paths used by the starter resolve there. The started process is not
                // kept, and later checks find it again by name and path.
                Process process2 = new Process();
                process2.EnableRaisingEvents = true;
                process2.StartInfo = new ProcessStartInfo();
                process2.StartInfo.Arguments = "";
                process2.StartInfo.CreateNoWindow = false;
                process2.StartInfo.ErrorDialog = false;
                process2.StartInfo.FileName = starter;
                process2.StartInfo.UseShellExecute = true;
                if (serverconfig.ExServerHideWin)
                    process2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process2.StartInfo.WorkingDirectory = starterfolder.FullName;
                process2.Start();
                setRunningButton(true);
            }
        }

        /// <summary>
        /// Running indicator and stop button are always shown or hidden together.
        /// </summary>
        private void setRunningButton(bool value)
        {
            if (value)
            {
                btnRunning.Visibility = Visibility.Visible;
                btnClose.Visibility = Visibility.Visible;
            }
            else
            {
                btnRunning.Visibility = Visibility.Collapsed;
                btnClose.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses the same name-and-path match as the start and stop handlers, then updates the
        /// buttons to match and returns whether any process was found.
        /// </summary>
        private bool isServerRunning()
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            string starter, processname;
            starter = processname = String.Empty;
            DirectoryInfo serverfolder, starterfolder;
            serverfolder = starterfolder = null;
            string exe = String.Empty;
            setDataProcess(ref starter, ref processname, ref serverfolder, ref starterfolder, ref exe);
            var process = Process.GetProcesses().Where(pr => pr.ProcessName == processname && pr.Modules[0].FileName.ToLower() == exe.ToLower());
            bool res = process.Count() > 0;
            setRunningButton(res);
            return res;
        }

        // shut down the server
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            string starter, processname;
            starter = processname = String.Empty;
            DirectoryInfo serverfolder, starterfolder;
            serverfolder = starterfolder = null;
            string exe = String.Empty;
            setDataProcess(ref starter, ref processname, ref serverfolder, ref starterfolder, ref exe);

            // When no process matches, close stays true, nothing is killed and the buttons are
            // hidden. When the user answers No, nothing is killed and the buttons stay visible.
            var process = Process.GetProcesses().Where(pr => pr.ProcessName == processname && pr.Modules[0].FileName.ToLower() == exe.ToLower());
            bool close = true;
            if (process.Count() > 0)
                close = MessageBox.Show("Do you want to stop this server?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
            if (close)
            {
                foreach (Process p in process)
                {
                    p.Kill();
                }
            }
            setRunningButton(!close);
        }

        // updating the content to the server
        private void uploadContent()
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.HasFTP)
            {
                // Content upload runs in a modal progress dialog given the root folder and the
                // model, and nothing happens without FTP settings.
                ProgressBar progres = new ProgressBar(mainDirectory, serverconfig);
                progres.ShowDialog();
            }
        }

        // upload new server settings
        private bool uploadServer()
        {
            bool res = false;
            ServerModel serverconfig = (ServerModel)this.DataContext;
            FTP ftp = new FTP("ftp://" + serverconfig.FTPHost + "/", serverconfig.FTPLogin, serverconfig.FTPPsw);
            if (ftp.directoryListSimple(serverconfig.FTPFolder)[0] != FTP.ERROR)
            {
                try
                {
                    string folder = serverconfig.FTPFolder + "\\cfg";
                    if (ftp.directoryListSimple(folder)[0] == FTP.ERROR)
                        ftp.createDirectory(folder);
                    // Old files are deleted first so the upload replaces them; every upload must
                    // succeed for res to stay true.
                    ftp.delete(folder + "\\" + Ini.CFG_FILENAME);
                    ftp.delete(folder + "\\" + Ini.ENTRY_FILENAME);
                    res = ftp.upload(folder + "\\" + Ini.CFG_FILENAME, serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.CFG_FILENAME);
                    res &= ftp.upload(folder + "\\" + Ini.ENTRY_FILENAME, serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.ENTRY_FILENAME);
                    // welcome.txt
                    if (!String.IsNullOrWhiteSpace(serverconfig.WelcomePath))
                    {
                        FileInfo welcome = new FileInfo(serverconfig.WelcomePath);
                        if (welcome.Exists)
                        {
                            ftp.delete(folder + "\\" + welcome.Name);
                            res &= ftp.upload(folder + "\\" + welcome.Name, welcome.FullName);
                        }
                    }

                    // setup files
                    folder = serverconfig.FTPFolder + "\\setups";
                    // The remote setups folder is deleted and recreated, so it ends up holding
                    // only the current fixed setups whose files exist.
                    ftp.deleteDirectory(folder);
                    ftp.createDirectory(folder);
                    foreach (var setup in serverconfig.FixedSetups)
                    {
                        if (setup.File.Exists)
                        {
                            ftp.upload(folder + "\\" + setup.File.Name, setup.File.FullName);
                        }
                    }

                }
                catch (Exception ex)
                {
                    res = false;
                }
            }

            return res;
        }

        private void btnUploadContent_Click(object sender, RoutedEventArgs e)
        {
            uploadContent();
        }

        /// <summary>
        /// Stores the inverse of the mapping the constructor reads: 1 maximized, -1 minimized, 0
        /// normal together with the current size. Settings are saved on every state change.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (this.WindowState)
            {
                case WindowState.Maximized:
                    Settings.Default.WinStatus = 1;
                    break;
                case WindowState.Minimized:
                    Settings.Default.WinStatus = -1;
                    break;
                case WindowState.Normal:
                    Settings.Default.WinStatus = 0;
                    Settings.Default.WinHeight = this.ActualHeight;
                    Settings.Default.WinWidth = this.ActualWidth;
                    break;
                default:
                    break;
            }
            Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs for every resize, including while maximized. The stored size is applied at
            // startup only when WinStatus is 0.
            Settings.Default.WinHeight = this.ActualHeight;
            Settings.Default.WinWidth = this.ActualWidth;
            Settings.Default.Save();
        }

        private void cbTyre_Checked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            TyreModel tyre = null;
            // As with the car checkboxes, the tyre comes from the enclosing list item's
            // DataContext, and the model is updated by the tyre's short name. The unchecked
            // handler below mirrors this with false.
            ListBoxItem lstBxItem = Helpers.FindParent<ListBoxItem>((DependencyObject)sender);
            if (lstBxItem != null)
                tyre = (TyreModel)lstBxItem.DataContext;

            if (tyre != null)
            {
                serverconfig.editTyres(tyre.ShortName, true);
            }
        }

        private void cbTyre_Unchecked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            TyreModel tyre = null;
            ListBoxItem lstBxItem = Helpers.FindParent<ListBoxItem>((DependencyObject)sender);
            if (lstBxItem != null)
                tyre = (TyreModel)lstBxItem.DataContext;

            if (tyre != null)
            {
                serverconfig.editTyres(tyre.ShortName, false);
            }
        }

        private void btnClone_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.SelectedPreset != null)
            {
                // Cloning copies the selected preset's two files into a fresh SERVER_n folder
                // through createPreset, then lists and selects the copy.
                PresetModel newPreset = createPreset(new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.CFG_FILENAME), new FileInfo(serverconfig.SelectedPreset.Folder.FullName + "\\" + Ini.ENTRY_FILENAME));
                if (newPreset != null && newPreset.Name != "")
                {
                    serverconfig.PresetsValues.Add(newPreset);
                    serverconfig.SelectedPreset = newPreset;
                    lstPresets.ScrollIntoView(newPreset);
                }
            }
        }

        private void btnCreatePackage_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryInfo rootDirectory = mainDirectory;
                DirectoryInfo destDirectory = new DirectoryInfo(dialog.SelectedPath);
                ServerModel serverconfig = (ServerModel)this.DataContext;

                // A nullable IsChecked compared with true turns an indeterminate or null state
                // into false for both options.
                var packer = new CreatePackage(rootDirectory, destDirectory, serverconfig, cbAddPresets.IsChecked == true, cbAddACServer.IsChecked == true);
                packer.ShowDialog();
            }
        }

        /// <summary>
        /// Repackages content silently, saves the preset after validation, then mirrors the program
        /// folder into the external server's folder: system data files, cfg files, the whole
        /// content tree and acServer.exe. Returning early on any failed check leaves the external
        /// folder untouched. With the program in C:\Game\server, source is that folder, where
        /// runPackager has just written content.
        /// </summary>
        private void btnExUpdateContent_Click(object sender, RoutedEventArgs e)
        {
            runPackager(true, null);

            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (canSave())
            {
                string saveErr = saveServer();
                if (saveErr != "")
                {
                    MessageBox.Show("Server not saved! \n" + saveErr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                return;
            }
            if (serverconfig.ExServerExe.Trim() == String.Empty)
            {
                MessageBox.Show("Server path does not exist", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            FileInfo executableExt = new FileInfo(serverconfig.ExServerExe);
            DirectoryInfo dest, source;
            dest = executableExt.Directory;
            source = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
            if (!dest.Exists)
            {
                MessageBox.Show("Server path does not exist", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The same folder as source and destination is refused, which would otherwise copy
            // every file onto itself.
            if (dest.FullName == source.FullName)
            {
                MessageBox.Show("External server's path and original server's path are the same", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // surfaces
            DirectoryInfo pathsForDirs = new FileInfo(dest.FullName + "\\system\\data\\surfaces.ini").Directory;

            if (!pathsForDirs.Exists)
            {
                pathsForDirs.Create();
            }

            FileInfo dSource = new FileInfo(source.FullName + "\\system\\data\\surfaces.ini");
            dSource.CopyTo(dest.FullName + "\\system\\data\\surfaces.ini", true);

            // drs
            dSource = new FileInfo(source.FullName + "\\system\\data\\drs_zones.ini");
            if (dSource.Exists)
                dSource.CopyTo(dest.FullName + "\\system\\data\\drs_zones.ini", true);

            // ini files
            pathsForDirs = new FileInfo(dest.FullName + "\\cfg\\" + Ini.CFG_FILENAME).Directory;

            if (!pathsForDirs.Exists)
            {
                pathsForDirs.Create();
            }

            dSource = new FileInfo(source.FullName + "\\cfg\\" + Ini.CFG_FILENAME);
            dSource.CopyTo(dest.FullName + "\\cfg\\" + Ini.CFG_FILENAME, true);

            dSource = new FileInfo(source.FullName + "\\cfg\\" + Ini.ENTRY_FILENAME);
            dSource.CopyTo(dest.FullName + "\\cfg\\" + Ini.ENTRY_FILENAME, true);

            // content
            pathsForDirs = new DirectoryInfo(dest.FullName + "\\content");
            if (!pathsForDirs.Exists)
            {
                pathsForDirs.Create();
            }

            bool err = false;
            // Directories are created first by swapping the source content prefix for the
            // destination content path. Every file is then copied over with overwrite, so
            // D:\srv\content\cars\x\data.acd replaces the old one. A failure is traced and
            // flagged, and copying carries on with the next item.
            foreach (string dirPath in Directory.GetDirectories(source.FullName + "\\content", "*", SearchOption.AllDirectories))
            {
                try
                {
                    Directory.CreateDirectory(dirPath.Replace(source.FullName + "\\content", pathsForDirs.FullName));
                }
                catch (Exception ex)
                {
                    err = true;
                    Trace.TraceError(dest.Name + " : " + dirPath + " : " + ex.Message);
                }
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(source.FullName + "\\content", "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    System.IO.File.Copy(newPath, newPath.Replace(source.FullName + "\\content", pathsForDirs.FullName), true);
                }
                catch (Exception ex)
                {
                    err = true;
                    Trace.TraceError(dest.Name + " : " + newPath + " : " + ex.Message);
                }
            }

            // exe
            try
            {
                dSource = new FileInfo(source.FullName + "\\acServer.exe");
                // The packaged acServer.exe is copied onto the external exe path, whatever that
                // file is named.
                dSource.CopyTo(serverconfig.ExServerExe.Trim(), true);
            }
            catch (Exception ex)
            {
                err = true;
                Trace.TraceError(dest.Name + " : acServer.exe" + " : " + ex.Message);
            }

            if (err)
                MessageBox.Show("Server updated with errors", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show("Server updated", "Completed", MessageBoxButton.OK, MessageBoxImage.None);
        }

        private void btnRunning_Click(object sender, RoutedEventArgs e)
        {
            isServerRunning();
        }

        // weathers
        private void btnAddWeather_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            serverconfig.addWeather();
        }

        private void WeatherControl_RemoveWeather(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;

            var weather = (WeatherModel)((WeatherControl)sender).DataContext;
            // Weather Number is 1-based while the model removes by 0-based index, so Number 1
            // removes index 0.
            serverconfig.removeWeather(weather.Number - 1);
        }

        #region External Sever

        private void btnExServerExeOpen_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.ExServerExe.Trim() != String.Empty)
            {
                FileInfo tmp = new FileInfo(serverconfig.ExServerExe.Trim());
                if (tmp.Exists)
                {
                    // Explorer is opened on the folder containing the external exe, and only if
                    // that exe exists.
                    Process.Start("explorer.exe", tmp.Directory.FullName);
                }
            }
        }
        private void btnExServerBatOpen_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (serverconfig.ExServerBat.Trim() != String.Empty)
            {
                FileInfo tmp = new FileInfo(serverconfig.ExServerBat.Trim());
                if (tmp.Exists)
                {
                    Process.Start("explorer.exe", tmp.Directory.FullName);
                }
            }
        }

        #endregion

        private void btnWelcomeOpen_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (!String.IsNullOrWhiteSpace(serverconfig.WelcomePath))
            {
                FileInfo tmp = new FileInfo(serverconfig.WelcomePath);
                if (tmp.Exists)
                {
                    // Explorer is passed the welcome file's own path rather than its folder.
                    Process.Start("explorer.exe", tmp.FullName);
                }
            }
        }

        private void btnWelcomeLink_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.DefaultExt = ".txt";
            fileDialog.Multiselect = false;
            fileDialog.Filter = "Text Files (*.txt)|*.txt";

            Nullable<bool> result = fileDialog.ShowDialog();

            if (result == true)
            {
                // Only the path is stored. Starting the server and uploading copy the file later.
                serverconfig.WelcomePath = fileDialog.FileName;
            }
        }

        private void btnWSetupsRemove_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (lstFixedSetups.SelectedItem != null)
            {
                // Taken first: removing it from the bound list clears the selection.
                FixedSetupModel setup = (FixedSetupModel)lstFixedSetups.SelectedItem;
                serverconfig.FixedSetups.Remove(setup);
                foreach (CarModel car in serverconfig.CarsValues)
                {
                    // The setup is also removed from every car's own setup list, not only from the
                    // model's main list.
                    car.CarFixedSetups.Remove(setup);
                }
            }
        }

        private void btnWSetupsAdd_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.DefaultExt = ".ini";
            fileDialog.Multiselect = false;
            fileDialog.Filter = "Setup Files (*.ini)|*.ini";

            Nullable<bool> result = fileDialog.ShowDialog();

            if (result == true)
            {
                // The new setup is added only when the model reports it as usable. Otherwise it is
                // refused with an error.
                FixedSetupModel newsetup = new FixedSetupModel(new FileInfo(fileDialog.FileName), serverconfig, false);
                if (newsetup.IsOk)
                    serverconfig.FixedSetups.Add(newsetup);
                else
                    MessageBox.Show("The file does not contain the car model. Please save this setup again!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbSetupDefault_Checked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (lstFixedSetups.SelectedItem != null)
            {
                var newDefault = (FixedSetupModel)lstFixedSetups.SelectedItem;
                // Only one default setup is kept per car. Example: with two setups for the same
                // car, checking the second clears the first, and setups of other cars are
                // untouched.
                foreach (var setup in serverconfig.FixedSetups)
                {
                    if (setup.Carname == newDefault.Carname)
                        setup.isDefault = false;
                }
                newDefault.isDefault = true;
            }
        }

        private void cbSetupDefault_Unchecked(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            if (lstFixedSetups.SelectedItem != null)
            {
                ((FixedSetupModel)lstFixedSetups.SelectedItem).isDefault = false;
            }
        }

        private void lstFixedSetups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FixedSetupModel setup = (FixedSetupModel)(lstFixedSetups.SelectedItem);
            if (setup != null)
            {
                // Setting IsChecked raises the Checked or Unchecked handler, which writes the same
                // value back to the selected setup.
                cbSetupDefault.IsChecked = setup.isDefault;
            }
        }

        // existing setups: add to a running session
        private void btnShortCut_Click(object sender, RoutedEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            // Applies the shortcut panel to every entry using the selected car. Index 0 clears the
            // fixed setup. Any other item turns it on and assigns the setup matching both car
            // folder and name, the last match winning. With no match, the previous setup stays
            // assigned.
            foreach (var entry in serverconfig.EntrySkinValues)
            {
                if (entry.Skin.Car == serverconfig.SelectedCarModel)
                {
                    if (cmbShortCutSetups.SelectedIndex == 0)
                    {
                        entry.HasFixedSetup = false;
                        entry.SelectedFixedSetup = null;
                    }
                    else
                    {
                        entry.HasFixedSetup = true;
                        foreach (var setup in serverconfig.FixedSetups)
                        {
                            if (setup.Carname == serverconfig.SelectedCarModel.Folder.Name && setup.Name == (string)(cmbShortCutSetups.SelectedValue))
                            {
                                entry.SelectedFixedSetup = setup;
                            }
                        }
                    }

                    // An empty ballast box is written back as "0", so the user sees the value
                    // applied.
                    if (txtShortCutBallast.Text == "")
                        txtShortCutBallast.Text = "0";
                    // The numeric input filter keeps the text to digits, so a failed parse is a value
                    // above 65535, taken as the largest; a negative result cannot occur for ushort,
                    // so only the upper clamp to MaxBallast has effect.
                    ushort ballast;
                    entry.Ballast = ushort.TryParse(txtShortCutBallast.Text, out ballast) ? ballast : ushort.MaxValue;
                    if (entry.Ballast < 0) entry.Ballast = 0;
                    if (entry.Ballast > entry.MaxBallast) entry.Ballast = entry.MaxBallast;
                }
            }
        }

        // opening the preset folder
        private void lstPresets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ServerModel serverconfig = (ServerModel)this.DataContext;
            // The folder is opened only when a preset is selected and its folder still exists.
            if (serverconfig.SelectedPreset != null)
                if (serverconfig.SelectedPreset.Folder.Exists)
                {
                    Process.Start("explorer.exe", serverconfig.SelectedPreset.Folder.FullName);
                }
        }

        /// <summary>
        /// Pairs the n-th subfolder of the image path with the n-th preset folder under the
        /// configured presets directory, in directory listing order. Entry lists are copied over.
        /// Each config is rebuilt from the image copy, but keeps the destination's HTTP, UDP and
        /// TCP ports, admin password and console values. It stops with a message when the image has
        /// more folders than there are destinations.
        /// </summary>
        private void btnUpdateServers_Click(object sender, RoutedEventArgs e)
        {
            if (txtServerImagePath.Text.Trim() == "")
            {
                MessageBox.Show("Add Path!");
                return;
            }

            DirectoryInfo serverPresets = new DirectoryInfo(Settings.Default.PresetsDirectory);
            List<DirectoryInfo> serverFolder = new List<DirectoryInfo>();
            foreach (var server in serverPresets.GetDirectories())
            {
                DirectoryInfo sfolder = new DirectoryInfo(server.FullName + "\\cfg");
                serverFolder.Add(sfolder);
            }

            int id = 0;
            var esternalFolder = new DirectoryInfo(txtServerImagePath.Text.Trim());
            foreach (var server in esternalFolder.GetDirectories())
            {
                if (id >= serverFolder.Count)
                {
                    MessageBox.Show("Destination servers are too few!");
                    break;
                }
                foreach (var file in server.GetFiles())
                {
                    if (file.Name == Ini.ENTRY_FILENAME)
                    {
                        file.CopyTo(serverFolder[id].FullName + "\\" + file.Name, true);
                    }
                    if (file.Name == Ini.CFG_FILENAME)
                    {
                        FileIniDataParser parser = new FileIniDataParser();
                        parser.Parser.Configuration.AssigmentSpacer = "";
                        IniData internalData = parser.ReadFile(file.FullName);
                        internalData.Configuration.AssigmentSpacer = "";
                        IniData externalData = parser.ReadFile(serverFolder[id].FullName + "\\" + file.Name);
                        externalData.Configuration.AssigmentSpacer = "";
                        // With on-the-fly section creation off, reading a console section the
                        // destination lacks returns null instead of creating it, which is what the
                        // check below relies on.
                        externalData.Configuration.AllowCreateSectionsOnFly = false;

                        internalData[Ini.SEC_SERVER][Ini.HTTP_PORT] = externalData[Ini.SEC_SERVER][Ini.HTTP_PORT];
                        internalData[Ini.SEC_SERVER][Ini.UDP_PORT] = externalData[Ini.SEC_SERVER][Ini.UDP_PORT];
                        internalData[Ini.SEC_SERVER][Ini.TCP_PORT] = externalData[Ini.SEC_SERVER][Ini.TCP_PORT];
                        internalData[Ini.SEC_SERVER][Ini.ADMIN_PASSWORD] = externalData[Ini.SEC_SERVER][Ini.ADMIN_PASSWORD];

                        // restoring console
                        if (externalData[Ini.SEC_CONSOLE] != null)
                        {
                            internalData[Ini.SEC_CONSOLE][Ini.HTTPS] = externalData[Ini.SEC_CONSOLE][Ini.HTTPS];
                            internalData[Ini.SEC_CONSOLE][Ini.PLATFORM] = externalData[Ini.SEC_CONSOLE][Ini.PLATFORM];
                        }
                        else
                        {
                            // When the destination has no console section, both console keys in
                            // the written file are set to the literal NEW.
                            internalData[Ini.SEC_CONSOLE][Ini.HTTPS] = "NEW";
                            internalData[Ini.SEC_CONSOLE][Ini.PLATFORM] = "NEW";
                        }

                        parser.WriteFile(serverFolder[id].FullName + "\\" + file.Name, internalData, new UTF8Encoding(false));
                    }
                }
                // The destination index advances for every image folder, even one without matching
                // files, so the pairing stays positional.
                id++;
            }
            MessageBox.Show("Server copied!");
        }

        /// <summary>
        /// Rebuilds mainDirectory\image from scratch. Each preset folder gets a numbered subfolder,
        /// so the third becomes "03" and the hundredth "100". Every .ini in its cfg folder is
        /// lower-cased where it names cars, the track, models or skins, written back in place to
        /// the source file, then copied into the image folder.
        /// </summary>
        private void btnCreateImage_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo folderBase = new DirectoryInfo(mainDirectory.FullName + "\\image");
            if (folderBase.Exists)
                folderBase.Delete(true);

            folderBase.Create();
            int id = 1;
            DirectoryInfo serverPresets = new DirectoryInfo(Settings.Default.PresetsDirectory);
            FileIniDataParser iniParser = new FileIniDataParser();
            foreach (var server in serverPresets.GetDirectories())
            {
                var folderSra = new DirectoryInfo(folderBase.FullName + "\\" + id.ToString().PadLeft(2, '0'));
                folderSra.Create();
                id++;
                DirectoryInfo serverDirectory = new DirectoryInfo(server.FullName + "\\cfg");
                foreach (var file in serverDirectory.GetFiles(MODEL_INI))
                {
                    var data = iniParser.ReadFile(file.FullName, new UTF8Encoding(false));
                    data.Configuration.AssigmentSpacer = "";
                    if (file.Name == "server_cfg.ini")
                    {
                        data["SERVER"]["CARS"] = data["SERVER"]["CARS"].ToString().ToLower();
                        data["SERVER"]["CONFIG_TRACK"] = data["SERVER"]["CONFIG_TRACK"].ToString().ToLower();
                        data["SERVER"]["TRACK"] = data["SERVER"]["TRACK"].ToString().ToLower();
                    }
                    if (file.Name == "entry_list.ini")
                    {
                        int entry = 0;
                        // Entry sections are read from CAR_0 upward until the first missing index.
                        // With CAR_0, CAR_1 and CAR_3, only the first two are lower-cased.
                        while (data.Sections.ContainsSection("CAR_" + entry))
                        {
                            data["CAR_" + entry]["MODEL"] = data["CAR_" + entry]["MODEL"].ToString().ToLower();
                            data["CAR_" + entry]["SKIN"] = data["CAR_" + entry]["SKIN"].ToString().ToLower();
                            entry++;
                        }
                    }

                    iniParser.WriteFile(file.FullName, data, new UTF8Encoding(false));
                    file.CopyTo(folderSra.FullName + "\\" + file.Name);
                }
            }
            MessageBox.Show("Image Created!");
            Process.Start("explorer.exe", mainDirectory.FullName);
        }

        /// <summary>
        /// Replaces mainDirectory\backup with a fresh copy of every preset's cfg .ini files, kept
        /// under backup\&lt;preset name&gt;\cfg. No message is shown when it finishes.
        /// </summary>
        private void btnBackupServers_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo folderBase = new DirectoryInfo(mainDirectory.FullName + "\\backup");
            if (folderBase.Exists)
                folderBase.Delete(true);

            folderBase.Create();
            DirectoryInfo serverPresets = new DirectoryInfo(Settings.Default.PresetsDirectory);
            foreach (var server in serverPresets.GetDirectories())
            {
                DirectoryInfo serverDirectory = new DirectoryInfo(server.FullName + "\\cfg");
                Directory.CreateDirectory(folderBase.FullName + "\\" + server.Name);
                Directory.CreateDirectory(folderBase.FullName + "\\" + server.Name + "\\cfg");
                foreach (var file in serverDirectory.GetFiles(MODEL_INI))
                {
                    file.CopyTo(folderBase.FullName + "\\" + server.Name + "\\cfg\\" + file.Name);
                }
            }
        }
        #endregion
    }
}
