/*
 * Binds the coordinates array into a list of doubles in array order; it is null when the key is
 * absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class PointGeometry {
  #region VARIABLES

  // gets/sets
  private List<double> _coordinates;
  #endregion

  #region PROPERTIES

  // gets/sets
  [JsonProperty("coordinates")]
  public List<double> Coordinates { get { return _coordinates; } set { _coordinates = value; } }
  #endregion
}
