/*
 * Starts the application by choosing between an intro splash and a direct activation check, based
 * on `ShowIntroSplash` in `last.json`. Activation is checked again before `MainForm` is created
 * with the per-user options path. While the form runs, a 24-hour timer revalidates the license
 * with the server and closes the app if validation fails. The timer is stopped and disposed when
 * the message loop ends or startup throws.
 */
using System;
using System.Text.Json;
using System.Windows.Forms;

namespace SmartMixDirector
{
    static class Program
    {
        /// <summary>
        /// Ensures the per-user folder under LocalApplicationData exists before any options path is
        /// used. `CreateDirectory` does nothing if the folder is already there.
        /// </summary>
        static Program()
        {
            string appDataFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SmartMixDirector");
            
            System.IO.Directory.CreateDirectory(appDataFolder);
            
            _userOptionsPath = System.IO.Path.Combine(appDataFolder, "user_saved_options.json");
        }

        private static System.Windows.Forms.Timer? _validationTimer;
        private static MainForm? _mainFormInstance;
        private static readonly string _userOptionsPath;

        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm.LogStaticMessage("Program Start: Application initializing.");

            // The splash is shown by default. It is turned off only when the property is present
            // and not the JSON literal `true`, so `false`, `"true"` as a string, or `null` all
            // disable it. A missing file, missing property or parse error keeps it on.
            bool showSplash = true;
            bool proceedToMainForm;

            try
            {
                string lastConfigPath = System.IO.Path.Combine(
                    System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartMixDirector"),
                    "last.json");
                if (System.IO.File.Exists(lastConfigPath))
                {
                    string json = System.IO.File.ReadAllText(lastConfigPath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        using (JsonDocument doc = JsonDocument.Parse(json))
                        {
                            if (doc.RootElement.TryGetProperty("ShowIntroSplash", out JsonElement splashElement))
                                showSplash = splashElement.ValueKind == JsonValueKind.True;
                        }
                    }
                }
                MainForm.LogStaticMessage($"Program Start: ShowSplash from config is {showSplash}.");
            }
            catch (Exception ex)
            {
                MainForm.LogStaticMessage("Program Start: Error reading ShowIntroSplash from last.json: " + ex.Message + ". Defaulting to true.");
            }

            proceedToMainForm = false;

            if (showSplash)
            {
                MainForm.LogStaticMessage("Program Start: Running SplashForm.");
                // The splash runs its own message loop. Only after it closes is it asked whether
                // startup should continue.
                using (SplashForm splash = new SplashForm())
                {
                    Application.Run(splash);
                    proceedToMainForm = splash.ShouldProceedToMainForm();
                }
                // The app exits here only when the splash refused and no message loop is still
                // running. Other refusals fall through to the check below.
                if (!proceedToMainForm && !Application.MessageLoop)
                {
                    MainForm.LogStaticMessage("Program Start: Exiting because SplashForm indicated not to proceed (e.g. activation failed).");
                    return;
                }
                MainForm.LogStaticMessage($"Program Start: Splash sequence complete. Proceed to MainForm: {proceedToMainForm}");
            }
            else
            {
                MainForm.LogStaticMessage("Program Start: No splash. Performing license checks directly.");
                // Without a splash, an inactive license opens the activation dialog, and the app
                // closes unless activation succeeded while the dialog was open.
                if (!LicenseManager.IsActivated)
                {
                    MainForm.LogStaticMessage("Program Start: No splash, not activated locally. Showing ActivationForm.");
                    using (ActivationForm activationForm = new ActivationForm())
                    {
                        activationForm.ShowDialog();
                        if (!LicenseManager.IsActivated)
                        {
                            System.Windows.Forms.MessageBox.Show(
                                "SmartMix Director AI requires activation. The application will now exit.",
                                "Activation Required",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Warning);
                            MainForm.LogStaticMessage("Program Start: Activation not completed (no splash path). Exiting.");
                            return;
                        }
                    }
                    MainForm.LogStaticMessage("Program Start: Activation successful (no splash path).");
                }
                proceedToMainForm = true;
            }

