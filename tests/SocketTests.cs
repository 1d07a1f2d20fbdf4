using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace OnlineWeather.Tests
{
	public class SocketTests
	{
		/// <summary>
		/// A websocket server on 127.0.0.1 that takes one connection, keeps its X-Test header and
		/// reads one whole message; then it echoes it, or closes with a reason.
		/// </summary>
		private sealed class Server : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly Uri Uri;
			public readonly Task Served;
			public string Header;

			public Server(bool close)
			{
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				int port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				listener.Prefixes.Add($"http://127.0.0.1:{port}/");
				listener.Start();
				Uri = new Uri($"ws://127.0.0.1:{port}/");
				Served = Task.Run(async () =>
				{
					HttpListenerContext context = await listener.GetContextAsync();
					Header = context.Request.Headers["X-Test"];
					WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
					MemoryStream message = new MemoryStream();
					byte[] buffer = new byte[1000];
					WebSocketReceiveResult result;
					do
					{
						result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
						message.Write(buffer, 0, result.Count);
					} while (!result.EndOfMessage);
					if (close) { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); }
					else { await socket.SendAsync(new ArraySegment<byte>(message.ToArray()), WebSocketMessageType.Text, true, CancellationToken.None); }
				});
			}

			public void Dispose() => listener.Close();
		}

		private static ClientSocket Open(Server server)
		{
			ClientSocket socket = new ClientSocket(null);
			socket.OpenConnection(server.Uri, new Dictionary<string, string> { { "X-Test", "hello" } }, 5, CancellationToken.None);
			return socket;
		}

		[Fact]
		public void AMessageComesBackWholeAndHeadersReachTheServer()
		{
			using (Server server = new Server(false))
			using (ClientSocket socket = Open(server))
			{
				Assert.True(socket.isOpen);
				byte[] message = Encoding.UTF8.GetBytes(new string('x', 20000) + "end");
				socket.SendMessage(message, 5, CancellationToken.None);
				MemoryStream received = new MemoryStream();
				Assert.True(socket.ReceiveMessage(received, CancellationToken.None, out string reason));
				Assert.Equal(message, received.ToArray());
				Assert.Null(reason);
				Assert.Equal("hello", server.Header);
				socket.CloseSocket();
			}
		}

		[Fact]
		public void TheServersCloseGivesFalseWithAReason()
		{
			using (Server server = new Server(true))
			using (ClientSocket socket = Open(server))
			{
				socket.SendMessage(Encoding.UTF8.GetBytes("close"), 5, CancellationToken.None);
				Assert.False(socket.ReceiveMessage(new MemoryStream(), CancellationToken.None, out string reason));
				Assert.False(string.IsNullOrEmpty(reason));
				socket.CloseSocket();
				Assert.False(socket.isOpen);
			}
		}
	}
}
