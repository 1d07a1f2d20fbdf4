/*
 * A WebSocket client written directly over TcpClient. OpenConnection dials the host, wraps the
 * stream in TLS when the URI scheme matches a resource string, and runs HandshakeOver, which reads
 * the reply through ReadHttpHeader. Once connected, ReceiveMessage parses frames with ReadExactly,
 * and SendMessage and ping replies build masked frames in SendFrame. The volatile state string
 * holds resource values; isOpen is true only after the handshake succeeds, and close and abort
 * move state on. SendFrame writes under writeLock, so a frame from SendMessage never interleaves
 * with a pong sent from the receive loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

internal sealed class TcpSocket : SocketTransportBase, IDisposable {
  #region VARIABLES

  // state
  private volatile string state = ResourceCache.ov(-179646055);

  // objects
  private readonly Action<string> log;
  /// <summary>
  /// tcpClient and stream are assigned in OpenConnection; stream is either the raw network stream
  /// or an SslStream over it, and all handshake and frame traffic goes through it.
  /// </summary>
  private TcpClient tcpClient;
  private Stream stream;

  // lock
  private readonly object writeLock = new object();

  // RNG
  private readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();
  #endregion

  #region EVENT HANDLERS

  // constructor
  public TcpSocket(Action<string> onLog) {
    log = onLog;
  }
  #endregion

  #region ACTIONS

  /// <summary>Whether the web socket is open</summary>
  public bool isOpen {
    get { return state == ResourceCache.ov(-179658171); }
  }
  /// <summary>State of the web socket</summary>
  public string State {
    get { return state; }
  }
  #endregion

  #region METHODS

  /// <summary>Connects the object.</summary>
  /// <param name="_uri">URI.</param>
  /// <param name="_headers">Headers.</param>
  /// <param name="_timeoutSeconds">Timeout seconds.</param>
  /// <param name="_cancellationToken">Cancellation token.</param>
  public void OpenConnection(Uri _uri, Dictionary<string, string> _headers, int _timeoutSeconds, CancellationToken _cancellationToken) {
    log?.Invoke(String.Format(ResourceCache.ov(-179580283), _uri));
    state = ResourceCache.ov(-179580241);

    bool _isSecure = _uri.Scheme == ResourceCache.ov(-179572984);
    // A URI without an explicit port uses 443 when secure and 80 otherwise; an explicit port is
    // used as given.
    int _port = _uri.IsDefaultPort ? (_isSecure ? 443 : 80) : _uri.Port;
    // While connecting, cancelling the token calls AbortConnection to break any blocked step;
    // disposing the registration stops later cancellations from aborting an established
    // connection.
    using (CancellationTokenRegistration _cancellationReg = _cancellationToken.Register(AbortConnection)) {
      tcpClient = new TcpClient {
        NoDelay = true
      };
      // Wait returns false on timeout and leads to an IOException; a refused connection surfaces
      // from Wait as an AggregateException.
      if (!tcpClient.ConnectAsync(_uri.Host, _port).Wait(TimeSpan.FromSeconds(_timeoutSeconds))) throw new IOException(String.Format(ResourceCache.ov(-179580324), _uri.Host, _port, _timeoutSeconds));
      
      Stream _stream = tcpClient.GetStream();
      // Seconds are converted to milliseconds, for example 10 becomes 10000, and these limits
      // cover the handshake exchange.
      _stream.ReadTimeout = _timeoutSeconds * 1000;
      _stream.WriteTimeout = _timeoutSeconds * 1000;

      if (_isSecure) {
        // Because leaveInnerStreamOpen is false, disposing the SslStream also disposes the network
        // stream; the certificate is accepted only when there are no policy errors.
        var _sslStream = new SslStream(_stream, false, (sender, cert, chain, err) => err == SslPolicyErrors.None);
        // The host name is checked against the certificate; no client certificates are sent and
        // revocation is not checked.
        _sslStream.AuthenticateAsClient(_uri.Host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
        _stream = _sslStream;
      }

      stream = _stream;
      HandshakeOver(_uri, _port, _isSecure, _headers);
      // Once the handshake is done, reads may wait forever for the next frame; the write timeout
      // stays in force.
      stream.ReadTimeout = Timeout.Infinite;
      state = ResourceCache.ov(-179658171);
    }
    // Reports cancellation even when every connect step finished before the token was noticed.
    _cancellationToken.ThrowIfCancellationRequested();
  }
  /// <summary>Performs the opening handshake.</summary>
  private void HandshakeOver(Uri uri, int port, bool isSecure, Dictionary<string, string> headers) {
    log?.Invoke(ResourceCache.ov(-179580309) + uri.PathAndQuery);

    byte[] _key = new byte[16];
    rng.GetBytes(_key);
    string _secKey = Convert.ToBase64String(_key);

    // The port appears in the Host value only when the URI's port is not the default.
    string _hostHeader = uri.IsDefaultPort ? uri.Host : String.Format(ResourceCache.ov(-179637466), uri.Host, port);

    StringBuilder _sb = new StringBuilder();
    _sb.Append(ResourceCache.ov(-179580404) + uri.PathAndQuery + ResourceCache.ov(-179580357));
    // The resource string appended after each header value is also the separator used to split the
    // response at 724.
    _sb.Append(ResourceCache.ov(-179580375) + _hostHeader + ResourceCache.ov(-179696652));
    _sb.Append(ResourceCache.ov(-179579430));
    _sb.Append(ResourceCache.ov(-179579407));
    _sb.Append(ResourceCache.ov(-179579411) + _secKey + ResourceCache.ov(-179696652));
    _sb.Append(ResourceCache.ov(-179579509));
    foreach (KeyValuePair<string, string> _header in headers)
      _sb.Append(_header.Key + ResourceCache.ov(-179647581) + _header.Value + ResourceCache.ov(-179696652));

    // One more terminator after the last custom header ends the request block.
    _sb.Append(ResourceCache.ov(-179696652));

    // ASCII encoding turns any non-ASCII character in a custom header into a question mark.
    byte[] _requestBytes = Encoding.ASCII.GetBytes(_sb.ToString());
    stream.Write(_requestBytes, 0, _requestBytes.Length);
    stream.Flush();

    string _response = ReadHttpHeader();
    string[] _lines = _response.Split(new[] {ResourceCache.ov(-179696652)}, StringSplitOptions.RemoveEmptyEntries);
    string _status = _lines.Length > 0 ? _lines[0] : String.Empty;
    // The first response line must start with one of two resource prefixes; otherwise a
    // WebSocketException ends the connect.
    if (!_status.StartsWith(ResourceCache.ov(-179579479)) && !_status.StartsWith(ResourceCache.ov(-179579556))) throw new WebSocketException(ResourceCache.ov(-179579533) + _status + ResourceCache.ov(-179647456));

    string _acceptHeader = null;
    foreach (string _line in _lines) {
      int _idx = _line.IndexOf(':');
      // The header name is matched case-insensitively and the last match wins; a line whose colon
      // is at index 0 is skipped.
      if (_idx > 0 && _line.Substring(0, _idx).Trim().Equals(ResourceCache.ov(-179579538), StringComparison.OrdinalIgnoreCase)) _acceptHeader = _line.Substring(_idx + 1).Trim();
    }

    using (var _sha1 = SHA1.Create()) {
      string _expectedAccept = Convert.ToBase64String(_sha1.ComputeHash(Encoding.ASCII.GetBytes(_secKey + ResourceCache.ov(-179579643))));
      // The expected value is the base64 SHA-1 of the key joined with a resource string; a missing
      // header leaves null and fails the comparison.
      if (_acceptHeader != _expectedAccept) throw new WebSocketException(ResourceCache.ov(-179579696) + _acceptHeader + ResourceCache.ov(-179579699) + _expectedAccept + ResourceCache.ov(-179647456));
    }
  }
  /// <summary>Reads the HTTP header.</summary>
  private string ReadHttpHeader() {
    log?.Invoke(ResourceCache.ov(-179579678));
    StringBuilder _sb = new StringBuilder();
    // Reading one byte at a time consumes nothing past the header block, so frames that follow
    // stay unread in the stream.
    while (!_sb.ToString().EndsWith(ResourceCache.ov(-179579791))) {
      int _b = stream.ReadByte();
      if (_b < 0) throw new IOException(ResourceCache.ov(-179579772));
      _sb.Append((char)_b);
      // A reply longer than 16384 characters without the terminator is rejected.
      if (_sb.Length > 16384) throw new IOException(ResourceCache.ov(-179579823));
    }
    return _sb.ToString();
  }
  // Client -> server message. Always a single text frame with the
  // masking bit set, as required by RFC 6455.
  /// <summary>Sends the specified object.</summary>
  /// <param name="_data">Data to send.</param>
  /// <param name="_timeoutSeconds">Timeout seconds.</param>
  /// <param name="_cancellationToken">Cancellation token to cancel at any time through threading.</param>
  public void SendMessage(byte[] _data, int _timeoutSeconds, CancellationToken _cancellationToken) {
    log?.Invoke(String.Format(ResourceCache.ov(-179579780), _data.Length));
    if (!isOpen) throw new WebSocketException(ResourceCache.ov(-179579897));
    // Opcode 1 marks a text frame.
    SendFrame(1, _data);
  }
  // Server -> client. Returns false once the close frame is seen.
  /// <summary>Receives the specified object.</summary>
  /// <param name="_ms">Incoming MemoryStream.</param>
  /// <param name="_cancellationToken">Cancellation token to cancel at any time through threading.</param>
  /// <param name="_closeReason">Reason for closing.</param>
  public bool ReceiveMessage(MemoryStream _ms, CancellationToken _cancellationToken, out string _closeReason) {
    log?.Invoke(ResourceCache.ov(-179579850));
    _closeReason = null;

    while (true) {
      // Cancellation is checked only before each frame; a read that is already blocked is not
      // interrupted by the token.
      _cancellationToken.ThrowIfCancellationRequested();

      byte[] _header = ReadExactly(2);
      bool _fin = (_header[0] & 0x80) != 0;
      int _opCode = _header[0] & 0x0F;
      bool _masked = (_header[1] & 0x80) != 0;
      // For example, header bytes 0x81 0x05 mean FIN set, text opcode, unmasked and a 5-byte
      // payload.
      long _len = _header[1] & 0x7F;
      if (_len == 126) {
        byte[] _ext = ReadExactly(2);
        // A 126 marker means the next two bytes hold a big-endian length, so 0x01 0x00 gives 256.
        _len = (_ext[0] << 8) | _ext[1];
      }
      else if (_len == 127) {
        byte[] _ext = ReadExactly(8);
        _len = 0;
        for (int _i = 0; _i < 8; _i++)
          _len = (_len << 8) | _ext[_i];
      }
      // Limits a payload to 67108864 bytes, 64 × 1024 × 1024, which also keeps the int cast at 792
      // in range.
      if (_len > 67108864) throw new IOException(String.Format(ResourceCache.ov(-179578924), _len));

      byte[] _mask = _masked ? ReadExactly(4) : null;
      byte[] _payload = ReadExactly((int) _len);
      if (_mask != null)
        for (int _i = 0; _i < _payload.Length; _i++)
          _payload[_i] ^= _mask[_i % 4];

      switch (_opCode) {
        case 0x0: // Continuation
        case 0x1: // Text
        case 0x2: // Binary
          _ms.Write(_payload, 0, _payload.Length);
          // Fragments accumulate in _ms until a frame with FIN set; pings and pongs between
          // fragments leave _ms untouched.
          if (_fin) return true; // full message collected
          break;
        case 0x8: // Close
          // The close code comes from the first two bytes in big-endian order, and 1005 is used
          // when fewer than two bytes arrive.
          int _code = _payload.Length >= 2 ? (_payload[0] << 8) | _payload[1] : 1005;
          string _reason = _payload.Length > 2 ? Encoding.UTF8.GetString(_payload, 2, _payload.Length - 2) : string.Empty;
          _closeReason = String.Format(ResourceCache.ov(-179580154), _code, _reason);
          // This state value lets CloseConnection pass its check, send a reply close frame and
          // then switch to the end-of-stream value.
          state = ResourceCache.ov(-179578882);
          CloseConnection();
          return false;
        case 0x9: // Ping -> answer with pong
          // A pong echoes the ping payload back.
          SendFrame(0xA, _payload);
          break;
        case 0xA: // Pong
          break;
        default:
          // Any other opcode throws, which ends the receive loop.
          throw new IOException(String.Format(ResourceCache.ov(-179578990), _opCode));
      }
    }
  }
  /// <summary>Reads exactly the given number of bytes.</summary>
  private byte[] ReadExactly(int count) {
    byte[] _buf = new byte[count];
    int _off = 0;
    while (_off < count) {
      // Read may return fewer bytes than asked for, so the loop keeps going until count bytes have
      // arrived.
      int _read = stream.Read(_buf, _off, count - _off);
      if (_read <= 0) {
        // Zero bytes means the peer ended the stream; state takes the same value CloseConnection
        // sets after a received close.
        state = ResourceCache.ov(-179657521);
        throw new IOException(ResourceCache.ov(-179578995));
      }
      _off += _read;
    }
    return _buf;
  }
  private void SendFrame(int opCode, byte[] payload) {
    log?.Invoke(String.Format(ResourceCache.ov(-179579052), opCode, payload.Length));
    byte[] _mask = new byte[4];
    rng.GetBytes(_mask);

    int _len = payload.Length;
    // The header is 2 bytes below 126, 4 bytes up to 65535 and 10 bytes above that.
    int _headerLen = _len < 126 ? 2 : _len <= 65535 ? 4 : 10;
    byte[] _frame = new byte[_headerLen + 4 + _len];
    // FIN is always set, so outgoing messages are never split into fragments.
    _frame[0] = (byte)(0x80 | opCode); // FIN + opcode
    if (_len < 126)
      _frame[1] = (byte)(0x80 | _len);
    else if (_len <= 65535) {
      _frame[1] = 0x80 | 126;
      _frame[2] = (byte)(_len >> 8);
      // A 200-byte payload gives 0x81 0xFE 0x00 0xC8, then the 4 mask bytes, for a 208-byte frame.
      _frame[3] = (byte)_len;
    }
    else {
      _frame[1] = 0x80 | 127;
      for (int _i = 0; _i < 8; _i++)
        _frame[2 + _i] = (byte)((long)_len >> (8 * (7 - _i)));
    }
    Array.Copy(_mask, 0, _frame, _headerLen, 4);
    for (int _i = 0; _i < _len; _i++)
      _frame[_headerLen + 4 + _i] = (byte)(payload[_i] ^ _mask[_i % 4]);

    // Holding the lock keeps each frame's bytes together when SendMessage and a pong reply race.
    lock (writeLock) { stream.Write(_frame, 0, _frame.Length); stream.Flush(); }
  }
  /// <summary>Closes the object.</summary>
  public void CloseConnection() {

    log?.Invoke(ResourceCache.ov(-179579039) + state);

    try {
      // Does nothing unless a stream exists and state is either the open value or the
      // close-received value.
      if (stream == null || (state != ResourceCache.ov(-179658171) && state != ResourceCache.ov(-179578882))) return;
      state = (state == ResourceCache.ov(-179658171) ? ResourceCache.ov(-179579128) : ResourceCache.ov(-179657521));
      // Code 1000 is sent as the bytes 0x03 and 0xE8.
      byte[] _code = { (byte)(1000 >> 8), (byte)(1000 & 0xFF) };
      SendFrame(0x8, _code);
    }
    catch { }
  }
  /// <summary>Aborts the object.</summary>
  public void AbortConnection() {
    log?.Invoke(ResourceCache.ov(-179579080));
    // state changes before disposal so that isOpen turns false at once; each disposal is guarded
    // separately so one failure does not skip the next.
    state = ResourceCache.ov(-179579176);
    try { stream?.Dispose(); } catch { }
    try { tcpClient?.Close(); } catch { }
  }
  /// <summary>Releases all resources used by the current instance.</summary>
  public void Dispose() {
    log?.Invoke(ResourceCache.ov(-179579190));
    // Dispose aborts without sending a close frame, then releases the random number generator.
    AbortConnection();
    try { rng.Dispose(); } catch { }
  }
  #endregion
}
