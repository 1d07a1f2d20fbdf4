using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLNOTEC.BaseClass {

  /// <summary>
  /// Holds one air-quality reading; each value pairs with a has-flag, since a zero reading and a
  /// missing reading cannot otherwise be told apart.
  /// </summary>
  public class SOLNOTECAirQuality {
    #region VARIABLES

    // gets/sets
    private bool _hasIndex;
    private long _index;
    private bool _hasVoc;
    private long _voc;
    private bool _hasCarbonDioxide;
    private long _carbonDioxide;
    private bool _hasCarbonMonoxide;
    private long _carbonMonoxide;
    private bool _hasRadon;
    private long _radon;
    private bool _hasPm10;
    private long _pm10;
    private bool _hasPm2p5;
    private long _pm2p5;
    /// <summary>
    /// Both lists start empty rather than null, so isPresent can read Count without a null check
    /// unless a caller assigns null.
    /// </summary>
    private List<string> _supportedWarnings = new List<string>();
    private List<string> _activeWarnings = new List<string>();
    #endregion

    #region PROPERTIES

    // gets/sets
    /// <summary>Gets or sets whether the air quality pack has index data.</summary>
    public bool hasIndex {
      get { return _hasIndex; }
      set { _hasIndex = value; }
    }
    /// <summary>Gets or sets the air quality index.</summary>
    public long index {
      get { return _index; }
      set { _index = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has VOC data.</summary>
    public bool hasVoc {
      get { return _hasVoc; }
      set { _hasVoc = value; }
    }
    /// <summary>Gets or sets the VOC value.</summary>
    public long voc {
      get { return _voc; }
      set { _voc = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has carbon dioxide data.</summary>
    public bool hasCarbonDioxide {
      get { return _hasCarbonDioxide; }
      set { _hasCarbonDioxide = value; }
    }
    /// <summary>Gets or sets the carbon dioxide value.</summary>
    public long carbonDioxide {
      get { return _carbonDioxide; }
      set { _carbonDioxide = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has carbon monoxide data.</summary>
    public bool hasCarbonMonoxide {
      get { return _hasCarbonMonoxide; }
      set { _hasCarbonMonoxide = value; }
    }
    /// <summary>Gets or sets the carbon monoxide value.</summary>
    public long carbonMonoxide {
      get { return _carbonMonoxide; }
      set { _carbonMonoxide = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has radon data.</summary>
    public bool hasRadon {
      get { return _hasRadon; }
      set { _hasRadon = value; }
    }
    /// <summary>Gets or sets the radon value.</summary>
    public long radon {
      get { return _radon; }
      set { _radon = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has PM10 data.</summary>
    public bool hasPm10 {
      get { return _hasPm10; }
      set { _hasPm10 = value; }
    }
    /// <summary>Gets or sets the PM10 value.</summary>
    public long pm10 {
      get { return _pm10; }
      set { _pm10 = value; }
    }
    /// <summary>Gets or sets whether the air quality pack has PM2.5 data.</summary>
    public bool hasPm2p5 {
      get { return _hasPm2p5; }
      set { _hasPm2p5 = value; }
    }
    /// <summary>Gets or sets the PM2.5 value.</summary>
    public long pm2p5 {
      get { return _pm2p5; }
      set { _pm2p5 = value; }
    }
    /// <summary>Gets or sets the supported warnings.</summary>
    public List<string> supportedWarnings {
      get { return _supportedWarnings; }
      set { _supportedWarnings = value; }
    }
    /// <summary>Gets or sets the active warnings.</summary>
    public List<string> activeWarnings {
      get { return _activeWarnings; }
      set { _activeWarnings = value; }
    }
    /// <summary>Is present.</summary>
    public bool isPresent {
      // True when any single metric is flagged or any supported warning exists; a pack with only
      // warnings still counts as present.
      get { return hasIndex || hasVoc || hasCarbonDioxide || hasCarbonMonoxide || hasRadon || hasPm10 || hasPm2p5 || supportedWarnings.Count > 0; }
    }

    #endregion
  }

  // Attributes
  [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Enum | System.AttributeTargets.Field, AllowMultiple = false)]
  public class SOLNOTECApiAttribute : System.Attribute {
    #region VARIABLES

    // gets/sets
    private string _id;
    #endregion

    #region PROPERTIES

    // gets/sets
    /// <summary>Gets the id.</summary>
    public string Id {
      get { return _id; }     
    }
    #endregion

    #region METHODS

    /// <summary>Constructor.</summary>
    /// <param name="id">Id to track.</param>
    public SOLNOTECApiAttribute(string id) {
      // The id is only set at construction, so the attribute stays read-only once applied.
      SetId(id);
    }
    private void SetId(string value) {
      _id = value;
    }
    #endregion
  }

}
