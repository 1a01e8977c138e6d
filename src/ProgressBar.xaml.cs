/*
 * Uploads server files from the local folder at mainDirectory to the FTP folder described by the
 * ServerModel, on a BackgroundWorker started after the window renders. The constructor counts
 * local car and track folders to size the progress bar. worker_DoWork checks that the remote
 * folder can be listed, then clears and recreates the remote content, system and setups folders.
 * It uploads system data and one server executable, then each car's top-level files and each
 * track's ini and data files. Progress reaches the UI through worker_ProgressChanged, and any
 * exception reaches worker_RunWorkerCompleted, which shows it and closes the window.
 */
using acServerManager.Models;
using acServerManager.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace acServerManager
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar: Window
    {
        /// <summary>
        /// Supplies the FTP host, login, password and folder and the IsLinux flag read by the
        /// upload.
        /// </summary>
        private ServerModel sm;
        private DirectoryInfo mainDirectory;
        /// <summary>
        /// Subfolder counts of server\content\cars and server\content\tracks, taken at construction
        /// and used only to size the progress bar.
        /// </summary>
        private int carCount;
        private int trackCount;

        public ProgressBar(DirectoryInfo dir, ServerModel sm)
        {
            this.mainDirectory = dir;
            this.sm = sm;

            // GetDirectories throws if either local folder is missing, so the window is never
            // shown in that case.
            DirectoryInfo serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\content\\cars");
            carCount = serverCarsDir.GetDirectories().Count();

            serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\content\\tracks");
            trackCount = serverCarsDir.GetDirectories().Count();

            InitializeComponent();

            pbStatus.Value = 0;
            pbStatus.Minimum = 0;

            // Three fixed steps (system, old content, executables) plus one per car and one per
            // track; for example, 10 cars and 4 tracks give 10 + 4 + 3 = 17.
            pbStatus.Maximum = carCount + trackCount + 3;
                        
        }
        // Start the BackgroundWorker when the window is rendered.
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            worker.RunWorkerAsync();
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show("Upload not completed!\n" + e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show("Upload Completed", "Completed");
            Close();
        }
        // Do this work on a background thread...
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The URL holds only the host with a trailing slash; every remote path below is
            // sm.FTPFolder joined with backslashes.
            FTP ftp = new FTP("ftp://" + sm.FTPHost + "/", sm.FTPLogin, sm.FTPPsw);

            // A folder that can't be listed (wrong host, login or folder) stops the upload before
            // anything is deleted.
            if (ftp.directoryListSimple(sm.FTPFolder)[0] == FTP.ERROR)
                throw new Exception("Can't list the FTP folder " + sm.FTPFolder);
            try
            {
                string ftpFolder = "";
                int count = 0;

                (sender as BackgroundWorker).ReportProgress(++count, "System's surfaces");

                // The remote cfg folder is created, but nothing is uploaded into it here.
                ftpFolder = sm.FTPFolder + "\\cfg";
                ftp.createDirectory(ftpFolder);
                
                (sender as BackgroundWorker).ReportProgress(++count, "Removing old content (can take some minutes!)");

                ftpFolder = sm.FTPFolder + "\\content";
                // content and system are each deleted and then created again before any car or
                // track upload, under the "Removing old content" step.
                ftp.deleteDirectory(ftpFolder);
                ftp.createDirectory(ftpFolder);                
                ftpFolder = sm.FTPFolder + "\\content\\cars";
                ftp.createDirectory(ftpFolder);
                ftpFolder = sm.FTPFolder + "\\content\\tracks";
                ftp.createDirectory(ftpFolder);

                ftpFolder = sm.FTPFolder + "\\system";
                ftp.deleteDirectory(ftpFolder);
                ftp.createDirectory(ftpFolder);
                ftpFolder = ftpFolder + "\\data";
                ftp.createDirectory(ftpFolder);
                // surfaces.ini is uploaded without a local existence check, while drs_zones.ini is
                // uploaded only if it exists.
                ftp.upload(ftpFolder + "\\surfaces.ini", mainDirectory.FullName + "\\system\\data\\surfaces.ini");

                if (File.Exists(mainDirectory.FullName + "\\system\\data\\drs_zones.ini"))
                {
                    ftp.upload(ftpFolder + "\\drs_zones.ini", mainDirectory.FullName + "\\system\\data\\drs_zones.ini");
                }

                // Cleaning upload folder setups
                ftpFolder = sm.FTPFolder + "\\setups";
                // setups is cleared and recreated; nothing is uploaded into it here.
                ftp.deleteDirectory(ftpFolder);
                ftp.createDirectory(ftpFolder);

                (sender as BackgroundWorker).ReportProgress(++count, "Executables");

                ftpFolder = sm.FTPFolder;
                // Only one executable is sent, chosen by IsLinux: acServer for Linux, acServer.exe
                // otherwise.
                if (sm.IsLinux)
                {
                    ftp.upload(ftpFolder + "\\acServer", mainDirectory.FullName + "\\server\\acServer");
                }
                else
                {
                    ftp.upload(ftpFolder + "\\acServer.exe", mainDirectory.FullName + "\\server\\acServer.exe");
                }

                DirectoryInfo serverCarsDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\content\\cars");
                foreach (DirectoryInfo carDir in serverCarsDir.GetDirectories())
                {
                    (sender as BackgroundWorker).ReportProgress(++count, "Car: " + carDir.Name);

                    ftpFolder = sm.FTPFolder + "\\content\\cars\\" + carDir.Name;
                    ftp.createDirectory(ftpFolder);

                    // Only files directly inside each car folder are uploaded; its subfolders are
                    // not walked.
                    foreach (FileInfo fi in carDir.GetFiles())
                    {
                        ftp.upload(ftpFolder + "\\" + fi.Name, fi.FullName);
                    }
                }

                DirectoryInfo serverTracksDir = new DirectoryInfo(mainDirectory.FullName + "\\server\\content\\tracks");
                foreach (DirectoryInfo trackDir in serverTracksDir.GetDirectories())
                {
                    (sender as BackgroundWorker).ReportProgress(++count, "Track: " + trackDir.Name);
                    ftpFolder = sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name;
                    ftp.createDirectory(ftpFolder);

                    // A track's top-level *.ini files go first; then each subfolder is examined
                    // for data files.
                    foreach (FileInfo fi in trackDir.GetFiles("*.ini"))
                    {
                        ftp.upload(ftpFolder + "\\" + fi.Name, fi.FullName);
                    }
                    foreach (DirectoryInfo di in trackDir.GetDirectories())
                    {
                        // ToLower makes the match on "data" case-insensitive; any other subfolder
                        // is treated as a layout whose own data folder is checked.
                        if (di.Name.ToLower() == "data")
                        {
                            FileInfo fi = new FileInfo(di.FullName + "\\surfaces.ini");
                            if (fi.Exists)
                            {
                                ftpFolder = sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\data\\surfaces.ini";
                                // The data folder is requested before each of the two uploads, so
                                // createDirectory runs twice when both files exist.
                                ftp.createDirectory(sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\data");
                                ftp.upload(ftpFolder, fi.FullName);
                            }
                            fi = new FileInfo(di.FullName + "\\drs_zones.ini");
                            if (fi.Exists)
                            {
                                ftpFolder = sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\data\\drs_zones.ini";
                                ftp.createDirectory(sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\data");
                                ftp.upload(ftpFolder, fi.FullName);
                            }
                        }
                        else
                        {
                            FileInfo fi = new FileInfo(di.FullName + "\\data\\surfaces.ini");
                            if (fi.Exists)
                            {
                                ftpFolder = sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\" + di.Name;
                                ftp.createDirectory(ftpFolder);
                                ftp.createDirectory(ftpFolder + "\\data");
                                ftp.upload(ftpFolder + "\\data\\surfaces.ini", fi.FullName);
                            }
                            fi = new FileInfo(di.FullName + "\\data\\drs_zones.ini");
                            if (fi.Exists)
                            {
                                ftpFolder = sm.FTPFolder + "\\content\\tracks\\" + trackDir.Name + "\\" + di.Name;
                                ftp.createDirectory(ftpFolder);
                                ftp.createDirectory(ftpFolder + "\\data");
                                ftp.upload(ftpFolder + "\\data\\drs_zones.ini", fi.FullName);
                            }
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                // passed on, so the completion reports it
                throw;
            }
        }
        // Called back on the UI thread to update the UI.
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {            
            // ProgressPercentage carries the step number, not a percent, which fits the step-based
            // Maximum.
            pbStatus.Value = e.ProgressPercentage;
            txtText.Text = e.UserState.ToString();
        }
    }
}
