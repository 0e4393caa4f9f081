/*
 * Runs the flash bomb special in two stages. FlashBombBase is an aiming state: it draws a laser
 * from the right hand, keeps a ground marker under the aim, swaps the crosshair and overrides the
 * primary slot with a one-shot SkillDef. Pressing primary runs FlashBomb on the "Weapon" machine,
 * which finds the aiming state on the same body and fires the projectile at the marker; the spent
 * stock then sends aiming back to main, undoing its changes. FlashbombEntryState and
 * FlashBombHitGroundState reuse the supply drop state flow to land the bomb, strike downward with
 * the owner's damage and hand over to DeployState.
 */
using System;
using System.Linq;
using EntityStates;
using EntityStates.CaptainSupplyDrop;
using EntityStates.GolemMonster;
using EntityStates.Huntress;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Bomber
{
    /// <summary>
    /// Aiming state; everything it creates or overrides in OnEnter is removed or restored in
    /// OnExit.
    /// </summary>
    internal class FlashBombBase : BaseSkillState
    {
        public static SkillDef SkillDef;
        /// <summary>
        /// A static initializer, so it takes Prefabs.flashbombCrosshair as it stands when this
        /// class is first used; if that is null at that moment, no crosshair override happens.
        /// </summary>
        public static GameObject crosshairOverridePrefab = Prefabs.flashbombCrosshair;
        /// <summary>
        /// The body's crosshair from before the override, put back by OnExit.
        /// </summary>
        GameObject defaultCrosshairPrefab;
        GenericSkill primarySkillSlot;

        /// <summary>
        /// Playing ID returned by PostEvent, so OnExit stops this sound and no other.
        /// </summary>
        private uint SoundID;

        /// <summary>
        /// Each body's aiming state has its own marker; FlashBomb, running on another of the body's
        /// machines, reads its position and rotation from this state when it fires.
        /// </summary>
        public GameObject areaIndicatorInstance;

        private GameObject laserEffect;

        private LineRenderer laserLineComponent;

        private Vector3 laserDirection;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            SoundID = AkSoundEngine.PostEvent(Sounds.SpecIn2, base.characterBody.gameObject);

            this.animator = base.GetModelAnimator();
            if (this.animator)
            {
                // Cleared at the start of every aim; FlashBomb sets it to true when it fires.
                this.animator.SetBool("Skill4Over", false);
            }
            base.PlayAnimation("Gesture, Override", "Skill4");

            Transform modelTransform = base.GetModelTransform();

            if (modelTransform)
            {
                ChildLocator component = modelTransform.GetComponent<ChildLocator>();
                if (component)
                {
                    Transform transform = component.FindChild("RHand");
                    if (transform)
                    {
                        // Without the prefab no laser is made, and Update skips drawing it.
                        if (ChargeLaser.laserPrefab)
                        {
                            this.laserEffect = UnityEngine.Object.Instantiate<GameObject>(ChargeLaser.laserPrefab, transform.position, transform.rotation);
                            // Parented to the hand so it moves with it; Update takes the parent's
                            // position as the start of the line.
                            this.laserEffect.transform.parent = transform;
                            this.laserLineComponent = this.laserEffect.GetComponent<LineRenderer>();
                        }
                    }
                }
            }

            this.areaIndicatorInstance = UnityEngine.Object.Instantiate<GameObject>(ArrowRain.areaIndicatorPrefab);
            // Stretched six times along its up axis, which UpdateAreaIndicator turns to the
            // surface normal.
            this.areaIndicatorInstance.transform.localScale = new Vector3(1f, 6f, 1f);
            // The SkillDef is built on the first entry and reused, so every body sets and unsets the
            // same one. It fires FlashBomb on the "Weapon" machine with one stock and no recharge,
            // so the override gives exactly one shot.
            SkillDef = (SkillDef) ? SkillDef : ScriptableObject.CreateInstance<SkillDef>();
            SkillDef.activationState = new SerializableEntityStateType(typeof(FlashBomb));
            SkillDef.activationStateMachineName = "Weapon";
            SkillDef.baseMaxStock = 1;
            SkillDef.baseRechargeInterval = 0f;
            SkillDef.beginSkillCooldownOnSkillEnd = true;
            SkillDef.canceledFromSprinting = false;
            // Assigning the override fills its single stock, and that stock is the one shot the
            // aim grants.
            SkillDef.fullRestockOnAssign = true;
            SkillDef.interruptPriority = InterruptPriority.Any;
            SkillDef.isCombatSkill = true;
            SkillDef.mustKeyPress = true;
            SkillDef.cancelSprintingOnActivation = false;
            SkillDef.rechargeStock = 0;
            SkillDef.requiredStock = 1;
            SkillDef.stockToConsume = 1;
            SkillDef.icon = Bomber.SetSkillIcon("special", false);
            SkillDef.skillDescriptionToken = "BOMBER_SPEC_DESCRIPTION";
            SkillDef.skillName = "BOMBER_SPEC";
            SkillDef.skillNameToken = "BOMBER_SPEC";
            // Saved before the crosshair is replaced below.
            this.defaultCrosshairPrefab = base.characterBody.defaultCrosshairPrefab;
            this.primarySkillSlot = ((base.skillLocator) ? base.skillLocator.primary : null);
            if (this.primarySkillSlot)
            {
                // The state itself is the override's source; OnExit must pass the same source and
                // SkillDef to remove it.
                this.primarySkillSlot.SetSkillOverride(this, FlashBombBase.SkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }
            if (FlashBombBase.crosshairOverridePrefab)
            {
                base.characterBody._defaultCrosshairPrefab = FlashBombBase.crosshairOverridePrefab;
            }
        }

        /// <summary>
        /// Moves the marker to where the aim ray first hits world geometry within 1000 units, with
        /// its up along the surface normal so it lies flat on slopes. On a miss the marker stays
        /// where it last was.
        /// </summary>
        private void UpdateAreaIndicator()
        {
            if (this.areaIndicatorInstance)
            {
                float maxDistance = 1000f;
                Ray aimRay = base.GetAimRay();
                RaycastHit raycastHit;
                if (Physics.Raycast(aimRay, out raycastHit, maxDistance, LayerIndex.world.mask))
                {
                    this.areaIndicatorInstance.transform.position = raycastHit.point;
                    this.areaIndicatorInstance.transform.up = raycastHit.normal;
                }
            }
        }


        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // rotate ourselves
            if (base.characterDirection)
            {
                // Turns the body to face the aim direction each tick.
                base.characterDirection.moveVector = base.GetAimRay().direction;
            }
            // Firing FlashBomb uses the one stock and nothing recharges it, so stock 0 means the
            // shot is spent and aiming ends; a missing slot ends it at once.
            if (!this.primarySkillSlot || this.primarySkillSlot.stock == 0)
            {
                this.outer.SetNextStateToMain();
            }
        }



        public override void Update()
        {
            base.Update();
            UpdateAreaIndicator();

            // The line runs from the hand to the first world or character hit on the aim ray, or
            // to the point 1000 units along the ray when nothing is hit.
            if (this.laserEffect && this.laserLineComponent)
            {
                float maxDistance = 1000f;
                Ray aimRay = base.GetAimRay();
                Vector3 position = this.laserEffect.transform.parent.position;
                Vector3 point = aimRay.GetPoint(maxDistance);
                this.laserDirection = point - position;
                RaycastHit raycastHit;
                if (Physics.Raycast(aimRay, out raycastHit, maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
                {
                    point = raycastHit.point;
                }
                this.laserLineComponent.SetPosition(0, position);
                this.laserLineComponent.SetPosition(1, point);
                this.laserLineComponent.startWidth = 0.2f;
                this.laserLineComponent.endWidth = 0.2f;
            }

        }

        /// <summary>
        /// The marker is destroyed here, so FlashBomb has to read it while this state is still
        /// running; it does so in its own OnEnter, before the spent stock sends this state to main.
        /// </summary>
        public override void OnExit()
        {
            AkSoundEngine.StopPlayingID(this.SoundID);

            if (this.laserEffect)
            {
                EntityState.Destroy(this.laserEffect);
            }
            EntityState.Destroy(this.areaIndicatorInstance.gameObject);
            if (this.primarySkillSlot)
            {
                this.primarySkillSlot.UnsetSkillOverride(this, FlashBombBase.SkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }
            base.characterBody._defaultCrosshairPrefab = this.defaultCrosshairPrefab;

            base.OnExit();
        }


        /// <summary>
        /// Requests below PrioritySkill cannot interrupt the aim.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }


    // the fun bit!
    internal class FlashBomb : BaseSkillState
    {
        private Animator animator;
        /// <summary>
        /// A fixed 0.1 s, not scaled by attack speed.
        /// </summary>
        private float duration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            this.Fire();

            AkSoundEngine.PostEvent(Sounds.SpecOut, base.characterBody.gameObject);

            this.animator = base.GetModelAnimator();
            if (this.animator)
            {
                this.animator.SetBool("Skill4Over", true);
            }
            base.PlayAnimation("Gesture, Override", "Skill4Out");
        }

        /// <summary>
        /// Looks through every state machine on this body for one whose current state is
        /// FlashBombBase and takes the first. With no aiming state or no marker, nothing is fired,
        /// and only the authority spawns the projectile.
        /// </summary>
        protected void Fire()
        {
            // The marker is the one of this body's own aiming state, which is still running.
            FlashBombBase aimingState = base.gameObject.GetComponents<EntityStateMachine>().Select(machine => machine.state).OfType<FlashBombBase>().FirstOrDefault();
            GameObject areaIndicatorInstance = (aimingState != null) ? aimingState.areaIndicatorInstance : null;
            if (areaIndicatorInstance)
            {
                if (base.isAuthority)
                {
                    // Eight times the body's damage, placed at the marker and rotated like it, so
                    // the projectile's up matches the surface normal.
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                    {
                        crit = base.RollCrit(),
                        damage = base.characterBody.damage * 8f,
                        damageColorIndex = DamageColorIndex.Default,
                        position = areaIndicatorInstance.transform.position,
                        owner = base.gameObject,
                        procChainMask = default(ProcChainMask),
                        projectilePrefab = Prefabs.flashbombPrefab,
                        force = 500f,
                        rotation = areaIndicatorInstance.transform.rotation,
                        useFuseOverride = false,
                        useSpeedOverride = false,
                        target = null
                    };
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Keeps the body from sprinting for the state's short life.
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

    /// <summary>
    /// Requests the main state on entry, so it passes straight through.
    /// </summary>
    public class FlashBombMainStateExit : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            base.OnExit();
        }


    }

    /// <summary>
    /// Once fixedAge reaches the inherited duration, the authority queues FlashBombHitGroundState.
    /// </summary>
    public class FlashbombEntryState : EntityStates.CaptainSupplyDrop.EntryState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextState(new FlashBombHitGroundState());
            }
        }
	}
    public class FlashBombHitGroundState : EntityStates.CaptainSupplyDrop.BaseCaptainSupplyDropState
    {
        /// <summary>
        /// Only 0.01 s, so DeployState follows almost at once.
        /// </summary>
        public float duration = 0.01f;

        public override void OnEnter()
        {
            base.OnEnter();
            NetworkServer.Spawn(base.gameObject);

            if (NetworkServer.active)
            {
                // Finds the thrower by walking from this object's parent, which carries a
                // ProjectileGhostController, to the authority projectile that the parent mirrors
                // and then to that projectile's owner. If the parent, the authority transform, the
                // ProjectileController, the owner or its CharacterBody is missing, nothing is
                // fired.
                Transform parent = base.gameObject.transform.parent;
                if (parent)
                {
                    Transform authorityTransform = parent.GetComponent<ProjectileGhostController>().authorityTransform;
                    if (authorityTransform)
                    {
                        ProjectileController ProjCon = authorityTransform.gameObject.GetComponent<ProjectileController>();
                        if (ProjCon)
                        {
                            GameObject ownerObject = ProjCon.owner;
                            if (ownerObject)
                            {
                                CharacterBody body = ownerObject.GetComponent<CharacterBody>();
                                if (body)
                                {
                                    if (NetworkServer.active)
                                    {
                                        // The bullet starts impactBulletDistance above the object
                                        // along its up axis and travels that distance plus 1
                                        // straight down: with a distance of 10 it starts 10 above
                                        // and ends 1 below. A stopperMask of 0 lets nothing stop
                                        // it early.
                                        Vector3 corePosition = base.transform.position;
                                        Vector3 down = -base.transform.up;
                                        // Four times the owner's damage with a proc coefficient of
                                        // 0, so it triggers no on-hit items.
                                        BulletAttack bulletAttack = new BulletAttack
                                        {
                                            origin = corePosition - down * HitGroundState.impactBulletDistance,
                                            aimVector = down,
                                            maxDistance = HitGroundState.impactBulletDistance + 1f,
                                            stopperMask = 0,
                                            hitMask = LayerIndex.CommonMasks.bullet,
                                            damage = body.damage * 4f,
                                            damageColorIndex = DamageColorIndex.Default,
                                            damageType = DamageType.Generic,
                                            bulletCount = 1u,
                                            minSpread = 0f,
                                            maxSpread = 0f,
                                            owner = ownerObject,
                                            weapon = base.gameObject,
                                            procCoefficient = 0f,
                                            falloffModel = BulletAttack.FalloffModel.None,
                                            isCrit = base.RollCrit(),
                                            smartCollision = false,
                                            sniper = false,
                                            force = 400f,
                                            radius = HitGroundState.impactBulletRadius,
                                            hitEffectPrefab = HitGroundState.effectPrefab
                                        };
                                        bulletAttack.Fire();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands over to the supply drop DeployState.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextState(new DeployState());
            }
        }
    }
}
