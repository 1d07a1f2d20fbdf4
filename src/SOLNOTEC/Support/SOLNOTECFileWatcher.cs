using System;
using System.IO;
using System.IO.Enumeration;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Watch a folder for one file name and report its creation and deletion; a rename counts as
	/// the deletion of the old name and the creation of the new one.
	/// </summary>
	public class SOLNOTECFileWatcher : IDisposable
	{
		public Action<string>? onConsole;
		public Action<string, Exception>? onException;
		public Action<SOLNOTECFileEvent>? onCreated;
		public Action<SOLNOTECFileEvent>? onDeleted;
		/// <summary>
		/// Watching failed, so changes may have been missed.
		/// </summary>
		public Action? onLost;

		private readonly FileSystemWatcher watcher;
		private readonly string directory;

		/// <param name="directory">Full path to watch.</param>
		/// <param name="fileName">File name or filter to watch.</param>
		/// <param name="subdirectories">Also watch the folders below.</param>
		public SOLNOTECFileWatcher(string directory, string fileName, bool subdirectories)
		{
			this.directory = directory;
			watcher = new FileSystemWatcher(directory, fileName) { IncludeSubdirectories = subdirectories };
			watcher.Created += (o, e) => raise(onCreated, fileEvent(SOLNOTECFileChange.Created, e.FullPath, null));
			watcher.Deleted += (o, e) => raise(onDeleted, fileEvent(SOLNOTECFileChange.Deleted, e.FullPath, null));
			watcher.Renamed += renamed;
			watcher.Error += (o, e) =>
			{
				onException?.Invoke(nameof(SOLNOTECFileWatcher), e.GetException());
				onLost?.Invoke();
			};
		}

		public void Start()
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFileWatcher)}.{nameof(Start)} '{directory}' {watcher.Filter}");
			watcher.EnableRaisingEvents = true;
		}

		public void Dispose()
		{
			watcher.EnableRaisingEvents = false;
			watcher.Dispose();
		}

		private void renamed(object sender, RenamedEventArgs e)
		{
			SOLNOTECFileEvent fe = fileEvent(SOLNOTECFileChange.Renamed, e.FullPath, e.OldFullPath);
			if (matches(e.OldName)) { raise(onDeleted, fe); }
			if (matches(e.Name)) { raise(onCreated, fe); }
		}

		private bool matches(string? name)
		{
			return name != null && FileSystemName.MatchesSimpleExpression(watcher.Filter, Path.GetFileName(name));
		}

		private SOLNOTECFileEvent fileEvent(SOLNOTECFileChange change, string fullPath, string? oldFullPath)
		{
			return new SOLNOTECFileEvent
			{
				change = change,
				fullPath = fullPath,
				relativePath = Path.GetRelativePath(directory, fullPath),
				folder = Path.GetDirectoryName(fullPath),
				name = Path.GetFileName(fullPath),
				isDirectory = Directory.Exists(fullPath),
				oldFullPath = oldFullPath,
				oldRelativePath = oldFullPath == null ? null : Path.GetRelativePath(directory, oldFullPath),
				oldName = oldFullPath == null ? null : Path.GetFileName(oldFullPath)
			};
		}

		private void raise(Action<SOLNOTECFileEvent>? handler, SOLNOTECFileEvent fe)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECFileWatcher)} {fe}");
			try { handler?.Invoke(fe); }
			catch (Exception e) { onException?.Invoke(nameof(SOLNOTECFileWatcher), e); }
		}
	}
}
