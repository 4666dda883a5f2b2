/*
 * Small MainForm helpers that compare camera combo selections and vMix input titles, ignoring
 * case, against the current program input or the wide-shot title.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Shows N/A when no program input is known yet.
        /// </summary>
        private void UpdateLiveCamLabel(Label lbl) { lbl.Text = "Program: " + (_currentlyLiveInVmix ?? "N/A"); }
        private void RefreshDialogueThresholdDisplay(MainForm f) { UpdateDialogueThresholdsLabel(); }
        /// <summary>
        /// False when the row's combo has no selection, so an empty combo never matches the live
        /// input.
        /// </summary>
        private bool ChangedCamIsInLogic(MicRow r) { return r.CamCombo.SelectedItem?.ToString()?.Equals(_currentlyLiveInVmix, StringComparison.OrdinalIgnoreCase) ?? false; }
        private bool IsWideShotInput(vMixInputInfo i) { return i.Title.Equals(wideShotCameraTitle, StringComparison.OrdinalIgnoreCase); }
    }
}
