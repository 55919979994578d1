/*
 * Carries initial load results: a failure flag, a navmesh, min/max U and V bounds, start
 * positions, a bundle manifest and the location size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class InitialLoaderDataClass
{
    public bool isFail;

    public NavMeshData navmesh;

    public int minU;
    public int minV;
    public int maxU;
    public int maxV;

    public List<Vector3> startPositions;

    public AssetBundleManifest manifest;

    public float locationSize;
}
