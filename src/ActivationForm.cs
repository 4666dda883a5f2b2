/*
 * Shows a modal dialog that reads license state from the static LicenseManager and lets the user
 * activate a key or deactivate this PC. On Load, LoadActivationStatus fills the status label and
 * decides which of the key box and buttons are enabled. It also sets the link's text and its
 * target. Each button handler disables the controls, awaits the matching LicenseManager call and
 * reports the outcome in a message box. On success it sets DialogResult to OK and closes, and its
 * finally block then reloads the status and re-enables the controls unless the form is disposed.
 */
#nullable disable
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;

namespace SmartMixDirector
{
    public class ActivationForm : Form
    {
        private IContainer components = null;
        private Label lblInstructions;
        private TextBox txtLicenseKey;
        private Button btnActivate;
        private Button btnDeactivate;
        private Label lblStatus;
        private Button btnClose;
        private PictureBox pictureBoxLogo;
        private LinkLabel linkAction;

        /// <summary>
        /// Set only by BtnDeactivate_Click after a successful deactivation, so a caller can tell it
        /// apart from an activation, since both end with OK. The attributes keep the designer from
        /// showing or serializing it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DeactivatedSuccessfully { get; private set; }
        /// <summary>
        /// Target opened by linkAction and set by LoadActivationStatus. While it is empty, a link
        /// click does nothing.
        /// </summary>
        private string _actionUrl = "";


        public ActivationForm()
        {
            InitializeComponent();
            // Status is read on Load rather than here, so it reflects LicenseManager as it stands
            // when the dialog is shown.
            this.Load += ActivationForm_Load;
        }

        private void ActivationForm_Load(object sender, EventArgs e)
        {
            LoadActivationStatus();
        }

        private void Log(string message)
        {
            MainForm.LogStaticMessage($"[ActivationForm] {message}");
        }

        private void LoadActivationStatus()
        {
            Log("Loading activation status for UI.");
            // Made visible again on each reload, because the default branch of the switch below
            // hides the link for activated licenses that are neither Trial nor Lite.
            linkAction.Visible = true;

            if (LicenseManager.IsActivated)
            {
                // The machine id is cut to at most 10 characters and the key to at most 8, so a
                // 20-character key shows its first 8 followed by "...". A null expiry shows
                // "Never", and a null id or key leaves only "..." after its label.
                lblStatus.Text = $"Status: Activated\nType: {LicenseManager.LicenseType ?? "N/A"}\nExpires: {LicenseManager.ExpiryDateUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "Never"}\nMachine ID: {LicenseManager.KeygenMachineId?.Substring(0, Math.Min(LicenseManager.KeygenMachineId.Length, 10))}...\nKey: {LicenseManager.ActivatedKey?.Substring(0, Math.Min(LicenseManager.ActivatedKey.Length, 8))}...";
                lblStatus.ForeColor = Color.Green;
                // The activated key stays visible in the box, but the box is disabled so no second
                // activation can be started.
                txtLicenseKey.Text = LicenseManager.ActivatedKey ?? "";
                txtLicenseKey.Enabled = false;
                btnActivate.Enabled = false;
                btnDeactivate.Enabled = true;
                
                // Handle action prompts based on status
                switch (LicenseManager.CurrentStatus)
                {
                    case LicenseStatus.Trial:
                        linkAction.Text = "Purchase a full license key to continue after trial.";
                        _actionUrl = "https://shop.example/#pricing";
                        break;
                    case LicenseStatus.Lite:
                        linkAction.Text = "Upgrade to the Standard version for all features.";
                        _actionUrl = "https://shop.example/upgrade-to-standard";
                        break;
                    default:
                        linkAction.Visible = false;
                        break;
                }
            }
            else
            {
                lblStatus.Text = "Status: Not Activated. Please enter your license key and click Activate.";
                lblStatus.ForeColor = Color.Red;
                txtLicenseKey.Text = "";
                txtLicenseKey.Enabled = true;
                btnActivate.Enabled = true;
                btnDeactivate.Enabled = false;
                
                // Default action is to purchase
                linkAction.Text = "Don't have a license key? Click here to purchase one.";
                _actionUrl = "https://shop.example/#pricing";
            }
            // Enter triggers Activate only while it is enabled. Once a license is activated, Enter
            // presses no button.
            this.AcceptButton = btnActivate.Enabled ? btnActivate : null;
        }
        
        /// <summary>
        /// Each flag is combined with LicenseManager.IsActivated, so re-enabling after an attempt
        /// still leaves only the controls that match the current state. Close is the one control
        /// set from the argument alone.
        /// </summary>
        private void SetControlsEnabled(bool enabled)
        {
            txtLicenseKey.Enabled = enabled && !LicenseManager.IsActivated;
            btnActivate.Enabled = enabled && !LicenseManager.IsActivated;
            btnDeactivate.Enabled = enabled && LicenseManager.IsActivated;
            btnClose.Enabled = enabled;
        }

