using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        
        #region Form Initialization
        
/// <summary>
/// In the decimal arrays, 65536 makes 5 into 0.5, and -2147483648 negates 60 and 20.
/// </summary>
private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.loadConfigMenuItem = new ToolStripMenuItem();
            this.loadLastMenuItem = new ToolStripMenuItem();
            this.loadDefaultMenuItem = new ToolStripMenuItem();
            this.saveConfigMenuItem = new ToolStripMenuItem();
            this.saveConfigAsMenuItem = new ToolStripMenuItem();
            this.exitMenuItem = new ToolStripMenuItem();
            this.settingsMenuItem = new ToolStripMenuItem();
            this.showSplashMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.licenseManagementMenuItem = new ToolStripMenuItem();
            this.topPanel = new System.Windows.Forms.Panel();
            this.dialogueThresholdsLabel = new System.Windows.Forms.Label();
            this.dialogueDetectorValueLabel = new System.Windows.Forms.Label();
            this.dialogueDetectorTrackBar = new System.Windows.Forms.TrackBar();
            this.dialogueDetectorLabel = new System.Windows.Forms.Label();
            this.dialogueDetectorEnableCheckbox = new System.Windows.Forms.CheckBox();
            this.minOnAirUpDown = new System.Windows.Forms.NumericUpDown();
            this.minOnAirLabel = new System.Windows.Forms.Label();
            this.thresholdValueLabel = new System.Windows.Forms.Label();
            this.thresholdUpDown = new System.Windows.Forms.NumericUpDown();
            this.thresholdLabel = new System.Windows.Forms.Label();
            this.connectButton = new System.Windows.Forms.Button();
            this.vMixApiPortTextBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.vMixApiIpTextBox = new System.Windows.Forms.TextBox();
            this.httpLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.micsTab = new System.Windows.Forms.TabPage();
            this.splitsTab = new System.Windows.Forms.TabPage();
            this.customSplitBuilderPanel = new System.Windows.Forms.Panel();
            this.customSplitMicsFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.customSplitVmixInputComboBox = new System.Windows.Forms.ComboBox();
            this.customSplitFriendlyNameTextBox = new System.Windows.Forms.TextBox();
            this.addMicToCustomSplitLayoutButton = new System.Windows.Forms.Button();
            this.saveNewCustomSplitButton = new System.Windows.Forms.Button();
            this.cancelNewCustomSplitButton = new System.Windows.Forms.Button();
            this.addCustomSplitButton = new System.Windows.Forms.Button();
            this.advancedLearningPanel = new SmartMixDirector.AdvancedLearningPanel();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.addMicButton = new System.Windows.Forms.Button();
            this.removeMicButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.saveAsButton = new System.Windows.Forms.Button();
            this.loadButton = new System.Windows.Forms.Button();
            this.lastButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.bottomButtonPanel = new System.Windows.Forms.Panel();
            this.menuStrip1.SuspendLayout();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dialogueDetectorTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minOnAirUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.thresholdUpDown)).BeginInit();
            this.tabControl.SuspendLayout();
            this.customSplitBuilderPanel.SuspendLayout();
            this.bottomButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new Padding(5, 2, 0, 2);
            this.menuStrip1.Size = new Size(980, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.loadConfigMenuItem, this.loadLastMenuItem, this.loadDefaultMenuItem, this.saveConfigMenuItem, this.saveConfigAsMenuItem, this.exitMenuItem });
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // loadConfigMenuItem
            // 
            this.loadConfigMenuItem.Name = "loadConfigMenuItem"; 
            this.loadConfigMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            this.loadConfigMenuItem.Text = "&Load Config...";
            this.loadConfigMenuItem.Size = new Size(235, 22);
            this.loadConfigMenuItem.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // loadLastMenuItem
            // 
            this.loadLastMenuItem.Name = "loadLastMenuItem"; 
            this.loadLastMenuItem.ShortcutKeys = Keys.Control | Keys.Shift | Keys.L;
            this.loadLastMenuItem.Text = "Load &Last Config";
            this.loadLastMenuItem.Size = new Size(235, 22);
            this.loadLastMenuItem.Click += new System.EventHandler(this.loadLastButton_Click);
            // 
            // loadDefaultMenuItem
            // 
            this.loadDefaultMenuItem.Name = "loadDefaultMenuItem";
            this.loadDefaultMenuItem.Text = "Load &Default Config";
            this.loadDefaultMenuItem.Size = new Size(235, 22);
            this.loadDefaultMenuItem.Click += new System.EventHandler(this.loadDefaultMenuItem_Click);
            // 
            // saveConfigMenuItem
            // 
            this.saveConfigMenuItem.Name = "saveConfigMenuItem"; 
            this.saveConfigMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            this.saveConfigMenuItem.Text = "&Save Config";
            this.saveConfigMenuItem.Size = new Size(235, 22);
            this.saveConfigMenuItem.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // saveConfigAsMenuItem
            // 
            this.saveConfigAsMenuItem.Name = "saveConfigAsMenuItem"; 
            this.saveConfigAsMenuItem.ShortcutKeys = Keys.Control | Keys.Shift | Keys.S;
            this.saveConfigAsMenuItem.Text = "Save Config &As...";
            this.saveConfigAsMenuItem.Size = new Size(235, 22);
            this.saveConfigAsMenuItem.Click += new System.EventHandler(this.saveAsButton_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem"; 
            this.exitMenuItem.ShortcutKeys = Keys.Alt | Keys.F4;
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Size = new Size(235, 22);
            this.exitMenuItem.Click += new EventHandler(this.exitMenuItem_Click_Handler);
            // 
            // settingsMenuItem
            // 
            this.settingsMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.showSplashMenuItem });
            this.settingsMenuItem.Name = "settingsMenuItem";
            this.settingsMenuItem.Size = new Size(61, 20);
            this.settingsMenuItem.Text = "&Settings";
            // 
            // helpToolStripMenuItem
            // 
