using System;
using System.IO;
using System.Net;

namespace acServerManager.Utilities
{
    /// <summary>
    /// FTP client of the upload jobs. Remote paths may use backslashes; they are sent with '/'.
    /// No method throws: a failure gives ERROR, false or nothing.
    /// </summary>
    public class FTP
    {
        public const string ERROR = "ERROR";

        private string host;
        private string user;
        private string pass;

        /// <summary>
        /// host is "ftp://name/" or "ftp://name:port/".
        /// </summary>
        public FTP(string host, string user, string pass)
        {
            this.host = host;
            this.user = user;
            this.pass = pass;
        }

        private FtpWebRequest createRequest(string remotePath, string method)
        {
            string path = remotePath.Replace('\\', '/').TrimStart('/');
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(host + path);
            request.Credentials = new NetworkCredential(user, pass);
            request.Method = method;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// The names in the folder, one an element. An empty folder gives one empty name; any
        /// failure gives { ERROR }.
        /// </summary>
        public string[] directoryListSimple(string folder)
        {
            try
            {
                FtpWebRequest request = createRequest(folder, WebRequestMethods.Ftp.ListDirectory);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string listing = reader.ReadToEnd().TrimEnd('\r', '\n');
                    return listing.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
            }
            catch (Exception)
            {
                return new string[] { ERROR };
            }
        }

        /// <summary>
        /// Makes one level; a folder that is already there is no error.
        /// </summary>
        public void createDirectory(string folder)
        {
            execute(folder, WebRequestMethods.Ftp.MakeDirectory);
        }

        /// <summary>
        /// Removes the folder and everything in it; a missing folder is no error.
        /// </summary>
        public void deleteDirectory(string folder)
        {
            string[] names = directoryListSimple(folder);
            if (names[0] == ERROR)
                return;
            foreach (string name in names)
            {
                if (name == string.Empty)
                    continue;
                // Some servers list "folder/name": only the last part is the name.
                string child = folder + "\\" + name.Substring(name.Replace('\\', '/').LastIndexOf('/') + 1);
                // What can't be deleted as a file is a folder.
                if (!execute(child, WebRequestMethods.Ftp.DeleteFile))
                    deleteDirectory(child);
            }
            execute(folder, WebRequestMethods.Ftp.RemoveDirectory);
        }

        /// <summary>
        /// Removes one file; a missing file is no error.
        /// </summary>
        public void delete(string remoteFile)
        {
            execute(remoteFile, WebRequestMethods.Ftp.DeleteFile);
        }

        /// <summary>
        /// Stores the local file under the remote name, replacing an older one. True when the
        /// server took it.
        /// </summary>
        public bool upload(string remoteFile, string localFile)
        {
            try
            {
                FtpWebRequest request = createRequest(remoteFile, WebRequestMethods.Ftp.UploadFile);
                using (FileStream input = File.OpenRead(localFile))
                {
                    using (Stream output = request.GetRequestStream())
                    {
                        input.CopyTo(output);
                    }
                }
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool execute(string remotePath, string method)
        {
            try
            {
                FtpWebRequest request = createRequest(remotePath, method);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
