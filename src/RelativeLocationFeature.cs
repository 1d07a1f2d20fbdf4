/*
 * Deserializes only the properties object of this JSON feature; Newtonsoft.Json ignores other keys
 * by default.
 */
using Newtonsoft.Json;

internal sealed class RelativeLocationFeature {
  #region VARIABLES

  // gets/sets
  private CityState _properties;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("properties")]
  public CityState Properties { get { return _properties; } set { _properties = value; } }
  #endregion
}
