/*
 * Shared types for the project: a kill-statistics record, several enums, and five one-int shared
 * components that group entities by id, plus one enum in a separate SuperBlur namespace.
 */
using System;


namespace TwoWorldsProject
{
    /// <summary>
    /// A plain struct, not an entity component; its string field makes it a managed type, so it
    /// cannot be stored in IComponentData or used from Burst code.
    /// </summary>
    public struct KillItemData
    {
        public string name;
        public int totalKills;
        public int playerKills;
        public int monsterKills;
        public int towerKills;
        public int deaths;
        public float score;

    }

    public enum AssetType
    {
        Unknown,
        Texture,
        Material,
        Shader,
        Mesh
    }

    public enum ErrorType
    {
        GetIPAdress,
        ConnectToServer,
        Login,
        Disconnect,
        JoinToTheRoom,
        GetManifest,
        LoadAssetBunde
    }

    /// <summary>
    /// Unknown here is last, with value 5, so a default ParameterType is Integer, not Unknown.
    /// </summary>
    public enum ParameterType
    {
        Integer,
        Float,
        String,
        Vector3,
        Boolean,
        Unknown
    }

    public enum MessageTypes
    {
        Public,
        Moderator,
        Administrator,
        Private
    }

    /// <summary>
    /// As ISharedComponentData, entities are split into chunks by id value, so each distinct id
    /// gets its own chunks.
    /// </summary>
    public struct IdPlayerComponent : Unity.Entities.ISharedComponentData
    {
        public int id;
    }

    public struct IdBulletComponent : Unity.Entities.ISharedComponentData
    {
        public int id;
    }

    public struct IdCollectableComponent : Unity.Entities.ISharedComponentData
    {
        public int id;
    }

    public struct IdMonsterComponent : Unity.Entities.ISharedComponentData
    {
        public int id;
    }

    public struct IdTowerComponent : Unity.Entities.ISharedComponentData
    {
        public int id;
    }

    public enum JobType
    {
        Random,
        RandomKinetic,
        SpiralKinetic,
        Explode,
        Implode,
        CutImplode,
        Bounce,
        Environment
    }

    public enum TestMode
    {
        Particles,
        LoopParticles,
        EntityFlash,
        Entity

    }
}

namespace SuperBlur
{
    public enum BlurKernelSize { Small, Medium, Big }
}
