namespace SmartMixDirector
{
    /// <summary>
    /// Text fields start as empty strings, not null; the numbers start at zero and AudioActive
    /// starts false.
    /// </summary>
    public class vMixInputInfo
    {
        public int Number { get; set; }
        public string Title { get; set; } = ""; // Provides a default empty string
        public string Guid { get; set; } = ""; // Provides a default empty string
        public string Type { get; set; } = ""; // Provides a default empty string
        public string State { get; set; } = ""; // Provides a default empty string
        public bool AudioActive { get; set; }
        public double MeterF1 { get; set; }
    }
}
