// Replaces the SmartFoxServer 2X client API (Sfs2X.Requests): the requests the project sends, each one wire message.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest { }

	public abstract class BaseRequest : IRequest
	{
		internal readonly SFSObject msg = new SFSObject();
		internal BaseRequest(string type) { msg.PutUtfString("t", type); }
	}

	public class LoginRequest : BaseRequest
	{
		public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null) : base("login")
		{
			msg.PutUtfString("user", userName ?? "");
			msg.PutUtfString("pass", password ?? "");
			if (zoneName != null) msg.PutUtfString("zone", zoneName);
			if (parameters != null) msg.PutSFSObject("params", parameters);
		}
	}

	public class LogoutRequest : BaseRequest
	{
		public LogoutRequest() : base("logout") { }
	}

	public class JoinRoomRequest : BaseRequest
	{
		public JoinRoomRequest(object id) : base("join")
		{
			// A Room object passed here is sent as its ToString text under name, unlike the real
			// request, which joins the Room it is given.
			if (id is int i) msg.PutInt("id", i); else msg.PutUtfString("name", id?.ToString());
		}
	}

	public class ExtensionRequest : BaseRequest
	{
		public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null) : base("ext")
		{
			msg.PutUtfString("cmd", extCmd);
			msg.PutSFSObject("params", parameters ?? new SFSObject());
			if (room != null) msg.PutInt("room", room.Id);
		}
	}

	public class PublicMessageRequest : BaseRequest
	{
		public PublicMessageRequest(string message) : base("pub") { msg.PutUtfString("message", message ?? ""); }
	}
}
