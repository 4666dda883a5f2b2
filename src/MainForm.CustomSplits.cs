/*
 * Builds and saves user-defined custom splits, and handles licensing, splash-preference saving,
 * adding mics and form disposal. The builder shows a row of mic selector Panels, each holding a
 * combo box and a remove button, with "+" labels between them. Each Panel is tracked both in
 * customSplitMicsFlowLayout.Controls and in currentCustomSplitMicSelectorPanels. Every add, remove
 * or rebuild of selectors ends by refreshing the add and remove button states. Saving validates
 * the selections, builds a key from the sorted mic numbers, stores a CustomSplitDefinition and the
 * chosen vMix input title, then hides the builder and rebuilds the split UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Custom Split UI and Logic

        /// <summary>
        /// Refills the vMix input combo with "None" first, then each input's title in ascending
        /// Number order, with null titles shown as empty strings. Every call resets the selection
        /// to "None", so an earlier choice is lost. saveNewCustomSplitButton_Click treats "None" as
        /// no input chosen.
        /// </summary>
        private void PopulateCustomSplitVmixInputComboBox()
        {
            customSplitVmixInputComboBox.Items.Clear();
            customSplitVmixInputComboBox.Items.Add("None"); // Always have "None" as first option

            if (vMixInputs.Any())
            {
                var sortedInputs = vMixInputs.OrderBy(i => i.Number).ToArray(); // Sort by number
                foreach (var input in sortedInputs)
                {
                    customSplitVmixInputComboBox.Items.Add(input.Title ?? "");
                }
            }
            if (customSplitVmixInputComboBox.Items.Count > 0) {
                customSplitVmixInputComboBox.SelectedIndex = 0; // Default to "None"
            }
        }

        /// <summary>
        /// Appends one selector: a Panel wrapping a FlowLayoutPanel that holds a mic combo and a
        /// remove button. It does nothing once the count of direct child Panels reaches the smaller
        /// of micCount and MAX_MICS_IN_CUSTOM_SPLIT. The "+" labels are Labels, so they are not
        /// counted.
        /// </summary>
        private void AddMicSelectorToCustomSplitBuilder(int? preselectMicNumber = null)
        {
            int existingMicSelectors = customSplitMicsFlowLayout.Controls.OfType<Panel>().Count();
            if (existingMicSelectors >= Math.Min(micCount, MAX_MICS_IN_CUSTOM_SPLIT)) return; 

            var micSelectorPanel = new Panel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0, 0, 2, 0) };
            var innerFlowLayout = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty };

            // Every selector except the first is preceded by a "+" label, so three selectors read
            // "1 + 2 + 3".
            if (existingMicSelectors > 0) {
                var plusLabel = new Label { Text = "+", AutoSize = true, Margin = new Padding(0, 6, 2, 0), ForeColor = SystemColors.GrayText };
                customSplitMicsFlowLayout.Controls.Add(plusLabel);
            }

            var newMicComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 50, Margin = new Padding(0, 3, 1, 0) };
            // Items are the strings "1" to micCount, so selections are matched and parsed as text
            // throughout this file.
            for (int i = 1; i <= micCount; i++) newMicComboBox.Items.Add(i.ToString());

            if (preselectMicNumber.HasValue && newMicComboBox.Items.Contains(preselectMicNumber.Value.ToString()))
                newMicComboBox.SelectedItem = preselectMicNumber.Value.ToString();
            else if (newMicComboBox.Items.Count > 0) {
                // Without a valid preselect, the lowest mic number not already chosen by an
                // existing selector is picked. Example: existing selectors hold 1 and 3 with
                // micCount 4, so usedMics is [1,3], 1 is skipped and "2" is selected. If every
                // number is taken, it falls back to the index given by the existing selector
                // count, capped at the last item.
                int defaultSelection = 1;
                // Walks each selector Panel to its first inner FlowLayoutPanel and first ComboBox.
                // Unselected or non-numeric entries are dropped. The new panel is not in the
                // layout yet, so it is excluded.
                var usedMics = customSplitMicsFlowLayout.Controls.OfType<Panel>().Select(p => p.Controls.OfType<FlowLayoutPanel>().FirstOrDefault()?.Controls.OfType<ComboBox>().FirstOrDefault()?.SelectedItem?.ToString())
                                         .Where(s => s != null && int.TryParse(s, out _)).Select(s => int.Parse(s!)).ToList();
                while (defaultSelection <= micCount && usedMics.Contains(defaultSelection)) defaultSelection++;
                if (defaultSelection <= micCount && newMicComboBox.Items.Contains(defaultSelection.ToString())) newMicComboBox.SelectedItem = defaultSelection.ToString();
                else newMicComboBox.SelectedIndex = Math.Min(existingMicSelectors, newMicComboBox.Items.Count -1) ; 
            }
            
            // Tag points back to the selector Panel so RemoveMicSelectorFromBuilder_Click knows
            // which selector to take out.
            var removeMicButton = new System.Windows.Forms.Button
            {
                Text = "✕", FlatStyle = FlatStyle.Popup, Width = 22, Height = 22, Margin = new Padding(0,2,0,0),
                Tag = micSelectorPanel, ForeColor = System.Drawing.Color.DarkRed, Font = new System.Drawing.Font("Segoe UI", 7.0f)
            };
            removeMicButton.FlatAppearance.BorderSize = 0; 
            removeMicButton.Click += new EventHandler(RemoveMicSelectorFromBuilder_Click); // Add event handler for removal
            removeMicButton.Disposed += (s, e) => removeMicButton.Font.Dispose(); // The button's own font goes with it

            innerFlowLayout.Controls.Add(newMicComboBox);
            innerFlowLayout.Controls.Add(removeMicButton);
            micSelectorPanel.Controls.Add(innerFlowLayout);
            customSplitMicsFlowLayout.Controls.Add(micSelectorPanel);
            // currentCustomSplitMicSelectorPanels mirrors the Panels in the flow layout. The
            // remove, rebuild and save code read this list, so both must change together.
            currentCustomSplitMicSelectorPanels.Add(micSelectorPanel);

            UpdateRemoveMicSelectorButtonsState();
            UpdateAddMicToSplitLayoutButtonState();
        }

        /// <summary>
        /// Removes the clicked button's selector Panel and the "+" label that joined it to its
        /// neighbour. The panel's index is found by reference among the layout's controls.
        /// </summary>
        private void RemoveMicSelectorFromBuilder_Click(object? sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.Button btn && btn.Tag is Panel panelToRemove)
            {
                int panelIndex = -1;
                for(int i=0; i < customSplitMicsFlowLayout.Controls.Count; i++){
                    if (customSplitMicsFlowLayout.Controls[i] == panelToRemove) { panelIndex = i; break; }
                }

                if (panelIndex!= -1) {
                    customSplitMicsFlowLayout.Controls.RemoveAt(panelIndex);
                    currentCustomSplitMicSelectorPanels.Remove(panelToRemove);
                    // Disposed once this click, raised by a button inside the panel, is done.
                    BeginInvoke(new Action(panelToRemove.Dispose));

                    // Remove preceding '+' label if it's not the first selector
                    if (panelIndex > 0 && (panelIndex -1) < customSplitMicsFlowLayout.Controls.Count) {
                        // After RemoveAt(panelIndex), the control at panelIndex-1 is the label
                        // that sat before the removed panel. Example: [P1,+,P2,+,P3] with P2
                        // removed at index 2 becomes [P1,+,+,P3], and index 1 is then dropped,
                        // giving [P1,+,P3]. Removing P1 at index 0 leaves a leading "+", which the
                        // else branch drops.
                        if(customSplitMicsFlowLayout.Controls[panelIndex-1] is Label plusLabel && plusLabel.Text == "+")
                            customSplitMicsFlowLayout.Controls.RemoveAt(panelIndex-1);
                    } else if (customSplitMicsFlowLayout.Controls.Count > 0 && customSplitMicsFlowLayout.Controls[0] is Label leftOverPlusLabel && leftOverPlusLabel.Text == "+") {
                         // This case handles if the first selector was removed
                         customSplitMicsFlowLayout.Controls.RemoveAt(0); // Remove the '+' that might have become first
                    }
                }
                // These refreshes run even if the panel was not found in the layout.
                UpdateRemoveMicSelectorButtonsState();
                UpdateAddMicToSplitLayoutButtonState();
            }
        }
        /// <summary>
        /// Every remove button is enabled only while more than two selectors exist, so the buttons
        /// cannot take the builder below two. Each remove button is found by its "✕" text.
        /// </summary>
        private void UpdateRemoveMicSelectorButtonsState() {
            bool canRemove = currentCustomSplitMicSelectorPanels.Count > 2; // At least two selectors must remain
            foreach(var panel in currentCustomSplitMicSelectorPanels) {
                var innerFlow = panel.Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
                var removeButton = innerFlow?.Controls.OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text == "✕");
                if(removeButton != null) removeButton.Enabled = canRemove;
            }
        }
        /// <summary>
        /// Rebuilds every selector, keeping earlier picks where they still fit; addMicButton_Click
        /// calls it after micCount changes. The rebuild happens only while the builder is visible,
        /// and unselected combos are recorded as -1.
        /// </summary>
        private void UpdateCustomSplitMicSelectorOptions()
        {
            if (customSplitBuilderPanel.Visible)
            {
                var currentMicSelections = new System.Collections.Generic.List<int>();
                foreach(Panel comboPanel in currentCustomSplitMicSelectorPanels)
                {
                    var innerFlow = comboPanel.Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
                    var combo = innerFlow?.Controls.OfType<ComboBox>().FirstOrDefault();
                    if(combo?.SelectedItem != null && int.TryParse(combo.SelectedItem.ToString(), out int val)) {
                         currentMicSelections.Add(val);
                    } else { currentMicSelections.Add(-1); }
                }

                customSplitMicsFlowLayout.SuspendLayout();
                // Controls.Clear does not dispose the removed controls, so each one is disposed
                // first.
                foreach (Control oldSelectorControl in customSplitMicsFlowLayout.Controls.Cast<Control>().ToList()) oldSelectorControl.Dispose();
                customSplitMicsFlowLayout.Controls.Clear(); 
                currentCustomSplitMicSelectorPanels.Clear();
                
                // The new count is at least two but capped by min(micCount,
                // MAX_MICS_IN_CUSTOM_SPLIT). A pick outside 1..micCount gets no preselect and
                // takes the lowest unused number. Example: picks [2,5] with micCount 4 become "2"
                // then "1".
                int newCount = Math.Max(2, currentMicSelections.Count);
                newCount = Math.Min(newCount, Math.Min(micCount, MAX_MICS_IN_CUSTOM_SPLIT));
                // Try to preserve existing selections
                for (int i = 0; i < newCount; i++) {
                    int? preselect = (i < currentMicSelections.Count && currentMicSelections[i] > 0 && currentMicSelections[i] <= micCount) ? currentMicSelections[i] : (int?)null;
                    AddMicSelectorToCustomSplitBuilder(preselect); 
                }
                customSplitMicsFlowLayout.ResumeLayout(true);
            }
            // Button states are refreshed even when the builder is hidden.
            UpdateAddMicToSplitLayoutButtonState();
            UpdateRemoveMicSelectorButtonsState();
        }
        /// <summary>
        /// Uses the same limit that AddMicSelectorToCustomSplitBuilder enforces, so the add button
        /// is disabled exactly when an add would be ignored.
        /// </summary>
        private void UpdateAddMicToSplitLayoutButtonState() {
            int currentSelectors = customSplitMicsFlowLayout.Controls.OfType<Panel>().Count();
            addMicToCustomSplitLayoutButton.Enabled = currentSelectors < Math.Min(micCount, MAX_MICS_IN_CUSTOM_SPLIT);
        }
        private void addMicToCustomSplitLayoutButton_Click(object? sender, EventArgs e) {
            AddMicSelectorToCustomSplitBuilder(); 
            UpdateAddMicToSplitLayoutButtonState();
            UpdateRemoveMicSelectorButtonsState();
        }

        /// <summary>
        /// Checks run in order: every combo has a numeric pick, there are at least two, all are
        /// unique, a vMix input other than "None" is chosen, and the key is new. The first failure
        /// shows a warning and returns without changing anything.
        /// </summary>
        private void saveNewCustomSplitButton_Click(object? sender, EventArgs e)
        {
            var micNumbers = new System.Collections.Generic.List<int>();
            var selectedMicNumbersSet = new System.Collections.Generic.HashSet<int>();

            foreach (Panel comboPanel in currentCustomSplitMicSelectorPanels)
            {
                var innerFlow = comboPanel.Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
                var combo = innerFlow?.Controls.OfType<ComboBox>().FirstOrDefault();

                if (combo?.SelectedItem == null || !int.TryParse(combo.SelectedItem.ToString(), out int micNum)) {
                     MessageBox.Show("Please select a valid mic number for all mic selectors.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                micNumbers.Add(micNum); selectedMicNumbersSet.Add(micNum);
            }

            if (micNumbers.Count < 2) {
                 MessageBox.Show("A custom split must involve at least two microphones.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;}
            if (micNumbers.Count != selectedMicNumbersSet.Count) {
                 MessageBox.Show("Each selected microphone number in a custom split must be unique.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;}

            string selectedVmixInputDisplay = customSplitVmixInputComboBox.SelectedItem?.ToString() ?? "None"; 
            if (selectedVmixInputDisplay == "None") {
                 MessageBox.Show("Please select a vMix Input for this custom split.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;}
            
            // Sorting makes the key independent of selector order. Picking mics 3 then 1 gives
            // [1,3] and the key "Custom_1_3".
            micNumbers.Sort(); // Sort for consistent SplitKey
            string splitKey = "Custom_" + string.Join("_", micNumbers);

            // The key is checked case-insensitively against existing custom definitions and also
            // against the keys of splitEnableCheckboxes.
            if (customSplitDefinitions.Any(csd => csd.SplitKey.Equals(splitKey, StringComparison.OrdinalIgnoreCase)) || splitEnableCheckboxes.ContainsKey(splitKey)) {
                 MessageBox.Show("A split definition with these exact microphone numbers already exists.", "Duplicate Split", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;}

            string friendlyName = customSplitFriendlyNameTextBox.Text.Trim();
            // With an empty or whitespace-only name box, mics [1,3] get the name "Custom: Mics 1,
            // 3".
            if (string.IsNullOrEmpty(friendlyName)) friendlyName = $"Custom: Mics {string.Join(", ", micNumbers)}";
            
            var newDefinition = new CustomSplitDefinition
            {
                SplitKey = splitKey, FriendlyName = friendlyName, MicNumbers = new System.Collections.Generic.List<int>(micNumbers) 
            };
            customSplitDefinitions.Add(newDefinition);
            // Stores the chosen input's display text, which is its title, as the last selected
            // source for the new split key.
            splitLastSelectedSource[splitKey] = selectedVmixInputDisplay;

            LogStaticMessage($"Custom split '{friendlyName}' (Key: {splitKey}) created for mics {string.Join(", ", micNumbers)} using vMix input '{selectedVmixInputDisplay}'.");
            // Hiding the builder before BuildSplitScreenUI lets the rebuilt split UI include the
            // new definition.
            customSplitBuilderPanel.Visible = false;
            BuildSplitScreenUI();
            SetStatusSuccess($"Custom split '{friendlyName}' added.");
        }
        /// <summary>
        /// Discards the builder by hiding it without saving, then rebuilds the split UI.
        /// </summary>
        private void cancelNewCustomSplitButton_Click(object? sender, EventArgs e) { 
             customSplitBuilderPanel.Visible = false; 
             BuildSplitScreenUI();
        }
        #endregion

        /// <summary>
        /// Stops monitoring if it is running and disables the start button, so monitoring cannot be
        /// restarted from it.
        /// </summary>
        private void DisableKeyFeatures()
        {
             LogStaticMessage("[MainForm] Disabling key features due to deactivation.");
             if (isMonitoring) { StopMonitoring(); }
             startButton.Enabled = false; 
             SetStatusError("License Deactivated. Functionality Limited.");
        }
        
        /// <summary>
        /// Writes the whole current config, not only the splash setting, to lastConfigPath. It also
        /// writes to configPath when that file exists and its full path differs,
        /// case-insensitively, from both the default and last paths. A failure is only logged, and
        /// an exception in the first save skips the second.
        /// </summary>
        private void SaveCurrentConfigToShowSplashPreference()
        {
            AppConfig currentConfig = GetCurrentAppConfig(); 
            try
            {
                SaveConfigData(currentConfig, lastConfigPath); 
                LogStaticMessage($"Splash preference saved to '{Path.GetFileName(lastConfigPath)}'.");

                 if (!string.IsNullOrEmpty(configPath) && 
                    !Path.GetFullPath(configPath).Equals(Path.GetFullPath(defaultConfigPath), StringComparison.OrdinalIgnoreCase) &&
                    !Path.GetFullPath(configPath).Equals(Path.GetFullPath(lastConfigPath), StringComparison.OrdinalIgnoreCase) && 
                    File.Exists(configPath))
                 {
                      SaveConfigData(currentConfig, configPath); 
                      LogStaticMessage($"Splash preference also saved to currently loaded config: '{Path.GetFileName(configPath)}'.");
                 }
            }
            catch (Exception ex) { LogStaticMessage($"Error saving splash preference: {ex.Message}"); }
        }

        /// <summary>
        /// Both checkbox handlers are empty, so wiring them to an event has no effect.
        /// </summary>
        private void selectAllSplitsCheckbox_CheckedChanged_Handler(object? sender, EventArgs e) { }
        private void deselectAllSplitsCheckbox_CheckedChanged_Handler(object? sender, EventArgs e) { }

        /// <summary>
        /// Refused while monitoring. A reported deactivation disables key features and closes the
        /// main form. An OK result re-enables the dialogue detector and advanced learning, then
        /// re-applies restrictions for the current license status.
        /// </summary>
        private void licenseManagementMenuItem_Click(object? sender, EventArgs e) {
            if (isMonitoring) { MessageBox.Show("Please stop monitoring before managing the license.", "Action Required", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (var form = new ActivationForm()) {
                var result = form.ShowDialog(this);
                if (form.DeactivatedSuccessfully) {
                    DisableKeyFeatures();
                    MessageBox.Show("Deactivation successful. Please restart the application.", "Deactivated", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.Close();
                } else if (result == DialogResult.OK) { // Successfully activated with a key
                     LogStaticMessage("Re-evaluating license state after activation form closed.");
                     Action updateActivationState = () => {
                        dialogueDetectorEnableCheckbox.Enabled = true;
                        advancedLearningPanel.Enabled = true; 
                        if(LicenseManager.CurrentStatus == LicenseStatus.Unactivated) RestrictFeaturesForUnactivated();
                        else if (LicenseManager.CurrentStatus == LicenseStatus.Lite) RestrictFeaturesForLite();
                        UpdateControlButtonStates();
                     };
                     // When called off the UI thread, the updates are posted with BeginInvoke
                     // because the controls must be changed on the thread that created them.
                     if (this.InvokeRequired) this.BeginInvoke(updateActivationState);
                     else updateActivationState();
                }
            }
        }

        /// <summary>
        /// Ignored while monitoring. Lite is capped at 3 mics and every tier at 24. After the
        /// increment, the mic rows, split UI and custom-split selectors are rebuilt in that order,
        /// and Lite restrictions are re-applied to the new controls.
        /// </summary>
        private void addMicButton_Click(object sender, EventArgs e) {
            if (isMonitoring) return;
            if (LicenseManager.CurrentStatus == LicenseStatus.Lite && micCount >= 3) {
                MessageBox.Show("The Lite version is limited to 3 microphones. Please upgrade to Standard to add more.", "Upgrade Required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (micCount >= 24) { MessageBox.Show("The maximum number of microphones (24) has been reached.", "Limit Reached", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            micCount++;
            BuildMicRows(micCount);
            BuildSplitScreenUI(); 
            UpdateCustomSplitMicSelectorOptions();
            if (LicenseManager.CurrentStatus == LicenseStatus.Lite) RestrictFeaturesForLite(); 
            UpdateControlButtonStates();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that holds the form's non-visual components before the base
            // form disposes itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
