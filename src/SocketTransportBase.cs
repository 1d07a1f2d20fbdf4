/// <summary>
/// Common base of the websocket transports.
/// </summary>
internal abstract class SocketTransportBase {
}
