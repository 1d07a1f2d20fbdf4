using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Synchronous HTTP client for JSON services: Link sets the base address, getJSON requests a
	/// path under it and keeps the last response in Response.
	/// </summary>
	public class JsonHttpClient : IDisposable
	{
		/// <summary>Name of a link to an https:// address, for console lines.</summary>
		public const string HTTPS = "https";

		public Action<string>? onConsole;
		public Action<string, Exception>? onException;

		private readonly HttpClient client;
		private string name = string.Empty;

		/// <summary>
		/// Last response received; null until one is.
		/// </summary>
		public HttpResponseMessage? Response { get; private set; }

		/// <param name="useCookies">Keep cookies between requests.</param>
		/// <param name="allowAutoRedirect">Follow redirects.</param>
		public JsonHttpClient(bool useCookies, bool allowAutoRedirect)
		{
			client = new HttpClient(new HttpClientHandler { UseCookies = useCookies, AllowAutoRedirect = allowAutoRedirect });
		}

		/// <summary>
		/// A bare host such as "api.example.org" means https://host/; port 0 keeps the scheme's
		/// port.
		/// </summary>
		public void Link(string address, int port, string name)
		{
			this.name = name;
			UriBuilder uri = new UriBuilder(address.Contains("://") ? address : "https://" + address + "/");
			if (port != 0) { uri.Port = port; }
			client.BaseAddress = uri.Uri;
			onConsole?.Invoke($"{nameof(JsonHttpClient)}.{nameof(Link)} {name} {client.BaseAddress}");
		}

		public void AddDefaultHeader(string header, string value)
		{
			client.DefaultRequestHeaders.TryAddWithoutValidation(header, value);
		}

		public void AddAcceptHeader(string mediaType)
		{
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
		}

		/// <summary>
		/// Requests path, trying again up to tries times while the request throws; default(T)
		/// when no response came or its status is not OK.
		/// </summary>
		public T getJSON<T>(string path, int tries)
		{
			Response?.Dispose();
			Response = null;
			for (int attempt = 1; attempt <= Math.Max(tries, 1); attempt++)
			{
				try
				{
					using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, path))
					{
						Response = client.Send(request);
					}
					onConsole?.Invoke($"{nameof(JsonHttpClient)} {name} {path}: {(int)Response.StatusCode} {Response.StatusCode}");
					if (Response.StatusCode != HttpStatusCode.OK) { return default(T); }
					return JsonConvert.DeserializeObject<T>(Response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
				}
				catch (Exception e) { onException?.Invoke($"{nameof(JsonHttpClient)} {name} {path} try {attempt}", e); }
			}
			return default(T);
		}

		public void Dispose()
		{
			client.Dispose();
		}
	}
}
