using System;
using System.Collections.Generic;

namespace SmartMixDirector;

/// <summary>
/// Holds the calculated metrics needed to determine dialogue closeness.
/// </summary>
public record DialogueMetrics
{
    public bool IsConsideredDialogue { get; init; }
    /// <summary>
    /// Names compare ignoring case, so differently cased spellings of one speaker count once.
    /// </summary>
    public HashSet<string> SignificantParticipants { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    public int UniqueSpeakersInWindow { get; init; }
    public double TotalActivityPercent { get; init; }
    public double MultiSpeakerActivityPercent { get; init; }
    /// <summary>
    /// Keyed by speaker name, also ignoring case, matching SignificantParticipants.
    /// </summary>
    public Dictionary<string, double> SpeakerContributionPercent { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    public bool IsQuickReaction { get; init; }
    public string ReactingSpeaker { get; init; } // The speaker who reacted quickly
    public string PreviousSignificantSpeaker { get; init; } // The speaker before the reaction
}