this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.licenseManagementMenuItem, this.aboutToolStripMenuItem });
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // licenseManagementMenuItem
            // 
            this.licenseManagementMenuItem.Name = "licenseManagementMenuItem";
            this.licenseManagementMenuItem.Size = new Size(180, 22);
            this.licenseManagementMenuItem.Text = "&License Management...";
            this.licenseManagementMenuItem.Click += new System.EventHandler(this.licenseManagementMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(180, 22);
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // showSplashMenuItem
            // 
            this.showSplashMenuItem.Checked = true;
            this.showSplashMenuItem.CheckOnClick = true;
            this.showSplashMenuItem.CheckState = CheckState.Checked;
            this.showSplashMenuItem.Name = "showSplashMenuItem";
            this.showSplashMenuItem.Size = new Size(168, 22);
            this.showSplashMenuItem.Text = "Show Intro Splash";
            this.showSplashMenuItem.Click += new System.EventHandler(this.showSplashMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // topPanel
            // 
            topPanel.AutoSize = true; 
            this.topPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.topPanel.Controls.Add(this.dialogueThresholdsLabel);
            this.topPanel.Controls.Add(this.dialogueDetectorValueLabel);
            this.topPanel.Controls.Add(this.dialogueDetectorTrackBar);
            this.topPanel.Controls.Add(this.dialogueDetectorLabel);
            this.topPanel.Controls.Add(this.dialogueDetectorEnableCheckbox);
            this.topPanel.Controls.Add(this.minOnAirUpDown);
            this.topPanel.Controls.Add(this.minOnAirLabel);
            this.topPanel.Controls.Add(this.thresholdValueLabel);
            this.topPanel.Controls.Add(this.thresholdUpDown);
            this.topPanel.Controls.Add(this.thresholdLabel);
            this.topPanel.Controls.Add(this.connectButton);
            this.topPanel.Controls.Add(this.vMixApiPortTextBox);
            this.topPanel.Controls.Add(this.portLabel);
            this.topPanel.Controls.Add(this.vMixApiIpTextBox);
            this.topPanel.Controls.Add(this.httpLabel);
            this.topPanel.Dock = DockStyle.Top;
            this.topPanel.Location = new Point(0, 24);
            this.topPanel.Name = "topPanel";
            this.topPanel.Padding = new Padding(8, 5, 5, 10);
            this.topPanel.Size = new Size(980, 181);
            this.topPanel.TabIndex = 100;
            // 
            // dialogueThresholdsLabel
            // 
            this.dialogueThresholdsLabel.AutoSize = true;
            this.dialogueThresholdsLabel.Location = new Point(13, 153);
            this.dialogueThresholdsLabel.Name = "dialogueThresholdsLabel";
            this.dialogueThresholdsLabel.Size = new Size(169, 15);
            this.dialogueThresholdsLabel.TabIndex = 14;
            this.dialogueThresholdsLabel.Text = "Active Thresholds: (calculated)";
            // 
            // dialogueDetectorValueLabel
            // 
            this.dialogueDetectorValueLabel.AutoSize = true;
            this.dialogueDetectorValueLabel.Location = new Point(375, 127);
            this.dialogueDetectorValueLabel.Name = "dialogueDetectorValueLabel";
            this.dialogueDetectorValueLabel.Size = new Size(109, 15);
            this.dialogueDetectorValueLabel.TabIndex = 13;
            this.dialogueDetectorValueLabel.Text = "Sensitivity Value: 50";
            // 
            // dialogueDetectorTrackBar
            // 
            this.dialogueDetectorTrackBar.Location = new Point(175, 123);
            this.dialogueDetectorTrackBar.Maximum = 100;
            this.dialogueDetectorTrackBar.Name = "dialogueDetectorTrackBar";
            this.dialogueDetectorTrackBar.Size = new Size(200, 45);
            this.dialogueDetectorTrackBar.TabIndex = 12;
            this.dialogueDetectorTrackBar.TickFrequency = 10;
            this.dialogueDetectorTrackBar.Value = 50;
            this.dialogueDetectorTrackBar.ValueChanged += new System.EventHandler(this.dialogueDetectorTrackBar_ValueChanged);
            // 
            // dialogueDetectorLabel
            // 
            this.dialogueDetectorLabel.AutoSize = true;
            this.dialogueDetectorLabel.Location = new Point(13, 127);
            this.dialogueDetectorLabel.Name = "dialogueDetectorLabel";
            this.dialogueDetectorLabel.Size = new Size(117, 15);
            this.dialogueDetectorLabel.TabIndex = 11;
            this.dialogueDetectorLabel.Text = "General AI Sensitivity";
            // 
            // dialogueDetectorEnableCheckbox
            // 
            this.dialogueDetectorEnableCheckbox.AutoSize = true;
            this.dialogueDetectorEnableCheckbox.Location = new Point(16, 98);
            this.dialogueDetectorEnableCheckbox.Name = "dialogueDetectorEnableCheckbox";
            this.dialogueDetectorEnableCheckbox.Size = new Size(157, 19);
            this.dialogueDetectorEnableCheckbox.TabIndex = 10;
            this.dialogueDetectorEnableCheckbox.Text = "Enable AI Dialogue Logic";
            this.dialogueDetectorEnableCheckbox.UseVisualStyleBackColor = true;
            this.dialogueDetectorEnableCheckbox.CheckedChanged += new System.EventHandler(this.dialogueDetectorEnableCheckbox_CheckedChanged);
            // 
            // minOnAirUpDown
            // 
            this.minOnAirUpDown.Increment = new decimal(new int[] {100, 0, 0, 0});
            this.minOnAirUpDown.Location = new Point(175, 68);
            this.minOnAirUpDown.Maximum = new decimal(new int[] {10000, 0, 0, 0});
            this.minOnAirUpDown.Minimum = new decimal(new int[] {500, 0, 0, 0});
            this.minOnAirUpDown.Name = "minOnAirUpDown";
            this.minOnAirUpDown.Size = new Size(79, 23);
            this.minOnAirUpDown.TabIndex = 9;
            this.minOnAirUpDown.Value = new decimal(new int[] {2000, 0, 0, 0});
            this.minOnAirUpDown.ValueChanged += new System.EventHandler(this.minOnAirUpDown_ValueChanged);
            // 
            // minOnAirLabel
            // 
            this.minOnAirLabel.AutoSize = true;
            this.minOnAirLabel.Location = new Point(13, 70);
            this.minOnAirLabel.Name = "minOnAirLabel";
            this.minOnAirLabel.Size = new Size(92, 15);
            this.minOnAirLabel.TabIndex = 8;
            this.minOnAirLabel.Text = "Min On Air (ms)";
            // 
            // thresholdValueLabel
            // 
            this.thresholdValueLabel.AutoSize = true;
            this.thresholdValueLabel.Location = new Point(254, 40);
            this.thresholdValueLabel.Name = "thresholdValueLabel";
            this.thresholdValueLabel.Size = new Size(87, 15);
            this.thresholdValueLabel.TabIndex = 7;
            this.thresholdValueLabel.Text = "Current: -20 dB";
            // 
            // thresholdUpDown
            // 
            this.thresholdUpDown.DecimalPlaces = 1;
            this.thresholdUpDown.Increment = new decimal(new int[] {5, 0, 0, 65536});
            this.thresholdUpDown.Location = new Point(175, 38);
            this.thresholdUpDown.Maximum = new decimal(new int[] {0, 0, 0, 0});
            this.thresholdUpDown.Minimum = new decimal(new int[] {60, 0, 0, -2147483648});
            this.thresholdUpDown.Name = "thresholdUpDown";
            this.thresholdUpDown.Size = new Size(79, 23);
            this.thresholdUpDown.TabIndex = 6;
            this.thresholdUpDown.Value = new decimal(new int[] {20, 0, 0, -2147483648});
            this.thresholdUpDown.ValueChanged += new System.EventHandler(this.thresholdUpDown_ValueChanged);
            // 
            // thresholdLabel
            // 
            this.thresholdLabel.AutoSize = true;
            this.thresholdLabel.Location = new Point(13, 40);
            this.thresholdLabel.Name = "thresholdLabel";
            this.thresholdLabel.Size = new Size(133, 15);
            this.thresholdLabel.TabIndex = 5;
            this.thresholdLabel.Text = "Sensitivity Threshold dB";
            // 
            // connectButton
            // 
            this.connectButton.Location = new Point(252, 6);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new Size(88, 25);
            this.connectButton.TabIndex = 4;
            this.connectButton.Text = "Connect";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // vMixApiPortTextBox
            // 
            this.vMixApiPortTextBox.Location = new Point(199, 7);
            this.vMixApiPortTextBox.Name = "vMixApiPortTextBox";
            this.vMixApiPortTextBox.Size = new Size(53, 23);
            this.vMixApiPortTextBox.TabIndex = 3;
            this.vMixApiPortTextBox.Text = "8088";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new Point(167, 10);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new Size(32, 15);
            this.portLabel.TabIndex = 2;
            this.portLabel.Text = "Port:";
            // 
            // vMixApiIpTextBox
            // 
            this.vMixApiIpTextBox.Location = new Point(61, 7);
            this.vMixApiIpTextBox.Name = "vMixApiIpTextBox";
            this.vMixApiIpTextBox.Size = new Size(106, 23);
            this.vMixApiIpTextBox.TabIndex = 1;
            this.vMixApiIpTextBox.Text = "127.0.0.1";
            // 
            // httpLabel
            // 
            this.httpLabel.AutoSize = true;
            this.httpLabel.Location = new Point(13, 10);
            this.httpLabel.Name = "httpLabel";
            this.httpLabel.Size = new Size(48, 15);
            this.httpLabel.TabIndex = 0;
            this.httpLabel.Text = "vMix IP:";
            // 
            // tabControl
            // 
             tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl.Controls.Add(this.micsTab);
            this.tabControl.Controls.Add(this.splitsTab);
            this.tabControl.Location = new Point(8, 191);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(580, 269);
            this.tabControl.TabIndex = 11;
            // 
            // micsTab
            // 
            this.micsTab.AutoScroll = false;
            this.micsTab.Location = new Point(4, 24);
            this.micsTab.Name = "micsTab";
            this.micsTab.Padding = new Padding(3);
            this.micsTab.Size = new Size(572, 241);
            this.micsTab.TabIndex = 0;
            this.micsTab.Text = "Sources";
            this.micsTab.UseVisualStyleBackColor = true;
            this.micsTab.Click += new System.EventHandler(this.micsTab_Click);
            // 
            // splitsTab
            // 
            this.splitsTab.AutoScroll = false;
            this.splitsTab.Location = new Point(4, 24);
            this.splitsTab.Name = "splitsTab";
            this.splitsTab.Padding = new Padding(3);
            this.splitsTab.Size = new Size(572, 241);
            this.splitsTab.TabIndex = 1;
            this.splitsTab.Text = "Split Screens";
            this.splitsTab.UseVisualStyleBackColor = true;
            this.customSplitBuilderPanel = new System.Windows.Forms.Panel();
            this.customSplitMicsFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.customSplitVmixInputComboBox = new System.Windows.Forms.ComboBox();
            this.customSplitFriendlyNameTextBox = new System.Windows.Forms.TextBox();
            this.addMicToCustomSplitLayoutButton = new System.Windows.Forms.Button();
            this.saveNewCustomSplitButton = new System.Windows.Forms.Button();
            this.cancelNewCustomSplitButton = new System.Windows.Forms.Button();
            // 
            // customSplitBuilderPanel
            // 
            this.customSplitBuilderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.customSplitBuilderPanel.Location = new Point(0, 0);
            this.customSplitBuilderPanel.Name = "customSplitBuilderPanel";
            this.customSplitBuilderPanel.Padding = new Padding(5);
            this.customSplitBuilderPanel.Size = new Size(560, 180);
            this.customSplitBuilderPanel.AutoSize = true; 
            this.customSplitBuilderPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.customSplitBuilderPanel.Visible = false;
            this.customSplitBuilderPanel.TabIndex = 1005;
            this.customSplitBuilderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.customSplitBuilderPanel.Padding = new Padding(5);
            this.customSplitBuilderPanel.Size = new Size(560, 150); 
            this.customSplitBuilderPanel.AutoSize = true; 
            this.customSplitBuilderPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.customSplitBuilderPanel.Visible = false;
            // 
            // advancedLearningPanel
            // 
            this.advancedLearningPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right); 
            this.advancedLearningPanel.AutoScroll = false;
            this.advancedLearningPanel.BackColor = System.Drawing.Color.FromArgb(240, 240, 250);
            this.advancedLearningPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.advancedLearningPanel.Location = new Point(594, 191);
            this.advancedLearningPanel.Name = "advancedLearningPanel";
            this.advancedLearningPanel.Padding = new Padding(10);
            this.advancedLearningPanel.Size = new Size(280, 269);
            this.advancedLearningPanel.TabIndex = 1001;
            // 
            // startButton
            // 
            this.startButton.Location = new Point(12, 5);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(88, 28);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new Point(106, 5);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new Size(88, 28);
            this.stopButton.TabIndex = 1;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // addMicButton
            // 
            this.addMicButton.Location = new Point(210, 5);
            this.addMicButton.Name = "addMicButton";
            this.addMicButton.Size = new Size(88, 28);
            this.addMicButton.TabIndex = 2;
            this.addMicButton.Text = "Add Mic";
            this.addMicButton.UseVisualStyleBackColor = true;
            this.addMicButton.Click += new System.EventHandler(this.addMicButton_Click);
            // 
            // removeMicButton
            // 
            this.removeMicButton.Location = new Point(304, 5);
            this.removeMicButton.Name = "removeMicButton";
            this.removeMicButton.Size = new Size(88, 28);
            this.removeMicButton.TabIndex = 3;
            this.removeMicButton.Text = "Remove Mic";
            this.removeMicButton.UseVisualStyleBackColor = true;
            this.removeMicButton.Click += new System.EventHandler(this.removeMicButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point(408, 5);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(70, 28);
            this.saveButton.TabIndex = 4;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // saveAsButton
            // 
            this.saveAsButton.Location = new Point(484, 5);
            this.saveAsButton.Name = "saveAsButton";
            this.saveAsButton.Size = new Size(70, 28);
            this.saveAsButton.TabIndex = 5;
            this.saveAsButton.Text = "Save As";
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
            // 
            // loadButton
            // 
            this.loadButton.Location = new Point(560, 5);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new Size(70, 28);
            this.loadButton.TabIndex = 6;
            this.loadButton.Text = "Load";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // lastButton
            // 
            this.lastButton.Location = new Point(636, 5);
            this.lastButton.Name = "lastButton";
            this.lastButton.Size = new Size(70, 28);
            this.lastButton.TabIndex = 7;
            this.lastButton.Text = "Last";
            this.lastButton.UseVisualStyleBackColor = true;
            this.lastButton.Click += new System.EventHandler(this.loadLastButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.BackColor = System.Drawing.Color.Gray;
            this.statusLabel.Dock = DockStyle.Bottom;
            this.statusLabel.ForeColor = System.Drawing.Color.White;
            this.statusLabel.Location = new Point(0, 498);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Padding = new Padding(5, 0, 0, 0);
            this.statusLabel.Size = new Size(980, 22);
            this.statusLabel.TabIndex = 1003;
            this.statusLabel.Text = "Status: Initializing...";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // bottomButtonPanel
            // 
            this.bottomButtonPanel.BackColor = System.Drawing.SystemColors.Control;
            this.bottomButtonPanel.Controls.Add(this.startButton);
            this.bottomButtonPanel.Controls.Add(this.stopButton);
            this.bottomButtonPanel.Controls.Add(this.addMicButton);
            this.bottomButtonPanel.Controls.Add(this.removeMicButton);
            this.bottomButtonPanel.Controls.Add(this.saveButton);
            this.bottomButtonPanel.Controls.Add(this.saveAsButton);
            this.bottomButtonPanel.Controls.Add(this.loadButton);
            this.bottomButtonPanel.Controls.Add(this.lastButton);
            this.bottomButtonPanel.Dock = DockStyle.Bottom;
            this.bottomButtonPanel.Location = new Point(0, 460);
            this.bottomButtonPanel.Name = "bottomButtonPanel";
            this.bottomButtonPanel.Padding = new Padding(5, 2, 5, 2);
            this.bottomButtonPanel.Size = new Size(980, 38);
            this.bottomButtonPanel.TabIndex = 1002;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(980, 520); 
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.advancedLearningPanel);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.bottomButtonPanel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(880, 520); 
            this.Name = "MainForm";
            this.Text = "GALVOTIA SmartMix Director";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dialogueDetectorTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minOnAirUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.thresholdUpDown)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.customSplitBuilderPanel.ResumeLayout(false);
            this.customSplitBuilderPanel.PerformLayout(); 
            this.bottomButtonPanel.ResumeLayout(false); 
            this.ResumeLayout(false);
            this.PerformLayout();
            this.customSplitBuilderPanel.ResumeLayout(false);
            this.customSplitBuilderPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem loadConfigMenuItem;
        private ToolStripMenuItem loadLastMenuItem;
        private ToolStripMenuItem loadDefaultMenuItem;
        private ToolStripMenuItem saveConfigMenuItem;
        private ToolStripMenuItem saveConfigAsMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem settingsMenuItem;
        private ToolStripMenuItem showSplashMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem licenseManagementMenuItem;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label dialogueThresholdsLabel;
        private System.Windows.Forms.Label dialogueDetectorValueLabel;
        private System.Windows.Forms.TrackBar dialogueDetectorTrackBar;
        private System.Windows.Forms.Label dialogueDetectorLabel;
        private System.Windows.Forms.CheckBox dialogueDetectorEnableCheckbox;
        private System.Windows.Forms.NumericUpDown minOnAirUpDown;
        private System.Windows.Forms.Label minOnAirLabel;
        private System.Windows.Forms.Label thresholdValueLabel;
        private System.Windows.Forms.NumericUpDown thresholdUpDown;
        private System.Windows.Forms.Label thresholdLabel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.TextBox vMixApiPortTextBox;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.TextBox vMixApiIpTextBox;
        private System.Windows.Forms.Label httpLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage micsTab;
        private System.Windows.Forms.TabPage splitsTab;
        private System.Windows.Forms.Panel customSplitBuilderPanel;
        private System.Windows.Forms.FlowLayoutPanel customSplitMicsFlowLayout;
        private System.Windows.Forms.ComboBox customSplitVmixInputComboBox;
        private System.Windows.Forms.TextBox customSplitFriendlyNameTextBox;
        private System.Windows.Forms.Button addMicToCustomSplitLayoutButton;
        private System.Windows.Forms.Button saveNewCustomSplitButton;
        private System.Windows.Forms.Button cancelNewCustomSplitButton;
        private System.Windows.Forms.Button addCustomSplitButton;
        private SmartMixDirector.AdvancedLearningPanel advancedLearningPanel;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button addMicButton;
        private System.Windows.Forms.Button removeMicButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button saveAsButton;
        private System.Windows.Forms.Button loadButton;
        private System.Windows.Forms.Button lastButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Panel bottomButtonPanel;
    }
}
