using System.Text;

namespace SOLNOTEC.Support
{
	public static class SOLNOTECCopy
	{
		public static string BytesToString(byte[] data)
		{
			if (data == null) { return string.Empty; }
			char[] arr = new char[data.Length];
			// Keeps only the low 8 bits of each char, so this round-trips only for characters 0 to
			// 255.
			for (int i = 0; i < data.Length; i++) { arr[i] = (char)data[i]; }
			return new string(arr);
		}

		public static byte[] StringToBytes(string data)
		{
			if (data == null) { return new byte[0]; }
			byte[] arr = new byte[data.Length];
			for (int i = 0; i < data.Length; i++) { arr[i] = (byte)data[i]; }
			return arr;
		}

		public static string ToBinaryString(string input)
		{
			if (string.IsNullOrEmpty(input)) { return string.Empty; }
			StringBuilder result = new StringBuilder(input.Length);
			for (int i = 0; i < input.Length; i++)
			{
				// Check for the start of a hexadecimal escape sequence
				if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
				{
					// Get the next two characters after "\x"
					int high = HexValue(input[i + 2]);
					int low = HexValue(input[i + 3]);

					// If both are valid hex digits, combine them and append
					if (high >= 0 && low >= 0)
					{
						result.Append((char)((high << 4) | low));
						i += 3; // Skip the next three characters
						continue;
					}
				}

				// If not part of a valid escape sequence, append the original character
				result.Append(input[i]);
			}
			return result.ToString();
		}

		static int HexValue(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1; // Invalid hex character
		}
	}
}
