/*
 * Builds a package folder, newDirectory\acPackage, that holds only selected files from the install
 * at mainDirectory, and does the work on a BackgroundWorker started once the window has rendered.
 * The constructor counts the source car and track folders to size the progress bar. worker_DoWork
 * deletes and rebuilds acPackage only when newDirectory exists. It then copies config, system
 * data, weather, track and car metadata, resized previews and server files, and reports one step
 * per stage, per track and per car. worker_ProgressChanged shows each step on the UI thread, and
 * worker_RunWorkerCompleted reports success or the exception's message and then closes the window.
 */
using acServerManager.Models;
using acServerManager.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace acServerManager
{
    /// <summary>
    /// Interaction logic for CreatePackage.xaml
    /// </summary>
    public partial class CreatePackage: Window
    {
        private ServerModel sm;
        /// <summary>
        /// Source root: every file read below comes from a path built on this folder.
        /// </summary>
        private DirectoryInfo mainDirectory;
        /// <summary>
        /// Parent folder that receives acPackage; if it does not exist when the work runs, nothing
        /// is written.
        /// </summary>
        private DirectoryInfo newDirectory;
        /// <summary>
        /// Subfolder counts of content\cars and content\tracks, taken at construction and used only
        /// to size the progress bar.
        /// </summary>
        private int _carCount;
        private int _trackCount;
        /// <summary>
        /// When true, the whole server\presets tree is copied into the package.
        /// </summary>
        private bool _addPresets;
        /// <summary>
        /// When true, acServer.exe, acServer and acServer.bat are each copied if present.
        /// </summary>
        private bool _addAcServer;

        public CreatePackage(DirectoryInfo dir, DirectoryInfo newDirectory, ServerModel sm, bool addPresets, bool addAcServer)
        {
            this.mainDirectory = dir;
            this.newDirectory = newDirectory;
            this.sm = sm;
            this._addAcServer = addAcServer;
            this._addPresets = addPresets;

            // GetDirectories throws if content\cars or content\tracks is missing, so the
            // constructor fails before the window is shown.
            DirectoryInfo serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\content\\cars");
            _carCount = serverCarsDir.GetDirectories().Count();

            serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\content\\tracks");
            _trackCount = serverCarsDir.GetDirectories().Count();

            InitializeComponent();

            pbStatus.Value = 0;
            pbStatus.Minimum = 0;

            // Maximum is the 21 fixed ReportProgress calls in worker_DoWork plus one per track and
            // one per car, so the bar ends full; adding or removing a fixed step means changing
            // 21. Example: 5 cars and 3 tracks give 5 + 3 + 21 = 29.
            pbStatus.Maximum = _carCount + _trackCount + 21;
                        
        }
        // Start the BackgroundWorker when the window is rendered.
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // A fresh worker is built for each call; WorkerReportsProgress must be true or
            // ReportProgress throws InvalidOperationException.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // RunWorkerAsync returns at once; DoWork runs on a thread-pool thread, while the
            // progress and completion handlers are raised on the UI thread.
            worker.RunWorkerAsync();
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs after DoWork ends, whether it finished or threw.
            if (e.Error != null)
                MessageBox.Show("Package not complete!\n" + e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show("Package is complete", "Completed");
            // Close runs only after the message box is dismissed, in both outcomes.
            Close();
        }
        // Do this work on a background thread...
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // When newDirectory is missing, the whole body is skipped and DoWork returns normally,
            // so the completion handler still shows the success message.
            if (new DirectoryInfo(newDirectory.FullName).Exists)
            {
                // Forces a full collection and waits for finalizers before any file is touched;
                // the same pair runs again at the end.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Create Main Folder
                int count = 0;
                (sender as BackgroundWorker).ReportProgress(++count, "Creating acPackageFolder");
                DirectoryInfo serverDir = new DirectoryInfo(newDirectory.FullName + "\\acPackage");
                if (serverDir.Exists)
                {
                    // Recursive delete of any earlier package: CopyTo without an overwrite flag
                    // throws IOException on an existing target, so a leftover acPackage would fail
                    // the first copy.
                    serverDir.Delete(true);
                }
                serverDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Creating cfg");
                DirectoryInfo serverSubDir = new DirectoryInfo(serverDir.FullName);
                serverSubDir = new DirectoryInfo(Path.Combine(serverSubDir.FullName, "cfg"));
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Creating cfg\\templates");
                serverSubDir = new DirectoryInfo(Path.Combine(serverSubDir.FullName, "templates"));
                serverSubDir.Create();

                // Copy cfg
                
                (sender as BackgroundWorker).ReportProgress(++count, "Copying cfg\\templates\\track.ini");
                // Only tracks.ini is taken from cfg\templates; a missing source is skipped
                // silently, as with every optional copy in this method.
                FileInfo serverFile = new FileInfo(mainDirectory.FullName + "\\cfg\\templates\\tracks.ini");
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverSubDir.FullName + "\\tracks.ini");
                }

                // Create system
                
                (sender as BackgroundWorker).ReportProgress(++count, "Creating system");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "system"));
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Creating system\\data");
                // Create also makes missing parents, so acPackage\system\data exists even without
                // the step above.
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "system", "data"));
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Copying system\\data\\surfaces.ini");
                serverFile = new FileInfo(mainDirectory.FullName + "\\system\\data\\surfaces.ini");
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverSubDir.FullName + "\\surfaces.ini");
                }
                // drs_zones.ini is copied under the surfaces.ini step and has no ReportProgress of
                // its own.
                serverFile = new FileInfo(mainDirectory.FullName + "\\system\\data\\drs_zones.ini");
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverSubDir.FullName + "\\drs_zones.ini");
                }

                // Create content

                (sender as BackgroundWorker).ReportProgress(++count, "Creating content");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "content"));
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Creating content\\weather");
                serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\weather");
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Copying weather.ini files");
                // Each weather folder is recreated, but only its weather.ini is copied;
                // GetDirectories throws if the source content\weather is missing, which fails the
                // whole package.
                foreach (DirectoryInfo dir in new DirectoryInfo(mainDirectory.FullName + "\\content\\weather").GetDirectories())
                {
                    DirectoryInfo subDir = new DirectoryInfo(serverSubDir.FullName +"\\"+ dir.Name);
                    subDir.Create();
                    serverFile = new FileInfo(dir.FullName + "\\weather.ini");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverSubDir.FullName + "\\" + dir.Name + "\\weather.ini");
                    }
                }
                (sender as BackgroundWorker).ReportProgress(++count, "Creating content\\tracks");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "content", "tracks"));
                serverSubDir.Create();
                DirectoryInfo serverTrackMainDir = new DirectoryInfo(mainDirectory.FullName + "\\content\\tracks");
                foreach (DirectoryInfo trackDir in serverTrackMainDir.GetDirectories())
                {
                    (sender as BackgroundWorker).ReportProgress(++count, "Creating content\\tracks\\" + trackDir.Name);

                    serverFile = new FileInfo(trackDir.FullName + "\\ui\\ui_track.json");
                    if (serverFile.Exists)
                    {
                        serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name);
                        if (!serverSubDir.Exists)
                        {
                            serverSubDir.Create();
                        }
                        serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui");
                        serverSubDir.Create();
                        // In the single-layout case, ui_track.json and preview.png are copied
                        // unchanged, and data keeps only surfaces.ini and drs_zones.ini.
                        serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui\\ui_track.json");
                        serverFile = new FileInfo(trackDir.FullName + "\\ui\\preview.png");
                        if (serverFile.Exists)
                        {
                            serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui\\preview.png");
                        }
                        serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\data");
                        serverSubDir.Create();
                        serverFile = new FileInfo(trackDir.FullName + "\\data\\surfaces.ini");
                        if (serverFile.Exists)
                        {
                            serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\data\\surfaces.ini");
                        }
                        serverFile = new FileInfo(trackDir.FullName + "\\data\\drs_zones.ini");
                        if (serverFile.Exists)
                        {
                            serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\data\\drs_zones.ini");
                        }
                    }
                    else
                    {
                        DirectoryInfo serverTrackDir = new DirectoryInfo(trackDir.FullName + "\\ui");
                        if (serverTrackDir.Exists)
                        {
                            foreach (DirectoryInfo layoutDir in serverTrackDir.GetDirectories())
                            {
                                serverFile = new FileInfo(layoutDir.FullName + "\\ui_track.json");
                                if (serverFile.Exists)
                                {
                                    serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name);
                                    if (!serverSubDir.Exists)
                                    {
                                        serverSubDir.Create();
                                    }
                                    serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui");
                                    serverSubDir.Create();
                                    serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui\\" + layoutDir.Name);
                                    serverSubDir.Create();
                                    serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui\\" + layoutDir.Name + "\\ui_track.json");

                                    serverFile = new FileInfo(layoutDir.FullName + "\\preview.png");
                                    if (serverFile.Exists)
                                    {
                                        // The preview is decoded at 300 pixels wide, with the
                                        // height scaled to keep the aspect ratio, then re-encoded
                                        // as JPEG at the layout's preview.png path; for example, a
                                        // 1200x600 source becomes 300x150.
                                        BitmapImage bi3 = new BitmapImage();
                                        bi3.BeginInit();
                                        bi3.UriSource = new Uri(serverFile.FullName, UriKind.Absolute);
                                        bi3.DecodePixelWidth = 300;
                                        bi3.EndInit();

                                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                                        encoder.Frames.Add(BitmapFrame.Create(bi3));
                                        // FileMode.Create overwrites, so this write does not fail
                                        // because the target already exists, unlike the CopyTo
                                        // calls.
                                        using (var fileStream = new FileStream(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\ui\\" + layoutDir.Name + "\\preview.png", FileMode.Create))
                                        {
                                            encoder.Save(fileStream);
                                        }
                                    }

                                    serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\" + layoutDir.Name);
                                    serverSubDir.Create();
                                    serverSubDir = new DirectoryInfo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\" + layoutDir.Name + "\\data");
                                    serverSubDir.Create();
                                    // Layout data is read from trackDir\<layout>\data, not from
                                    // the ui subfolder where ui_track.json was found.
                                    serverFile = new FileInfo(trackDir.FullName + "\\" + layoutDir.Name + "\\data\\surfaces.ini");
                                    if (serverFile.Exists)
                                    {
                                        serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\" + layoutDir.Name + "\\data\\surfaces.ini");
                                    }
                                    serverFile = new FileInfo(trackDir.FullName + "\\" + layoutDir.Name + "\\data\\drs_zones.ini");
                                    if (serverFile.Exists)
                                    {
                                        serverFile.CopyTo(serverDir.FullName + "\\content\\tracks\\" + trackDir.Name + "\\" + layoutDir.Name + "\\data\\drs_zones.ini");
                                    }
                                }
                            }
                        }
                    }
                }
                (sender as BackgroundWorker).ReportProgress(++count, "Creating content\\cars");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "content", "cars"));
                serverSubDir.Create();
                DirectoryInfo serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\content\\cars");
                // Each car first gets its folder. Then data.acd is copied if present; otherwise
                // the *.ini files in data are copied; otherwise the car is skipped and keeps only
                // that empty folder.
                foreach (DirectoryInfo carDir in serverCarsDir.GetDirectories())
                {
                    (sender as BackgroundWorker).ReportProgress(++count, "Creating content\\cars\\" + carDir.Name);

                    DirectoryInfo serverCarDir = new DirectoryInfo(serverDir.FullName + "\\content\\cars\\" + carDir.Name);
                    serverCarDir.Create();

                    serverFile = new FileInfo(carDir.FullName + "\\data.acd");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverCarDir.FullName + "\\" + serverFile.Name);
                    }
                    else
                    {
                        DirectoryInfo serverCarDataDirs = new DirectoryInfo(carDir.FullName + "\\data");
                        if (serverCarDataDirs.Exists)
                        {
                            // Only the *.ini files at the top of data are taken; other files and
                            // subfolders are left out.
                            FileInfo[] serverDataFiles = serverCarDataDirs.GetFiles("*.ini");
                            serverSubDir = new DirectoryInfo(serverCarDir.FullName + "\\data");
                            serverSubDir.Create();
                            foreach (FileInfo serverDataFile in serverDataFiles)
                            {
                                serverDataFile.CopyTo(serverCarDir.FullName + "\\data\\" + serverDataFile.Name);
                            }
                        }
                        else
                        {
                            // Skips the ui and skins steps for this car.
                            continue;
                        }
                    }
                    serverSubDir = new DirectoryInfo(serverCarDir.FullName + "\\ui");
                    serverSubDir.Create();
                    serverFile = new FileInfo(carDir.FullName + "\\ui\\ui_car.json");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverCarDir.FullName + "\\ui\\ui_car.json");
                    }
                    serverSubDir = new DirectoryInfo(serverCarDir.FullName + "\\skins");
                    serverSubDir.Create();
                    // A car without a skins folder keeps its empty skins folder.
                    if (!Directory.Exists(carDir.FullName + "\\skins"))
                        continue;
                    // Every skin folder is recreated even when it holds none of the three files
                    // copied.
                    foreach (DirectoryInfo dirSkins in new DirectoryInfo(carDir.FullName + "\\skins").GetDirectories())
                    {
                        //check for preview image and copy/resize to 300px version
                        serverSubDir = new DirectoryInfo(serverCarDir.FullName + "\\skins\\" + dirSkins.Name);
                        serverSubDir.Create();
                        serverFile = new FileInfo(dirSkins.FullName + "\\ui_skin.json");
                        if (serverFile.Exists)
                        {
                            serverFile.CopyTo(serverSubDir.FullName + "\\ui_skin.json");
                        }
                        serverFile = new FileInfo(dirSkins.FullName + "\\preview.jpg");
                        if (serverFile.Exists)
                        {
                            // Same 300-pixel-wide JPEG re-encode as the track layout previews; the
                            // output keeps the name preview.jpg.
                            BitmapImage bi3 = new BitmapImage();
                            bi3.BeginInit();
                            bi3.UriSource = new Uri(serverFile.FullName, UriKind.Absolute);
                            bi3.DecodePixelWidth = 300;
                            bi3.EndInit();

                            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bi3));
                            using (var fileStream = new FileStream(serverSubDir.FullName + "\\preview.jpg", FileMode.Create))
                            {
                                encoder.Save(fileStream);
                            }
                        }
                        serverFile = new FileInfo(dirSkins.FullName + "\\livery.png");
                        if (serverFile.Exists)
                        {
                            serverFile.CopyTo(serverSubDir.FullName + "\\livery.png");
                        }
                    }
                }

                // Create fake assettoCorsa.exe
                (sender as BackgroundWorker).ReportProgress(++count, "Creating fake AssettoCorsa.exe");
                serverFile = new FileInfo(serverDir.FullName + "\\AssettoCorsa.exe");
                // Create returns an open FileStream; Close releases it at once, leaving a
                // zero-byte file.
                serverFile.Create().Close();

                // Create server
                (sender as BackgroundWorker).ReportProgress(++count, "Creating server");
                // From here serverDir points at acPackage\server, so every later target is
                // relative to that folder, not to acPackage.
                serverDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "server"));
                serverDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Copying server\\acServerManager.exe");
                serverFile = new FileInfo(mainDirectory.FullName + "\\server\\acServerManager.exe");
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverDir.FullName + "\\acServerManager.exe");
                }

                (sender as BackgroundWorker).ReportProgress(++count, "Creating server\\manager");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "manager"));
                serverSubDir.Create();
                (sender as BackgroundWorker).ReportProgress(++count, "Copying server\\manager\\" + Ini.KS_TYRES_FILENAME);
                // The tyre file named by MOD_TYRES_FILENAME is copied under this same step.
                serverFile = new FileInfo(mainDirectory.FullName + "\\server\\manager\\" + Ini.KS_TYRES_FILENAME);
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverDir.FullName + "\\manager\\" + Ini.KS_TYRES_FILENAME);
                }
                serverFile = new FileInfo(mainDirectory.FullName + "\\server\\manager\\" + Ini.MOD_TYRES_FILENAME);
                if (serverFile.Exists)
                {
                    serverFile.CopyTo(serverDir.FullName + "\\manager\\" + Ini.MOD_TYRES_FILENAME);
                }

                (sender as BackgroundWorker).ReportProgress(++count, "Creating server\\cfg");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "cfg"));
                serverSubDir.Create();

                (sender as BackgroundWorker).ReportProgress(++count, "Creating server\\results");
                serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "results"));
                serverSubDir.Create();

                (sender as BackgroundWorker).ReportProgress(++count, "Adding possible server\\presets");
                // The presets step is reported even when _addPresets is false, which keeps the
                // fixed step count at 21; the acServer step below works the same way.
                if (_addPresets)
                {
                    serverSubDir = new DirectoryInfo(Path.Combine(serverDir.FullName, "presets"));
                    serverSubDir.Create();
                    serverSubDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\presets");

                    if (serverSubDir.Exists)
                    {

                        // Every subfolder is mirrored first, then every file is copied with
                        // overwrite. Targets come from replacing the source presets path text with
                        // the package presets path; for example, <main>\server\presets\r1\p.ini
                        // becomes <acPackage>\server\presets\r1\p.ini.
                        foreach (string dirPath in Directory.GetDirectories(serverSubDir.FullName, "*",
                            SearchOption.AllDirectories))
                            Directory.CreateDirectory(dirPath.Replace(serverSubDir.FullName, Path.Combine(serverDir.FullName, "presets")));

                        //Copy all the files & Replaces any files with the same name
                        foreach (string newPath in Directory.GetFiles(serverSubDir.FullName, "*.*",
                            SearchOption.AllDirectories))
                            File.Copy(newPath, newPath.Replace(serverSubDir.FullName, Path.Combine(serverDir.FullName, "presets")), true);
                    }
                }

                (sender as BackgroundWorker).ReportProgress(++count, "Adding possible server\\acServer.exe");
                if (_addAcServer)
                {
                    // The three files are checked and copied one by one, so any subset that exists
                    // is packaged.
                    serverFile = new FileInfo(mainDirectory.FullName + "\\server\\acServer.exe");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverDir.FullName + "\\acServer.exe");
                    }
                    serverFile = new FileInfo(mainDirectory.FullName + "\\server\\acServer");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverDir.FullName + "\\acServer");
                    }
                    serverFile = new FileInfo(mainDirectory.FullName + "\\server\\acServer.bat");
                    if (serverFile.Exists)
                    {
                        serverFile.CopyTo(serverDir.FullName + "\\acServer.bat");
                    }
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        // Called back on the UI thread to update the UI.
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {            
            // ProgressPercentage carries the step number, and UserState carries the label passed
            // with it.
            pbStatus.Value = e.ProgressPercentage;
            txtText.Text = e.UserState.ToString();
        }
    }
}
