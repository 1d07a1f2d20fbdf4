/*
 * Maps the temperature array onto Temperatures, one NumericValue per element; it is null when the
 * key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class TemperatureCollection {
  #region VARIABLES

  // gets/sets
  private List<NumericValue> _temperature;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("temperature")]
  public List<NumericValue> Temperatures { get { return _temperature; } set { _temperature = value; } }
  #endregion
}
