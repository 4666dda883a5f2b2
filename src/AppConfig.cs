/*
 * Holds every setting the director writes to and reads from a config file as one JSON object.
 * Property names become the JSON keys: the tests read ShowIntroSplash and VmixApiPort straight
 * from last.json, and they deserialize the whole file back into this class.
 */
using System.Collections.Generic;

namespace SmartMixDirector
{
    /// <summary>
    /// The settings saved as JSON by SaveConfigData and read back by LoadConfig. A new instance
    /// holds the program's defaults, the same values ApplyUIDefaults and AdvancedLearningPanel
    /// start from, and its collections start empty, never null.
    /// </summary>
    public class AppConfig
    {
        public string VmixApiIp { get; set; } = "127.0.0.1";
        public string VmixApiPort { get; set; } = "8088";
        /// <summary>
        /// -20 is the value the threshold control goes back to when a config file fails to load.
        /// </summary>
        public decimal Threshold { get; set; } = -20.0m;
        public int MinOnAirTime { get; set; } = 2000;
        /// <summary>
        /// Three mic rows are what a first start shows.
        /// </summary>
        public int MicCount { get; set; } = 3;
        public bool DialogueDetectorEnabled { get; set; } = true;
        /// <summary>
        /// The trackbar value, 0 to 100.
        /// </summary>
        public int DialogueSensitivity { get; set; } = 50;
        public bool AutoLearningEnabled { get; set; }
        public bool UseAdvancedDialogueSettings { get; set; }
        public int LearningInfluence { get; set; }
        /// <summary>
        /// The Base values are the detector's starting thresholds. The dialogue settings dialog
        /// restores the same numbers, showing fractions as percents, so 0.30 appears as 30.
        /// </summary>
        public double BaseDialogueWindowSizeSec { get; set; } = 3.5;
        public double BaseDialogueTotalActivity { get; set; } = 0.30;
        public double BaseDialogueIndividualContribution { get; set; } = 0.10;
        public double BaseDialogueMultiSpeaker { get; set; } = 0.05;
        /// <summary>
        /// These are nullable so that a JSON null can still be read. 10, 15 and 20 are also the
        /// advanced panel's reset values.
        /// </summary>
        public int? AdvancedDbVariance { get; set; } = 10;
        public int? AdvancedOverlapTolerance { get; set; } = 15;
        public int? AdvancedReactionSensitivity { get; set; } = 20;
        public int ReactionTimeWindowMs { get; set; } = 750;
        public int ReactionMinOnAirFactorPercent { get; set; } = 60;
        /// <summary>
        /// The Current values start equal to the Base values.
        /// </summary>
        public double CurrentDialogueWindowSizeSec { get; set; } = 3.5;
        public double CurrentDialogueTotalActivity { get; set; } = 0.30;
        public double CurrentDialogueIndividualContribution { get; set; } = 0.10;
        public double CurrentDialogueMultiSpeaker { get; set; } = 0.05;
        public string? WideShotInputName { get; set; } = "None";
        public int PtzMoveDelayMs { get; set; } = 1000;
        public bool UseWideShotFeature { get; set; } = true;
        /// <summary>
        /// Keyed by split key, such as Split13 or Custom_2_3.
        /// </summary>
        public Dictionary<string, bool> EnabledSplits { get; set; } = new();
        public Dictionary<string, string> SplitSourceSelections { get; set; } = new();
        public bool ShowIntroSplash { get; set; } = true;
        public List<MicCamAssignment> MicCamAssignments { get; set; } = new();
        public List<CustomSplitDefinition> CustomSplits { get; set; } = new();
        public List<string> SuppressedDefaultSplitKeys { get; set; } = new();
    }
}
