/*
 * Starts the application by reading command-line switches, building the main window and, when
 * batch switches are given, running packaging or tyre generation and then closing the window.
 * Before anything else it hooks assembly resolution so that missing DLLs are loaded from resources
 * embedded in the executable, and it routes trace output to errors.log. Any startup exception is
 * traced and ends the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Reflection;
namespace acServerManager
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {

            // Registered first so assembly loads later in startup can fall back to the embedded
            // resources.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Trace.Listeners.Add(new TextWriterTraceListener("errors.log"));
            // Flushes each trace entry to errors.log at once, so nothing is lost if a batch run
            // exits soon after.
            Trace.AutoFlush = true;

            try
            {

                bool p = false;
                bool nomsg = false;
                bool gentyres = false;
                List<DirectoryInfo> dlcsFolders = null;

                for (int i = 0; i != e.Args.Length; ++i)
                {
                    if (e.Args[i] == "/pack")
                    {
                        p = true;
                    }
                    if (e.Args[i] == "/nomsg")
                    {
                        nomsg = true;
                    }

                    if (e.Args[i] == "/gentyres")
                    {
                        gentyres = true;
                    }

                    // Matches arguments that start with "/dlcs=". For example "/dlcs=C:\a;;C:\b"
                    // splits into three parts: the empty one is skipped and any folder that does
                    // not exist is dropped. A later /dlcs= argument replaces the list, and without
                    // one it stays null.
                    if (e.Args[i].IndexOf("/dlcs=") == 0)
                    {
                        var dlcs = e.Args[i].Substring("/dlcs=".Length).Split(new char[] {';'});
                        if (dlcs.Length > 0)
                        {
                            dlcsFolders = new List<DirectoryInfo>();

                            foreach (var dlc in dlcs)
                            {
                                if (dlc == String.Empty) continue;
                                
                                var di = new DirectoryInfo(dlc);
                                if (di.Exists)
                                {
                                    dlcsFolders.Add(di);
                                }
                            }
                        }
                    }
                }

                // The constructor gets true only when neither /pack nor /gentyres was given.
                var window = new MainWindow(!p && !gentyres);

                if (p)
                {
                    window.runPackager(nomsg, dlcsFolders);
                }
                
                if (gentyres)
                {
                    window.genTyres();
                }

                // Both switches may be combined, and packaging always runs before tyre generation.
                if (p || gentyres)
                {
                    window.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("App Start" + ex.Message);
                // A batch run that failed must still end.
                Shutdown();
            }
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string thisExe = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            AssemblyName assemblyName = new AssemblyName(args.Name);
            // The resource name has the form "<exe name>.Resources.<simple assembly name>.dll", so
            // an assembly named Newtonsoft.Json is looked up as "<exe
            // name>.Resources.Newtonsoft.Json.dll".
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(thisExe + ".Resources." + assemblyName.Name + ".dll");
            // Returning null leaves resolution to the runtime's normal failure path.
            if (stream == null) return null;
            using (stream)
            {
                byte[] block = new byte[stream.Length];
                stream.Read(block, 0, block.Length);
                return Assembly.Load(block);
            }
        }
    }
}
