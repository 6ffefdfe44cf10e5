/*
 * Holds one adapter or profile record as eight string fields exposed through properties, and
 * ToString renders them as XML-style elements, one per line. No property depends on another, and
 * no call order is needed, except that each property must be set before it is read, because every
 * getter calls ToString on its field. The rendered text has no enclosing root element.
 */
using System.Text;

namespace BridgeChecker
{
    class CommonAdapterInfo
    {
        private string profileid;
        public string Name
        {
            get
            {
                // Calling ToString on the stored string returns the same text, but it throws
                // NullReferenceException while the field is still null, so Name must be assigned
                // before it is read; the same holds for every getter in this class.
                return this.name.ToString();
            }
            set
            {
                this.name = value;
            }
        }
        public string Value
        {
            get
            {
                return this.value.ToString();
            }
            set
            {
                this.value = value;
            }
        }


        public string CommandStatus
        {
            get
            {
                return this.cmdstatus.ToString();
            }
            set
            {
                this.cmdstatus = value;
            }
        }
        public string ProfileId
        {
            get
            {
                return this.profileid.ToString();
            }
            set
            {
                this.profileid = value;
            }
        }
        private string profilekey;
        public string ProfileKey
        {
            get
            {
                return this.profilekey.ToString();
            }
            set
            {
                this.profilekey = value;
            }
        }

        private string systemname;
        public string SystemName
        {
            get
            {
                return this.systemname.ToString();
            }
            set
            {
                this.systemname = value;
            }
        }

        private string systemtype;
        public string SystemType
        {
            get
            {
                return this.systemtype.ToString();
            }
            set
            {
                this.systemtype = value;
            }
        }
        private string macaddress;
        public string MACAddress
        {
            get
            {
                return this.macaddress.ToString();
            }
            set
            {
                this.macaddress = value;
            }
        }

        private string cmdstatus;
        private string name;
        private string value;

        /// <summary>
        /// Reads the fields directly rather than through the getters, so unset fields do not throw
        /// here and appear as empty elements such as &lt;name&gt;&lt;/name&gt;. The order is fixed:
        /// ProfileId, ProfileKey, SystemName, SystemType, MACAddress, status, name, value. For
        /// example, a ProfileId of "7" yields the line &lt;ProfileId&gt;7&lt;/ProfileId&gt;
        /// followed by Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            StringBuilder returnstr = new StringBuilder();
            returnstr.AppendLine("<ProfileId>" + profileid + "</ProfileId>");
            returnstr.AppendLine("<ProfileKey>" + profilekey + "</ProfileKey>");
            returnstr.AppendLine("<SystemName>" + systemname + "</SystemName>");
            returnstr.AppendLine("<SystemType>" + systemtype + "</SystemType>");
            returnstr.AppendLine("<MACAddress>" + macaddress + "</MACAddress>");
            returnstr.AppendLine("<status>" + cmdstatus + "</status>");
            returnstr.AppendLine("<name>" + name + "</name>");
            returnstr.AppendLine("<value>" + value + "</value>");
            return returnstr.ToString();
        }
    }
}
