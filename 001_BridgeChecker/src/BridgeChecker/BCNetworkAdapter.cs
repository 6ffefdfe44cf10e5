namespace BridgeChecker
{
    /// <summary>
    /// One network adapter as the settings database stores it: in the system adapter list or in
    /// the predefined adapter list. Changes notify the WPF grids that edit it.
    /// </summary>
    public class BCNetworkAdapter : ViewModelBase
    {
        private int id;
        private string adapterName;
        private string adapterCategory;
        private string adapterType;
        private bool isPhysical;
        private int order;
        private string deviceID;
        private bool isChecked;

        public int Id
        {
            get { return id; }
            set { Set(ref id, value); }
        }

        public string AdapterName
        {
            get { return adapterName; }
            set { Set(ref adapterName, value); }
        }

        public string AdapterCategory
        {
            get { return adapterCategory; }
            set { Set(ref adapterCategory, value); }
        }

        public string AdapterType
        {
            get { return adapterType; }
            set { Set(ref adapterType, value); }
        }

        public bool IsPhysical
        {
            get { return isPhysical; }
            set { Set(ref isPhysical, value); }
        }

        public int Order
        {
            get { return order; }
            set { Set(ref order, value); }
        }

        public string DeviceID
        {
            get { return deviceID; }
            set { Set(ref deviceID, value); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        /// <summary>
        /// One line of the predefined adapter export, "name,type,category", the form the importer
        /// reads back.
        /// </summary>
        public override string ToString()
        {
            return AdapterName + "," + AdapterType + "," + AdapterCategory;
        }
    }
}
