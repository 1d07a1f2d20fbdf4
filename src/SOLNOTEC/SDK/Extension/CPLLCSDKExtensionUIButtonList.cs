namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The UI's list of number buttons for item.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly string item;
        protected readonly int number;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
        {
            this.owner = owner;
            this.item = item;
            this.number = number;
        }
    }
}
