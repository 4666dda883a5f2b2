using System;
using System.IO;
using System.Net.Http;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Text.Json;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Centres the form on the working area of the screen that SplashForm.LastScreen reports,
        /// clamped so it stays inside that area. With no recorded screen, or if positioning throws,
        /// it falls back to CenterScreen.
        /// </summary>
        private void PositionFormRelativeToSplash()
        {
            Screen splashScreen = SplashForm.LastScreen;
            if (splashScreen != null)
            {
                try
                {
                    Rectangle workingArea = splashScreen.WorkingArea;
                    this.StartPosition = FormStartPosition.Manual;
                    // Centre point: a 1920-wide working area at Left 0 with an 800-wide form gives
                    // desiredX = (1920 - 800) / 2 = 560.
                    int desiredX = workingArea.Left + (workingArea.Width - this.Width) / 2;
                    int desiredY = workingArea.Top + (workingArea.Height - this.Height) / 2;
                    // The Min keeps the right and bottom edges inside the area, and the Max
                    // applied last keeps left and top inside. A 2000-wide form on that screen
                    // gives desiredX -40, Min(-40, -80) = -80, then Max(0, -80) = 0, so the form
                    // is pinned to the left edge.
                    this.Location = new Point(
                        Math.Max(workingArea.Left, Math.Min(desiredX, workingArea.Right - this.Width)),
                        Math.Max(workingArea.Top, Math.Min(desiredY, workingArea.Bottom - this.Height))
                    );
                }
                catch (Exception ex) { LogStaticMessage($"Error positioning: {ex.Message}. Centering."); this.StartPosition = FormStartPosition.CenterScreen; }
            }
            else { this.StartPosition = FormStartPosition.CenterScreen; }
        }

        /// <summary>
        /// Failure is only logged and shown in a message box, not rethrown. Later writes into
        /// configDirectory can then fail on their own.
        /// </summary>
        private void EnsureConfigDirectoryExists()
        {
            try { if (!Directory.Exists(configDirectory)) { Directory.CreateDirectory(configDirectory); } }
            catch (Exception ex) { LogStaticMessage($"Err creating cfg dir '{configDirectory}': {ex.Message}"); MessageBox.Show($"Could not create config directory:\n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Writes a fresh AppConfig to defaultConfigPath only when no file is there; an existing
        /// default file is never overwritten.
        /// </summary>
        private void EnsureDefaultConfigExists()
        {
            if (!File.Exists(defaultConfigPath)) { try { SaveConfigData(new AppConfig(), defaultConfigPath); } catch (Exception ex) { LogStaticMessage($"Err creating default cfg: {ex.Message}"); } }
        }

        /// <summary>
        /// Seeds lastConfigPath only when it is missing. It copies the default file when one exists
        /// (overwrite false), otherwise it saves a new AppConfig. In the copy branch only
        /// IOException is caught.
        /// </summary>
        private void EnsureLastConfigExists()
        {
            if (!File.Exists(lastConfigPath))
            {
                if (File.Exists(defaultConfigPath)) { try { File.Copy(defaultConfigPath, lastConfigPath, false); } catch (IOException ex) { LogStaticMessage($"Err copy default->last: {ex.Message}"); } }
                else { try { SaveConfigData(new AppConfig(), lastConfigPath); } catch (Exception ex) { LogStaticMessage($"Err creating minimal last cfg: {ex.Message}"); } }
            }
        }

        /// <summary>
        /// Rebuilds the wide-shot list as "None" plus video input titles in input-number order. It
        /// reselects the stored title if it is still offered, otherwise the first entry, and writes
        /// the real selection back to wideShotCameraTitle.
        /// </summary>
        private void PopulateWideShotComboBoxAndSelect()
        {
            if (wideShotComboBox == null) return;
            // Read before the items are cleared, so the intended title survives the rebuild and
            // can be logged next to the outcome.
            string titleToSetActive = this.wideShotCameraTitle;
            wideShotComboBox.Items.Clear(); wideShotComboBox.Items.Add("None");
            if (vMixInputs.Any())
            {
                // Inputs of type Audio, AudioFile and Virtual are excluded and blank titles are
                // dropped; duplicate titles are kept as they come.
                string[] videoCaptures = vMixInputs
                    .Where(inp => inp.Type != "Audio" && inp.Type != "AudioFile" && inp.Type != "Virtual")
                    .OrderBy(i => i.Number).Select(i => i.Title ?? "").Where(t => !string.IsNullOrEmpty(t)).ToArray();
                wideShotComboBox.Items.AddRange(videoCaptures);
            }
            if (!string.IsNullOrEmpty(titleToSetActive) && wideShotComboBox.Items.Contains(titleToSetActive)) { wideShotComboBox.SelectedItem = titleToSetActive; }
            else if (wideShotComboBox.Items.Count > 0) { wideShotComboBox.SelectedIndex = 0; }
            // "None" is always item 0, so a selection exists here. The field ends up matching the
            // combo, e.g. "None" when the stored title vanished from vMix.
            this.wideShotCameraTitle = wideShotComboBox.SelectedItem?.ToString() ?? "None";
            LogStaticMessage($"PopulateWideShotComboBoxAndSelect: ComboBox set to '{this.wideShotCameraTitle}' (intended: '{titleToSetActive}').");
        }

        /// <summary>
        /// Resets fields and their controls to defaults, then rebuilds the mic rows and
        /// split-screen UI. The fields are set before PopulateWideShotComboBoxAndSelect so it
        /// selects "None". The split collections are cleared before BuildSplitScreenUI so no
        /// earlier split state is rebuilt. micCamSelections is not cleared, so BuildMicRows carries
        /// over earlier selections for the first three rows where those titles still exist.
        /// </summary>
        private void ApplyUIDefaults()
        {
            vMixApiIpTextBox.Text = "127.0.0.1"; vMixApiPortTextBox.Text = "8088";
            // Each setting is written both to the control and to its backing field, so the two
            // agree without relying on control events.
            thresholdUpDown.Value = -20.0m; sensitivityDb = -20.0; minOnAirUpDown.Value = 2000; minOnAirTime = 2000;
            micCount = 3; 
            dialogueDetectorEnabled = true; dialogueDetectorEnableCheckbox.Checked = dialogueDetectorEnabled;
            // The field 0.5 and trackbar position 50 are set together and must be kept in step
            // when either default changes.
            dialogueSensitivity = 0.5; dialogueDetectorTrackBar.Value = 50;
            wideShotCameraTitle = "None"; ptzMoveDelayMs = 1000; useWideShotFeature = true;
            _currentActiveReactionMinOnAirFactorPercent = 60;
            if (ptzMoveDelayUpDown != null) ptzMoveDelayUpDown.Value = ptzMoveDelayMs;
            if (useWideShotCheckbox != null) useWideShotCheckbox.Checked = useWideShotFeature;
            PopulateWideShotComboBoxAndSelect();
            if (advancedLearningPanel != null) { 
                advancedLearningPanel.EnableAutoLearningCheckbox.Checked = false; 
                advancedLearningPanel.AdvancedSettingsCheckbox.Checked = false;
                advancedLearningPanel.ResetToDefaults(); 
            }
            customSplitDefinitions.Clear();
            suppressedDefaultSplitKeys.Clear();
            splitEnableCheckboxes.Clear();
            splitSourceDropdowns.Clear();
            splitLastSelectedSource.Clear();
            BuildMicRows(micCount); 
            BuildSplitScreenUI();  
            UpdateDialogueDetectorSettingsFromPanel(null, false);
            LogStaticMessage("Applied UI defaults.");
        }

        /// <summary>
        /// Replaces the mic-row table with count new rows. Earlier selections are padded with
        /// ("None","None","None") and truncated to count. For example, two stored entries and count
        /// 4 give four entries whose last two are None; count 1 uses only the first entry.
        /// </summary>
        private void BuildMicRows(int count) { 
             var preservedSelections = new List<(string MicInput, string CamInput, string ParentCam)>(this.micCamSelections);
             while (preservedSelections.Count < count) preservedSelections.Add(("None", "None", "None"));
             var selectionsToTry = preservedSelections.Take(count).ToList();

             // Layout is suspended while the old table is removed and disposed and the new one is
             // built.
             micRowsScrollPanel.SuspendLayout(); 
             TableLayoutPanel oldTable = micRowsScrollPanel.Controls.OfType<TableLayoutPanel>().FirstOrDefault();
             if (oldTable != null) { micRowsScrollPanel.Controls.Remove(oldTable); oldTable.Dispose(); }
             // Old rows are unsubscribed before being dropped, so their visibility changes no
             // longer queue AdjustMicAndFormLayout.
             foreach (var oldRow in micRows) { oldRow.UIVisibilityChanged -= MicRow_UIVisibilityChanged; }
             micRows.Clear();
             // Unlike the wide-shot list, both dropdown lists take every non-blank input title
             // after "None", with no type filtering.
             List<string> micInputTitles = new List<string> { "None" }; List<string> camInputTitles = new List<string> { "None" };
             if (vMixInputs.Any())
             {
                 var orderedInputs = vMixInputs.OrderBy(i => i.Number).ToList();
                 micInputTitles.AddRange(orderedInputs.Select(i => i.Title ?? "").Where(t => !string.IsNullOrEmpty(t))); 
                 camInputTitles.AddRange(orderedInputs.Select(i => i.Title ?? "").Where(t => !string.IsNullOrEmpty(t))); 
             }
             // Builds a single auto-sized column with one auto-sized row per mic. Each row
             // restores its mic and camera titles when they are still offered, otherwise it
             // selects index 0 ("None"), and sets the parent camera through
             // SetSelectedParentCamera. The selection-changed handlers are attached only after
             // restoring, so restoring does not call UpdateMicCamSelections per row. captureIndex
             // copies i because the lambdas would otherwise all see the final loop value, count.
             int micRowDropdownWidth = 150; TableLayoutPanel tablePanel = new TableLayoutPanel {Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1, Margin = Padding.Empty, Padding = new Padding(0,0,0,3), CellBorderStyle = TableLayoutPanelCellBorderStyle.None }; tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); tablePanel.RowCount = count; for (int i = 0; i < count; i++) { tablePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize)); MicRow row = new MicRow($"Mic {i + 1}", micInputTitles, camInputTitles, vMixInputs, micRowDropdownWidth, this); row.Panel.Anchor = AnchorStyles.Top | AnchorStyles.Left; row.Panel.Margin = new Padding(0, 0, 0, 1); row.UIVisibilityChanged += MicRow_UIVisibilityChanged; if (i < selectionsToTry.Count) { var selTuple = selectionsToTry[i]; if (row.MicCombo.Items.Contains(selTuple.MicInput)) row.MicCombo.SelectedItem = selTuple.MicInput; else if (row.MicCombo.Items.Count > 0) row.MicCombo.SelectedIndex = 0; if (row.CamCombo.Items.Contains(selTuple.CamInput)) row.CamCombo.SelectedItem = selTuple.CamInput; else if (row.CamCombo.Items.Count > 0) row.CamCombo.SelectedIndex = 0; row.SetSelectedParentCamera(selTuple.ParentCam); } else { if (row.MicCombo.Items.Count > 0) row.MicCombo.SelectedIndex = 0; if (row.CamCombo.Items.Count > 0) row.CamCombo.SelectedIndex = 0; } int captureIndex = i; row.MicCombo.SelectedIndexChanged += (s, e) => UpdateMicCamSelections(captureIndex); row.CamCombo.SelectedIndexChanged += (s, e) => UpdateMicCamSelections(captureIndex); row.ParentCamCombo.SelectedIndexChanged += (s, e) => UpdateMicCamSelections(captureIndex); micRows.Add(row); tablePanel.Controls.Add(row.Panel, 0, i); }
             micRowsScrollPanel.Controls.Add(tablePanel);
             // ResumeLayout(false) skips the automatic pass; the explicit PerformLayout calls that
             // follow make PreferredSize reflect the new rows before anything is measured.
             micRowsScrollPanel.ResumeLayout(false); tablePanel.PerformLayout(); foreach(var newRow in micRows) newRow.Panel.PerformLayout();
             // The compact width is measured once, while it is still 0. The first row's
             // parent-camera controls are hidden temporarily, its preferred width is read, and the
             // controls are restored to how they were.
             if (micRows.Any() && this.compactMicRowWidth == 0) { 
                 MicRow firstMicRow = micRows.First();
                 bool wasVisible = firstMicRow.ParentCamCombo.Visible;
                 if (wasVisible) { firstMicRow.ParentCamLabel.Visible = false; firstMicRow.ParentCamCombo.Visible = false; firstMicRow.Panel.PerformLayout(); }
                 this.compactMicRowWidth = firstMicRow.Panel.PreferredSize.Width;
                 if (wasVisible) { firstMicRow.ParentCamLabel.Visible = true; firstMicRow.ParentCamCombo.Visible = true; firstMicRow.Panel.PerformLayout(); }
                 LogStaticMessage($"Calculated compactMicRowWidth: {compactMicRowWidth}");
             }
             // AdjustMicAndFormLayout returns early unless the form is visible and the mics tab is
             // selected, so this may not resize anything.
             micRowsScrollPanel.PerformLayout(); AdjustMicAndFormLayout(); 
             if (micRowsScrollPanel.VerticalScroll.Visible && tablePanel.Controls.Count > 0) { micRowsScrollPanel.ScrollControlIntoView(tablePanel.Controls[0]); }
             // Runs after every row exists so the selection list and the custom split mic options
             // are refreshed from the finished rows.
             UpdateMicCamSelections(-1); UpdateCustomSplitMicSelectorOptions();
        }

        /// <summary>
        /// Fits the form width to the mic rows. In custom mode (any parent-camera combo visible) it
        /// grows to the widest row, capped at 95% of the screen. In compact mode it shrinks toward
        /// compactMicRowWidth. isAdjustingLayout blocks re-entry, including from the resize this
        /// method causes.
        /// </summary>
        private void AdjustMicAndFormLayout()
        {
            if (isAdjustingLayout || this.IsDisposed || !this.IsHandleCreated || !this.Visible)
            {
                return;
            }
            isAdjustingLayout = true;

            try
            {
                if (micRowsScrollPanel == null || tabControl == null || micsTab == null ||
                    !ReferenceEquals(tabControl.SelectedTab, micsTab) || !micRows.Any())
                {
                    isAdjustingLayout = false;
                    return;
                }
                this.SuspendLayout();

                TableLayoutPanel tableContainer = micRowsScrollPanel.Controls.OfType<TableLayoutPanel>().FirstOrDefault();
                if (tableContainer == null)
                {
                    this.ResumeLayout(true);
                    isAdjustingLayout = false;
                    return;
                }

                // Rows, then table, then scroll panel are laid out inner to outer, so the
                // PreferredSize values read below are current.
                foreach (var row in micRows) { row.Panel.PerformLayout(); }
                tableContainer.PerformLayout();
                micRowsScrollPanel.PerformLayout();

                bool isAnyRowInCustomMode = micRows.Any(r => r.ParentCamCombo.Visible);

                int maxCustomRowLogicalWidth = 0;
                foreach (var row in micRows)
                {
                    if (row.Panel.PreferredSize.Width > maxCustomRowLogicalWidth)
                        maxCustomRowLogicalWidth = row.Panel.PreferredSize.Width;
                }

                if (this.compactMicRowWidth == 0 && micRows.Any())
                {
                    MicRow firstMicRow = micRows.First();
                    bool wasParentVisible = firstMicRow.ParentCamCombo.Visible;
                    if (wasParentVisible)
                    {
                        firstMicRow.ParentCamLabel.Visible = false;
                        firstMicRow.ParentCamCombo.Visible = false;
                        firstMicRow.Panel.PerformLayout();
                    }
                    this.compactMicRowWidth = firstMicRow.Panel.PreferredSize.Width;
                    if (wasParentVisible)
                    {
                        firstMicRow.ParentCamLabel.Visible = true;
                        firstMicRow.ParentCamCombo.Visible = true;
                        firstMicRow.Panel.PerformLayout();
                    }
                }

                // A second attempt for when the first measurement gave 0, measuring the first row
                // as it currently stands.
                if (this.compactMicRowWidth == 0 && micRows.Any()) {
                    var firstRowPanel = micRows.First().Panel;
                    firstRowPanel.PerformLayout();
                    this.compactMicRowWidth = firstRowPanel.PreferredSize.Width;
                }
                int targetMicSectionContentWidth = isAnyRowInCustomMode ? maxCustomRowLogicalWidth : this.compactMicRowWidth;
                if (targetMicSectionContentWidth == 0 && micRows.Any()) {
                    targetMicSectionContentWidth = micRows.First().Panel.PreferredSize.Width;
                }
                // Last resort when nothing could be measured, so the width maths below never
                // starts from 0.
                if (targetMicSectionContentWidth == 0) {
                     targetMicSectionContentWidth = 500; 
                }

                Padding panelPadding, formContentTabPadding, tabControlPadding;
                try { panelPadding = micRowsScrollPanel.Padding; }
                catch (Exception ex) { LogStaticMessage($"ERROR accessing micRowsScrollPanel.Padding: {ex.Message}"); panelPadding = new Padding(0); }
                try { formContentTabPadding = micsTab.Padding; }
                catch (Exception ex) { LogStaticMessage($"ERROR accessing micsTab.Padding: {ex.Message}"); formContentTabPadding = new Padding(0); }
                // TabControl.Padding is a Point (X horizontal, Y vertical), so it is expanded to a
                // Padding with X on both sides and Y on top and bottom.
                try {
                    object tabCtrlPaddingObj = tabControl.Padding;
                    if (tabCtrlPaddingObj is Point p)
                    {
                        tabControlPadding = new Padding(p.X, p.Y, p.X, p.Y);
                    }
                    else if (tabCtrlPaddingObj is Padding pd)
                    {
                        tabControlPadding = pd;
                    }
                    else
                    {
                        LogStaticMessage($"[UNEXPECTED TYPE] tabControl.Padding is {tabCtrlPaddingObj?.GetType().FullName ?? "null"}. Defaulting padding to 0.");
                        tabControlPadding = new Padding(0);
                    }
                }
                catch (Exception ex) { LogStaticMessage($"ERROR accessing tabControl.Padding: {ex.Message}"); tabControlPadding = new Padding(0); }

                // Content width plus scrollbar, panel padding and 5 px slack. For example, 600
                // content, a 17 px scrollbar and 3 + 3 padding give 628.
                int estimatedScrollPanelTotalOuterWidth = (targetMicSectionContentWidth
                                                          + SystemInformation.VerticalScrollBarWidth
                                                          + panelPadding.Left + panelPadding.Right
                                                          + 5);
                int estimatedMicTabWidth = estimatedScrollPanelTotalOuterWidth
                                          + formContentTabPadding.Left + formContentTabPadding.Right
                                          + tabControlPadding.Left + tabControlPadding.Right;
                bool changedClientSize = false;
                int currentClientWidth = this.ClientSize.Width;
                int targetClientWidth = currentClientWidth;
                int advancedPanelWidthAndMargin = 0;
                // Space taken by a visible advanced panel: its width, the gap between the tab
                // control's right edge and the panel, and the form's horizontal padding.
                if (advancedLearningPanel != null && advancedLearningPanel.Visible) {
                     advancedPanelWidthAndMargin = advancedLearningPanel.Width +
                                       (advancedLearningPanel.Left - (this.tabControl.Left + this.tabControl.Width)) +
                                       this.Padding.Horizontal;
                }
                int formLevelHorizontalPadding = this.Padding.Left + this.Padding.Right;


                // Custom mode only widens the form and never shrinks it. The cap is 95% of the
                // current screen's working area, e.g. 1824 on a 1920-wide area.
                if (isAnyRowInCustomMode) {
                    int desiredWidthForMicContent = estimatedMicTabWidth + advancedPanelWidthAndMargin + formLevelHorizontalPadding;
                    int practicalMaxFormWidth = (int)(Screen.FromControl(this).WorkingArea.Width * 0.95);
                    desiredWidthForMicContent = Math.Min(desiredWidthForMicContent, practicalMaxFormWidth);

                    if (desiredWidthForMicContent > currentClientWidth) {
                        targetClientWidth = desiredWidthForMicContent;
                    }
                } else { // Compact mode
                    // Compact mode only narrows the form, and only when it is more than 10 px
                    // wider than needed, never below MinimumSize.Width. With 700 needed, a
                    // 715-wide client shrinks to 700 but a 705-wide one is left alone.
                    int desiredWidthForCompact = compactMicRowWidth + SystemInformation.VerticalScrollBarWidth +
                                         panelPadding.Left + panelPadding.Right + 5 +
                                         formContentTabPadding.Left + formContentTabPadding.Right +
                                         tabControlPadding.Left + tabControlPadding.Right +
                                         advancedPanelWidthAndMargin + formLevelHorizontalPadding;

                    if (currentClientWidth > desiredWidthForCompact + 10 ) {
                        targetClientWidth = Math.Max(desiredWidthForCompact, this.MinimumSize.Width);
                    }
                }

                // Only the width changes; the client height is kept.
                if (targetClientWidth != currentClientWidth) {
                    this.ClientSize = new Size(targetClientWidth, this.ClientSize.Height);
                    changedClientSize = true;
                }

                // When the size is unchanged no Resize event fires, so the resize handler is
                // called directly to lay out the rest of the form.
                if (!changedClientSize) {
                    MainForm_Resize(this, EventArgs.Empty);
                }
            }
            finally
            {
                // ResumeLayout is skipped once the handle is gone. The guard flag is cleared on
                // every path, including exceptions.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.ResumeLayout(true);
                }
                isAdjustingLayout = false;
            }
        }
        /// <summary>
        /// The layout pass is queued with BeginInvoke so it runs after the current visibility
        /// change finishes. Requests that arrive during an adjustment are dropped.
        /// </summary>
        private void MicRow_UIVisibilityChanged(object sender, EventArgs e) {
            if (!this.isAdjustingLayout) {
                this.BeginInvoke(new Action(AdjustMicAndFormLayout));
            }
        }
        /// <summary>
        /// Unhooks the row events, saves the current state to the last-config file, then disposes
        /// httpClient before the base close runs. A failed save is only logged and does not stop
        /// the form from closing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (micRows != null)
            {
                foreach (var micRow in micRows)
                {
                    if (micRow != null)
                    {
                         micRow.UIVisibilityChanged -= MicRow_UIVisibilityChanged;
                    }
                }
            }
            if (!string.IsNullOrEmpty(lastConfigPath)) {
                try { LogStaticMessage("Attempting to save current state to last config '" + lastConfigPath + "' on close."); SaveConfigData(GetCurrentAppConfig(), lastConfigPath); }
                catch (Exception ex) { LogStaticMessage("Error saving last config on close: " + ex.ToString()); }
            }
            httpClient?.Dispose();
            base.OnFormClosing(e);
        }
        /// <summary>
        /// Stops automatic monitoring before cutting so it cannot switch away again. It does
        /// nothing when disconnected or when the target is empty or "None". The program label,
        /// highlight and status are updated only after vMix reports success.
        /// </summary>
        public async void PerformManualCutAndStop(string targetSource)
        {
            if (!isConnected || string.IsNullOrEmpty(targetSource) || targetSource == "None") return;
            LogStaticMessage($"Manual cut initiated to: {targetSource}");
            if (isMonitoring) { StopMonitoring(); }
            // The input title is URL-escaped because it is passed as a query value in the vMix
            // function call.
            bool success = await SendVmixFunction($"CutDirect&Input={Uri.EscapeDataString(targetSource)}");
            if (success) {
                this.lastActiveCamera = targetSource;
                this._currentlyLiveInVmix = targetSource;
                this.lastSwitchTime = DateTime.Now;
                currentProgramDisplayLabel.SetPropertyThreadSafe(lbl => lbl.Text = $"Program: {targetSource}");
                UpdateActiveCameraHighlight(targetSource);
                SetStatus("Status: Stopped (Manual UI Cut)", MonitoringStoppedOrange, Color.Black);
            } else { SetStatusError($"Failed to cut to {targetSource}"); }
        }
    }
}
