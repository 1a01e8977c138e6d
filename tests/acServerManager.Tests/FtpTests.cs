using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using acServerManager.Utilities;
using Xunit;

namespace acServerManager.Tests
{
    /// <summary>
    /// A real FTP server on 127.0.0.1 and a free port, serving a temp folder.
    /// </summary>
    public class FtpServer : IDisposable
    {
        public string Host { get; private set; }
        public DirectoryInfo Folder { get; private set; }
        private Process server;

        public FtpServer()
        {
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "acsm_ftp_" + Guid.NewGuid().ToString("N")));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = "127.0.0.1:" + port;
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + Folder.FullName + " -u user -P secret")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            server.ErrorDataReceived += (s, e) => { };
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("The FTP server did not start");
        }

        public FTP client(string password = "secret")
        {
            return new FTP("ftp://" + Host + "/", "user", password);
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Folder.Delete(true);
        }
    }

    public class FtpTests : IClassFixture<FtpServer>
    {
        private FtpServer server;

        public FtpTests(FtpServer server)
        {
            this.server = server;
        }

        private string local(string name, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void uploadsThePresetIntoFoldersItMakes()
        {
            FTP ftp = server.client();
            ftp.createDirectory("srv1");
            Assert.Equal(new[] { "" }, ftp.directoryListSimple("srv1"));

            // as uploadServer does after a save
            ftp.createDirectory("srv1\\cfg");
            ftp.createDirectory("srv1\\cfg");
            ftp.delete("srv1\\cfg\\server_cfg.ini");
            Assert.True(ftp.upload("srv1\\cfg\\server_cfg.ini", local("cfg.ini", "[SERVER]\nNAME=Old\n")));
            Assert.True(ftp.upload("srv1\\cfg\\server_cfg.ini", local("cfg.ini", "[SERVER]\nNAME=New\n")));
            Assert.True(ftp.upload("srv1\\cfg\\entry_list.ini", local("entry.ini", "")));

            Assert.Equal("[SERVER]\nNAME=New\n", File.ReadAllText(Path.Combine(server.Folder.FullName, "srv1", "cfg", "server_cfg.ini")));
            string[] names = ftp.directoryListSimple("srv1\\cfg");
            Array.Sort(names);
            Assert.Equal(new[] { "entry_list.ini", "server_cfg.ini" }, names);
        }

        [Fact]
        public void deleteDirectoryRemovesAWholeTree()
        {
            FTP ftp = server.client();
            ftp.createDirectory("srv2");
            ftp.createDirectory("srv2\\content");
            ftp.createDirectory("srv2\\content\\cars");
            ftp.upload("srv2\\content\\cars\\data.acd", local("data.acd", "acd"));
            ftp.upload("srv2\\content\\readme.txt", local("readme.txt", "text"));

            ftp.deleteDirectory("srv2\\content");
            ftp.deleteDirectory("srv2\\missing");

            Assert.False(Directory.Exists(Path.Combine(server.Folder.FullName, "srv2", "content")));
            Assert.Equal(new[] { "" }, ftp.directoryListSimple("srv2"));
        }

        [Fact]
        public void failuresGiveErrorOrFalse()
        {
            Assert.Equal(new[] { FTP.ERROR }, server.client("wrong").directoryListSimple(""));
            Assert.Equal(new[] { FTP.ERROR }, server.client().directoryListSimple("no_such_folder"));
            Assert.False(server.client().upload("no_such_folder\\server_cfg.ini", local("cfg.ini", "x")));
        }

        [Fact]
        public void passwordCipherRoundTrip()
        {
            string cipher = StringCipher.Encrypt("s3cret", "user");
            Assert.NotEqual("s3cret", cipher);
            Assert.Equal("s3cret", StringCipher.Decrypt(cipher, "user"));
            Assert.Equal("", StringCipher.Decrypt(StringCipher.Encrypt("", "user"), "user"));
            string other;
            try
            {
                other = StringCipher.Decrypt(cipher, "another");
            }
            catch (Exception)
            {
                other = null;
            }
            Assert.NotEqual("s3cret", other);
        }
    }
}
