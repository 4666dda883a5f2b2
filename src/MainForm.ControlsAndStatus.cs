/*
 * Builds and wires the main form's controls: the strip of PTZ settings, scroll panels for the mic
 * and split tabs, the tuning controls for sensitivity, on-air time and AI dialogue, and the
 * coloured status label. InitializeUIControls first loads each control from its backing field,
 * clamped to the control's range. It then hooks a handler that writes user changes back to that
 * field, so the fields and controls stay in step. Every status change passes through SetStatus,
 * and SetStatusMonitoring also keeps the advanced panel's scroll position across the change.
 * LoadInitialConfig tries three config paths in turn and falls back to UI defaults.
 */
namespace SmartMixDirector;

public partial class MainForm : Form
{
    // Method for creating and placing PTZ setting controls
    private void CreatePtzControls()
    {
        // Create main PTZ settings panel
        ptzSettingsPanel = new Panel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(5, 3, 5, 3),
            Name = "ptzSettingsPanelExt",
            BackColor = System.Drawing.SystemColors.Control
        };

        // Create panel that will hold the PTZ controls
        FlowLayoutPanel ptzContainer = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            FlowDirection = FlowDirection.LeftToRight,
            Padding = Padding.Empty
        };

        // Create wide shot controls
        wideShotLabel = new Label
        {
            Text = "Wide Shot:",
            AutoSize = true,
            Margin = new Padding(3, 6, 3, 0),
            Anchor = AnchorStyles.Left
        };

        // DropDownList lets the user pick only from existing items, and no items are added here,
        // so the list must be filled elsewhere before it offers a choice.
        wideShotComboBox = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Width = 130,
            Margin = new Padding(0, 3, 8, 3),
            Anchor = AnchorStyles.Left
        };
        // Relies on mainToolTip already being assigned when this method runs, because the fallback
        // creation in InitializeUIControls only covers calls made after it.
        mainToolTip.SetToolTip(wideShotComboBox, "Wide Shot Camera:\nUsed to mask PTZ movements.\nChosen input shows during transitions.");

        useWideShotCheckbox = new CheckBox
        {
            Text = "Use Wide",
            AutoSize = true,
            Margin = new Padding(0, 6, 8, 0),
            Anchor = AnchorStyles.Left
        };
        mainToolTip.SetToolTip(useWideShotCheckbox, "Use Wide Shot:\nEnable this to cut to a wide shot while PTZ cameras move.");

        // Add control for PTZ delay timing
        ptzDelayLabel = new Label
        {
            Text = "PTZ Delay(ms):",
            AutoSize = true,
            Margin = new Padding(0, 6, 3, 0),
            Anchor = AnchorStyles.Left
        };

        // Raising Minimum to 200 pulls the default Value up to 200, so the control shows 200 until
        // InitializeUIControls copies ptzMoveDelayMs into it.
        ptzMoveDelayUpDown = new NumericUpDown
        {
            Minimum = 200,
            Maximum = 5000,
            Increment = 100,
            Width = 70,
            Margin = new Padding(0, 3, 5, 3),
            Anchor = AnchorStyles.Left
        };
        // The arrows step by 100 within 200 to 5000 ms, but a typed value such as 250 is still
        // accepted.
        mainToolTip.SetToolTip(ptzMoveDelayUpDown, "PTZ Move Delay (ms):\nTime for the PTZ camera to complete movement before switching.");

        ((System.ComponentModel.ISupportInitialize)ptzMoveDelayUpDown).BeginInit();

        // Add controls to the container panel
        ptzContainer.Controls.AddRange(new Control[] {
            wideShotLabel, wideShotComboBox, useWideShotCheckbox,
            ptzDelayLabel, ptzMoveDelayUpDown
        });

        // Add container panel to the main panel
        ptzSettingsPanel.Controls.Add(ptzContainer);

        ((System.ComponentModel.ISupportInitialize)ptzMoveDelayUpDown).EndInit();
    }

    // Method to add the PTZ panel to MainForm's Controls collection
    private void SetupPtzPanelOnMainForm()
    {
        // Ensure ptzSettingsPanel is initialized
        if (ptzSettingsPanel == null) CreatePtzControls();

        // Check if the panel is already added before trying to add it again
        if (!Controls.Contains(ptzSettingsPanel)) Controls.Add(ptzSettingsPanel);
    }

    // Setup scrollable panels for tabs
    private void SetupScrollablePanels()
    {
        // --- Setup Mics Tab ---
        if (micsTab != null) micsTab.AutoScroll = false;
        // An existing panel is reused, so rows already inside it survive a repeat call; only its
        // layout properties are reapplied.
        if (micRowsScrollPanel == null) micRowsScrollPanel = new Panel();
        // The tab's own scrolling is turned off just above and this panel fills the tab with
        // AutoScroll on, so only one scrollbar appears for the rows.
        micRowsScrollPanel.Dock = DockStyle.Fill;
        micRowsScrollPanel.AutoScroll = true;
        micRowsScrollPanel.BorderStyle = BorderStyle.None;
        micRowsScrollPanel.Margin = Padding.Empty;
        micRowsScrollPanel.Padding = Padding.Empty;

        // Add panel to tab if not already included
        if (micsTab != null && !micsTab.Controls.Contains(micRowsScrollPanel))
        {
            // Clear removes every control the tab held before, leaving the scroll panel as its
            // only child. This only happens when the panel is not yet on the tab, so a repeat call
            // does not wipe the rows.
            micsTab.Controls.Clear();
            micsTab.Controls.Add(micRowsScrollPanel);
        }

        // --- Setup Splits Tab ---
        if (splitsTab != null) splitsTab.AutoScroll = false;
        // Same reuse-or-create rule as the mic panel: a repeat call keeps the existing rows and
        // only reapplies the layout settings.
        if (splitsRowsScrollPanel == null) splitsRowsScrollPanel = new Panel();
        splitsRowsScrollPanel.Dock = DockStyle.Fill;
        splitsRowsScrollPanel.AutoScroll = true;
        splitsRowsScrollPanel.BorderStyle = BorderStyle.None;
        splitsRowsScrollPanel.Margin = Padding.Empty;
        splitsRowsScrollPanel.Padding = Padding.Empty;

        // Add panel to tab if not already included
        if (splitsTab != null && !splitsTab.Controls.Contains(splitsRowsScrollPanel))
        {
            // As with the mics tab, anything else on the splits tab is removed so the scroll panel
            // becomes its sole child.
            splitsTab.Controls.Clear();
            splitsTab.Controls.Add(splitsRowsScrollPanel);
        }
    }

    // Method to configure UI controls
    private void InitializeUIControls()
    {
        // Start and end markers in the log bracket this method, so a failure partway shows up as a
        // missing End line.
        LogStaticMessage("[MainForm.InitializeUIControls] Start.");

        // ToolTip should be set up by Designer, but ensure it's valid and enabled
        if (mainToolTip == null) // If .Designer.cs failed to initialize it
        {
            LogStaticMessage("[MainForm.InitializeUIControls] CRITICAL: mainToolTip is NULL during InitializeUIControls. This should not happen.");
            // The fallback tooltip gets the same delays set below, so tooltips still behave
            // normally if the designer did not create one.
            mainToolTip = new ToolTip(); // Fallback - this implies deeper problems.
            if (components == null)
            {
                // components may be null when the designer added nothing disposable, so a
                // container is created to hold the tooltip.
                components = new System.ComponentModel.Container();
            }

            // Registering the tooltip in components ties its disposal to the form's container.
            components.Add(mainToolTip);
            // The tooltip stays up for 20 s, appears after 0.5 s and reappears after 0.3 s when
            // the pointer moves between controls.
            mainToolTip.AutoPopDelay = 20000; mainToolTip.InitialDelay = 500; mainToolTip.ReshowDelay = 300;
            mainToolTip.UseAnimation = true; mainToolTip.UseFading = true;
        }

        // Forced on even when the designer created the tooltip, because an inactive ToolTip shows
        // nothing set on any control.
        mainToolTip.Active = true; // Ensure it's active
        LogStaticMessage($"[MainForm.InitializeUIControls] mainToolTip.Active = {mainToolTip.Active}");

        // Default reaction min-on-air factor
        _currentActiveReactionMinOnAirFactorPercent = 60;

        // Set up vMix connection controls with tooltips
        mainToolTip.SetToolTip(vMixApiIpTextBox, "vMix API IP Address (e.g., 127.0.0.1 or hostname).");
        mainToolTip.SetToolTip(vMixApiPortTextBox, "vMix API Port (Default: 8088. Configured in vMix Web Controller settings).");

        // Sync learning panel sliders
        if (advancedLearningPanel != null && dialogueDetector != null)
        {
            // A TrackBar throws ArgumentOutOfRangeException for a Value outside Minimum..Maximum,
            // so the detector's figure is clamped. For example, 9000 with a Maximum of 5000 would
            // show 5000.
            advancedLearningPanel.ReactionTimeWindowSlider.Value =
                Math.Clamp(dialogueDetector.GetCurrentReactionTimeWindowMs(),
                    advancedLearningPanel.ReactionTimeWindowSlider.Minimum,
                    advancedLearningPanel.ReactionTimeWindowSlider.Maximum);

            // Same clamping for the reaction factor, so a detector value beyond the slider's range
            // cannot throw here.
            advancedLearningPanel.ReactionMinOnAirFactorSlider.Value =
                Math.Clamp(dialogueDetector.GetCurrentReactionMinOnAirFactorPercent(),
                    advancedLearningPanel.ReactionMinOnAirFactorSlider.Minimum,
                    advancedLearningPanel.ReactionMinOnAirFactorSlider.Maximum);
        }

        // Configure sensitivity threshold control
        thresholdLabel.Text = "Sensitivity Threshold (dB)";
        // The range runs from -60.0 to 0.0 dB with one decimal and 0.5 steps. A stored
        // sensitivityDb of -72.3 is therefore shown as -60.0.
        thresholdUpDown.Minimum = -60.0m;
        thresholdUpDown.Maximum = 0.0m;
        thresholdUpDown.DecimalPlaces = 1;
        thresholdUpDown.Increment = 0.5m;
        // If a ValueChanged handler is already attached when Value changes here, it runs and
        // writes the clamped number back into sensitivityDb.
        thresholdUpDown.Value = Math.Clamp((decimal)sensitivityDb, thresholdUpDown.Minimum, thresholdUpDown.Maximum);

        // Ensure the event handler is cleanly re-added
        thresholdUpDown.ValueChanged -= thresholdUpDown_ValueChanged;
        // Removing a handler that was never attached does nothing, so this pair leaves exactly one
        // subscription on the first call and on every repeat call.
        thresholdUpDown.ValueChanged += thresholdUpDown_ValueChanged;
        // Called directly because ValueChanged does not fire when the new Value equals the old
        // one, and the label would otherwise keep stale text.
        UpdateThresholdValueLabel();

        mainToolTip.SetToolTip(thresholdUpDown,
            "Audio Sensitivity Threshold (dB):\nMinimum mic level to count as active.\nLower = more sensitive.\nUsed for raw level switching only.");

        // Configure minimum on-air time control
        minOnAirLabel.Text = "Min. On-Air Time (ms)";
        // The range is 500 to 10000 ms in 100 ms steps. A stored minOnAirTime of 200 shows as 500,
        // and 12000 shows as 10000.
        minOnAirUpDown.Minimum = 500;
        minOnAirUpDown.Maximum = 10000;
        minOnAirUpDown.Increment = 100;
        minOnAirUpDown.Value = Math.Clamp((decimal)minOnAirTime, minOnAirUpDown.Minimum, minOnAirUpDown.Maximum);

        // Ensure the event handler is cleanly re-added
        minOnAirUpDown.ValueChanged -= minOnAirUpDown_ValueChanged;
        // The handler only stores the value in minOnAirTime; no label is refreshed for this
        // control.
        minOnAirUpDown.ValueChanged += minOnAirUpDown_ValueChanged;
        mainToolTip.SetToolTip(minOnAirUpDown, "Minimum time a camera stays on-air after switching.\nHigher = more stable. Lower = quicker cuts.");

        // Set up dialogue detection controls
        dialogueDetectorEnableCheckbox.Checked = dialogueDetectorEnabled;
        // Checked is set before the handler pair below, so on a first call this assignment does
        // not run dialogueDetectorEnableCheckbox_CheckedChanged unless another handler is
        // attached.
        dialogueDetectorEnableCheckbox.Text = "Enable AI Dialogue Logic";

        // Ensure the event handler is cleanly re-added
        dialogueDetectorEnableCheckbox.CheckedChanged -= dialogueDetectorEnableCheckbox_CheckedChanged;
        // Hooked after the initial Checked value is set, so user toggles from now on go to the
        // handler that updates the detector and status.
        dialogueDetectorEnableCheckbox.CheckedChanged += dialogueDetectorEnableCheckbox_CheckedChanged;
        mainToolTip.SetToolTip(dialogueDetectorEnableCheckbox,
            "Enable AI Dialogue Logic:\nWhen ON, system analyzes patterns and reactions.\nWhen OFF, only raw audio triggers switching.");

        // The slider maps 0 to 100 onto a fraction of 0 to 1.
        dialogueDetectorLabel.Text = "General AI Sensitivity";
        dialogueDetectorTrackBar.Minimum = 0;
        dialogueDetectorTrackBar.Maximum = 100;
        // dialogueSensitivity 0.375 becomes 37.5 and the int cast truncates it to 37. On the way
        // back, the handler turns 37 into 0.37.
        dialogueDetectorTrackBar.Value = Math.Clamp((int)(dialogueSensitivity * 100), 0, 100);

        // Ensure the event handler is cleanly re-added
        dialogueDetectorTrackBar.ValueChanged -= dialogueDetectorTrackBar_ValueChanged;
        // Keeps a single subscription, so each slider move updates dialogueSensitivity and the
        // detector once.
        dialogueDetectorTrackBar.ValueChanged += dialogueDetectorTrackBar_ValueChanged;
        mainToolTip.SetToolTip(dialogueDetectorTrackBar,
            "AI Dialogue Sensitivity:\nHigher = more sensitive to subtle interactions.\nLower = responds only to clear, dominant speech.");

        // Fills the value and threshold labels from the slider and the detector now. The same two
        // calls run again at the end, after the PTZ values are set.
        UpdateDialogueDetectorLabel();
        UpdateDialogueThresholdsLabel();

        // Ensure the event handlers for PTZ controls are properly set
        if (wideShotComboBox != null)
        {
            // Only the handler is wired; the combo's selection is not restored from
            // wideShotCameraTitle here.
            wideShotComboBox.SelectedIndexChanged -= WideShotComboBox_SelectedIndexChanged; // Prevent double hooking
            wideShotComboBox.SelectedIndexChanged += WideShotComboBox_SelectedIndexChanged;
        }

        if (useWideShotCheckbox != null)
        {
            useWideShotCheckbox.CheckedChanged -= UseWideShotCheckbox_CheckedChanged; // Prevent double hooking
            useWideShotCheckbox.CheckedChanged += UseWideShotCheckbox_CheckedChanged;
            // Set after hooking, so if Checked actually changes the handler runs, logs, and stores
            // the same value back into useWideShotFeature.
            useWideShotCheckbox.Checked = useWideShotFeature;
        }

        if (ptzMoveDelayUpDown != null)
        {
            ptzMoveDelayUpDown.ValueChanged -= PtzMoveDelayUpDown_ValueChanged; // Prevent double hooking
            ptzMoveDelayUpDown.ValueChanged += PtzMoveDelayUpDown_ValueChanged;
            // A stored ptzMoveDelayMs of 7000 is clamped to 5000. That differs from the control's
            // starting 200, so the handler fires and ptzMoveDelayMs becomes 5000.
            ptzMoveDelayUpDown.Value = Math.Clamp(ptzMoveDelayMs, (int)ptzMoveDelayUpDown.Minimum, (int)ptzMoveDelayUpDown.Maximum);
        }

        // Set initial control states for when app starts / on reset (non-connected state)
        connectButton.Enabled = true;

        // Button text will be set correctly by UpdateControlButtonStates() when it determines the state
        removeMicButton.Text = "Remove Mic";

        // Set tooltips for main control buttons
        mainToolTip.SetToolTip(connectButton, "Connect to or disconnect from vMix.");
        // The keyboard shortcuts named in these texts are only described here; no key bindings are
        // created in this method.
        mainToolTip.SetToolTip(startButton, "Start monitoring and camera switching.");
        mainToolTip.SetToolTip(stopButton, "Stop camera switching.");
        mainToolTip.SetToolTip(addMicButton, "Add a new Mic-Camera mapping.");
        mainToolTip.SetToolTip(removeMicButton, "Remove the last Mic-Camera mapping.");
        mainToolTip.SetToolTip(saveButton, "Save current settings (Ctrl+S).");
        mainToolTip.SetToolTip(saveAsButton, "Save configuration as a new file (Ctrl+Shift+S).");
        mainToolTip.SetToolTip(loadButton, "Load settings from file (Ctrl+O).");
        mainToolTip.SetToolTip(lastButton, "Reload the last-used configuration (Ctrl+Shift+L).");

        // Log final tooltip and threshold control state
        LogStaticMessage($"[MainForm] mainToolTip.Active (end of InitializeUIControls) = {mainToolTip.Active}");
        // Logging IsHandleCreated helps tell whether the control had been shown yet when its
        // properties were set.
        LogStaticMessage($"[MainForm] thresholdUpDown.Visible = {thresholdUpDown.Visible}, thresholdUpDown.Enabled = {thresholdUpDown.Enabled}, IsHandleCreated: {thresholdUpDown.IsHandleCreated}");

        // Runs after every value and handler above has been applied, so the labels reflect the
        // final state.
        UpdateDialogueDetectorLabel(); // Update AI sensitivity labels if any other controls depend on them
        UpdateDialogueThresholdsLabel(); // Update active threshold descriptions
        LogStaticMessage("[MainForm.InitializeUIControls] End.");
    }

    // --- PTZ Control Event Handler Implementations ---
    private void WideShotComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (wideShotComboBox != null)
        {
            // A null SelectedItem, meaning nothing is chosen, is stored as the text "None".
            wideShotCameraTitle = wideShotComboBox.SelectedItem?.ToString() ?? "None";
            LogStaticMessage("[UI Change] Wide shot camera set to: " + wideShotCameraTitle);
        }
    }

    private void UseWideShotCheckbox_CheckedChanged(object? sender, EventArgs e)
    {
        if (useWideShotCheckbox != null)
        {
            // Copies the checkbox into useWideShotFeature whenever it changes, including the
            // programmatic assignment in InitializeUIControls.
            useWideShotFeature = useWideShotCheckbox.Checked;
            LogStaticMessage($"[UI Change] Use Wide Shot feature set to: {useWideShotFeature}");
        }
    }

    private void PtzMoveDelayUpDown_ValueChanged(object? sender, EventArgs e)
    {
        if (ptzMoveDelayUpDown != null)
        {
            // The decimal Value is cast to int; hand-typed values that are not multiples of 100,
            // such as 250, are kept as they are.
            ptzMoveDelayMs = (int)ptzMoveDelayUpDown.Value;
            LogStaticMessage($"[UI Change] PTZ Move Delay set to: {ptzMoveDelayMs}ms");
        }
    }

    // --- UI Change Handler Implementations for Original Basic Sensitivity ---
    private void thresholdUpDown_ValueChanged(object? sender, EventArgs e)
    {
        // Converts the decimal to the double field, then refreshes the label so it matches the
        // control.
        sensitivityDb = (double)thresholdUpDown.Value;
        UpdateThresholdValueLabel();
    }

    private void UpdateThresholdValueLabel()
    {
        if (thresholdValueLabel != null)
        {
            // F1 gives one decimal, so -42.5 reads "Current: -42.5 dB".
            thresholdValueLabel.Text = $"Current: {thresholdUpDown.Value:F1} dB";
        }
    }

    private void minOnAirUpDown_ValueChanged(object? sender, EventArgs e)
    {
        // Stores the value only; nothing else reacts to this change here.
        minOnAirTime = (int)minOnAirUpDown.Value;
    }

    private void dialogueDetectorEnableCheckbox_CheckedChanged(object? sender, EventArgs e)
    {
        dialogueDetectorEnabled = dialogueDetectorEnableCheckbox.Checked;
        // Passes the change on with isLoadingConfig false, marking it as a user edit rather than a
        // config load.
        UpdateDialogueDetectorSettingsFromPanel(sender!, isLoadingConfig: false);

        // The status banner is rebuilt only while monitoring; when idle, the current status text
        // is left alone.
        if (isMonitoring)
        {
            // Re-evaluate status based on current UI state
            bool advSettings = this.advancedLearningPanel?.AdvancedSettingsCheckbox.Checked ?? false;
            bool autoLearn = this.advancedLearningPanel?.EnableAutoLearningCheckbox.Checked ?? false;
            SetStatusMonitoring(advSettings, autoLearn);
        }

        LogStaticMessage($"AI Dialogue Logic global enable set to: {dialogueDetectorEnabled}");
    }

    private void dialogueDetectorTrackBar_ValueChanged(object? sender, EventArgs e)
    {
        // Integer slider positions become a fraction with two decimals, for example 37 becomes
        // 0.37.
        dialogueSensitivity = dialogueDetectorTrackBar.Value / 100.0;
        UpdateDialogueDetectorLabel();
        UpdateDialogueDetectorSettingsFromPanel(sender!, isLoadingConfig: false);
    }

    private void UpdateDialogueDetectorLabel()
    {
        // Both controls are checked for null, so this is safe to call before the designer controls
        // exist.
        if (dialogueDetectorTrackBar != null && dialogueDetectorValueLabel != null)
        {
            dialogueDetectorValueLabel.Text = $"Sensitivity Value: {dialogueDetectorTrackBar.Value}";
        }
    }

    // Update the AI thresholds display in the status
    private void UpdateDialogueThresholdsLabel()
    {
        if (dialogueDetector != null && dialogueThresholdsLabel != null)
        {
            // The three getters are read together so the label and tooltip below describe the same
            // snapshot of the detector.
            var basicThresholds = dialogueDetector.GetCurrentBasicThresholds();
            int currentReactionWin = dialogueDetector.GetCurrentReactionTimeWindowMs();
            int currentReactionFactor = dialogueDetector.GetCurrentReactionMinOnAirFactorPercent();

            // P0 shows a fraction as a whole percent, so 0.25 appears as 25% under an English
            // culture. A 4.5 s window reads "Win=4.5s".
            string labelText = $"Active AI Thresholds: Win={basicThresholds.windowSize.TotalSeconds:F1}s, TotAct≥{basicThresholds.totalActivityPercent:P0}, Indv≥{basicThresholds.individualContributionPercent:P0}, Multi≥{basicThresholds.multiSpeakerPercent:P0}\n" +
                               $"ReactWin={currentReactionWin}ms, ReactFactor={currentReactionFactor}%";
            // Text is set through the same SetPropertyThreadSafe helper that the status label
            // uses.
            dialogueThresholdsLabel.SetPropertyThreadSafe(lbl => lbl.Text = labelText);

            // Update tooltip for the thresholds label regardless of whether its text changes.
            // This ensures tooltip reflects current settings even if only one part (like reaction part) has changed.
            if (mainToolTip != null && mainToolTip.Active && dialogueThresholdsLabel.IsHandleCreated)
            {
                // Skipped while the tooltip is inactive or the label has no handle; in that case
                // the label keeps its previous tooltip text.
                mainToolTip.SetToolTip(dialogueThresholdsLabel,
                    $"Current thresholds/params used by AI Dialogue Detector:\n" +
                    $"- Analysis Window: {basicThresholds.windowSize.TotalSeconds:F1}s (audio history analyzed)\n" +
                    $"- Min. Total Activity: {basicThresholds.totalActivityPercent:P0} (any mic activity needed)\n" +
                    $"- Min. Indiv Contrib: {basicThresholds.individualContributionPercent:P0} (for a speaker to be significant)\n" +
                    $"- Min. Multi-Speaker Overlap: {basicThresholds.multiSpeakerPercent:P0} (for 2+ active mics)\n" +
                    $"- Reaction Window: {currentReactionWin}ms (time for quick reaction - LEARNED if Auto ON)\n" +
                    $"- Reaction Cut Factor: {currentReactionFactor}% (aggressiveness of reaction cut - NOT LEARNED)");
            }
        }
        else if (dialogueThresholdsLabel != null)
        {
            // Used when no detector exists, so the label never shows stale thresholds.
            dialogueThresholdsLabel.SetPropertyThreadSafe(lbl => lbl.Text = "Active AI Thresholds: (Detector N/A)");
        }
    }

    // === UI Status Management ===
    // Set a status message with customized colors
    private void SetStatus(string message, Color backColor, Color foreColor)
    {
        // Text and both colours are set in one delegate, so they always change together.
        statusLabel.SetPropertyThreadSafe(lbl =>
        {
            lbl.Text = message;
            lbl.BackColor = backColor;
            lbl.ForeColor = foreColor;
        });
    }

    // Apply standard disconnected status
    private void SetStatusDisconnected()
    {
        // Each preset below fixes its message and colour pair; only the error, success and
        // monitoring variants take extra input.
        SetStatus("Status: Disconnected", DisconnectedRed, Color.White);
    }

    // Apply standard connecting status
    private void SetStatusConnecting()
    {
        // Orange with black text marks the in-progress state between disconnected and connected.
        SetStatus("Status: Connecting...", Color.Orange, Color.Black);
    }

    // Apply standard connected/idle status
    private void SetStatusConnectedIdle()
    {
        // Connected but not monitoring uses IdleRed with white text.
        SetStatus("Status: Connected - Idle", IdleRed, Color.White);
    }

    // Apply monitoring status based on current settings
    private void SetStatusMonitoring(bool usesAdvancedSettings, bool autoLearningActive)
    {
        // The scroll state is captured before the status changes, because that change can trigger
        // a relayout that resets the panel's scroll position.
        Panel? targetScrollPanel = null;
        int scrollPosition = 0;
        bool hasScrollbar = false;
        Panel? actualScrollableChild = null;

        if (this.advancedLearningPanel != null)
        {
            // The first Panel-type child, which includes Panel subclasses, is preferred. The outer
            // panel is used only when that child shows no vertical scrollbar.
            actualScrollableChild = this.advancedLearningPanel.Controls.OfType<Panel>().FirstOrDefault();
            if (actualScrollableChild != null && actualScrollableChild.VerticalScroll.Visible)
            {
                hasScrollbar = true;
                targetScrollPanel = actualScrollableChild;
                scrollPosition = actualScrollableChild.VerticalScroll.Value;
            }
            else if (this.advancedLearningPanel.VerticalScroll.Visible)
            {
                hasScrollbar = true;
                targetScrollPanel = this.advancedLearningPanel;
                scrollPosition = this.advancedLearningPanel.VerticalScroll.Value;
            }
        }

        string statusText = "Status: Monitoring";
        Color bgColor = MonitoringGreen;
        Color fgColor = Color.Black;

        // Order sets priority. With AI on and both advanced and auto learning true, the text ends
        // "(Advanced Manual Settings)". With AI off, the other flags are ignored.
        if (!this.dialogueDetectorEnabled)
        {
            statusText += " (AI Dialogue Logic Disabled)";
            bgColor = MonitoringDialogueOff;
        }
        else if (usesAdvancedSettings)
        {
            statusText += " (Advanced Manual Settings)";
            bgColor = MonitoringAdvancedManualLightGreen;
        }
        else if (autoLearningActive)
        {
            statusText += " (Auto Learning)";
            bgColor = MonitoringLearningBlue;
        }
        else
        {
            statusText += " (General Sensitivity)";
            // Use default green background
        }

        // The banner is updated before the scroll is restored, so the restore sees the layout
        // after the status change.
        SetStatus(statusText, bgColor, fgColor);

        // Restore scroll position ONLY if panels were scrollable and not disposed/collapsed
        if (this.advancedLearningPanel != null)
        {
            // The panel whose position was captured above.
            targetScrollPanel ??= this.advancedLearningPanel;

            // Nothing is restored unless a scrollbar was seen before and is still shown. A saved
            // position above the new Maximum is sent to Maximum; one below Minimum is left alone.
            if (hasScrollbar && targetScrollPanel.VerticalScroll.Visible)
            {
                // Ensure scroll position is within valid bounds before setting
                // Using BeginInvoke to potentially run after layout recalculations from SetStatus -> ControlExtensions
                if (scrollPosition <= targetScrollPanel.VerticalScroll.Maximum && scrollPosition >= targetScrollPanel.VerticalScroll.Minimum)
                {
                    // BeginInvoke queues the restore on the panel's UI thread to run after pending
                    // layout. The bounds are checked again there, since they may have changed by
                    // then.
                    targetScrollPanel.BeginInvoke(new Action(() => {
                        // Check again inside BeginInvoke in case of rapid UI changes
                        if (targetScrollPanel.VerticalScroll.Visible &&
                            scrollPosition <= targetScrollPanel.VerticalScroll.Maximum &&
                            scrollPosition >= targetScrollPanel.VerticalScroll.Minimum)
                        {
                            // Example: a saved position of 120 inside a new range of 0 to 300 is
                            // written back unchanged.
                            targetScrollPanel.VerticalScroll.Value = scrollPosition;
                        }
                    }));
                }
                else
                {
                    // If original scrollPosition is now out of new bounds, scroll to max
                    if (scrollPosition > targetScrollPanel.VerticalScroll.Maximum)
                        targetScrollPanel.BeginInvoke(new Action(() => { if (targetScrollPanel.VerticalScroll.Visible) targetScrollPanel.VerticalScroll.Value = targetScrollPanel.VerticalScroll.Maximum; }));
                }
            }
        }
    }

    // Apply monitoring stopped status
    private void SetStatusMonitoringStopped()
    {
        // Orange with black text separates a stopped session from the idle and disconnected reds.
        SetStatus("Status: Monitoring Stopped", MonitoringStoppedOrange, Color.Black);
    }

    // Show an error status message
    private void SetStatusError(string errorMessage)
    {
        // The given text is prefixed with "Error: ", for example "Error: No Valid Config Found".
        SetStatus($"Error: {errorMessage}", StatusErrorRed, Color.White);
    }

    // Show a success status message
    private void SetStatusSuccess(string successMessage)
    {
        // The message is shown as given, without a "Status:" prefix.
        SetStatus(successMessage, StatusOkGreen, Color.Black);
    }

    // Show about dialog with app info
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Reads the running assembly's version; if none is found, the text "N/A" is used.
        string appVersionString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "N/A";

        // A modal dialog: the form waits until OK is pressed.
        MessageBox.Show(
            "SmartMix Director AI - Version " + appVersionString +
                " Copyright (C) 2023–2025 The SmartMix Director AI Team. vMix Automatic Camera Director. Developed by Jordan Sample. Contact: contact@smartmixdirector.example. All rights reserved.",
            "About SmartMix Director AI",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information
        );
    }

    // Control button click handlers
    private void startButton_Click(object sender, EventArgs e)
    {
        // The buttons delegate straight to StartMonitoring and StopMonitoring, so the same logic
        // runs however monitoring is started or stopped.
        StartMonitoring();
    }

    private void stopButton_Click(object sender, EventArgs e)
    {
        // Stopping goes through StopMonitoring, as the button gives no other path.
        StopMonitoring();
    }

    // Hook up event handlers for advanced panel controls
    private void InitializeAdvancedPanelEventHandlers()
    {
        // Each slider raises the shared handler on both Scroll and ValueChanged, so one drag step
        // can call it twice. Nothing is unhooked first, so a second call to this method would
        // double every subscription.
        if (advancedLearningPanel != null)
        {
            // Wire checkboxes
            advancedLearningPanel.EnableAutoLearningCheckbox.CheckedChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.AdvancedSettingsCheckbox.CheckedChanged += AdvancedPanel_GenericSettingChanged!;
            // Wire all sliders
            advancedLearningPanel.WindowSizeSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.WindowSizeSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.TotalActivitySlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.TotalActivitySlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.IndividualContributionSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.IndividualContributionSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.MultiSpeakerSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.MultiSpeakerSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.DbVarianceSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.DbVarianceSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.OverlapToleranceSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.OverlapToleranceSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;

            // Wire Reaction sliders
            advancedLearningPanel.ReactionSensitivitySlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.ReactionSensitivitySlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.ReactionTimeWindowSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.ReactionTimeWindowSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.ReactionMinOnAirFactorSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            advancedLearningPanel.ReactionMinOnAirFactorSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;

            // Wire Learning intervention slider
            advancedLearningPanel.LearningInfluenceSlider.Scroll += AdvancedPanel_GenericSettingChanged!;
            // The influence slider joins the same shared handler as the sliders above, with the
            // same double-event behaviour.
            advancedLearningPanel.LearningInfluenceSlider.ValueChanged += AdvancedPanel_GenericSettingChanged!;
        }
        else
        {
            // Log the case where the panel is null
            LogStaticMessage("CRITICAL Error: AdvancedLearningPanel is null during event handler initialization.");
        }
    }
    // Load initial configuration on startup
    private void LoadInitialConfig()
    {
        // Paths are tried in order: filePath, then lastConfigPath, then defaultConfigPath. For
        // example, if filePath exists but LoadConfig returns false, the last-used file is tried,
        // and the default file is skipped if that one loads.
        bool configLoaded = false;
        // First attempt: Load active configuration if specified
        if (!string.IsNullOrEmpty(this.filePath) && File.Exists(this.filePath))
        {
            // Only filePath is checked for null or empty; File.Exists returns false for a null
            // path, so the later checks simply skip missing paths.
            if (LoadConfig(this.filePath))
                configLoaded = true;
        }

        // Second attempt: Try loading the last used configuration
        if (!configLoaded && File.Exists(this.lastConfigPath))
        {
            if (LoadConfig(this.lastConfigPath))
                configLoaded = true;
        }

        // Third attempt: Try loading the default configuration
        if (!configLoaded && File.Exists(this.defaultConfigPath))
        {
            if (LoadConfig(this.defaultConfigPath))
                configLoaded = true;
        }

        // If all attempts failed, apply defaults and show error
        if (!configLoaded)
        {
            // Defaults are applied before the error status and the modal warning, so the form is
            // already usable when the message appears.
            ApplyUIDefaults();
            // The error status stays on the banner after the dialog closes, until another status
            // replaces it.
            SetStatusError("No Valid Config Found");
            // Warning icon, OK only; control returns once the user dismisses it.
            MessageBox.Show("Could not load any configuration. Applying application default settings.", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
