/*
 * Describes one network adapter with five string properties, and ToString renders them as
 * XML-style lines. Unlike the BridgeChecker record, the getters return the fields directly, so
 * unset properties read as null instead of throwing.
 */
using System;
using System.Text;

namespace BridgeCheckerService
{
    class AdapterInfo
    {
        private string displayname;
        public string DisplayName
        {
            get
            {
                return this.displayname;
            }
            set
            {
                this.displayname = value;
            }
        }
        private string devicename;
        public string DeviceName
        {
            get
            {
                return this.devicename;
            }
            set
            {
                this.devicename = value;
            }
        }
        private string adapstatus;
        public string AdapStatus
        {
            get
            {
                return this.adapstatus;
            }
            set
            {
                this.adapstatus = value;
            }
        }
        private string category;
        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }
        private string type;
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
        /// <summary>
        /// Emits DisplayName, DeviceName, Status, Category and Type in that order, one element per
        /// line, and the AdapStatus value appears under the tag Status. A null field concatenates
        /// as empty text, so an unset Category gives &lt;Category&gt;&lt;/Category&gt;. No root
        /// element wraps the five lines.
        /// </summary>
        public override string ToString()
        {
            StringBuilder returnstr = new StringBuilder();
            returnstr.AppendLine("<DisplayName>" + displayname + "</DisplayName>");
            returnstr.AppendLine("<DeviceName>" + devicename + "</DeviceName>");
            returnstr.AppendLine("<Status>" + adapstatus + "</Status>");
            returnstr.AppendLine("<Category>" + category + "</Category>");
            returnstr.AppendLine("<Type>" + type + "</Type>");
            return returnstr.ToString();
        }
    }
}
