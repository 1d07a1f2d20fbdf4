// Stand-in for the Crestron Home host and its SDK, which are a host program that no registry
// serves. It holds only what the extension calls, plus the one way the example plays the host:
// apply a configuration step, then read back the field errors and the properties that the
// driver publishes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace Crestron.SimplSharp
{
	public static class CrestronConsole
	{
		private static readonly object sync = new object();

		public static void PrintLine(string message)
		{
			lock (sync) { Console.WriteLine(message); }
		}

		/// <summary>
		/// Answers "version" commands with this stand-in's own version; any other command is
		/// unknown and gives false with an empty response.
		/// </summary>
		public static bool SendControlSystemCommand(string command, ref string response)
		{
			response = string.Empty;
			if (!(command ?? string.Empty).Trim().StartsWith("version", StringComparison.OrdinalIgnoreCase)) { return false; }
			Version v = typeof(CrestronConsole).Assembly.GetName().Version;
			response = string.Format(CultureInfo.InvariantCulture, "VERSION:  {0}.{1}.{2}\r\n", v.Major, v.Minor, v.Build);
			return true;
		}
	}

	public static class CrestronEthernetHelper
	{
		public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS }

		/// <summary>
		/// The MAC address of this machine's adapter with that index, counting the adapters that
		/// have one, as "aa:bb:cc:dd:ee:ff".
		/// </summary>
		public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
		{
			byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(n => n.GetPhysicalAddress().GetAddressBytes())
				.Where(b => b.Length == 6)
				.ElementAt(adapter);
			return string.Join(":", mac.Select(b => b.ToString("x2")));
		}
	}
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
	/// <summary>
	/// One value exchanged between host and driver.
	/// </summary>
	public struct DriverEntityValue
	{
		public DriverEntityValue(object value) { Value = value; }

		public object Value { get; }

		public override string ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString() ?? string.Empty;
	}
}

namespace Crestron.DeviceDrivers.EntityModel
{
	/// <summary>
	/// What the host hands a driver when it creates it, and the host's side of that driver
	/// afterwards: the configuration controller that the driver registers and the properties that
	/// it publishes.
	/// </summary>
	public class DriverControllerCreationArgs
	{
		private readonly object sync = new object();
		private readonly Dictionary<string, DriverEntityValue> properties = new Dictionary<string, DriverEntityValue>();

		public DataDrivenConfigurationController ConfigurationController { get; set; }

		/// <summary>Raised after the driver published new property values.</summary>
		public event Action PropertiesChanged;

		/// <summary>Raised when the driver says its definition changed.</summary>
		public event Action DefinitionChanged;

		/// <summary>A copy of the properties as the host holds them now.</summary>
		public IReadOnlyDictionary<string, DriverEntityValue> Properties
		{
			get { lock (sync) { return new Dictionary<string, DriverEntityValue>(properties); } }
		}

		public void PublishProperties(IDictionary<string, DriverEntityValue> values)
		{
			lock (sync)
			{
				foreach (var kv in values) { properties[kv.Key] = kv.Value; }
			}
			PropertiesChanged?.Invoke();
		}

		public void RaiseDefinitionChanged() => DefinitionChanged?.Invoke();
	}
}

namespace Crestron.DeviceDrivers.SDK
{
	/// <summary>
	/// The host's resources for a driver; the extension only hands them on.
	/// </summary>
	public class DriverImplementationResources
	{
	}
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
	/// <summary>
	/// Field key to error text, as a configuration step returns it to the host.
	/// </summary>
	public class ConfigurationItemErrors
	{
		public ConfigurationItemErrors(IDictionary<string, string> errors)
		{
			Errors = new Dictionary<string, string>(errors);
		}

		public IReadOnlyDictionary<string, string> Errors { get; }
	}

	/// <summary>
	/// Hands the host's configuration steps to the driver's apply function.
	/// </summary>
	public class DataDrivenConfigurationController
	{
		public enum ApplyConfigurationAction { Apply }

		private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

		public DataDrivenConfigurationController(Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
		{
			this.apply = apply;
		}

		/// <summary>Null when the step was accepted.</summary>
		public ConfigurationItemErrors ApplyConfiguration(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			return apply(action, stepId, values);
		}
	}
}
