/*
 * Loads policy settings from the BCMode_Settings table into a view-model object whose settings are
 * all strings. LoadBCSettings reads every row's PROPERTY_TYPE and PROPERTY_VALUE and stores each
 * pair in a hashtable keyed by type. During that same pass it copies the values of six recognised
 * rule types into matching properties. After the loop it fills four more properties through
 * GetRuleValueByType, so those depend on the hashtable already being complete. The database
 * connection is released only after the reader has been fully consumed.
 */
using System;
using System.Linq;
using BridgeChecker;
using System.Data.OleDb;
using System.Collections;

namespace BCCommon.Classes
{
    /// <summary>
    /// Every setting keeps the raw text read from the table, and no conversion to bool or number is
    /// done here, so callers must interpret the values themselves.
    /// </summary>
    public class BCSettingsInfo : ViewModelBase
    {
        private string _ifPrimaryEnabledDisableSecondary;
        public string ifPrimaryEnabledDisableSecondary
        {
            get { return this._ifPrimaryEnabledDisableSecondary; }
            set { this.Set<string>(ref this._ifPrimaryEnabledDisableSecondary, value, "ifPrimaryEnabledDisableSecondary"); }
        }

        private string _ifPrimaryDisableEnableSecondary;
        public string ifPrimaryDisableEnableSecondary
        {
            get { return this._ifPrimaryDisableEnableSecondary; }
            set { this.Set<string>(ref this._ifPrimaryDisableEnableSecondary, value, "ifPrimaryDisableEnableSecondary"); }
        }

        private string _disableSecondayOnBootupShutdown;
        public string disableSecondayOnBootupShutdown
        {
            get { return this._disableSecondayOnBootupShutdown; }
            set { this.Set<string>(ref this._disableSecondayOnBootupShutdown, value, "disableSecondayOnBootupShutdown"); }
        }

        private string _ifPrimaryDisableLeaveSecondaryAsIs;
        public string ifPrimaryDisableLeaveSecondaryAsIs
        {
            get { return this._ifPrimaryDisableLeaveSecondaryAsIs; }
            set { this.Set<string>(ref this._ifPrimaryDisableLeaveSecondaryAsIs, value, "ifPrimaryDisableLeaveSecondaryAsIs"); }
        }

        private string _releaseIpAddress;
        public string releaseIpAddress
        {
            get { return this._releaseIpAddress; }
            set { this.Set<string>(ref this._releaseIpAddress, value, "releaseIpAddress"); }
        }

        /// <summary>
        /// Holds a running text of every row read, which LoadBCSettings builds up one row at a
        /// time.
        /// </summary>
        private string _whatWeAreGetting;
        public string whatWeAreGetting
        {
            get { return this._whatWeAreGetting; }
            set { this.Set<string>(ref this._whatWeAreGetting, value, "whatWeAreGetting"); }
        }

        private string _enableThirdAdapter;
        public string enableThirdAdapter
        {
            get { return this._enableThirdAdapter; }
            set { this.Set<string>(ref this._enableThirdAdapter, value, "enableThirdAdapter"); }
        }

        private string _onOffSecondryOnBootupShutDown;

        private string _disableAllUSBAdapters;
        public string disableAllUSBAdapters
        {
            get { return this._disableAllUSBAdapters; }
            set { this.Set<string>(ref this._disableAllUSBAdapters, value, "disableAllUSBAdapters"); }
        }

        private string _autoDisableNewAdapters;
        public string autoDisableNewAdapters
        {
            get { return this._autoDisableNewAdapters; }
            set { this.Set<string>(ref this._autoDisableNewAdapters, value, "autoDisableNewAdapters"); }
        }

        private string _disableAllOtherPrimaryIfAnyFirstIsConnected;
        public string disableAllOtherPrimaryIfAnyFirstIsConnected
        {
            get { return this._disableAllOtherPrimaryIfAnyFirstIsConnected; }
            set { this.Set<string>(ref this._disableAllOtherPrimaryIfAnyFirstIsConnected, value, "disableAllOtherPrimaryIfAnyFirstIsConnected"); }
        }

        private string _makeWirelessPrimary;
        public string makeWirelessPrimary
        {
            get { return this._makeWirelessPrimary; }
            set { this.Set<string>(ref this._makeWirelessPrimary, value, "makeWirelessPrimary"); }
        }

