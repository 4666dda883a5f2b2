/*
 * Builds a settings panel of sliders and check boxes for speaker-detection thresholds, and
 * converts between slider positions and the values an engine uses. InitializeControls creates the
 * controls, and SetupLayout then stacks them top-down inside a scrolling inner panel. Outside code
 * reads the sliders through the Get methods and pushes engine values in through the two Set
 * methods. It must also call UpdateEnabledState and UpdateLabels to refresh enabling and label
 * text, because the panel wires no check-box or slider events of its own, only the reset button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public class AdvancedLearningPanel : Panel
    {
        /// <summary>
        /// Top-down flow that holds every control in display order; it grows and shrinks with its
        /// contents, so the scrolling panel around it gets the full content height.
        /// </summary>
        private FlowLayoutPanel layoutPanel;
        /// <summary>
        /// Shared tooltip provider for all controls; the 20-second AutoPopDelay leaves time to read
        /// the long multi-line help texts set in SetupLayout.
        /// </summary>
        private ToolTip toolTip;
        /// <summary>
        /// Kept private, unlike the other controls; UpdateEnabledState enables it only in manual
        /// mode, and its click resets every slider.
        /// </summary>
        private Button resetButton;

        /// <summary>
        /// Hidden serialization keeps the Windows Forms designer from writing these runtime-created
        /// controls into designer code; each is assigned once in InitializeControls and is
        /// read-only outside the class.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CheckBox EnableAutoLearningCheckbox { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CheckBox AdvancedSettingsCheckbox { get; private set; }

        /// <summary>
        /// Slider unit is tenths of a second: positions 10 to 100 cover 1.0 to 10.0 s, and 35 is
        /// 3.5 s.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar WindowSizeSlider { get; private set; }
        /// <summary>
        /// The three fraction thresholds use whole-percent positions; GetThresholds divides them by
        /// 100, so 30 becomes 0.30.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar TotalActivitySlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar IndividualContributionSlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar MultiSpeakerSlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label WindowLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label ActivityLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label IndividualLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label MultiLabel { get; private set; }

        /// <summary>
        /// These three are returned unscaled by GetAdvancedParameters and are untouched by either
        /// Set method, so only the user or ResetToDefaults changes them.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar DbVarianceSlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar OverlapToleranceSlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar ReactionSensitivitySlider { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label DbVarianceLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label OverlapToleranceLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label ReactionSensitivityLabel { get; private set; }

        /// <summary>
        /// Signed influence from -100 to 100 with 0 as neutral; UpdateLabels names its band, and no
        /// getter in this class returns it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label LearningInfluenceLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar LearningInfluenceSlider { get; private set; }

        /// <summary>
        /// Reaction window in milliseconds, 200 to 2000, returned as-is by GetReactionTimeWindowMs.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label ReactionTimeWindowLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar ReactionTimeWindowSlider { get; private set; }

        /// <summary>
        /// Reaction factor in whole percent, 20 to 100, returned as-is by
        /// GetReactionMinOnAirFactorPercent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label ReactionMinOnAirFactorLabel { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackBar ReactionMinOnAirFactorSlider { get; private set; }

        public AdvancedLearningPanel()
        {
            // Outer scrolling stays off; the inner panel added at the end fills this one and does
            // the scrolling.
            this.AutoScroll = false;
            // Controls must exist before SetupLayout, which attaches tooltips and event handlers
            // to them and adds them to the layout.
            InitializeControls();
            this.Dock = DockStyle.None;
            this.Width = 270;
            this.Padding = new Padding(10);
            this.BackColor = Color.FromArgb(240, 240, 250);
            this.BorderStyle = BorderStyle.FixedSingle;
            // layoutPanel and toolTip have to be created here, before SetupLayout, because
            // SetupLayout uses both.
            layoutPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            toolTip = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 300, ShowAlways = true, UseFading = true, UseAnimation = true };
            SetupLayout();
            // The auto-sizing layout panel docks to the top of this filled, auto-scrolling host,
            // so when the panel is shorter than the control list a scroll bar appears instead of
            // the list being clipped.
            var scrollablePanel = new Panel { AutoScroll = true, Dock = DockStyle.Fill };
            scrollablePanel.Controls.Add(layoutPanel);
            this.Controls.Add(scrollablePanel);
        }

        private void InitializeControls()
        {
            // Initial label texts use a shorter wording; the first UpdateLabels call replaces them
            // with its own format, so "Window Size" becomes "Analysis Window Size".
            EnableAutoLearningCheckbox = new CheckBox { Text = "Enable Auto Learning", AutoSize = true, Margin = new Padding(3, 5, 3, 5) };
            AdvancedSettingsCheckbox = new CheckBox { Text = "Advanced Manual Settings", AutoSize = true, Margin = new Padding(3, 0, 3, 10) };
            LearningInfluenceLabel = new Label { Text = "Learning Influence: Normal (0)", AutoSize = true, Margin = new Padding(3, 8, 3, 0) };
            // CreateSlider already yields (100 - -100) / 10 = 20; the explicit spacing keeps one
            // tick per 20 influence points.
            LearningInfluenceSlider = CreateSlider(-100, 100, 0);
            LearningInfluenceSlider.TickFrequency = 20;

            WindowLabel = new Label { Text = "Window Size: 3.5s", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            // These start positions equal the values ResetToDefaults writes back, so the defaults
            // live in two places that have to agree.
            WindowSizeSlider = CreateSlider(10, 100, 35);
            ActivityLabel = new Label { Text = "Total Activity: 30%", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            TotalActivitySlider = CreateSlider(5, 95, 30);
            IndividualLabel = new Label { Text = "Individual Contrib: 10%", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            IndividualContributionSlider = CreateSlider(1, 90, 10);
            MultiLabel = new Label { Text = "Multi Speaker: 5%", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            MultiSpeakerSlider = CreateSlider(1, 90, 5);

            // A top margin of 15 leaves extra room below the separator line placed before this
            // group.
            DbVarianceLabel = new Label { Text = "Speech Variance Tolerance: 10 dB", AutoSize = true, Margin = new Padding(3, 15, 3, 0) };
            DbVarianceSlider = CreateSlider(3, 25, 10);
            OverlapToleranceLabel = new Label { Text = "Excessive Overlap Tolerance: 15%", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            OverlapToleranceSlider = CreateSlider(5, 70, 15);
            ReactionSensitivityLabel = new Label { Text = "Reaction Sensitivity: 20 dB", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            ReactionSensitivitySlider = CreateSlider(5, 50, 20);

            // Same larger top margin, opening the last group after its separator.
            ReactionTimeWindowLabel = new Label { Text = "Reaction Window: 750ms", AutoSize = true, Margin = new Padding(3, 15, 3, 0) };
            // CreateSlider would compute (2000 - 200) / 10 = 180; the override puts a tick every
            // 100 ms, giving 18 intervals.
            ReactionTimeWindowSlider = CreateSlider(200, 2000, 750);
            ReactionTimeWindowSlider.TickFrequency = 100;

            ReactionMinOnAirFactorLabel = new Label { Text = "Reaction Cut Factor: 60%", AutoSize = true, Margin = new Padding(3, 5, 3, 0) };
            // Overrides the computed (100 - 20) / 10 = 8, so ticks fall on multiples of 10
            // percent.
            ReactionMinOnAirFactorSlider = CreateSlider(20, 100, 60);
            ReactionMinOnAirFactorSlider.TickFrequency = 10;

            // Added last in SetupLayout, so it sits at the bottom of the list.
            resetButton = new Button { Text = "Reset Manual Settings", AutoSize = true, Margin = new Padding(5, 15, 5, 5), BackColor = Color.LightGray };
        }

        private void SetupLayout()
        {
            // The only event wired inside the panel; it resets all sliders, including learning
            // influence, and refreshes the labels.
            resetButton.Click += (s, e) => ResetToDefaults();
            toolTip.SetToolTip(EnableAutoLearningCheckbox, "Enable Automatic Learning:\nWhen checked, the AI continuously analyzes dialogue\npatterns and dynamically adjusts its internal thresholds\nto optimize switching based on conversation style.\nDisabled if 'Advanced Manual Settings' is checked.");
            toolTip.SetToolTip(LearningInfluenceSlider, "Learning Influence (%):\nAdjusts how much real-time learning affects thresholds.\nNegative = suppress AI learning effects. Positive = amplify them.\n0% = use learned values as-is.\nActive only when Auto Learning is ON and\nAdvanced Manual Settings is OFF.");
            toolTip.SetToolTip(AdvancedSettingsCheckbox, "Enable Advanced Manual Settings:\nAllows manual configuration of AI dialogue thresholds\nand other advanced parameters using the sliders below.\nDisables 'Enable Auto Learning' and overrides 'General AI Sensitivity'.\nUse for fine-tuning AI behavior.");
            toolTip.SetToolTip(WindowSizeSlider, "Window Size (seconds):\nTimeframe for analyzing speech patterns.\nLonger: more context, slower reaction.\nShorter: faster reaction, may be less stable.");
            toolTip.SetToolTip(TotalActivitySlider, "Total Activity Threshold (%):\n% of mic activity (anyone speaking) needed to consider dialogue.\nHigher = needs more speaking. Lower = triggers on lighter speech.");
            toolTip.SetToolTip(IndividualContributionSlider, "Speaker Contribution (%):\n% a single speaker must contribute to be significant.\nHigher = favors strong leads. Lower = allows quieter speakers.");
            toolTip.SetToolTip(MultiSpeakerSlider, "Multi-Speaker Presence (%):\n% of overlap or quick alternation needed for split screen.\nHigher = more split screen. Lower = mostly single speaker view.");
            toolTip.SetToolTip(DbVarianceSlider, "Allowed dB Variance Between Mics:\nHelps distinguish active speakers from noise.\nHigher = more tolerant to volume imbalance.");
            toolTip.SetToolTip(OverlapToleranceSlider, "Excessive Overlap Tolerance (%):\nHow much overlap is tolerated before discarding dialogue.\nLower = cleaner dialogue only. Higher = more flexible.");
            toolTip.SetToolTip(ReactionSensitivitySlider, "dB Spike to Trigger Reaction Cut:\nMinimum dB increase to detect a reaction.\nLower = reacts to subtle responses. Higher = only sharp reactions.");
            toolTip.SetToolTip(ReactionTimeWindowSlider, "Window to Detect Reactions (ms):\nTime after a speaker finishes where others might react.\nHigher = more chance to show reactions. Lower = quick cut to next.");
            toolTip.SetToolTip(ReactionMinOnAirFactorSlider, "On-Air Ratio for Reaction (0–100%):\nDetermines how long split screen should stay when showing a reaction.\nHigher = reaction stays longer. Lower = faster return to main speaker.\nVery low = reactions may be skipped entirely.");
            toolTip.SetToolTip(resetButton, "Reset Manual Settings:\nResets all sliders in this panel to defaults.\nDoes not affect 'General AI Sensitivity' unless\nthese advanced settings are active.");

            // Array order is the on-screen order from top to bottom. The unnamed 2-pixel gray
            // labels are separators between the learning controls, the four thresholds, the three
            // dB/overlap settings and the two reaction settings.
            layoutPanel.Controls.AddRange(
                new Control[] {
                    EnableAutoLearningCheckbox, LearningInfluenceLabel, LearningInfluenceSlider, AdvancedSettingsCheckbox, new Label { Height = 2, Width = 240, BackColor = Color.LightGray, Margin = new Padding(3, 3, 3, 10) },
                    WindowLabel, WindowSizeSlider, ActivityLabel, TotalActivitySlider, IndividualLabel, IndividualContributionSlider, MultiLabel, MultiSpeakerSlider,
                    new Label { Height = 2, Width = 240, BackColor = Color.LightGray, Margin = new Padding(3, 10, 3, 10) },
                    DbVarianceLabel, DbVarianceSlider, OverlapToleranceLabel, OverlapToleranceSlider, ReactionSensitivityLabel, ReactionSensitivitySlider,
                    new Label { Height = 2, Width = 240, BackColor = Color.LightGray, Margin = new Padding(3, 10, 3, 10) },
                    ReactionTimeWindowLabel, ReactionTimeWindowSlider, ReactionMinOnAirFactorLabel, ReactionMinOnAirFactorSlider,
                    resetButton
                }
            );
        }

        /// <summary>
        /// Builds a 230-pixel slider. Value is clamped into [min, max] so an out-of-range start
        /// value cannot throw. Tick spacing is a tenth of the range with a floor of 1, so 1..90
        /// gives 89 / 10 = 8 and 3..25 gives 2.
        /// </summary>
        private TrackBar CreateSlider(int min, int max, int val) =>
            new TrackBar {
                Minimum = min,
                Maximum = max,
                Value = Math.Clamp(val, min, max),
                Width = 230,
                TickFrequency = Math.Max(1, (max - min) / 10),
                Margin = new Padding(3, 0, 3, 10)
            };

        /// <summary>
        /// Rewrites every label from its slider's current value; nothing in this class calls it
        /// when a slider moves, so callers run it after changing values.
        /// </summary>
        public void UpdateLabels()
        {
            Action updateAction = () =>
            {
                // Dividing by 10.0 shows tenths of a second with one decimal, so 35 reads 3.5s.
                WindowLabel.Text = $"Analysis Window Size: {(WindowSizeSlider.Value / 10.0):F1}s";
                ActivityLabel.Text = $"Total Activity Thresh: {TotalActivitySlider.Value}%";
                IndividualLabel.Text = $"Individual Contrib Thresh: {IndividualContributionSlider.Value}%";
                MultiLabel.Text = $"Multi Speaker Thresh: {MultiSpeakerSlider.Value}%";
                DbVarianceLabel.Text = $"Speech Variance Tolerance: {DbVarianceSlider.Value} dB";
                OverlapToleranceLabel.Text = $"Excessive Overlap Tolerance: {OverlapToleranceSlider.Value}%";
                ReactionSensitivityLabel.Text = $"Reaction Sensitivity: {ReactionSensitivitySlider.Value} dB";
                ReactionTimeWindowLabel.Text = $"Reaction Window: {ReactionTimeWindowSlider.Value}ms";
                ReactionMinOnAirFactorLabel.Text = $"Reaction Cut Factor: {ReactionMinOnAirFactorSlider.Value}%";
                string learnInfLabel = "Normal";
                int influenceValue = LearningInfluenceSlider.Value;
                // Bands: below -50 is Reduced, -50 to -11 Slightly Reduced, -10 to 10 Normal, 11
                // to 50 Slightly Amplified, above 50 Amplified. For -30, the first test fails and
                // the second holds, so the label reads "Slightly Reduced (-30)".
                if (influenceValue < -50) learnInfLabel = "Reduced";
                else if (influenceValue < -10) learnInfLabel = "Slightly Reduced";
                else if (influenceValue > 50) learnInfLabel = "Amplified";
                else if (influenceValue > 10) learnInfLabel = "Slightly Amplified";
                LearningInfluenceLabel.Text = $"Learning Influence: {learnInfLabel} ({influenceValue})";
            };
            // The whole update goes to the SetPropertyThreadSafe extension with the panel as
            // target; the lambda ignores its argument and runs the captured action.
            this.SetPropertyThreadSafe(p => updateAction());
        }

        /// <summary>
        /// Enables or grays controls from the two check boxes. Auto learning on disables the
        /// threshold sliders and reset button, enables influence and locks the advanced box. Auto
        /// off with advanced on enables the threshold sliders and disables influence. Both off
        /// disables everything and grays every label.
        /// </summary>
        public void UpdateEnabledState()
        {
            // Check states are read once, before the action is built, so the action applies the
            // states seen at call time.
            bool advSettingsChecked = AdvancedSettingsCheckbox.Checked;
            bool autoLearnChecked = EnableAutoLearningCheckbox.Checked;

            Action updateAction = () =>
            {
                // Auto learning takes precedence: even with advanced still checked, the manual
                // sliders stay disabled while auto learning is checked.
                bool manualControlActive = advSettingsChecked && !autoLearnChecked;

                WindowSizeSlider.Enabled = manualControlActive;
                TotalActivitySlider.Enabled = manualControlActive;
                IndividualContributionSlider.Enabled = manualControlActive;
                MultiSpeakerSlider.Enabled = manualControlActive;
                ReactionTimeWindowSlider.Enabled = manualControlActive;
                DbVarianceSlider.Enabled = manualControlActive;
                OverlapToleranceSlider.Enabled = manualControlActive;
                ReactionSensitivitySlider.Enabled = manualControlActive;
                ReactionMinOnAirFactorSlider.Enabled = manualControlActive;
                resetButton.Enabled = manualControlActive;

                // Labels keep the normal text color while auto learning is on, even though their
                // sliders are disabled, so they turn gray only when both boxes are off.
                WindowLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                ActivityLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                IndividualLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                MultiLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                ReactionTimeWindowLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                DbVarianceLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                OverlapToleranceLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                ReactionSensitivityLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;
                ReactionMinOnAirFactorLabel.ForeColor = manualControlActive || autoLearnChecked ? SystemColors.ControlText : SystemColors.GrayText;

                // Influence depends only on auto learning, not on the advanced box.
                bool learnInfActive = autoLearnChecked;
                LearningInfluenceSlider.Enabled = learnInfActive;
                // Reads the Enabled value just set, so the color follows learnInfActive.
                LearningInfluenceLabel.ForeColor = LearningInfluenceSlider.Enabled ? SystemColors.ControlText : SystemColors.GrayText;

                // Blocks turning manual mode on while auto learning is checked; the advanced box
                // keeps whatever Checked state it already had.
                AdvancedSettingsCheckbox.Enabled = !autoLearnChecked;
            };
            this.SetPropertyThreadSafe(p => updateAction());
        }

        /// <summary>
        /// Public and callable in any mode, although its button is enabled only in manual mode.
        /// Writes the same start values CreateSlider received in InitializeControls, including 0
        /// for learning influence.
        /// </summary>
        public void ResetToDefaults()
        {
            Action updateAction = () => {
                WindowSizeSlider.Value = 35;
                TotalActivitySlider.Value = 30;
                IndividualContributionSlider.Value = 10;
                MultiSpeakerSlider.Value = 5;
                DbVarianceSlider.Value = 10;
                OverlapToleranceSlider.Value = 15;
                ReactionSensitivitySlider.Value = 20;
                ReactionTimeWindowSlider.Value = 750;
                ReactionMinOnAirFactorSlider.Value = 60;
                LearningInfluenceSlider.Value = 0;
                // Setting Value leaves label text alone, so the labels are rewritten after all
                // sliders change.
                UpdateLabels();
            };
            this.SetPropertyThreadSafe(p => updateAction());
        }

        /// <summary>
        /// Converts engine values to slider positions: the window to tenths of a second, the three
        /// fractions to whole percent, and the two reaction ints as given. Each result is clamped
        /// to its slider's range, so 2500 ms becomes 2000 and a fraction of 0.02 becomes 2, then 5.
        /// The dB variance, overlap, reaction sensitivity and influence sliders keep their
        /// positions.
        /// </summary>
        public void SetThresholdsFromEngine(TimeSpan window, double totalAct, double indv, double multi, int reactionWindowMs, int reactionFactorPercent)
        {
            Action updateAction = () =>
            {
                // The window is truncated, so 3.57 s gives 35 (3.5 s). Fractions are rounded, so
                // 0.357 gives 36% and 0.29, whose product lands just below 29, gives 29%.
                int newWindowVal = Math.Clamp((int)(window.TotalSeconds * 10), WindowSizeSlider.Minimum, WindowSizeSlider.Maximum);
                int newTotalActVal = Math.Clamp((int)Math.Round(totalAct * 100), TotalActivitySlider.Minimum, TotalActivitySlider.Maximum);
                int newIndvVal = Math.Clamp((int)Math.Round(indv * 100), IndividualContributionSlider.Minimum, IndividualContributionSlider.Maximum);
                int newMultiVal = Math.Clamp((int)Math.Round(multi * 100), MultiSpeakerSlider.Minimum, MultiSpeakerSlider.Maximum);
                // Reaction values arrive already in slider units, so they are only clamped, not
                // scaled.
                int newReactionWindowVal = Math.Clamp(reactionWindowMs, ReactionTimeWindowSlider.Minimum, ReactionTimeWindowSlider.Maximum);
                int newReactionFactorVal = Math.Clamp(reactionFactorPercent, ReactionMinOnAirFactorSlider.Minimum, ReactionMinOnAirFactorSlider.Maximum);

                // A value is written only when it differs, so an unchanged slider gets no
                // assignment.
                if (WindowSizeSlider.Value != newWindowVal) WindowSizeSlider.Value = newWindowVal;
                if (TotalActivitySlider.Value != newTotalActVal) TotalActivitySlider.Value = newTotalActVal;
                if (IndividualContributionSlider.Value != newIndvVal) IndividualContributionSlider.Value = newIndvVal;
                if (MultiSpeakerSlider.Value != newMultiVal) MultiSpeakerSlider.Value = newMultiVal;
                if (ReactionTimeWindowSlider.Value != newReactionWindowVal) ReactionTimeWindowSlider.Value = newReactionWindowVal;
                if (ReactionMinOnAirFactorSlider.Value != newReactionFactorVal) ReactionMinOnAirFactorSlider.Value = newReactionFactorVal;

                // Labels are refreshed once, after all positions are set.
                UpdateLabels();
            };
            this.SetPropertyThreadSafe(p => updateAction());
        }

        /// <summary>
        /// Performs the same conversion, clamping, skipping of equal values and label refresh as
        /// SetThresholdsFromEngine; the two bodies are copies, so any change to the scaling has to
        /// be made in both.
        /// </summary>
        public void SetThresholdSlidersFromGeneralSensitivity(TimeSpan win, double total, double indv, double multi, int reactionWindowMs, int reactionFactorPercent)
        {
            Action updateAction = () =>
            {
                // The window is truncated here too, not rounded: 3.59 s gives 35.9, stored as 35.
                int newWindowVal = Math.Clamp((int)(win.TotalSeconds * 10), WindowSizeSlider.Minimum, WindowSizeSlider.Maximum);
                int newTotalActVal = Math.Clamp((int)Math.Round(total * 100), TotalActivitySlider.Minimum, TotalActivitySlider.Maximum);
                int newIndvVal = Math.Clamp((int)Math.Round(indv * 100), IndividualContributionSlider.Minimum, IndividualContributionSlider.Maximum);
                int newMultiVal = Math.Clamp((int)Math.Round(multi * 100), MultiSpeakerSlider.Minimum, MultiSpeakerSlider.Maximum);
                int newReactionWindowVal = Math.Clamp(reactionWindowMs, ReactionTimeWindowSlider.Minimum, ReactionTimeWindowSlider.Maximum);
                int newReactionFactorVal = Math.Clamp(reactionFactorPercent, ReactionMinOnAirFactorSlider.Minimum, ReactionMinOnAirFactorSlider.Maximum);

                if (WindowSizeSlider.Value != newWindowVal) WindowSizeSlider.Value = newWindowVal;
                if (TotalActivitySlider.Value != newTotalActVal) TotalActivitySlider.Value = newTotalActVal;
                if (IndividualContributionSlider.Value != newIndvVal) IndividualContributionSlider.Value = newIndvVal;
                if (MultiSpeakerSlider.Value != newMultiVal) MultiSpeakerSlider.Value = newMultiVal;
                if (ReactionTimeWindowSlider.Value != newReactionWindowVal) ReactionTimeWindowSlider.Value = newReactionWindowVal;
                if (ReactionMinOnAirFactorSlider.Value != newReactionFactorVal) ReactionMinOnAirFactorSlider.Value = newReactionFactorVal;

                UpdateLabels();
            };
            this.SetPropertyThreadSafe(p => updateAction());
        }

        /// <summary>
        /// Reverses the Set conversions: 35 gives 3.5 s and 30 gives 0.30. A round trip can lose
        /// precision, since a 3.57 s window comes back as 3.5 s.
        /// </summary>
        public (TimeSpan windowSize, double totalActivityPercent, double individualContributionPercent, double multiSpeakerPercent) GetThresholds() =>
            (TimeSpan.FromSeconds(WindowSizeSlider.Value / 10.0), TotalActivitySlider.Value / 100.0, IndividualContributionSlider.Value / 100.0, MultiSpeakerSlider.Value / 100.0);

        /// <summary>
        /// Returned as raw slider positions, dB for the first and third and whole percent for the
        /// second; unlike GetThresholds, nothing is divided by 100.
        /// </summary>
        public (int dbVariance, int overlapTolerance, int reactionSensitivity) GetAdvancedParameters() =>
            (DbVarianceSlider.Value, OverlapToleranceSlider.Value, ReactionSensitivitySlider.Value);

        /// <summary>
        /// Raw milliseconds, always within 200 to 2000.
        /// </summary>
        public int GetReactionTimeWindowMs() => ReactionTimeWindowSlider.Value;

        /// <summary>
        /// Raw whole percent, always within 20 to 100, not a fraction.
        /// </summary>
        public int GetReactionMinOnAirFactorPercent() => ReactionMinOnAirFactorSlider.Value;
    }
}
