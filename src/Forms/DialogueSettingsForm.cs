/*
 * Builds a fixed-size modal dialog where the user edits a manual-settings toggle and four numeric
 * dialogue-detection parameters, then reports the choice through DialogResult. The constructor
 * creates and places the controls before attaching tooltips. Save checks each value's range and
 * closes with OK, and Cancel closes with Cancel. Restore Defaults asks for confirmation and, on
 * Yes, writes back the same starting values the controls get at construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartMixDirector.Forms
{
    public class DialogueSettingsForm : Form
    {
        private CheckBox enableManualSettingsCheckbox;
        private NumericUpDown windowSizeUpDown;
        private NumericUpDown minTotalActivityUpDown;
        private NumericUpDown minSpeakerActivityUpDown;
        private NumericUpDown minMultiSpeakerActivityUpDown;
        private Button saveButton;
        private Button cancelButton;
        private Button restoreDefaultsButton;
        private ToolTip toolTip = new ToolTip();

        public DialogueSettingsForm()
        {
            // InitializeComponent must run first because the controls are null until it creates
            // them, and InitializeTooltips skips any null control.
            InitializeComponent();
            InitializeTooltips();
        }

        private void InitializeComponent()
        {
            this.enableManualSettingsCheckbox = new System.Windows.Forms.CheckBox();
            this.windowSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.minTotalActivityUpDown = new System.Windows.Forms.NumericUpDown();
            this.minSpeakerActivityUpDown = new System.Windows.Forms.NumericUpDown();
            this.minMultiSpeakerActivityUpDown = new System.Windows.Forms.NumericUpDown();
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.restoreDefaultsButton = new System.Windows.Forms.Button();

            this.SuspendLayout();

            // Enable Manual Settings Checkbox
            this.enableManualSettingsCheckbox.Text = "Enable Manual Settings";
            this.enableManualSettingsCheckbox.Location = new Point(20, 20);
            this.enableManualSettingsCheckbox.AutoSize = true;

            // Window Size UpDown
            this.windowSizeUpDown.Location = new Point(20, 60);
            this.windowSizeUpDown.Minimum = 1.0M;
            this.windowSizeUpDown.Maximum = 10.0M;
            this.windowSizeUpDown.DecimalPlaces = 1;
            this.windowSizeUpDown.Increment = 0.1M;
            this.windowSizeUpDown.Value = 3.5M;

            // Min Total Activity UpDown
            this.minTotalActivityUpDown.Location = new Point(20, 100);
            this.minTotalActivityUpDown.Minimum = 1;
            this.minTotalActivityUpDown.Maximum = 100;
            this.minTotalActivityUpDown.Value = 30;

            // Min Speaker Activity UpDown
            this.minSpeakerActivityUpDown.Location = new Point(20, 140);
            this.minSpeakerActivityUpDown.Minimum = 1;
            this.minSpeakerActivityUpDown.Maximum = 100;
            this.minSpeakerActivityUpDown.Value = 10;

            // Min Multi-Speaker Activity UpDown
            this.minMultiSpeakerActivityUpDown.Location = new Point(20, 180);
            this.minMultiSpeakerActivityUpDown.Minimum = 1;
            this.minMultiSpeakerActivityUpDown.Maximum = 100;
            this.minMultiSpeakerActivityUpDown.Value = 5;

            // Save Button
            this.saveButton.Text = "Save";
            this.saveButton.Location = new Point(20, 230);
            this.saveButton.Click += new EventHandler(this.saveButton_Click);

            // Cancel Button
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Location = new Point(120, 230);
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);

            // Restore Defaults Button
            this.restoreDefaultsButton.Text = "Restore Defaults";
            this.restoreDefaultsButton.Location = new Point(220, 230);
            this.restoreDefaultsButton.Click += new EventHandler(this.restoreDefaultsButton_Click);

            // Form
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Controls.Add(this.enableManualSettingsCheckbox);
            this.Controls.Add(this.windowSizeUpDown);
            this.Controls.Add(this.minTotalActivityUpDown);
            this.Controls.Add(this.minSpeakerActivityUpDown);
            this.Controls.Add(this.minMultiSpeakerActivityUpDown);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.restoreDefaultsButton);
            this.Text = "Dialogue Detector Settings";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// These bounds repeat the Minimum and Maximum set in InitializeComponent, and
        /// NumericUpDown keeps Value inside its own range, so the checks only catch a value if the
        /// two sets of bounds drift apart.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            // Validate and save settings
            if (windowSizeUpDown.Value < 1.0m || windowSizeUpDown.Value > 10.0m)
            {
                // Returning keeps the dialog open with the user's entries intact so the value can
                // be corrected.
                MessageBox.Show("Window size must be 1-10s.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (minTotalActivityUpDown.Value < 1 || minTotalActivityUpDown.Value > 100)
            {
                MessageBox.Show("Total activity must be 1-100%.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (minSpeakerActivityUpDown.Value < 1 || minSpeakerActivityUpDown.Value > 100)
            {
                MessageBox.Show("Speaker activity must be 1-100%.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (minMultiSpeakerActivityUpDown.Value < 1 || minMultiSpeakerActivityUpDown.Value > 100)
            {
                MessageBox.Show("Multi-speaker activity must be 1-100%.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Setting DialogResult before closing lets a ShowDialog caller see OK, which it can
            // then use to read the control values.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void restoreDefaultsButton_Click(object sender, EventArgs e)
        {
            // On No the controls are left unchanged and no message follows.
            var confirmResult = MessageBox.Show(
                "Restore to defaults. Are you sure?",
                "Confirm Restore",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question
            );

            if (confirmResult == DialogResult.Yes)
            {
                // Reset to default values
                enableManualSettingsCheckbox.Checked = false;
                // These values must match the ones InitializeComponent assigns (3.5, 30, 10 and 5,
                // with the checkbox left unchecked), or restoring gives different values from a
                // freshly opened dialog.
                windowSizeUpDown.Value = 3.5m;
                minTotalActivityUpDown.Value = 30;
                minSpeakerActivityUpDown.Value = 10;
                minMultiSpeakerActivityUpDown.Value = 5;

                MessageBox.Show("Defaults restored successfully.", "Restore Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Each control gets a tooltip only if it has been created, so calling this before
        /// InitializeComponent leaves the dialog without tooltips.
        /// </summary>
        private void InitializeTooltips()
        {
            if (enableManualSettingsCheckbox != null)
                toolTip.SetToolTip(enableManualSettingsCheckbox, "Enable manual editing of dialogue detection parameters.");

            if (windowSizeUpDown != null)
                toolTip.SetToolTip(windowSizeUpDown, "Set the time window size for dialogue analysis.");

            if (minTotalActivityUpDown != null)
                toolTip.SetToolTip(minTotalActivityUpDown, "Set minimum total activity percentage for dialogue detection.");

            if (minSpeakerActivityUpDown != null)
                toolTip.SetToolTip(minSpeakerActivityUpDown, "Set minimum individual speaker contribution percentage.");

            if (minMultiSpeakerActivityUpDown != null)
                toolTip.SetToolTip(minMultiSpeakerActivityUpDown, "Set minimum percentage of multi-speaker activity.");

            if (saveButton != null)
                toolTip.SetToolTip(saveButton, "Save the dialogue detector settings.");

            if (cancelButton != null)
                toolTip.SetToolTip(cancelButton, "Cancel and close without saving changes.");

            if (restoreDefaultsButton != null)
                toolTip.SetToolTip(restoreDefaultsButton, "Restore all dialogue settings to recommended defaults.");
        }
    }
}
