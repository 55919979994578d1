// Stand-in for Unity Remote Config (Unity.RemoteConfig: ConfigManager, ConfigResponse, ConfigOrigin, RuntimeConfig):
// the settings are read from a JSON file of key/values, path from UNITY_REMOTE_CONFIG (default ./remote-config.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Unity.RemoteConfig
{
	public enum ConfigOrigin { Default, Cached, Remote }

	public struct ConfigResponse
	{
		public ConfigOrigin requestOrigin;
	}

	public class RuntimeConfig
	{
		internal Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

		public bool HasKey(string key) => values.ContainsKey(key);

		public string GetString(string key, string defaultValue = "")
		{
			if (!values.TryGetValue(key, out JsonElement v)) return defaultValue;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
		}

		public int GetInt(string key, int defaultValue = 0) =>
			int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : defaultValue;

		public float GetFloat(string key, float defaultValue = 0) =>
			float.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : defaultValue;

		public bool GetBool(string key, bool defaultValue = false) =>
			bool.TryParse(GetString(key, null), out bool r) ? r : defaultValue;
	}

	public static class ConfigManager
	{
		public static event Action<ConfigResponse> FetchCompleted;
		public static RuntimeConfig appConfig { get; private set; } = new RuntimeConfig();

		// Reads the settings file and reports the result to every FetchCompleted handler; an exception in
		// one handler is logged and does not reach the caller or the other handlers, as with Unity's callback.
		public static void FetchConfigs<T, T2>(T userAttributes, T2 appAttributes) where T : struct where T2 : struct
		{
			string path = Environment.GetEnvironmentVariable("UNITY_REMOTE_CONFIG");
			if (string.IsNullOrEmpty(path)) path = "remote-config.json";
			var response = new ConfigResponse { requestOrigin = ConfigOrigin.Default };
			if (File.Exists(path))
			{
				var config = new RuntimeConfig();
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
					foreach (JsonProperty p in doc.RootElement.EnumerateObject()) config.values[p.Name] = p.Value.Clone();
				appConfig = config;
				response.requestOrigin = ConfigOrigin.Remote;
			}
			else UnityEngine.Debug.Log("Remote config file not found: " + Path.GetFullPath(path));
			if (FetchCompleted == null) return;
			foreach (Action<ConfigResponse> handler in FetchCompleted.GetInvocationList())
			{
				try { handler(response); }
				catch (Exception e) { UnityEngine.Debug.Log("Exception in FetchCompleted handler: " + e); }
			}
		}
	}
}
