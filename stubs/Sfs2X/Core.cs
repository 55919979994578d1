// Replaces the SmartFoxServer 2X client API (Sfs2X.Core): events and their names.
using System.Collections.Generic;

namespace Sfs2X.Core
{
	/// <summary>
	/// Events carry a name in Type and their arguments in Params, which a null argument dictionary
	/// turns into an empty one, so Params is never null; SFSEvent adds the event name strings.
	/// </summary>
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public BaseEvent(string type, IDictionary<string, object> args) { Type = type; Params = args ?? new Dictionary<string, object>(); }
		public string Type { get; }
		public IDictionary<string, object> Params { get; }
		public override string ToString() { return Type; }
	}

	public class SFSEvent : BaseEvent
	{
		public SFSEvent(string type, IDictionary<string, object> args) : base(type, args) { }
		public static readonly string CONNECTION = "connection";
		public static readonly string CONNECTION_LOST = "connectionLost";
		public static readonly string LOGIN = "login";
		public static readonly string LOGIN_ERROR = "loginError";
		public static readonly string LOGOUT = "logout";
		public static readonly string PING_PONG = "pingPong";
		public static readonly string ROOM_JOIN = "roomJoin";
		public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
		public static readonly string USER_EXIT_ROOM = "userExitRoom";
		public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";
		public static readonly string MMOITEM_VARIABLES_UPDATE = "mmoItemVariablesUpdate";
		public static readonly string PROXIMITY_LIST_UPDATE = "proximityListUpdate";
		public static readonly string EXTENSION_RESPONSE = "extensionResponse";
		public static readonly string ADMIN_MESSAGE = "adminMessage";
		public static readonly string MODERATOR_MESSAGE = "moderatorMessage";
		public static readonly string PRIVATE_MESSAGE = "privateMessage";
		public static readonly string PUBLIC_MESSAGE = "publicMessage";
	}
}
