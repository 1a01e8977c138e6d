using System.IO;
using acServerManager.Utilities;
using IniParser;
using IniParser.Model;

namespace acServerManager.Models
{
    /// <summary>
    /// A preset folder holding a server_cfg.ini and an entry_list.ini. Name is the server's name
    /// in the config, "" when the file or the key is missing.
    /// </summary>
    public class PresetModel
    {
        public DirectoryInfo Folder { get; private set; }
        public string Name { get; private set; }

        public PresetModel(DirectoryInfo folder)
        {
            Folder = folder;
            Name = "";
            FileInfo config = new FileInfo(folder.FullName + @"\" + Ini.CFG_FILENAME);
            if (config.Exists)
            {
                IniData data = new FileIniDataParser().ReadFile(config.FullName);
                if (data[Ini.SEC_SERVER] != null && data[Ini.SEC_SERVER][Ini.NAME] != null)
                {
                    Name = data[Ini.SEC_SERVER][Ini.NAME];
                }
            }
        }
    }
}
