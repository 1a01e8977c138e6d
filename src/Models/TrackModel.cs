using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace acServerManager.Models
{
    /// <summary>
    /// A track, or one layout of a track with several. Name and PitNumber come from the
    /// ui_track.json in uiFolder.
    /// </summary>
    public class TrackModel : IComparable<TrackModel>
    {
        public string Foldername { get; private set; }
        public string Layout { get; private set; }
        public string Name { get; private set; }
        public ushort PitNumber { get; private set; }

        public TrackModel(string foldername, string layout, DirectoryInfo uiFolder)
        {
            Foldername = foldername;
            Layout = layout;
            JObject json = JObject.Parse(File.ReadAllText(uiFolder.FullName + "\\ui_track.json"));
            Name = (string)json["name"];
            // "pitboxes" is a number in some files and a string holding one in others.
            PitNumber = Convert.ToUInt16(json["pitboxes"].ToString());
        }

        public int CompareTo(TrackModel other)
        {
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
