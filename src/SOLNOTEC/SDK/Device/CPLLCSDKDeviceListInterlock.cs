/*
 * Wraps a button-list device so that its list is an interlock list, and passes the current item
 * and mode changes through to that list. Current and setMode cast _list to that type and fall back
 * to empty or to no action when the cast fails.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
            : base(owner, device, item, number)
        {
        }
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"{Device.Name} {item} {number}");
            return new CPLLCSDKExtensionUIListInterlock(Owner, Config.coverType, 100, item, number);
        }
        /// <summary>
        /// Returns an empty string when _list is null, is another list type, or has a null Current.
        /// </summary>
        public String Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? String.Empty;
        public void setMode(string mode)
        {
            // The mode is logged before it is forwarded, so it shows in the log even when no
            // interlock list receives it.
            onConsole?.Invoke($"CPLLCSDKDeviceListInterlock [{Device.Name}].setMode: " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
