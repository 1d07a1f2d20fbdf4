/*
 * Drives a weather extension from the command line. One DriverControllerCreationArgs object is
 * shared with the extension, so the configuration controller and the properties that the extension
 * sets on it are what Main applies to and what print reads. The lock keeps two printouts from
 * interleaving, because print runs from Main and from the PropertiesChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.OnlineWeather;

namespace SOLNOTEC.Example
{
	/// <summary>
	/// Plays the host: creates the extension, applies one configuration step from the command line,
	/// prints the field errors or the device as the host holds it, then prints it again on each
	/// update until standard input ends.
	/// </summary>
	public static class Program
	{
		private static readonly object sync = new object();

		public static int Main(string[] args)
		{
			// Exactly four arguments are taken, in the order of the Settings fields below. The
			// exit code is 2 for a usage error, 1 for a rejected configuration and 0 for a normal
			// end.
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: PROVIDER ZIP_OR_TOKEN LATITUDE LONGITUDE");
				return 2;
			}

			DriverControllerCreationArgs host = new DriverControllerCreationArgs();
			// The using block ends the extension's lifetime both when the errors are returned and
			// when input ends.
			using (Extension extension = new Extension(host, new DriverImplementationResources()))
			{
				// Every value goes in as text, for example "51.5" for the latitude. The controller
				// returns null when the step has no field errors.
				ConfigurationItemErrors errors = host.ConfigurationController.ApplyConfiguration(
					DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Settings",
					new Dictionary<string, DriverEntityValue?>
					{
						{ "provider", new DriverEntityValue(args[0]) },
						{ "zip", new DriverEntityValue(args[1]) },
						{ "latitude", new DriverEntityValue(args[2]) },
						{ "longitude", new DriverEntityValue(args[3]) }
					});
				if (errors != null)
				{
					foreach (var error in errors.Errors) { Console.WriteLine($"error {error.Key}: {error.Value}"); }
					return 1;
				}

				// Printing once before subscribing shows the state after configuration, even if no
				// update ever follows.
				print(host);
				host.PropertiesChanged += () => print(host);
				// Blocks until standard input reaches its end; the lines read are discarded.
				while (Console.In.ReadLine() != null) { }
			}
			return 0;
		}

		private static void print(DriverControllerCreationArgs host)
		{
			IReadOnlyDictionary<string, DriverEntityValue> p = host.Properties;
			// A key the host does not hold prints as empty text, so a missing reading leaves a gap
			// instead of throwing.
			string value(string key) => p.TryGetValue(key, out DriverEntityValue v) ? v.ToString() : string.Empty;
			lock (sync)
			{
				Console.WriteLine($"{value("name")} ({value("provider")}) available {value("available")}, updated {value("updated")}");
				Console.WriteLine($"  temperature {value("temperature")} C, humidity {value("humidity")} %, pressure {value("pressure")} hPa, UV {value("uv")}");
				Console.WriteLine($"  wind {value("windSpeed")} m/s, gust {value("windGust")} m/s, from {value("windDirection")} deg; {value("conditions")}");
				foreach (string key in new[] { "forecast", "alerts" })
				{
					// The forecast and alerts values are cast to string arrays and printed one
					// line each; a missing key prints nothing.
					foreach (string line in p.TryGetValue(key, out DriverEntityValue v) ? (string[])v.Value : new string[0]) { Console.WriteLine($"  {key} {line}"); }
				}
			}
		}
	}
}
