/*
 * Hosts a selectable online weather provider behind one weather device and its driver extension.
 * The constructor builds the device and settings, wires the extension helper and links it. Each
 * configuration apply then runs base parsing, attribute retrieval and doConfigurationChanges,
 * stopping at the first stage that records an error in eDict. doConfigurationChanges validates the
 * coordinates, picks a provider and replaces the live provider driver unless the same settings are
 * already linked. Provider callbacks funnel into ensureAvailable, which copies readings into the
 * shared device under a lock and pushes them to the UI.
 */
using System;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.OnlineWeather
{
	public class Extension : CPLLCSDKExtension
	{
		/// <summary>
		/// Helper that owns attributes, actions, events and UI updates for the device.
		/// </summary>
		private CPLLCSDKDeviceWeather ext;
		/// <summary>
		/// The current provider driver. It is disposed and replaced on every configuration change,
		/// and it may hold an unlinked driver after a failed link.
		/// </summary>
		private SOLNOTECBaseActions weatherDriver;
		/// <summary>
		/// Console setter of the current driver, which debuggingChanged uses to switch the driver's
		/// logging on or off.
		/// </summary>
		private Action<Action<string>> weatherConsole;
		/// <summary>
		/// Provider, zip and coordinates of the last successful link, which doConfigurationChanges
		/// compares against to skip relinking.
		/// </summary>
		private string lastConfiguration = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
		: base(args, resources, prepareSOLNOTECBaseDevice(), prepareCPLLCSDKDeviceSettings(), nameof(Extension))
		{
			try
			{
				onConsole?.Invoke($"{nameof(Extension)} constructed. Testing {isTesting}.");
				// The callbacks are assigned before establishAttributes and Link so they are
				// already in place during those calls.
				ext = new CPLLCSDKDeviceWeather(this, (SOLNOTECWeatherDevice)Device);
				ext.onConsole = toConsole;
				ext.onException = onException;

				ext.addAttributes = addAttributes;
				ext.establishAttributes(ApplyConfigurationItems);
				ext.establishProperties();

				ext.Link();
			}
			catch (Exception e) { onException(nameof(Extension), e); }
		}

		/// <summary>
		/// Order matters: index 0 is the default provider, and indexes 1 to 3 choose the link
		/// method in doConfigurationChanges.
		/// </summary>
		static readonly string[] providerNames = new[] {
			"National Weather Service",
			"OpenWeatherMap",
			"Met Norway",
			"Environment Canada"
		};

		/// <summary>
		/// The base device is always the SOLNOTECWeatherDevice built in prepareSOLNOTECBaseDevice,
		/// so this cast holds.
		/// </summary>
		private SOLNOTECWeatherDevice extDevice()
		{
			return (SOLNOTECWeatherDevice)this.Device;
		}

		public override void Dispose()
		{
			onConsole?.Invoke($"{nameof(Extension)} dispose.");
			// Each disposal is null-conditional, so Dispose still works if the constructor failed
			// before ext or a driver existed.
			weatherDriver?.Dispose();
			ext?.Dispose();
			base.Dispose();
		}

		public override void debuggingChanged(bool on)
		{
			onConsole?.Invoke($"{nameof(Extension)} debugging {on}.");
			// Passing null when debugging is off leaves the driver without a console, so its
			// logging follows the debugging state after link time.
			weatherConsole?.Invoke(on ? toConsole : null);
		}

		// configuration methods
		private static SOLNOTECBaseDevice prepareSOLNOTECBaseDevice()
		{
			// isAvailable starts false and is set from a provider's reading only through
			// ensureAvailable.
			return new SOLNOTECWeatherDevice
			{
				Name = name,
				URL = url,
				Manufacturer = providerNames[0],
				Model = "Online Weather Service",
				isAvailable = false,
				isCelsius = true,
				pressureUnits = "inHg",
				hasTemperature = true,
				hasHumidity = true,
				hasPressure = true,
				hasWind = true,
				hasUV = true,
				hasForecast = true,
				hasAlerts = true
			};
		}

		private static CPLLCSDKDeviceSettings prepareCPLLCSDKDeviceSettings()
		{
			return new CPLLCSDKDeviceSettings
			{
				isExtension = true,
				licenseKey = "YOUR_LICENSE_KEY",
				isDevice = true,
				hasActions = true,
				hasEvents = true,
				ui = name,
				uiTitle = name,
				iconOpen = "snow",
				iconClose = "snow",
				promptScreen = true,
				promptPin = true,
				promptTileOnly = true,
				promptClick = false,
				promptFields = false,
				promptAuto = false,
				promptFeedback = false,
				promptPolling = false,
				promptIcons = false,
				defClick = false,
				defFeedback = false,
				defHome = false,
				defRoom = true,
				defTileOnly = false
			};
		}

		private void addAttributes()
		{
			onConsole?.Invoke("addAttributes");
			// The provider defaults to the first entry of providerNames and is matched back by
			// exact string in doConfigurationChanges.
			nd.addList("provider", "Provider", "Select weather provider service.", providerNames[0], providerNames);
			nd.addString("zip", "Zip Code", "Numeric zip code to find weather. This is only valid for USA weather.", string.Empty);
			nd.addString("latitude", "Latitude", "Your latitude.", string.Empty, true);
			nd.addString("longitude", "Longitude", "Your longitude.", string.Empty, true);
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			try
			{
				onConsole?.Invoke($"{nameof(Extension)}.ApplyConfigurationItems action '{action}' step '{stepId}'.");
				// The MsgDone step returns null at once. For other steps, each later stage runs
				// only while eDict stays empty, so any earlier error stops the rebuild of actions,
				// events and initialization.
				if (stepId == "MsgDone") { return null; }

				base.ApplyConfigurationItems(action, stepId, values);
				if (eDict.Count == 0) { ext.RetrieveAttributes(); }
				if (eDict.Count == 0) { doConfigurationChanges(); }

				if (eDict.Count == 0)
				{
					ext.establishActions();
					ext.establishEvents();
					ext.handleInitialization();
					RaiseDefinitionChangedEvent();
					onEnd();
					onConsole?.Invoke("ApplyConfigurationItems complete. Success.");
				}
			}
			catch (Exception e) { onException("ApplyConfigurationItems", e); }

			return handleApplyConfigurationItemsReturn();
		}

		/// <summary>
		/// A validation failure adds one eDict entry and returns before the running driver is
		/// touched.
		/// </summary>
		private void doConfigurationChanges()
		{
			onConsole?.Invoke("doConfigurationChanges");

			// verify latitude and longitude
			if (!verifyDoubleValueWithinRange("latitude", -90, +90, out double lat))
			{
				eDict.Add("latitude", "Must be a valid number between -90 and +90");
				return;
			}
			if (!verifyDoubleValueWithinRange("longitude", -180, +180, out double lon))
			{
				eDict.Add("longitude", "Must be a valid number between -180 and +180");
				return;
			}

			// get provider
			string provider = providerNames.FirstOrDefault(verifyStringValueMatchesName) ?? providerNames[0];

			// zip
			string zip = (nd.getString("zip") ?? string.Empty).Trim();

			// The zip is part of the key because OpenWeatherMap receives it, so changing any part
			// of the key forces a relink.
			string newConfiguration = $"{provider} {zip} {lat},{lon}";
			// Relinking is skipped only when the key matches and the driver reports itself linked,
			// so a failed or dropped link is retried on the next apply even with unchanged
			// settings.
			if (newConfiguration == lastConfiguration && weatherDriver != null && weatherDriver.isLinked) { return; }

			// The old driver is dropped before the new one links, and the device stays unavailable
			// until the new driver reports.
			weatherDriver?.Dispose();
			weatherDriver = null;
			weatherConsole = null;

			SOLNOTECWeatherDevice device = extDevice();
			device.isAvailable = false;
			device.Manufacturer = provider;

			// Index 1 links OpenWeatherMap with the zip value as its access token. Indexes 2 and 3
			// use only the coordinates. Anything else, including index 0, uses the National
			// Weather Service.
			bool rc = (provider == providerNames[1] ? linkOpenWeatherMap(zip, lat, lon) :
				provider == providerNames[2] ? linkMetNorway(lat, lon) :
				provider == providerNames[3] ? linkEnvironmentCanada(lat, lon) :
				linkNationalWeatherService(lat, lon));

			// lastConfiguration advances only on success, which leaves the next apply free to
			// retry.
			if (rc) { lastConfiguration = newConfiguration; }
		}

		private bool linkEnvironmentCanada(double lat, double lon)
		{
			onConsole?.Invoke($"{nameof(Extension)}.linkEnvironmentCanada lat {lat} lon {lon}");
			// The onError or onLocationNotFound callbacks set this flag. When Link fails with the
			// flag set, a message goes into eDict under latitude and stops the apply; otherwise
			// the failure is only logged.
			bool errorForZip = false;

			SOLNOTECEnvCanada envCanada = new SOLNOTECEnvCanada();
			envCanada.UserAgent = userAgent;
			envCanada.onConsole = isTesting ? toConsole : null;
			envCanada.onException = onException;
			envCanada.onError = (e) => { onConsole?.Invoke(e + "\r"); errorForZip = true; };
			envCanada.onLocationNotFound = () => { errorForZip = true; };
			envCanada.onAdd = ensureAvailable;
			envCanada.onUpdate = ensureAvailable;

			// Assigned before Link so the driver is still disposed on the next change or on
			// Dispose, even if linking fails.
			weatherDriver = envCanada;
			weatherConsole = envCanada.setConsole;
			bool rc = envCanada.Link(lat, lon);
			if (!rc)
			{
				if (errorForZip) { eDict.Add("latitude", "Change latitude and/or longitude or for other locations, please use Météo Media or OpenWeatherMap or NOAA"); }
				else { onConsole?.Invoke($"Local zone not found. Leaving existing driver connected."); }
			}
			return rc;
		}

		/// <summary>
		/// Same flow as linkEnvironmentCanada, run against the National Weather Service driver,
		/// with its own latitude message.
		/// </summary>
		private bool linkNationalWeatherService(double lat, double lon)
		{
			onConsole?.Invoke($"{nameof(Extension)}.linkNationalWeatherService lat {lat} lon {lon}");
			bool errorForZip = false;

			NwsDevice nws = new NwsDevice();
			nws.UserAgent = userAgent;
			nws.onConsole = isTesting ? toConsole : null;
			nws.onException = onException;
			nws.onError = (e) => { onConsole?.Invoke(e + "\r"); errorForZip = true; };
			nws.onLocationNotFound = () => { errorForZip = true; };
			nws.onAdd = ensureAvailable;
			nws.onUpdate = ensureAvailable;

			weatherDriver = nws;
			weatherConsole = nws.setConsole;
			bool rc = nws.Link(lat, lon);
			if (!rc)
			{
				if (errorForZip) { eDict.Add("latitude", "Change latitude and/or longitude or for other locations, please use Météo Media or OpenWeatherMap"); }
				else { onConsole?.Invoke($"Local zone not found. Leaving existing driver connected."); }
			}
			return rc;
		}

		/// <summary>
		/// accessToken carries the zip field's value, so token failures are reported under zip. An
		/// empty value asks for a token, and any other value is called invalid.
		/// </summary>
		private bool linkOpenWeatherMap(string accessToken, double lat, double lon)
		{
			onConsole?.Invoke($"{nameof(Extension)}.linkOpenWeatherMap lat {lat} lon {lon}");
			bool errorForToken = false;

			SOLNOTECOpenWeatherMap openWeatherMap = new SOLNOTECOpenWeatherMap();
			openWeatherMap.onConsole = isTesting ? toConsole : null;
			openWeatherMap.onException = onException;
			openWeatherMap.onError = (e) => { onConsole?.Invoke(e); errorForToken = true; };
			openWeatherMap.onInvalidToken = () => { errorForToken = true; };
			openWeatherMap.onAdd = ensureAvailable;
			openWeatherMap.onUpdate = ensureAvailable;

			weatherDriver = openWeatherMap;
			weatherConsole = openWeatherMap.setConsole;
			bool rc = openWeatherMap.Link(accessToken, lat, lon);
			if (!rc)
			{
				if (errorForToken) { eDict.Add("zip", (accessToken == string.Empty) ? "Enter access token" : "Access token invalid"); }
			}
			return rc;
		}

		private bool linkMetNorway(double lat, double lon)
		{
			// This driver has no error flag: onError only logs, and a failed Link adds nothing to
			// eDict, so the apply still completes.
			onConsole?.Invoke($"{nameof(Extension)}.linkMetNorway lat {lat} lon {lon}");

			CPLLCMETNorway metNorway = new CPLLCMETNorway();
			metNorway.UserAgent = userAgent;
			metNorway.onConsole = isTesting ? toConsole : null;
			metNorway.onException = onException;
			metNorway.onError = toConsole;
			metNorway.onAdd = ensureAvailable;
			metNorway.onUpdate = ensureAvailable;

			weatherDriver = metNorway;
			weatherConsole = metNorway.setConsole;
			bool rc = metNorway.Link(lat, lon);
			if (!rc)
			{
				onConsole?.Invoke($"Failed to link to Met Norway.");
			}
			return rc;
		}

		private bool verifyDoubleValueWithinRange(string key, double min, double max, out double value)
		{
			onConsole?.Invoke($"verifyDoubleValueWithinRange {key}");
			// Returns true only when the trimmed text parses in invariant culture and lies
			// inclusively within the range. For example, '-90' and '45.5' pass, while '45,5', an
			// empty or missing value, and '91' for latitude fail.
			return double.TryParse((nd.getString(key) ?? string.Empty).Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) &&
			value >= min && value <= max;
		}

		private bool verifyStringValueMatchesName(string provider)
		{
			return provider == nd.getString("provider");
		}

		/// <summary>
		/// Runs for the driver's onAdd and onUpdate, and ignores devices that are not weather
		/// devices. The lock stops two copies from interleaving. Forecast and alerts are copied
		/// into new lists so later edits to the driver's lists don't reach the device. ext.update
		/// runs after the lock is released.
		/// </summary>
		private void ensureAvailable(SOLNOTECBaseDevice base_device)
		{
			onConsole?.Invoke($"{nameof(Extension)}.ensureAvailable {base_device}");

			SOLNOTECWeatherDevice other = base_device as SOLNOTECWeatherDevice;
			if (other == null) { return; }

			SOLNOTECWeatherDevice device = extDevice();
			lock (device)
			{
				// A METLocation reading leaves the device name unchanged.
				if (!(other is METLocation)) { device.Name = other.Name; }
				device.hasUV = other.hasUV;
				device.uv = other.uv;
				device.isAvailable = other.isAvailable;
				device.updated = other.updated;
				device.temperature = other.temperature;
				device.humidity = other.humidity;
				device.pressure = other.pressure;
				device.windSpeed = other.windSpeed;
				device.windGust = other.windGust;
				device.windDirection = other.windDirection;
				device.conditions = other.conditions;
				device.forecast = new System.Collections.Generic.List<SOLNOTECWeatherForecast>(other.forecast);
				device.alerts = new System.Collections.Generic.List<SOLNOTECWeatherAlert>(other.alerts);
			}

			ext.update();
		}

		public override void onInitialize()
		{
			onConsole?.Invoke($"{nameof(Extension)} .onInitialize");
			ext.updateUIInitialize();
		}

		public override void onUpdate()
		{
			onConsole?.Invoke($"{nameof(Extension)} .onUpdate");
			ext.updateUI();
		}

		private void toConsole(string line)
		{
			onConsole?.Invoke($"Weather   " + line);
		}
	}
}
