/*
 * Implements the utility throw and its detonation. PoppyBombBase throws the poppy bomb projectile
 * from the authority, then overrides the utility slot with a shared SkillDef that runs PoppyBomb
 * on the "PoppyBombDetonate" machine. PoppyBomb has the body's StickyBombController detonate the
 * poppy bomb and removes that override, which returns the slot to its normal skill. PulseBomb is
 * the same throw with the static firePoppy flag cleared first.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace Bomber
{
    internal class PoppyBomb : BaseSkillState
    {
        /// <summary>
        /// A fixed 0.1 s, not scaled by attack speed.
        /// </summary>
        private float duration = 0.1f;

        GameObject effect;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            this.animator = base.GetModelAnimator();

            Detonate();
        }

        private void Detonate()
        {
            AkSoundEngine.PostEvent(Sounds.Detonate, base.characterBody.gameObject);
            // Without a StickyBombController only the sound plays, and the override is still
            // removed.
            StickyBombController component = base.gameObject.GetComponent<StickyBombController>();

            if (component)
            {
                component.DetonatePoppyBomb();
            }
            // This body's own utility slot, not the slot of whichever body threw last.
            GenericSkill utilitySkillSlot = (base.skillLocator) ? base.skillLocator.utility : null;
            if (utilitySkillSlot)
            {
                // The source must be base.gameObject to match the one PoppyBombBase passed when it
                // set the override.
                utilitySkillSlot.UnsetSkillOverride(base.gameObject, PoppyBombBase.SkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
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

	internal class PoppyBombBase : BaseSkillState
	{
		public float baseDuration = 0.2f;

		private float duration;

		private Animator animator;

		/// <summary>
		/// Static, so it holds the utility slot of whichever body threw last.
		/// </summary>
		public static RoR2.GenericSkill utilitySkillSlot;

		public static SkillDef SkillDef;

		/// <summary>
		/// Static and shared by every PoppyBombBase; PulseBomb clears it.
		/// </summary>
		internal static bool firePoppy = true;

		public override void OnEnter()
		{
			base.OnEnter();
			// Scaled by attack speed: 0.2 / 2.0 gives 0.1 s at double attack speed.
			this.duration = this.baseDuration / this.attackSpeedStat;
			this.animator = base.GetModelAnimator();

			base.PlayAnimation("Gesture, Override", "Skill3", "M1Speed.playbackRate", this.duration);
			ChildLocator component = this.animator.GetComponent<ChildLocator>();

			RoR2.EffectManager.SimpleMuzzleFlash(RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/effects/muzzleflashes/muzzleflashengigrenade"), base.gameObject, "RHand", true);

			Ray aimRay = base.GetAimRay();
			base.StartAimMode(aimRay, 2f, false);

			base.characterBody.SetAimTimer(2f);
			// Only the authority spawns the projectile; the override below is set on every
			// instance of the state.
			if (base.isAuthority)
			{
				Fire();
			}
			// Built on the first throw and reused, so every body sets and unsets the same SkillDef.
			PoppyBombBase.SkillDef = (PoppyBombBase.SkillDef) ? PoppyBombBase.SkillDef : ScriptableObject.CreateInstance<SkillDef>();
			PoppyBombBase.SkillDef.activationState = new SerializableEntityStateType(typeof(PoppyBomb));
			PoppyBombBase.SkillDef.activationStateMachineName = "PoppyBombDetonate";
			PoppyBombBase.SkillDef.baseMaxStock = 1;
			PoppyBombBase.SkillDef.baseRechargeInterval = 0f;
			PoppyBombBase.SkillDef.beginSkillCooldownOnSkillEnd = true;
			PoppyBombBase.SkillDef.canceledFromSprinting = false;
			PoppyBombBase.SkillDef.fullRestockOnAssign = false;
			PoppyBombBase.SkillDef.interruptPriority = InterruptPriority.Any;
			PoppyBombBase.SkillDef.isCombatSkill = true;
			PoppyBombBase.SkillDef.mustKeyPress = true;
			PoppyBombBase.SkillDef.cancelSprintingOnActivation = false;
			PoppyBombBase.SkillDef.rechargeStock = 0;
			// With no stock required or consumed, the detonation can be used while the override
			// stays on, and fullRestockOnAssign false leaves the stock unchanged when the override
			// is assigned.
			PoppyBombBase.SkillDef.requiredStock = 0;
			PoppyBombBase.SkillDef.stockToConsume = 0;
			PoppyBombBase.SkillDef.icon = Bomber.SetSkillIcon("utility", true);
			PoppyBombBase.SkillDef.skillDescriptionToken = "BOMBER_UTIL_DESCRIPTION";
			PoppyBombBase.SkillDef.skillName = "BOMBER_UTIL";
			PoppyBombBase.SkillDef.skillNameToken = "BOMBER_UTIL";
			PoppyBombBase.utilitySkillSlot = ((base.skillLocator) ? base.skillLocator.utility : null);
			if (PoppyBombBase.utilitySkillSlot)
			{
				// The body's game object is the override's source, and PoppyBomb matches it when
				// removing the override.
				PoppyBombBase.utilitySkillSlot.SetSkillOverride(base.gameObject, PoppyBombBase.SkillDef, GenericSkill.SkillOverridePriority.Contextual);
			}

		}
		private void Fire()
		{
			AkSoundEngine.PostEvent(Sounds.Util, base.characterBody.gameObject);

			Ray aimray = base.GetAimRay();
			// Launched from one unit above the aim origin along the aim direction, with 4× damage
			// and no force.
			Vector3 position = new Vector3(aimray.origin.x, aimray.origin.y + 1.0f, aimray.origin.z);
			Transform transform = this.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("LHand");

			// goddamn there are MANY fields in this stupid struct

			base.PlayAnimation("Gesture, Override", "Skill3");
			FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
			{
				crit = base.RollCrit(),
				damage = base.characterBody.damage * 4f,
				damageColorIndex = DamageColorIndex.Default,
				position = position,
				owner = base.gameObject,
				procChainMask = default(ProcChainMask),
				projectilePrefab = Prefabs.poppybombPrefab,
				force = 0f,
				rotation = Util.QuaternionSafeLookRotation(aimray.direction),
				useFuseOverride = false,
				useSpeedOverride = false,
				target = null
			};
			ProjectileManager.instance.FireProjectile(fireProjectileInfo);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!PoppyBombBase.utilitySkillSlot || PoppyBombBase.utilitySkillSlot.stock == 0)
			{
			}
			// The throw ends after the scaled duration.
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

	internal class PulseBomb : PoppyBombBase
    {
		public override void OnEnter()
		{
			// Set before base.OnEnter so the flag is already false while the throw runs.
			PoppyBombBase.firePoppy = false;
			base.OnEnter();
		}
	}
}
