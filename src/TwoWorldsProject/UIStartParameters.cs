/*
 * Shows the stats of two units in text fields by filling placeholders in each field's original
 * text with coloured values. Start builds default values and colour signs from inspector fields
 * and saves both templates. It renders the defaults, then subscribes to the remote config fetch
 * and starts it. On a remote response, ApplyRemoteSettings re-renders each unit from its config
 * string and sets the model names. It also rebuilds the shared RemoteParameters table and pushes
 * its network values into NetworkController. SetParameters always starts from the saved template,
 * so repeated calls replace earlier values instead of stacking on them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.RemoteConfig;

namespace TwoWorldsProject {
	public partial class UIStartParameters : MonoBehaviour {
		public Text u0Parameters;
		public Text u1Parameters;
		public Text u0ModelName;
		public Text u1ModelName;
		public Color redColor;
		public Color greenColor;
		public Color whiteColor;
		public string unit0Key;
		public string unit1Key;
		public string unit0ModelKey;
		public string unit1ModelKey;
		//data
		public string speedFix;
		public string lifeFix;
		public string sizeFix;
		public string collDawnFix;
		public string distanceFix;
		public string damageFix;
		//unit 0
		public string u0SpeedName;
		public string u0LifeName;
		public string u0SizeName;
		public string u0CDName;
		public string u0DistanceName;
		public string u0DamageName;
		public float u0DefaultSpeed;
		public int u0DefaultLife;
		public float u0DefaultSize;
		public float u0DefaultCollDawn;
		public float u0DefaultDistance;
		public int u0DefaultDamage;
		//unit 1
		public string u1SpeedName;
		public string u1LifeName;
		public string u1SizeName;
		public string u1CDName;
		public string u1DistanceName;
		public string u1DamageName;
		public float u1DefaultSpeed;
		public int u1DefaultLife;
		public float u1DefaultSize;
		public float u1DefaultCollDawn;
		public float u1DefaultDistance;
		public int u1DefaultDamage;
		//colors
		private Dictionary<string, int> u0Colors;
		private Dictionary<string, int> u1Colors;
		/// <summary>
		/// Templates captured in Start before any replacement. SetParameters reads only these, so a
		/// placeholder name must still appear in them to be filled.
		/// </summary>
		private string originalU0String;
		private string originalU1String;


		//MONOBEHAVIOUR FUNCTIONS

		private void Start() {
			// Keys are the inspector stat names, so two equal names make the initializer's Add
			// throw at Start. Numbers use the current culture's ToString.
			Dictionary<string, string> u0Default = new Dictionary<string, string>() {
				{u0SpeedName, u0DefaultSpeed.ToString()},
				{u0LifeName, u0DefaultLife.ToString()},
				{u0SizeName, u0DefaultSize.ToString()},
				{u0CDName, u0DefaultCollDawn.ToString()},
				{u0DistanceName, u0DefaultDistance.ToString()},
				{u0DamageName, u0DefaultDamage.ToString()}
			};
			// Unit 0 shows speed, size and cooldown green and life and damage red. Unit 1's map
			// mirrors these signs, and distance stays white for both.
			u0Colors = new Dictionary<string, int>() {
				{u0SpeedName, 1},
				{u0LifeName, -1},
				{u0SizeName, 1},
				{u0CDName, 1},
				{u0DistanceName, 0},
				{u0DamageName, -1}
			};
			Dictionary<string, string> u1Default = new Dictionary<string, string>() {
				{u1SpeedName, u1DefaultSpeed.ToString()},
				{u1LifeName, u1DefaultLife.ToString()},
				{u1SizeName, u1DefaultSize.ToString()},
				{u1CDName, u1DefaultCollDawn.ToString()},
				{u1DistanceName, u1DefaultDistance.ToString()},
				{u1DamageName, u1DefaultDamage.ToString()}
			};
			u1Colors = new Dictionary<string, int>() {
				{u1SpeedName, -1},
				{u1LifeName, 1},
				{u1SizeName, -1},
				{u1CDName, -1},
				{u1DistanceName, 0},
				{u1DamageName, 1}
			};

			// This must precede the first SetParameters call, or the filled text would be saved as
			// the template and its placeholders lost.
			originalU0String = u0Parameters.text;
			originalU1String = u1Parameters.text;

			// These calls render the inspector defaults, and they stay visible if no remote
			// response arrives.
			SetParameters(0, u0Default, u0Colors);
			SetParameters(1, u1Default, u1Colors);
			// The handler is attached before the fetch starts so the response is not missed.
			ConfigManager.FetchCompleted += ApplyRemoteSettings;
			ConfigManager.FetchConfigs<userAttributes, appAttributes>(default(userAttributes), default(appAttributes));
			AnalyticsController.GameStart();
		}


		//CUSTOM FUNCTIONS

		void ApplyRemoteSettings(ConfigResponse configResponse) {
			// Responses from any origin other than Remote are ignored, leaving the defaults and
			// any earlier remote values in place.
			if(configResponse.requestOrigin == ConfigOrigin.Remote) {
				if(ConfigManager.appConfig.HasKey(unit0Key)) {
					string unit0APIString = ConfigManager.appConfig.GetString(unit0Key, "");
					// The remote string replaces the whole value set. Because rendering restarts
					// from the template, a stat missing from the string shows its raw placeholder
					// name, not its default.
					SetParameters(0, RecognizeUnitString(unit0APIString), u0Colors);
				}
				if(ConfigManager.appConfig.HasKey(unit1Key)) {
					string unit1APIString = ConfigManager.appConfig.GetString(unit1Key, "");
					SetParameters(1, RecognizeUnitString(unit1APIString), u1Colors);
				}
				// Model name fields are optional and skipped when unassigned.
				if(ConfigManager.appConfig.HasKey(unit0ModelKey) && u0ModelName != null) {
					u0ModelName.text = ConfigManager.appConfig.GetString(unit0ModelKey, "");
				}
				if(ConfigManager.appConfig.HasKey(unit1ModelKey) && u1ModelName != null) {
					u1ModelName.text = ConfigManager.appConfig.GetString(unit1ModelKey, "");
				}

				// The shared table is cleared first so a second remote response does not hit Add
				// on existing keys. A key absent from the config is also absent from the table
				// afterwards.
				RemoteParameters.parameters.Clear();
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameUnitShadows)) {
					// Each key is read with a fixed type. Shadows and the secure flags are bool,
					// minimap size and ports are int, paths and the IP request are string, the
					// parent offsets are Vector3 and the rest are float.
					RemoteParameters.parameters.Add(RemoteParameters.NameUnitShadows, new RemoteParameter(ConfigManager.appConfig.GetBool(RemoteParameters.NameUnitShadows)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameFlash0Scale)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameFlash0Scale, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameFlash0Scale)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameFlash1Scale)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameFlash1Scale, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameFlash1Scale)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameRocketPathWidth)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameRocketPathWidth, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameRocketPathWidth)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameCameraHight)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameCameraHight, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameCameraHight)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameGroundForce)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameGroundForce, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameGroundForce)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameLineBulletDistance)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameLineBulletDistance, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameLineBulletDistance)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameRocketBulletRadius)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameRocketBulletRadius, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameRocketBulletRadius)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameRocketBulletDistance)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameRocketBulletDistance, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameRocketBulletDistance)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameRocketBulletSpeed)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameRocketBulletSpeed, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameRocketBulletSpeed)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameRocketBulletStartHeight)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameRocketBulletStartHeight, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameRocketBulletStartHeight)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameExplosionHeightShift)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameExplosionHeightShift, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameExplosionHeightShift)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameVerticalBulletSpeed)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameVerticalBulletSpeed, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameVerticalBulletSpeed)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameMonsterDeleteDelayTime)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameMonsterDeleteDelayTime, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameMonsterDeleteDelayTime)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameMonsterAtackSpeedCoefficient)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameMonsterAtackSpeedCoefficient, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameMonsterAtackSpeedCoefficient)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameItemRadiusIncrease)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameItemRadiusIncrease, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameItemRadiusIncrease)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameFlash0Parent)) {
					// Parent offsets are stored in the config as strings and converted by
					// OWEHelpers.StringToVector3 before storing.
					RemoteParameters.parameters.Add(RemoteParameters.NameFlash0Parent, new RemoteParameter(OWEHelpers.StringToVector3(ConfigManager.appConfig.GetString(RemoteParameters.NameFlash0Parent))));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameFlash1Parent)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameFlash1Parent, new RemoteParameter(OWEHelpers.StringToVector3(ConfigManager.appConfig.GetString(RemoteParameters.NameFlash1Parent))));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameBullet0Parent)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameBullet0Parent, new RemoteParameter(OWEHelpers.StringToVector3(ConfigManager.appConfig.GetString(RemoteParameters.NameBullet0Parent))));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameBullet1Parent)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameBullet1Parent, new RemoteParameter(OWEHelpers.StringToVector3(ConfigManager.appConfig.GetString(RemoteParameters.NameBullet1Parent))));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameMinimapSize)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameMinimapSize, new RemoteParameter(ConfigManager.appConfig.GetInt(RemoteParameters.NameMinimapSize)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameAssetPathStandalone)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameAssetPathStandalone, new RemoteParameter(ConfigManager.appConfig.GetString(RemoteParameters.NameAssetPathStandalone)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameAssetPathWebgl)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameAssetPathWebgl, new RemoteParameter(ConfigManager.appConfig.GetString(RemoteParameters.NameAssetPathWebgl)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameIPRequest)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameIPRequest, new RemoteParameter(ConfigManager.appConfig.GetString(RemoteParameters.NameIPRequest)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameTCPPort)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameTCPPort, new RemoteParameter(ConfigManager.appConfig.GetInt(RemoteParameters.NameTCPPort)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameBlueboxPort)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameBlueboxPort, new RemoteParameter(ConfigManager.appConfig.GetInt(RemoteParameters.NameBlueboxPort)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameWSPort)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameWSPort, new RemoteParameter(ConfigManager.appConfig.GetInt(RemoteParameters.NameWSPort)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameWSSPort)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameWSSPort, new RemoteParameter(ConfigManager.appConfig.GetInt(RemoteParameters.NameWSSPort)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameSecureWs)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameSecureWs, new RemoteParameter(ConfigManager.appConfig.GetBool(RemoteParameters.NameSecureWs)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameSecureContents)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameSecureContents, new RemoteParameter(ConfigManager.appConfig.GetBool(RemoteParameters.NameSecureContents)));
				}
				if(ConfigManager.appConfig.HasKey(RemoteParameters.NameUnloadTimeInterval)) {
					RemoteParameters.parameters.Add(RemoteParameters.NameUnloadTimeInterval, new RemoteParameter(ConfigManager.appConfig.GetFloat(RemoteParameters.NameUnloadTimeInterval)));
				}

				//other setting read from remoteconig
				if(NetworkController.network != null) {
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameIPRequest)) {
						NetworkController.network.getTPCommand = RemoteParameters.parameters[RemoteParameters.NameIPRequest].GetString();
					}
					// Both ports must be present before either is set. The active port is then
					// chosen from the "http_port" preference, where 1 selects HTTP. When the
					// preference is unset, it defaults to non-HTTP, the same key that
					// UIToggleConnectionPort writes.
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameTCPPort) && RemoteParameters.parameters.ContainsKey(RemoteParameters.NameBlueboxPort)) {
						NetworkController.network.socketPort = RemoteParameters.parameters[RemoteParameters.NameTCPPort].GetInt();
						NetworkController.network.httpPort = RemoteParameters.parameters[RemoteParameters.NameBlueboxPort].GetInt();
						bool useHTTP = false;
						if(PlayerPrefs.HasKey("http_port")) {
							useHTTP = PlayerPrefs.GetInt("http_port") == 1;
						}
						NetworkController.network.SetConnectionPort(useHTTP);
					}
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameWSPort)) {
						NetworkController.network.WSPort = RemoteParameters.parameters[RemoteParameters.NameWSPort].GetInt();
					}
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameWSSPort)) {
						NetworkController.network.WSSPort = RemoteParameters.parameters[RemoteParameters.NameWSSPort].GetInt();
					}
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameSecureWs)) {
						NetworkController.network.secureWS = RemoteParameters.parameters[RemoteParameters.NameSecureWs].GetBool();
					}
					if(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameSecureContents)) {
						NetworkController.network.loadContentSecure = RemoteParameters.parameters[RemoteParameters.NameSecureContents].GetBool();
					}
				}
			}
		}

		/// <summary>
		/// Parses comma-separated "key:value" pairs with whitespace trimmed. For example, "Speed:
		/// 3, Life:10" gives Speed→"3" and Life→"10". A token without exactly one colon is skipped,
		/// so an empty string gives an empty map. A repeated key makes Add throw.
		/// </summary>
		Dictionary<string, string> RecognizeUnitString(string unit) {
			Dictionary<string, string> newUnitInfo = new Dictionary<string, string>();
			string[] tokens = unit.Split(',');
			foreach(string token in tokens) {
				string[] pair = token.Trim().Split(':');
				if(pair.Length == 2) {
					string key = pair[0].Trim();
					string value = pair[1].Trim();
					newUnitInfo.Add(key, value);
				}
			}
			return newUnitInfo;
		}

		/// <summary>
		/// Wraps the text in a rich-text color tag, using the hex text from Calculator.ColorToHex.
		/// Any colour index other than 1 or -1 gives white.
		/// </summary>
		private string AddColorString(string data, int colorIndex) {
			if(colorIndex == 1) {
				return "<color=" + Calculator.ColorToHex(greenColor) + ">" + data + "</color>";
			} else if(colorIndex == -1) {
				return "<color=" + Calculator.ColorToHex(redColor) + ">" + data + "</color>";
			}
			return "<color=" + Calculator.ColorToHex(whiteColor) + ">" + data + "</color>";
		}

		/// <summary>
		/// Stat order used by SetParameters: 0 speed, 1 life, 2 size, 3 cooldown, 4 distance, 5
		/// damage. Any other index gives an empty suffix.
		/// </summary>
		private string GetSuffix(int index) {
			if(index == 0) {
				return speedFix;
			} else if(index == 1) {
				return lifeFix;
			} else if(index == 2) {
				return sizeFix;
			} else if(index == 3) {
				return collDawnFix;
			} else if(index == 4) {
				return distanceFix;
			} else if(index == 5) {
				return damageFix;
			} else {
				return "";
			}
		}

		/// <summary>
		/// Replaces every occurrence of key in s with the coloured value followed by a space and
		/// the suffix. For example, with value "3" and speedFix "u/s", the placeholder becomes a
		/// coloured "3 u/s". A key with no value leaves s unchanged, and a key with no colour sign
		/// renders white.
		/// </summary>
		private string ModifyString(string s, string key, int keyType, Dictionary<string, string> values, Dictionary<string, int> colors) {
			if(values.ContainsKey(key)) {
				return s.Replace(key, AddColorString(values[key] + " " + GetSuffix(keyType), colors.ContainsKey(key) ? colors[key] : 0));
			}
			return s;
		}

		/// <summary>
		/// index 0 selects unit 0's names and text field, and any other index selects unit 1's.
		/// </summary>
		public void SetParameters(int index, Dictionary<string, string> values, Dictionary<string, int> colors) {
			string s = index == 0 ? originalU0String : originalU1String;
			// The six replacements run in a fixed order. The keyType argument picks the suffix
			// through GetSuffix, so it must match the stat named in the same call.
			s = ModifyString(s, index == 0 ? u0SpeedName : u1SpeedName, 0, values, colors);
			s = ModifyString(s, index == 0 ? u0LifeName : u1LifeName, 1, values, colors);
			s = ModifyString(s, index == 0 ? u0SizeName : u1SizeName, 2, values, colors);
			s = ModifyString(s, index == 0 ? u0CDName : u1CDName, 3, values, colors);
			s = ModifyString(s, index == 0 ? u0DistanceName : u1DistanceName, 4, values, colors);
			s = ModifyString(s, index == 0 ? u0DamageName : u1DamageName, 5, values, colors);
			// An unassigned text field is skipped, but the string is still built.
			if(index == 0) {
				if(u0Parameters != null) {
					u0Parameters.text = s;
				}
			} else {
				if(u1Parameters != null) {
					u1Parameters.text = s;
				}
			}
		}
	}
}
