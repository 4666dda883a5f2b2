/*
 * Builds one row of controls that pairs a microphone choice with a camera choice, plus a level
 * meter and a cut button. When the chosen camera's title matches an input of type Virtual, the row
 * shows a second "Source Cam" dropdown, filled from the same input list. The parentCamUIShown flag
 * tracks that choice, and UIVisibilityChanged fires only when it flips. The cut button and
 * GetSelectedParentCamera both read that flag, so they fall back to "None" while the dropdown is
 * hidden.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.Json; 

namespace SmartMixDirector
{
    public class MicRow
    {
        public Panel Panel { get; }
        private FlowLayoutPanel flowLayout;
        public ComboBox MicCombo { get; }
        public ComboBox CamCombo { get; }
        public Label MicLabel { get; }
        public Label CamLabel { get; }
        public Label ParentCamLabel { get; }
        public ComboBox ParentCamCombo { get; }
        public Button ManualCutButton { get; private set; }
        public DbMeterBar DbMeter { get; private set; }

        public event EventHandler UIVisibilityChanged;
        /// <summary>
        /// Input list given at construction and used for both the Virtual check and the parent
        /// list; nothing in this class refreshes it.
        /// </summary>
        private List<vMixInputInfo> allInputs;
        private MainForm mainFormInstance;
        /// <summary>
        /// Whether this row shows its parent-camera UI. Visible reads false whenever the Sources
        /// tab or the form is hidden, so the row's own choice is kept here.
        /// </summary>
        private bool parentCamUIShown;

        public MicRow(string micLabelText, List<string> micOptions, List<string> camOptions, List<vMixInputInfo> vmixInputs, int dropdownWidth, MainForm mainForm)
        {
            // A null list becomes empty, so later Any and FirstOrDefault calls need no null checks
            // and simply find no match.
            this.allInputs = vmixInputs ?? new List<vMixInputInfo>();
            this.mainFormInstance = mainForm;

            // GrowOnly lets the panel widen when the parent-camera controls appear, but it will
            // not shrink below its Size property.
            Panel = new Panel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowOnly, Margin = Padding.Empty, Padding = Padding.Empty };
            flowLayout = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly, Padding = new Padding(2, 0, 2, 0)
            };
            Panel.Controls.Add(flowLayout);

            // The meter is two pixels shorter (21) and the button two taller (25) than the
            // dropdowns.
            int standardControlHeight = 23;

            // Labels use a top margin of 7 against 4 for the dropdowns, so their text lines up
            // vertically with the dropdown text.
            MicLabel = new Label { Text = micLabelText, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0, 7, 1, 0) };
            MicCombo = new ComboBox { Width = dropdownWidth, Height = standardControlHeight, DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(0, 4, 3, 0) };
            DbMeter = new DbMeterBar { Width = 60, Height = standardControlHeight - 2, Margin = new Padding(1, 5, 3, 0) };
            CamLabel = new Label { Text = "→ Cam:", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0, 7, 1, 0) };
            CamCombo = new ComboBox { Width = dropdownWidth, Height = standardControlHeight, DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(0, 4, 3, 0) };
            ParentCamLabel = new Label { Text = "Source Cam:", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Visible = false, Margin = new Padding(1, 7, 1, 0) };
            ParentCamCombo = new ComboBox { Width = dropdownWidth, Height = standardControlHeight, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false, Margin = new Padding(0, 4, 3, 0) };
            ManualCutButton = new Button { Text = "Cut", Width = 40, Height = standardControlHeight + 2, Margin = new Padding(3, 3, 0, 0), BackColor = SystemColors.ControlLight };
            ManualCutButton.Click += ManualCutButton_Click;

            // The order of adding sets left-to-right order: mic label, mic, meter, camera label,
            // camera, parent label, parent dropdown, cut button.
            flowLayout.Controls.Add(MicLabel); flowLayout.Controls.Add(MicCombo); flowLayout.Controls.Add(DbMeter);
            flowLayout.Controls.Add(CamLabel); flowLayout.Controls.Add(CamCombo);
            flowLayout.Controls.Add(ParentCamLabel); flowLayout.Controls.Add(ParentCamCombo);
            flowLayout.Controls.Add(ManualCutButton);

            // micOptions and camOptions must be non-null, because ToArray is called on them.
            MicCombo.Items.AddRange(micOptions.ToArray());
            CamCombo.Items.AddRange(camOptions.ToArray());

            if (MicCombo.Items.Count > 0) MicCombo.SelectedIndex = 0;
            if (CamCombo.Items.Count > 0) CamCombo.SelectedIndex = 0;

            // The handler is attached only after the initial selection, so setting SelectedIndex
            // does not fire it. The direct call then sets the parent UI once for the starting
            // camera. Any UIVisibilityChanged raised here happens inside the constructor, before
            // outside code can subscribe.
            CamCombo.SelectedIndexChanged += CamCombo_SelectedIndexChanged;
            CamCombo_SelectedIndexChanged(CamCombo, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the camera dropdown first and the parent dropdown only when the camera is empty or
        /// "None" and the parent UI is shown. If the name is still empty or "None", nothing is sent
        /// to the main form.
        /// </summary>
        private void ManualCutButton_Click(object? sender, EventArgs e)
        {
            string camToCut = CamCombo.SelectedItem?.ToString() ?? "";
            if (string.IsNullOrEmpty(camToCut) || camToCut == "None")
            {
                if (parentCamUIShown && ParentCamCombo.SelectedItem != null)
                    camToCut = ParentCamCombo.SelectedItem.ToString() ?? "";
            }
            if (camToCut != "None" && !string.IsNullOrEmpty(camToCut))
            {
                mainFormInstance.PerformManualCutAndStop(camToCut);
            }
        }
        public void UpdateDbLevel(double dbValue) => DbMeter?.SetDbValue(dbValue);
        /// <summary>
        /// Pale red marks the row when highlighted; otherwise it goes back to the default control
        /// colour.
        /// </summary>
        public void SetHighlight(bool highlight) => Panel.SetPropertyThreadSafe(p => p.BackColor = highlight ? Color.FromArgb(255, 220, 220) : SystemColors.Control);

        /// <summary>
        /// Captures the old selection before Items.Clear wipes it. Selection then goes to the old
        /// choice if still listed, else to the camera MainForm links to this virtual input, else to
        /// index 0. Because "None" is always added, index 0 is "None" and the last branch always
        /// succeeds.
        /// </summary>
        private void PopulateParentCamCombo(string selectedVirtualCamName)
        {
            var currentSelectedParent = ParentCamCombo.SelectedItem?.ToString();
            ParentCamCombo.Items.Clear();
            ParentCamCombo.Items.Add("None");
            if (allInputs.Any())
            {
                // Inputs with a null or empty title are dropped, and the rest are listed in input
                // Number order.
                var physicalCameras = allInputs
                    .Where(inp => inp.Type == "Capture" || inp.Type == "NDI" || inp.Type == "Video" || inp.Type == "DesktopCapture")
                    .OrderBy(i => i.Number).Select(i => i.Title ?? "").Where(t => !string.IsNullOrEmpty(t)).ToArray();
                ParentCamCombo.Items.AddRange(physicalCameras);
            }
            string? ptzAssociatedParentName = MainForm.GetPhysicalCameraForPtz_Static(selectedVirtualCamName, allInputs);
            if (!string.IsNullOrEmpty(currentSelectedParent) && ParentCamCombo.Items.Contains(currentSelectedParent)) ParentCamCombo.SelectedItem = currentSelectedParent;
            else if (ptzAssociatedParentName != null && ParentCamCombo.Items.Contains(ptzAssociatedParentName)) ParentCamCombo.SelectedItem = ptzAssociatedParentName;
            else if (ParentCamCombo.Items.Count > 0) ParentCamCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the parent UI only when the first input whose title matches case-insensitively has
        /// type "Virtual". For example, with "PTZ1" selected and its input typed "virtual", it is
        /// shown. A missing match yields null, which is not equal to true, so it stays hidden.
        /// </summary>
        private void CamCombo_SelectedIndexChanged(object? sender, EventArgs e)
        {
            string? selectedCam = CamCombo.SelectedItem?.ToString();
            bool showParentCamUI = false;
            if (!string.IsNullOrEmpty(selectedCam) && selectedCam != "None")
                showParentCamUI = allInputs.FirstOrDefault(i => i.Title != null && i.Title.Equals(selectedCam, StringComparison.OrdinalIgnoreCase))?.Type.Equals("Virtual", StringComparison.OrdinalIgnoreCase) == true;
            // Compared before the flag is overwritten, so the event fires only on a real change,
            // not on every selection.
            bool uiStateChanged = parentCamUIShown != showParentCamUI;
            ParentCamLabel.Visible = showParentCamUI;
            ParentCamCombo.Visible = showParentCamUI;
            parentCamUIShown = showParentCamUI;
            if (showParentCamUI) PopulateParentCamCombo(selectedCam!);
            if (uiStateChanged) UIVisibilityChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Repeats the visibility decision, then applies the requested name only if it is in the
        /// rebuilt list; otherwise the populate method's fallback choice stays. When the camera is
        /// not Virtual, the name is ignored.
        /// </summary>
        public void SetSelectedParentCamera(string parentCamName)
        {
            string? selectedCam = CamCombo.SelectedItem?.ToString();
            bool showParentCamUI = false;
             if (!string.IsNullOrEmpty(selectedCam) && selectedCam != "None")
                showParentCamUI = allInputs.FirstOrDefault(i => i.Title != null && i.Title.Equals(selectedCam, StringComparison.OrdinalIgnoreCase))?.Type.Equals("Virtual", StringComparison.OrdinalIgnoreCase) == true;
            bool uiStateChanged = parentCamUIShown != showParentCamUI;
            ParentCamLabel.Visible = showParentCamUI;
            ParentCamCombo.Visible = showParentCamUI;
            parentCamUIShown = showParentCamUI;
            if (showParentCamUI) {
                PopulateParentCamCombo(selectedCam!);
                if (!string.IsNullOrEmpty(parentCamName) && ParentCamCombo.Items.Contains(parentCamName))
                    ParentCamCombo.SelectedItem = parentCamName;
            }
            if (uiStateChanged) UIVisibilityChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Returns "None" rather than null whenever the parent UI is hidden or nothing is selected.
        /// </summary>
        public string GetSelectedParentCamera()
        {
            if (parentCamUIShown && ParentCamCombo.SelectedItem != null)
                return ParentCamCombo.SelectedItem.ToString() ?? "None";
            return "None";
        }
    }
}
