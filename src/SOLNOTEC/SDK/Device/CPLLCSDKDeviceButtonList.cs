using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A device shown as a list of buttons; its settings are its owner's.
    /// </summary>
    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;

        protected CPLLCSDKExtensionUIButtonList _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            Owner = owner;
            Device = device;
            Config = owner.settings;
            _list = newList(item, number);
        }

        public ICPLLCOwner Owner { get; }

        public SOLNOTECListButtonsDevice Device { get; }

        public CPLLCSDKDeviceSettings Config { get; }

        /// <summary>
        /// Builds the UI list of number buttons for item.
        /// </summary>
        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(Owner, item, number);
        }
    }
}
