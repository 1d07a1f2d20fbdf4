using System.Text;

namespace SOLNOTEC.Support
{
	public static class SOLNOTECDump
	{
		/// <summary>
		/// Formats a string's bytes into a hexadecimal string with lines of 20 bytes each.
		/// </summary>
		/// <param name="lead">An optional lead-in string to prefix the formatted output.</param>
		/// <param name="data">The string to convert to hexadecimal.</param>
		/// <returns>A formatted hexadecimal string.</returns>
		public static string Hex(string lead, string data)
		{
			return Hex(lead, SOLNOTECCopy.StringToBytes(data));
		}

		/// <summary>
		/// Formats a byte array into a hexadecimal string with lines of 20 bytes each.
		/// </summary>
		/// <param name="lead">An optional lead-in string to prefix the formatted output.</param>
		/// <param name="data">The byte array to format.</param>
		/// <returns>A formatted hexadecimal string.</returns>
		public static string Hex(string lead, byte[] data)
		{
			if (lead == null) { lead = string.Empty; }
			if (data == null || data.Length == 0) { return lead; }

			// Estimate the total capacity needed: lead + space for each byte and line break
			int totalLines = (data.Length + 20 - 1) / 20; // Calculate total number of lines
			// Three chars per byte covers two hex digits and a separator; two per line covers the
			// "\r\t" break.
			StringBuilder result = new StringBuilder(lead.Length + (data.Length * 3) + totalLines * 2);
			result.Append(lead);

			// Iterate through the data array
			for (int i = 0; i < data.Length; i++)
			{
				// Add space separator between bytes or a newline after every 20th byte
				if (i > 0)
				{
					// Lines are broken with "\r\t" so later lines are indented under the lead.
					if (i % 20 == 0) { result.Append("\r\t"); }
					else { result.Append(' '); }
				}

				// Append the byte as a two-character hexadecimal representation
				result.Append(data[i].ToString("x2"));
			}

			return result.ToString();
		}
	}
}
