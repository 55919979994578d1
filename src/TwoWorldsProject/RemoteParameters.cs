using Unity.Mathematics;
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;

namespace TwoWorldsProject
{
    //Here all game parameters stored. Specific parameters are able to be loaded from remote config
    public static class RemoteParameters
    {
        //Key:string -> Value:object
        public static Dictionary<string, RemoteParameter> parameters = new Dictionary<string, RemoteParameter>();

        //Parameter names - to avoid mistakes while calling
        public static string NameUnitShadows = "unit_shadows";
        //Scale of Flash#0
        public static string NameFlash0Scale = "flash_0_scale";
        //Scale of Flash#1
        public static string NameFlash1Scale = "flash_1_scale";
        //Max width of projetile path draw
        public static string NameRocketPathWidth = "rocket_path_width";
        //Hight of "camera in hand"
        public static string NameCameraHight = "camera_hight";
        //Affect ForceCicloid method - deviation from ecvator - power aritmetic seria, may be easier via log seria
        public static string NameGroundForce = "ground_force";
        //Affect LineBullet - max distance between available points
        public static string NameLineBulletDistance = "line_bullet_distance";
        //Affect RocketBullet - bullet radius paramener, bullet is updated if player in this distance to bullet
        public static string NameRocketBulletRadius = "rocket_bullet_radius";
        //Affect RocketBullet - bullet distance parameener, projectile activate when distance starts to replay past
        public static string NameRocketBulletDistance = "rocket_bullet_distance";
        //Affect RocketBullet - bullet speed parameener - linear
        public static string NameRocketBulletSpeed = "rocket_bullet_speed";
        //Affect RocketBullet - start height of projectile path
        public static string NameRocketBulletStartHeight = "rocket_bullet_start_height";
        //Affect explosion effect - relative to Z axis erare too - need to be redesigned.
        public static string NameExplosionHeightShift = "explosion_height_shift";
        //Hovewer not affect due, vertical bullet is not realised (it is not in use)
        public static string NameVerticalBulletSpeed = "vertical_bullet_speed";
        //Due to not understoodked why sometimes dead monster body is left unloaded, automatic destriction is activated
        public static string NameMonsterDeleteDelayTime = "monster_delete_delay_time";
        //Due to not synchronised time client - server, monster attack speed ic calculate automatically.
        //Need to manualy tuning this coeef.
        //Can be extended for player attack animation requered time 
        public static string NameMonsterAtackSpeedCoefficient = "monster_atack_speed_coefficient";
        //Affect range for item activatiion, contains pick
        public static string NameItemRadiusIncrease = "item_radius_increase";
        //Name of asset bundle contains prefab to be assigned to Flash#0
        public static string NameFlash0Parent = "flash_0_parent";
        //Name of asset bundle contains prefab to be assigned to Flash#1
        public static string NameFlash1Parent = "flash_1_parent";
        //Name of asset bundle contains prefab to be assigned to Explosion#0
        public static string NameBullet0Parent = "bullet_0_parent";
        //Name of asset bundle contains prefab to be assigned to Explosion#1
        public static string NameBullet1Parent = "bullet_1_parent";
        //Size of minimap on screen
        public static string NameMinimapSize = "minimap_size";

        //Where asset bundles are located for this platform
        public static string NameAssetPathStandalone = "asset_path_standalone";
        //Assets are loaded in streaming assets from cloud
        public static string NameAssetPathWebgl = "asset_path_webgl";
        
        //Url address of server (smartfox server)
        public static string NameIPRequest = "ip_request";
        //Port of port mode connection
        public static string NameTCPPort = "tcp_port";
        //Port ofws mode connection
        public static string NameWSPort = "ws_port";
        //Port ofwss mode connection
        public static string NameWSSPort = "wss_port";
        //Use websoket secure mode
        public static string NameSecureWs = "secure_ws";
        //Use secured request mode - some assets from cloud are not available for dublicate requests
        public static string NameSecureContents = "secure_content";
        //Port for bluebox blocked platforms
        public static string NameBlueboxPort = "bluebox_port";
        //While loading process Unity app stockes, unload resorces every XX minutes
        public static string NameUnloadTimeInterval = "unload_time_interval";
    }

	/// <summary>
	/// Keeps the object above the player: X and Z follow GameData.myPosition, Y stays unchanged.
	/// </summary>
	public class CameraConstraint : MonoBehaviour
	{
		public bool isActive = false;
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			// Runs every frame only while isActive is set.
			if (isActive)
				transform.position = new Vector3(GameData.myPosition.x, transform.position.y, GameData.myPosition.z);
			
		}
	}
}
