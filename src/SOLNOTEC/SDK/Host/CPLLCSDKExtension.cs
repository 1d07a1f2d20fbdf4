using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Host
{
	/// <summary>
	/// Base of an extension that the host creates: holds its device, settings and configuration
	/// attributes, gathers field errors in eDict, and switches debug logging through the debug
	/// flag files.
	/// </summary>
	public class CPLLCSDKExtension : ICPLLCOwner, IDisposable
	{
		private static readonly Assembly assembly = typeof(CPLLCSDKExtension).Assembly;

		/// <summary>
		/// The product name, from the assembly's metadata.
		/// </summary>
		public static string name => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;

		/// <summary>
		/// The product's address, from the assembly's "url" metadata.
		/// </summary>
		public static string url => assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "url")?.Value ?? string.Empty;

		/// <summary>
		/// Console lines; they go to the debug log while debug logging is on.
		/// </summary>
		public Action<string> onConsole;

		private readonly SOLNOTECDebugSwitch debugSwitch;

		public CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string module)
		{
			creationArgs = args;
			Device = device;
			this.settings = settings;
			onConsole = toLog;

			// On from the start on a development system; the flag files switch it later.
			debugSwitch = new SOLNOTECDebugSwitch(assembly, module, SOLNOTECLicenseFiles.isDevelopment());
			debugSwitch.onConsole = (line) => onConsole?.Invoke(line);
			debugSwitch.onException = onException;
			debugSwitch.onChanged = debuggingChanged;
			debugSwitch.Start();

			userAgent = $"{assembly.GetName().Name}/{debugSwitch.driverVersion} (+{url})";
		}

		public SOLNOTECBaseDevice Device { get; }

		public CPLLCSDKDeviceSettings settings { get; }

		public DriverControllerCreationArgs creationArgs { get; }

		/// <summary>
		/// The configuration attributes that the host shows and the installer fills in.
		/// </summary>
		public CPLLCSDKAttributes nd { get; } = new CPLLCSDKAttributes();

		/// <summary>
		/// Field key to error text for the configuration step being applied.
		/// </summary>
		public Dictionary<string, string> eDict { get; } = new Dictionary<string, string>();

		/// <summary>
		/// True while debug logging is on.
		/// </summary>
		public bool isTesting => debugSwitch.isOn;

		public string userAgent { get; }

		public void onException(string message, Exception e)
		{
			CrestronConsole.PrintLine($"{name} {message}: {e.GetType().Name} {e.Message}");
			onConsole?.Invoke($"{message}: {e}");
		}

		/// <summary>
		/// Stores the step's values into nd; values for keys that nd does not hold are ignored.
		/// </summary>
		protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			foreach (KeyValuePair<string, DriverEntityValue?> kv in values ?? new Dictionary<string, DriverEntityValue?>())
			{
				nd.setString(kv.Key, kv.Value?.ToString() ?? string.Empty);
			}
			return null;
		}

		/// <summary>
		/// The errors gathered in eDict, or null when there are none; eDict is then cleared for the
		/// next step.
		/// </summary>
		protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
		{
			if (eDict.Count == 0) { return null; }
			ConfigurationItemErrors errors = new ConfigurationItemErrors(eDict);
			eDict.Clear();
			return errors;
		}

		protected void RaiseDefinitionChangedEvent()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKExtension)}.{nameof(RaiseDefinitionChangedEvent)}");
			creationArgs.RaiseDefinitionChanged();
		}

		/// <summary>
		/// Called when a configuration step has been applied in full.
		/// </summary>
		protected virtual void onEnd()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKExtension)}.{nameof(onEnd)}");
		}

		public virtual void debuggingChanged(bool on)
		{
		}

		public virtual void onInitialize()
		{
		}

		public virtual void onUpdate()
		{
		}

		public virtual void Dispose()
		{
			debugSwitch.Dispose();
		}

		private void toLog(string line)
		{
			if (debugSwitch?.isOn == true) { debugSwitch.Log(line); }
		}
	}
}
