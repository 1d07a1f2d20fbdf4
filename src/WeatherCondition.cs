/*
 * One entry of a weather list, made of three strings bound by the main, description and icon keys;
 * each stays null when its key is missing, and ForecastSnapshot.Weather holds a list of these.
 */
using Newtonsoft.Json;

internal sealed class WeatherCondition {
  #region VARIABLES

  // gets/sets
  private string _main;
  private string _description;
  private string _icon;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("main")]
  public string Main { get { return _main; } set { _main = value; } }
  [JsonProperty("description")]
  public string Description { get { return _description; } set { _description = value; } }
  [JsonProperty("icon")]
  public string Icon { get { return _icon; } set { _icon = value; } }
  #endregion
}
