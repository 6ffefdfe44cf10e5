using System;
using System.Net.NetworkInformation;

namespace BridgeChecker
{
    /*
     * Class encapsulates all constant values used throught BC.
     */ 
    public class BCConstants
    {
        #region Debug Messages

        /// <summary>
        /// Value a fresh install falls back to before an admin password is stored; it is a plain
        /// string, not a hash.
        /// </summary>
        public static string DEFAULT_PASSWORD = "123";
        #endregion


        #region Adapter connection rules
        //primary, 'x'-secondary
        public static string RULE_PRIMARY_ENABLE_DISABLE_SECONDARY = "PRIMARY_ENABLE_DISABLE_SECONDARY";
        //Cable modem connected on startup or shutdown
        public static string RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN = "DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN";
        //primary x secondary
        public static string RULE_PRIMARY_DISABLE_ENABLE_SECONDARY = "PRIMARY_DISABLE_ENABLE_SECONDARY";
        //primary, x secondary
        public static string RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS = "PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS";
        //x primary, cable, x third
        public static string RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED = "ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED";
        /// <summary>
        /// Setting name stored in BC_Settings, not a rule id; the stored value says whether the IP
        /// is released before an adapter is disabled.
        /// </summary>
        public static string RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER = "RELEASE_IP_ADDRESS";
        public static string MAKE_WIRELESS_ADAPTER_PRIMARY = "MAKE_WIRELESS_ADAPTER_PRIMARY";
        /// <summary>
        /// Setting whose value is one of USB_ADAPTER_ACTION_DISABLE or
        /// USB_ADAPTER_ACTION_WHITELIST.
        /// </summary>
        public static string USB_ADAPTERS_ACTION = "USB_ADAPTERS_ACTION";
        public static string AUTO_DISABLE_NEW_ADAPTER = "AUTO_DISABLE_NEW_ADAPTER";
        /// <summary>
        /// Sub-rule key; its stored text differs from the constant name, so look it up by the
        /// string, not the identifier.
        /// </summary>
        public static string SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED = "DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED";

        #endregion


        #region general constants

        /**
         * For All USB adapters which are not whitelisted.
         */
        public static string USB_ADAPTER_ACTION_DISABLE = "disable";
        /**
         * For USB adapters whitelisted.
         */
        public static string USB_ADAPTER_ACTION_WHITELIST = "whitelist";
        /**
         * Check ig the PnP Device id starts with this string, then this might be a USB adapter
         */
        public static string USB_PNP_DEVICE_ID_PREFIX = "usb";

        /**
         * Use this string to identify if the adapter is DSL Modem
         */
        public static string DSL_SUFFIX = "-Modem";

        /* Define Adapter category constants */
        public static string CATEGORY_PRIMARY = "Primary";
        /// <summary>
        /// Category strings are written into AdapterCategory as-is, so renaming one orphans rows
        /// already in the database.
        /// </summary>
        public static string CATEGORY_SECONDARY = "Secondary";
        public static string CATEGORY_THIRD = "Third";
        /// <summary>
        /// InsertAllWhitelistAdapters writes the literal 'Whitelist' rather than this constant, so
        /// both must stay equal.
        /// </summary>
        public static string CATEGORY_WHITELIST = "Whitelist";
        public static string CATEGORY_DISABLE = "Disable";



        /* Define Adapter Type constants */
        public static string TYPE_PHYSICAL = "Physcial";
        /// <summary>
        /// Type strings are stored verbatim in AdapterType; TYPE_PHYSICAL keeps its existing
        /// spelling because stored rows match on it.
        /// </summary>
        public static string TYPE_VIRTUAL = "Virtual";
        public static string TYPE_MOBILE_DATA_CARD = "Mobile Data Card";
        /// <summary>
        /// InsertAllWhitelistAdapters writes the literal 'Wired', which must keep matching this
        /// value.
        /// </summary>
        public static string TYPE_WIRED = "Wired";
        public static string TYPE_WIRELESS = "Wireless";
        public static string TYPE_MODEM = "Modem";
        #endregion


        #region LexActivator License Code

        /// <summary>
        /// Keys from here down are prop_name values in BC_Settings, read through GetAppSettingsFor.
        /// </summary>
        public static string LICENSE_KEY = "LICENSE_KEY";

        public static string LICENSE_KEY_ACTIVATION_RETRY_COUNT = "LICENSE_KEY_ACTIVATION_RETRY_COUNT";

        public static string ACTIVATE_LICENSE_UPON_LAUNCH = "ACTIVATE_LICENSE_UPON_LAUNCH";

        /// <summary>
        /// SaveNetworkProxy builds its insert with the literal 'NETWORK_PROXY', so this value must
        /// not change on its own.
        /// </summary>
        public static string NETWORK_PROXY = "NETWORK_PROXY";

        public static string DEBUG_LOGGING_ENABLED = "DEBUG_LOGGING_ENABLED";
        public static string DISABLE_DEBUG_LOGGING = "DISABLE_DEBUG_LOGGING";
        #endregion

        /// <summary>
        /// Activation failures that LexLicenseCheck.ActivateProductNew reports as statusCode.
        /// </summary>
        public enum ACTIVATION_CODES
        {
            AP_KeyRegisteredOnAnotherComputer = -100,
            AP_KeyDoesnotExists = -101
        }
    }
}
