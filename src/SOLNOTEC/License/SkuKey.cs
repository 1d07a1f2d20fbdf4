namespace SOLNOTEC.License
{
    /// <summary>
    /// One licence entry, as its file name holds it: key~sku[~id[~version[~bundle]]].
    /// </summary>
    public class SkuKey
    {
        public string sku { get; set; } = string.Empty;

        public string key { get; set; } = string.Empty;

        public string id { get; set; } = string.Empty;

        public string version { get; set; } = string.Empty;

        public string bundle { get; set; } = string.Empty;

        /// <summary>
        /// False when the name is not in the entry form; sku then holds the whole name.
        /// </summary>
        public bool isEntry { get; set; }
    }
}
