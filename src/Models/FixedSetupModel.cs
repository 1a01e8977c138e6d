using System;
using System.IO;
using IniParser;
using IniParser.Model;
using acServerManager.Utilities;

namespace acServerManager.Models
{
    /// <summary>
    /// A setup file whose [CAR] MODEL names a car folder. IsOk is false when that key is missing
    /// or empty. When a car of the server has that folder name, ignoring case, Carname is the
    /// car's folder name and the setup joins the car's fixed setups.
    /// </summary>
    public class FixedSetupModel : IComparable<FixedSetupModel>
    {
        public FileInfo File { get; private set; }
        public string Name { get; private set; }
        public string Carname { get; private set; }
        public bool IsOk { get; private set; }
        public bool isDefault { get; set; }

        public FixedSetupModel(FileInfo file, ServerModel sm, bool isDefault)
        {
            File = file;
            Name = file.Name;
            this.isDefault = isDefault;
            IniData data = new FileIniDataParser().ReadFile(file.FullName);
            Carname = string.Empty;
            if (data["CAR"] != null && data["CAR"][Ini.MODEL] != null)
                Carname = data["CAR"][Ini.MODEL].Trim();
            IsOk = Carname != string.Empty;
            if (IsOk)
            {
                foreach (CarModel car in sm.CarsValues)
                {
                    if (string.Equals(car.Folder.Name, Carname, StringComparison.OrdinalIgnoreCase))
                    {
                        Carname = car.Folder.Name;
                        car.CarFixedSetups.Add(this);
                        break;
                    }
                }
            }
        }

        public int CompareTo(FixedSetupModel other)
        {
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
