/*
 * Small file-system helpers rooted at a fixed third-party data directory. WriteAtomic writes to a
 * .tmp sibling and then replaces or moves that file into place. SetFlag builds on this to use a
 * file's presence as a boolean, and List hides leftover .tmp files. Each method logs its call
 * through the optional static onConsole.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
	public class SOLNOTECFile
	{
		public static Action<string>? onConsole;
		/// <summary>
		/// checkDirectory creates only this folder and its parent; the logs folder below it is not
		/// created there.
		/// </summary>
		public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
		public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";
		public const string tempExtension = ".tmp";

		public SOLNOTECFile() { }

		public static void checkDirectory()
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(checkDirectory)}");

			// Ensure plugin directory exists
			DirectoryInfo dir = new DirectoryInfo(getSOLNOTECDirectory);
			if (dir.Exists) { return; }

			DirectoryInfo dir3P = new DirectoryInfo("/user/Data/ThirdParty/");
			if (!dir3P.Exists) { dir3P.Create(); }
			if (!dir.Exists) { dir.Create(); }
		}

		public static void EnsureDirectory(string directory)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(EnsureDirectory)} {directory}");
			checkDirectory();
			if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
		}

		/// <summary>
		/// The final file is never left partly written, because the contents land in fileName.tmp
		/// first. If the target vanishes between the Exists check and Replace, the
		/// FileNotFoundException falls through to Move.
		/// </summary>
		public static void WriteAtomic(string directory, string fileName, string contents)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(WriteAtomic)} to '{directory}{fileName}'");

			EnsureDirectory(directory);

			string temp = Path.Combine(directory, fileName + tempExtension);
			string final = Path.Combine(directory, fileName);

			File.WriteAllText(temp, contents);
			if (File.Exists(final))
			{
				try { File.Replace(temp, final, null); return; }
				catch (FileNotFoundException) { }
			}
			File.Move(temp, final);
		}

		public static void Delete(string directory, string fileName)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(Delete)} '{directory}{fileName}'");
			string final = Path.Combine(directory, fileName);
			if (File.Exists(final)) { File.Delete(final); }
		}

		public static bool Exists(string directory, string fileName)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(Exists)} '{directory}{fileName}'");
			string final = Path.Combine(directory, fileName);
			return File.Exists(final);
		}

		/// <summary>
		/// Sets a flag used to indicate the occurance of an operation.
		/// </summary>
		/// <param name="directory">Directory.</param>
		/// <param name="fileName">File.</param>
		/// <param name="on">Desired state when method completes.</param>
		public static void SetFlag(string directory, string fileName, bool on)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(SetFlag)} '{directory}{fileName}' {on}");

			if (on)
			{
				// creating the flag when it already exists shouldn't trigger a watcher.
				if (Exists(directory, fileName)) { return; }

				// The content is just the local creation time; only the file's presence carries
				// meaning.
				WriteAtomic(directory, fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now));
			}
			else
			{
				Delete(directory, fileName);
			}
		}

		public static string[] List(string directory, string filter = "*")
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFile)}.{nameof(List)} '{directory}{filter}'");

			// Returns bare file names in ordinal order, or an empty array when the directory is
			// missing. Names ending in .tmp, in any letter case, are left out.
			if (!Directory.Exists(directory)) { return new string[0]; }

			// order by ordinal
			string[] all = Directory.GetFiles(directory, filter);
			int hits = 0;
			string[] result = new string[all.Length];

			foreach (string entry in all)
			{
				// exclude the .tmp files from the list
				if (!entry.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase))
				{
					result[hits++] = Path.GetFileName(entry);
				}
			}

			Array.Resize(ref result, hits);
			Array.Sort(result, StringComparer.Ordinal);
			return result;
		}
	}
}
