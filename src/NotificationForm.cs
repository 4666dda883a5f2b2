/*
 * Builds a fixed-size licence notice in code: a bold message, a clickable link and two buttons.
 * The DialogResult the notice closes with tells the caller what to do next, and the url is the
 * only state it keeps.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SmartMixDirector
{
    /// <summary>
    /// Modal licence notice shown by HandleLicenseNotificationsAndRestrictions. The second line is
    /// a link to the url. "Manage License..." closes it with Retry, which opens the activation
    /// dialog; Close gives OK.
    /// </summary>
    public class NotificationForm : Form
    {
        private readonly string url;

        public NotificationForm(string line1, string line2, string url)
        {
            this.url = url;
            // The bold font is derived from the form's own font, so it keeps the same face and
            // size.
            var messageLabel = new Label { Text = line1, AutoSize = true, Location = new Point(20, 20), Font = new Font(Font, FontStyle.Bold) };
            var link = new LinkLabel { Text = line2, AutoSize = true, Location = new Point(20, 50) };
            link.LinkClicked += Link_LinkClicked;
            var manageButton = new Button { Text = "Manage License...", DialogResult = DialogResult.Retry, Location = new Point(20, 90), Size = new Size(130, 28) };
            var closeButton = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(300, 90), Size = new Size(90, 28) };
            Controls.AddRange(new Control[] { messageLabel, link, manageButton, closeButton });
            // Enter and Escape both press Close and give OK; only the Manage button gives Retry.
            AcceptButton = closeButton;
            CancelButton = closeButton;
            ClientSize = new Size(410, 135);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "SmartMix Director AI - License";
        }

        private void Link_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
        {
            // UseShellExecute hands the url to the shell so that the default browser opens it. On
            // .NET Core its default is false, so it has to be set. Any failure is shown in a
            // message box instead of escaping the click handler.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show($"Could not open the link: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
    }
}
