using System;

namespace SOLNOTEC.BaseClass {

  /// <summary>
  /// Common state and callbacks for a device link; subclasses set the identity and status fields
  /// through the protected setters.
  /// </summary>
  public class SOLNOTECBaseActions : IDisposable {
    #region VARIABLES

    /// <summary>Polling minimum seconds.</summary>
    public const int pollingMin = 30;

    private bool _isLinked = false;
    private bool _isOnline = false;
    private bool _isCentigrade = false;
    /// <summary>
    /// Identity strings start empty rather than null so consumers can format or compare them
    /// without null checks.
    /// </summary>
    private string _Address = string.Empty;
    private string _MAC = string.Empty;
    private string _Model = string.Empty;
    private string _SerialNumber = string.Empty;
    private string _FirmwareVersion = string.Empty;
    /// <summary>
    /// Defaults to the minimum, so an unconfigured instance polls every 30 seconds.
    /// </summary>
    private int _pollingSeconds = pollingMin;
    #endregion

    #region GETS/SETS

    /// <summary>
    /// Gets or sets the hostname.
    /// </summary>
    /// <value>
    /// The hostname.
    /// </value>
    public virtual string Address {
      get { return _Address; }
      protected set { _Address = value; }
    }
    /// <summary>
    /// Gets or sets the MAC address.
    /// </summary>
    /// <value>
    /// The MAC address.
    /// </value>
    public virtual string MAC {
      get { return _MAC; }
      protected set { _MAC = value; }
    }
    /// <summary>
    /// Gets or sets the model.
    /// </summary>
    /// <value>
    /// The model.
    /// </value>
    public virtual string Model {
      get { return _Model; }
      protected set { _Model = value; }
    }
    /// <summary>
    /// Gets or sets the serial number.
    /// </summary>
    /// <value>
    /// The serial number.
    /// </value>
    public virtual string SerialNumber {
      get { return _SerialNumber; }
      protected set { _SerialNumber = value; }
    }
    /// <summary>
    /// Gets or sets the firmware version.
    /// </summary>
    /// <value>
    /// The firmware version.
    /// </value>
    public virtual string FirmwareVersion {
      get { return _FirmwareVersion; }
      protected set { _FirmwareVersion = value; }
    }
    /// <summary>
    /// Gets or sets if id linked to a IP/host.
    /// </summary>
    /// <value>
    /// <c>true</c> if linked; otherwise, <c>false</c>.
    /// </value>
    public virtual bool isLinked {
      get { return _isLinked; }
      protected set { _isLinked = value; }
    }
    /// <summary>
    /// Gets or sets whether is online.
    /// </summary>
    /// <value>
    /// <c>true</c> if online; otherwise, <c>false</c>.
    /// </value>
    public virtual bool isOnline {
      get { return _isOnline; }
      protected set { _isOnline = value; }
    }
    /// <summary>
    /// Gets or sets whether units are Centigrade.
    /// </summary>
    /// <value>
    /// <c>true</c> if is; otherwise, <c>false</c>.
    /// </value>
    public virtual bool isCentigrade {
      get { return _isCentigrade; }
      protected set { _isCentigrade = value; }
    }
    /// <summary>
    /// Gets or sets the polling seconds.
    /// </summary>
    /// <value>
    /// The polling seconds.
    /// </value>
    public virtual int pollingSeconds {
      get { return _pollingSeconds; }
      // Public and unchecked, unlike the other members; any value including zero or negative is
      // stored as given.
      set { _pollingSeconds = value; }
    }
    #endregion

    #region ACTIONS

    /// <summary>Sends data to the console.</summary>
    public Action<string> onConsole;
    /// <summary>On console with specific error.</summary>
    public Action<string, Exception> onException;

    /// <summary>Process has begun.</summary>
    public Action onBegin;
    /// <summary>Process has ended.</summary>
    public Action onEnd;
    /// <summary>Adds an item.</summary>
    public Action<SOLNOTECBaseDevice> onAdd;
    /// <summary>Updates the data.</summary>
    public Action<SOLNOTECBaseDevice> onUpdate;

    /// <summary>Invalid IP/hostname.</summary>
    public Action onInvalidIP;
    /// <summary>Invalid login.</summary>
    public Action onInvalidLogin;
    /// <summary>General error.</summary>
    public Action<string> onError;
    /// <summary>Invalid token.</summary>
    public Action onInvalidToken;
    /// <summary>Invalid connection.</summary>
    public Action onInvalidConnection;
    #endregion

    #region METHODS

    /// <summary>
    /// Disposes of associated resources.
    /// </summary>
    public virtual void Dispose() {

    }
    #endregion
  }

}
