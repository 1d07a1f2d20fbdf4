/*
 * Holds the details of one file-system change so it can be handled away from the watcher's
 * callback. ToString includes the old path only for renames.
 */
namespace SOLNOTEC.Support
{
	/// <summary>
	/// Filewatcher event object for processing in main thread.
	/// </summary>
	public class SOLNOTECFileEvent
	{
		private SOLNOTECFileChange fchange;
		private string? dfullPath;
		private string? drelativePath;
		private string? dfolder;
		private string? dname;
		private bool disFolder;
		private string? dOldfullPath;
		private string? dOldrelativePath;
		private string? dOldname;

		public SOLNOTECFileEvent() { }

		public SOLNOTECFileChange change { get => fchange; set => fchange = value; }
		public string? fullPath { get => dfullPath; set => dfullPath = value; }
		public string? relativePath { get => drelativePath; set => drelativePath = value; }
		public string? folder { get => dfolder; set => dfolder = value; }
		public string? name { get => dname; set => dname = value; }
		public bool isDirectory { get => disFolder; set => disFolder = value; }
		public string? oldFullPath { get => dOldfullPath; set => dOldfullPath = value; }
		public string? oldRelativePath { get => dOldrelativePath; set => dOldrelativePath = value; }
		public string? oldName { get => dOldname; set => dOldname = value; }

		public override string ToString()
		{
			// A rename prints 'Renamed - old to new' using relative paths, and any other change
			// prints the change followed by the relative path.
			return !fchange.Equals(SOLNOTECFileChange.Renamed)
			? string.Format("{0} - {1}", change, relativePath)
			: string.Format("{0} - {1} to {2}", change, oldRelativePath, relativePath);
		}
	}
}