        private async void BtnActivate_Click(object sender, EventArgs e)
        {
            // Surrounding whitespace is trimmed before sending. A blank result stops here, before
            // any control is disabled.
            string licenseKey = txtLicenseKey.Text.Trim();
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                MessageBox.Show(this, "Please enter your license key.", "Input Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SetControlsEnabled(false);
            lblStatus.Text = "Status: Activating... Please wait.";
            lblStatus.ForeColor = SystemColors.ControlText;
            // Pumps pending messages so the disabled controls and the new status text are painted
            // before the await.
            Application.DoEvents();

            try
            {
                // Only the first 8 characters of the key reach the log, or fewer if the key is
                // shorter.
                Log($"Calling LicenseManager.ActivateLicenseAsync for key: {licenseKey.Substring(0, Math.Min(licenseKey.Length, 8))}...");
                var response = await LicenseManager.ActivateLicenseAsync(licenseKey);
                Log($"ActivateLicenseAsync returned: Success={response.Success}, Msg={response.Message}");

                if (response.Success)
                {
                    MessageBox.Show(this, "License activated successfully!", "Activation Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // OK tells the caller the activation succeeded. Close then ends the modal
                    // dialog.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    string errorDetails = $"Activation failed: {response.Message}";
                    if (response.Errors != null && response.Errors.Any())
                    {
                        // Each error becomes "Title (Code): Detail", and the errors are joined
                        // with "; ". For example, two errors give "A (1): x; B (2): y".
                        errorDetails += $"\nDetails: {string.Join("; ", response.Errors.Select(err => $"{err.Title} ({err.Code}): {err.Detail}"))}";
                    }
                    MessageBox.Show(this, errorDetails, "Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log($"Unexpected error in BtnActivate_Click: {ex.ToString()}");
                MessageBox.Show(this, $"An unexpected error occurred during activation: {ex.Message}", "Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Log("BtnActivate_Click finally block. Reloading status and re-enabling controls.");
                // This runs after success too, so the refresh is skipped when the form has already
                // been disposed.
                if (!this.IsDisposed)
                {
                    LoadActivationStatus();
                    SetControlsEnabled(true);
                }
                Log("UI updated post-activation attempt.");
            }
        }

        private async void BtnDeactivate_Click(object sender, EventArgs e)
        {
            var confirmResult = MessageBox.Show(this, "Are you sure you want to deactivate this PC?\nYou will need to reactivate to use the software here again.", "Confirm Deactivation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Only an explicit No cancels, since the box offers just Yes and No.
            if (confirmResult == DialogResult.No) return;

            SetControlsEnabled(false);
            lblStatus.Text = "Status: Deactivating... Please wait.";
            lblStatus.ForeColor = SystemColors.ControlText;
            Application.DoEvents();

            try
            {
                Log("Calling LicenseManager.DeactivateLicenseAsync.");
                var response = await LicenseManager.DeactivateLicenseAsync();
                Log($"DeactivateLicenseAsync returned: Success={response.Success}, Msg={response.Message}");

                if (response.Success)
                {
                    // Set before Close so the caller can still read it after the dialog returns.
                    DeactivatedSuccessfully = true;
                    MessageBox.Show(this, "License deactivated successfully on this PC.", "Deactivation Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    string errorDetails = $"Deactivation failed: {response.Message}";
                    if (response.Errors != null && response.Errors.Any())
                    {
                        errorDetails += $"\nDetails: {string.Join("; ", response.Errors.Select(err => $"{err.Title} ({err.Code}): {err.Detail}"))}";
                    }
                    MessageBox.Show(this, errorDetails, "Deactivation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log($"Unexpected error in BtnDeactivate_Click: {ex.ToString()}");
                MessageBox.Show(this, $"An unexpected error occurred during deactivation: {ex.Message}", "Deactivation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Log("BtnDeactivate_Click finally block. Reloading status and re-enabling controls (if not closed).");
                if (!this.IsDisposed)
                {
                    LoadActivationStatus();
                    SetControlsEnabled(true);
                }
                Log("UI updated post-deactivation attempt.");
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            // Keeps an OK already set by a successful activation or deactivation. Otherwise the
            // dialog reports Cancel.
            if (this.DialogResult != DialogResult.OK) { this.DialogResult = DialogResult.Cancel; }
            this.Close();
        }

        private void linkAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // UseShellExecute hands the address to the shell to open with its default handler. Any
            // failure is shown in a message box instead of propagating.
            if (!string.IsNullOrEmpty(_actionUrl))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(_actionUrl) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not open the link: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their click handlers. The logo is copied
        /// from a resource byte array, and a null or empty array is only logged, leaving the
        /// picture box blank. AcceptButton starts as Activate and is cleared by
        /// LoadActivationStatus when activation is disabled. Close also serves as the Cancel
        /// button, so Escape triggers it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            lblInstructions = new System.Windows.Forms.Label();
            txtLicenseKey = new System.Windows.Forms.TextBox();
            btnActivate = new System.Windows.Forms.Button();
            btnDeactivate = new System.Windows.Forms.Button();
            lblStatus = new System.Windows.Forms.Label();
            btnClose = new System.Windows.Forms.Button();
            pictureBoxLogo = new System.Windows.Forms.PictureBox();
            linkAction = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).BeginInit();
            SuspendLayout();
            // 
            // lblInstructions
            // 
            lblInstructions.AutoSize = true;
            lblInstructions.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            lblInstructions.Location = new System.Drawing.Point(28, 100);
            lblInstructions.Name = "lblInstructions";
            lblInstructions.Size = new System.Drawing.Size(120, 17);
            lblInstructions.TabIndex = 0;
            lblInstructions.Text = "Enter License Key:";
            // 
            // txtLicenseKey
            // 
            txtLicenseKey.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            txtLicenseKey.Location = new System.Drawing.Point(31, 120);
            txtLicenseKey.Name = "txtLicenseKey";
            txtLicenseKey.Size = new System.Drawing.Size(422, 25);
            txtLicenseKey.TabIndex = 1;
            // 
            // btnActivate
            // 
            btnActivate.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            btnActivate.Location = new System.Drawing.Point(31, 151);
            btnActivate.Name = "btnActivate";
            btnActivate.Size = new System.Drawing.Size(134, 30);
            btnActivate.TabIndex = 2;
            btnActivate.Text = "Activate";
            btnActivate.UseVisualStyleBackColor = true;
            btnActivate.Click += BtnActivate_Click;
            // 
            // btnDeactivate
            // 
            btnDeactivate.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            btnDeactivate.Location = new System.Drawing.Point(171, 151);
            btnDeactivate.Name = "btnDeactivate";
            btnDeactivate.Size = new System.Drawing.Size(134, 30);
            btnDeactivate.TabIndex = 3;
            btnDeactivate.Text = "Deactivate This PC";
            btnDeactivate.UseVisualStyleBackColor = true;
            btnDeactivate.Click += BtnDeactivate_Click;
            // 
            // lblStatus
            // 
            lblStatus.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
            lblStatus.Location = new System.Drawing.Point(28, 194);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(425, 75);
            lblStatus.TabIndex = 4;
            lblStatus.Text = "Status: Initializing...";
            // 
            // btnClose
            // 
            btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnClose.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            btnClose.Location = new System.Drawing.Point(350, 151);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(103, 30);
            btnClose.TabIndex = 5;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += BtnClose_Click;
            // 
            // pictureBoxLogo
            // 
            byte[] logoBytes = Properties.Resources.LogTran;
            if (logoBytes != null && logoBytes.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(logoBytes))
                using (Image streamImage = Image.FromStream(ms))
                {
                    // A copy, because an image read from a stream needs that stream for its lifetime.
                    pictureBoxLogo.Image = new Bitmap(streamImage);
                }
            }
            else
            {
                MainForm.LogStaticMessage("[ActivationForm.Designer] LogTran resource byte array was null or empty.");
            }
            pictureBoxLogo.Location = new System.Drawing.Point(31, 12);
            pictureBoxLogo.Name = "pictureBoxLogo";
            pictureBoxLogo.Size = new System.Drawing.Size(422, 75);
            pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBoxLogo.TabIndex = 6;
            pictureBoxLogo.TabStop = false;
            // 
            // linkAction
            // 
            linkAction.Font = new System.Drawing.Font("Segoe UI", 9F);
            linkAction.Location = new System.Drawing.Point(31, 260);
            linkAction.Name = "linkAction";
            linkAction.Size = new System.Drawing.Size(422, 23);
            linkAction.TabIndex = 7;
            linkAction.TabStop = true;
            linkAction.Text = "Action Link Text";
            linkAction.TextAlign = System.Drawing.ContentAlignment.TopRight;
            linkAction.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkAction_LinkClicked);
            //
            // ActivationForm
            //
            AcceptButton = btnActivate;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Window;
            CancelButton = btnClose;
            ClientSize = new System.Drawing.Size(484, 291);
            Controls.Add(linkAction);
            Controls.Add(pictureBoxLogo);
            Controls.Add(btnClose);
            Controls.Add(lblStatus);
            Controls.Add(btnDeactivate);
            Controls.Add(btnActivate);
            Controls.Add(txtLicenseKey);
            Controls.Add(lblInstructions);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ActivationForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "SmartMix Director AI - Activation";
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
