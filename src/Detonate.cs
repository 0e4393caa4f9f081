/*
 * Skill state that detonates the body's attached sticky bombs. On entry, if the body has an
 * inventory and a StickyBombController holding at least one bomb, it detonates them, with a damage
 * bonus for each SecondarySkillMagazine stack, and spawns an effect at each of three jet muzzles.
 * The state then returns to main after a duration scaled by attack speed.
 */
using EntityStates;
using RoR2;
using System;
using UnityEngine;

namespace Bomber
{
    internal class Detonate : BaseSkillState
    {
        public float baseDuration = 0.1f;

        private float duration;
        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            this.animator = base.GetModelAnimator();
            // 0.1 / attack speed, e.g. 0.05 s at attack speed 2.
            this.duration = this.baseDuration / this.attackSpeedStat;
            ChildLocator childLocator = this.animator.GetComponent<ChildLocator>();

            Inventory inventory = base.characterBody.inventory;
            // Both the inventory and the controller must exist; otherwise the state only waits out
            // its duration.
            StickyBombController bombController = base.gameObject.GetComponent<StickyBombController>();

            if (inventory && bombController)
            {
                if (bombController.BombCount() > 0f)
                {
                   int Stocks = inventory.GetItemCount(RoR2Content.Items.SecondarySkillMagazine);
                     // Each magazine adds 10%: 3 stacks give a multiplier of 1 + 0.1 × 3 = 1.3.
                     // The Detonate sound is posted only in the other branch.
                     if (Stocks > 0)
                    {
                        bombController.DetonateIncreasedDamage(1f + 0.1f * Stocks, base.characterBody.level);
                        Transform _muzzleCenter = childLocator.FindChild("jetMuzzleC");
                        Transform _muzzleRight = childLocator.FindChild("jetMuzzleR");
                        Transform _muzzleLeft = childLocator.FindChild("jetMuzzleL");
                        SpawnEffect(_muzzleCenter, _muzzleRight, _muzzleLeft);
                    }
                    else
                    {
                        AkSoundEngine.PostEvent(Sounds.Detonate, this.characterBody.gameObject);
                        // Plain detonation, passing the body's level.
                        bombController.Detonate(base.characterBody.level);
                        Transform _muzzleCenter = childLocator.FindChild("jetMuzzleC");
                        Transform _muzzleRight = childLocator.FindChild("jetMuzzleR");
                        Transform _muzzleLeft = childLocator.FindChild("jetMuzzleL");
                        SpawnEffect(_muzzleCenter, _muzzleRight, _muzzleLeft);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an effect under each muzzle only when all three were found, parenting each to its
        /// muzzle so it follows the model.
        /// </summary>
        private void SpawnEffect(Transform muzzleCenter, Transform muzzleRight, Transform muzzleLeft)
        {
            if(muzzleCenter != null && muzzleRight != null && muzzleLeft != null)
            {
                UnityEngine.Object.Instantiate<GameObject>(Prefabs.DetonateEffect, muzzleCenter);
                UnityEngine.Object.Instantiate<GameObject>(Prefabs.DetonateEffect, muzzleRight);
                UnityEngine.Object.Instantiate<GameObject>(Prefabs.DetonateEffect, muzzleLeft);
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
            // Requests below PrioritySkill cannot cut it short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
