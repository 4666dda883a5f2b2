/*
 * Builds and refreshes the split-screen section of the main form: a two-column grid with one row
 * per split key, each with an enable checkbox, a vMix input dropdown, a Cut button and a Del
 * button. Split keys come from every pair of mics, a four-mic "SplitScreen" entry and the custom
 * definitions, minus suppressed default keys. splitEnableCheckboxes and splitSourceDropdowns are
 * rebuilt on every pass, while splitLastSelectedSource, customSplitDefinitions and
 * suppressedDefaultSplitKeys persist across rebuilds. GetCurrentAppConfig snapshots this state
 * with the mic/camera rows and detector settings, and the ApplyLoaded methods push a config back
 * onto controls that BuildSplitScreenUI must already have created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Tears down and recreates every split row. Checked states carry over by key, keys seen
        /// for the first time start enabled, and each dropdown restores its remembered vMix title
        /// if that title still exists.
        /// </summary>
        private void BuildSplitScreenUI()
        {
            // Paired with ResumeLayout(true) below so clearing and re-adding many controls does
            // not lay the panel out once per control.
            splitsRowsScrollPanel.SuspendLayout();
            splitsRowsScrollPanel.Controls.Clear();
            // The snapshot must be taken before the Clear on the next lines, or every row would
            // revert to enabled. The case-insensitive comparer lets keys differing only in letter
            // case still match.
            Dictionary<string, bool> previousCheckedStates = new Dictionary<string, bool>(
                splitEnableCheckboxes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Checked), StringComparer.OrdinalIgnoreCase);
            splitEnableCheckboxes.Clear();
            splitSourceDropdowns.Clear();
            // "None" is always index 0, which later fallbacks to SelectedIndex 0 rely on. vMix
            // titles follow input number order, and a null title becomes an empty string.
            List<string> vMixInputTitles = new List<string> { "None" };
            if (vMixInputs.Any()) { vMixInputTitles.AddRange(vMixInputs.OrderBy(i => i.Number).Select(i => i.Title ?? "")); }

            TableLayoutPanel fixedHeaderPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            // Header rows are the controls bar, the custom builder only while it is visible, and
            // the split grid last. The row styles added here match the children added at row 0,
            // the optional builder row, and currentRowInFixedHeader.
            fixedHeaderPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            if (customSplitBuilderPanel.Visible)
            {
                fixedHeaderPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            fixedHeaderPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            FlowLayoutPanel overallSplitControlsPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, Dock = DockStyle.Top, Margin = new Padding(2), Padding = Padding.Empty, WrapContents = false };
            selectAllSplitsCheckbox = new CheckBox { Text = "Enable All Splits", AutoSize = true, Margin = new Padding(5, 5, 10, 5) };
            mainToolTip.SetToolTip(selectAllSplitsCheckbox, "Enable all listed split screen inputs.");
            deselectAllSplitsCheckbox = new CheckBox { Text = "Disable All Splits", AutoSize = true, Margin = new Padding(5, 5, 10, 5) };
            mainToolTip.SetToolTip(deselectAllSplitsCheckbox, "Disable all listed split screen inputs.");
            addCustomSplitButton = new Button { Text = "Add Custom Split Source", AutoSize = true, Margin = new Padding(10, 2, 5, 2), BackColor = SystemColors.ControlLight };
            mainToolTip.SetToolTip(addCustomSplitButton, "Open/Close the builder to define a new custom split screen source.");
            // Both handlers act only when their box becomes checked, so unticking one by hand does
            // nothing. Each row checkbox they set raises its own handler, which calls
            // UpdateSelectAllCheckboxesState.
            selectAllSplitsCheckbox.CheckedChanged += (s, e) => { if (s is CheckBox cb && cb.Checked) { foreach (var cbx in splitEnableCheckboxes.Values) { cbx.Checked = true; } if (deselectAllSplitsCheckbox != null) deselectAllSplitsCheckbox.Checked = false; } };
            deselectAllSplitsCheckbox.CheckedChanged += (s, e) => { if (s is CheckBox cb && cb.Checked) { foreach (var cbx in splitEnableCheckboxes.Values) { cbx.Checked = false; } if (selectAllSplitsCheckbox != null) selectAllSplitsCheckbox.Checked = false; } };
            // Detaching before attaching leaves exactly one subscription of the handler on this
            // button.
            addCustomSplitButton.Click -= addCustomSplitButton_Click;
            addCustomSplitButton.Click += addCustomSplitButton_Click;
            overallSplitControlsPanel.Controls.Add(selectAllSplitsCheckbox);
            overallSplitControlsPanel.Controls.Add(deselectAllSplitsCheckbox);
            overallSplitControlsPanel.Controls.Add(addCustomSplitButton);
            fixedHeaderPanel.Controls.Add(overallSplitControlsPanel, 0, 0);

            int currentRowInFixedHeader = 1;
            if (customSplitBuilderPanel.Visible)
            {
                // The builder panel is reused across rebuilds and still belongs to the previous
                // header panel, so it is detached before being placed in the new header.
                if (customSplitBuilderPanel.Parent != null) { customSplitBuilderPanel.Parent.Controls.Remove(customSplitBuilderPanel); }
                fixedHeaderPanel.Controls.Add(customSplitBuilderPanel, 0, currentRowInFixedHeader++);
            }
            List<(string SplitKey, string DisplayName)> allSplitItems = new List<(string, string)>();
            // The j > i loop yields each unordered mic pair once. For example, micCount 3 gives
            // (1,2), (1,3) and (2,3), and in general n(n-1)/2 pairs. Suppressed default keys are
            // skipped here, but custom splits added below are not filtered.
            for (int i = 1; i <= micCount; i++) for (int j = i + 1; j <= micCount; j++) { string defaultSplitKey = string.Format(splitNameFormat, i, j); if (!suppressedDefaultSplitKeys.Contains(defaultSplitKey)) allSplitItems.Add((defaultSplitKey, $"Split Mics {i} & {j}")); }
            string fourMicSplitKey = "SplitScreen"; if (micCount >= 4 && !suppressedDefaultSplitKeys.Contains(fourMicSplitKey)) allSplitItems.Add((fourMicSplitKey, "SplitScreen (4+ Mics)"));
            foreach (var customSplitDef in customSplitDefinitions) { allSplitItems.Add((customSplitDef.SplitKey, customSplitDef.FriendlyName)); }
            // Ceiling division: 5 items in 2 columns gives (5+1)/2 = 3 rows. Math.Max keeps one
            // row when there are no items at all.
            int columnCount = 2; int totalSplitRows = (allSplitItems.Count + columnCount - 1) / columnCount;
            TableLayoutPanel scrollableSplitsTablePanel = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = columnCount,
                RowCount = Math.Max(1, totalSplitRows),
                Margin = Padding.Empty,
                Padding = new Padding(3)
            };
            for (int c = 0; c < columnCount; c++) scrollableSplitsTablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            for (int r = 0; r < Math.Max(1, totalSplitRows); r++) scrollableSplitsTablePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            for (int i = 0; i < allSplitItems.Count; i++)
            {
                var (splitKey, displayName) = allSplitItems[i];
                FlowLayoutPanel splitRowControlsPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(1), Padding = new Padding(0, 0, 0, 2), WrapContents = false };
                CheckBox enableCb = new CheckBox { AutoSize = true, Margin = new Padding(0, 7, 1, 0) };
                // Keys absent from the snapshot, such as new mic pairs or new custom splits, start
                // enabled.
                if (previousCheckedStates.TryGetValue(splitKey, out bool prevChecked)) enableCb.Checked = prevChecked; else enableCb.Checked = true;
                splitEnableCheckboxes[splitKey] = enableCb; enableCb.CheckedChanged += (s, e) => { UpdateSelectAllCheckboxesState(); }; mainToolTip.SetToolTip(enableCb, "Enable/Disable this specific split screen.");
                Label nameLabel = new Label { Text = displayName, AutoSize = true, MinimumSize = new Size(100, 0), TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(1, 7, 1, 0) };
                ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120, Height = 23, Margin = new Padding(1, 4, 3, 0) };
                comboBox.Items.AddRange(vMixInputTitles.ToArray());
                // The initial selection is set before the SelectedIndexChanged handler is
                // attached, so building the UI does not overwrite splitLastSelectedSource. A
                // remembered title that has vanished shows as "None", but the stored value stays.
                if (splitLastSelectedSource.TryGetValue(splitKey, out var lastSelection) && vMixInputTitles.Contains(lastSelection)) comboBox.SelectedItem = lastSelection; else comboBox.SelectedItem = "None";
                comboBox.SelectedIndexChanged += (s, e) => { if (s is ComboBox cb) { splitLastSelectedSource[splitKey] = cb.SelectedItem?.ToString() ?? "None"; } }; splitSourceDropdowns[splitKey] = comboBox; mainToolTip.SetToolTip(comboBox, $"Select the vMix input to use for '{displayName}'.");
                // The source is read from the dropdown at click time, and "None" or an empty title
                // is ignored.
                Button manualCutButton = new Button { Text = "Cut", Width = 35, Height = 25, Margin = new Padding(2, 3, 0, 0), BackColor = SystemColors.ControlLight }; manualCutButton.Click += (s, e) => { string? selectedSource = comboBox.SelectedItem?.ToString(); if (selectedSource != "None" && !string.IsNullOrEmpty(selectedSource)) { PerformManualCutAndStop(selectedSource); } }; mainToolTip.SetToolTip(manualCutButton, $"Manually cut to '{displayName}' in vMix (stops monitoring).");
                // The Tag carries the split key so one shared click handler can serve every row.
                Button removeButton = new Button { Text = "Del", Width = 35, Height = 25, Margin = new Padding(1, 3, 0, 0), BackColor = Color.LightCoral, Tag = splitKey };
                removeButton.Click -= RemoveSplitButton_Click; removeButton.Click += RemoveSplitButton_Click;
                mainToolTip.SetToolTip(removeButton, $"Remove custom split or hide default split: '{displayName}'.");
                splitRowControlsPanel.Controls.Add(enableCb); splitRowControlsPanel.Controls.Add(nameLabel); splitRowControlsPanel.Controls.Add(comboBox); splitRowControlsPanel.Controls.Add(manualCutButton); splitRowControlsPanel.Controls.Add(removeButton);
                // Items fill the grid row by row: i = 3 lands at row 1, column 1. With the row
                // count computed above, the bounds check should always pass, and the log records
                // the case where it does not.
                int rowIndex = i / columnCount; int colIndex = i % columnCount;
                if (rowIndex < scrollableSplitsTablePanel.RowCount && colIndex < scrollableSplitsTablePanel.ColumnCount)
                {
                    scrollableSplitsTablePanel.Controls.Add(splitRowControlsPanel, colIndex, rowIndex);
                }
                else
                {
                    LogStaticMessage($"Warn: Split UI bounds err '{splitKey}'. Row: {rowIndex}, Col: {colIndex}, MaxRow: {scrollableSplitsTablePanel.RowCount - 1}, MaxCol: {scrollableSplitsTablePanel.ColumnCount - 1}");
                }
            }
            fixedHeaderPanel.Controls.Add(scrollableSplitsTablePanel, 0, currentRowInFixedHeader);
            splitsRowsScrollPanel.Controls.Add(fixedHeaderPanel);
            splitsRowsScrollPanel.ResumeLayout(true);
            splitsRowsScrollPanel.PerformLayout();
            // Scrolls back to the header when the rebuilt content overflows the panel.
            if (splitsRowsScrollPanel.VerticalScroll.Visible)
            {
                splitsRowsScrollPanel.ScrollControlIntoView(fixedHeaderPanel);
            }
            // Row checkboxes were given their initial state before their handlers were attached,
            // so the two bulk checkboxes are synced once here.
            UpdateSelectAllCheckboxesState();
        }

        /// <summary>
        /// After confirmation, a matching custom definition (case-insensitive) is deleted.
        /// Otherwise the key is added to the suppressed set, so a custom key is never suppressed.
        /// The key is then dropped from all three per-split maps, so a later re-add starts enabled
        /// with "None" as its source, and the grid is rebuilt.
        /// </summary>
        private void RemoveSplitButton_Click(object? sender, EventArgs e)
        {
            if (sender is Button clickedButton && clickedButton.Tag is string splitKeyToRemove)
            {
                if (MessageBox.Show($"Are you sure you want to remove or hide the split '{splitKeyToRemove}'?\n(Custom splits are removed, default splits are hidden for the session).", "Confirm Action", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    var customSplitToRemove = customSplitDefinitions.FirstOrDefault(cs => cs.SplitKey.Equals(splitKeyToRemove, StringComparison.OrdinalIgnoreCase));
                    if (customSplitToRemove != null)
                    {
                        customSplitDefinitions.Remove(customSplitToRemove);
                        LogStaticMessage($"Custom split definition removed: {splitKeyToRemove}");
                    }
                    else if (!suppressedDefaultSplitKeys.Contains(splitKeyToRemove))
                    {
                        suppressedDefaultSplitKeys.Add(splitKeyToRemove);
                        LogStaticMessage($"Default split '{splitKeyToRemove}' will be hidden.");
                    }
                    if (splitEnableCheckboxes.ContainsKey(splitKeyToRemove)) splitEnableCheckboxes.Remove(splitKeyToRemove);
                    if (splitSourceDropdowns.ContainsKey(splitKeyToRemove)) splitSourceDropdowns.Remove(splitKeyToRemove);
                    if (splitLastSelectedSource.ContainsKey(splitKeyToRemove)) splitLastSelectedSource.Remove(splitKeyToRemove);
                    BuildSplitScreenUI();
                }
            }
        }

        /// <summary>
        /// With a valid index, micCamSelections is first padded with ("None","None","None") or
        /// trimmed from the end to match micRows.Count, and then only that entry is refreshed. Any
        /// other index, including the default -1, rebuilds the whole list from the rows. Each tuple
        /// holds mic name, camera name and parent camera.
        /// </summary>
        private void UpdateMicCamSelections(int specificIndex = -1)
        {
            if (specificIndex >= 0 && specificIndex < micRows.Count)
            {
                if (micCamSelections.Count < micRows.Count) { while (micCamSelections.Count < micRows.Count) { micCamSelections.Add(("None", "None", "None")); } }
                else if (micCamSelections.Count > micRows.Count && micCamSelections.Count > 0) { while (micCamSelections.Count > micRows.Count) { micCamSelections.RemoveAt(micCamSelections.Count - 1); } }
                // After the resize, specificIndex is below micCamSelections.Count, so the logging
                // branch is reached only if that count check fails.
                if (specificIndex < micCamSelections.Count) { var row = micRows[specificIndex]; micCamSelections[specificIndex] = (row.MicCombo.SelectedItem?.ToString() ?? "None", row.CamCombo.SelectedItem?.ToString() ?? "None", row.GetSelectedParentCamera()); }
                else { LogStaticMessage($"UpdateMicCamSelections: specificIndex {specificIndex} out of bounds after list adjustment. micRows: {micRows.Count}, micCamSelections: {micCamSelections.Count}"); }
            }
            else { this.micCamSelections = micRows.Select(row => { return (row.MicCombo.SelectedItem?.ToString() ?? "None", row.CamCombo.SelectedItem?.ToString() ?? "None", row.GetSelectedParentCamera()); }).ToList(); }
        }

        /// <summary>
        /// Builds a settings snapshot. Base thresholds come from the learning panel and current
        /// thresholds from the detector, so both are saved.
        /// </summary>
        private AppConfig GetCurrentAppConfig()
        {
            var currentBasicThresholds = dialogueDetector.GetCurrentBasicThresholds();
            var baseThresholds = advancedLearningPanel.GetThresholds();
            var advParams = advancedLearningPanel.GetAdvancedParameters();
            int reactionWindowToSave, reactionMinOnAirToSave;
            // With auto-learning on, the reaction values saved are the detector's current ones;
            // otherwise they are the values entered in the panel.
            if (advancedLearningPanel.EnableAutoLearningCheckbox.Checked)
            {
                reactionWindowToSave = dialogueDetector.GetCurrentReactionTimeWindowMs();
                reactionMinOnAirToSave = dialogueDetector.GetCurrentReactionMinOnAirFactorPercent();
            }
            else
            {
                reactionWindowToSave = advancedLearningPanel.GetReactionTimeWindowMs();
                reactionMinOnAirToSave = advancedLearningPanel.GetReactionMinOnAirFactorPercent();
            }
            // Dictionaries and lists are copied into new collections, so the config does not share
            // the form's collection instances. EnabledSplits holds only keys that currently have a
            // row, and ShowIntroSplash falls back to true when the menu item is null.
            return new AppConfig
            {
                VmixApiIp = vMixApiIpTextBox.Text, VmixApiPort = vMixApiPortTextBox.Text, Threshold = thresholdUpDown.Value, MinOnAirTime = (int)minOnAirUpDown.Value, MicCount = micCount,
                DialogueDetectorEnabled = dialogueDetectorEnableCheckbox.Checked, DialogueSensitivity = dialogueDetectorTrackBar.Value,
                AutoLearningEnabled = advancedLearningPanel.EnableAutoLearningCheckbox.Checked, UseAdvancedDialogueSettings = advancedLearningPanel.AdvancedSettingsCheckbox.Checked,
                LearningInfluence = advancedLearningPanel.LearningInfluenceSlider.Value,
                BaseDialogueWindowSizeSec = baseThresholds.windowSize.TotalSeconds, BaseDialogueTotalActivity = baseThresholds.totalActivityPercent, BaseDialogueIndividualContribution = baseThresholds.individualContributionPercent, BaseDialogueMultiSpeaker = baseThresholds.multiSpeakerPercent,
                AdvancedDbVariance = advParams.dbVariance, AdvancedOverlapTolerance = advParams.overlapTolerance, AdvancedReactionSensitivity = advParams.reactionSensitivity,
                ReactionTimeWindowMs = reactionWindowToSave, ReactionMinOnAirFactorPercent = reactionMinOnAirToSave,
                CurrentDialogueWindowSizeSec = currentBasicThresholds.windowSize.TotalSeconds, CurrentDialogueTotalActivity = currentBasicThresholds.totalActivityPercent, CurrentDialogueIndividualContribution = currentBasicThresholds.individualContributionPercent, CurrentDialogueMultiSpeaker = currentBasicThresholds.multiSpeakerPercent,
                WideShotInputName = this.wideShotCameraTitle,
                PtzMoveDelayMs = this.ptzMoveDelayMs,
                UseWideShotFeature = this.useWideShotFeature,
                EnabledSplits = splitEnableCheckboxes.ToDictionary(pair => pair.Key, pair => pair.Value.Checked, StringComparer.OrdinalIgnoreCase),
                SplitSourceSelections = new Dictionary<string, string>(splitLastSelectedSource, StringComparer.OrdinalIgnoreCase),
                ShowIntroSplash = showSplashMenuItem?.Checked ?? true,
                MicCamAssignments = micRows.Select(row => new MicCamAssignment { MicName = row.MicCombo.SelectedItem?.ToString() ?? "None", CamName = row.CamCombo.SelectedItem?.ToString() ?? "None", ParentCamName = row.GetSelectedParentCamera() }).ToList(),
                CustomSplits = new List<CustomSplitDefinition>(this.customSplitDefinitions),
                SuppressedDefaultSplitKeys = new List<string>(this.suppressedDefaultSplitKeys)
            };
        }

        /// <summary>
        /// Reapplies the in-memory splitLastSelectedSource to existing dropdowns and falls back to
        /// the first item ("None" for rows built above). Unlike ApplyLoadedSplitSelections, it does
        /// not write the fallback back into the map itself.
        /// </summary>
        private void ApplyLoadedSplitSelectionsFromConfig()
        {
            foreach (var kvp in splitSourceDropdowns)
            {
                if (splitLastSelectedSource.TryGetValue(kvp.Key, out var lastSelection) && kvp.Value.Items.Contains(lastSelection))
                    kvp.Value.SelectedItem = lastSelection;
                else if (kvp.Value.Items.Count > 0)
                    kvp.Value.SelectedIndex = 0;
            }
            UpdateSelectAllCheckboxesState();
        }

        /// <summary>
        /// Enabled flags apply only to keys that already have a checkbox, and unknown keys in the
        /// config are ignored. Each change raises the row handler and resyncs the bulk checkboxes.
        /// </summary>
        private void ApplyLoadedSplitSelections(AppConfig config)
        {
            if (config.EnabledSplits != null)
            {
                foreach (var kvp in config.EnabledSplits)
                {
                    if (splitEnableCheckboxes.TryGetValue(kvp.Key, out var checkbox))
                    {
                        checkbox.Checked = kvp.Value;
                    }
                }
            }
            if (config.SplitSourceSelections != null)
            {
                // The map is replaced wholesale with a case-insensitive copy, so selections for
                // keys missing from the config are lost.
                splitLastSelectedSource = new Dictionary<string, string>(config.SplitSourceSelections, StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in splitSourceDropdowns)
                {
                    if (splitLastSelectedSource.TryGetValue(kvp.Key, out var lastSelection) && kvp.Value.Items.Contains(lastSelection))
                    {
                        kvp.Value.SelectedItem = lastSelection;
                    }
                    else if (kvp.Value.Items.Count > 0)
                    {
                        kvp.Value.SelectedIndex = 0;
                        // Writing the fallback back keeps the stored map consistent with what the
                        // dropdown now shows.
                        splitLastSelectedSource[kvp.Key] = kvp.Value.SelectedItem?.ToString() ?? "None";
                    }
                }
            }
            UpdateSelectAllCheckboxesState();
        }

        /// <summary>
        /// Applies saved mic/camera assignments by position. A null list only resyncs
        /// micCamSelections from the current rows.
        /// </summary>
        private void ApplyLoadedMicCamAssignments(List<MicCamAssignment> loadedAssignments)
        {
            if (loadedAssignments == null)
            {
                 UpdateMicCamSelections();
                return;
            }
            // Only the overlapping rows are applied: for example, 4 rows and 3 saved assignments
            // update rows 0 to 2 and leave row 3 unchanged. The warning is skipped when the saved
            // list is empty.
            int commonRowCount = Math.Min(micRows.Count, loadedAssignments.Count);
            if (micRows.Count != loadedAssignments.Count && loadedAssignments.Any())
            {
                LogStaticMessage($"Warning: Mismatch MicCount ({micRows.Count}) vs loaded assignments ({loadedAssignments.Count}). Applying {commonRowCount} common rows.");
            }
            for (int i = 0; i < commonRowCount; i++)
            {
                MicCamAssignment assignment = loadedAssignments[i];
                MicRow row = micRows[i];
                // Names no longer offered by a combo fall back to its first item instead of
                // leaving the old selection.
                if (row.MicCombo.Items.Contains(assignment.MicName)) row.MicCombo.SelectedItem = assignment.MicName; else if (row.MicCombo.Items.Count > 0) row.MicCombo.SelectedIndex = 0;
                if (row.CamCombo.Items.Contains(assignment.CamName)) row.CamCombo.SelectedItem = assignment.CamName; else if (row.CamCombo.Items.Count > 0) row.CamCombo.SelectedIndex = 0;
                row.SetSelectedParentCamera(assignment.ParentCamName);
            }
            // A full resync, because selections may have changed on every applied row.
            UpdateMicCamSelections();
        }

        /// <summary>
        /// Keeps the two bulk checkboxes consistent with the rows. "Enable All" is ticked only when
        /// every row is enabled, and "Disable All" only when none is. With 3 of 5 enabled, both end
        /// up unticked. With no rows, it returns early and leaves both unchanged.
        /// </summary>
        private void UpdateSelectAllCheckboxesState()
        {
            if (selectAllSplitsCheckbox == null || deselectAllSplitsCheckbox == null || !splitEnableCheckboxes.Any()) return;
            int totalCheckboxes = splitEnableCheckboxes.Count;
            int checkedCount = splitEnableCheckboxes.Values.Count(x => x.Checked);
            bool shouldSelectAllBeChecked = (checkedCount == totalCheckboxes && totalCheckboxes > 0);
            bool shouldDeselectAllBeChecked = (checkedCount == 0 && totalCheckboxes > 0);
            // Comparing before assigning avoids raising CheckedChanged when nothing changes.
            // Setting a bulk box to true runs its handler, which sets every row to the value it
            // already has.
            if (selectAllSplitsCheckbox.Checked != shouldSelectAllBeChecked) selectAllSplitsCheckbox.Checked = shouldSelectAllBeChecked;
            if (deselectAllSplitsCheckbox.Checked != shouldDeselectAllBeChecked) deselectAllSplitsCheckbox.Checked = shouldDeselectAllBeChecked;
        }
    }
}
