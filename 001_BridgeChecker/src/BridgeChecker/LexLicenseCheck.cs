/*
 * Wraps LexActivator for the licence and turns each result into a bool, a status number or a
 * string. The service runs initLex, then isValidProduct, and only when the product is not
 * activated, retryForActivationIfNeeded. That method reads the stored key and attempt count from
 * the settings database, calls ActivateProductNew and, on success, writes the owner into
 * LicenseTable and drops the key. The name and email getters feed both that owner and the About
 * dialog.
 */
using System;
using System.Collections;
using System.IO;
using Cryptlex;

namespace BridgeChecker
{
    /// <summary>
    /// The product licence through the LexActivator library: initialisation, the validity check,
    /// activation with a product key, the activation the installer leaves for the next start,
    /// deactivation and the licensee's name and email.
    /// </summary>
    public static class LexLicenseCheck
    {
        /// <summary>
        /// Activation attempts made at start for a key stored by the installer.
        /// </summary>
        public static int MAX_ACTIVATION_RETRIES = 3;

        /// <summary>
        /// Loads Product.dat from the program's own folder; true only when SetProductFile returns
        /// LA_OK, false on any other status or on an exception, which is logged.
        /// </summary>
        public static bool initLex()
        {
            try
            {
                string productFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Product.dat");
                return LexActivator.SetProductFile(productFile) == LexActivator.LA_OK;
            }
            catch (Exception e)
            {
                Logger.LogError("LexLicenseCheck: unable to initialise licensing - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// An exception counts as not activated, so the service's start then goes on to the
        /// stored-key retry.
        /// </summary>
        public static bool isValidProduct()
        {
            try
            {
                return LexActivator.IsProductActivated() == LexActivator.LA_OK;
            }
            catch (Exception e)
            {
                Logger.LogError("LexLicenseCheck: unable to check the licence - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Activates with the key the installer stored (ACTIVATE_LICENSE_UPON_LAUNCH "1"), once per
        /// start and at most MAX_ACTIVATION_RETRIES times, counting the attempts in
        /// LICENSE_KEY_ACTIVATION_RETRY_COUNT.
        /// </summary>
        public static void retryForActivationIfNeeded()
        {
            BCDBUtils dbUtils = new BCDBUtils();
            Hashtable settings = dbUtils.GetBCAppSettings();
            string key = (string)settings[BCConstants.LICENSE_KEY];
            // Nothing to do unless the installer set the launch flag to exactly "1" and left a
            // non-empty key.
            if (!"1".Equals(settings[BCConstants.ACTIVATE_LICENSE_UPON_LAUNCH]) || string.IsNullOrEmpty(key))
            {
                return;
            }
            int attempts;
            // A missing or non-numeric count leaves attempts at 0.
            int.TryParse((string)settings[BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT], out attempts);
            if (attempts >= MAX_ACTIVATION_RETRIES)
            {
                Logger.Log("LexLicenseCheck: stored licence key was tried " + attempts + " times, no more retries.");
                return;
            }
            // The count is stored before the attempt, so a failed start still uses one try: with
            // "2" stored this writes "3" and activates once, and the next start stops above since
            // 3 >= 3.
            dbUtils.SavePropertyInBCSetting(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT, (attempts + 1).ToString());
            Logger.Log("LexLicenseCheck: activating with the stored licence key, attempt " + (attempts + 1));

            // The key is trimmed; the machine name goes along as extra activation data, and true
            // marks the log line as made at start.
            LicenseInfo info = ActivateProductNew(key.Trim(), Environment.MachineName, true);
            // Any non-zero code, the network failure 1 included, keeps the key and the raised
            // count, so the next start tries again until the limit.
            if (info.statusCode != 0)
            {
                Logger.LogError("LexLicenseCheck: activation with the stored key failed (" + info.statusCode + "): " + info.errorMessage);
                return;
            }
            // The licence's user name is preferred; its email stands in when the name is empty.
            string owner = !string.IsNullOrEmpty(info.ownerName) ? info.ownerName : info.email;
            // The update has no WHERE clause, so every LicenseTable row gets this owner and blank
            // expiry, version and type columns.
            dbUtils.ExecuteUpdateQuery("UPDATE LicenseTable SET ownName = ?, expDate = '', verType = '', licType = ''", owner ?? "");
            // With the key removed, later starts return at the first check even though the launch
            // flag stays "1".
            dbUtils.removeSettings(new ArrayList { BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT, BCConstants.LICENSE_KEY });
            Logger.Log("LexLicenseCheck: product activated, registered to " + owner);
        }

        /// <summary>
        /// Activates the product with a key. A product already activated is registered to another
        /// key (-100); a key the server refuses gives -101, a network failure 1.
        /// </summary>
        public static LicenseInfo ActivateProductNew(string key, string extraData, bool startedByService)
        {
            LicenseInfo info = new LicenseInfo();
            try
            {
                // An existing activation is reported as -100 without setting the new key, so a
                // second key never replaces the first here.
                if (LexActivator.IsProductActivated() == LexActivator.LA_OK)
                {
                    info.statusCode = (int)BCConstants.ACTIVATION_CODES.AP_KeyRegisteredOnAnotherComputer;
                    info.errorMessage = "The product is already activated with another key.";
                    return info;
                }
                LexActivator.SetProductKey(key);
                if (!string.IsNullOrEmpty(extraData))
                {
                    LexActivator.SetExtraActivationData(extraData);
                }
                int status = LexActivator.ActivateProduct();
                if (status == LexActivator.LA_OK)
                {
                    info.statusCode = 0;
                    info.ownerName = GetLexNameLicenseData();
                    info.email = GetLexEmailLicenseData();
                }
                else if (status == LexActivator.LA_E_INET)
                {
                    info.statusCode = 1;
                    info.errorMessage = "Unable to reach the activation server.";
                }
                else
                {
                    // Every other status is -101; only LA_E_PKEY gets its own message, the rest
                    // carry the raw status number.
                    info.statusCode = (int)BCConstants.ACTIVATION_CODES.AP_KeyDoesnotExists;
                    info.errorMessage = status == LexActivator.LA_E_PKEY ? "Invalid product key." : "Activation failed (status " + status + ").";
                }
            }
            catch (LexActivatorException e)
            {
                info.statusCode = (int)BCConstants.ACTIVATION_CODES.AP_KeyDoesnotExists;
                info.errorMessage = e.Message;
            }
            Logger.Log("LexLicenseCheck: activation " + (startedByService ? "at start " : "") + "returned " + info.statusCode);
            return info;
        }

        /// <summary>
        /// 0 when deactivated, 1 when the deactivation count is used up, -1 otherwise.
        /// </summary>
        public static int DeactivateProduct()
        {
            // Exceptions from this call are not caught here and reach the caller.
            int status = LexActivator.DeactivateProduct();
            if (status == LexActivator.LA_OK)
            {
                return 0;
            }
            return status == LexActivator.LA_E_DEACT_LIMIT ? 1 : -1;
        }

        /// <summary>
        /// An empty string stands for a missing name, as with the email getter below; callers test
        /// for empty.
        /// </summary>
        public static string GetLexNameLicenseData()
        {
            try
            {
                return LexActivator.GetLicenseUserName();
            }
            catch (LexActivatorException)
            {
                return "";
            }
        }

        public static string GetLexEmailLicenseData()
        {
            try
            {
                return LexActivator.GetLicenseUserEmail();
            }
            catch (LexActivatorException)
            {
                return "";
            }
        }
    }
}
