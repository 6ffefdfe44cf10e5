/*
 * Holds the shared string names and values used by the adapter code: rule and setting names, the
 * USB adapter action values, the category and type labels for adapters, and license, proxy and
 * logging setting names. All are public static fields rather than constants, so their values are
 * read at run time.
 */
namespace BridgeChecker
{
    public class BCConstants
    {
        public static string RULE_PRIMARY_ENABLE_DISABLE_SECONDARY = "PRIMARY_ENABLE_DISABLE_SECONDARY";
        public static string RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN = "DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN";
        public static string RULE_PRIMARY_DISABLE_ENABLE_SECONDARY = "PRIMARY_DISABLE_ENABLE_SECONDARY";
        public static string RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS = "PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS";
        public static string RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED = "ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED";
        public static string RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER = "RELEASE_IP_ADDRESS";
        public static string USB_ADAPTERS_ACTION = "USB_ADAPTERS_ACTION";
        public static string AUTO_DISABLE_NEW_ADAPTER = "AUTO_DISABLE_NEW_ADAPTER";
        public static string SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED = "DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED";

        public static string USB_ADAPTER_ACTION_DISABLE = "disable";
        public static string USB_ADAPTER_ACTION_WHITELIST = "whitelist";

        public static string USB_PNP_DEVICE_ID_PREFIX = "usb";
        
        /// <summary>
        /// Category labels. "Whitelist" is also written as a literal into AdapterCategory by
        /// BCDBUtils.InsertAllWhitelistAdapters, so the two must keep the same text.
        /// </summary>
        public static string CATEGORY_PRIMARY = "Primary";
        public static string CATEGORY_SECONDARY = "Secondary";
        public static string CATEGORY_THIRD = "Third";
        public static string CATEGORY_WHITELIST = "Whitelist";
        public static string CATEGORY_DISABLE = "Disable";
        
        /// <summary>
        /// Type labels. "Wired" is likewise written as a literal AdapterType by
        /// InsertAllWhitelistAdapters.
        /// </summary>
        public static string TYPE_PHYSICAL = "Physcial";
        public static string TYPE_VIRTUAL = "Virtual";
        public static string TYPE_MOBILE_DATA_CARD = "Mobile Data Card";
        public static string TYPE_WIRED = "Wired";
        public static string TYPE_WIRELESS = "Wireless";
        public static string TYPE_MODEM = "Modem";

        public static string LICENSE_KEY = "LICENSE_KEY";
        public static string LICENSE_KEY_ACTIVATION_RETRY_COUNT = "LICENSE_KEY_ACTIVATION_RETRY_COUNT";
        /// <summary>
        /// Same text as the prop_name literal that BCDBUtils.SaveNetworkProxy writes into
        /// BC_Settings; changing only one of them makes them refer to different rows.
        /// </summary>
        public static string NETWORK_PROXY = "NETWORK_PROXY";

        public static string DEBUG_LOGGING_ENABLED = "DEBUG_LOGGING_ENABLED";
        public static string DISABLE_DEBUG_LOGGING = "DISABLE_DEBUG_LOGGING";
    }
}
