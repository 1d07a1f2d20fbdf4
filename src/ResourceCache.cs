using System.Globalization;

/// <summary>
/// Stands for the program's hidden string table, which is not here: each id reads as its own
/// number in text. Nothing is decoded.
/// </summary>
internal static class ResourceCache {
  #region METHODS

  /// <summary>The string of an id: the id itself, as text.</summary>
  public static string Get(int id) {
    return id.ToString(CultureInfo.InvariantCulture);
  }
  /// <summary>The same lookup under its other name.</summary>
  public static string ov(int id) {
    return Get(id);
  }
  #endregion
}