            // This catches a splash refusal that passed the earlier check because a message loop
            // was still active.
            if (!proceedToMainForm)
            {
                MainForm.LogStaticMessage("Program Start: Failsafe - Flag indicates not to proceed to MainForm. Exiting.");
                return;
            }

            // The license is checked once more on both paths, so `MainForm` is never created
            // unactivated.
            if (!LicenseManager.IsActivated)
            {
                MainForm.LogStaticMessage("Program Start: Failsafe - LicenseManager reports not activated before launching MainForm. Exiting.");
                System.Windows.Forms.MessageBox.Show(
                    "Application cannot start due to a licensing issue (Final Check).",
                    "Licensing Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            MainForm.LogStaticMessage("Program Start: Proceeding to launch MainForm.");

            try
            {
                _mainFormInstance = new MainForm(_userOptionsPath);

                if (LicenseManager.IsActivated)
                {
                    // 24 hours is 86,400,000 ms, which fits in the `int` interval.
                    _validationTimer = new System.Windows.Forms.Timer
                    {
                        Interval = (int)TimeSpan.FromHours(24).TotalMilliseconds
                    };

                    // On failure, the timer is stopped first so it does not tick again while the
                    // message is shown. The form is then closed, or the application exits if no
                    // usable form exists.
                    _validationTimer.Tick += async (s, e) => {
                        MainForm.LogStaticMessage("Daily Keygen Validation: Timer ticked. Validating...");
                        var validationResponse = await LicenseManager.ValidateLicenseWithServerAsync(true);

                        if (!validationResponse.Success)
                        {
                            MainForm.LogStaticMessage("Daily Keygen Validation: FAILED. Reason: " + validationResponse.Message + ". Stopping timer and app.");
                            _validationTimer?.Stop();

                            System.Action showFailedMessage = () => {
                                System.Windows.Forms.MessageBox.Show(
                                    "License validation failed: " + validationResponse.Message + "\nThe application will now close.",
                                    "License Error",
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);

                                if (_mainFormInstance != null && !_mainFormInstance.IsDisposed)
                                {
                                    if (_mainFormInstance.IsHandleCreated)
                                        _mainFormInstance.Close();
                                    else
                                        System.Windows.Forms.Application.Exit();
                                }
                                else
                                    System.Windows.Forms.Application.Exit();
                            };

                            // The message and close run through `BeginInvoke` when called off the
                            // UI thread, directly when already on it, and the app simply exits
                            // when the form has no handle.
                            if (_mainFormInstance != null && _mainFormInstance.IsHandleCreated && _mainFormInstance.InvokeRequired)
                                _mainFormInstance.BeginInvoke(showFailedMessage);
                            else if (_mainFormInstance != null && _mainFormInstance.IsHandleCreated)
                                showFailedMessage();
                            else
                                System.Windows.Forms.Application.Exit();
                        }
                        else
                        {
                            MainForm.LogStaticMessage($"Daily Keygen Validation: SUCCESS. Expires: {LicenseManager.ExpiryDateUtc}, Type: {LicenseManager.LicenseType}");
                        }
                    };

                    _validationTimer.Start();
                    MainForm.LogStaticMessage("Daily Keygen Validation: Timer started.");
                }

                // This blocks until the main form closes. Any exception escaping the run is logged
                // and shown before shutdown.
                Application.Run(_mainFormInstance);
            }
            catch (Exception ex)
            {
                MainForm.LogStaticMessage("FATAL UNHANDLED ERROR in Program.Main during app run: " + ex.ToString());
                System.Windows.Forms.MessageBox.Show(
                    "An unhandled application error occurred:\n" + ex.Message + "\n\nThe application will now close.",
                    "Application Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on normal exit and after errors, so the validation timer never outlives the
                // message loop.
                _validationTimer?.Stop();
                _validationTimer?.Dispose();
                MainForm.LogStaticMessage("Program End: Application shutting down.");
            }
        }
    }
}
