/*
 * Pushes overlapping monsters and players apart after interpolation has placed them. OnUpdate
 * copies positions and radii from two entity queries into temporary arrays. It adds up a shift
 * vector for each entity from its pairwise overlaps, adds the shifts to localPosition and writes
 * the arrays back. Monsters are resolved first, against each other and against players, and
 * monsters never move players. Players are then resolved among themselves, and the local player
 * (tag id equal to GameData.myId) is never shifted.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
using System.Collections.Generic;
using UnityEngine;

namespace TwoWorldsProject
{
	[UpdateAfter(typeof(InterpolationMonsterSystem))]
	[UpdateAfter(typeof(InterpolationPlayersSystem))]
	[BurstCompile]
	public class AvoidCollisionsSystem : ComponentSystem
	{
		private EntityQuery monsterGroup;
		private EntityQuery playerGroup;
		/// <summary>
		/// Indexed in step with this frame's query arrays; the list only grows, so entries past the
		/// current entity count keep old values that are not read.
		/// </summary>
		private List<float3> monsterShiftVectors;
		private List<float3> playerShiftVectors;
		/// <summary>
		/// Share of an overlap removed per frame: each side of a pair moves half the overlap times
		/// this value.
		/// </summary>
		private float shiftCoefficient;

		protected override void OnCreate()
		{
			monsterGroup = GetEntityQuery(
			   ComponentType.ReadOnly<MonsterTagComponent>(),
			   ComponentType.ReadOnly<RadiusComponent>(),
			   typeof(ServeredItemPositionComponent)
			   );

			playerGroup = GetEntityQuery(
			   ComponentType.ReadOnly<PlayerTagComponent>(),
			   ComponentType.ReadOnly<RadiusComponent>(),
			   typeof(ServeredItemPositionComponent)
			   );

			monsterShiftVectors = new List<float3>();
			playerShiftVectors = new List<float3>();

			shiftCoefficient = 0.75f;
		}

		protected override void OnUpdate()
		{
			// Arrays taken from one query come out in the same entity order, so index i in
			// monsters and in monstersRadiuses refer to the same entity.
			NativeArray<ServeredItemPositionComponent> monsters = monsterGroup.ToComponentDataArray<ServeredItemPositionComponent>(Allocator.TempJob);
			NativeArray<RadiusComponent> monstersRadiuses= monsterGroup.ToComponentDataArray<RadiusComponent>(Allocator.TempJob);

			NativeArray<ServeredItemPositionComponent> players = playerGroup.ToComponentDataArray<ServeredItemPositionComponent>(Allocator.TempJob);
			NativeArray<RadiusComponent> playersRadiuses = playerGroup.ToComponentDataArray<RadiusComponent>(Allocator.TempJob);
			NativeArray<PlayerTagComponent> playersTags = playerGroup.ToComponentDataArray<PlayerTagComponent>(Allocator.TempJob);

			// Zeroes the first monsters.Length entries and appends entries when the list is
			// shorter than this frame's count.
			for (int i = 0; i < monsters.Length; i++)
			{
				if (i < monsterShiftVectors.Count)
				{
					monsterShiftVectors[i] = new float3(0, 0, 0);
				}
				else
				{
					monsterShiftVectors.Add(new float3(0, 0, 0));
				}
			}

			for (int i = 0; i < monsters.Length; i++)
			{
				// Starting j at i + 1 visits each pair once, and the two members get equal and
				// opposite shifts.
				for (int j = i + 1; j < monsters.Length; j++)
				{
					float3 dir = monsters[j].localPosition - monsters[i].localPosition;
					// A negative value is the overlap depth: centres 1.0 apart with radii 0.8 and
					// 0.6 give 1.0 - 1.4 = -0.4.
					float distance = math.length(dir) - monstersRadiuses[i].radius- monstersRadiuses[j].radius;

					if (distance < 0)
					{
						// With -0.4 the factor is -0.4 * -0.5 * 0.75 = 0.15, so each monster moves
						// 0.15 away from the other and 0.3 of the 0.4 overlap is removed. If the
						// centres are closer than 0.01, a random angle passed to
						// Calculator.AngleToVector replaces normalizing the near-zero vector.
						float3 shiftVector = (math.length(dir) > 0.01f ? math.normalize(dir) : Calculator.AngleToVector(UnityEngine.Random.Range(0, Mathf.PI*2))) * distance * (-0.5f * shiftCoefficient);
						monsterShiftVectors[i] = monsterShiftVectors[i] - shiftVector;
						monsterShiftVectors[j] = monsterShiftVectors[j] + shiftVector;
					}
				}

				for (int j = 0; j < players.Length; j++)
				{
					float3 dir = players[j].localPosition - monsters[i].localPosition;
					float distance = math.length(dir) - monstersRadiuses[i].radius - playersRadiuses[j].radius;

					if (distance < 0)
					{
						// Only the monster is moved, by the same half-overlap factor; the player
						// stays where it is.
						float3 shiftVector = math.normalize(dir) * distance * (-0.5f * shiftCoefficient);
						monsterShiftVectors[i] = monsterShiftVectors[i] - shiftVector;
					}
				}
			}

			for (int i = 0; i < monsters.Length; i++)
			{
				// The element is rebuilt whole, copying the interpolation fields and
				// serverPosition unchanged and adding only the shift.
				monsters[i] = new ServeredItemPositionComponent()
				{
					localPosition = monsters[i].localPosition + monsterShiftVectors[i],
					interpolationCoefficient = monsters[i].interpolationCoefficient,
					interpolationCoefficientLimit = monsters[i].interpolationCoefficientLimit,
					interpolationCoefficientSpeed = monsters[i].interpolationCoefficientSpeed,
					serverPosition = monsters[i].serverPosition
				};
			}
			// Monsters are written back before the player pass, so the monster-player checks above
			// used player positions from before the players' own shifts.
			monsterGroup.CopyFromComponentDataArray(monsters);

			for (int i = 0; i < players.Length; i++)
			{
				if (i < playerShiftVectors.Count)
				{
					playerShiftVectors[i] = new float3(0, 0, 0);
				}
				else
				{
					playerShiftVectors.Add(new float3(0, 0, 0));
				}
			}
			for (int i = 0; i < players.Length; i++)
			{
				for (int j = i + 1; j < players.Length; j++)
				{
					float3 dir = players[j].localPosition - players[i].localPosition;
					float distance = math.length(dir) - playersRadiuses[i].radius - playersRadiuses[j].radius;

					if (distance < 0)
					{
						float3 shiftVector = (math.length(dir) > 0.01f ? math.normalize(dir) : Calculator.AngleToVector(UnityEngine.Random.Range(0, Mathf.PI*2))) * distance * (-0.5f * shiftCoefficient);

						// The local player is not pushed, but the other player in the pair still
						// receives its half of the shift.
						if(playersTags[i].id != GameData.myId)	
						{
							playerShiftVectors[i] = playerShiftVectors[i] - shiftVector;
						}
						if (playersTags[j].id != GameData.myId) 
						{
							playerShiftVectors[j] = playerShiftVectors[j] + shiftVector;
						}
					}
				}
			}
			for (int i = 0; i < players.Length; i++)
			{
				players[i] = new ServeredItemPositionComponent()
				{
					interpolationCoefficient = players[i].interpolationCoefficient,
					interpolationCoefficientLimit = players[i].interpolationCoefficientLimit,
					interpolationCoefficientSpeed = players[i].interpolationCoefficientSpeed,
					localPosition = players[i].localPosition+ playerShiftVectors[i],
					serverPosition = players[i].serverPosition
				};
			}
			playerGroup.CopyFromComponentDataArray(players);

			// TempJob arrays are disposed in the same update that allocated them.
			monsters.Dispose();
			monstersRadiuses.Dispose();
			players.Dispose();
			playersRadiuses.Dispose();
			playersTags.Dispose();
		}
	}
}
