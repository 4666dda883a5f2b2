/*
 * Shows a borderless startup window that fades in, checks the license with the server, keeps the
 * result on screen for a minimum time, and then fades out and closes. Load drives the sequence: it
 * lays out the controls and logo, waits for the fade timer to bring opacity near full, and then
 * awaits the license check. If the check fails, the splash hides and opens ActivationForm as a
 * modal dialog. Both outcomes end in BeginFadeOutAndCloseInternal, which turns the same fade timer
 * around so that its ticks lower opacity and close the form at zero. The caller reads
 * ShouldProceedToMainForm after the form closes to learn whether startup may continue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartMixDirector.Properties; // For Resources
using System.IO;             // For File, Path, MemoryStream, FileNotFoundException
using System.Threading.Tasks;  // For async Task
using System.Diagnostics;      // For Stopwatch
using System.ComponentModel;   // For DesignerSerializationVisibility, Browsable

namespace SmartMixDirector
{
    /// <summary>
    /// State is shared between the async load sequence and the two timer ticks. All of it is
    /// touched on the UI thread, because WinForms timers tick there and each await in Load resumes
    /// on the captured UI context.
    /// </summary>
    public class SplashForm : Form
    {
        private System.Windows.Forms.Timer fadeTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer loadingDotsTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Sets the direction for FadeTimer_Tick: false raises opacity and true lowers it and
        /// closes the form at zero. Only BeginFadeOutAndCloseInternal sets it, and nothing resets
        /// it.
        /// </summary>
        private bool isFadingOut;
        private int dotsCount; // Cycles 0-3 for "", ".", "..", "..."
        /// <summary>
        /// Assigned in InitializeControls, which the constructor calls before anything reads these
        /// fields.
        /// </summary>
        private PictureBox logoPictureBox = null!;
        private Label titleLabel = null!;
        private System.Windows.Forms.Label subtitleLabel = null!;
        private System.Windows.Forms.Label loadingLabel = null!;
        /// <summary>
        /// Holds the drawn "Logo Not Found" bitmap so that Dispose can release it. It stays null
        /// when the resource or the file loaded.
        /// </summary>
        private System.Drawing.Image? _placeholderImageInstance;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Stays false on any exception, on failed activation, and when the window is closed before
        /// the checks finish.
        /// </summary>
        private bool _proceedToMainForm = false; // Flag to indicate if license check passed

        /// <summary>
        /// Counted from the start of the license check, not from the start of the fade-in.
        /// </summary>
        private const int MIN_SPLASH_DISPLAY_MS = 2500;
        /// <summary>
        /// Minimum time the final status text stays visible after the check itself ends.
        /// </summary>
        private const int ADDITIONAL_INFO_DISPLAY_MS = 2000; // Time for license info if valid

        /// <summary>
        /// Set in SplashForm_Load to the loaded instance and the screen it opened on. Both are null
        /// until a splash has loaded, and this class never clears them.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static SplashForm? LastInstance { get; private set; } // Can be null if not set
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static Screen? LastScreen { get; private set; } // Can be null

        /// <summary>
        /// Controls are built first because the Controls.Add calls below need them non-null.
        /// Opacity starts at 0 so nothing is visible until the fade timer raises it. At 0.08 per 30
        /// ms tick, full opacity takes 13 ticks, about 0.4 s.
        /// </summary>
        public SplashForm()
        {
            InitializeControls();

            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(10, 10, 20);
            SetInitialFormSize();
            this.Opacity = 0;
            this.ShowInTaskbar = true; // App should be in taskbar during splash
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(logoPictureBox);
            this.Controls.Add(titleLabel);
            this.Controls.Add(subtitleLabel);
            this.Controls.Add(loadingLabel);
            this.Load += SplashForm_Load;

            fadeTimer = new System.Windows.Forms.Timer { Interval = 30 };
            fadeTimer.Tick += FadeTimer_Tick;

            // Each tick advances one dot step, so the full cycle of four texts takes 1.6 s.
            loadingDotsTimer = new System.Windows.Forms.Timer { Interval = 400 };
            loadingDotsTimer.Tick += LoadingDotsTimer_Tick;
        }

        /// <summary>
        /// Runs the whole splash sequence from the Load event. Each await returns to the UI thread,
        /// so the labels can be updated directly after it.
        /// </summary>
        private async void SplashForm_Load(object? sender, EventArgs e) // Load can be async void
        {
            // Perform license checks *after* the splash has a chance to fade in a bit
            // and show some initial message.
            LastScreen = Screen.FromControl(this);
            LastInstance = this;
            // Places the controls against the 600x350 client area; the logo box keeps its fixed
            // size under Zoom.
            RecalculateLayout();
            LoadLogo();
            RecalculateLayout();

            MainForm.LogStaticMessage("[SplashForm] SplashForm Loaded. Starting fade-in.");
            loadingLabel.Text = "Initializing...";
            // Load runs before the form is first shown, so DoEvents lets the new text paint before
            // the fade starts.
            Application.DoEvents();

            fadeTimer?.Start();
            // Polls every 20 ms. The loop also ends when the timer stops itself at 1.0, or when
            // the window is disposed.
            while (Opacity < 0.99 && (fadeTimer?.Enabled ?? false) && !IsDisposed)
            {
                await Task.Delay(20); // Allow fade to progress and not block UI thread completely
            }
            // Closing the window during the fade-in disposes it. Returning here skips the license
            // check entirely and leaves _proceedToMainForm false.
            if (IsDisposed) return;

            MainForm.LogStaticMessage("[SplashForm] Fade-in complete. Starting license checks.");
            loadingLabel.Text = "Checking license...";
            // The dots animate only while the server answer is awaited; they are stopped again
            // once the result is known.
            if (loadingDotsTimer != null && !loadingDotsTimer.Enabled) // Start only if not already running
                loadingDotsTimer.Start();
            Application.DoEvents();


            // Awaited so that the status display, any activation dialog and the fade-out happen in
            // order.
            await PerformLicenseChecksAndPrepareNextStep(); // This method will handle showing ActivationForm if needed
        }

        /// <summary>
        /// Decides whether startup may continue. Both branches force a server check. Without a
        /// local activation, success also needs a stored key. A failed check hands the decision to
        /// ActivationForm, and any exception ends startup.
        /// </summary>
        private async Task PerformLicenseChecksAndPrepareNextStep()
        {
            MainForm.LogStaticMessage("[SplashForm] Starting license checks (PerformLicenseChecksAndPrepareNextStep)...");
            // The two watches start together. After the check, the gap between their readings is
            // the time spent since the check ended.
            Stopwatch overallStopwatch = Stopwatch.StartNew(); // For overall splash time
            Stopwatch licenseCheckSpecificStopwatch = Stopwatch.StartNew(); // For just the license check part

            bool canProceedDirectlyToMain = false;
            string finalStatusMessage = "Verifying license...";

            try
            {
                // A local activation alone is not enough; the server must still confirm it.
                if (LicenseManager.IsActivated)
                {
                    var serverCheck = await LicenseManager.ValidateLicenseWithServerAsync(forceServerCheck: true);
                    canProceedDirectlyToMain = serverCheck.Success;
                    if (canProceedDirectlyToMain)
                    {
                        finalStatusMessage = FormatLicenseStatusMessage();
                        MainForm.LogStaticMessage("[SplashForm] Local activation confirmed by server.");
                    }
                    else
                    {
                        finalStatusMessage = "Activation Invalid. Please reactivate.";
                        MainForm.LogStaticMessage("[SplashForm] Local activation present, but server validation failed. Reason: " + serverCheck.Message);
                    }
                }
                else
                {
                    var serverCheck = await LicenseManager.ValidateLicenseWithServerAsync(forceServerCheck: true);
                    // Without local activation, a server success counts only if LicenseManager
                    // also holds a non-empty key.
                    canProceedDirectlyToMain = serverCheck.Success && !string.IsNullOrEmpty(LicenseManager.ActivatedKey);
                    if (canProceedDirectlyToMain)
                    {
                        finalStatusMessage = FormatLicenseStatusMessage();
                        MainForm.LogStaticMessage("[SplashForm] Server validation successful without prior local activation.");
                    }
                    else
                    {
                        finalStatusMessage = "Not Activated. Please activate or purchase.";
                        MainForm.LogStaticMessage("[SplashForm] Initial server validation (no local) failed or no key. Reason: " + serverCheck.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the check, including the server call, ends startup. The
                // message box blocks until it is dismissed, and then the splash fades out with
                // _proceedToMainForm left false.
                licenseCheckSpecificStopwatch.Stop(); // Ensure this is stopped in case of error
                MainForm.LogStaticMessage($"[SplashForm] CRITICAL ERROR during license validation: {ex}");
                finalStatusMessage = "Error checking license.";
                loadingLabel.Text = finalStatusMessage; Application.DoEvents();
                MessageBox.Show(this, "A critical error occurred during license initialization: " + ex.Message + "\nThe application will now exit.", "Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _proceedToMainForm = false;
                BeginFadeOutAndCloseInternal();
                return;
            }

            licenseCheckSpecificStopwatch.Stop(); // Stop after the check logic
            // Stopped before the final text is set, so no tick rewrites it.
            loadingDotsTimer?.Stop();
            loadingLabel.Text = finalStatusMessage;
            // The AutoSize label changes width with its new text, so the layout is recalculated to
            // re-centre it.
            RecalculateLayout();
            Application.DoEvents();
            MainForm.LogStaticMessage($"[SplashForm] License check complete. Status: {finalStatusMessage}. Duration: {licenseCheckSpecificStopwatch.ElapsedMilliseconds}ms");

            // --- Display delay for license status ---
            // Ensure license message and any required info is shown for a minimum overall splash time and specific info time.
            long minTotalDisplayTimeMs = MIN_SPLASH_DISPLAY_MS; // Overall minimum for splash
            long minInfoDisplayTimeMs = ADDITIONAL_INFO_DISPLAY_MS; // Minimum for the informational status

            long timeSpentSoFar = overallStopwatch.ElapsedMilliseconds; // Total time since the license checks began
            long timeSpentOnCriticalCheck = licenseCheckSpecificStopwatch.ElapsedMilliseconds;

            // Calculate remaining time needed for overall splash visibility
            long remainingOverallDelayNeeded = minTotalDisplayTimeMs - timeSpentSoFar;
            // Calculate remaining time needed to show the critical license message itself
            long remainingCriticalMessageDelayNeeded = minInfoDisplayTimeMs - (timeSpentSoFar - timeSpentOnCriticalCheck);

            // Wait for the longer of the two remaining delays, ensuring it's not negative
            long finalRequiredDelay = Math.Max(0, Math.Max(remainingOverallDelayNeeded, remainingCriticalMessageDelayNeeded));

            // Example: a 600 ms check read at 610 ms overall gives 2500-610 = 1890 and
            // 2000-(610-600) = 1990, so it waits 1990 ms. A 3000 ms check gives -510 and about
            // 1990, so the status still shows for about 2 s. The overall minimum wins only when
            // the check took under 500 ms.
            if (finalRequiredDelay > 0)
            {
                MainForm.LogStaticMessage($"[SplashForm] Displaying license status. Waiting for {finalRequiredDelay}ms.");
                await Task.Delay((int)finalRequiredDelay);
            }
            // Closed by the user during the check or the delay: there is no owner for the
            // activation dialog, and the start does not proceed.
            if (IsDisposed) return;

            // Reached on a failed check, not on an exception. The hidden splash stays the owner,
            // so ActivationForm opens modal over it.
            if (!canProceedDirectlyToMain)
            {
                MainForm.LogStaticMessage("[SplashForm] Activation required. Hiding splash, showing ActivationForm.");
                this.Hide(); // Hide splash before showing modal ActivationForm
                Application.DoEvents();

                using (var activationForm = new ActivationForm())
                {
                    DialogResult activationResult = activationForm.ShowDialog(this); // Owner is the splash form
                    // The dialog result and LicenseManager must both agree. OK without activation
                    // fails, and so does activation with the dialog closed some other way.
                    _proceedToMainForm = LicenseManager.IsActivated && activationResult == DialogResult.OK;
                }

                if (!_proceedToMainForm)
                {
                    MainForm.LogStaticMessage("[SplashForm] Activation not completed after form.");
                }
                else
                {
                    MainForm.LogStaticMessage("[SplashForm] Activation successful via ActivationForm.");
                }
            }
            else
            {
                _proceedToMainForm = true; // License check passed
                MainForm.LogStaticMessage("[SplashForm] License OK.");
            }

            // Reached on every path that did not throw, whether the splash is visible or hidden.
            // The fade still runs to zero and then closes the form.
            BeginFadeOutAndCloseInternal();
        }

        /// <summary>
        /// Builds the status text from LicenseManager. A null type shows as "Unknown", and no
        /// expiry gives "Status: Activated (type)". A past expiry gives the "Expired!" text. A
        /// trial with 3 days 5 hours left gives "Trial Version: 3 days, 5 hrs left". Any other type
        /// adds a second line with the local expiry date in yyyy-MM-dd form.
        /// </summary>
        private string FormatLicenseStatusMessage()
        {
            string currentLicenseType = LicenseManager.LicenseType ?? "Unknown";
            string baseMessage = $"Status: Activated ({currentLicenseType})";
            if (LicenseManager.ExpiryDateUtc.HasValue)
            {
                TimeSpan timeRemaining = LicenseManager.ExpiryDateUtc.Value - DateTime.UtcNow;
                if (timeRemaining.TotalSeconds < 0)
                {
                    baseMessage = $"Status: {currentLicenseType} License Expired!";
                }
                else if (currentLicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                {
                    baseMessage = $"Trial Version: {Math.Max(0, timeRemaining.Days)} days, {timeRemaining.Hours} hrs left";
                }
                else
                {
                    baseMessage += $"\nExpires: {LicenseManager.ExpiryDateUtc.Value.ToLocalTime():yyyy-MM-dd}";
                }
            }
            return baseMessage;
        }

        /// <summary>
        /// Reverses the fade. If the timer is still running from the fade-in, flipping isFadingOut
        /// alone turns it around at the current opacity. If the timer stopped at 1.0, it is
        /// restarted. After disposal the call does nothing.
        /// </summary>
        private void BeginFadeOutAndCloseInternal()
        {
            if (this.IsDisposed) return;
            MainForm.LogStaticMessage("[SplashForm] BeginFadeOutAndCloseInternal called.");
            isFadingOut = true;
            loadingDotsTimer?.Stop();
            if (fadeTimer != null && !fadeTimer.Enabled && !IsDisposed) // Restart if was stopped
            {
                try { fadeTimer.Start(); } catch (ObjectDisposedException) { /* ignore if fadeTimer disposed */ }
            }
            else if (fadeTimer == null && !IsDisposed)
            {
                MainForm.LogStaticMessage("[SplashForm] Warning: fadeTimer was null in BeginFadeOutAndCloseInternal.");
            }
        }

        /// <summary>
        /// Each 30 ms tick moves opacity by 0.08, clamped to 0..1. A fade-out from 1.0 reaches 0 on
        /// the 13th tick. The next tick then stops both timers and closes the form. Any other error
        /// also stops the timer and closes the window.
        /// </summary>
        private void FadeTimer_Tick(object? sender, EventArgs e)
        {
            if (this.IsDisposed || fadeTimer == null) { fadeTimer?.Stop(); return; }
            try
            {
                if (!isFadingOut)
                {
                    if (this.Opacity < 1.0) this.Opacity = Math.Min(1.0, this.Opacity + 0.08);
                    else { fadeTimer.Stop(); MainForm.LogStaticMessage("[SplashForm] Fade-in complete via timer."); }
                }
                else
                {
                    if (this.Opacity > 0.0) this.Opacity = Math.Max(0.0, this.Opacity - 0.08);
                    else
                    {
                        MainForm.LogStaticMessage("[SplashForm] FadeTimer_Tick: Fade out complete. Stopping timers and calling INNER this.Close().");
                        fadeTimer.Stop();
                        loadingDotsTimer?.Stop();
                        this.Close();
                    }
                }
            }
            catch (ObjectDisposedException) { fadeTimer?.Stop(); }
            catch (Exception ex) { MainForm.LogStaticMessage("[SplashForm] Error in Splash FadeTimer: " + ex.Message); try { if (!IsDisposed) { fadeTimer?.Stop(); this.Close(); } } catch { } }
        }

        /// <summary>
        /// Advances dotsCount on every tick, but rewrites the label only while it shows one of the
        /// two progress texts. Split('.')[0] strips dots already present, so they never pile up.
        /// Example: "Checking license.." with dotsCount going from 2 to 3 becomes "Checking
        /// license...", and the next tick returns to "Checking license".
        /// </summary>
        private void LoadingDotsTimer_Tick(object? sender, EventArgs e)
        {
            if (this.IsDisposed || loadingDotsTimer == null) { loadingDotsTimer?.Stop(); return; }
            try
            {
                dotsCount = (dotsCount + 1) % 4; // Cycle 0,1,2,3 for "", ".", "..", "..."
                if (loadingLabel.Text.StartsWith("Checking license") || loadingLabel.Text.StartsWith("Initializing"))
                {
                    loadingLabel.Text = loadingLabel.Text.Split('.')[0] + new string('.', dotsCount);
                }
            }
            catch (ObjectDisposedException) { loadingDotsTimer?.Stop(); }
            catch (Exception ex) { MainForm.LogStaticMessage("[SplashForm] Error in Splash LoadingDotsTimer: " + ex.Message); loadingDotsTimer?.Stop(); }
        }

        /// <summary>
        /// Creates the four controls with fixed fonts and colours and leaves their positions to
        /// RecalculateLayout. The logo box size also sets the size of any placeholder bitmap.
        /// </summary>
        private void InitializeControls()
        {
            logoPictureBox = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(300, 112)
            };
            titleLabel = new Label
            {
                Text = "SmartMix Director",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 20, FontStyle.Bold),
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleCenter
            };
            subtitleLabel = new Label
            {
                Text = "Powered by Northbeam Studio",
                ForeColor = Color.FromArgb(180, 180, 180),
                Font = new Font("Segoe UI", 10f, FontStyle.Regular),
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleRight
            };
            loadingLabel = new Label
            {
                Text = "Loading",
                ForeColor = Color.FromArgb(160, 160, 160),
                Font = new Font("Segoe UI", 9f, FontStyle.Italic),
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleCenter
            };
        }

        private void SetInitialFormSize()
        {
            this.ClientSize = new Size(600, 350);
        }

        /// <summary>
        /// Tries the embedded byte resource first. Empty data or a decode failure falls through to
        /// the file fallback, and a missing or unreadable file falls through to a drawn
        /// placeholder.
        /// </summary>
        private void LoadLogo()
        {
            // Cleared so that Dispose only frees a placeholder made during this load.
            _placeholderImageInstance = null;
            try
            {
                MainForm.LogStaticMessage("[SplashForm] Attempting to load logo from Resources: Properties.Resources.LogTran (as byte[])");
                byte[]? logoBytes = Properties.Resources.LogTran; // This is a byte[], not Image
                if (logoBytes != null && logoBytes.Length > 0)
                {
                    using (var ms = new MemoryStream(logoBytes))
                    using (var streamImage = Image.FromStream(ms)) // Convert byte[] to Image
                    {
                        // A copy, because an image read from a stream needs that stream for its lifetime.
                        logoPictureBox.Image = new Bitmap(streamImage);
                    }
                    MainForm.LogStaticMessage("[SplashForm] Splash Logo loaded successfully from Resources (converted from byte[]).");
                }
                else
                {
                    MainForm.LogStaticMessage("[SplashForm] Splash Logo resource byte array was null or empty. Trying file...");
                    LoadLogoFromFileFallback();
                }
            }
            catch (Exception ex) // Catch exceptions from Image.FromStream too, if byte[] is invalid image data
            {
                MainForm.LogStaticMessage("[SplashForm] Splash Logo resource load from byte[] failed: " + ex.Message + ". Trying file...");
                LoadLogoFromFileFallback();
            }
        }
        /// <summary>
        /// Looks next to the executable first, then in a Resources subfolder. The second path is
        /// kept even if it does not exist, so the log names the last place checked.
        /// </summary>
        private void LoadLogoFromFileFallback()
        {
            string logoFileName = "LogTran.png";
            string logoPath = Path.Combine(AppContext.BaseDirectory, logoFileName);
            if (!File.Exists(logoPath))
            {
                // Try resources subfolder convention
                logoPath = Path.Combine(AppContext.BaseDirectory, "Resources", logoFileName);
            }
            MainForm.LogStaticMessage("[SplashForm] Attempting to load logo from file path: '" + logoPath + "'");
            if (File.Exists(logoPath))
            {
                try
                {
                    // Image.FromFile keeps the file open for the image's lifetime. Dispose
                    // releases it through logoPictureBox.Image.
                    logoPictureBox.Image = Image.FromFile(logoPath);
                    MainForm.LogStaticMessage("[SplashForm] Splash Logo loaded successfully from file: " + logoPath);
                }
                catch (Exception ex) { MainForm.LogStaticMessage($"[SplashForm] Splash Logo file load failed '{logoPath}': {ex.Message}. Using placeholder."); SetPlaceholderLogo(); }
            }
            else { MainForm.LogStaticMessage("[SplashForm] Splash Logo file not found at '" + logoPath + "'. Using placeholder."); SetPlaceholderLogo(); }
        }

        /// <summary>
        /// Draws a dark image the size of the box, 300x112 as created, with the text centred in the
        /// bitmap's bounds. If the box has no usable size, no image is set.
        /// </summary>
        private void SetPlaceholderLogo()
        {
            if (logoPictureBox.Width <= 0 || logoPictureBox.Height <= 0) { MainForm.LogStaticMessage("[SplashForm] SetPlaceholderLogo: logoPictureBox has zero/invalid dimensions."); return; }
            var placeholderBmp = new Bitmap(logoPictureBox.Width, logoPictureBox.Height);
            using (var g = Graphics.FromImage(placeholderBmp))
            {
                g.Clear(Color.DarkSlateGray);
                using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    using (var placeholderFont = new Font("Segoe UI", 16, FontStyle.Bold))
                        g.DrawString("Logo\nNot Found", placeholderFont, Brushes.LightGray, g.VisibleClipBounds, sf);
                }
            }
            _placeholderImageInstance = placeholderBmp;
            logoPictureBox.Image = _placeholderImageInstance;
        }

        /// <summary>
        /// Stacks the logo and title from the top and the loading text upward from the bottom-right
        /// subtitle. Example: with a 37 px title and a 15 px loading label, the content is
        /// 112+37+15+20 = 184 of 350 px, leaving 166. That gives a 55 px top pad, a 41 px
        /// logo-title gap and a 33 px gap, and places the logo at x = (600-300)/2 = 150.
        /// </summary>
        private void RecalculateLayout()
        {
            // Guards against a call made before InitializeControls has run.
            if (logoPictureBox == null || titleLabel == null || subtitleLabel == null || loadingLabel == null) return;
            int formWidth = this.ClientSize.Width; int formHeight = this.ClientSize.Height;
            int logoHeight = logoPictureBox.Height > 0 ? logoPictureBox.Height : 112;
            int logoWidth = logoPictureBox.Width > 0 ? logoPictureBox.Width : 300;
            int contentHeight = logoHeight + titleLabel.Height + loadingLabel.Height + 20;
            int vSpaceAvailable = formHeight - contentHeight;
            // The gaps grow with spare height but never drop below 20, 20 and 15 px.
            int topPad = Math.Max(20, vSpaceAvailable / 3); int logoTitleGap = Math.Max(20, vSpaceAvailable / 4); int titleLoadingGap = Math.Max(15, vSpaceAvailable / 5);
            logoPictureBox.Location = new Point((formWidth - logoWidth) / 2, topPad);
            titleLabel.Location = new Point((formWidth - titleLabel.Width) / 2, logoPictureBox.Bottom + logoTitleGap);
            int cornerPadding = 15;
            subtitleLabel.Location = new Point(formWidth - subtitleLabel.Width - cornerPadding, formHeight - subtitleLabel.Height - cornerPadding);
            subtitleLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Positioned relative to the subtitle rather than the title, so the loading text stays
            // near the bottom edge whatever the logo and title heights are.
            loadingLabel.Location = new Point((formWidth - loadingLabel.Width) / 2, subtitleLabel.Top - loadingLabel.Height - titleLoadingGap);
        }

        /// <summary>
        /// Read once the form has closed. It is true only after the server confirmed the license or
        /// ActivationForm succeeded.
        /// </summary>
        public bool ShouldProceedToMainForm()
        {
            return _proceedToMainForm;
        }

        /// <summary>
        /// The timers are stopped before disposal so no tick runs on a disposed form. The tick
        /// handlers also check for disposal and for the null timers left here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fadeTimer?.Stop(); fadeTimer?.Dispose(); fadeTimer = null!;
                loadingDotsTimer?.Stop(); loadingDotsTimer?.Dispose(); loadingDotsTimer = null!;
                components?.Dispose();
                _placeholderImageInstance?.Dispose();
                logoPictureBox?.Image?.Dispose(); logoPictureBox?.Dispose();
                titleLabel?.Dispose(); subtitleLabel?.Dispose(); loadingLabel?.Dispose();
                MainForm.LogStaticMessage("[SplashForm] Disposed.");
            }
            base.Dispose(disposing);
        }
    }
}
