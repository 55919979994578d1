/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;

namespace TwoWorldsProject
{
public class Debugger : MonoBehaviour {
}
}
