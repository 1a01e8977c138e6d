/*
 * Read-only weather set once in the constructor; CompareTo sorts weathers by their display Name
 * ignoring case, not by folder name.
 */
using System;

namespace acServerManager.Models
{
    /// <summary>
    /// A weather of the game's content\weather folder.
    /// </summary>
    public class WeatherIniModel : IComparable<WeatherIniModel>
    {
        public string Foldername { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Stored as given; nothing here checks its range.
        /// </summary>
        public float TemperatureCoefficient { get; private set; }

        public WeatherIniModel(string foldername, string name, float temperatureCoefficient)
        {
            Foldername = foldername;
            Name = name;
            TemperatureCoefficient = temperatureCoefficient;
        }

        public int CompareTo(WeatherIniModel other)
        {
            // Equal names give 0.
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
