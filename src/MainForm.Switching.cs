/*
 * Loads a saved JSON configuration into the form's controls, fields and dialogue detector, then
 * runs the camera-switching path that cuts the vMix Program bus over its HTTP API. A PTZ
 * transition is a small state machine: once currentPtzState and ptzActionInitiatedTime are set,
 * HandlePtzTransition must be called repeatedly, because each call only checks elapsed time and
 * advances at most one step before handing off to PerformNormalSwitch. PerformNormalSwitch sends
 * the cut, updates the live-input tracking and highlighting, puts the former Program on Preview,
 * and returns the PTZ fields to Idle. SendVmixFunction is the single HTTP entry point and drops
 * the connection on transport failures. GetSplitKeyForMicNumbers maps sets of active mics to
 * split-screen keys using the loaded custom splits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns true only when every value was applied. A missing file returns false early and
        /// leaves the current UI and configPath unchanged. Any exception during parsing or
        /// applying, including one thrown by a control setter, goes to the catch block, which
        /// resets the UI to defaults and clears configPath.
        /// </summary>
        private bool LoadConfig(string filePathToLoad)
        {
            if (!File.Exists(filePathToLoad))
            {
                SetStatusError("Config not found: " + Path.GetFileName(filePathToLoad));
                MessageBox.Show("Config file not found:\n" + filePathToLoad, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            LogStaticMessage("Loading config: " + filePathToLoad);
            try
            {
                string json = File.ReadAllText(filePathToLoad);
                AppConfig loadedConf = JsonSerializer.Deserialize<AppConfig>(json);
                // Deserializing the JSON literal null gives a null object, so this throw sends
                // that case to the catch block like any other parse failure.
                if (loadedConf == null) throw new InvalidDataException("Config file is empty or invalid.");

                vMixApiIpTextBox.Text = loadedConf.VmixApiIp;
                vMixApiPortTextBox.Text = loadedConf.VmixApiPort;
                // Setting a NumericUpDown value outside its Minimum..Maximum range throws, so
                // out-of-range config values are clamped to the nearest bound instead.
                thresholdUpDown.Value = Math.Clamp(loadedConf.Threshold, thresholdUpDown.Minimum, thresholdUpDown.Maximum);
                minOnAirUpDown.Value = Math.Clamp((decimal)loadedConf.MinOnAirTime, minOnAirUpDown.Minimum, minOnAirUpDown.Maximum);
                // A zero or negative mic count becomes 1 so at least one mic row is always built,
                // for example 0 gives 1.
                micCount = (loadedConf.MicCount > 0) ? loadedConf.MicCount : 1;
                dialogueDetectorEnableCheckbox.Checked = loadedConf.DialogueDetectorEnabled;
                dialogueDetectorTrackBar.Value = Math.Clamp(loadedConf.DialogueSensitivity, 0, 100);
                // The track bar stores a percentage, and the detector uses a fraction: 75 becomes
                // 0.75.
                dialogueSensitivity = dialogueDetectorTrackBar.Value / 100.0;

                int reactionWindow = loadedConf.ReactionTimeWindowMs;
                int reactionFactor = loadedConf.ReactionMinOnAirFactorPercent;
                // This is set before the panel check, so the factor is kept even when
                // advancedLearningPanel is null.
                _currentActiveReactionMinOnAirFactorPercent = reactionFactor; // Store the loaded factor

                if (advancedLearningPanel != null)
                {
                    advancedLearningPanel.EnableAutoLearningCheckbox.Checked = loadedConf.AutoLearningEnabled;
                    advancedLearningPanel.AdvancedSettingsCheckbox.Checked = loadedConf.UseAdvancedDialogueSettings;
                    advancedLearningPanel.LearningInfluenceSlider.Value = Math.Clamp(loadedConf.LearningInfluence, advancedLearningPanel.LearningInfluenceSlider.Minimum, advancedLearningPanel.LearningInfluenceSlider.Maximum);
                    // The config stores seconds and the slider stores tenths of a second. For
                    // example, 2.5 s gives 25, and the int cast truncates, so 2.57 s also gives
                    // 25.
                    advancedLearningPanel.WindowSizeSlider.Value = Math.Clamp((int)(loadedConf.BaseDialogueWindowSizeSec * 10), advancedLearningPanel.WindowSizeSlider.Minimum, advancedLearningPanel.WindowSizeSlider.Maximum);
                    // Fractions are stored on the slider as whole percents: 0.6 gives 60. The next
                    // two lines use the same scale.
                    advancedLearningPanel.TotalActivitySlider.Value = Math.Clamp((int)(loadedConf.BaseDialogueTotalActivity * 100), advancedLearningPanel.TotalActivitySlider.Minimum, advancedLearningPanel.TotalActivitySlider.Maximum);
                    advancedLearningPanel.IndividualContributionSlider.Value = Math.Clamp((int)(loadedConf.BaseDialogueIndividualContribution * 100), advancedLearningPanel.IndividualContributionSlider.Minimum, advancedLearningPanel.IndividualContributionSlider.Maximum);
                    advancedLearningPanel.MultiSpeakerSlider.Value = Math.Clamp((int)(loadedConf.BaseDialogueMultiSpeaker * 100), advancedLearningPanel.MultiSpeakerSlider.Minimum, advancedLearningPanel.MultiSpeakerSlider.Maximum);
                    // When these nullable settings are absent from the file, the fallbacks are 10,
                    // 15 and 20 before clamping.
                    advancedLearningPanel.DbVarianceSlider.Value = Math.Clamp(loadedConf.AdvancedDbVariance ?? 10, advancedLearningPanel.DbVarianceSlider.Minimum, advancedLearningPanel.DbVarianceSlider.Maximum);
                    advancedLearningPanel.OverlapToleranceSlider.Value = Math.Clamp(loadedConf.AdvancedOverlapTolerance ?? 15, advancedLearningPanel.OverlapToleranceSlider.Minimum, advancedLearningPanel.OverlapToleranceSlider.Maximum);
                    advancedLearningPanel.ReactionSensitivitySlider.Value = Math.Clamp(loadedConf.AdvancedReactionSensitivity ?? 20, advancedLearningPanel.ReactionSensitivitySlider.Minimum, advancedLearningPanel.ReactionSensitivitySlider.Maximum);

                    advancedLearningPanel.ReactionTimeWindowSlider.Value = Math.Clamp(reactionWindow, advancedLearningPanel.ReactionTimeWindowSlider.Minimum, advancedLearningPanel.ReactionTimeWindowSlider.Maximum);
                    advancedLearningPanel.ReactionMinOnAirFactorSlider.Value = Math.Clamp(reactionFactor, advancedLearningPanel.ReactionMinOnAirFactorSlider.Minimum, advancedLearningPanel.ReactionMinOnAirFactorSlider.Maximum);
                    // Labels are refreshed only after every slider has its final value.
                    advancedLearningPanel.UpdateLabels();
                }

                // The operating thresholds come straight from the Current* config values, not from
                // the sliders. They are separate from the Base* values shown on the panel above.
                dialogueDetector.SetCurrentOperatingThresholds(
                 TimeSpan.FromSeconds(loadedConf.CurrentDialogueWindowSizeSec),
                 loadedConf.CurrentDialogueTotalActivity,
                 loadedConf.CurrentDialogueIndividualContribution,
                 loadedConf.CurrentDialogueMultiSpeaker,
                 reactionWindow,
                 reactionFactor
             );

                // The basic thresholds are read back from the panel, so the detector gets the
                // clamped and truncated slider values, not the raw config numbers.
                var (basicWindowSize, basicTotalActivity, basicIndividualContribution, basicMultiSpeaker) = advancedLearningPanel.GetThresholds();
                dialogueDetector.SetCustomBasicThresholds(basicWindowSize, basicTotalActivity, basicIndividualContribution, basicMultiSpeaker);

                var (dbVar, overlapTol, reactSens) = advancedLearningPanel.GetAdvancedParameters();
                dialogueDetector.SetAdvancedAnalysisParameters(dbVar, overlapTol, reactSens);
                dialogueDetector.SetLearningInfluence(advancedLearningPanel.LearningInfluenceSlider.Value);
                // When the delay control is absent, 200..5000 ms is used as the allowed range.
                ptzMoveDelayMs = Math.Clamp(loadedConf.PtzMoveDelayMs,
                                           (int)(ptzMoveDelayUpDown?.Minimum ?? 200),
                                           (int)(ptzMoveDelayUpDown?.Maximum ?? 5000));
                useWideShotFeature = loadedConf.UseWideShotFeature;
                // A missing name becomes the "None" sentinel, which the highlighting and switching
                // code treats as no input.
                wideShotCameraTitle = loadedConf.WideShotInputName ?? "None";
                LogStaticMessage("Loaded WideShotInputName from config: " + wideShotCameraTitle);

                if (ptzMoveDelayUpDown != null) ptzMoveDelayUpDown.Value = ptzMoveDelayMs;
                if (useWideShotCheckbox != null) useWideShotCheckbox.Checked = useWideShotFeature;
                // Null lists are replaced with empty ones so that later loops over
                // customSplitDefinitions, such as the one in GetSplitKeyForMicNumbers, never hit
                // null.
                customSplitDefinitions = loadedConf.CustomSplits ?? new List<CustomSplitDefinition>();
                suppressedDefaultSplitKeys = loadedConf.SuppressedDefaultSplitKeys ?? new List<string>();
                // The order matters: mic rows are built for the new count before camera
                // assignments are applied to them, and the split UI is built before its selections
                // are applied.
                BuildMicRows(micCount);
                ApplyLoadedMicCamAssignments(loadedConf.MicCamAssignments);
                BuildSplitScreenUI();
                ApplyLoadedSplitSelections(loadedConf);
                PopulateWideShotComboBoxAndSelect();
                if (showSplashMenuItem != null) showSplashMenuItem.Checked = loadedConf.ShowIntroSplash;

                UpdateDialogueDetectorSettingsFromPanel(null, true);

                // These fields are read from the controls after clamping, so a threshold above the
                // control's Maximum is stored as that Maximum.
                sensitivityDb = (double)thresholdUpDown.Value;
                minOnAirTime = (int)minOnAirUpDown.Value;
                configPath = filePathToLoad;
                this.Text = "SmartMix Director AI - " + Path.GetFileName(filePathToLoad);
                SetStatusSuccess("Loaded: " + Path.GetFileName(filePathToLoad));
                // GetDirectoryName returns null for a root path, and in that case the default
                // configDirectory is kept as the last-used folder.
                lastConfigDirectory = Path.GetDirectoryName(filePathToLoad) ?? configDirectory;
                return true;
            }
            catch (Exception ex)
            {
                LogStaticMessage($"LoadConfig Error '{filePathToLoad}': {ex.ToString()}");
                SetStatusError("Load Error: " + ex.Message);
                MessageBox.Show($"Error loading config from '{filePathToLoad}':\n{ex.Message}", "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Values applied before the failure may already be in the controls, so the
                // defaults overwrite them.
                ApplyUIDefaults();
                configPath = "";
                this.Text = "SmartMix Director AI - New Config";
                return false;
            }
        }

        /// <summary>
        /// Each call measures the time since ptzActionInitiatedTime. In AwaitingWideShot, after
        /// more than 250 ms it either sends a PTZ move (for a Virtual target with a physical
        /// camera) or skips it, and in both cases restarts the timer and moves to AwaitingPtzMove.
        /// In AwaitingPtzMove, after ptzMoveDelayMs it cuts to the target. Any call that leaves the
        /// state Idle clears the target fields.
        /// </summary>
        private async Task HandlePtzTransition()
        {
            // Without a client nothing can be sent, so the transition is abandoned and all PTZ
            // fields are reset.
            if (httpClient == null)
            {
                LogStaticMessage("[PTZ State Error] HttpClient is null. Resetting PTZ state.");
                currentPtzState = PtzTransitionState.Idle;
                ptzTargetInputTitle = null;
                ptzPhysicalCameraTitle = null;
                _isSamePhysicalCameraTransition = false;
                return;
            }

            TimeSpan timeSinceStateChange = DateTime.Now - ptzActionInitiatedTime;

            switch (currentPtzState)
            {
                case PtzTransitionState.AwaitingWideShot:
                    // Before 250 ms this does nothing, and a later call retries. For example, at
                    // 200 ms elapsed the state stays AwaitingWideShot.
                    if (timeSinceStateChange.TotalMilliseconds > 250)
                    {
                        if (string.IsNullOrEmpty(ptzTargetInputTitle)) { LogStaticMessage("[PTZ State Error] ptzTargetInputTitle is null in AwaitingWideShot. Resetting."); currentPtzState = PtzTransitionState.Idle; }
                        else
                        {
                            var targetInputInfo = vMixInputs.FirstOrDefault(i => i.Title.Equals(this.ptzTargetInputTitle, StringComparison.OrdinalIgnoreCase));
                            // The == true comparison turns a target missing from vMixInputs (a
                            // null targetInputInfo) into false. A PTZ move is sent only when the
                            // input is Virtual and a physical camera can be resolved for it.
                            bool isTargetVirtualWithPotentialPtz = targetInputInfo?.Type.Equals("Virtual", StringComparison.OrdinalIgnoreCase) == true &&
                                                                 GetPhysicalCameraForPtz(this.ptzTargetInputTitle) != null;

                            if (isTargetVirtualWithPotentialPtz)
                            {
                                LogStaticMessage($"[PTZ State] Wide shot active. Sending PTZ command for final Virtual Input Preset '{this.ptzTargetInputTitle}'.");
                                if (await SendVmixFunction("PTZMoveToVirtualInputPosition&Input=" + Uri.EscapeDataString(this.ptzTargetInputTitle)))
                                {
                                    // The timer restarts from the moment the command succeeds, so
                                    // ptzMoveDelayMs is measured from the send, not from the
                                    // wide-shot cut.
                                    ptzActionInitiatedTime = DateTime.Now;
                                    currentPtzState = PtzTransitionState.AwaitingPtzMove;
                                    LogStaticMessage($"[PTZ State] PTZ move command for '{this.ptzTargetInputTitle}' sent. Waiting for move ({ptzMoveDelayMs}ms).");
                                }
                                else
                                {
                                    LogStaticMessage($"[PTZ State Error] PTZMoveToVirtualInputPosition FAILED for '{this.ptzTargetInputTitle}' (during Wide Shot phase). Resetting.");
                                    SetStatusError($"PTZ Move Error for {this.ptzTargetInputTitle}");
                                    currentPtzState = PtzTransitionState.Idle;
                                }
                            }
                            else
                            {
                                LogStaticMessage($"[PTZ State] Wide shot active. Final target '{ptzTargetInputTitle}' is Non-PTZ or has no parent. Waiting transition delay ({ptzMoveDelayMs}ms) then cutting.");
                                // Non-PTZ targets reuse AwaitingPtzMove, so the cut still waits
                                // the same ptzMoveDelayMs.
                                ptzActionInitiatedTime = DateTime.Now; // Reset timer for transition delay
                                currentPtzState = PtzTransitionState.AwaitingPtzMove; // Shared state for the final delay
                            }
                        }
                    }
                    break;

                case PtzTransitionState.AwaitingPtzMove:
                    // The comparison is >=, so a delay of 1000 ms cuts on the first call at or
                    // after 1000 ms.
                    if (timeSinceStateChange.TotalMilliseconds >= ptzMoveDelayMs)
                    {
                        if (string.IsNullOrEmpty(ptzTargetInputTitle)) { LogStaticMessage("[PTZ State Error] ptzTargetInputTitle is null in AwaitingPtzMove. Resetting."); currentPtzState = PtzTransitionState.Idle; }
                        else
                        {
                            LogStaticMessage($"[PTZ State] PTZ move/transition delay ({ptzMoveDelayMs}ms) elapsed. Cutting Program to target '{ptzTargetInputTitle}'. Current live (should be wide shot or previous program): '{_currentlyLiveInVmix}'.");
                            // The currently live input is passed as the former Program so that
                            // PerformNormalSwitch can place it on Preview. PerformNormalSwitch
                            // also sets the state back to Idle.
                            await PerformNormalSwitch(ptzTargetInputTitle, _currentlyLiveInVmix);
                        }
                    }
                    break;
                case PtzTransitionState.Idle: break;
            }
            // This catches every path that ended in Idle, including the error resets above and the
            // Idle case, so stale targets never carry into the next transition.
            if (currentPtzState == PtzTransitionState.Idle)
            {
                ptzTargetInputTitle = null;
                ptzPhysicalCameraTitle = null;
                _isSamePhysicalCameraTransition = false;
            }
        }

        /// <summary>
        /// First clears every mic-row, split-row and PTZ-panel highlight, then marks at most one
        /// place. A wide-shot input turns the split row that selects it, or otherwise the PTZ
        /// panel, light sky blue. Any other input highlights the first mic row whose camera or
        /// visible parent camera matches it, or else tints the matching split row light red.
        /// </summary>
        private void UpdateActiveCameraHighlight(string liveInputName)
        {
            foreach (var r in micRows) r.SetHighlight(false);

            foreach (var kvp in splitEnableCheckboxes)
            {
                CheckBox cb = kvp.Value;
                Control splitRowPanel = cb.Parent;
                // The checkbox sits inside nested controls, so this walks up the parent chain to
                // the nearest FlowLayoutPanel. If none is found, the checkbox's direct parent is
                // reset instead.
                while (splitRowPanel != null && !(splitRowPanel is FlowLayoutPanel)) { splitRowPanel = splitRowPanel.Parent; }
                FlowLayoutPanel splitFlowPanel = splitRowPanel as FlowLayoutPanel;
                if (splitFlowPanel != null) splitFlowPanel.SetPropertyThreadSafe(p => p.BackColor = SystemColors.Control);
                else if (cb.Parent != null) cb.Parent.SetPropertyThreadSafe(p => p.BackColor = SystemColors.Control);
            }
            if (ptzSettingsPanel != null) ptzSettingsPanel.SetPropertyThreadSafe(p => p.BackColor = SystemColors.Control);

            // An empty or "None" input leaves everything cleared.
            if (string.IsNullOrEmpty(liveInputName) || liveInputName == "None") return;

            if (!string.IsNullOrEmpty(wideShotCameraTitle) && wideShotCameraTitle != "None" && wideShotCameraTitle.Equals(liveInputName, StringComparison.OrdinalIgnoreCase))
            {
                bool highlighted = false;
                // FirstOrDefault on a dictionary returns a default pair when nothing matches. Its
                // Key is then null, which the next line tests.
                var splitKeyPair = splitSourceDropdowns.FirstOrDefault(kvp => kvp.Value.SelectedItem?.ToString()?.Equals(liveInputName, StringComparison.OrdinalIgnoreCase) == true);
                if (splitKeyPair.Key != null && splitEnableCheckboxes.TryGetValue(splitKeyPair.Key, out CheckBox splitCb))
                {
                    Control splitRowPanel = splitCb.Parent;
                    while (splitRowPanel != null && !(splitRowPanel is FlowLayoutPanel)) { splitRowPanel = splitRowPanel.Parent; }
                    FlowLayoutPanel splitFlowPanel = splitRowPanel as FlowLayoutPanel;
                    if (splitFlowPanel != null) { splitFlowPanel.SetPropertyThreadSafe(p => p.BackColor = Color.LightSkyBlue); highlighted = true; }
                }

                if (!highlighted && ptzSettingsPanel != null)
                {
                    ptzSettingsPanel.SetPropertyThreadSafe(p => p.BackColor = Color.LightSkyBlue);
                }
                return;
            }

            // A parent-camera selection counts only while its combo is visible, and the first
            // matching row wins.
            MicRow micRow = micRows.FirstOrDefault(r => (r.CamCombo.SelectedItem?.ToString()?.Equals(liveInputName, StringComparison.OrdinalIgnoreCase) == true) ||
                                                       (r.ParentCamCombo.Visible && r.ParentCamCombo.SelectedItem?.ToString()?.Equals(liveInputName, StringComparison.OrdinalIgnoreCase) == true));
            if (micRow != null) { micRow.SetHighlight(true); }
            else
            {
                var splitKeyPair = splitSourceDropdowns.FirstOrDefault(kvp => kvp.Value.SelectedItem?.ToString()?.Equals(liveInputName, StringComparison.OrdinalIgnoreCase) == true);
                if (splitKeyPair.Key != null && splitEnableCheckboxes.TryGetValue(splitKeyPair.Key, out CheckBox splitCb))
                {
                    Control splitRowPanel = splitCb.Parent;
                    while (splitRowPanel != null && !(splitRowPanel is FlowLayoutPanel)) { splitRowPanel = splitRowPanel.Parent; }
                    FlowLayoutPanel splitFlowPanel = splitRowPanel as FlowLayoutPanel;
                    if (splitFlowPanel != null) splitFlowPanel.SetPropertyThreadSafe(p => p.BackColor = Color.FromArgb(255, 220, 220));
                }
            }
        }

        /// <summary>
        /// Validates the target, then sends CutDirect. Only on success does it update
        /// lastActiveCamera, lastSwitchTime, _currentlyLiveInVmix and the highlighting, and try to
        /// put the former Program on Preview. Whatever the outcome, it finishes by returning the
        /// PTZ state to Idle with its fields cleared.
        /// </summary>
        private async Task PerformNormalSwitch(string targetInputTitle, string inputThatWasProgramJustBeforeThisCut)
        {
            if (string.IsNullOrEmpty(targetInputTitle) || targetInputTitle == "None")
            {
                LogStaticMessage("Normal Switch: Aborted. Target is null or 'None'.");
                currentPtzState = PtzTransitionState.Idle;
                _isSamePhysicalCameraTransition = false;
                ptzTargetInputTitle = null;
                ptzPhysicalCameraTitle = null;
                return;
            }

            // The target must appear in the current vMixInputs list, compared without regard to
            // case. Otherwise no command is sent.
            if (!vMixInputs.Any(inp => inp.Title.Equals(targetInputTitle, StringComparison.OrdinalIgnoreCase)))
            {
                LogStaticMessage($"Normal Switch: Target '{targetInputTitle}' not found in vMix inputs. Aborting.");
                currentPtzState = PtzTransitionState.Idle;
                _isSamePhysicalCameraTransition = false;
                ptzTargetInputTitle = null;
                ptzPhysicalCameraTitle = null;
                return;
            }

            LogStaticMessage($"Normal Switch: Cutting Program to: {targetInputTitle}. Source '{inputThatWasProgramJustBeforeThisCut ?? "N/A"}' was Program.");
            // A failed cut leaves the tracking fields and highlighting as they were.
            if (await SendVmixFunction("CutDirect&Input=" + Uri.EscapeDataString(targetInputTitle)))
            {
                lastActiveCamera = targetInputTitle;
                lastSwitchTime = DateTime.Now;
                _currentlyLiveInVmix = targetInputTitle; // Update our tracking

                // Update UI highlighting based on the new Program
                UpdateActiveCameraHighlight(targetInputTitle);

                // Now, try to set the Preview bus to the input that *was* program before this specific cut,
                // as long as it's now different from the new program and is valid.
                if (!string.IsNullOrEmpty(inputThatWasProgramJustBeforeThisCut) &&
                    inputThatWasProgramJustBeforeThisCut != "None" &&
                    !inputThatWasProgramJustBeforeThisCut.Equals(targetInputTitle, StringComparison.OrdinalIgnoreCase) &&
                    vMixInputs.Any(inp => inp.Title.Equals(inputThatWasProgramJustBeforeThisCut, StringComparison.OrdinalIgnoreCase)))
                {
                    LogStaticMessage($"Setting Preview to (former Program): {inputThatWasProgramJustBeforeThisCut}");
                    // The result of the Preview call is not checked, so a failure there does not
                    // undo the cut.
                    await SendVmixFunction("PreviewInput&Input=" + Uri.EscapeDataString(inputThatWasProgramJustBeforeThisCut));
                }
                else
                {
                    LogStaticMessage($"Not explicitly setting Preview. Former Program: '{inputThatWasProgramJustBeforeThisCut ?? "N/A"}'. New Program: '{targetInputTitle}'.");
                }
            }
            else
            {
                LogStaticMessage($"Normal Switch: Failed to cut to '{targetInputTitle}'.");
            }

            // The reset runs after both a successful and a failed cut.
            currentPtzState = PtzTransitionState.Idle;
            _isSamePhysicalCameraTransition = false;
            ptzTargetInputTitle = null;
            ptzPhysicalCameraTitle = null;
        }

        /// <summary>
        /// A mic row that selects this input decides the answer: its parent camera is returned, and
        /// "None" there gives null without falling back to the name-based lookup. Only inputs that
        /// no row selects use the static lookup.
        /// </summary>
        private string GetPhysicalCameraForPtz(string virtualInputTitle)
        {
            if (string.IsNullOrEmpty(virtualInputTitle) || virtualInputTitle == "None") return null;

            MicRow row = micRows.FirstOrDefault(r => r.CamCombo.SelectedItem?.ToString()?.Equals(virtualInputTitle, StringComparison.OrdinalIgnoreCase) == true);
            if (row != null)
            {
                string parentCam = row.GetSelectedParentCamera();
                return (parentCam != "None") ? parentCam : null;
            }
            return GetPhysicalCameraForPtz_Static(virtualInputTitle, this.vMixInputs);
        }
        /// <summary>
        /// Works only for inputs of type Virtual. It takes the title up to the last " - " and
        /// returns it if an input with that exact title exists with a camera-like type. For
        /// example, "Cam1 - Close" gives "Cam1", and "A - B - C" looks for "A - B".
        /// </summary>
        public static string GetPhysicalCameraForPtz_Static(string virtualInputTitle, List<vMixInputInfo> inputs)
        {
            if (string.IsNullOrEmpty(virtualInputTitle) || virtualInputTitle == "None" || inputs == null || !inputs.Any()) return null;
            vMixInputInfo virtualInput = inputs.FirstOrDefault(i => i.Title.Equals(virtualInputTitle, StringComparison.OrdinalIgnoreCase));
            if (virtualInput == null || !virtualInput.Type.Equals("Virtual", StringComparison.OrdinalIgnoreCase)) return null;
            int separatorIndex = virtualInputTitle.LastIndexOf(" - ");
            // An index above zero requires a non-empty name before the separator, so a title
            // starting with " - " gives null.
            if (separatorIndex > 0)
            {
                string potentialPhysicalCamName = virtualInputTitle.Substring(0, separatorIndex).Trim();
                // Unlike the Virtual check above, these type names are compared with case
                // sensitivity.
                if (inputs.FirstOrDefault(inp => inp.Title.Equals(potentialPhysicalCamName, StringComparison.OrdinalIgnoreCase) && (inp.Type == "Capture" || inp.Type == "NDI" || inp.Type == "Video" || inp.Type == "DesktopCapture")) != null) return potentialPhysicalCamName;
            }
            return null;
        }

        /// <summary>
        /// Returns false without sending anything when not connected, when there is no API URL, or
        /// when there is no client. The relative path is resolved against the client's base
        /// address, and callers must escape the parameter values themselves. Disposed-client and
        /// HTTP request errors also disconnect, while any other exception only returns false.
        /// </summary>
        private async Task<bool> SendVmixFunction(string functionQuery)
        {
            if (!isConnected || string.IsNullOrEmpty(vmixApiUrl) || httpClient == null) return false;
            try
            {
                HttpResponseMessage resp = await httpClient.GetAsync("/api/?Function=" + functionQuery);
                bool isSuccess = resp.IsSuccessStatusCode;
                if (!isSuccess) LogStaticMessage($"SendVmixFunction Error: {resp.StatusCode} for {functionQuery}");
                // The status is read into isSuccess before the response is disposed.
                resp.Dispose();
                return isSuccess;
            }
            catch (ObjectDisposedException) { LogStaticMessage($"SendVmixFunction Error: HttpClient disposed for {functionQuery}. Connection likely lost."); DisconnectFromVmix(); return false; }
            catch (HttpRequestException httpEx) { LogStaticMessage($"SendVmixFunction HttpRequestException: {httpEx.Message} for {functionQuery}. Potential connection issue."); DisconnectFromVmix(); return false; }
            catch (Exception ex) { LogStaticMessage("SendVmixFunction Exception: " + ex.Message + " for " + functionQuery); return false; }
        }

        /// <summary>
        /// Removes duplicates and sorts the mics, and returns null for fewer than two distinct
        /// mics. A custom definition with exactly the same set wins first. Otherwise two mics fill
        /// splitNameFormat with the lower number first, for example [3,1,3] gives [1,3] and
        /// format(…,1,3). Three mics give null, and four or more give "SplitScreen".
        /// </summary>
        private string GetSplitKeyForMicNumbers(List<int> activeMicNumbers)
        {
            if (activeMicNumbers == null || !activeMicNumbers.Any()) return null;
            var sortedDistinctMicNumbers = activeMicNumbers.Distinct().OrderBy(n => n).ToList();
            if (sortedDistinctMicNumbers.Count < 2) return null;
            foreach (var customDef in customSplitDefinitions)
            {
                // Only the custom list is sorted here, without removing duplicates. The first
                // definition whose sorted list equals the active set is used.
                var sortedCustomMics = customDef.MicNumbers.OrderBy(n => n).ToList();
                if (sortedCustomMics.SequenceEqual(sortedDistinctMicNumbers)) return customDef.SplitKey;
            }
            if (sortedDistinctMicNumbers.Count == 2) { return string.Format(this.splitNameFormat, sortedDistinctMicNumbers[0], sortedDistinctMicNumbers[1]); }
            if (sortedDistinctMicNumbers.Count >= 4) return "SplitScreen";
            return null;
        }
    }
}
