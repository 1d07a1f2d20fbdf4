/*
 * Holds point readings bound by Newtonsoft.Json from snake_case keys into nullable doubles, so a
 * missing key stays null rather than 0 and a real zero reading stays distinct from no reading.
 */
using Newtonsoft.Json;

internal sealed class MeteorologicalMetrics {
  #region VARIABLES

  // gets/sets
  private double? _air_temperature;
  private double? _relative_humidity;
  private double? _air_pressure_at_sea_level;
  private double? _wind_speed;
  private double? _wind_speed_of_gust;
  private double? _wind_from_direction;
  private double? _ultraviolet_index_clear_sky;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("air_temperature")]
  public double? AirTemperature { get { return _air_temperature; } set { _air_temperature = value; } }
  [JsonProperty("relative_humidity")]
  public double? RelativeHumidity { get { return _relative_humidity; } set { _relative_humidity = value; } }
  /// <summary>
  /// The attribute string air_pressure_at_sea_level, not the property name, decides what is bound
  /// here.
  /// </summary>
  [JsonProperty("air_pressure_at_sea_level")]
  public double? SeaLevelPressure { get { return _air_pressure_at_sea_level; } set { _air_pressure_at_sea_level = value; } }
  [JsonProperty("wind_speed")]
  public double? WindSpeed { get { return _wind_speed; } set { _wind_speed = value; } }
  [JsonProperty("wind_speed_of_gust")]
  public double? WindGust { get { return _wind_speed_of_gust; } set { _wind_speed_of_gust = value; } }
  [JsonProperty("wind_from_direction")]
  public double? WindFromDirection { get { return _wind_from_direction; } set { _wind_from_direction = value; } }
  /// <summary>
  /// Filled only from the clear-sky key; it is null when that key is absent.
  /// </summary>
  [JsonProperty("ultraviolet_index_clear_sky")]
  public double? UltravioletIndexClearSky { get { return _ultraviolet_index_clear_sky; } set { _ultraviolet_index_clear_sky = value; } }
  #endregion
}
