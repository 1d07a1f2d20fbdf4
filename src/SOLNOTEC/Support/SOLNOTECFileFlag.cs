/*
 * Mirrors whether one file exists as isSet and raises onChanged only when that state changes.
 * Start ensures the directory, starts a watcher whose create and delete events feed update, and
 * then reads the real state. When the watcher reports it is lost, the state is read again from
 * disk. After Dispose the flag ignores all further updates.
 */
using System;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Watch a specific file and indicate when it is present or missing.
	/// </summary>
	public class SOLNOTECFileFlag : IDisposable
	{
		public Action<string>? onConsole;
		public Action<string, Exception>? onException;
		public Action<bool>? onChanged;

		/// <summary>
		/// Starts false, so Start raises onChanged(true) if the file already exists and raises
		/// nothing if it is missing.
		/// </summary>
		private bool isSet_;

		private readonly object sync = new object();
		private readonly string directory;
		private readonly string fileName;
		private SOLNOTECFileWatcher? watcher;
		private bool deaf;

		/// <summary>
		/// Creates a flag for the given file; call Start to begin watching it.
		/// </summary>
		/// <param name="directory">Full path to watch.</param>
		/// <param name="fileName">File to watch.</param>
		public SOLNOTECFileFlag(string directory, string fileName)
		{
			this.directory = directory;
			this.fileName = fileName;
		}

		/// <summary>
		/// File exists.
		/// </summary>
		public bool isSet { get => isSet_; }

		private void setIsSet(bool b)
		{
			isSet_ = b;
		}

		public void Dispose()
		{
			onConsole?.Invoke($"{GetType().FullName}.{nameof(Dispose)} '{directory}{fileName}'");
			deaf = true;

			try
			{
				watcher?.Dispose();
				watcher = null;
			}
			catch (Exception e) { onException?.Invoke("SOLNOTECFileFlag", e); }
		}

		public void Start()
		{
			onConsole?.Invoke($"{GetType().FullName}.{nameof(Start)} '{directory}{fileName}'");

			try
			{
				SOLNOTECFile.EnsureDirectory(directory);
				watcher = new SOLNOTECFileWatcher(directory, fileName, false);
				watcher.onConsole = toConsole;
				watcher.onException = toException;
				watcher.onCreated = fileCreated;
				watcher.onDeleted = fileDeleted;
				watcher.onLost = watcherLost;
				watcher.Start();

				// Checked after the watcher starts, so a file that appears in between is still
				// caught by an event.
				update(SOLNOTECFile.Exists(directory, fileName));
			}
			catch (Exception e) { onException?.Invoke("SOLNOTECFileFlag", e); }
		}

		private void update(bool exists)
		{
			onConsole?.Invoke($"{GetType().FullName}.{nameof(update)} '{directory}{fileName}' now {exists}");
			if (deaf) { return; }
			// The compare-and-set is locked so two events reporting the same state produce only
			// one callback. onChanged runs outside the lock, and its exceptions are routed to
			// onException.
			lock (sync)
			{
				if (exists == isSet) { return; }
				setIsSet(exists);
			}

			try { onChanged?.Invoke(exists); }
			catch (Exception e) { onException?.Invoke("SOLNOTECFileFlag.onChanged", e); }
		}

		private void toConsole(string line)
		{
			onConsole?.Invoke(line);
		}

		private void toException(string message, Exception exception)
		{
			onException?.Invoke(message, exception);
		}

		private void fileCreated(SOLNOTECFileEvent obj)
		{
			update(true);
		}

		private void fileDeleted(SOLNOTECFileEvent obj)
		{
			update(false);
		}

		private void watcherLost()
		{
			// Reads the file's presence again rather than relying on the last event received.
			update(SOLNOTECFile.Exists(directory, fileName));
		}
	}
}
