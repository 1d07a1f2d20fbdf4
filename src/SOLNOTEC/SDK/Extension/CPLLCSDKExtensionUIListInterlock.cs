namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list of which one mode is chosen at a time.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        protected readonly string coverType;
        protected readonly int range;
        private string current = string.Empty;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int range, string item, int number)
            : base(owner, item, number)
        {
            this.coverType = coverType;
            this.range = range;
        }

        /// <summary>
        /// The chosen mode, or "" while none is chosen.
        /// </summary>
        public string Current => current;

        /// <summary>
        /// Chooses mode in place of the one chosen before.
        /// </summary>
        public void setMode(string mode)
        {
            current = mode ?? string.Empty;
        }
    }
}
