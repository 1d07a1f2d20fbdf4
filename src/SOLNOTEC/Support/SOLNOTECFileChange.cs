namespace SOLNOTEC.Support
{
	/// <summary>
	/// The kinds of change a file watcher reports.
	/// </summary>
	public enum SOLNOTECFileChange
	{
		Created,
		Deleted,
		Changed,
		Renamed
	}
}
