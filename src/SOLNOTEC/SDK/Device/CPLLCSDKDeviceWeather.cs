using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Shows a weather device to the host: the owner's configuration attributes, and one host
    /// property per reading, which update and updateUI push to the host.
    /// </summary>
    public class CPLLCSDKDeviceWeather : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Adds the owner's configuration attributes.
        /// </summary>
        public Action addAttributes;

        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECWeatherDevice device;
        private Dictionary<string, Func<object>> properties = new Dictionary<string, Func<object>>();
        private bool disposed;

        public CPLLCSDKDeviceWeather(ICPLLCOwner owner, SOLNOTECWeatherDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        /// <summary>
        /// Adds the attributes and hands the host the function that applies its configuration
        /// steps.
        /// </summary>
        public void establishAttributes(Func<DataDrivenConfigurationController.ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(establishAttributes)}");
            addAttributes?.Invoke();
            owner.creationArgs.ConfigurationController = new DataDrivenConfigurationController(apply);
        }

        /// <summary>
        /// One property per reading; forecast days and alerts are lists of text.
        /// </summary>
        public void establishProperties()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(establishProperties)}");
            properties = new Dictionary<string, Func<object>>
            {
                { "name", () => device.Name },
                { "provider", () => device.Manufacturer },
                { "available", () => device.isAvailable },
                { "updated", () => device.updated },
                { "temperature", () => device.temperature },
                { "humidity", () => device.humidity },
                { "pressure", () => device.pressure },
                { "windSpeed", () => device.windSpeed },
                { "windGust", () => device.windGust },
                { "windDirection", () => device.windDirection },
                { "uv", () => device.uv },
                { "conditions", () => device.conditions },
                { "forecast", () => device.forecast.Select(day => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd} {1}, high {2}, low {3}, precipitation {4}%", day.date, day.conditions, day.high, day.low, day.precipChance)).ToArray() },
                { "alerts", () => device.alerts.Select(alert => alert.ToString()).ToArray() }
            };
        }

        /// <summary>
        /// Joins the device to the host, which then holds its properties.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(Link)}");
            updateUI();
        }

        /// <summary>
        /// Reports the attribute values that the last step applied.
        /// </summary>
        public void RetrieveAttributes()
        {
            foreach (string key in owner.nd.keys) { onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(RetrieveAttributes)} {key} '{owner.nd.getString(key)}'"); }
        }

        /// <summary>
        /// A weather device offers no actions.
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(establishActions)}: none");
        }

        /// <summary>
        /// A weather device raises no events.
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(establishEvents)}: none");
        }

        public void handleInitialization()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(handleInitialization)}");
            owner.onInitialize();
        }

        /// <summary>
        /// The device changed; the owner decides how the UI follows.
        /// </summary>
        public void update()
        {
            owner.onUpdate();
        }

        public void updateUIInitialize()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceWeather)}.{nameof(updateUIInitialize)}");
            updateUI();
        }

        /// <summary>
        /// Pushes the device's readings into the host's properties.
        /// </summary>
        public void updateUI()
        {
            if (disposed) { return; }
            Dictionary<string, DriverEntityValue> values;
            // Locking the device keeps a half-copied set of readings from reaching the host.
            lock (device)
            {
                values = properties.ToDictionary(p => p.Key, p => new DriverEntityValue(p.Value()));
            }
            try { owner.creationArgs.PublishProperties(values); }
            catch (Exception e) { onException?.Invoke(nameof(updateUI), e); }
        }

        /// <summary>
        /// Nothing reaches the host after this.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }
    }
}
