/*
 * Decides whether recent microphone activity looks like a conversation between several people, and
 * spots quick hand-overs from one leading speaker to another. Callers push the set of active mic
 * names with AddSample, which timestamps it and trims the queue to a sliding time window.
 * AnalyzeHistory turns that window into per-sample percentages, compares them with the current
 * thresholds and returns a DialogueMetrics. It also remembers the leading speaker, so a reaction
 * can only be found by comparing two consecutive calls. With learning on, AnalyzeHistory adds to
 * running sums and a separate AdaptThresholds call blends their averages into the current
 * thresholds and reaction window, while the base values hold what sensitivity or the user chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartMixDirector
{
    public class DialogueDetector
    {
        /// <summary>
        /// Oldest entry is at the front because AddSample enqueues with the current UTC time, so
        /// trimming by peeking at the head removes expired samples in order. Each mic set is stored
        /// with a case-insensitive comparer, which every later Contains relies on.
        /// </summary>
        private readonly Queue<(DateTime Time, HashSet<string> ActiveMics)> history = new();
        /// <summary>
        /// Span of history kept. A change only shortens or lengthens the queue at the next
        /// AddSample trim, and there is one window field for both base and current values.
        /// </summary>
        private TimeSpan windowSize = TimeSpan.FromSeconds(3.5);

        /// <summary>
        /// Thresholds AnalyzeHistory actually compares against; learning moves these, and
        /// ClampCurrentThresholds keeps them inside fixed ranges.
        /// </summary>
        private double currentMinTotalActivityThreshold;
        private double currentMinIndividualContributionThreshold;
        private double currentMinMultiSpeakerThreshold;
        /// <summary>
        /// Dialogue needs at least this many distinct mics anywhere in the window, whether or not
        /// each one is significant.
        /// </summary>
        private const int minUniqueSpeakersThreshold = 2;

        /// <summary>
        /// Base values are what sensitivity or the user chose; RestoreBaseThresholdsToCurrent
        /// copies them over the current ones.
        /// </summary>
        private double baseMinTotalActivityThreshold = 0.3;
        private double baseMinIndividualContributionThreshold = 0.1;
        private double baseMinMultiSpeakerThreshold = 0.05;

        /// <summary>
        /// Stored clamped by SetAdvancedAnalysisParameters and reported by
        /// GetCurrentAdvancedParameters; the overlap tolerance is a fraction, so 0.15 means 15%.
        /// </summary>
        private int dbVarianceTolerance = 10;
        private double excessiveOverlapTolerance = 0.15;
        private int reactionTriggerSensitivity = 20;

        /// <summary>
        /// Off by default; gates both the sums gathered in AnalyzeHistory and any change made by
        /// AdaptThresholds.
        /// </summary>
        private bool isLearningEnabled = false;

        /// <summary>
        /// Last value passed to SetSensitivity after clamping to 0..1; only that method changes it.
        /// </summary>
        private double currentSensitivity = 0.5;

        // --- Reaction Detection Parameters (Base/Current) ---
        private DateTime _lastPrimarySpeakerTurnEndTime = DateTime.MinValue;

        /// <summary>
        /// Setters keep both reaction window values within 200..2000 ms; AnalyzeHistory reads only
        /// the current one.
        /// </summary>
        private int _baseReactionTimeWindowMs = 750; // User's intended base
        private int _currentReactionTimeWindowMs = 750; // Currently active & learned value

        /// <summary>
        /// Setters keep both factor values within 20..100.
        /// </summary>
        private int _baseReactionMinOnAirFactorPercent = 60;   // User's intended base (e.g., 60 for 60%)
        private int _currentReactionMinOnAirFactorPercent = 60; // Currently active & learned value

        // --- Learning System Constants ---
        private const double LearningRate = 0.02;
        /// <summary>
        /// With fewer samples than this in the window, AnalyzeHistory returns at once, leaving the
        /// tracked primary speaker and the learning sums untouched.
        /// </summary>
        private const int MinSamplesToAccumulate = 10;
        /// <summary>
        /// AdaptThresholds needs this many recorded reactions before moving the reaction window,
        /// and the dialogue-cycle count below before moving the activity thresholds.
        /// </summary>
        private const int MinReactionEventsToAdaptWindow = 5;
        private const int MinDialogueCyclesToAdapt = 20;

        /// <summary>
        /// Running sums that AdaptThresholds divides by the cycle counts; cleared by
        /// ResetLearningAccumulators and after each adaptation that consumes them.
        /// </summary>
        private double observedTotalActivitySum = 0;
        private double observedIndivContribSum = 0;
        private double observedMultiOverlapSum = 0;
        private long dialogueCyclesAccumulated = 0;
        /// <summary>
        /// Counted apart from dialogue cycles because only cycles whose average participant share
        /// is above zero add to the contribution sum.
        /// </summary>
        private long indivContribCyclesAccumulated = 0;

        /// <summary>
        /// Sum of measured reaction delays in milliseconds, averaged in AdaptThresholds.
        /// </summary>
        private double observedReactionTimeSumMs = 0;
        private long reactionEventsAccumulated = 0;

        /// <summary>
        /// Set by AdaptThresholds and cleared at the start of every AnalyzeHistory, so
        /// DidLearningUpdateThresholdsThisCycle reports a change only until the next analysis.
        /// </summary>
        private bool thresholdsChangedByLearningThisCycle = false;

        /// <summary>
        /// Range -1..1; the learning rate is 0.02 * (1 + factor), so -1 gives 0 (no movement), 0
        /// gives 0.02 and 1 gives 0.04.
        /// </summary>
        private double learningInfluenceFactor = 0.0;

        /// <summary>
        /// Primary speaker found by the previous AnalyzeHistory call, or null when there was none;
        /// the turn-end and reaction checks compare against it.
        /// </summary>
        private string _lastPrimarySignificantSpeakerTitle = null;
        private bool _previousSpeakerTurnJustEndedThisCycle = false; // Flag set in AnalyzeHistory

        /// <summary>
        /// Starts the current thresholds and reaction values equal to their base defaults.
        /// </summary>
        public DialogueDetector()
        {
            currentMinTotalActivityThreshold = baseMinTotalActivityThreshold;
            currentMinIndividualContributionThreshold = baseMinIndividualContributionThreshold;
            currentMinMultiSpeakerThreshold = baseMinMultiSpeakerThreshold;

            _currentReactionTimeWindowMs = _baseReactionTimeWindowMs;
            _currentReactionMinOnAirFactorPercent = _baseReactionMinOnAirFactorPercent;

            // Default advanced parameters
            this.dbVarianceTolerance = 10;
            this.excessiveOverlapTolerance = 0.15;
            this.reactionTriggerSensitivity = 20;

            LogStaticMessage($"DialogueDetector initialized with defaults - Overlap: {excessiveOverlapTolerance * 100}%, ReactionWindow: {_currentReactionTimeWindowMs}ms, ReactionFactor: {_currentReactionMinOnAirFactorPercent}%");
        }

        /// <summary>
        /// Prefixes every message with the class tag before handing it to MainForm's static logger.
        /// </summary>
        private static void LogStaticMessage(string message) => MainForm.LogStaticMessage($"[DialogueDetector] {message}");

        // --- Methods for reaction parameters ---
        public void SetReactionTimeWindow(int milliseconds)
        {
            // Out-of-range input is pulled to the nearest bound, e.g. 100 becomes 200; both
            // branches then overwrite the current window, replacing any learned value.
            _baseReactionTimeWindowMs = Math.Clamp(milliseconds, 200, 2000);
            if (!isLearningEnabled)
            {
                _currentReactionTimeWindowMs = _baseReactionTimeWindowMs;
            }
            else
            {
                _currentReactionTimeWindowMs = _baseReactionTimeWindowMs;
            }
            LogStaticMessage($"Reaction Time Window set. Base: {_baseReactionTimeWindowMs}ms, Current: {_currentReactionTimeWindowMs}ms");
        }
        public int GetCurrentReactionTimeWindowMs() => _currentReactionTimeWindowMs;
        public int GetBaseReactionTimeWindowMs() => _baseReactionTimeWindowMs;

        /// <summary>
        /// Like the window setter, writes the clamped base into the current factor in both learning
        /// states, e.g. 10 becomes 20.
        /// </summary>
        public void SetReactionMinOnAirFactorPercent(int percent)
        {
            // The factor stays within 20..100%.
            _baseReactionMinOnAirFactorPercent = Math.Clamp(percent, 20, 100);
            if (!isLearningEnabled)
            {
                _currentReactionMinOnAirFactorPercent = _baseReactionMinOnAirFactorPercent;
            }
            else
            {
                _currentReactionMinOnAirFactorPercent = _baseReactionMinOnAirFactorPercent;
            }
            LogStaticMessage($"Reaction Min On-Air Factor set. Base: {_baseReactionMinOnAirFactorPercent}%, Current: {_currentReactionMinOnAirFactorPercent}%");
        }
        public int GetCurrentReactionMinOnAirFactorPercent() => _currentReactionMinOnAirFactorPercent;
        public int GetBaseReactionMinOnAirFactorPercent() => _baseReactionMinOnAirFactorPercent;

        /// <summary>
        /// Maps the slider to a factor by dividing by 100, e.g. 50 gives 0.5 and an effective
        /// learning rate of 0.02 * 1.5 = 0.03.
        /// </summary>
        public void SetLearningInfluence(int sliderValue) // -100 to 100
        {
            sliderValue = Math.Clamp(sliderValue, -100, 100);
            learningInfluenceFactor = sliderValue / 100.0;
            LogStaticMessage($"Learning Influence set to: {sliderValue} (Factor: {learningInfluenceFactor:F2})");
        }

        /// <summary>
        /// Acts only on a real change of state. Enabling clears the sums so adaptation starts from
        /// fresh evidence; disabling keeps whatever values learning reached.
        /// </summary>
        public void SetLearningMode(bool enabled)
        {
            if (isLearningEnabled == enabled) return;
            isLearningEnabled = enabled;
            if (isLearningEnabled)
            {
                ResetLearningAccumulators();
                LogStaticMessage("DialogueDetector Learning Mode ENABLED. Will adapt from current thresholds/params.");
            }
            else
            {
                LogStaticMessage("DialogueDetector Learning Mode DISABLED. Detector will continue using its current (potentially learned) values.");
            }
        }

        /// <summary>
        /// Clears only the evidence and the changed flag; thresholds and reaction values keep their
        /// current values.
        /// </summary>
        private void ResetLearningAccumulators()
        {
            observedTotalActivitySum = 0.0; observedIndivContribSum = 0.0; observedMultiOverlapSum = 0.0;
            dialogueCyclesAccumulated = 0; indivContribCyclesAccumulated = 0;
            observedReactionTimeSumMs = 0.0; reactionEventsAccumulated = 0;
            thresholdsChangedByLearningThisCycle = false;
        }

        /// <summary>
        /// Interpolates linearly from strict at 0 (total 0.4, individual 0.15, multi 0.1, window 5
        /// s, reaction 1000 ms, factor 80%) to lenient at 1 (0.2, 0.05, 0.02, 2 s, 400 ms, 40%). At
        /// 0.25 the total threshold is 0.4 - 0.05 = 0.35 and the window 4250 ms. Current values are
        /// overwritten in either learning mode, but the accumulated sums are kept.
        /// </summary>
        public void SetSensitivity(double sensitivity)
        {
            sensitivity = Math.Clamp(sensitivity, 0.0, 1.0);
            currentSensitivity = sensitivity;
            baseMinTotalActivityThreshold = 0.4 - sensitivity * (0.4 - 0.2);
            baseMinIndividualContributionThreshold = 0.15 - sensitivity * (0.15 - 0.05);
            baseMinMultiSpeakerThreshold = 0.1 - sensitivity * (0.1 - 0.02);
            windowSize = TimeSpan.FromMilliseconds(5000 - sensitivity * (5000 - 2000));

            // The int cast truncates, e.g. sensitivity 0.33 gives 1000 - 198 = 802 ms.
            _baseReactionTimeWindowMs = (int)(1000 - sensitivity * (1000 - 400));
            _baseReactionMinOnAirFactorPercent = (int)(80 - sensitivity * (80 - 40));
            _baseReactionTimeWindowMs = Math.Clamp(_baseReactionTimeWindowMs, 200, 2000);
            _baseReactionMinOnAirFactorPercent = Math.Clamp(_baseReactionMinOnAirFactorPercent, 20, 100);

            // Base values are clamped before being copied, so the current values start inside the
            // same ranges.
            ClampBaseThresholds();
            currentMinTotalActivityThreshold = baseMinTotalActivityThreshold;
            currentMinIndividualContributionThreshold = baseMinIndividualContributionThreshold;
            currentMinMultiSpeakerThreshold = baseMinMultiSpeakerThreshold;
            _currentReactionTimeWindowMs = _baseReactionTimeWindowMs;
            _currentReactionMinOnAirFactorPercent = _baseReactionMinOnAirFactorPercent;
            ClampCurrentThresholds();
            LogStaticMessage($"Sensitivity set to {sensitivity:P0}. Base and Current thresholds/params updated to sensitivity-derived defaults.");
        }
        public double GetSensitivity() => currentSensitivity;

        /// <summary>
        /// Bounds the window to 1..10 s: the first line raises anything under one second, the
        /// second caps anything above ten, e.g. 0.5 s becomes 1 s and 12 s becomes 10 s. The window
        /// takes effect at once even while learning, but the thresholds reach the current set only
        /// when learning is off.
        /// </summary>
        public void SetCustomBasicThresholds(TimeSpan win, double totalAct, double indvContrib, double multiSpeakOverlap)
        {
            windowSize = win >= TimeSpan.FromSeconds(1) ? win : TimeSpan.FromSeconds(1);
            windowSize = win > TimeSpan.FromSeconds(10) ? TimeSpan.FromSeconds(10) : windowSize;
            this.baseMinTotalActivityThreshold = totalAct;
            this.baseMinIndividualContributionThreshold = indvContrib;
            this.baseMinMultiSpeakerThreshold = multiSpeakOverlap;
            ClampBaseThresholds();
            if (!isLearningEnabled)
            {
                RestoreBaseThresholdsToCurrent();
                LogStaticMessage("Custom base thresholds set. Base and Current thresholds/params updated.");
            }
            else
            {
                LogStaticMessage("Custom base values updated, but current thresholds/params NOT changed (Learning Active).");
            }
        }

        /// <summary>
        /// Also copies the base reaction values and clears the learning sums, so evidence gathered
        /// under the old thresholds cannot pull the restored ones.
        /// </summary>
        public void RestoreBaseThresholdsToCurrent()
        {
            currentMinTotalActivityThreshold = baseMinTotalActivityThreshold;
            currentMinIndividualContributionThreshold = baseMinIndividualContributionThreshold;
            currentMinMultiSpeakerThreshold = baseMinMultiSpeakerThreshold;
            _currentReactionTimeWindowMs = _baseReactionTimeWindowMs;
            _currentReactionMinOnAirFactorPercent = _baseReactionMinOnAirFactorPercent;
            ClampCurrentThresholds();
            ResetLearningAccumulators();
            LogStaticMessage("Current thresholds/params have been restored to reflect Base values.");
        }

        /// <summary>
        /// Writes the current values directly and makes them the base for the reaction parameters
        /// only; the base activity thresholds stay as they were. The window is bounded to 1..10 s
        /// afterwards by ClampCurrentThresholds, and the learning sums are kept.
        /// </summary>
        public void SetCurrentOperatingThresholds(TimeSpan win, double totalAct, double indvContrib, double multiSpeakOverlap, int reactionWindowMs, int reactionFactorPercent)
        {
            windowSize = win;
            currentMinTotalActivityThreshold = totalAct;
            currentMinIndividualContributionThreshold = indvContrib;
            currentMinMultiSpeakerThreshold = multiSpeakOverlap;
            _currentReactionTimeWindowMs = Math.Clamp(reactionWindowMs, 200, 2000);
            _currentReactionMinOnAirFactorPercent = Math.Clamp(reactionFactorPercent, 20, 100);

            _baseReactionTimeWindowMs = _currentReactionTimeWindowMs;
            _baseReactionMinOnAirFactorPercent = _currentReactionMinOnAirFactorPercent;

            ClampCurrentThresholds();
            LogStaticMessage($"Current operating thresholds/params explicitly set. Win={windowSize.TotalSeconds:F1}s, TotAct={totalAct:P0}, Indv={indvContrib:P0}, Multi={multiSpeakOverlap:P0}, ReactWin={_currentReactionTimeWindowMs}ms, ReactFactor={_currentReactionMinOnAirFactorPercent}%");
        }

        /// <summary>
        /// Each input is clamped first, and the overlap percent is then turned into a fraction,
        /// e.g. 30 becomes 0.30 and 90 becomes 0.70.
        /// </summary>
        public void SetAdvancedAnalysisParameters(int dbVariance, int overlapTolPercent, int reactionTrig)
        {
            dbVarianceTolerance = Math.Clamp(dbVariance, 3, 25);
            excessiveOverlapTolerance = Math.Clamp(overlapTolPercent, 5, 70) / 100.0;
            reactionTriggerSensitivity = Math.Clamp(reactionTrig, 5, 50);
            LogStaticMessage($"Advanced parameters set - DBVar: {dbVarianceTolerance}dB, Overlap: {excessiveOverlapTolerance * 100}%, ReactTrig: {reactionTriggerSensitivity}dB");
        }

        /// <summary>
        /// Individual and multi-speaker thresholds share the range 0.01..0.9; total activity uses
        /// 0.05..0.95.
        /// </summary>
        private void ClampBaseThresholds()
        {
            baseMinTotalActivityThreshold = Math.Clamp(baseMinTotalActivityThreshold, 0.05, 0.95);
            baseMinIndividualContributionThreshold = Math.Clamp(baseMinIndividualContributionThreshold, 0.01, 0.9);
            baseMinMultiSpeakerThreshold = Math.Clamp(baseMinMultiSpeakerThreshold, 0.01, 0.9);
        }
        /// <summary>
        /// Same ranges as the base clamp, plus the 1..10 s window and the reaction parameter
        /// bounds.
        /// </summary>
        private void ClampCurrentThresholds()
        {
            windowSize = windowSize < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : (windowSize > TimeSpan.FromSeconds(10) ? TimeSpan.FromSeconds(10) : windowSize);
            currentMinTotalActivityThreshold = Math.Clamp(currentMinTotalActivityThreshold, 0.05, 0.95);
            currentMinIndividualContributionThreshold = Math.Clamp(currentMinIndividualContributionThreshold, 0.01, 0.9);
            currentMinMultiSpeakerThreshold = Math.Clamp(currentMinMultiSpeakerThreshold, 0.01, 0.9);
            _currentReactionTimeWindowMs = Math.Clamp(_currentReactionTimeWindowMs, 200, 2000);
            _currentReactionMinOnAirFactorPercent = Math.Clamp(_currentReactionMinOnAirFactorPercent, 20, 100);
        }

        /// <summary>
        /// A null set is stored as an empty one, so it still counts as a silent sample. The set is
        /// copied, so later changes to the caller's set do not reach the history. Percentages are
        /// per sample, so they depend on how regularly the caller adds samples.
        /// </summary>
        public void AddSample(HashSet<string> activeMics)
        {
            var now = DateTime.UtcNow;
            history.Enqueue((now, new HashSet<string>(activeMics ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase)));
            var cutoff = now - windowSize;
            while (history.Count > 0 && history.Peek().Time < cutoff) history.Dequeue();
        }

        /// <summary>
        /// Tracks speaker turns across calls through the primary-speaker fields, so calling it at
        /// an irregular rate changes which hand-overs count as reactions.
        /// </summary>
        public DialogueMetrics AnalyzeHistory()
        {
            // Both flags describe only this call, so they start cleared.
            thresholdsChangedByLearningThisCycle = false;
            _previousSpeakerTurnJustEndedThisCycle = false;
            int totalSamples = history.Count;
            // The returned metrics carry only a false dialogue flag; every other field keeps its
            // default.
            if (totalSamples < MinSamplesToAccumulate) return new DialogueMetrics { IsConsideredDialogue = false };

            // Snapshot of the queue in time order, oldest first, which the LastOrDefault and
            // FirstOrDefault searches below depend on.
            var samples = history.ToList();
            int samplesWithActivity = 0;
            int samplesWithMultiSpeakerActivity = 0;
            var speakerWindowActiveCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var allUniqueMicsInWindow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var sampleEntry in samples)
            {
                var activeInSample = sampleEntry.ActiveMics;
                // Silent samples count toward the total only.
                if (activeInSample.Count > 0)
                {
                    samplesWithActivity++;
                    // Any sample with two or more active mics counts as overlap.
                    if (activeInSample.Count >= 2) samplesWithMultiSpeakerActivity++;
                    foreach (var mic in activeInSample)
                    {
                        allUniqueMicsInWindow.Add(mic);
                        speakerWindowActiveCounts.TryGetValue(mic, out int currentCount);
                        speakerWindowActiveCounts[mic] = currentCount + 1;
                    }
                }
            }
            // Example: 20 samples, 12 with any mic and 3 with two mics give total 0.6 and multi
            // 0.15; a mic active in 10 samples gets 0.5.
            double totalActivityPercent = totalSamples > 0 ? (double)samplesWithActivity / totalSamples : 0;
            double multiSpeakerActivityPercent = totalSamples > 0 ? (double)samplesWithMultiSpeakerActivity / totalSamples : 0;
            var speakerContributionPercent = speakerWindowActiveCounts.ToDictionary(kvp => kvp.Key, kvp => totalSamples > 0 ? (double)kvp.Value / totalSamples : 0, StringComparer.OrdinalIgnoreCase);
            // A mic is significant when its share reaches the current individual threshold, e.g.
            // 0.25 passes a threshold of 0.1.
            var currentSignificantParticipants = new HashSet<string>(speakerContributionPercent.Where(kvp => kvp.Value >= currentMinIndividualContributionThreshold).Select(kvp => kvp.Key), StringComparer.OrdinalIgnoreCase);

            // All three tests must pass; the participant shares do not take part in the dialogue
            // decision.
            bool passesMinUniqueSpeakers = allUniqueMicsInWindow.Count >= minUniqueSpeakersThreshold;
            bool passesTotalActivity = totalActivityPercent >= currentMinTotalActivityThreshold;
            bool passesMultiSpeaker = multiSpeakerActivityPercent >= currentMinMultiSpeakerThreshold;
            bool isDialogue = passesMinUniqueSpeakers && passesTotalActivity && passesMultiSpeaker;

            string currentPrimarySpeakerInWindow = null;
            if (currentSignificantParticipants.Any())
            {
                // The significant mic with the largest share wins; on a tie the stable sort keeps
                // the set's enumeration order.
                currentPrimarySpeakerInWindow = currentSignificantParticipants.OrderByDescending(p => speakerContributionPercent.TryGetValue(p, out double pctVal) ? pctVal : 0).FirstOrDefault();
            }

            bool isQuickReaction = false;
            string reactingSpeaker = null;
            string overlappedSpeaker = null;

            // Track when the previous primary speaker's turn ended
            if (_lastPrimarySignificantSpeakerTitle != null)
            {
                // Check if the previous primary speaker is no longer the current primary OR is no longer significant in the window
                bool turnEnded = currentPrimarySpeakerInWindow == null ||
                                !currentPrimarySpeakerInWindow.Equals(_lastPrimarySignificantSpeakerTitle, StringComparison.OrdinalIgnoreCase) ||
                                !currentSignificantParticipants.Contains(_lastPrimarySignificantSpeakerTitle);

                // A turn ends when the previous primary speaker is no longer primary or no longer
                // significant, including when nobody is. The end time is the timestamp of that
                // speaker's last active sample in the window, or MinValue if none is left.
                if (turnEnded)
                {
                    // If the speaker has no active sample left, the default tuple's Time is
                    // DateTime.MinValue, which later blocks reaction detection.
                    _lastPrimarySpeakerTurnEndTime = samples.LastOrDefault(s => s.ActiveMics.Contains(_lastPrimarySignificantSpeakerTitle)).Time;
                    _previousSpeakerTurnJustEndedThisCycle = true;
                }
            }

            // --- REACTION LOGIC ---
            // Conditions:
            // 1. There's a new current primary speaker.
            // 2. There was a previous primary speaker (_lastPrimarySignificantSpeakerTitle != null).
            // 3. The new current primary speaker is different from the previous one.
            // 4. The previous primary speaker's turn *just* ended (stopped being primary or significant in the current window).
            // 5. The reaction happened within the _currentReactionTimeWindowMs: the new primary
            //    speaker's first active sample at or after that end time comes within the window.
            DateTime reactionStartTime = currentPrimarySpeakerInWindow == null ? DateTime.MinValue : samples.FirstOrDefault(s => s.Time >= _lastPrimarySpeakerTurnEndTime && s.ActiveMics.Contains(currentPrimarySpeakerInWindow)).Time;
            // A missing first sample also yields MinValue, failing the time comparison. Example: a
            // turn ending at 1.200 s and the new speaker's first sample at 1.650 s give 450 ms,
            // within the 750 ms default, so it counts as a reaction.
            if (currentPrimarySpeakerInWindow != null &&
                _lastPrimarySignificantSpeakerTitle != null &&
                !currentPrimarySpeakerInWindow.Equals(_lastPrimarySignificantSpeakerTitle, StringComparison.OrdinalIgnoreCase) &&
                _previousSpeakerTurnJustEndedThisCycle && // The turn that just ENDED
                _lastPrimarySpeakerTurnEndTime != DateTime.MinValue && // Ensures a valid end time was recorded
                reactionStartTime >= _lastPrimarySpeakerTurnEndTime &&
                (reactionStartTime - _lastPrimarySpeakerTurnEndTime) <= TimeSpan.FromMilliseconds(_currentReactionTimeWindowMs)
            )
            {
                // Detection is reported for this call only; the flags are rebuilt from scratch on
                // the next analysis.
                isQuickReaction = true;
                // The person who just become primary is reacting
                reactingSpeaker = currentPrimarySpeakerInWindow;
                // The person whose turn just ended (_lastPrimarySignificantSpeakerTitle) is what reactingSpeaker reacted to.
                overlappedSpeaker = _lastPrimarySignificantSpeakerTitle; // This is the speaker who was "overlapped" by the reaction.

                // The same difference that passed the window test, kept so learning can average
                // it.
                double timeTaken = (reactionStartTime - _lastPrimarySpeakerTurnEndTime).TotalMilliseconds;
                LogStaticMessage($"REACTION DETECTED: '{reactingSpeaker}' (New Primary) reacted to '{overlappedSpeaker}'. Time diff: {timeTaken:F1}ms. Window: {_currentReactionTimeWindowMs}ms.");
                // Only reactions that passed the current window are recorded, so the average can
                // never exceed that window.
                if (isLearningEnabled)
                {
                    observedReactionTimeSumMs += timeTaken;
                    reactionEventsAccumulated++;
                }
            }
            // --- END OF REACTION LOGIC ---

            _lastPrimarySignificantSpeakerTitle = currentPrimarySpeakerInWindow; // Update for next cycle's analysis

            // Otherwise the end time persists across calls, and a speaker who becomes primary
            // later could be measured against it.
            if (currentPrimarySpeakerInWindow == null && _previousSpeakerTurnJustEndedThisCycle)
            {
                // If there's no primary speaker now, but one just ended, clear the specific "turn ended at" timestamp for that one.
                _lastPrimarySpeakerTurnEndTime = DateTime.MinValue;
            }


            // SignificantParticipants and SpeakerContributionPercent are the sets built in this
            // call, not shared with the detector's state.
            var finalMetrics = new DialogueMetrics
            {
                IsConsideredDialogue = isDialogue,
                SignificantParticipants = currentSignificantParticipants,
                UniqueSpeakersInWindow = allUniqueMicsInWindow.Count,
                TotalActivityPercent = totalActivityPercent,
                MultiSpeakerActivityPercent = multiSpeakerActivityPercent,
                SpeakerContributionPercent = speakerContributionPercent,
                IsQuickReaction = isQuickReaction,
                ReactingSpeaker = reactingSpeaker, // This will be the new primary speaker if reaction was detected
                PreviousSignificantSpeaker = overlappedSpeaker, // This will be the speaker whose turn just ended
            };

            // Only cycles judged as dialogue feed learning, so thresholds drift toward values seen
            // in dialogue.
            if (isLearningEnabled && finalMetrics.IsConsideredDialogue)
            {
                observedTotalActivitySum += finalMetrics.TotalActivityPercent;
                observedMultiOverlapSum += finalMetrics.MultiSpeakerActivityPercent;
                dialogueCyclesAccumulated++;
                if (finalMetrics.SignificantParticipants.Any())
                {
                    // Despite the variable name, this is the mean share of the significant
                    // participants, e.g. 0.5 and 0.25 give 0.375.
                    double sumOfSigParticipantPercentages = finalMetrics.SignificantParticipants.Select(p => finalMetrics.SpeakerContributionPercent.TryGetValue(p, out double pct) ? pct : 0.0).DefaultIfEmpty(0.0).Average();
                    // A zero mean adds nothing, so the individual threshold adapts only from
                    // cycles with real contributions.
                    if (sumOfSigParticipantPercentages > 0) { observedIndivContribSum += sumOfSigParticipantPercentages; indivContribCyclesAccumulated++; }
                }
            }
            return finalMetrics;
        }
        /// <summary>
        /// Must be called by the caller to apply what AnalyzeHistory gathered; returns whether any
        /// current value moved.
        /// </summary>
        public bool AdaptThresholds()
        {
            // With learning off, nothing moves and the accumulated sums are not consumed.
            if (!isLearningEnabled) { thresholdsChangedByLearningThisCycle = false; return false; }
            bool adaptedVADThresholds = false;
            // Each step is an exponential moving average, e.g. rate 0.02, threshold 0.3 and
            // observed 0.6 give 0.98 * 0.3 + 0.02 * 0.6 = 0.306.
            if (dialogueCyclesAccumulated >= MinDialogueCyclesToAdapt)
            {
                double avgObservedTotalActivity = observedTotalActivitySum / dialogueCyclesAccumulated;
                double avgObservedMultiSpeakerOverlap = observedMultiOverlapSum / dialogueCyclesAccumulated;
                // Falls back to the current threshold, so the blend below leaves it unchanged.
                double avgObservedIndividualContribution = (indivContribCyclesAccumulated > 0) ? (observedIndivContribSum / indivContribCyclesAccumulated) : currentMinIndividualContributionThreshold;
                double oldTotalAct = currentMinTotalActivityThreshold; double oldIndivContrib = currentMinIndividualContributionThreshold; double oldMultiSpeaker = currentMinMultiSpeakerThreshold;
                // With influence -1 the rate is 0 and the thresholds stay put, although the sums
                // are still cleared below.
                double effectiveLearningRateForVAD = LearningRate * (1.0 + learningInfluenceFactor);
                effectiveLearningRateForVAD = Math.Max(0.0, Math.Min(effectiveLearningRateForVAD, 1.0));
                currentMinTotalActivityThreshold = (1.0 - effectiveLearningRateForVAD) * currentMinTotalActivityThreshold + effectiveLearningRateForVAD * avgObservedTotalActivity;
                if (indivContribCyclesAccumulated > 0) currentMinIndividualContributionThreshold = (1.0 - effectiveLearningRateForVAD) * currentMinIndividualContributionThreshold + effectiveLearningRateForVAD * avgObservedIndividualContribution;
                currentMinMultiSpeakerThreshold = (1.0 - effectiveLearningRateForVAD) * currentMinMultiSpeakerThreshold + effectiveLearningRateForVAD * avgObservedMultiSpeakerOverlap;
                ClampCurrentThresholds();
                // Moves smaller than 0.0001 do not count as a change.
                adaptedVADThresholds = (Math.Abs(oldTotalAct - currentMinTotalActivityThreshold) > 0.0001 || Math.Abs(oldIndivContrib - currentMinIndividualContributionThreshold) > 0.0001 || Math.Abs(oldMultiSpeaker - currentMinMultiSpeakerThreshold) > 0.0001);
            }

            bool adaptedReactionWindow = false;
            // The target sits above the observed average by 30% or 200 ms, whichever is larger,
            // and never under 250 ms. Averages of 500 and 1000 ms give 700 and 1300 ms, and 20 ms
            // gives 250 ms.
            if (reactionEventsAccumulated >= MinReactionEventsToAdaptWindow)
            {
                double avgObservedReactionTimeMs = observedReactionTimeSumMs / reactionEventsAccumulated;
                double targetReactionWindow = Math.Max(avgObservedReactionTimeMs * 1.30, avgObservedReactionTimeMs + 200);
                targetReactionWindow = Math.Max(targetReactionWindow, 250);
                int oldAdaptedReactionWindow = _currentReactionTimeWindowMs;
                double effectiveLearningRateForReaction = LearningRate * (1.0 + learningInfluenceFactor);
                effectiveLearningRateForReaction = Math.Max(0.0, Math.Min(effectiveLearningRateForReaction, 1.0));
                // The int cast truncates, so a small upward step can vanish, e.g. 700 ms toward
                // 710 ms at rate 0.02 gives 700.2, which stays 700.
                _currentReactionTimeWindowMs = (int)((1.0 - effectiveLearningRateForReaction) * _currentReactionTimeWindowMs + effectiveLearningRateForReaction * targetReactionWindow);
                _currentReactionTimeWindowMs = Math.Clamp(_currentReactionTimeWindowMs, 200, 2000);
                if (oldAdaptedReactionWindow != _currentReactionTimeWindowMs) adaptedReactionWindow = true;
            }

            // The flag covers both the activity thresholds and the reaction window.
            thresholdsChangedByLearningThisCycle = adaptedVADThresholds || adaptedReactionWindow;
            if (thresholdsChangedByLearningThisCycle)
            {
                // Recomputed with the same clamp as above so the log shows the rate actually used.
                double effectiveLearningRateForLog = LearningRate * (1.0 + learningInfluenceFactor);
                effectiveLearningRateForLog = Math.Max(0.0, Math.Min(effectiveLearningRateForLog, 1.0));
                string logMessage = $"LEARNED & ADAPTED (Influence Factor: {learningInfluenceFactor:F2}, Eff. Rate: {effectiveLearningRateForLog:F3}):";
                if (adaptedVADThresholds) logMessage += $" TotAct={currentMinTotalActivityThreshold:P1}, Indv={currentMinIndividualContributionThreshold:P1}, Multi={currentMinMultiSpeakerThreshold:P1}";
                if (adaptedReactionWindow) logMessage += $"{(adaptedVADThresholds ? "," : "")} ReactWin={_currentReactionTimeWindowMs}ms";
                LogStaticMessage(logMessage);
            }

            // Each set of sums is cleared only when it was consumed, so the other keeps
            // accumulating toward its own minimum.
            if (dialogueCyclesAccumulated >= MinDialogueCyclesToAdapt)
            {
                observedTotalActivitySum = 0.0; observedIndivContribSum = 0.0; observedMultiOverlapSum = 0.0; dialogueCyclesAccumulated = 0; indivContribCyclesAccumulated = 0;
            }
            if (reactionEventsAccumulated >= MinReactionEventsToAdaptWindow)
            {
                observedReactionTimeSumMs = 0.0; reactionEventsAccumulated = 0;
            }
            return thresholdsChangedByLearningThisCycle;
        }
        /// <summary>
        /// Returns the flag from the last AdaptThresholds, or false once a later AnalyzeHistory has
        /// cleared it.
        /// </summary>
        public bool DidLearningUpdateThresholdsThisCycle() => thresholdsChangedByLearningThisCycle;
        public (TimeSpan windowSize, double totalActivityPercent, double individualContributionPercent, double multiSpeakerPercent) GetCurrentBasicThresholds() => (windowSize, currentMinTotalActivityThreshold, currentMinIndividualContributionThreshold, currentMinMultiSpeakerThreshold);
        /// <summary>
        /// Pairs the single window field with the base activity thresholds; the base reaction
        /// values have their own getters.
        /// </summary>
        public (TimeSpan, double, double, double) GetBaseUserSetThresholds() => (windowSize, baseMinTotalActivityThreshold, baseMinIndividualContributionThreshold, baseMinMultiSpeakerThreshold);
        /// <summary>
        /// Turns the overlap fraction back into a whole percent by truncation.
        /// </summary>
        public (int dbVariance, int overlapPercent, int reactionTrig) GetCurrentAdvancedParameters() => (dbVarianceTolerance, (int)(excessiveOverlapTolerance * 100), reactionTriggerSensitivity);
    }
}
