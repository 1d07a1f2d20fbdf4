using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What an extension gives the devices it owns.
    /// </summary>
    public interface ICPLLCOwner
    {
        CPLLCSDKDeviceSettings settings { get; }

        CPLLCSDKAttributes nd { get; }

        DriverControllerCreationArgs creationArgs { get; }

        void onInitialize();

        void onUpdate();
    }
}
