using UnityEngine;

using Unity.Entities;

using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;
using Unity.Rendering;
using Unity.Properties;
using Unity.Transforms;

using TwoWorldsProject;

namespace TwoWorldsProject
{
}
