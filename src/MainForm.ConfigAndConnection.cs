/*
 * Connects the form to the vMix HTTP API, saves and restores its settings as indented JSON, and
 * starts and stops monitoring. It also picks a fallback camera when the switching logic has no
 * clear choice. Connecting reads the input list from the /api XML into vMixInputs, rebuilds the
 * mic rows and split UI, and starts monitorTimer. Disconnecting or closing the form writes the
 * current state to the last-config path. Most editing handlers return early while isMonitoring is
 * set, and UpdateControlButtonStates disables the matching controls during a run. Dialogue
 * detector settings go from the advanced panel into dialogueDetector, or from the detector back
 * into the panel, depending on which mode is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Picks a camera title when no other rule has chosen one. It tries, in order, the reacting
        /// speaker's camera, the loudest of several significant participants, the loudest active
        /// mic, and finally lastActiveCamera. Any candidate whose camera is empty or "None" is
        /// skipped. Example: A is at -20 dB on Cam1 and B is at -12 dB on Cam2, both are
        /// significant and there is no reaction, so the second step returns Cam2.
        /// </summary>
        private string GetFallbackInput(List<(string MicName, string CameraTitle, double DbLevel)> activeMicsWithDb, DialogueMetrics metrics)
        {
            // PRIORITY 1: If DialogueDetector identified a QuickReaction and named a specific reactingSpeaker...
            if (metrics.IsQuickReaction && !string.IsNullOrEmpty(metrics.ReactingSpeaker))
            {
                // activeMicsWithDb holds value tuples, so FirstOrDefault with no match gives a
                // default tuple whose CameraTitle is null, not a null entry. The null check on the
                // next line covers that case.
                var reactingSpeakerMic = activeMicsWithDb.FirstOrDefault(m => m.MicName.Equals(metrics.ReactingSpeaker, StringComparison.OrdinalIgnoreCase));
                if (reactingSpeakerMic.CameraTitle != null && reactingSpeakerMic.CameraTitle != "None")
                {
                    LogStaticMessage($"[Fallback] Using reacting speaker '{metrics.ReactingSpeaker}' camera '{reactingSpeakerMic.CameraTitle}' from active DB list due to reaction.");
                    return reactingSpeakerMic.CameraTitle;
                }

                // The reacting speaker may be assigned to a row without being in the active list.
                // The mic rows are therefore searched by their selected mic name, ignoring case.
                var micRowForSpeaker = micRows.FirstOrDefault(r => r.MicCombo.SelectedItem?.ToString()?.Equals(metrics.ReactingSpeaker, StringComparison.OrdinalIgnoreCase) == true);
                if (micRowForSpeaker != null)
                {
                    string camForReactingSpeaker = micRowForSpeaker.CamCombo.SelectedItem?.ToString();
                    if (!string.IsNullOrEmpty(camForReactingSpeaker) && camForReactingSpeaker != "None")
                    {
                        LogStaticMessage($"[Fallback] Using reacting speaker '{metrics.ReactingSpeaker}' camera '{camForReactingSpeaker}' from micRows due to reaction (not in active DB list).");
                        return camForReactingSpeaker;
                    }
                }
            }

            // PRIORITY 2: Multiple significant participants, no split decided
            if (metrics.SignificantParticipants.Count > 1 && activeMicsWithDb.Any())
            {
                // If no significant participant is in the active list, this is again a default
                // tuple with a null CameraTitle, and the check below rejects it.
                var loudestSignificant = activeMicsWithDb
                    .Where(m => metrics.SignificantParticipants.Contains(m.MicName))
                    .OrderByDescending(m => m.DbLevel)
                    .FirstOrDefault();
                if (loudestSignificant.CameraTitle != null && !string.IsNullOrEmpty(loudestSignificant.CameraTitle) && loudestSignificant.CameraTitle != "None")
                {
                    LogStaticMessage($"[Fallback] Multiple significant participants, no split. Using loudest significant '{loudestSignificant.MicName}' camera '{loudestSignificant.CameraTitle}'.");
                    return loudestSignificant.CameraTitle;
                }
            }

            // PRIORITY 3: Loudest active mic fallback
            if (activeMicsWithDb != null && activeMicsWithDb.Any())
            {
                // First runs only after Any() returned true, so it never sees an empty list. On
                // equal DbLevel values the earlier list entry wins, because OrderByDescending is
                // stable.
                var loudestOverall = activeMicsWithDb.OrderByDescending(m => m.DbLevel).First();
                if (!string.IsNullOrEmpty(loudestOverall.CameraTitle) && loudestOverall.CameraTitle != "None")
                {
                    LogStaticMessage($"[Fallback] Using loudest active mic '{loudestOverall.MicName}' camera '{loudestOverall.CameraTitle}'.");
                    return loudestOverall.CameraTitle;
                }
            }

            // Returns an empty string, not null, when no camera has been recorded as live yet.
            LogStaticMessage("[Fallback] No other suitable input. Using last active camera '" + (lastActiveCamera ?? string.Empty) + "'.");
            return lastActiveCamera ?? string.Empty;
        }

        /// <summary>
        /// Finds the first mic row whose selected camera matches cameraTitle, ignoring case. It
        /// returns the number parsed from the last space-separated word of that row's label, so
        /// "Mic 3" gives 3. A matching row whose label does not end in a number is passed over and
        /// the search continues. It returns -1 for empty or "None" input, or when no row yields a
        /// number.
        /// </summary>
        private int GetMicNumberFromCamName(string cameraTitle)
        {
            if (string.IsNullOrEmpty(cameraTitle) || cameraTitle == "None") return -1;
            for (int i = 0; i < micRows.Count; i++)
            {
                if (micRows[i]?.CamCombo?.SelectedItem?.ToString()?.Equals(cameraTitle, StringComparison.OrdinalIgnoreCase) == true)
                {
                    string micLabelText = micRows[i].MicLabel.Text;
                    if (int.TryParse(micLabelText.Split(' ').LastOrDefault(), out int num))
                        return num;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetMicNumberFromCamName, but it matches the row's selected mic name
        /// instead of its camera. It returns -1 for empty or "None" input, or when no row yields a
        /// number.
        /// </summary>
        private int GetMicNumberFromMicTitle(string micTitle)
        {
            if (string.IsNullOrEmpty(micTitle) || micTitle == "None") return -1;
            for (int i = 0; i < micRows.Count; i++)
            {
                if (micRows[i]?.MicCombo?.SelectedItem?.ToString()?.Equals(micTitle, StringComparison.OrdinalIgnoreCase) == true)
                {
                    string micLabelText = micRows[i].MicLabel.Text;
                    if (int.TryParse(micLabelText.Split(' ').LastOrDefault(), out int num))
                        return num;
                }
            }
            return -1;
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            // Loading is refused while monitoring. The dialog opens in the folder last used for
            // saving.
            if (isMonitoring) return;
            using (OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = "JSON Config|*.json|All files|*.*",
                Title = "Load Configuration",
                InitialDirectory = lastConfigDirectory,
                CheckFileExists = true
            })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    LoadConfig(dlg.FileName);
                }
            }
        }

        private void loadLastButton_Click(object sender, EventArgs e)
        {
            if (isMonitoring) return;
            // A missing file is reported in the status bar and in a warning box that shows the
            // full path.
            if (File.Exists(lastConfigPath)) LoadConfig(lastConfigPath);
            else { SetStatusError("Last config file not found."); MessageBox.Show("Last config not found:\n" + lastConfigPath, "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }
        private void loadDefaultMenuItem_Click(object sender, EventArgs e)
        {
            if (isMonitoring) return;
            if (File.Exists(defaultConfigPath)) LoadConfig(defaultConfigPath);
            else { SetStatusError("Default config file not found."); MessageBox.Show("Default config not found:\n" + defaultConfigPath, "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        /// <summary>
        /// Plain Save writes in place only to a file the user chose. If nothing has been saved yet,
        /// or the current path is the default or last-config file, it goes to Save As, so this
        /// button never overwrites those two files. GetFullPath normalises relative paths before
        /// the case-insensitive comparison.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            if (isMonitoring) return;
            if (string.IsNullOrEmpty(configPath) ||
                Path.GetFullPath(configPath).Equals(Path.GetFullPath(defaultConfigPath), StringComparison.OrdinalIgnoreCase) ||
                Path.GetFullPath(configPath).Equals(Path.GetFullPath(lastConfigPath), StringComparison.OrdinalIgnoreCase))
            {
                saveAsButton_Click(sender, e);
            }
            else
            {
                SaveConfig(configPath);
            }
        }

        private void saveAsButton_Click(object sender, EventArgs e)
        {
            if (isMonitoring) return;
            // Path.GetFileName returns null only when configPath is null, and then
            // smartmix_config.json is suggested. OverwritePrompt asks before an existing file is
            // replaced.
            using (SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "JSON Config|*.json|All files|*.*",
                Title = "Save Configuration As",
                InitialDirectory = lastConfigDirectory,
                FileName = Path.GetFileName(configPath) ?? "smartmix_config.json",
                DefaultExt = "json",
                OverwritePrompt = true
            })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    SaveConfig(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// configPath, the window title and lastConfigDirectory change only after the write
        /// succeeds. A failed save leaves them pointing at the previous file. Errors are logged in
        /// full, shown in the status bar and in a message box, and not rethrown.
        /// </summary>
        private void SaveConfig(string filePathToSave)
        {
            LogStaticMessage("Saving config: " + filePathToSave);
            try
            {
                SaveConfigData(GetCurrentAppConfig(), filePathToSave);
                configPath = filePathToSave;
                this.Text = "SmartMix Director AI - " + Path.GetFileName(filePathToSave);
                SetStatusSuccess("Saved: " + Path.GetFileName(filePathToSave));
                LogStaticMessage("Successfully saved config: " + filePathToSave);
                // GetDirectoryName returns null for a root path, in which case configDirectory is
                // used.
                lastConfigDirectory = Path.GetDirectoryName(filePathToSave) ?? configDirectory;
            }
            catch (Exception ex)
            {
                LogStaticMessage("SaveConfig Error '" + filePathToSave + "': " + ex.ToString());
                SetStatusError("Save Error: " + ex.Message);
                MessageBox.Show("Error saving config to '" + filePathToSave + "':\n" + ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Serialises the whole AppConfig with System.Text.Json and replaces the file's content.
        /// Exceptions are left to the caller, and each caller in this code catches them.
        /// </summary>
        private void SaveConfigData(AppConfig config, string filePath)
        {
            var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
            string json = System.Text.Json.JsonSerializer.Serialize(config, options);
            File.WriteAllText(filePath, json);
        }
        /// <summary>
        /// Keeps auto-learning and advanced manual settings mutually exclusive: checking one clears
        /// the other. It then sends the panel's state to the detector.
        /// </summary>
        private void AdvancedPanel_GenericSettingChanged(object sender, EventArgs e)
        {
            if (sender == null || advancedLearningPanel == null) return;
            if (sender == advancedLearningPanel.EnableAutoLearningCheckbox && advancedLearningPanel.EnableAutoLearningCheckbox.Checked)
            {
                if (advancedLearningPanel.AdvancedSettingsCheckbox.Checked)
                {
                    // The handler is detached while the other box is unchecked. Otherwise that
                    // change would raise CheckedChanged back into this method, which would then
                    // undo the user's choice.
                    advancedLearningPanel.AdvancedSettingsCheckbox.CheckedChanged -= AdvancedPanel_GenericSettingChanged;
                    advancedLearningPanel.AdvancedSettingsCheckbox.Checked = false;
                    advancedLearningPanel.AdvancedSettingsCheckbox.CheckedChanged += AdvancedPanel_GenericSettingChanged;
                }
            }
            else if (sender == advancedLearningPanel.AdvancedSettingsCheckbox && advancedLearningPanel.AdvancedSettingsCheckbox.Checked && advancedLearningPanel.EnableAutoLearningCheckbox.Checked)
            {
                advancedLearningPanel.EnableAutoLearningCheckbox.CheckedChanged -= AdvancedPanel_GenericSettingChanged;
                advancedLearningPanel.EnableAutoLearningCheckbox.Checked = false;
                advancedLearningPanel.EnableAutoLearningCheckbox.CheckedChanged += AdvancedPanel_GenericSettingChanged;
            }

            // Runs for every sender, including the sliders, so any panel change reaches the
            // detector at once.
            UpdateDialogueDetectorSettingsFromPanel(sender);

            // While monitoring, the status text is rebuilt to show which mode is now active.
            if (isMonitoring)
            {
                bool learningIsMasterForDisplay = advancedLearningPanel.EnableAutoLearningCheckbox.Checked;
                bool manualIsMasterForDisplay = advancedLearningPanel.AdvancedSettingsCheckbox.Checked;
                SetStatusMonitoring(manualIsMasterForDisplay, learningIsMasterForDisplay);
            }
        }
        /// <summary>
        /// Brings dialogueDetector and the advanced panel into line in one of three modes. Learning
        /// mode leaves the thresholds to the detector. Advanced manual mode copies every panel
        /// value into the detector. Otherwise, general-sensitivity mode copies detector values back
        /// into the panel. In every mode, _currentActiveReactionMinOnAirFactorPercent ends up with
        /// the factor the detector uses, and the panel's enabled state and labels are refreshed at
        /// the end.
        /// </summary>
        private void UpdateDialogueDetectorSettingsFromPanel(object triggeringControl = null, bool isLoadingConfig = false)
        {
            if (advancedLearningPanel == null || dialogueDetector == null) return;
            bool learningMode = advancedLearningPanel.EnableAutoLearningCheckbox.Checked;
            bool advancedManualMode = advancedLearningPanel.AdvancedSettingsCheckbox.Checked;
            // Learning mode and learning influence are sent to the detector in every mode, before
            // any threshold is set.
            dialogueDetector.SetLearningMode(learningMode);
            dialogueDetector.SetLearningInfluence(advancedLearningPanel.LearningInfluenceSlider.Value);

            if (learningMode)
            {
                _currentActiveReactionMinOnAirFactorPercent = dialogueDetector.GetCurrentReactionMinOnAirFactorPercent();
                LogStaticMessage($"[UpdateSettings] Auto-Learning ON. Detector manages its values. Panel reflects detector (via MonitorTimer).");
            }
            else if (advancedManualMode)
            {
                (TimeSpan windowSize, double totalActivity, double individualContribution, double multiSpeaker) = advancedLearningPanel.GetThresholds();
                dialogueDetector.SetCustomBasicThresholds(windowSize, totalActivity, individualContribution, multiSpeaker);
                (int dbVariance, int overlapTol, int reactSensVal) = advancedLearningPanel.GetAdvancedParameters();
                dialogueDetector.SetAdvancedAnalysisParameters(dbVariance, overlapTol, reactSensVal);
                                // The panel's reaction factor is sent to the detector and also
                                // kept in _currentActiveReactionMinOnAirFactorPercent, so the
                                // value in effect is known without asking the detector.
                                int reactFactorPercent = advancedLearningPanel.GetReactionMinOnAirFactorPercent();
                dialogueDetector.SetReactionTimeWindow(advancedLearningPanel.GetReactionTimeWindowMs());
                dialogueDetector.SetReactionMinOnAirFactorPercent(reactFactorPercent);
                _currentActiveReactionMinOnAirFactorPercent = reactFactorPercent;
                LogStaticMessage($"[UpdateSettings] Advanced Manual Settings ON. Detector updated from panel.");
            }
            else
            {
                // The detector is reset from the general sensitivity only when a config is loaded
                // or the sensitivity slider itself moved. Entering this mode by unchecking a box
                // keeps the values the detector already holds, possibly from earlier learning or
                // manual settings.
                if (isLoadingConfig || triggeringControl == dialogueDetectorTrackBar)
                {
                    dialogueDetector.SetSensitivity(this.dialogueSensitivity);
                    if (isLoadingConfig) LogStaticMessage($"[UpdateSettings] Config Loaded in General Sensitivity Mode. Detector reset to sensitivity-derived values.");
                    else LogStaticMessage($"[UpdateSettings] General Sensitivity Slider Changed. Detector reset to sensitivity-derived values.");
                }
                (TimeSpan windowSize, double totalActivity, double individualContribution, double multiSpeaker) = dialogueDetector.GetCurrentBasicThresholds();
                (int dbVariance, int overlapTol, int reactSens) = dialogueDetector.GetCurrentAdvancedParameters();
                int genericReactionTimeWindowMs = dialogueDetector.GetCurrentReactionTimeWindowMs();
                int genericReactionMinOnAirFactorPercent = dialogueDetector.GetCurrentReactionMinOnAirFactorPercent();
                _currentActiveReactionMinOnAirFactorPercent = genericReactionMinOnAirFactorPercent;
                advancedLearningPanel.SetThresholdsFromEngine(windowSize, totalActivity, individualContribution, multiSpeaker, genericReactionTimeWindowMs, genericReactionMinOnAirFactorPercent);
                // Setting TrackBar.Value outside Minimum..Maximum throws
                // ArgumentOutOfRangeException, so detector values are clamped first. For example,
                // a variance of 40 on a 0-30 slider is shown as 30.
                advancedLearningPanel.DbVarianceSlider.Value = Math.Clamp(dbVariance, advancedLearningPanel.DbVarianceSlider.Minimum, advancedLearningPanel.DbVarianceSlider.Maximum);
                advancedLearningPanel.OverlapToleranceSlider.Value = Math.Clamp(overlapTol, advancedLearningPanel.OverlapToleranceSlider.Minimum, advancedLearningPanel.OverlapToleranceSlider.Maximum);
                advancedLearningPanel.ReactionSensitivitySlider.Value = Math.Clamp(reactSens, advancedLearningPanel.ReactionSensitivitySlider.Minimum, advancedLearningPanel.ReactionSensitivitySlider.Maximum);
                if (!isLoadingConfig && triggeringControl != dialogueDetectorTrackBar)
                {
                    LogStaticMessage($"[UpdateSettings] General Sensitivity Mode became ACTIVE (not by slider/load). Panel reflects current Detector values (potentially from previous learning/manual setting).");
                }
            }
            advancedLearningPanel.UpdateEnabledState();
            advancedLearningPanel.UpdateLabels();
            UpdateDialogueThresholdsLabel();
        }
        /// <summary>
        /// An async void UI handler. The button is disabled during the await, so a second click
        /// cannot start a parallel connection. On success it builds the mic rows and splits,
        /// reapplies split selections loaded from config, and starts monitorTimer. On failure it
        /// clears the input list and rebuilds the same UI with no inputs and the timer stopped. If
        /// already connected, a click disconnects instead.
        /// </summary>
        private async void connectButton_Click(object sender, EventArgs e)
        {
            if (!isConnected)
            {
                SetStatusConnecting();
                connectButton.Enabled = false;
                bool success = await ConnectToVmixAsync();
                if (success)
                {
                    isConnected = true;
                    SetStatusConnectedIdle();
                    BuildMicRows(micCount);
                    BuildSplitScreenUI();
                    ApplyLoadedSplitSelectionsFromConfig();
                    UpdateControlButtonStates();
                    connectButton.Text = "Disconnect";
                    monitorTimer.Start();
                }
                else
                {
                    isConnected = false;
                    vMixInputs.Clear();
                    PopulateWideShotComboBoxAndSelect();
                    BuildMicRows(micCount);
                    BuildSplitScreenUI();
                    UpdateControlButtonStates();
                    connectButton.Text = "Connect";
                    monitorTimer.Stop();
                }
                // Re-enabled on both the success and failure paths once the attempt has finished.
                connectButton.Enabled = true;
            }
            else
            {
                DisconnectFromVmix();
            }
        }

        /// <summary>
        /// Builds the API base URL from the IP and port boxes, replaces any earlier HttpClient, and
        /// requests /api with a five-second timeout. Each input element in the returned XML becomes
        /// a vMixInputInfo entry. On a non-success status or any exception, the client is disposed
        /// and set to null, the reason goes to the status bar, and false is returned.
        /// </summary>
        private async Task<bool> ConnectToVmixAsync()
        {
            string ip = vMixApiIpTextBox.Text.Trim();
            string port = vMixApiPortTextBox.Text.Trim();
            if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(port))
            {
                SetStatusError("IP Address and Port cannot be empty."); return false;
            }
            vmixApiUrl = "http://" + ip + ":" + port;
            // The previous client is disposed, so repeated connects do not leave clients open.
            httpClient?.Dispose();
            httpClient = new HttpClient();
            try
            {
                httpClient.BaseAddress = new Uri(vmixApiUrl);
                httpClient.Timeout = TimeSpan.FromSeconds(5);
                // The path is resolved against BaseAddress, so this requests the /api path on the
                // entered IP and port.
                var response = await httpClient.GetAsync("/api");
                if (!response.IsSuccessStatusCode)
                {
                    SetStatusError($"vMix API request failed: {response.StatusCode}");
                    LogStaticMessage($"Connect Error: API request failed - {response.StatusCode}");
                    httpClient.Dispose(); httpClient = null; return false;
                }
                string xml = await response.Content.ReadAsStringAsync();
                var doc = XDocument.Parse(xml);
                vMixInputs = doc.XPathSelectElements("//vmix/inputs/input")
                    .Select(x => {
                        // A missing or non-numeric number attribute leaves num at 0. The Number >
                        // 0 filter below removes such entries, so the list holds only numbered
                        // inputs in ascending order.
                        int.TryParse(x.Attribute("number")?.Value, out int num);
                        return new vMixInputInfo { Title = x.Attribute("title")?.Value ?? "", Number = num, Guid = x.Attribute("key")?.Value ?? "", Type = x.Attribute("type")?.Value ?? "" };
                    })
                    .Where(i => i.Number > 0)
                    .OrderBy(i => i.Number)
                    .ToList();
                LogStaticMessage($"Connected to {vmixApiUrl}, found {vMixInputs.Count} inputs.");
                // The wide-shot and custom split combo boxes are refilled from the new list before
                // returning.
                PopulateWideShotComboBoxAndSelect();
                PopulateCustomSplitVmixInputComboBox();
                return true;
            }
            catch (Exception ex)
            {
                LogStaticMessage("Connect Error: " + ex.ToString());
                SetStatusError("Connection Error: " + ex.Message);
                httpClient?.Dispose(); httpClient = null; return false;
            }
        }
        /// <summary>
        /// Stops monitoring before tearing down the connection and clears the connection state. It
        /// then saves the current settings to the last-config path and rebuilds the UI that depends
        /// on vMix inputs.
        /// </summary>
        private void DisconnectFromVmix()
        {
            if (isMonitoring) StopMonitoring();
            monitorTimer.Stop();
            isConnected = false;
            vMixInputs.Clear();
            vmixApiUrl = "";
            httpClient?.Dispose();
            httpClient = null;

            SetStatusDisconnected();
            UpdateControlButtonStates();
            connectButton.Text = "Connect";

            // A failed save here is only logged, so the disconnect itself still completes.
            if (!string.IsNullOrEmpty(lastConfigPath))
            {
                try
                {
                    LogStaticMessage("Attempting to save current state to last config '" + lastConfigPath + "' on disconnect.");
                    SaveConfigData(GetCurrentAppConfig(), lastConfigPath);
                }
                catch (Exception ex) { LogStaticMessage("Error saving last config on disconnect: " + ex.ToString()); }
            }
            // vMixInputs was cleared above, so these rebuilds show no vMix inputs.
            PopulateWideShotComboBoxAndSelect();
            PopulateCustomSplitVmixInputComboBox();
            BuildMicRows(micCount);
            BuildSplitScreenUI();

            currentProgramDisplayLabel.SetPropertyThreadSafe(lbl => lbl.Text = $"Program: (Disconnected)");
            // Sets every row's level display to -180 dB, so no old reading stays on screen.
            foreach (var micRow in micRows) micRow.UpdateDbLevel(-180.0);
            UpdateActiveCameraHighlight(null);
            LogStaticMessage("Disconnected from vMix. Current settings saved to last config.");
        }
        /// <summary>
        /// An async void method. It reads the program input number from vMix's active element and
        /// maps it to a title through vMixInputs. That title seeds lastActiveCamera, so
        /// GetFallbackInput's last step starts from what is really on air. If the request fails, or
        /// there is no client, both values are cleared. After that it resets the PTZ transition
        /// state, records the start as lastSwitchTime, and applies the detector settings from the
        /// panel.
        /// </summary>
        private async void StartMonitoring()
        {
            if (!isConnected) { MessageBox.Show("Connect to vMix first.", "Not Connected", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (isMonitoring) return;

            if (httpClient != null)
            {
                try
                {
                    var response = await httpClient.GetAsync("/api");
                    if (response.IsSuccessStatusCode)
                    {
                        string xml = await response.Content.ReadAsStringAsync();
                        var doc = XDocument.Parse(xml);
                        string? activeProgramNumberStr = doc.XPathSelectElement("//vmix/active")?.Value;
                        if (!string.IsNullOrEmpty(activeProgramNumberStr) && int.TryParse(activeProgramNumberStr, out int progNum))
                        {
                            // A program number with no matching input gives a null title, which is
                            // shown as N/A.
                            _currentlyLiveInVmix = vMixInputs.FirstOrDefault(inp => inp.Number == progNum)?.Title;
                            // lastActiveCamera starts as the actual current program.
                            lastActiveCamera = _currentlyLiveInVmix ?? string.Empty;
                            currentProgramDisplayLabel.SetPropertyThreadSafe(lbl => lbl.Text = $"Program: {(_currentlyLiveInVmix ?? "N/A")}");
                            UpdateActiveCameraHighlight(_currentlyLiveInVmix);
                        }
                    }
                }
                catch (Exception ex) { LogStaticMessage("Error fetching initial program state in StartMonitoring: " + ex.Message); _currentlyLiveInVmix = null; lastActiveCamera = string.Empty; }
            }
            else { _currentlyLiveInVmix = null; lastActiveCamera = string.Empty; }
            // A disconnect or a second start may have come while the request was pending.
            if (!isConnected || isMonitoring) return;

            // The PTZ transition fields are cleared, so nothing from an earlier run carries over.
            isMonitoring = true;
            currentPtzState = PtzTransitionState.Idle;
            ptzTargetInputTitle = null;
            ptzPhysicalCameraTitle = null;
            _isSamePhysicalCameraTransition = false;
            bool learningModeIsActive = advancedLearningPanel?.EnableAutoLearningCheckbox.Checked ?? false;
            bool advancedManualSettingsAreActive = advancedLearningPanel?.AdvancedSettingsCheckbox.Checked ?? false;
            SetStatusMonitoring(advancedManualSettingsAreActive, learningModeIsActive);
            // The start of monitoring counts as the last switch moment.
            lastSwitchTime = DateTime.Now;
            UpdateControlButtonStates();
            UpdateDialogueDetectorSettingsFromPanel(null, false);
            LogStaticMessage($"Monitoring started. Initial program: {(_currentlyLiveInVmix ?? "N/A")}. Active ReactFactor: {_currentActiveReactionMinOnAirFactorPercent}%");
        }
        /// <summary>
        /// Does nothing if monitoring is already off. It clears the same PTZ fields that
        /// StartMonitoring resets and does not stop monitorTimer or the connection. It then
        /// highlights the camera last known to be live.
        /// </summary>
        private void StopMonitoring()
        {
            if (!isMonitoring) return;
            isMonitoring = false;
            currentPtzState = PtzTransitionState.Idle;
            ptzTargetInputTitle = null;
            ptzPhysicalCameraTitle = null;
            _isSamePhysicalCameraTransition = false;
            SetStatusMonitoringStopped();
            UpdateControlButtonStates();
            UpdateActiveCameraHighlight(_currentlyLiveInVmix);
            LogStaticMessage("Monitoring stopped.");
        }

        /// <summary>
        /// At least one mic row is always kept. Removing a row rebuilds the rows and split UI and
        /// refreshes the custom split mic options. Lite restrictions are applied again after the
        /// rebuild, before the button states are updated.
        /// </summary>
        private void removeMicButton_Click(object sender, EventArgs e)
        {
            if (isMonitoring) return;
            if (micCount > 1) { micCount--; BuildMicRows(micCount); BuildSplitScreenUI(); UpdateCustomSplitMicSelectorOptions(); if (LicenseManager.CurrentStatus == LicenseStatus.Lite) RestrictFeaturesForLite(); UpdateControlButtonStates(); }
            else MessageBox.Show("At least one mic row is required.", "Cannot Remove", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Sets each control's enabled state from isConnected, isMonitoring, micCount and the
        /// licence status. In Lite status, a mic row can be added only while fewer than three
        /// exist. The toolbar buttons copy the state of their menu items.
        /// </summary>
        private void UpdateControlButtonStates()
        {
            connectButton.Text = isConnected ? "Disconnect" : "Connect";
            connectButton.Enabled = !isMonitoring;
            startButton.Enabled = isConnected && !isMonitoring;
            stopButton.Enabled = isMonitoring;
            addMicButton.Enabled = !isMonitoring && (LicenseManager.CurrentStatus != LicenseStatus.Lite || micCount < 3);
            removeMicButton.Enabled = !isMonitoring;
            saveConfigMenuItem.Enabled = !isMonitoring;
            saveConfigAsMenuItem.Enabled = !isMonitoring;
            loadConfigMenuItem.Enabled = !isMonitoring;
            loadLastMenuItem.Enabled = !isMonitoring;
            loadDefaultMenuItem.Enabled = !isMonitoring;
            saveButton.Enabled = saveConfigMenuItem.Enabled;
            saveAsButton.Enabled = saveConfigAsMenuItem.Enabled;
            loadButton.Enabled = loadConfigMenuItem.Enabled;
            lastButton.Enabled = loadLastMenuItem.Enabled;
            if (addCustomSplitButton != null) addCustomSplitButton.Enabled = !isMonitoring;
        }
        private void vMixApiIpTextBox_TextChanged(object sender, EventArgs e) { }
        private void vMixApiPortTextBox_TextChanged(object sender, EventArgs e) { }
        private void micsTab_Click(object sender, EventArgs e) { }
        /// <summary>
        /// Static, so any caller can log without a form instance. It appends a timestamped line to
        /// SmartMixDirector_Activity.log in a SmartMixDirector folder under local application data,
        /// creating the folder if needed. logLock makes concurrent writers take turns. Every
        /// exception is swallowed, so logging never disturbs the caller.
        /// </summary>
        public static void LogStaticMessage(string msg)
        {
            try { string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); string appFolderPath = Path.Combine(appDataPath, "SmartMixDirector"); Directory.CreateDirectory(appFolderPath); string logFilePath = Path.Combine(appFolderPath, "SmartMixDirector_Activity.log"); string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); lock (logLock) { File.AppendAllText(logFilePath, $"{timestamp} | [MainForm] {msg}{Environment.NewLine}"); } }
            catch (Exception) { }
        }

        private void showSplashMenuItem_Click(object sender, EventArgs e)
        {
            if (showSplashMenuItem != null)
            {
                // The new Checked state of the menu item is logged and then saved by
                // SaveCurrentConfigToShowSplashPreference.
                LogStaticMessage($"Show Intro Splash setting toggled to: {showSplashMenuItem.Checked}");
                SaveCurrentConfigToShowSplashPreference();
            }
        }
        private void exitMenuItem_Click_Handler(object sender, EventArgs e)
        {
            Application.Exit();
        }
        /// <summary>
        /// Saves the current state to the last-config file on close, logging any error instead of
        /// raising it. It disposes the HTTP client before the base handler runs.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (!string.IsNullOrEmpty(lastConfigPath))
            {
                try
                {
                    LogStaticMessage("Attempting to save current state to last config '" + lastConfigPath + "' on close.");
                    SaveConfigData(GetCurrentAppConfig(), lastConfigPath);
                }
                catch (Exception ex) { LogStaticMessage("Error saving last config on close: " + ex.ToString()); }
            }
            httpClient?.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Shows or hides the custom split builder, ignored while monitoring. Opening it resets the
        /// builder. The split UI is rebuilt in both cases. The builder is scrolled into view only
        /// when it is visible and inside splitsRowsScrollPanel.
        /// </summary>
        private void addCustomSplitButton_Click(object? sender, EventArgs e)
        {
            if (isMonitoring) return;
            customSplitBuilderPanel.Visible = !customSplitBuilderPanel.Visible;
            if (customSplitBuilderPanel.Visible)
            {
                InitializeCustomSplitBuilder();
            }
            BuildSplitScreenUI();
            if (customSplitBuilderPanel.Visible && splitsRowsScrollPanel.Controls.Contains(customSplitBuilderPanel))
            {
                splitsRowsScrollPanel.ScrollControlIntoView(customSplitBuilderPanel);
            }
        }

        /// <summary>
        /// Resets the builder to a blank state: an empty name, a refilled vMix input list and two
        /// mic selectors. Layout is suspended while controls are cleared and added. Afterwards the
        /// add and remove buttons are refreshed for the new selector count.
        /// </summary>
        private void InitializeCustomSplitBuilder()
        {
            customSplitMicsFlowLayout.SuspendLayout();
            customSplitMicsFlowLayout.Controls.Clear();
            currentCustomSplitMicSelectorPanels.Clear();
            customSplitFriendlyNameTextBox.Text = "";
            PopulateCustomSplitVmixInputComboBox(); // Repopulate VMix options
            AddMicSelectorToCustomSplitBuilder(); // Add initial selector
            AddMicSelectorToCustomSplitBuilder(); // Add second selector by default
            customSplitMicsFlowLayout.ResumeLayout(true);
            UpdateAddMicToSplitLayoutButtonState();
            UpdateRemoveMicSelectorButtonsState();
        }
    }
}
