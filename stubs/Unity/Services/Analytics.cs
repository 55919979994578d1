// Stand-in for Unity Analytics (UnityEngine.Analytics.AnalyticsEvent): each event is written as one log line
// with its name and parameters instead of being sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class AnalyticsEvent
	{
		public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null) => Custom("game_start", eventData);

		public static AnalyticsResult LevelStart(int levelIndex, IDictionary<string, object> eventData = null) =>
			Custom("level_start", new Dictionary<string, object> { { "level_index", levelIndex } }.Concat(eventData ?? new Dictionary<string, object>()).ToDictionary(p => p.Key, p => p.Value));

		public static AnalyticsResult ChatMessageSent(IDictionary<string, object> eventData = null) => Custom("chat_message_sent", eventData);

		public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
		{
			Debug.Log("[Analytics] " + eventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
			return AnalyticsResult.Ok;
		}
	}
}
