/*
 * Binds the single symbol_code string from JSON; it stays null when the key is absent.
 */
using Newtonsoft.Json;

internal sealed class SymbolSummary {
  #region VARIABLES

  // gets/sets
  private string _symbol_code;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("symbol_code")]
  public string SymbolCode { get { return _symbol_code; } set { _symbol_code = value; } }
  #endregion
}
