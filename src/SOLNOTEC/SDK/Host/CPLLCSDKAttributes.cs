using System.Collections.Generic;

namespace SOLNOTEC.SDK.Host
{
	/// <summary>
	/// The configuration attributes of an extension, by key, each with its value or else its
	/// default.
	/// </summary>
	public class CPLLCSDKAttributes
	{
		private class Attribute
		{
			public string defaultValue;
			public string value;
		}

		private readonly object sync = new object();
		private readonly Dictionary<string, Attribute> attributes = new Dictionary<string, Attribute>();

		/// <summary>
		/// A choice among options; the label, description and options are for the host's display.
		/// </summary>
		public void addList(string key, string label, string description, string defaultValue, string[] options)
		{
			lock (sync) { attributes[key] = new Attribute { defaultValue = defaultValue }; }
		}

		/// <summary>
		/// A text; the label, description and required flag are for the host's display.
		/// </summary>
		public void addString(string key, string label, string description, string defaultValue, bool required = false)
		{
			lock (sync) { attributes[key] = new Attribute { defaultValue = defaultValue }; }
		}

		/// <summary>
		/// The value, or the default while none is set; null for a key that is not held.
		/// </summary>
		public string getString(string key)
		{
			lock (sync) { return attributes.TryGetValue(key, out Attribute a) ? (a.value ?? a.defaultValue) : null; }
		}

		/// <summary>
		/// False for a key that is not held.
		/// </summary>
		public bool setString(string key, string value)
		{
			lock (sync)
			{
				if (!attributes.TryGetValue(key, out Attribute a)) { return false; }
				a.value = value;
				return true;
			}
		}

		public List<string> keys
		{
			get { lock (sync) { return new List<string>(attributes.Keys); } }
		}
	}
}
