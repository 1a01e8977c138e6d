namespace acServerManager.Models
{
    /// <summary>
    /// A dynamic-track preset: the grip at the start, its randomness, the grip transferred to the
    /// next session and the laps that improve it.
    /// </summary>
    public class DynTrackModel
    {
        public string PresetName { get; set; }
        public string Description { get; set; }
        public ushort StartValue { get; set; }
        public ushort Randomness { get; set; }
        public ushort Transferred { get; set; }
        public ushort LapGain { get; set; }
    }
}
