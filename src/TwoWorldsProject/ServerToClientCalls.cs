/*
 * Dispatches server remote calls by matching the command string against fixed names. For each
 * known command it reads the typed fields from the SmartFox ISFSObject and forwards them to
 * ServerDataProcessor or GameData, and unknown commands are ignored. Server positions are
 * two-dimensional: each X/Y pair of doubles is narrowed to float and placed into a float3 as X and
 * Z with height 0, so the server's Y becomes the world Z axis.
 */
using Sfs2X.Entities.Data;
using Unity.Collections;
using Unity.Mathematics;


namespace TwoWorldsProject
{
	public static class ServerToClientCalls
	{
		/// <summary>
		/// The commands are checked in one if-else chain, so at most one branch runs per call.
		/// </summary>
		public static void RPC(string cmd, ISFSObject parameters)
		{
			if (cmd == "RPCStartBullet") {
				byte hostType = parameters.GetByte ("hostType");
				int hostId = parameters.GetInt ("hostId");
				float hostAngle = parameters.GetFloat ("hostAngle");
				int id = parameters.GetInt ("id");
				float speed = parameters.GetFloat ("speed");
				// Byte fields are widened to int, so bulletType keeps a value from 0 to 255.
				int bulletType = parameters.GetByte ("bulletType");
				float delay = parameters.GetFloat ("delay");
				float damageRadius = parameters.GetFloat ("damageRadius");
				// targetY becomes Z: targetX 12.5 and targetY -3 give (12.5, 0, -3).
				float3 target = new float3 ((float)parameters.GetDouble ("targetX"), 0f, (float)parameters.GetDouble ("targetY"));
				ServerDataProcessor.AddBullet (hostType, hostId, hostAngle, id, speed, bulletType, damageRadius, target, delay);
			} else if (cmd == "RPCDestoyBullet") {
				bool useBullet = parameters.GetBool ("useBullet");
				int id = parameters.GetInt ("id");
				int type = parameters.GetByte ("type");
				float3 position = new float3 ((float)parameters.GetDouble ("x"), 0f, (float)parameters.GetDouble ("y"));
				// hitData is passed on to GameData.ComeDamage without parsing.
				ISFSArray hitData = parameters.GetSFSArray ("hitData");
				GameData.ComeDamage (useBullet, id, type, position, hitData);
			} else if (cmd == "RPCKillsMessage") {
				GameData.UpdateKillsNotifications (parameters.GetSFSArray ("killsArray"));
			} else if (cmd == "RPCClientUpdate") {
				int id = parameters.GetInt ("id");
				int life = parameters.GetInt ("life");
				int maxLife = parameters.GetInt ("maxLife");
				float3 location = new float3 ((float)parameters.GetDouble ("locationX"), 0f, (float)parameters.GetDouble ("locationY"));
				float angle = parameters.GetFloat ("angle");
				float moveAngle = parameters.GetFloat ("moveAngle");
				bool isMove = parameters.GetBool ("isMove");
				float speed = parameters.GetFloat ("speed");
				ServerDataProcessor.UpdatePlayerMinimalData (id, life, maxLife, location, angle, moveAngle, isMove, speed);
			} else if (cmd == "RPCMonsterChangeState") {
				int id = parameters.GetInt ("id");
				int life = parameters.GetInt ("life");
				int maxLife = parameters.GetInt ("maxLife");
				int state = parameters.GetByte ("state");
				float speed = parameters.GetFloat ("speed");
				// Subtracts 1 from the wire value, so byte 0 becomes -1 and 1 becomes 0.
				// RPCMonsterStartAtack below passes its targetType on without this shift.
				int targetType = parameters.GetByte ("targetType") - 1;
				int targetId = parameters.GetInt ("targetId");
				float3 targetPosition = new float3 ((float)parameters.GetDouble ("targetPositionX"), 0f, (float)parameters.GetDouble ("targetPositionY"));
				float3 position = new float3 ((float)parameters.GetDouble ("positionX"), 0f, (float)parameters.GetDouble ("positionY"));
				ServerDataProcessor.UpdateMonsterMinimalData (id, life, maxLife, state, targetType, targetId, targetPosition, position, speed);
			} else if (cmd == "RPCTowerResurect") {
				int id = parameters.GetInt ("id");
				int life = parameters.GetInt ("life");
				int maxLife = parameters.GetInt ("maxLife");
			} else if (cmd == "RPCMonsterDead") {
				GameData.MonsterDead (parameters.GetInt ("monsterId"));
			} else if (cmd == "RPCMonsterStartAtack") {
				int monsterId = parameters.GetInt ("monsterId");
				int targetType = parameters.GetByte ("targetType");
				int targetId = parameters.GetInt ("targetId");
				float atackTime = parameters.GetFloat ("atackTime");
				GameData.MonsterStartAtack (monsterId, targetType, targetId, atackTime);
			} else if (cmd == "RPCMap") {
				// Only the number of map points is logged.
				double[] points = parameters.GetDoubleArray ("points");
				UnityEngine.Debug.Log ("Map points: " + points.Length.ToString ());
			} else if (cmd == "RPCChatMessage") {
				string name = parameters.GetUtfString ("sender");
				int senderId = parameters.GetInt ("senderId");
				// Every chat message is delivered as MessageTypes.Public.
				GameData.MessageCome (parameters.GetUtfString ("message"), name, MessageTypes.Public);
			} else if (cmd == "RPCProcessCollect") {
				int id = parameters.GetInt ("id");
				int type = parameters.GetInt ("type");
				double x = parameters.GetDouble ("x");
				double y = parameters.GetDouble ("y");
				float radius = parameters.GetFloat ("radius");
				// x and y stay doubles here and reach GameData.AppearDisappearCollectable without
				// conversion.
				bool emit = parameters.GetBool ("emit");
				GameData.AppearDisappearCollectable (id, type, x, y, radius, emit);
			}
		}
	}
}
