/*
 * A JSON container pairing a meta object with a timeseries array; Newtonsoft.Json fills both by
 * the attribute names and leaves either one null when its key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class ForecastTimeseries {
  #region VARIABLES

  // gets/sets
  private UpdateInfo _meta;
  private List<TimedData> _timeseries;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("meta")]
  public UpdateInfo Meta { get { return _meta; } set { _meta = value; } }
  [JsonProperty("timeseries")]
  public List<TimedData> Timeseries { get { return _timeseries; } set { _timeseries = value; } }
  #endregion
}
