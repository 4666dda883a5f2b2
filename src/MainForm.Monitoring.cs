/*
 * Polls the vMix HTTP API on each monitor tick and turns each mapped microphone's `meterF1` level
 * into decibels for its meter row. While monitoring, it also stops automation when someone
 * switches vMix by hand. It feeds the set of speaking mics to `dialogueDetector` and picks a
 * camera from reactions, single speakers, split views or a fallback. The cut is then carried out
 * directly, through a wide shot, or through a PTZ preset move. Later ticks hand control to
 * `HandlePtzTransition` until `currentPtzState` is back to `Idle`, and the fields
 * `ptzTargetInputTitle`, `lastActiveCamera` and `lastSwitchTime` are shared with those steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Drawing;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Multi-tick PTZ sequence state: `Idle` means normal polling, and the two awaiting states
        /// mean a wide-shot cut or a PTZ move was sent and a later tick must finish the switch.
        /// </summary>
        private enum PtzTransitionState { Idle, AwaitingWideShot, AwaitingPtzMove }

        private async void MonitorTimer_Tick(object sender, EventArgs e)
        {
            // While a PTZ sequence is in progress, the whole tick goes to `HandlePtzTransition`,
            // so no polling, meter update or new switch decision happens until the state returns
            // to `Idle`.
            if (currentPtzState != PtzTransitionState.Idle && isMonitoring)
            {
                await HandlePtzTransition();
                return;
            }

            // Without a connection every meter is pinned to the -180 dB floor so the rows show
            // silence, and monitoring is stopped because no decisions can be made.
            if (!isConnected || httpClient == null)
            {
                if (isMonitoring)
                {
                    StopMonitoring();
                }
                foreach (MicRow row in micRows)
                {
                    row.UpdateDbLevel(-180d);
                }
                return;
            }

            // The same-camera flag describes only the switch being decided now, so it is cleared
            // on every idle tick before a new decision can set it.
            if (currentPtzState == PtzTransitionState.Idle)
            {
                _isSamePhysicalCameraTransition = false;
            }

            try
            {
                HttpResponseMessage response = await httpClient.GetAsync("/api");
                if (!response.IsSuccessStatusCode)
                {
                    LogStaticMessage($"MonitorTimer_Tick: vMix API request failed with status: {response.StatusCode}");
                    foreach (MicRow row in micRows)
                    {
                        row.UpdateDbLevel(-180d);
                    }
                    if (isMonitoring)
                    {
                        SetStatusError($"vMix API Error: {response.StatusCode}");
                    }
                    await Task.Delay(250);
                    return;
                }

                string xml = await response.Content.ReadAsStringAsync();
                XDocument doc = XDocument.Parse(xml);
                // The `active` element holds the Program input number, which is resolved to a
                // title through the cached `vMixInputs` list. If it is missing or not numeric,
                // Program is treated as null and shown as "N/A".
                string activeNumberText = doc.XPathSelectElement("//vmix/active")?.Value;
                string programTitle = null;
                if (!string.IsNullOrEmpty(activeNumberText) && int.TryParse(activeNumberText, out int progNum))
                {
                    programTitle = vMixInputs.FirstOrDefault(inp => inp.Number == progNum)?.Title;
                }

                // The title from the previous tick is kept so the manual-switch check below can
                // tell whether Program changed since the last poll.
                string previousLive = _currentlyLiveInVmix;
                _currentlyLiveInVmix = programTitle;
                currentProgramDisplayLabel.SetPropertyThreadSafe(lbl =>
                {
                    lbl.Text = "Program: " + (_currentlyLiveInVmix ?? "N/A");
                });

                foreach (MicRow row in micRows)
                {
                    // A row with no selection or "None" has no mic, and a mic title no longer
                    // found in `vMixInputs` also gets the floor level.
                    string micInputTitle = row.MicCombo?.SelectedItem?.ToString() ?? "None";
                    if (micInputTitle == "None")
                    {
                        row.UpdateDbLevel(-180d);
                        continue;
                    }

                    vMixInputInfo micInput = vMixInputs.FirstOrDefault(inp => inp.Title.Equals(micInputTitle, StringComparison.OrdinalIgnoreCase));
                    if (micInput == null)
                    {
                        row.UpdateDbLevel(-180d);
                        continue;
                    }

                    // The input is looked up by key first and by number second, so a renumbered
                    // input is still found when its key matches.
                    XElement inputElement = doc.XPathSelectElement("//vmix/inputs/input[@key='" + micInput.Guid + "']")
                        ?? doc.XPathSelectElement($"//vmix/inputs/input[@number='{micInput.Number}']");
                    string meterText = inputElement?.Attribute("meterF1")?.Value;
                    double db = -180d;
                    // `meterF1` is a linear amplitude parsed with the invariant culture and
                    // converted as 20·log10: 0.5 gives about -6 dB and 0.1 gives -20 dB. Values at
                    // or below 1e-9 map to -180 dB, the same floor 1e-9 itself would yield.
                    if (meterText != null && double.TryParse(meterText, NumberStyles.Float, CultureInfo.InvariantCulture, out double meter))
                    {
                        db = meter > 1e-09 ? 20d * Math.Log10(meter) : -180d;
                    }
                    row.UpdateDbLevel(db);
                }

                // Meters keep updating when monitoring is off, but the highlight, detection and
                // switching below run only while monitoring.
                if (!isMonitoring)
                {
                    return;
                }

                UpdateActiveCameraHighlight(_currentlyLiveInVmix);

                // Program counts as expected if it is the app's last cut, the pending PTZ target,
                // or the wide shot used during a PTZ sequence. Any other change means someone
                // switched vMix directly.
                bool isExpectedProgram = false;
                if (string.Equals(_currentlyLiveInVmix, lastActiveCamera, StringComparison.OrdinalIgnoreCase))
                {
                    isExpectedProgram = true;
                }
                else if (ptzTargetInputTitle != null && string.Equals(_currentlyLiveInVmix, ptzTargetInputTitle, StringComparison.OrdinalIgnoreCase))
                {
                    isExpectedProgram = true;
                }
                else if (currentPtzState != PtzTransitionState.Idle && useWideShotFeature && wideShotCameraTitle != "None" && !string.IsNullOrEmpty(wideShotCameraTitle) && string.Equals(_currentlyLiveInVmix, wideShotCameraTitle, StringComparison.OrdinalIgnoreCase))
                {
                    isExpectedProgram = true;
                }

                // An empty `previousLive`, as on the first poll, never counts as a manual switch,
                // so starting monitoring does not stop it at once.
                if (!string.Equals(_currentlyLiveInVmix, previousLive, StringComparison.OrdinalIgnoreCase) && !isExpectedProgram && !string.IsNullOrEmpty(previousLive))
                {
                    LogStaticMessage($"Manual vMix switch detected. Program changed from '{previousLive}' to '{_currentlyLiveInVmix}'. App's last cut was to '{lastActiveCamera}'. Stopping monitoring.");
                    StopMonitoring();
                    SetStatus("Status: Stopped (Manual vMix Switch)", MonitoringStoppedOrange, Color.Black);
                    return;
                }

                // A mic counts as active when its level is at or above `sensitivityDb`, e.g. -26
                // dB against -30. It is added to `activeMics` even without a camera, but only mics
                // with a camera enter `activeMicCameras` for the fallback choice.
                HashSet<string> activeMics = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<(string MicTitle, string CameraTitle, double Db)> activeMicCameras = new List<(string MicTitle, string CameraTitle, double Db)>();
                foreach (MicRow row in micRows)
                {
                    string micInputTitle = row.MicCombo?.SelectedItem?.ToString() ?? "None";
                    if (micInputTitle == "None")
                    {
                        continue;
                    }

                    vMixInputInfo micInput = vMixInputs.FirstOrDefault(inp => inp.Title.Equals(micInputTitle, StringComparison.OrdinalIgnoreCase));
                    if (micInput == null)
                    {
                        continue;
                    }

                    XElement inputElement = doc.XPathSelectElement("//vmix/inputs/input[@key='" + micInput.Guid + "']")
                        ?? doc.XPathSelectElement($"//vmix/inputs/input[@number='{micInput.Number}']");
                    string meterText = inputElement?.Attribute("meterF1")?.Value;
                    double db = -180d;
                    if (meterText != null && double.TryParse(meterText, NumberStyles.Float, CultureInfo.InvariantCulture, out double meter))
                    {
                        db = meter > 1e-09 ? 20d * Math.Log10(meter) : -180d;
                    }

                    if (db >= sensitivityDb)
                    {
                        activeMics.Add(micInputTitle);
                        string camTitle = row.CamCombo?.SelectedItem?.ToString() ?? "None";
                        if (camTitle != "None")
                        {
                            activeMicCameras.Add((micInputTitle, camTitle, db));
                        }
                    }
                }

                // One sample is added per monitoring tick, including an empty set when nobody
                // speaks, and the history is analysed right after.
                dialogueDetector.AddSample(activeMics);
                var metrics = dialogueDetector.AnalyzeHistory();

                // Auto-learning lets the detector adjust its own thresholds, and the new values
                // are copied into the panel. Each slider value is clamped to that slider's own
                // range, and the reaction factor is kept for the on-air timing below.
                bool autoLearning = dialogueDetectorEnabled && (advancedLearningPanel?.EnableAutoLearningCheckbox.Checked ?? false);
                if (autoLearning)
                {
                    dialogueDetector.AdaptThresholds();
                    if (advancedLearningPanel != null)
                    {
                        var basicThresholds = dialogueDetector.GetCurrentBasicThresholds();
                        var advancedParameters = dialogueDetector.GetCurrentAdvancedParameters();
                        int reactionWindowMs = dialogueDetector.GetCurrentReactionTimeWindowMs();
                        int reactionFactorPercent = dialogueDetector.GetCurrentReactionMinOnAirFactorPercent();
                        _currentActiveReactionMinOnAirFactorPercent = reactionFactorPercent;
                        advancedLearningPanel.SetThresholdsFromEngine(basicThresholds.Item1, basicThresholds.Item2, basicThresholds.Item3, basicThresholds.Item4, reactionWindowMs, reactionFactorPercent);
                        advancedLearningPanel.DbVarianceSlider.Value = Math.Clamp(advancedParameters.Item1, advancedLearningPanel.DbVarianceSlider.Minimum, advancedLearningPanel.DbVarianceSlider.Maximum);
                        advancedLearningPanel.OverlapToleranceSlider.Value = Math.Clamp(advancedParameters.Item2, advancedLearningPanel.OverlapToleranceSlider.Minimum, advancedLearningPanel.OverlapToleranceSlider.Maximum);
                        advancedLearningPanel.ReactionSensitivitySlider.Value = Math.Clamp(advancedParameters.Item3, advancedLearningPanel.ReactionSensitivitySlider.Minimum, advancedLearningPanel.ReactionSensitivitySlider.Maximum);
                        advancedLearningPanel.UpdateLabels();
                    }
                }

                this.SetPropertyThreadSafe(f =>
                {
                    UpdateDialogueThresholdsLabel();
                });

                // Target priority is: a quick reaction's camera, then the one speaking mic's
                // camera, then an enabled split source for the mic-number combination. If none of
                // these gives a usable title, `GetFallbackInput` decides.
                string desiredTargetTitle = null;
                bool reactionPrioritized = false;
                if (dialogueDetectorEnabled && metrics.IsConsideredDialogue)
                {
                    if (metrics.IsQuickReaction && !string.IsNullOrEmpty(metrics.ReactingSpeaker))
                    {
                        MicRow reactingRow = micRows.FirstOrDefault(r => r.MicCombo.SelectedItem?.ToString()?.Equals(metrics.ReactingSpeaker, StringComparison.OrdinalIgnoreCase) ?? false);
                        if (reactingRow != null)
                        {
                            string reactingCam = reactingRow.CamCombo.SelectedItem?.ToString();
                            if (!string.IsNullOrEmpty(reactingCam) && reactingCam != "None")
                            {
                                desiredTargetTitle = reactingCam;
                                reactionPrioritized = true;
                                LogStaticMessage($"[AI REACTION DECISION] Prioritizing '{metrics.ReactingSpeaker}' (cam: '{desiredTargetTitle}') due to reaction to '{metrics.PreviousSignificantSpeaker}'.");
                            }
                        }
                    }

                    if (!reactionPrioritized)
                    {
                        // Participant titles become positive mic numbers, duplicates removed and
                        // sorted, so the split key for a pair like {3, 1} is built from 1 then 3
                        // and does not depend on who spoke first.
                        List<int> micNumbers = metrics.SignificantParticipants
                            .Select(GetMicNumberFromMicTitle)
                            .Where(n => n > 0)
                            .Distinct()
                            .OrderBy(n => n)
                            .ToList();
                        if (micNumbers.Count == 1)
                        {
                            int micNum = micNumbers.First();
                            // The row is found by its label ending in a space plus the number, so
                            // mic 2 matches a label ending in " 2" but not one ending in "12".
                            desiredTargetTitle = micRows.FirstOrDefault(r => r.MicLabel.Text.EndsWith($" {micNum}"))?.CamCombo.SelectedItem?.ToString() ?? "None";
                        }
                        else if (micNumbers.Count > 1)
                        {
                            // A split is used only if a key exists for this combination, its
                            // checkbox is ticked and its source is not "None". Otherwise the
                            // target stays null and the fallback is used.
                            string splitKey = GetSplitKeyForMicNumbers(micNumbers);
                            if (splitKey != null && splitEnableCheckboxes.TryGetValue(splitKey, out CheckBox splitCheckbox) && splitCheckbox.Checked && splitSourceDropdowns.TryGetValue(splitKey, out ComboBox splitCombo))
                            {
                                string splitSource = splitCombo.SelectedItem?.ToString() ?? "None";
                                desiredTargetTitle = splitSource != "None" ? splitSource : null;
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(desiredTargetTitle) || desiredTargetTitle == "None")
                {
                    desiredTargetTitle = GetFallbackInput(activeMicCameras, metrics);
                }

                bool hasTarget = !string.IsNullOrEmpty(desiredTargetTitle) && desiredTargetTitle != "None";
                bool isDifferentFromLive = !string.Equals(desiredTargetTitle, _currentlyLiveInVmix, StringComparison.OrdinalIgnoreCase);
                // A reaction shortens the minimum on-air time only when the previous significant
                // speaker is the mic whose camera is live now. For example, 2000 ms with a 50 %
                // factor gives 1000 ms.
                double requiredOnAirMs = minOnAirTime;
                if (reactionPrioritized)
                {
                    string liveMicTitle = null;
                    MicRow liveRow = micRows.FirstOrDefault(r => r.CamCombo.SelectedItem?.ToString()?.Equals(_currentlyLiveInVmix, StringComparison.OrdinalIgnoreCase) ?? false);
                    if (liveRow != null)
                    {
                        liveMicTitle = liveRow.MicCombo.SelectedItem?.ToString();
                    }
                    if (!string.IsNullOrEmpty(metrics.PreviousSignificantSpeaker) && metrics.PreviousSignificantSpeaker.Equals(liveMicTitle, StringComparison.OrdinalIgnoreCase))
                    {
                        requiredOnAirMs = minOnAirTime * (_currentActiveReactionMinOnAirFactorPercent / 100d);
                        LogStaticMessage($"[REACTION TIMING] Reduced minOnAirTime to {requiredOnAirMs}ms for reaction (Factor: {_currentActiveReactionMinOnAirFactorPercent}%).");
                    }
                }

                bool onAirTimeElapsed = (DateTime.Now - lastSwitchTime).TotalMilliseconds >= requiredOnAirMs;
                // A cut needs all three conditions: a real target, one that differs from Program,
                // and enough time on air since the last switch.
                if (!(hasTarget && isDifferentFromLive && onAirTimeElapsed))
                {
                    return;
                }

                // A target counts as a virtual PTZ preset only if its vMix type is "Virtual" and
                // it maps to a physical camera.
                bool targetIsVirtualPtz = (vMixInputs.FirstOrDefault(i => i.Title.Equals(desiredTargetTitle, StringComparison.OrdinalIgnoreCase))?.Type.Equals("Virtual", StringComparison.OrdinalIgnoreCase) ?? false)
                    && GetPhysicalCameraForPtz(desiredTargetTitle) != null;
                string targetPhysicalCamera = targetIsVirtualPtz ? GetPhysicalCameraForPtz(desiredTargetTitle) : null;
                string livePhysicalCamera = GetPhysicalCameraForPtz(_currentlyLiveInVmix);
                // When both Program and the target sit on the same physical PTZ camera, a direct
                // cut would show that camera moving on air.
                _isSamePhysicalCameraTransition = livePhysicalCamera != null && targetPhysicalCamera != null && livePhysicalCamera == targetPhysicalCamera;

                string wideShotTitle = null;
                // A wide shot is usable only if it is enabled, exists in vMix, and is neither the
                // target nor the current Program.
                if (useWideShotFeature && wideShotCameraTitle != "None" && !string.IsNullOrEmpty(wideShotCameraTitle)
                    && vMixInputs.Any(i => i.Title.Equals(wideShotCameraTitle, StringComparison.OrdinalIgnoreCase))
                    && !wideShotCameraTitle.Equals(desiredTargetTitle, StringComparison.OrdinalIgnoreCase)
                    && !wideShotCameraTitle.Equals(_currentlyLiveInVmix, StringComparison.OrdinalIgnoreCase))
                {
                    wideShotTitle = wideShotCameraTitle;
                }

                // The wide-shot path is taken when a wide shot is usable and either the target is
                // a PTZ preset or the live input is on a physical PTZ camera.
                bool useWideShotPath = wideShotTitle != null && (targetIsVirtualPtz || livePhysicalCamera != null && !targetIsVirtualPtz);
                // This branch only logs, so no switch happens this tick and the decision is made
                // again on the next one.
                if (_isSamePhysicalCameraTransition && !useWideShotPath)
                {
                    LogStaticMessage($"Rule Block: Target '{desiredTargetTitle}' is on same live physical camera '{livePhysicalCamera}' AND no Wide Shot path. Switch DISALLOWED to avoid showing PTZ move on Program.");
                }
                else if (useWideShotPath)
                {
                    LogStaticMessage($"[PTZ Initiating] via Wide Shot '{wideShotTitle}' for target '{desiredTargetTitle}'. From: '{_currentlyLiveInVmix}'");
                    ptzTargetInputTitle = desiredTargetTitle;
                    ptzPhysicalCameraTitle = targetPhysicalCamera;
                    // After the wide-shot cut succeeds, it is recorded as the app's last cut so
                    // the manual-switch check accepts it. The final target is loaded into Preview,
                    // and `AwaitingWideShot` passes the remaining steps to `HandlePtzTransition`
                    // on later ticks.
                    if (await SendVmixFunction("CutDirect&Input=" + Uri.EscapeDataString(wideShotTitle)))
                    {
                        lastActiveCamera = wideShotTitle;
                        lastSwitchTime = DateTime.Now;
                        _currentlyLiveInVmix = wideShotTitle;
                        UpdateActiveCameraHighlight(wideShotTitle);
                        if (vMixInputs.Any(i => i.Title.Equals(desiredTargetTitle, StringComparison.OrdinalIgnoreCase)))
                        {
                            LogStaticMessage("Setting Preview to FINAL target: " + desiredTargetTitle + " while Wide Shot is active.");
                            await SendVmixFunction("PreviewInput&Input=" + Uri.EscapeDataString(desiredTargetTitle));
                        }
                        ptzActionInitiatedTime = DateTime.Now;
                        currentPtzState = PtzTransitionState.AwaitingWideShot;
                    }
                    else
                    {
                        // If the wide-shot cut fails, the PTZ fields are cleared and the state
                        // stays `Idle`, so the next tick starts a fresh decision.
                        LogStaticMessage("[PTZ Error] Failed to cut to Wide Shot. Aborting PTZ sequence.");
                        ptzTargetInputTitle = null;
                        ptzPhysicalCameraTitle = null;
                        currentPtzState = PtzTransitionState.Idle;
                    }
                }
                else if (targetIsVirtualPtz)
                {
                    LogStaticMessage($"[PTZ Initiating] Direct command for Virtual Input Preset '{desiredTargetTitle}'. From: '{_currentlyLiveInVmix}'. Cam moving on Program (if not wide shot).");
                    ptzTargetInputTitle = desiredTargetTitle;
                    ptzPhysicalCameraTitle = targetPhysicalCamera;
                    // Only the camera move is sent here, and Program is not changed. The
                    // `AwaitingPtzMove` state makes later ticks run `HandlePtzTransition`, which
                    // finishes the switch to the target.
                    if (await SendVmixFunction("PTZMoveToVirtualInputPosition&Input=" + Uri.EscapeDataString(ptzTargetInputTitle)))
                    {
                        ptzActionInitiatedTime = DateTime.Now;
                        currentPtzState = PtzTransitionState.AwaitingPtzMove;
                        LogStaticMessage($"[PTZ State] Direct PTZ command for '{ptzTargetInputTitle}' sent. Waiting for PTZ move ({ptzMoveDelayMs}ms) before cutting to it.");
                    }
                    else
                    {
                        LogStaticMessage("[PTZ State Error] Direct PTZMoveToVirtualInputPosition FAILED for '" + ptzTargetInputTitle + "'. Resetting.");
                        SetStatusError("PTZ Move Error for " + ptzTargetInputTitle);
                        currentPtzState = PtzTransitionState.Idle;
                        ptzTargetInputTitle = null;
                        ptzPhysicalCameraTitle = null;
                    }
                }
                else
                {
                    await PerformNormalSwitch(desiredTargetTitle, _currentlyLiveInVmix);
                }
            }
            catch (ObjectDisposedException ex)
            {
                LogStaticMessage("MonitorTick Error: HttpClient disposed. " + ex.Message);
                SetStatusError("Connection lost (HttpClient disposed).");
                DisconnectFromVmix();
            }
            catch (HttpRequestException ex)
            {
                LogStaticMessage("MonitorTick HttpRequestException: " + ex.Message + ". Possible vMix connection issue.");
                SetStatusError("vMix Connection Error: " + ex.Message);
                if (isMonitoring)
                {
                    StopMonitoring();
                }
            }
            catch (Exception ex)
            {
                LogStaticMessage("MonitorTick Unhandled Error: " + ex.ToString() + ". Stopping monitoring.");
                SetStatusError("Runtime Error: " + ex.Message);
                StopMonitoring();
            }
        }
    }
}
