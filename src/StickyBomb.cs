/*
 * Primary skill state that throws one sticky bomb per activation. The authority alternates between
 * the right and left hand, picks a fast or normal throw animation by attack speed, flashes the
 * muzzle at that hand, and fires the sticky bomb projectile from just above the aim origin along
 * the aim. The state blocks sprinting and returns to main after a duration scaled by attack speed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Bomber
{
	internal class StickyBomb : BaseSkillState
	{
		public float baseDuration = 0.35f;
		private float duration;

		/// <summary>
		/// Static, so one left/right toggle is shared by every StickyBomb state on every body, and
		/// it changes only where Fire runs, on the authority.
		/// </summary>
		private static bool hasFired;

		private string muzzleString;

		private GameObject muzzleflashEffectPrefab;

		public override void OnEnter()
		{
			base.OnEnter();
			// 0.35 / attack speed, e.g. 0.25 s at attack speed 1.4.
			this.duration = this.baseDuration / this.attackSpeedStat;
			Ray aimRay = base.GetAimRay();
			base.StartAimMode(aimRay, 2f, false);
			base.characterBody.SetAimTimer(2f);

            this.muzzleflashEffectPrefab = RoR2.LegacyResourcesAPI.Load<UnityEngine.GameObject>("prefabs/effects/muzzleflashes/muzzleflashengigrenade");
            if (base.isAuthority)
			{
				this.Fire();
			}
		}
		private void Fire()
		{
            // The first throw goes right, the next left, and so on: true means the last throw used
            // the right hand.
            if (StickyBomb.hasFired)
            {
                StickyBomb.hasFired = false;
                this.muzzleString = "LHand";
                // From attack speed 1.45 upward the fast animation plays; each crossfade lasts 0.3
                // s and sets its playback rate from the state's duration.
                if(attackSpeedStat >= 1.45f)
                {
                    base.PlayCrossfade("Gesture, Override", "AttackLFast", "M1Speed.playbackRate", this.duration, 0.3f);
                }
                else
                {
                    base.PlayCrossfade("Gesture, Override", "AttackL", "M1Speed.playbackRate", this.duration, 0.3f);
                }
            }
            else
            {
                StickyBomb.hasFired = true;
                this.muzzleString = "RHand";
                if (attackSpeedStat >= 1.45f)
                {
                    base.PlayCrossfade("Gesture, Override", "AttackRFast", "M1Speed.playbackRate", this.duration, 0.3f);
                }
                else
                {
                    base.PlayCrossfade("Gesture, Override", "AttackR", "M1Speed.playbackRate", this.duration, 0.3f);
                }
            }

            Ray aimray = base.GetAimRay();
            // The projectile spawns one unit above the aim origin, not at the hand.
            Vector3 position = new Vector3(aimray.origin.x, aimray.origin.y + 1.0f, aimray.origin.z);
            if (this.muzzleflashEffectPrefab)
            {
                // The last argument false plays the flash locally without sending it over the
                // network.
                RoR2.EffectManager.SimpleMuzzleFlash(this.muzzleflashEffectPrefab, base.gameObject, this.muzzleString, false);
            }
            Vector3 handPosition = Vector3.zero;
            Quaternion rotation = Quaternion.LookRotation(aimray.direction);
            Transform modelTransform = base.GetModelTransform();
            if (modelTransform)
            {
                ChildLocator component = modelTransform.GetComponent<ChildLocator>();
                if (component)
                {
                    Transform transform = component.FindChild(this.muzzleString);
                    if (transform)
                    {
                        if (this.muzzleString == "LHand")
                        {
                            handPosition = new Vector3(transform.position.x, transform.position.y + 2.0f, transform.position.z+0.8f);
                        }
                        else
                        {
                            handPosition = new Vector3(transform.position.x, transform.position.y + 2.0f, transform.position.z-0.8f);
                        }
                    }
                }
            }
            AkSoundEngine.PostEvent(Sounds.M1, base.characterBody.gameObject);

            // goddamn there are MANY fields in this stupid struct
            FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
            {
                crit = base.RollCrit(),
                damage = base.characterBody.damage * 2.6f,
                damageColorIndex = DamageColorIndex.Default,
                position = position,
                owner = base.gameObject,
                procChainMask = default(ProcChainMask),
                projectilePrefab = Prefabs.stickybombPrefab,
                force = 500f,
                rotation = rotation,
                useFuseOverride = false,
                useSpeedOverride = false,
                target = null
			};
            // Spawns the bomb with 2.6 times the body's damage, force 500 and the aim's rotation.
            ProjectileManager.instance.FireProjectile(fireProjectileInfo);
        }
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Sprinting is cancelled on every tick while throwing.
			base.characterBody.isSprinting = false;
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
			}
		}
		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
