/*
 * Handles player input while both game-active flags are set. Axes become a movement direction
 * index for GameData, and the mouse is ray-cast onto the ground to update the selection and a
 * cursor snapped to the NavMesh, which is sent to ServerDataProcessor. Holding the left button
 * outside the UI fires over the network with a cooldown, and Enter or Escape toggles chat.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.EventSystems;

using UnityEngine;
using UnityEngine.AI;

namespace TwoWorldsProject
{
	public class InputSystem : ComponentSystem
	{
		/// <summary>
		/// Keeps the last cursor point found within 0.5 of the NavMesh; when sampling fails, the
		/// previous point is sent again.
		/// </summary>
		float3 currentCursor;

		/// <summary>
		/// Splits each axis at ±0.5 into a 3x3 grid: 0 up, 1 up-left, 2 left, 3 down-left, 4 down,
		/// 5 down-right, 6 right, 7 up-right, and -1 for the centre dead zone. For example, h=1 and
		/// v=1 match no earlier case and return 7.
		/// </summary>
		int GetDirectionIndex(float h, float v)
		{
			if (h < -0.5 && v < -0.5)
			{
				return 3;
			}
			else
			if (h < -0.5 && (v >= -0.5 && v <= 0.5))
			{
				return 2;
			}
			else
			if (h < -0.5 && (v > 0.5))
			{
				return 1;
			}
			else
			if ((h >= -0.5 && h <= 0.5) && v < -0.5)
			{
				return 4;
			}
			else
			if ((h >= -0.5 && h <= 0.5) && (v >= -0.5 && v <= 0.5))
			{
				return -1;
			}
			else
			if ((h >= -0.5 && h <= 0.5) && v > 0.5)
			{
				return 0;
			}
			else
			if ((h > 0.5) && v < -0.5)
			{
				return 5;
			}
			else
			if ((h > 0.5) && (v >= -0.5 && v <= 0.5))
			{
				return 6;
			}
			else
			{
				return 7;
			}
		}


		protected override void OnUpdate()
		{
			if (GameData.isGameActive && GameData.isTotalGameActive)
			{
				float h = Input.GetAxisRaw("Horizontal");
				float v = Input.GetAxisRaw("Vertical");

				// While chat is active the axes are zeroed, so -1 (no movement) is still sent
				// every frame.
				if (GameData.isChatActive)
				{
					h = 0;
					v = 0;
				}

				GameData.UpdateMyMovement(GetDirectionIndex(h,v));


				float3 mousePositionInScene = Calculator.GetGroundRayIntersection(GameData.mainCamera.ScreenPointToRay(Input.mousePosition));

				SelectorController.UpdateSelection(mousePositionInScene);

				if (NavMesh.SamplePosition(mousePositionInScene, out NavMeshHit hit, 0.5f, NavMesh.AllAreas))
				{
					currentCursor = hit.position;
				}
				ServerDataProcessor.SetMyPlayerCursor(currentCursor);

				if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
				{
					// myLastFireTime is updated only when a network object exists, so a click
					// without a network does not use up the cooldown.
					if (UnityEngine.Time.time - GameData.myLastFireTime > GameData.myFireCoolDown)
					{
						if(NetworkController.network != null)
						{
							GameData.myLastFireTime = UnityEngine.Time.time;
							NetworkController.network.SendFire(currentCursor, GameData.currentInputAngle);
						}		
					}
				}

				if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					GameData.ActivateChat();
				}
				else
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					GameData.DeactivateChat();
				}
			}
		}
	}
}
