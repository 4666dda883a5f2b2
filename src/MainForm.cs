/*
 * Builds and lays out the main window of a mic-driven camera switcher that talks to a video mixer
 * over HTTP. The constructor makes sure the config folder and its default and last config files
 * exist, builds the dynamic controls, then loads config before building the mic rows and
 * split-screen UI. It also wires a 250 ms monitor timer, which is created but not started here.
 * Once the form is first shown, a one-shot 100 ms timer re-runs the resize layout, and a deferred
 * call applies license-based notifications and feature limits. MainForm_Resize lays out the top
 * bar, tab control, PTZ panel and advanced panel from the current client size and the panels'
 * preferred sizes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SmartMixDirector
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Left unassigned by the constructor, which stores null with the null-forgiving operator
        /// only to silence the nullable warning.
        /// </summary>
        private HttpClient httpClient;
        private bool isConnected = false;
        private int micCount = 3;
        private int minOnAirTime = 2000;
        private double sensitivityDb = -20.0;
        /// <summary>
        /// Polling timer set to a 250 ms interval in the constructor and bound to
        /// MonitorTimer_Tick; nothing in this file starts it.
        /// </summary>
        private System.Windows.Forms.Timer monitorTimer;
        private string? _currentlyLiveInVmix;
        private string lastActiveCamera = string.Empty;
        private DateTime lastSwitchTime = DateTime.MinValue;
        private List<vMixInputInfo> vMixInputs = new List<vMixInputInfo>();
        private bool isMonitoring = false;
        private List<MicRow> micRows = new List<MicRow>();
        private string vmixApiUrl = "";
        private readonly string defaultConfigPath;
        private readonly string lastConfigPath;
        /// <summary>
        /// The three split dictionaries use OrdinalIgnoreCase, so keys that differ only in letter
        /// case refer to the same split entry.
        /// </summary>
        private Dictionary<string, CheckBox> splitEnableCheckboxes = new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, ComboBox> splitSourceDropdowns = new Dictionary<string, ComboBox>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> splitLastSelectedSource = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CheckBox selectAllSplitsCheckbox;
        private CheckBox deselectAllSplitsCheckbox;
        /// <summary>
        /// Composite format string taking two arguments, used as a split name template.
        /// </summary>
        private readonly string splitNameFormat = "Split{0}{1}";
        private ToolTip mainToolTip;
        private DialogueDetector dialogueDetector = new DialogueDetector();
        private double dialogueSensitivity = 0.5;
        private bool dialogueDetectorEnabled = true;
        private string filePath;
        private string configPath = "";
        private string lastConfigDirectory = "";
        /// <summary>
        /// Alpha of 150 makes this idle color partly transparent over whatever is behind it.
        /// </summary>
        private readonly Color IdleRed = Color.FromArgb(150, 50, 80, 130);
        private readonly Color MonitoringGreen = Color.LimeGreen;
        private readonly Color MonitoringStoppedOrange = Color.Orange;
        private readonly Color DisconnectedRed = Color.Red;
        private readonly Color StatusErrorRed = Color.DarkRed;
        private readonly Color StatusOkGreen = Color.LightGreen;
        private readonly Color MonitoringLearningBlue = Color.FromArgb(173, 216, 230);
        private readonly Color MonitoringAdvancedManualLightGreen = Color.LightGreen;
        private readonly Color MonitoringDialogueOff = Color.LightSeaGreen;
        /// <summary>
        /// One tuple per mic-to-camera mapping, holding the mic input, the camera input and a
        /// parent camera.
        /// </summary>
        private List<(string MicInput, string CamInput, string ParentCam)> micCamSelections = new List<(string, string, string)>();
        private Panel micRowsScrollPanel = new Panel();
        private Panel splitsRowsScrollPanel = new Panel();
        private Label wideShotLabel;
        private ComboBox wideShotComboBox;
        private Label ptzDelayLabel;
        private NumericUpDown ptzMoveDelayUpDown;
        private CheckBox useWideShotCheckbox;
        private Panel ptzSettingsPanel;
        private PtzTransitionState currentPtzState = PtzTransitionState.Idle;
        /// <summary>
        /// Per-user folder under LocalApplicationData; the constructor derives defaultConfigPath,
        /// lastConfigPath and the starting lastConfigDirectory from it.
        /// </summary>
        private string configDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartMixDirector");
        private string ptzTargetInputTitle = "";
        private string ptzPhysicalCameraTitle = "";
        private DateTime ptzActionInitiatedTime = DateTime.MinValue;
        private string wideShotCameraTitle = "None";
        private int ptzMoveDelayMs = 1000;
        private bool useWideShotFeature = true;
        private System.Windows.Forms.Timer initialLayoutTimer;
        private Label currentProgramDisplayLabel;
        private bool _isSamePhysicalCameraTransition = false;
        private int compactMicRowWidth;
        private List<CustomSplitDefinition> customSplitDefinitions = new List<CustomSplitDefinition>();
        private bool isAdjustingLayout = false;
        private List<Panel> currentCustomSplitMicSelectorPanels = new List<Panel>();
        /// <summary>
        /// Used as an approximate width for a source camera dropdown.
        /// </summary>
        private const int SOURCE_CAM_DROPDOWN_APPROX_WIDTH = 170;
        /// <summary>
        /// Upper bound on the mics in a custom split.
        /// </summary>
        private const int MAX_MICS_IN_CUSTOM_SPLIT = 8;
        private List<string> suppressedDefaultSplitKeys = new List<string>();
        private int _currentActiveReactionMinOnAirFactorPercent = 60;
        
        /// <summary>
        /// InitializeComponent must run first, because every later step reads or reconfigures
        /// designer-created controls such as connectButton, topPanel and customSplitBuilderPanel.
        /// </summary>
        public MainForm(string filePath)
        {
            InitializeComponent();
            this.filePath = filePath;
        
            // The null-forgiving operator keeps the non-nullable field's warning quiet; no client
            // exists after construction.
            httpClient = null!;
            mainToolTip = new ToolTip();
            mainToolTip.AutoPopDelay = 20000;
            mainToolTip.InitialDelay = 500;
            mainToolTip.ReshowDelay = 300;
            mainToolTip.UseAnimation = true;
            mainToolTip.UseFading = true;
            mainToolTip.Active = true;
        
            // Adding the tooltip to the form's component container ties its disposal to the form.
            // The designer may not have created the container if it holds no components, so it is
            // created here.
            if (components == null) { components = new System.ComponentModel.Container(); }
            components.Add(this.mainToolTip);
        
            // One-shot layout timer: it is only started from the first Shown event, and its tick
            // handler stops it before doing any work.
            initialLayoutTimer = new System.Windows.Forms.Timer();
            initialLayoutTimer.Interval = 100;
            initialLayoutTimer.Tick += InitialLayoutTimer_Tick;
            this.Shown += MainForm_Shown_ForInitialLayout;
        
            // The folder must exist before the default and last config files are ensured, and both
            // files must exist before LoadInitialConfig reads config.
            EnsureConfigDirectoryExists();
            defaultConfigPath = Path.Combine(configDirectory, "default.json");
            lastConfigPath = Path.Combine(configDirectory, "last.json");
            lastConfigDirectory = configDirectory;
            EnsureDefaultConfigExists();
            EnsureLastConfigExists();
        
            // These controls must exist before LoadInitialConfig and InitializeUIControls run.
            // MainForm_Resize also returns early while ptzSettingsPanel or
            // currentProgramDisplayLabel is still null.
            CreatePtzControls();
            SetupPtzPanelOnMainForm();
            SetupScrollablePanels();
            CreateAdditionalUIElements();
            InitializeCustomSplitBuilderControls();
        
            LoadInitialConfig();
            InitializeUIControls();
            // Runs after LoadInitialConfig, so the rows are built from whatever micCount holds
            // after loading.
            BuildMicRows(micCount);
            BuildSplitScreenUI();
            monitorTimer = new System.Windows.Forms.Timer();
            monitorTimer.Interval = 250;
            monitorTimer.Tick += MonitorTimer_Tick;
            InitializeAdvancedPanelEventHandlers();
            // Syncs the dialogue detector from the advanced panel's controls once handlers are
            // wired, passing a null sender and false.
            UpdateDialogueDetectorSettingsFromPanel(null, false);
            SetStatusDisconnected();
            UpdateControlButtonStates();
            PositionFormRelativeToSplash();
            // An empty configPath gives the title suffix "New Config"; otherwise only the file
            // name of the config path is shown, without its folder.
            this.Text = $"SmartMix Director AI - {(string.IsNullOrEmpty(configPath) ? "New Config" : Path.GetFileName(configPath))}";
        }
        /// <summary>
        /// Chooses the notice text and link from the current license status and applies feature
        /// limits for Lite and Unactivated. Trial applies no limits, and Standard shows nothing.
        /// </summary>
        public void HandleLicenseNotificationsAndRestrictions()
        {
            string messageLine1 = "";
            string messageLine2 = "";
            string url = "";
            bool showNotification = false;

            LogStaticMessage($"Handling notifications. License Status: {LicenseManager.CurrentStatus}");

            switch (LicenseManager.CurrentStatus)
            {
                case LicenseStatus.Unactivated:
                    messageLine1 = "This copy of SmartMix Director AI is not activated.";
                    messageLine2 = "Click here to purchase a license.";
                    url = "https://vendor.example/#pricing";
                    showNotification = true;
                    RestrictFeaturesForUnactivated();
                    break;

                case LicenseStatus.Trial:
                    // Calculate remaining days
                    int daysRemaining = 0;
                    if (LicenseManager.ExpiryDateUtc.HasValue)
                    {
                        // Ceiling rounds any part-day up, so an expiry 2.3 days away shows 3. An
                        // expiry 0.5 days ago gives -0.5, which rounds to 0 and falls into the
                        // expired message.
                        daysRemaining = (int)Math.Ceiling((LicenseManager.ExpiryDateUtc.Value - DateTime.UtcNow).TotalDays);
                    }

                    // A missing expiry date leaves daysRemaining at 0, so a trial with no expiry
                    // also shows the expired text.
                    if (daysRemaining > 0)
                    {
                        messageLine1 = $"You are using a trial version. You have {daysRemaining} days left.";
                    }
                    else
                    {
                        // This case handles if the app starts after the trial has expired
                        messageLine1 = "Your trial has expired. Please purchase a license to continue.";
                    }
                    messageLine2 = "Click here to purchase a full license.";
                    url = "https://vendor.example/#pricing";
                    showNotification = true;
                    // In a trial, don't apply Lite restrictions
                    break;

                case LicenseStatus.Lite:
                    messageLine1 = "You are using SmartMix Director AI Lite.";
                    messageLine2 = "Upgrade to Standard to unlock all features!";
                    url = "https://vendor.example/upgrade-to-standard";
                    showNotification = true;
                    RestrictFeaturesForLite();
                    break;

                case LicenseStatus.Standard:
                    // No notification for fully licensed users.
                    // No restrictions needed.
                    break;
            }

            // The notification is modal and owned by this form. A Retry result is taken as a
            // request to open license management through the same handler as the menu item.
            if (showNotification)
            {
                // This will run AFTER the MainForm is fully loaded and visible.
                using (var notificationForm = new NotificationForm(messageLine1, messageLine2, url))
                {
                    if (notificationForm.ShowDialog(this) == DialogResult.Retry)
                    {
                        licenseManagementMenuItem_Click(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Disables the dialogue logic checkbox and the advanced learning panel, caps the mic count
        /// at 3 and relabels the add-mic button. The work is wrapped in one action so it can be
        /// marshalled to the UI thread.
        /// </summary>
        private void RestrictFeaturesForLite()
        {
            LogStaticMessage("Restricting features for Lite license.");
            
            // The checkbox is unchecked before it is disabled, so the feature ends up off rather
            // than frozen in its loaded state.
            Action restrictAction = () => {
                // Disable Advanced Dialogue Logic
                dialogueDetectorEnableCheckbox.Checked = false;
                dialogueDetectorEnableCheckbox.Enabled = false;
                mainToolTip.SetToolTip(dialogueDetectorEnableCheckbox, "AI Dialogue Logic is a Standard feature. Upgrade to enable.");

                // Disable Advanced Learning Panel
                advancedLearningPanel.Enabled = false;
                mainToolTip.SetToolTip(advancedLearningPanel, "Advanced settings and auto-learning are Standard features. Upgrade to enable.");

                // Cap mic count at 3
                if (micCount > 3)
                {
                    // Rebuilding both the mic rows and the split UI keeps them consistent with the
                    // reduced count. For example, a loaded count of 5 drops to 3 and both are
                    // rebuilt for 3 mics.
                    micCount = 3;
                    // This re-initializes the mic rows and split screen to reflect the new count of 3.
                    BuildMicRows(micCount);
                    BuildSplitScreenUI(); 
                }
                
                // Update the add/remove button text and state
                if (micCount >= 3)
                {
                    addMicButton.Text = "Upgrade to add mics";
                    mainToolTip.SetToolTip(addMicButton, "The Lite version is limited to 3 mics. Upgrade to Standard for more.");
                }

                if (micCount < 3)
                {
                    addMicButton.Text = "Add Mic";
                    mainToolTip.SetToolTip(addMicButton, "Add a new Mic-Camera mapping.");
                }
            };

            // Off the UI thread the action is queued with BeginInvoke, so it runs later and this
            // method returns before the controls change.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(restrictAction);
            }
            else
            {
                restrictAction();
            }
        }
        /// <summary>
        /// Locks the main controls, including the tab control, and shows a not-activated error in
        /// the status area. It uses the same UI-thread marshalling as the Lite path.
        /// </summary>
        private void RestrictFeaturesForUnactivated()
        {
            LogStaticMessage("Restricting features for Unactivated state.");

            Action restrictAction = () => {
                // Disable all interactive controls
                startButton.Enabled = false;
                stopButton.Enabled = false;
                connectButton.Enabled = false;
                dialogueDetectorEnableCheckbox.Enabled = false;
                advancedLearningPanel.Enabled = false;
                addMicButton.Enabled = false;
                removeMicButton.Enabled = false;
                tabControl.Enabled = false;

                SetStatusError("Not Activated. Please purchase a license.");
            };

            if (this.InvokeRequired) { this.BeginInvoke(restrictAction); } else { restrictAction(); }
        }
        
        /// <summary>
        /// Handles only the first Shown event. It starts the delayed layout pass and queues the
        /// license handling.
        /// </summary>
        private void MainForm_Shown_ForInitialLayout(object sender, EventArgs e)
        {
            initialLayoutTimer.Start();
            // We need to make sure this only runs once.
            this.Shown -= MainForm_Shown_ForInitialLayout;
            // BeginInvoke defers the license check until the Shown event has finished, so any
            // modal notice opens over the visible form.
            this.BeginInvoke(new Action(() => HandleLicenseNotificationsAndRestrictions()));
        }
        
        /// <summary>
        /// Rebuilds the custom split builder from scratch as an auto-sized two-column table. The
        /// rows hold the mic selector flow, the add-mic button, the name box, and the input combo
        /// with the Save and Cancel buttons.
        /// </summary>
        private void InitializeCustomSplitBuilderControls()
        {

    customSplitBuilderPanel.SuspendLayout();
    // Clearing first means a repeated call does not stack a second layout table into the panel.
    customSplitBuilderPanel.Controls.Clear();
    customSplitBuilderPanel.Dock = DockStyle.Top;
    customSplitBuilderPanel.BackColor = Color.FromArgb(250, 250, 230);
    customSplitBuilderPanel.Padding = new Padding(5);
    customSplitBuilderPanel.BorderStyle = BorderStyle.FixedSingle;
    customSplitBuilderPanel.AutoSize = true;
    customSplitBuilderPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;

    TableLayoutPanel builderCoreLayout = new TableLayoutPanel();
    builderCoreLayout.Dock = DockStyle.Fill; // Let panel's AutoSize drive height
    builderCoreLayout.AutoSize = true;
    builderCoreLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    builderCoreLayout.ColumnCount = 2;
    builderCoreLayout.Padding = new Padding(5);
    builderCoreLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
    // The first column sizes to its labels; the second is fixed at 210 pixels for the inputs.
    builderCoreLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210F));
    int rowIndex = 0;

    // Row 0: Mic Selector for Custom Split
    Label customSplitMicSelectorLabel = new Label();
    customSplitMicSelectorLabel.Text = "Mics:";
    customSplitMicSelectorLabel.AutoSize = true;
    customSplitMicSelectorLabel.Margin = new Padding(0, 6, 3, 3);
    customSplitMicSelectorLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;

    customSplitMicsFlowLayout.Dock = DockStyle.Fill; // Let panel's AutoSize drive height
    customSplitMicsFlowLayout.AutoSize = true;
    customSplitMicsFlowLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    customSplitMicsFlowLayout.WrapContents = true;
    customSplitMicsFlowLayout.FlowDirection = FlowDirection.LeftToRight;
    customSplitMicsFlowLayout.MinimumSize = new Size(0, 28);
    customSplitMicsFlowLayout.Margin = new Padding(0, 3, 0, 0);
    builderCoreLayout.Controls.Add(customSplitMicSelectorLabel, 0, rowIndex);
    // rowIndex++ is a post-increment, so the control goes into the current row and the next row
    // starts one index higher.
    builderCoreLayout.Controls.Add(customSplitMicsFlowLayout, 1, rowIndex++);
    builderCoreLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

    // Row 1: "Add Mic" Button for Custom Split
    addMicToCustomSplitLayoutButton.Text = "Add Mic to Split";
    addMicToCustomSplitLayoutButton.AutoSize = true;
    addMicToCustomSplitLayoutButton.Margin = new Padding(3, 3, 3, 8);
    // Removing the handler before adding it keeps one subscription even if this builder runs more
    // than once. The same pattern is used for the Save and Cancel buttons.
    addMicToCustomSplitLayoutButton.Click -= new System.EventHandler(this.addMicToCustomSplitLayoutButton_Click); 
    addMicToCustomSplitLayoutButton.Click += new System.EventHandler(this.addMicToCustomSplitLayoutButton_Click);
    builderCoreLayout.Controls.Add(addMicToCustomSplitLayoutButton, 0, rowIndex++);
    // Spanning both columns lets the button take the full row width instead of sitting under the
    // labels.
    builderCoreLayout.SetColumnSpan(addMicToCustomSplitLayoutButton, 2);
    builderCoreLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

    // Row 2: Custom Split Name
    Label customSplitFriendlyNameLabel = new Label();
    customSplitFriendlyNameLabel.Text = "Split Name:";
    customSplitFriendlyNameLabel.AutoSize = true;
    customSplitFriendlyNameLabel.Margin = new Padding(0, 6, 3, 3);
    customSplitFriendlyNameLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
    customSplitFriendlyNameTextBox.Width = 120;
    customSplitFriendlyNameTextBox.Margin = new Padding(0, 3, 0, 3);
    mainToolTip.SetToolTip(customSplitFriendlyNameTextBox, "Optional: A friendly name for this custom split (e.g., 'Hosts & Guest').\nIf blank, a name will be auto-generated.");
    builderCoreLayout.Controls.Add(customSplitFriendlyNameLabel, 0, rowIndex);
    builderCoreLayout.Controls.Add(customSplitFriendlyNameTextBox, 1, rowIndex++);
    builderCoreLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

    // Row 3: Custom Split vMix Input Name and Save/Cancel buttons
    Label customSplitVmixInputLabel = new Label();
    customSplitVmixInputLabel.Text = "vMix Input:";
    customSplitVmixInputLabel.AutoSize = true;
    customSplitVmixInputLabel.Margin = new Padding(0, 6, 3, 3);
    customSplitVmixInputLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
    customSplitVmixInputComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
    customSplitVmixInputComboBox.Width = 120;
    customSplitVmixInputComboBox.Margin = new Padding(0, 3, 0, 3);
    mainToolTip.SetToolTip(customSplitVmixInputComboBox, "Select the vMix input that represents this custom split screen arrangement.");
    FlowLayoutPanel saveCancelFlowPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty };
    // The combo box sits in the same flow panel as Save and Cancel, so all three line up on one
    // row in column 1.
    saveCancelFlowPanel.Controls.Add(customSplitVmixInputComboBox); // Add to flow for horizontal alignment

    saveNewCustomSplitButton.Text = "Save Split";
    saveNewCustomSplitButton.AutoSize = true;
    saveNewCustomSplitButton.Margin = new Padding(8, 1, 3, 1);
    saveNewCustomSplitButton.BackColor = Color.LightGreen;
    saveNewCustomSplitButton.Click -= new System.EventHandler(this.saveNewCustomSplitButton_Click);
    saveNewCustomSplitButton.Click += new System.EventHandler(this.saveNewCustomSplitButton_Click);
    saveCancelFlowPanel.Controls.Add(saveNewCustomSplitButton);

    cancelNewCustomSplitButton.Text = "Cancel";
    cancelNewCustomSplitButton.AutoSize = true;
    cancelNewCustomSplitButton.Margin = new Padding(3, 1, 3, 1);
    cancelNewCustomSplitButton.Click -= new System.EventHandler(this.cancelNewCustomSplitButton_Click);
    cancelNewCustomSplitButton.Click += new System.EventHandler(this.cancelNewCustomSplitButton_Click);
    saveCancelFlowPanel.Controls.Add(cancelNewCustomSplitButton);
    
    builderCoreLayout.Controls.Add(customSplitVmixInputLabel, 0, rowIndex);
    builderCoreLayout.Controls.Add(saveCancelFlowPanel, 1, rowIndex++);
    builderCoreLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

    customSplitBuilderPanel.Controls.Add(builderCoreLayout);
    // Layout is resumed without an immediate pass and then forced once, after every row has been
    // added.
    customSplitBuilderPanel.ResumeLayout(false);
    customSplitBuilderPanel.PerformLayout();
    }
            
        /// <summary>
        /// Creates the bold label that shows the current program input and adds it to the top
        /// panel. Its final position is set by MainForm_Resize.
        /// </summary>
        private void CreateAdditionalUIElements()
        {
            // Label to display current vMix Program
            currentProgramDisplayLabel = new Label();
            currentProgramDisplayLabel.AutoSize = true;
            currentProgramDisplayLabel.Text = "Program: (Disconnected)";
            // Initial Y position aligned with connectButton, X will be set in MainForm_Resize
            currentProgramDisplayLabel.Location = new System.Drawing.Point(
                0, // Temporary X
                connectButton.Top + (connectButton.Height - new Label().Font.Height) / 2 // Vertically center
            );
            currentProgramDisplayLabel.ForeColor = System.Drawing.Color.DarkBlue;
            currentProgramDisplayLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            topPanel.Controls.Add(currentProgramDisplayLabel);
            
        }
        private void MainForm_Load(object sender, EventArgs e)
        {
            
        }
    
        /// <summary>
        /// Stops the timer on its first tick, making it a one-shot. It then runs the resize logic
        /// once the form has real dimensions about 100 ms after first show.
        /// </summary>
        private void InitialLayoutTimer_Tick(object sender, EventArgs e)
        {
            initialLayoutTimer.Stop();
            LogStaticMessage("InitialLayoutTimer_Tick: Calling MainForm_Resize and PerformLayout.");
            MainForm_Resize(this, EventArgs.Empty);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Lays out the main areas from the client size. The advanced panel is pinned at the right,
        /// the tab control fills the space to its left, and the PTZ panel sits under the tab
        /// control with the same left edge and width.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Resize can fire during InitializeComponent or before the handle exists, before the
            // code-built panels and label are assigned, so the method returns until every control
            // it touches exists.
            if (topPanel == null || tabControl == null || advancedLearningPanel == null || bottomButtonPanel == null || statusLabel == null || ptzSettingsPanel == null || !this.IsHandleCreated || menuStrip1 == null || connectButton == null || currentProgramDisplayLabel == null)
            {
                return;
            }
            try
            {
                this.SuspendLayout();
    
                int formClientWidth = this.ClientSize.Width;
                // A zero width, such as before first layout, falls back to 280. For example, with
                // a 1000-pixel client width and a 280 width, the panel's Left becomes 1000-280-15
                // = 705.
                int advLearnPanelPreferredWidth = advancedLearningPanel.Width > 0 ? advancedLearningPanel.Width : 280; 
    
                // Position Advanced Learning Panel (This is the right-most element in the top bar)
                advancedLearningPanel.Left = formClientWidth - advLearnPanelPreferredWidth - 15; // Adjusted margin
    
                // --- Position Main TabControl ---
                tabControl.Left = this.Padding.Left + 5;
                // With the advanced panel at 705, the tab control spans up to 10 pixels before it,
                // but never goes below 150 pixels wide.
                tabControl.Width = Math.Max(150, advancedLearningPanel.Left - tabControl.Left - 10); // Fill space
    
                // --- Position PTZ Settings Panel ---
                ptzSettingsPanel.Left = tabControl.Left; 
                ptzSettingsPanel.Width = tabControl.Width;
    
                // --- Set Vertical Positions for main content panels ---
                advancedLearningPanel.Top = topPanel.Top; // Align with top of topPanel
                
                int topPanelBottomY = topPanel.Bottom + 5;
                tabControl.Top = topPanelBottomY;
                
                // --- Dynamic Height Calculation for tabControl and ptzSettingsPanel ---
                int ptzPanelContentHeight = ptzSettingsPanel.PreferredSize.Height; // Get natural height of PTZ panel content
                // For example, with topPanel.Bottom at 60 and bottomButtonPanel.Top at 600,
                // content starts at 65 and 530 pixels are available. A PTZ preferred height of 120
                // leaves the tab control 405 tall, with a 50-pixel floor. The PTZ panel then
                // starts at 475.
                int totalAvailableHeight = bottomButtonPanel.Top - topPanelBottomY - 5; // Space between main panels
                tabControl.Height = Math.Max(50, totalAvailableHeight - ptzPanelContentHeight - 5);
                ptzSettingsPanel.Top = tabControl.Bottom + 5;
                
                // --- Position Advanced Learning Panel ---
                advancedLearningPanel.Height = Math.Max(150, (ptzSettingsPanel.Top + ptzSettingsPanel.Height) - advancedLearningPanel.Top);
                
                // --- Ensure minimum sizes ---
                if (tabControl.Width < 100) tabControl.Width = 100;
                if (advancedLearningPanel.Width < 100) advancedLearningPanel.Width = 100;
                if (tabControl.Height < 50) tabControl.Height = 50;
                if (advancedLearningPanel.Height < 50) advancedLearningPanel.Height = 50;
                if (ptzSettingsPanel.Width < 100) ptzSettingsPanel.Width = 100;
                // A PTZ panel squeezed under 10 pixels but holding controls is restored to its
                // preferred height. This can make it overlap the bottom button panel.
                if (ptzSettingsPanel.Height < 10 && ptzSettingsPanel.Controls.Count > 0) ptzSettingsPanel.Height = ptzSettingsPanel.PreferredSize.Height;
                
                // Current Program Label positioning
                if (currentProgramDisplayLabel != null && connectButton != null && advancedLearningPanel != null)
                {
                    currentProgramDisplayLabel.PerformLayout(); // Ensure label's own text size is current
                    int labelPreferredWidth = currentProgramDisplayLabel.PreferredSize.Width;
                    int labelPreferredHeight = currentProgramDisplayLabel.PreferredSize.Height;
    
                    // Space between connectButton and advancedLearningPanel
                    int spaceLeftBound = connectButton.Right + 15; // 15px margin after connect button
                    int spaceRightBound = advancedLearningPanel.Left - 10; // 10px margin before adv learning
    
                    // Place the label after the connect button, shifting left if it would overlap the advanced panel
                    int labelX = Math.Min(spaceLeftBound, spaceRightBound - labelPreferredWidth);
                    // Ensure it's not pushed over the connect button due to squeezing
                    labelX = Math.Max(labelX, connectButton.Right + 5); // Min 5px gap after connect button
    
                    // Centres the label vertically on the connect button using its current
                    // preferred height.
                    int labelY = connectButton.Top + (connectButton.Height - labelPreferredHeight) / 2;
                    currentProgramDisplayLabel.Location = new System.Drawing.Point(labelX, labelY);
                }
    
                // The panels can overlap neighbours after this sizing, so they are raised in
                // z-order, with the advanced panel placed last and so on top.
                ptzSettingsPanel.BringToFront(); 
                advancedLearningPanel.BringToFront(); 
                this.ResumeLayout(true); 
            }
            catch (Exception ex)
            {
                // On failure the error is only logged. Layout is resumed without a pass so the
                // form is not left suspended, but only while its handle still exists.
                LogStaticMessage($"Error during MainForm_Resize: {ex.ToString()}");
                if (this.IsHandleCreated) { this.ResumeLayout(false); }
            }
        }
    }
}
