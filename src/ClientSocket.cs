/*
 * A blocking WebSocket client built on ClientWebSocket. Each async call is waited on synchronously
 * with a linked token that fires when the caller's token is cancelled or the timeout runs out. One
 * socket and one 8192-byte receive buffer last for the object's lifetime, so OpenConnection must
 * come before any send or receive, and ReceiveMessage calls must not overlap because they share
 * the buffer. Close, abort and dispose log, then swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;

internal sealed class ClientSocket : SocketTransportBase, IDisposable {
  #region VARIABLES

  // objects
  private readonly Action<string> log;
  /// <summary>
  /// A ClientWebSocket can connect only once, so reconnecting needs a new ClientSocket.
  /// </summary>
  private readonly ClientWebSocket socket = new ClientWebSocket();

  // buffers
  private readonly byte[] buffer = new byte[8192];
  #endregion

  #region EVENT HANDLERS

  // constructor
  public ClientSocket(Action<string> onLog) {
    log = onLog;
  }
  #endregion

  #region ACTIONS

  // actions
  /// <summary>Whether current object is open</summary>
  public bool isOpen {
    get { return socket.State == WebSocketState.Open; }
  }
  /// <summary>State of the object</summary>
  public string State {
    get { return socket.State.ToString(); }
  }
  #endregion

  #region METHODS

  /// <summary>Connects the specified object.</summary>
  /// <param name="_uri">URI.</param>
  /// <param name="_headers">Headers.</param>
  /// <param name="_timeoutSeconds">Timeout seconds.</param>
  /// <param name="_cancellationToken">Cancellation token.</param>
  public void OpenConnection(Uri _uri, Dictionary<string, string> _headers, int _timeoutSeconds, CancellationToken _cancellationToken) {
    log?.Invoke(String.Format(ResourceCache.ov(-179580018), _uri));

    // Request headers must be set before ConnectAsync starts; setting them after the socket has
    // started throws.
    foreach (KeyValuePair<string, string> _kvp in _headers)
      socket.Options.SetRequestHeader(_kvp.Key, _kvp.Value);

    using (var _timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken)) {
      // With _timeoutSeconds = 15 the linked token cancels 15 seconds later unless the caller's
      // token cancels first.
      _timeoutCts.CancelAfter(TimeSpan.FromSeconds(_timeoutSeconds));
      // GetAwaiter().GetResult() rethrows the original exception rather than wrapping it in an
      // AggregateException.
      socket.ConnectAsync(_uri, _timeoutCts.Token).GetAwaiter().GetResult();
    }
  }
  /// <summary>Sends the specified object.</summary>
  /// <param name="_data">Data.</param>
  /// <param name="_timeoutSeconds">Timeout seconds.</param>
  /// <param name="_cancellationToken">Cancellation token.</param>
  public void SendMessage(byte[] _data, int _timeoutSeconds, CancellationToken _cancellationToken) {
    log?.Invoke(String.Format(ResourceCache.ov(-179580073), _data.Length));
    using (var _timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken)) {
      _timeoutCts.CancelAfter(TimeSpan.FromSeconds(_timeoutSeconds));
      // The whole array goes out as one complete text message, because endOfMessage is true.
      socket.SendAsync(new ArraySegment<byte>(_data), WebSocketMessageType.Text, true, _timeoutCts.Token).GetAwaiter().GetResult();
    }
  }
  /// <summary>Receives the specified object.</summary>
  /// <param name="_ms">Ms.</param>
  /// <param name="_cancellationToken">Cancellation token.</param>
  /// <param name="_closeReason">Close reason.</param>
  public bool ReceiveMessage(System.IO.MemoryStream _ms, CancellationToken _cancellationToken, out string _closeReason) {
    log?.Invoke(ResourceCache.ov(-179580035));
    _closeReason = null;
    WebSocketReceiveResult _result;
    do {
      // Each read fills at most 8192 bytes, so a 20000-byte message takes three passes of 8192,
      // 8192 and 3616 bytes before EndOfMessage.
      _result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellationToken).GetAwaiter().GetResult();
      // A close frame ends the call with false and a formatted status and description in
      // _closeReason.
      if (_result.MessageType == WebSocketMessageType.Close) {
        _closeReason = String.Format(ResourceCache.ov(-179580154), _result.CloseStatus, _result.CloseStatusDescription);
        return false;
      }
      // Bytes are appended at the stream's current position, and _ms is never reset here.
      _ms.Write(buffer, 0, _result.Count);
    } while (!_result.EndOfMessage);
    return true;
  }
  /// <summary>Closes the object.</summary>
  public void CloseSocket() {
    log?.Invoke(String.Format(ResourceCache.ov(-179580112), socket.State));
    try {
      // A close frame can be sent only from Open or CloseReceived, so any other state returns
      // quietly.
      if (socket.State != WebSocketState.Open && socket.State != WebSocketState.CloseReceived) return;
      // CloseOutputAsync sends the close without waiting for the server's reply, and it is capped
      // at a fixed 2 seconds regardless of any caller token.
      using (var _closeTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(2.0)))
        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, String.Empty, _closeTimeout.Token).GetAwaiter().GetResult();
    }
    catch { }
  }
  /// <summary>Aborts the object.</summary>
  public void AbortSocket() {
    log?.Invoke(ResourceCache.ov(-179580195));
    // Abort cancels pending operations at once and sends no close frame.
    try { socket.Abort(); }
    catch { }
  }
  /// <summary>Releases all resources used by the current instance.</summary>
  public void Dispose() {
    log?.Invoke(ResourceCache.ov(-179580192));
    try { socket.Dispose(); }
    catch { }
  }
  #endregion
}
