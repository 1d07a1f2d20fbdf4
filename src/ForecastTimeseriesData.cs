/*
 * A deserialization target for one timeseries entry: Instant holds the point readings, and three
 * summaries are bound from the next_1_hours, next_6_hours and next_12_hours keys. Any summary
 * absent from the payload stays null, so readers must check each one before use.
 */
using Newtonsoft.Json;

internal sealed class ForecastTimeseriesData {
  #region VARIABLES

  // gets/sets
  private DetailsContainer _instant;
  private ForecastSummary _next_1_hours;
  private ForecastSummary _next_6_hours;
  private ForecastSummary _next_12_hours;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("instant")]
  public DetailsContainer Instant { get { return _instant; } set { _instant = value; } }
  [JsonProperty("next_1_hours")]
  public ForecastSummary Next1Hours { get { return _next_1_hours; } set { _next_1_hours = value; } }
  [JsonProperty("next_6_hours")]
  public ForecastSummary Next6Hours { get { return _next_6_hours; } set { _next_6_hours = value; } }
  [JsonProperty("next_12_hours")]
  public ForecastSummary Next12Hours { get { return _next_12_hours; } set { _next_12_hours = value; } }
  #endregion
}
