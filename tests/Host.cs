using System;
using System.Collections.Generic;
using System.IO;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.OnlineWeather;
using Xunit;

// The tests share the debug folder under /user/Data, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnlineWeather.Tests
{
	/// <summary>
	/// Plays the host for one extension, as the example does, and keeps the extension's console
	/// lines.
	/// </summary>
	internal sealed class Host : IDisposable
	{
		public readonly DriverControllerCreationArgs Args = new DriverControllerCreationArgs();
		public readonly Extension Extension;
		public readonly List<string> Lines = new List<string>();

		public Host()
		{
			Extension = new Extension(Args, new DriverImplementationResources());
			Extension.onConsole = line => { lock (Lines) { Lines.Add(line); } };
		}

		public ConfigurationItemErrors Apply(string provider, string zip, string latitude, string longitude) =>
			Args.ConfigurationController.ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Settings",
				new Dictionary<string, DriverEntityValue?>
				{
					{ "provider", new DriverEntityValue(provider) },
					{ "zip", new DriverEntityValue(zip) },
					{ "latitude", new DriverEntityValue(latitude) },
					{ "longitude", new DriverEntityValue(longitude) }
				});

		/// <summary>A property as the host holds it.</summary>
		public object this[string key] => Args.Properties[key].Value;

		public SOLNOTECWeatherDevice Device => (SOLNOTECWeatherDevice)Extension.Device;

		public int Count(string text) { lock (Lines) { return Lines.FindAll(l => l.Contains(text)).Count; } }

		public void Dispose() => Extension.Dispose();

		/// <summary>A file of the project, by its path from the project's root.</summary>
		public static string Repo(string path)
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, path))) { dir = Path.GetDirectoryName(dir); }
			return Path.Combine(dir, path);
		}

		/// <summary>A site of the weather stand-in's data file, by name.</summary>
		public static JObject Site(string name)
		{
			string file = Environment.GetEnvironmentVariable("WEATHER_SITES") ?? Repo("stubs/weather-server/sites.json");
			foreach (JObject site in JObject.Parse(File.ReadAllText(file))["sites"]) { if ((string)site["name"] == name) { return site; } }
			throw new ArgumentException(name);
		}
	}
}
