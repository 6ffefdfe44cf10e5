/*
 * Holds basic details of one network adapter as six settable string properties, each backed by a
 * private field. ToString renders five of those properties as tag-delimited lines, one per field.
 */
using System;
using System.Text;

namespace BridgeCheckerService
{
    /// <summary>
    /// This class stores the Network Adapter's Basic Details
    /// </summary>
    class AdapterInfo
    {
        String displayname;
        String devicename;
        String adapstatus;
        String category;
        String type;
        String deviceID;

        /// <summary>
        /// These are plain pass-through accessors with no validation, so any field may be null or
        /// empty.
        /// </summary>
        public String DeviceID { get => deviceID; set => deviceID = value; }
        public String DisplayName { get => displayname; set => displayname = value; }
        public String DeviceName { get => devicename; set => devicename = value; }
        public String AdapStatus { get => adapstatus; set => adapstatus = value; }
        public String Category { get => category; set => category = value; }
        public String Type { get => type; set => type = value; }

        /// <summary>
        /// Each AppendLine writes one field wrapped in an opening and closing marker and ends with
        /// Environment.NewLine. A null field leaves nothing between its markers. DeviceID is not
        /// included in the output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendLine("&lt;DisplayName&gt;" + displayname + "&lt;/DisplayName&gt;");
            strBuilder.AppendLine("&lt;DeviceName&gt;" + devicename + "&lt;/DeviceName&gt;");
            strBuilder.AppendLine("&lt;Status&gt;" + adapstatus + "&lt;/Status&gt;");
            strBuilder.AppendLine("&lt;Category&gt;" + category + "&lt;/Category&gt;");
            strBuilder.AppendLine("&lt;Type&gt;" + type + "&lt;/Type&gt;");

            return strBuilder.ToString();
        }
    }
}
