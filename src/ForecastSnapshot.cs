/*
 * Newtonsoft.Json maps one forecast entry onto these properties by the names in the attributes, so
 * renaming a property is harmless but changing an attribute string breaks the binding. Each
 * reading is a nullable double that stays null when its key is missing or null, while Time is a
 * plain long that falls to 0. Weather holds the nested condition list and is null when absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class ForecastSnapshot {
  #region VARIABLES

  // gets/sets
  private long _dt;
  private double? _temp;
  private double? _pressure;
  private double? _humidity;
  private double? _uvi;
  private double? _wind_speed;
  private double? _wind_gust;
  private double? _wind_deg;
  private List<WeatherCondition> _weather;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("dt")]
  public long Time { get { return _dt; } set { _dt = value; } }
  [JsonProperty("temp")]
  public double? Temperature { get { return _temp; } set { _temp = value; } }
  [JsonProperty("pressure")]
  public double? Pressure { get { return _pressure; } set { _pressure = value; } }
  [JsonProperty("humidity")]
  public double? Humidity { get { return _humidity; } set { _humidity = value; } }
  [JsonProperty("uvi")]
  public double? UvIndex { get { return _uvi; } set { _uvi = value; } }
  [JsonProperty("wind_speed")]
  public double? WindSpeed { get { return _wind_speed; } set { _wind_speed = value; } }
  [JsonProperty("wind_gust")]
  public double? WindGust { get { return _wind_gust; } set { _wind_gust = value; } }
  [JsonProperty("wind_deg")]
  public double? WindDirection { get { return _wind_deg; } set { _wind_deg = value; } }
  [JsonProperty("weather")]
  public List<WeatherCondition> Weather { get { return _weather; } set { _weather = value; } }
  #endregion
}
