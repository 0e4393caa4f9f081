/*
 * Main state that, on top of the stock character behaviour, spins the model's wheel bone every
 * frame to follow the body's velocity.
 */
using BepInEx;
using EntityStates;
using UnityEngine;

namespace Bomber
{
	// character main state
	class BomberMain : GenericCharacterMain
	{
		GameObject wheel;

		public override void OnEnter()
		{
			base.OnEnter();

			// Found once on entry and kept for BallUpdate.
			Transform tr = base.GetModelChildLocator().FindChild("wheelbone");
			if (tr)
			{
				wheel = tr.gameObject;
			}
		}
		public override void Update()
		{
			base.Update();
			BallUpdate();
		}

		/// <summary>
		/// Rotate takes degrees, so a velocity x of 5 turns the wheel 5° about its local right axis
		/// that frame, and a negative value turns it the other way; z does the same about local
		/// forward.
		/// </summary>
		void BallUpdate()
		{
			float velocity_x = base.characterMotor.velocity.x;
			float velocity_y = base.characterMotor.velocity.y;
			float velocity_z = base.characterMotor.velocity.z;
			Vector3 moveDirection = base.characterMotor.moveDirection;

			if (velocity_x > 0f)
			{
				wheel.transform.Rotate(Vector3.right, velocity_x, Space.Self);
			}

			else
			{
				wheel.transform.Rotate(Vector3.right, velocity_x, Space.Self);
			}

			if (velocity_z > 0f)
			{
				wheel.transform.Rotate(Vector3.forward, velocity_z, Space.Self);
			}
			else
			{
				wheel.transform.Rotate(Vector3.forward, velocity_z, Space.Self);
			}
		}
	}

}
