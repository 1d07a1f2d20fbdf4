/*
 * Wraps the periods array for Newtonsoft.Json; Periods is null, not empty, when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class PeriodCollection {
  #region VARIABLES

  // gets/sets
  private List<ForecastPeriod> _periods;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("periods")]
  public List<ForecastPeriod> Periods { get { return _periods; } set { _periods = value; } }
  #endregion
}
