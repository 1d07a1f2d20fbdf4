namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// How an extension's device is presented to the host: what it is, its UI, and which
    /// choices the installer is prompted for, with their defaults.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        public bool isExtension;
        public string licenseKey = string.Empty;
        public bool isDevice;
        public bool hasActions;
        public bool hasEvents;
        public string ui = string.Empty;
        public string uiTitle = string.Empty;
        public string iconOpen = string.Empty;
        public string iconClose = string.Empty;
        /// <summary>
        /// The kind of cover that an interlocked button list shows.
        /// </summary>
        public string coverType = string.Empty;
        public bool promptScreen;
        public bool promptPin;
        public bool promptTileOnly;
        public bool promptClick;
        public bool promptFields;
        public bool promptAuto;
        public bool promptFeedback;
        public bool promptPolling;
        public bool promptIcons;
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
    }
}
