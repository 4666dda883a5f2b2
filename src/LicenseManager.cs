/*
 * Manages the license state for the application: it activates, validates and deactivates license
 * keys against the Keygen REST API and keeps the result in a per-user JSON file. The static
 * constructor loads the saved activation into the shared _currentActivation, and every public
 * member reads or replaces that one object. Activation looks up the license, reuses or registers a
 * machine for this device's hardware fingerprint, then re-reads the license to get its expiry and
 * policy and saves everything. Validation either trusts the saved state or asks the server again,
 * and deactivation clears local state and, except for trials, deletes the server machine. The
 * license key is stored encrypted with Windows DPAPI for the current user, and the saved policy ID
 * decides the tier reported by CurrentStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management; // Required for Hardware ID (HWID) generation
using System.Net; // For HttpStatusCode
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SmartMixDirector
{
    /// <summary>
    /// Static holder for all license operations; its static constructor runs once, on first access
    /// to any member, and needs the activation file folder to be creatable and MainForm's static
    /// logger to be usable.
    /// </summary>
    internal static class LicenseManager
    {
        // --- Keygen Configuration ---
        private static readonly string KEYGEN_ACCOUNT_ID = "YOUR_KEYGEN_ACCOUNT_ID";
        /// <summary>
        /// Sent as the Bearer token on every request through the shared HttpClient set up in the
        /// static constructor.
        /// </summary>
        private static readonly string KEYGEN_PRODUCT_TOKEN = "YOUR_KEYGEN_PRODUCT_TOKEN";

        // Policy IDs
        private const string TRIAL_POLICY_UUID = "c44a903c-1e1e-41ee-a9e9-5280ce595a5d";
        /// <summary>
        /// These policy IDs, together with the trial ID above, are compared case-insensitively with
        /// a license's policy ID to map it to a tier; the trial ID also decides whether activation
        /// reuses an existing machine and whether deactivation stays local.
        /// </summary>
        private const string LITE_POLICY_UUID = "fa7566bb-5d0e-4917-a66b-d0a9f9affc6e";
        private const string STANDARD_POLICY_UUID = "0b728ddc-f68c-40cd-aee6-b41b0787ac10";

        /// <summary>
        /// Uses the KEYGEN_API_BASE_URL environment variable when it is set and non-empty,
        /// otherwise the account-scoped public endpoint. Static field initializers run in textual
        /// order before the static constructor body, so KEYGEN_ACCOUNT_ID is already assigned when
        /// it is interpolated here.
        /// </summary>
        private static readonly string KEYGEN_API_BASE_URL = Environment.GetEnvironmentVariable("KEYGEN_API_BASE_URL") is { Length: > 0 } baseUrl ? baseUrl : $"https://api.keygen.sh/v1/accounts/{KEYGEN_ACCOUNT_ID}";

        /// <summary>
        /// One client shared by all requests, so the default auth and Accept headers set in the
        /// static constructor apply to each call.
        /// </summary>
        private static readonly HttpClient _httpClient;
        /// <summary>
        /// The single in-memory activation record. Activation mutates it in place, while
        /// deactivation replaces it with a fresh instance, and it reaches disk only through
        /// SaveActivationInfo.
        /// </summary>
        private static ActivationInfo _currentActivation;
        /// <summary>
        /// Full path of the saved activation JSON under the user's local application data folder.
        /// </summary>
        private static readonly string _activationFilePath;
        /// <summary>
        /// Extra entropy for DPAPI; Encrypt and TryDecrypt must use the same bytes, or saved keys
        /// can no longer be decrypted.
        /// </summary>
        private static readonly byte[] _entropy;

        /// <summary>
        /// Maps the saved policy ID to a tier, once the expiry-aware IsActivated check has passed.
        /// </summary>
        public static LicenseStatus CurrentStatus
        {
            get
            {
                // Unactivated also covers an activation whose stored expiry has passed, because
                // IsActivated checks the expiry.
                if (!IsActivated)
                {
                    return LicenseStatus.Unactivated;
                }
                // Use LicensePolicyId from stored activation info as the primary differentiator
                if (string.IsNullOrEmpty(_currentActivation.LicensePolicyId))
                {
                    // An activation saved without a policy ID is activated but reports Unknown
                    // rather than any tier.
                    return LicenseStatus.Unknown;
                }

                string policyId = _currentActivation.LicensePolicyId;
                if (policyId.Equals(TRIAL_POLICY_UUID, StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseStatus.Trial;
                }
                else if (policyId.Equals(LITE_POLICY_UUID, StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseStatus.Lite;
                }
                else if (policyId.Equals(STANDARD_POLICY_UUID, StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseStatus.Standard;
                }
                // Any ID other than the three constants, including one that differs from them in
                // more than letter case, ends up here.
                return LicenseStatus.Unknown; // Policy ID not recognized
            }
        }

        /// <summary>
        /// True only when the stored flag is set and the expiry is null or still in the future. For
        /// example, a flag of true with an expiry of yesterday gives false, while a null expiry
        /// never expires here.
        /// </summary>
        public static bool IsActivated
        {
            get { return _currentActivation.IsActivated && (ExpiryDateUtc == null || ExpiryDateUtc > DateTime.UtcNow); }
        }
        public static DateTime? ExpiryDateUtc { get { return _currentActivation.ExpiryDateUtc; } }
        // LicenseType is kept for UI display, but CurrentStatus is the main enum for logic
        public static string? LicenseType { get { return _currentActivation.LicenseType; } }
        /// <summary>
        /// Returns null both when no key is stored and when decryption fails, for example when the
        /// file was written under another Windows user.
        /// </summary>
        public static string? ActivatedKey { get { return string.IsNullOrEmpty(_currentActivation.EncryptedLicenseKey) ? null : TryDecrypt(_currentActivation.EncryptedLicenseKey); } }
        public static string? KeygenMachineId { get { return _currentActivation.KeygenMachineId; } }
        public static string? CurrentLicensePolicyId { get { return _currentActivation.LicensePolicyId; } }


        /// <summary>
        /// The order matters: entropy and HttpClient must exist before any request or decryption,
        /// and _activationFilePath must be set before LoadActivationInfo reads it. CreateDirectory
        /// does nothing when the folder already exists.
        /// </summary>
        static LicenseManager()
        {
            _entropy = Encoding.UTF8.GetBytes("SmartMixDirectorAIWEntropyV9Final");
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", KEYGEN_PRODUCT_TOKEN);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.api+json"));
            _httpClient.Timeout = TimeSpan.FromSeconds(30);

            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartMixDirector");
            Directory.CreateDirectory(appDataFolder);
            _activationFilePath = Path.Combine(appDataFolder, "license_activation.v9.json");
            _currentActivation = LoadActivationInfo();
            Log($"LicenseManager Initialized. Loaded Activation: IsAct={_currentActivation.IsActivated}, KeyPres={!string.IsNullOrEmpty(_currentActivation.EncryptedLicenseKey)}, Exp={_currentActivation.ExpiryDateUtc}, Policy={_currentActivation.LicensePolicyId}, Type={_currentActivation.LicenseType}");
        }

        /// <summary>
        /// Every message is prefixed and passed on to the application's static logger on MainForm.
        /// </summary>
        private static void Log(string message)
        {
            MainForm.LogStaticMessage($"[LicenseManager] {message}");
        }

        /// <summary>
        /// Returns the saved record, or a default inactive one when the file is missing,
        /// deserializes to null, or cannot be read or parsed. Errors are logged, not thrown.
        /// </summary>
        private static ActivationInfo LoadActivationInfo()
        {
            try
            {
                if (File.Exists(_activationFilePath))
                {
                    string json = File.ReadAllText(_activationFilePath);
                    // Properties are matched by their C# names, because ActivationInfo has no
                    // JsonPropertyName attributes. Renaming one leaves the default value in that
                    // property when an older file is loaded.
                    ActivationInfo? info = JsonSerializer.Deserialize<ActivationInfo>(json);
                    if (info != null)
                    {
                        Log("Activation info loaded.");
                        return info;
                    }
                }
            }
            catch (Exception ex) { Log($"Error loading activation info: {ex.Message}. Creating new."); }
            return new ActivationInfo();
        }

        /// <summary>
        /// Writes the whole current record as indented JSON, overwriting the file. Write failures
        /// are only logged, so the in-memory state can differ from disk afterwards.
        /// </summary>
        private static void SaveActivationInfo()
        {
            try
            {
                string json = JsonSerializer.Serialize(_currentActivation, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_activationFilePath, json);
                Log($"Activation info saved: IsAct={_currentActivation.IsActivated}, Exp={_currentActivation.ExpiryDateUtc}, Policy={_currentActivation.LicensePolicyId}, Type={_currentActivation.LicenseType}");
            }
            catch (Exception ex) { Log($"Error saving activation info: {ex.Message}"); }
        }

        /// <summary>
        /// Protects UTF-8 bytes with DPAPI for the current user plus _entropy, then Base64-encodes
        /// the result so it can be stored in JSON.
        /// </summary>
        private static string Encrypt(string pt) => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pt), _entropy, DataProtectionScope.CurrentUser));
        /// <summary>
        /// Reverses Encrypt; any failure (bad Base64, wrong user, changed entropy) is swallowed and
        /// returns null, which callers treat as a missing or corrupted key.
        /// </summary>
        private static string? TryDecrypt(string cb64) { try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cb64), _entropy, DataProtectionScope.CurrentUser)); } catch { return null; } }

        /// <summary>
        /// Builds the device fingerprint in a fixed order of preference: the system product UUID,
        /// then the BIOS serial, then the machine name. Any WMI exception also falls back to the
        /// machine name, so the result is never null.
        /// </summary>
        public static string GetHardwareId()
        {
            try
            {
                // Accepts the first UUID that is non-empty, longer than ten characters and not one
                // of the two fixed patterns compared here; the comparison is upper-cased, so
                // letter case is ignored.
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject obj in searcher.Get()) { string u = obj["UUID"]?.ToString() ?? ""; if (!string.IsNullOrEmpty(u) && u.ToUpperInvariant() != "00000000-0000-0000-0000-000000000000" && u.ToUpperInvariant() != "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" && u.Length > 10) { Log($"HWID (CSP UUID): {u}"); return u; } }
                }
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    // A serial needs more than five characters after trimming and must not contain
                    // the placeholder text checked here (in any case) or equal NONE.
                    foreach (ManagementObject obj in searcher.Get()) { string s = obj["SerialNumber"]?.ToString() ?? ""; if (!string.IsNullOrEmpty(s) && s.Trim().Length > 5 && !s.ToUpperInvariant().Contains("TO BE FILLED") && !s.Equals("NONE", StringComparison.OrdinalIgnoreCase)) { Log($"HWID (BIOS Serial): {s}"); return s; } }
                }
                Log("Warning: HWID fallback to MachineName."); return Environment.MachineName;
            }
            catch (Exception ex) { Log($"Error HWID: {ex.Message}. Fallback MachineName."); return Environment.MachineName; }
        }

        /// <summary>
        /// Shape of the saved activation file; the string properties default to empty or "Unknown"
        /// so a freshly created record never holds nulls there.
        /// </summary>
        internal class ActivationInfo
        {
            public bool IsActivated { get; set; }
            public DateTime? ExpiryDateUtc { get; set; }
            public string? LicensePolicyId { get; set; }
            public string EncryptedLicenseKey { get; set; } = string.Empty;
            public string ActivatedHardwareId { get; set; } = string.Empty;
            public string KeygenMachineId { get; set; } = string.Empty;
            /// <summary>
            /// Display-only text set from DetermineLicenseType; logic uses LicensePolicyId instead.
            /// </summary>
            public string LicenseType { get; set; } = "Unknown";
        }

        // --- Keygen API Communication ---

        public class KeygenServerResponseWrapper
        {
            /// <summary>
            /// Outcome object returned to callers of activation, deactivation and validation.
            /// Message is user-facing, and Errors carries the server's error list when one could be
            /// parsed.
            /// </summary>
            public bool Success { get; set; }
            public string Message { get; set; } = string.Empty;
            public DateTime? ExpiryDateUtc { get; set; }
            public string? LicenseType { get; set; }
            public string? KeygenMachineId { get; set; }
            public List<KeygenError>? Errors { get; set; }
        }

        // --- Keygen API Request/Response DTOs ---
        public class KeygenMachineRequest { [System.Text.Json.Serialization.JsonPropertyName("data")] public KeygenMachineRequestData Data { get; set; } = new KeygenMachineRequestData(); }
        /// <summary>
        /// JSON:API body for creating a machine: a "machines" resource with name and fingerprint
        /// attributes and a relationship to the license by its UUID.
        /// </summary>
        public class KeygenMachineRequestData { [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; set; } = "machines"; [System.Text.Json.Serialization.JsonPropertyName("attributes")] public KeygenMachineAttributes Attributes { get; set; } = new KeygenMachineAttributes(); [System.Text.Json.Serialization.JsonPropertyName("relationships")] public KeygenMachineRelationships Relationships { get; set; } = new KeygenMachineRelationships(); }
        /// <summary>
        /// Shared by the create request and by machine responses; the fingerprint is the value from
        /// GetHardwareId.
        /// </summary>
        public class KeygenMachineAttributes { [System.Text.Json.Serialization.JsonPropertyName("name")] public string? Name { get; set; } [System.Text.Json.Serialization.JsonPropertyName("fingerprint")] public string Fingerprint { get; set; } = string.Empty; }
        public class KeygenMachineRelationships { [System.Text.Json.Serialization.JsonPropertyName("license")] public KeygenRelationshipDataContainer License { get; set; } = new KeygenRelationshipDataContainer(); }
        public class KeygenRelationshipDataContainer { [System.Text.Json.Serialization.JsonPropertyName("data")] public KeygenRelationshipData Data { get; set; } = new KeygenRelationshipData(); }
        public class KeygenRelationshipData { [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; set; } = string.Empty; [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; set; } = string.Empty; }
        /// <summary>
        /// Body of the validate action; the fingerprint in meta.scope asks the server to check the
        /// license against this device.
        /// </summary>
        public class KeygenLicenseValidationRequest { [System.Text.Json.Serialization.JsonPropertyName("meta")] public KeygenRequestMeta Meta { get; set; } = new KeygenRequestMeta(); }
        public class KeygenRequestMeta { [System.Text.Json.Serialization.JsonPropertyName("scope")] public KeygenScope Scope { get; set; } = new KeygenScope(); }
        public class KeygenScope { [System.Text.Json.Serialization.JsonPropertyName("fingerprint")] public string Fingerprint { get; set; } = string.Empty; }
        /// <summary>
        /// Generic single-resource JSON:API envelope. "included" is kept as raw JsonElements
        /// because it can hold resources of several types, and the policy is picked out of it by
        /// type and id by hand.
        /// </summary>
        public class KeygenApiResponse<T> { [System.Text.Json.Serialization.JsonPropertyName("data")] public T? Data { get; set; } [System.Text.Json.Serialization.JsonPropertyName("meta")] public KeygenResponseMeta? Meta { get; set; } [System.Text.Json.Serialization.JsonPropertyName("errors")] public List<KeygenError>? Errors { get; set; } [System.Text.Json.Serialization.JsonPropertyName("included")] public List<JsonElement>? Included { get; set; } }
        /// <summary>
        /// Same envelope for list endpoints, used for the filtered machine lookup.
        /// </summary>
        public class KeygenApiResponseList<T> { [System.Text.Json.Serialization.JsonPropertyName("data")] public List<T>? Data { get; set; } [System.Text.Json.Serialization.JsonPropertyName("meta")] public KeygenResponseMeta? Meta { get; set; } [System.Text.Json.Serialization.JsonPropertyName("errors")] public List<KeygenError>? Errors { get; set; } [System.Text.Json.Serialization.JsonPropertyName("included")] public List<JsonElement>? Included { get; set; } }
        /// <summary>
        /// "valid" is false when absent, which validation treats as a failed check; "expiry" is
        /// preferred over the license attribute expiry after validation.
        /// </summary>
        public class KeygenResponseMeta { [System.Text.Json.Serialization.JsonPropertyName("valid")] public bool Valid { get; set; } [System.Text.Json.Serialization.JsonPropertyName("detail")] public string? Detail { get; set; } [System.Text.Json.Serialization.JsonPropertyName("code")] public string? Code { get; set; } [System.Text.Json.Serialization.JsonPropertyName("expiry")] public DateTime? Expiry { get; set; } }
        public class KeygenError { [System.Text.Json.Serialization.JsonPropertyName("title")] public string? Title { get; set; } [System.Text.Json.Serialization.JsonPropertyName("detail")] public string? Detail { get; set; } [System.Text.Json.Serialization.JsonPropertyName("code")] public string? Code { get; set; } }
        public class KeygenErrorResponse { [System.Text.Json.Serialization.JsonPropertyName("errors")] public List<KeygenError>? Errors { get; set; } }
        /// <summary>
        /// ResolvedPolicy is ignored by the serializer and filled in afterwards from the "included"
        /// array. RelationshipsRaw keeps every relationship by name, so the policy ID can still be
        /// read when no included policy was linked.
        /// </summary>
        public class KeygenLicenseData { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; set; } = string.Empty; [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; set; } = "licenses"; [System.Text.Json.Serialization.JsonPropertyName("attributes")] public KeygenLicenseAttributes Attributes { get; set; } = new KeygenLicenseAttributes(); [System.Text.Json.Serialization.JsonPropertyName("relationships")] public Dictionary<string, KeygenRelationshipRef>? RelationshipsRaw { get; set; } [System.Text.Json.Serialization.JsonIgnore] public KeygenPolicyData? ResolvedPolicy { get; set; } }
        /// <summary>
        /// Suspended and Expiry are nullable: a missing suspended flag is treated as not suspended,
        /// and a missing expiry leaves the activation without an end date.
        /// </summary>
        public class KeygenLicenseAttributes { [System.Text.Json.Serialization.JsonPropertyName("name")] public string? Name { get; set; } [System.Text.Json.Serialization.JsonPropertyName("key")] public string? Key { get; set; } [System.Text.Json.Serialization.JsonPropertyName("expiry")] public DateTime? Expiry { get; set; } [System.Text.Json.Serialization.JsonPropertyName("floating")] public bool? Floating { get; set; } [System.Text.Json.Serialization.JsonPropertyName("metadata")] public Dictionary<string, JsonElement>? Metadata { get; set; } [System.Text.Json.Serialization.JsonPropertyName("suspended")] public bool? Suspended { get; set; } }
        public class KeygenRelationshipRef { [System.Text.Json.Serialization.JsonPropertyName("data")] public KeygenRelationshipIdentifier? Data { get; set; } }
        public class KeygenRelationshipIdentifier { [System.Text.Json.Serialization.JsonPropertyName("type")] public string? Type { get; set; } [System.Text.Json.Serialization.JsonPropertyName("id")] public string? Id { get; set; } }
        public class KeygenPolicyData { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; set; } = string.Empty; [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; set; } = "policies"; [System.Text.Json.Serialization.JsonPropertyName("attributes")] public KeygenPolicyAttributes Attributes { get; set; } = new KeygenPolicyAttributes(); }
        /// <summary>
        /// Duration and DurationUnit feed the client-side trial expiry fallback through
        /// GetTimeSpanFromDuration.
        /// </summary>
        public class KeygenPolicyAttributes { [System.Text.Json.Serialization.JsonPropertyName("name")] public string? Name { get; set; } [System.Text.Json.Serialization.JsonPropertyName("duration")] public int? Duration { get; set; } [System.Text.Json.Serialization.JsonPropertyName("durationUnit")] public string? DurationUnit { get; set; } }
        /// <summary>
        /// Machine resource read back from the create call or the filtered lookup; only Id is used
        /// afterwards, as the stored KeygenMachineId.
        /// </summary>
        public class KeygenMachineData { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; set; } = string.Empty; [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; set; } = "machines"; [System.Text.Json.Serialization.JsonPropertyName("attributes")] public KeygenMachineAttributes Attributes { get; set; } = new KeygenMachineAttributes(); [System.Text.Json.Serialization.JsonPropertyName("relationships")] public KeygenMachineRelationshipsWithDataRefs? Relationships { get; set; } }
        public class KeygenMachineRelationshipsWithDataRefs { [System.Text.Json.Serialization.JsonPropertyName("license")] public KeygenRelationshipWithDataRef? License { get; set; } }
        /// <summary>
        /// The license relationship's data is read into a full license object; it is not read
        /// anywhere in this class.
        /// </summary>
        public class KeygenRelationshipWithDataRef { [System.Text.Json.Serialization.JsonPropertyName("data")] public KeygenLicenseData? DataRef { get; set; } }


        // --- Main Activation Logic ---
        public static async Task<KeygenServerResponseWrapper> ActivateLicenseAsync(string licenseKeyFromUser)
        {
            // Only the first eight characters reach the log; Math.Min prevents Substring from
            // throwing on shorter keys.
            Log($"Attempting to activate with license KEY: {licenseKeyFromUser.Substring(0, Math.Min(licenseKeyFromUser.Length, 8))}...");

            // First lookup is by the key the user typed. GetLicenseDetailsAsync returns null on
            // any HTTP or parse failure, which is reported the same way as a key that does not
            // exist.
            KeygenLicenseData? licenseData = await GetLicenseDetailsAsync(licenseKeyFromUser);
            if (licenseData == null || string.IsNullOrEmpty(licenseData.Id) || licenseData.Attributes == null)
            {
                return new KeygenServerResponseWrapper { Success = false, Message = "License key is invalid or not found." };
            }

            // Only an explicit true blocks activation; null is treated as not suspended.
            if (licenseData.Attributes.Suspended == true)
            {
                return new KeygenServerResponseWrapper { Success = false, Message = "This license key has been suspended, likely due to an upgrade. Please use your new license key." };
            }

            Log($"Initial license details retrieved. UUID: {licenseData.Id}, PolicyRef: {licenseData.RelationshipsRaw?.FirstOrDefault(kvp => kvp.Key == "policy").Value?.Data?.Id ?? "N/A"}");

            string deviceFingerprint = GetHardwareId();
            string licenseUUID = licenseData.Id;

            // Determine policy ID from licenseData (prefer Included, fallback to RelationshipsRaw)
            string? policyId = licenseData.ResolvedPolicy?.Id;
            if (policyId == null) // If not loaded via included
            {
                if (licenseData.RelationshipsRaw?.TryGetValue("policy", out var pr) == true)
                {
                    policyId = pr.Data?.Id;
                }
            }

            // An empty or missing policy ID counts as non-trial, so such licenses always take the
            // machine-creation path below.
            bool isTrialLicense = !string.IsNullOrEmpty(policyId) &&
                                  policyId.Equals(TRIAL_POLICY_UUID, StringComparison.OrdinalIgnoreCase);

            KeygenMachineData? ownedMachineForThisTrial = null;

            // For trials an existing machine with the same fingerprint is reused, so deactivating
            // and activating a trial again on one device does not register a second machine.
            if (isTrialLicense)
            {
                Log("This is a trial license. Checking for existing machine registration...");
                ownedMachineForThisTrial = await GetMachineForLicenseAndFingerprint(licenseUUID, deviceFingerprint);
                if (ownedMachineForThisTrial != null)
                {
                    Log($"Found existing machine registration for trial license: {ownedMachineForThisTrial.Id}");
                }
            }

            // Reached for every non-trial activation and for trials with no matching machine.
            if (ownedMachineForThisTrial == null)
            {
                var machineRequest = new KeygenMachineRequest
                {
                    Data = new KeygenMachineRequestData
                    {
                        Attributes = new KeygenMachineAttributes
                        {
                            Fingerprint = deviceFingerprint,
                            Name = Environment.MachineName
                        },
                        Relationships = new KeygenMachineRelationships
                        {
                            License = new KeygenRelationshipDataContainer
                            {
                                Data = new KeygenRelationshipData { Type = "licenses", Id = licenseUUID }
                            }
                        }
                    }
                };
                string machineApiUrl = $"{KEYGEN_API_BASE_URL}/machines";
                Log($"Creating new machine with HWID: {deviceFingerprint.Substring(0, Math.Min(deviceFingerprint.Length, 8))} for License UUID: {licenseUUID}");

                try
                {
                    HttpResponseMessage machineActivationResponse;
                    string machineResponseJson;
                    // This 20-second token limits the POST and the body read together, inside the
                    // client's 30-second timeout.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20))) // Timeout for this specific call
                    {
                        machineActivationResponse = await _httpClient.PostAsync(machineApiUrl, new StringContent(JsonSerializer.Serialize(machineRequest), Encoding.UTF8, "application/vnd.api+json"), cts.Token);
                        machineResponseJson = await machineActivationResponse.Content.ReadAsStringAsync(cts.Token);
                    }

                    Log($"Machine activation server response status: {machineActivationResponse.StatusCode}");

                    // Only a parsed machine with a non-empty Id counts as success; a 2xx response
                    // with an unusable body ends activation without touching local state.
                    if (machineActivationResponse.IsSuccessStatusCode)
                    {
                        var machineResponseData = JsonSerializer.Deserialize<KeygenApiResponse<KeygenMachineData>>(machineResponseJson);
                        if (machineResponseData?.Data != null && !string.IsNullOrEmpty(machineResponseData.Data.Id))
                        {
                            ownedMachineForThisTrial = machineResponseData.Data;
                            Log("Machine resource created/activated successfully on server.");
                        }
                        else
                        {
                            return new KeygenServerResponseWrapper { Success = false, Message = "Machine activation successful, but response data was malformed." };
                        }
                    }
                    else
                    {
                        var keygenMachineError = TryDeserializeKeygenError(machineResponseJson);
                        string errMsg = $"Machine activation failed. HTTP Status: {(int)machineActivationResponse.StatusCode}. Details: {keygenMachineError?.Errors?.FirstOrDefault()?.Detail ?? "Unknown error"}";
                        // The first known error code replaces the generic message;
                        // MACHINE_LIMIT_EXCEEDED is checked before FINGERPRINT_TAKEN.
                        if (keygenMachineError?.Errors?.Any(e => e.Code == "MACHINE_LIMIT_EXCEEDED") == true)
                        {
                            errMsg = "Activation failed: Max machines reached for this license.";
                        }
                        else if (keygenMachineError?.Errors?.Any(e => e.Code == "FINGERPRINT_TAKEN") == true)
                        {
                            errMsg = "Activation failed: This machine/fingerprint is already in use with this license or another.";
                        }

                        return new KeygenServerResponseWrapper { Success = false, Message = errMsg, Errors = keygenMachineError?.Errors };
                    }
                }
                catch (OperationCanceledException)
                {
                    return new KeygenServerResponseWrapper { Success = false, Message = "Machine activation request timed out." };
                }
                catch (Exception ex)
                {
                    return new KeygenServerResponseWrapper { Success = false, Message = $"Error during machine activation: {ex.Message}" };
                }
            } // End of new machine creation block

            // Re-fetch license details to get authoritative expiry/state
            Log("Re-fetching license details for UUID " + licenseUUID + " after machine activation for authoritative state.");
            // Looked up by UUID instead of by key; the same endpoint accepts either. The result
            // supplies the expiry and policy that are saved.
            KeygenLicenseData? refreshedLicenseData = await GetLicenseDetailsAsync(licenseUUID); // This also includes policy
            if (refreshedLicenseData == null || refreshedLicenseData.Attributes == null)
            {
                Log("Failed to re-fetch license details after machine activation. Using initially fetched data (might be stale for expiry).");
                // When the re-fetch fails the first lookup is used, so activation still succeeds
                // with those values.
                refreshedLicenseData = licenseData; // Fallback, but expiry might be wrong.
            }
            else
            {
                Log($"Re-fetched license details. AttrExpiry: {refreshedLicenseData.Attributes.Expiry}, PolicyID: {refreshedLicenseData.ResolvedPolicy?.Id ?? (refreshedLicenseData.RelationshipsRaw?.TryGetValue("policy", out var pr) == true ? pr.Data?.Id : "N/A")}");
            }

            // From here to SaveActivationInfo the shared record is changed field by field in
            // memory; nothing reaches disk until the save below.
            _currentActivation.IsActivated = true;
            // Only the encrypted form of the typed key is stored; ActivatedKey and validation
            // decrypt it again.
            _currentActivation.EncryptedLicenseKey = Encrypt(licenseKeyFromUser);
            _currentActivation.ActivatedHardwareId = deviceFingerprint;
            // MachineUuid should be present either from newly created machine or existing machine found for THIS user+fingerprint combo.
            _currentActivation.KeygenMachineId = ownedMachineForThisTrial.Id;

            // Take expiry from the authoritative `refreshedLicenseData`
            _currentActivation.ExpiryDateUtc = refreshedLicenseData.Attributes?.Expiry;

            // Determine policy from `refreshedLicenseData` again as this is the most authoritative
            string? finalPolicyId = refreshedLicenseData.ResolvedPolicy?.Id;
            // Same preference as before: linked policy first, relationship reference second.
            if (finalPolicyId == null && refreshedLicenseData.RelationshipsRaw?.TryGetValue("policy", out var finalPr) == true)
            {
                finalPolicyId = finalPr.Data?.Id;
            }
            _currentActivation.LicensePolicyId = finalPolicyId;

            _currentActivation.LicenseType = DetermineLicenseType(refreshedLicenseData); // For display

            // If Keygen's expiry is still null for a trial for some reason, calculate client-side
            if (!_currentActivation.ExpiryDateUtc.HasValue && _currentActivation.LicensePolicyId == TRIAL_POLICY_UUID)
            {
                // Needs a linked policy with both a duration and a non-empty unit. For example,
                // Duration 14 with unit "days" sets the expiry to the current UTC time plus 14
                // days.
                if (refreshedLicenseData.ResolvedPolicy?.Attributes is { Duration: var duration, DurationUnit: var durationUnitApi } && duration.HasValue && !string.IsNullOrEmpty(durationUnitApi))
                {
                    try
                    {
                        // An unsupported unit yields TimeSpan.Zero, so the expiry equals now and
                        // IsActivated turns false almost at once.
                        _currentActivation.ExpiryDateUtc = DateTime.UtcNow.Add(GetTimeSpanFromDuration(duration.Value, durationUnitApi));
                        Log($"Client-calculated expiry for trial (fallback): {_currentActivation.ExpiryDateUtc}");
                    }
                    catch (ArgumentOutOfRangeException aore) { Log($"Error calculating client-side expiry: {aore.Message}"); }
                }
            }

            // The file is written only after a fully successful activation; every earlier failure
            // returns without saving.
            SaveActivationInfo();
            Log("Activation process fully completed.");
            return new KeygenServerResponseWrapper
            {
                Success = true,
                Message = "License activated successfully.",
                ExpiryDateUtc = _currentActivation.ExpiryDateUtc,
                LicenseType = _currentActivation.LicenseType,
                KeygenMachineId = _currentActivation.KeygenMachineId
            };
        }


        /// <summary>
        /// Requires a stored machine ID. For trials it only resets local state; for other policies
        /// it deletes the machine on the server first and resets local state only if that succeeds.
        /// </summary>
        public static async Task<KeygenServerResponseWrapper> DeactivateLicenseAsync()
        {
            Log("Attempting to deactivate license.");

            if (string.IsNullOrEmpty(_currentActivation.KeygenMachineId))
            {
                return new KeygenServerResponseWrapper { Success = false, Message = "No active machine registration found to deactivate." };
            }

            // Trial licenses are only released locally; the machine registration stays on the server.
            if (!string.IsNullOrEmpty(_currentActivation.LicensePolicyId) && _currentActivation.LicensePolicyId.Equals(TRIAL_POLICY_UUID, StringComparison.OrdinalIgnoreCase))
            {
                Log("Trial license detected. Performing local-only deactivation (keeping machine registration in Keygen for potential reactivation).");
                // Replacing the record drops the key, machine ID, policy and expiry together, so
                // IsActivated becomes false and CurrentStatus becomes Unactivated.
                _currentActivation = new ActivationInfo(); // Clears all activation data
                SaveActivationInfo();
                return new KeygenServerResponseWrapper { Success = true, Message = "Trial license deactivated locally. You can reactivate with the same key on this machine before the trial expires." };
            }

            Log("Non-trial license detected. Performing full deactivation (deleting machine registration from Keygen).");
            // The machine ID was checked to be non-empty above, which the null-forgiving operator
            // relies on; escaping keeps it a single path segment.
            string apiUrl = $"{KEYGEN_API_BASE_URL}/machines/{Uri.EscapeDataString(_currentActivation.KeygenMachineId!)}";
            try
            {
                HttpResponseMessage response;
                string responseJson;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    response = await _httpClient.DeleteAsync(apiUrl, cts.Token);
                    // 204 NoContent is already a success status, so the second check adds nothing
                    // new; on any success the local record is reset and saved.
                    if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        _currentActivation = new ActivationInfo();
                        SaveActivationInfo();
                        return new KeygenServerResponseWrapper { Success = true, Message = "License deactivated successfully." };
                    }
                    // The body is read only on failure, while the token is still live, so the
                    // error detail can be parsed after the using block.
                    responseJson = await response.Content.ReadAsStringAsync(cts.Token);
                }

                // Local state is kept when the server delete fails, so the machine can still be
                // deactivated later.
                var errResp = TryDeserializeKeygenError(responseJson);
                return new KeygenServerResponseWrapper { Success = false, Message = $"Deactivation failed. HTTP {(int)response.StatusCode}. {errResp?.Errors?.FirstOrDefault()?.Detail ?? "Unknown error"}", Errors = errResp?.Errors };
            }
            catch (OperationCanceledException) { return new KeygenServerResponseWrapper { Success = false, Message = "Deactivation request timed out." }; }
            catch (Exception ex) { return new KeygenServerResponseWrapper { Success = false, Message = $"Error during deactivation: {ex.Message}" }; }
        }

        /// <summary>
        /// Without forceServerCheck an activation that is still valid (flag set and not expired) is
        /// accepted without any network call. Otherwise the stored key is checked with the server
        /// for this device, and the result updates, saves or clears the local record.
        /// </summary>
        public static async Task<KeygenServerResponseWrapper> ValidateLicenseWithServerAsync(bool forceServerCheck = false)
        {
            if (!forceServerCheck && IsActivated)
            {
                return new KeygenServerResponseWrapper { Success = true, Message = "Validated locally.", ExpiryDateUtc = _currentActivation.ExpiryDateUtc, LicenseType = _currentActivation.LicenseType, KeygenMachineId = _currentActivation.KeygenMachineId };
            }

            Log($"Attempting server validation. Force check: {forceServerCheck}");
            string? licenseKey = _currentActivation.EncryptedLicenseKey;
            if (string.IsNullOrEmpty(licenseKey))
            {
                // A flag without a key cannot be checked, so the flag is cleared and saved.
                if (_currentActivation.IsActivated) { _currentActivation.IsActivated = false; SaveActivationInfo(); }
                return new KeygenServerResponseWrapper { Success = false, Message = "No license key stored locally." };
            }

            string? plainLicenseKey = TryDecrypt(licenseKey);
            if (plainLicenseKey == null)
            {
                // A key that cannot be decrypted, for example under another Windows user,
                // deactivates the local record.
                _currentActivation.IsActivated = false; SaveActivationInfo();
                return new KeygenServerResponseWrapper { Success = false, Message = "Locally stored key corrupted." };
            }

            string deviceFingerprint = GetHardwareId();
            if (string.IsNullOrEmpty(deviceFingerprint))
            {
                // Keeps whatever the stored flag says rather than clearing it, since nothing was
                // checked.
                return new KeygenServerResponseWrapper { Success = _currentActivation.IsActivated, Message = "Could not get machine fingerprint." };
            }

            var validationRequest = new KeygenLicenseValidationRequest
            {
                Meta = new KeygenRequestMeta { Scope = new KeygenScope { Fingerprint = deviceFingerprint } }
            };
            // The plain key goes in the URL, escaped as one path segment, and include=policy asks
            // for the policy in "included" so it can be linked below.
            string validationApiUrl = $"{KEYGEN_API_BASE_URL}/licenses/{Uri.EscapeDataString(plainLicenseKey)}/actions/validate?include=policy";
            Log($"Validating license KEY '{plainLicenseKey.Substring(0, Math.Min(plainLicenseKey.Length, 8))}' for HWID '{deviceFingerprint.Substring(0, Math.Min(deviceFingerprint.Length, 8))}'.");

            try
            {
                HttpResponseMessage response;
                string responseJson;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    StringContent content = new StringContent(JsonSerializer.Serialize(validationRequest), Encoding.UTF8, "application/vnd.api+json");
                    response = await _httpClient.PostAsync(validationApiUrl, content, cts.Token);
                    responseJson = await response.Content.ReadAsStringAsync(cts.Token);
                }
                Log($"Validation server response status: {response.StatusCode}");

                if (response.IsSuccessStatusCode)
                {
                    var responseData = JsonSerializer.Deserialize<KeygenApiResponse<KeygenLicenseData>>(responseJson);
                    // Needs both a data object and meta.valid == true; a 2xx response with valid
                    // false or missing meta lands in the else branch and deactivates.
                    if (responseData?.Data != null && (responseData.Meta?.Valid ?? false))
                    {
                        var licenseDataFromValidation = responseData.Data;
                        // Link policy if included by server in this call (preferred)
                        if (licenseDataFromValidation.RelationshipsRaw?.TryGetValue("policy", out var policyRef) == true && policyRef != null)
                        { if (policyRef.Data?.Id != null && responseData.Included != null) { string pId = policyRef.Data.Id; foreach (var inc in responseData.Included) { if (inc.TryGetProperty("type", out var t) && t.GetString() == "policies" && inc.TryGetProperty("id", out var i) && i.GetString() == pId) { try { licenseDataFromValidation.ResolvedPolicy = JsonSerializer.Deserialize<KeygenPolicyData>(inc); Log($"Linked policy {pId} from 'included' during validation."); break; } catch (Exception ex) { Log($"Error deserializing included policy {pId} in validation: {ex.Message}"); break; } } } } }

                        _currentActivation.IsActivated = true;
                        // The expiry from the validation meta wins over the license attribute; if
                        // both are null the activation has no end date.
                        _currentActivation.ExpiryDateUtc = responseData.Meta.Expiry ?? licenseDataFromValidation.Attributes?.Expiry;
                        // Linked policy first, relationship reference second, otherwise the
                        // previously stored policy ID is kept.
                        _currentActivation.LicensePolicyId = licenseDataFromValidation.ResolvedPolicy?.Id ?? (licenseDataFromValidation.RelationshipsRaw?.TryGetValue("policy", out var pr) == true ? pr.Data?.Id : _currentActivation.LicensePolicyId); // Update policy
                        _currentActivation.LicenseType = DetermineLicenseType(licenseDataFromValidation); // Update type for display
                        _currentActivation.ActivatedHardwareId = deviceFingerprint;

                        // If machine ID is missing locally after successful validation, try to fetch it.
                        if (string.IsNullOrEmpty(_currentActivation.KeygenMachineId) && !string.IsNullOrEmpty(licenseDataFromValidation.Id))
                        {
                            KeygenMachineData? machine = await GetMachineForLicenseAndFingerprint(licenseDataFromValidation.Id, deviceFingerprint);
                            if (machine != null) _currentActivation.KeygenMachineId = machine.Id;
                        }
                        SaveActivationInfo();
                        return new KeygenServerResponseWrapper { Success = true, Message = responseData.Meta.Detail ?? "Validated.", ExpiryDateUtc = _currentActivation.ExpiryDateUtc, LicenseType = _currentActivation.LicenseType, KeygenMachineId = _currentActivation.KeygenMachineId };
                    }
                    else
                    {
                        // An explicit invalid answer from the server always clears the flag, even
                        // when the call was not forced.
                        _currentActivation.IsActivated = false; SaveActivationInfo();
                        return new KeygenServerResponseWrapper { Success = false, Message = $"Validation failed: {responseData?.Meta?.Detail ?? responseData?.Errors?.FirstOrDefault()?.Detail ?? "Response meta invalid"}", Errors = responseData?.Errors };
                    }
                }
                else
                {
                    var errResp = TryDeserializeKeygenError(responseJson);
                    // Prefers the first error detail; otherwise uses up to 100 characters of the
                    // raw body.
                    string errMsg = errResp?.Errors?.FirstOrDefault()?.Detail ?? responseJson.Substring(0, Math.Min(responseJson.Length, 100));
                    // This grace path checks the stored flag, not the expiry-aware IsActivated
                    // property. A server-side or timeout status keeps an unforced activation and
                    // reports success; a forced check never takes this path.
                    if (IsNetworkError(response.StatusCode) && _currentActivation.IsActivated && !forceServerCheck)
                        return new KeygenServerResponseWrapper { Success = true, Message = "Validated locally (server unreachable).", Errors = errResp?.Errors };

                    // Any other HTTP failure, such as 4xx, clears the flag and saves.
                    _currentActivation.IsActivated = false; SaveActivationInfo();
                    return new KeygenServerResponseWrapper { Success = false, Message = $"Validation HTTP error {(int)response.StatusCode}. {errMsg}", Errors = errResp?.Errors };
                }
            }
            catch (OperationCanceledException) { if (_currentActivation.IsActivated && !forceServerCheck) return new KeygenServerResponseWrapper { Success = true, Message = "Validated locally (validation timed out)." }; _currentActivation.IsActivated = false; SaveActivationInfo(); return new KeygenServerResponseWrapper { Success = false, Message = "License validation timed out." }; }
            catch (Exception ex) { if (_currentActivation.IsActivated && !forceServerCheck) return new KeygenServerResponseWrapper { Success = true, Message = $"Validated locally (validation error: {ex.Message})." }; _currentActivation.IsActivated = false; SaveActivationInfo(); return new KeygenServerResponseWrapper { Success = false, Message = $"Error during validation: {ex.Message}" }; }
        }

        /// <summary>
        /// Fetches one license by UUID or key with its policy included, and links the matching
        /// included policy into ResolvedPolicy. Returns the license even when no policy could be
        /// linked, and null on empty input, non-2xx status, null data, timeout or any exception;
        /// failures are only logged.
        /// </summary>
        private static async Task<KeygenLicenseData?> GetLicenseDetailsAsync(string licenseIdOrKey)
        {
            if (string.IsNullOrEmpty(licenseIdOrKey)) return null;

            string apiUrl = $"{KEYGEN_API_BASE_URL}/licenses/{Uri.EscapeDataString(licenseIdOrKey)}?include=policy";
            // Up to ten characters are logged, whether the input is a key or a UUID.
            string maskedIdOrKey = licenseIdOrKey.Substring(0, Math.Min(licenseIdOrKey.Length, 10));
            Log($"Fetching license details for ID/Key: {maskedIdOrKey}... with policy.");
            try
            {
                HttpResponseMessage response;
                string responseJson;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    response = await _httpClient.GetAsync(apiUrl, cts.Token);
                    responseJson = await response.Content.ReadAsStringAsync(cts.Token);
                }
                if (response.IsSuccessStatusCode)
                {
                    var licenseResponse = JsonSerializer.Deserialize<KeygenApiResponse<KeygenLicenseData>>(responseJson);
                    var licenseData = licenseResponse?.Data;
                    if (licenseData == null)
                    {
                        Log($"Failed to get license details: Data block was null. JSON: {responseJson.Substring(0, Math.Min(responseJson.Length, 200))}");
                        return null;
                    }
                    if (licenseData.RelationshipsRaw?.TryGetValue("policy", out var policyRelationshipRef) == true && policyRelationshipRef != null)
                    {
                        if (policyRelationshipRef.Data?.Id != null && licenseResponse?.Included != null)
                        {
                            string targetPolicyId = policyRelationshipRef.Data.Id;
                            Log($"License references policy ID: {targetPolicyId}. Searching in 'included' ({licenseResponse.Included.Count}) array.");
                            foreach (JsonElement included_item in licenseResponse.Included)
                            {
                                // Matches on both type "policies" and the referenced id, because
                                // "included" can hold other resource types.
                                if (included_item.TryGetProperty("type", out var typeElem) && typeElem.GetString() == "policies" && included_item.TryGetProperty("id", out var idElem) && idElem.GetString() == targetPolicyId)
                                {
                                    try
                                    {
                                        licenseData.ResolvedPolicy = JsonSerializer.Deserialize<KeygenPolicyData>(included_item);
                                        Log($"Successfully linked policy '{licenseData.ResolvedPolicy?.Attributes?.Name}' (ID: {targetPolicyId}) to license.");
                                        // Stops at the first match whether or not it deserialized;
                                        // a failure leaves ResolvedPolicy null.
                                        break;
                                    }
                                    catch (Exception ex) { Log($"Error deserializing included policy {targetPolicyId}: {ex.Message}"); break; }
                                }
                            }
                            if (licenseData.ResolvedPolicy == null) Log($"Policy with ID {targetPolicyId} referenced but not found/deserialized from 'included'.");
                            // Both returns in this branch hand back the license; the log lines
                            // differ only in whether a policy was looked for.
                            return licenseData;
                        }
                    }
                    Log("Policy relationship not found in RelationshipsRaw or 'included' array missing for linking.");
                    return licenseData;
                }
                Log($"Failed to get license details. Status: {response.StatusCode}, Response: {responseJson.Substring(0, Math.Min(responseJson.Length, 200))}");
            }
            catch (OperationCanceledException) { Log($"Timeout fetching license details for {maskedIdOrKey}..."); }
            catch (Exception ex) { Log($"Exception fetching license details for {maskedIdOrKey}...: {ex.Message} \n {ex.StackTrace}"); }
            return null;
        }

        /// <summary>
        /// Converts a policy duration into a TimeSpan. The unit is lower-cased and trailing 's'
        /// characters are removed, so "Days" becomes "day". Months and years are measured from
        /// DateTime.MinValue: 1 month gives 31 days, 2 months 59 days and 1 year 365 days. Any
        /// other unit logs and returns TimeSpan.Zero.
        /// </summary>
        private static TimeSpan GetTimeSpanFromDuration(int duration, string durationUnit)
        {
            durationUnit = durationUnit.ToLowerInvariant().TrimEnd('s');
            // Week multiplies before converting, so a very large duration can overflow int
            // arithmetic before FromDays is called.
            switch (durationUnit) { case "day": return TimeSpan.FromDays(duration); case "week": return TimeSpan.FromDays(duration * 7); case "month": return DateTime.MinValue.AddMonths(duration) - DateTime.MinValue; case "year": return DateTime.MinValue.AddYears(duration) - DateTime.MinValue; }
            Log($"Unsupported duration unit: {durationUnit}"); return TimeSpan.Zero;
        }

        /// <summary>
        /// Asks the server for this license's machines filtered by fingerprint and returns the
        /// first one, or null when none match, the request fails or times out, or parsing throws.
        /// </summary>
        private static async Task<KeygenMachineData?> GetMachineForLicenseAndFingerprint(string licenseUUID, string fingerprint)
        {
            string url = $"{KEYGEN_API_BASE_URL}/licenses/{Uri.EscapeDataString(licenseUUID)}/machines?filter[fingerprint]={Uri.EscapeDataString(fingerprint)}";
            Log($"Fetching machine for license UUID {licenseUUID}, fingerprint {fingerprint.Substring(0, Math.Min(fingerprint.Length, 8))}...");
            try
            {
                HttpResponseMessage response;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    // The body is read only on success, inside the token's 15-second window;
                    // failures log just the status code.
                    response = await _httpClient.GetAsync(url, cts.Token);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseJson = await response.Content.ReadAsStringAsync(cts.Token);
                        // Keygen returns a list of machines, even when filtered, data.Data might be null or empty.
                        return JsonSerializer.Deserialize<KeygenApiResponseList<KeygenMachineData>>(responseJson)?.Data?.FirstOrDefault();
                    }
                }
                Log($"Failed to get machine for license. Status: {response.StatusCode}");
            }
            catch (OperationCanceledException) { Log($"Timeout fetching machine for license {licenseUUID}."); }
            catch (Exception ex) { Log($"Exception fetching machine for license {licenseUUID}: {ex.Message}"); }
            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the body is empty or not JSON, so callers fall
        /// back to generic messages.
        /// </summary>
        private static KeygenErrorResponse? TryDeserializeKeygenError(string json) { try { return JsonSerializer.Deserialize<KeygenErrorResponse>(json); } catch { return null; } }
        /// <summary>
        /// True for any 5xx status and for 408; the named 502, 503 and 504 are already covered by
        /// the &gt;= 500 test.
        /// </summary>
        private static bool IsNetworkError(HttpStatusCode statusCode) { return (int)statusCode >= 500 || statusCode == HttpStatusCode.RequestTimeout || statusCode == HttpStatusCode.ServiceUnavailable || statusCode == HttpStatusCode.GatewayTimeout || statusCode == HttpStatusCode.BadGateway; }

        /// <summary>
        /// Gives the display name for a license's policy using the same ID mapping as
        /// CurrentStatus. A null license, no policy ID, or an unknown ID returns "Unknown", the
        /// same default as ActivationInfo.LicenseType.
        /// </summary>
        private static string DetermineLicenseType(KeygenLicenseData? licenseData)
        {
            string? policyId = licenseData?.ResolvedPolicy?.Id ?? (licenseData?.RelationshipsRaw?.TryGetValue("policy", out var pr) == true ? pr.Data?.Id : null);
            if (!string.IsNullOrEmpty(policyId))
            {
                if (policyId.Equals(TRIAL_POLICY_UUID, StringComparison.OrdinalIgnoreCase)) return "Trial";
                if (policyId.Equals(LITE_POLICY_UUID, StringComparison.OrdinalIgnoreCase)) return "Lite";
                if (policyId.Equals(STANDARD_POLICY_UUID, StringComparison.OrdinalIgnoreCase)) return "Standard";
            }
            return "Unknown";
        }
    }
}
