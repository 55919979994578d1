// Stand-in for Unity's networking module (UnityEngine.Networking: UnityWebRequest, UnityWebRequestAssetBundle,
// DownloadHandler, DownloadHandlerAssetBundle): plain HTTP over HttpClient for this project's scripts.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class DownloadHandler
	{
		internal byte[] data;
		public string text => data == null ? null : Encoding.UTF8.GetString(data);
	}

	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		internal string source;
		AssetBundle bundle;
		bool made;

		// The bundle is made from the downloaded data once, on the first call (null on failure or
		// when a bundle from the same source is still loaded, as in Unity).
		public static AssetBundle GetContent(UnityWebRequest www)
		{
			var h = www.downloadHandler as DownloadHandlerAssetBundle;
			if (h == null || h.data == null) return null;
			if (!h.made) { h.made = true; h.bundle = AssetBundle.FromJson(h.data, h.source); }
			return h.bundle;
		}
	}

	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		// Copies of downloaded bundles kept per url + hash (Unity's bundle cache, in memory).
		internal static readonly ConcurrentDictionary<string, byte[]> bundleCache = new ConcurrentDictionary<string, byte[]>();

		readonly string url;
		internal string cacheKey;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool networkError, httpError;
		long code;
		string err;

		public DownloadHandler downloadHandler { get; private set; }
		public bool isNetworkError => networkError;
		public bool isHttpError => httpError;
		public long responseCode => Interlocked.Read(ref code);
		public string error => err;

		UnityWebRequest(string uri, DownloadHandler handler) { url = uri; downloadHandler = handler; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

		internal static UnityWebRequest ForBundle(string uri) => new UnityWebRequest(uri, new DownloadHandlerAssetBundle { source = uri });

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			if (cacheKey != null && bundleCache.TryGetValue(cacheKey, out byte[] cached))
			{
				downloadHandler.data = cached;
				op.isDone = true;
				return op;
			}
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage r = await client.GetAsync(url, cancel.Token))
					{
						byte[] body = await r.Content.ReadAsByteArrayAsync(cancel.Token);
						Interlocked.Exchange(ref code, (long)r.StatusCode);
						if ((int)r.StatusCode >= 400)
						{
							err = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
							httpError = true;
						}
						else if (cacheKey != null) bundleCache[cacheKey] = body;
						downloadHandler.data = body;
					}
				}
				catch (Exception e)
				{
					err = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
					networkError = true;
				}
				op.isDone = true;
			});
			return op;
		}

		public void Dispose() => cancel.Cancel();
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri) => UnityWebRequest.ForBundle(uri);

		// With a valid hash a copy already downloaded for that url and hash is used without a download.
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
		{
			UnityWebRequest r = UnityWebRequest.ForBundle(uri);
			if (hash.isValid) r.cacheKey = uri + "#" + hash.ToString();
			return r;
		}
	}
}