        /// <summary>
        /// Stays null on any instance not built by LoadBCSettings, which is the case
        /// GetRuleValueByType checks for.
        /// </summary>
        private Hashtable policySettingsData = null;

        /// <summary>
        /// Returns "" when no settings were loaded at all. When settings were loaded but the type
        /// is absent, the Hashtable indexer yields null, so callers can receive either null or ""
        /// for a missing rule.
        /// </summary>
        public string GetRuleValueByType(string ruleType)
        {
            if (policySettingsData != null)
            {
                return (string)policySettingsData[ruleType];
            }
            else
            {
                return "";
            }
        }

        public static BCSettingsInfo LoadBCSettings()
        {
            BCSettingsInfo bcSettings = new BCSettingsInfo();
            // Created before any row is read, so GetRuleValueByType works even when the table
            // returns no rows; every lookup then gives null.
            bcSettings.policySettingsData = new Hashtable();

            OleDbDataReader myQueryResults;
            BCDBUtils myUtil = new BCDBUtils();
            myQueryResults = myUtil.ExecuteSelectQuery("select * from BCMode_Settings");

            while (myQueryResults.Read())
            {
                int myOrdinal;
                // The column ordinal is looked up again for each row, so the query depends only on
                // the column names and not on the column order.
                myOrdinal = myQueryResults.GetOrdinal("PROPERTY_TYPE");
                string propertyType = myQueryResults.GetValue(myOrdinal).ToString();

                myOrdinal = myQueryResults.GetOrdinal("PROPERTY_VALUE");
                object tempValue = myQueryResults.GetValue(myOrdinal);

                string propertyValue = "";
                // A database NULL arrives as DBNull.Value rather than null. Its ToString gives "",
                // so both cases leave propertyValue empty.
                if (tempValue != null)
                {
                    propertyValue = tempValue.ToString();
                }

                // Hashtable.Add throws ArgumentException if a PROPERTY_TYPE repeats, so each type
                // is expected to appear once in the table.
                bcSettings.policySettingsData.Add(propertyType, propertyValue);
                // whatWeAreGetting starts as null, and concatenating null with a string gives that
                // string. For example, a first row with type X and value 1 makes the text
                // "!@#$X-1" followed by a newline, and each later row is appended after it.
                bcSettings.whatWeAreGetting = bcSettings.whatWeAreGetting + "!@#$" + propertyType + "-" + propertyValue + "\n";

                // The comparisons are ordinal and case-sensitive, and the else-if chain sets at
                // most one property per row. A type that matches none of the six branches is kept
                // only in the hashtable.
                if (BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY.Equals(propertyType))
                {
                    bcSettings.ifPrimaryDisableEnableSecondary = propertyValue;
                }

                else if (BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY.Equals(propertyType))
                {
                    bcSettings.ifPrimaryEnabledDisableSecondary = propertyValue;
                }
                else if (BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN.Equals(propertyType))
                {
                    bcSettings.disableSecondayOnBootupShutdown = propertyValue;
                }
                else if (BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS.Equals(propertyType))
                {
                    bcSettings.ifPrimaryDisableLeaveSecondaryAsIs = propertyValue;
                }
                else if (BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER.Equals(propertyType))
                {
                    bcSettings.releaseIpAddress = propertyValue;
                }
                else if (BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY.Equals(propertyType))
                {
                    bcSettings.makeWirelessPrimary = propertyValue;
                }
            }

            // These four properties are read back from the completed hashtable rather than set
            // inside the loop. If their rule type was missing from the table, they end up null.
            bcSettings.disableAllOtherPrimaryIfAnyFirstIsConnected = bcSettings.GetRuleValueByType(BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED);

            bcSettings.disableAllUSBAdapters = bcSettings.GetRuleValueByType(BCConstants.USB_ADAPTERS_ACTION);


            bcSettings.autoDisableNewAdapters = bcSettings.GetRuleValueByType(BCConstants.AUTO_DISABLE_NEW_ADAPTER);

            bcSettings.enableThirdAdapter = bcSettings.GetRuleValueByType(BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED);

            // Placed after the loop because the reader needs the open connection until its last
            // Read has returned false.
            myUtil.ReleaseDBConnection();

            return bcSettings;
        }
    }
}
