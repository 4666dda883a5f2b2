/*
 * Tests DialogueDetector on its own, feeding it sets of active mic names with one AddSample and
 * one AnalyzeHistory per sample. It also tests MainForm's split key choice and its lookup of a
 * virtual PTZ input's camera.
 */
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class DialogueDetectorTests : FormTestBase
{
    private static HashSet<string> Mics(params string[] mics) => new(mics);

    /// <summary>
    /// Returns only the metrics from after the last sample.
    /// </summary>
    private static DialogueMetrics Feed(DialogueDetector detector, int samples, params string[] mics)
    {
        DialogueMetrics metrics = null!;
        for (int i = 0; i < samples; i++) { detector.AddSample(Mics(mics)); metrics = detector.AnalyzeHistory(); }
        return metrics;
    }

    [Fact]
    public void DialogueNeedsTenSamplesAndTwoSpeakersOverTheThresholds()
    {
        var detector = new DialogueDetector();
        // Nine samples with two speakers are not yet dialogue. The tenth makes it dialogue, with
        // both mics counted as significant.
        Assert.False(Feed(detector, 9, "Mic1", "Mic2").IsConsideredDialogue);

        var metrics = Feed(detector, 1, "Mic1", "Mic2");
        Assert.True(metrics.IsConsideredDialogue);
        Assert.Equal(new[] { "Mic1", "Mic2" }, metrics.SignificantParticipants.OrderBy(p => p));
    }

    [Fact]
    public void NewPrimarySpeakerWithinTheReactionWindowIsAQuickReactionAndOneAfterItIsNot()
    {
        var detector = new DialogueDetector();
        Assert.False(Feed(detector, 10, "Mic1").IsQuickReaction);

        // The switch to Mic2 may take several samples to count as a quick reaction, so up to 20
        // more samples are fed until it does.
        DialogueMetrics metrics = Feed(detector, 1, "Mic2");
        for (int i = 0; i < 20 && !metrics.IsQuickReaction; i++) metrics = Feed(detector, 1, "Mic2");

        Assert.True(metrics.IsQuickReaction);
        Assert.Equal(("Mic2", "Mic1"), (metrics.ReactingSpeaker, metrics.PreviousSignificantSpeaker));

        // Mic2 starts a second after Mic1's last sample, past the 750 ms window.
        var late = new DialogueDetector();
        Feed(late, 10, "Mic1");
        Thread.Sleep(1000);
        var lateMetrics = Enumerable.Range(0, 20).Select(_ => Feed(late, 1, "Mic2")).ToList();
        Assert.DoesNotContain(lateMetrics, m => m.IsQuickReaction);
    }

    [Fact]
    public void LearningMovesThresholdsAfterTwentyDialogueCyclesUnlessInfluenceIsMinus100()
    {
        (TimeSpan windowSize, double totalActivityPercent, double individualContributionPercent, double multiSpeakerPercent) Learn(int influence)
        {
            var detector = new DialogueDetector();
            detector.SetLearningMode(true);
            detector.SetLearningInfluence(influence);
            // Dialogue starts at the tenth sample, so 28 samples give 19 dialogue cycles and
            // AdaptThresholds returns false. The 29th sample is the twentieth cycle.
            Feed(detector, 28, "Mic1", "Mic2");
            Assert.False(detector.AdaptThresholds());
            Feed(detector, 1, "Mic1", "Mic2");
            detector.AdaptThresholds();
            return detector.GetCurrentBasicThresholds();
        }
        var start = new DialogueDetector().GetCurrentBasicThresholds();

        // At influence 0, learning raises the total activity threshold. At -100, every threshold
        // stays at its starting value.
        Assert.True(Learn(0).totalActivityPercent > start.totalActivityPercent);
        Assert.Equal(start, Learn(-100));
    }
}

public class SplitKeyAndPtzTests : FormTestBase
{
    [Fact]
    public void SplitKeyPrefersCustomSplitsThenNamesPairsAndFourOrMoreMics()
    {
        var form = NewMainForm();
        // MicNumbers is given as 3, 1 yet still matches a request for 1, 3, so the order of mics
        // does not matter.
        Get<List<CustomSplitDefinition>>(form, "customSplitDefinitions").Add(new CustomSplitDefinition { SplitKey = "Custom_1_3", MicNumbers = { 3, 1 } });
        string? Key(params int[] mics) => (string?)Call(form, "GetSplitKeyForMicNumbers", mics.ToList());

        // Duplicates collapse, so 4, 2, 4 is the pair 2 and 4, named Split24 with the smaller
        // number first. Three mics with no custom split give null, four give SplitScreen, and a
        // single mic gives null.
        Assert.Equal("Custom_1_3", Key(1, 3));
        Assert.Equal("Split24", Key(4, 2, 4));
        Assert.Null(Key(1, 2, 4));
        Assert.Equal("SplitScreen", Key(1, 2, 3, 4));
        Assert.Null(Key(2));
    }

    [Fact]
    public void VirtualInputMapsToTheCaptureInputNamedBeforeTheDash()
    {
        var inputs = new List<vMixInputInfo>
        {
            new() { Title = "Cam1", Type = "Capture" },
            new() { Title = "Cam1 - Close", Type = "Virtual" },
            new() { Title = "Stage - Wide", Type = "Virtual" },
        };

        // Cam1 - Close maps to Cam1, the input named before the dash. Stage - Wide gives null
        // because no Stage input exists. Cam1, which has no dash, also gives null.
        Assert.Equal("Cam1", MainForm.GetPhysicalCameraForPtz_Static("Cam1 - Close", inputs));
        Assert.Null(MainForm.GetPhysicalCameraForPtz_Static("Stage - Wide", inputs));
        Assert.Null(MainForm.GetPhysicalCameraForPtz_Static("Cam1", inputs));
    }
}
