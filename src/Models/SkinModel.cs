using System;
using System.IO;

namespace acServerManager.Models
{
    /// <summary>
    /// A skin folder of a car; Preview is the full path of its preview.jpg.
    /// </summary>
    public class SkinModel : IComparable<SkinModel>
    {
        public CarModel Car { get; private set; }
        public string Foldername { get; private set; }
        public string Preview { get; private set; }

        public SkinModel(CarModel car, DirectoryInfo folder)
        {
            Car = car;
            Foldername = folder.Name;
            Preview = folder.FullName + "\\preview.jpg";
        }

        public int CompareTo(SkinModel other)
        {
            return string.Compare(Foldername, other.Foldername, StringComparison.OrdinalIgnoreCase);
        }
    }
}
