// Stand-in for the game's projectiles (RoR2.Projectile): firing, ghosts, straight motion, sticking, impacts and explosions.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public bool useSpeedOverride, useFuseOverride, crit;
        public float damage, force;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>Spawns the projectile with its owner, team and damage set before its Start runs.</summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            // Only the owner, team and damage fields reach the projectile in this stub. The game's
            // ProjectileManager also applies procChainMask, target and the speed and fuse
            // overrides, and it spawns the projectile over the network.
            GameObject projectile = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = projectile.GetComponent<ProjectileController>();
            controller.owner = info.owner;
            var teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
            }
        }
    }

    /// <summary>Spawns the ghost on Start; each step it reports what its collider touches along the way to its impact behaviours.</summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab, owner;
        /// <summary>
        /// allowPrediction is never read in this stub; the game uses it to decide on client-side
        /// prediction of the projectile.
        /// </summary>
        public bool allowPrediction = true;
        public float procCoefficient = 1f;
        public ProjectileGhostController ghost;
        Vector3 lastPosition;
        readonly HashSet<Collider> touching = new HashSet<Collider>();

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        void Awake() => lastPosition = transform.position;

        void Start() => On.RoR2.Projectile.ProjectileController.Invoke(On.RoR2.Projectile.ProjectileController.start, StartProcess, this);

        static void StartProcess(ProjectileController self)
        {
            if (!self.ghostPrefab) return;
            self.ghost = UnityEngine.Object.Instantiate(self.ghostPrefab, self.transform.position, self.transform.rotation).GetComponent<ProjectileGhostController>();
            if (self.ghost) self.ghost.authorityTransform = self.transform;
        }

        void FixedUpdate()
        {
            var collider = GetComponent<Collider>();
            if (!collider) return;
            float radius = collider is SphereCollider sphere ? sphere.radius * transform.lossyScale.x : 0.5f;
            Vector3 from = lastPosition, to = transform.position;
            lastPosition = to;
            int steps = Math.Max(1, (int)Math.Ceiling((to - from).magnitude / Math.Max(0.05f, radius / 2f)));
            var touchedNow = new HashSet<Collider>();
            Collider[] colliders = Physics.Colliders(LayerIndex.world.mask | LayerIndex.entityPrecise.mask).ToArray();
            for (int i = 1; i <= steps && this; i++)
            {
                Vector3 p = from + (to - from) * (i / (float)steps);
                foreach (Collider c in colliders)
                {
                    if (touchedNow.Contains(c) || !c || IsOwn(c) || Physics.Distance(c, p, out Vector3 closest) > radius) continue;
                    touchedNow.Add(c);
                    if (touching.Contains(c)) continue;
                    var impact = new ProjectileImpactInfo { collider = c, estimatedPointOfImpact = closest, estimatedImpactNormal = (p - closest).normalized };
                    if (impact.estimatedImpactNormal == Vector3.zero) impact.estimatedImpactNormal = Vector3.up;
                    transform.position = p;
                    foreach (IProjectileImpactBehavior behaviour in GetComponents<IProjectileImpactBehavior>())
                        if (((Behaviour)behaviour).enabled && this) behaviour.OnProjectileImpact(impact);
                    if (GetComponent<ProjectileStickOnImpact>()?.stuck == true) to = p;
                    else transform.position = to;
                }
            }
            touching.Clear();
            touching.UnionWith(touchedNow);
        }

        bool IsOwn(Collider c)
        {
            if (c.transform.root == transform.root) return true;
            HurtBox hurtBox = c.GetComponent<HurtBox>();
            return owner && hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == owner;
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        void Update()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float lifetime = 5f, desiredForwardSpeed;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime)
            {
                Destroy(gameObject);
                return;
            }
            var stick = GetComponent<ProjectileStickOnImpact>();
            if (stick && stick.stuck) return;
            // This stub moves the transform directly each step; the game's ProjectileSimple drives
            // the projectile's Rigidbody velocity instead.
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Empty in this stub; the game's component registers the projectile as a deployable of its
    /// owner.
    /// </summary>
    public class ProjectileDeployToOwner : MonoBehaviour { }

    /// <summary>Sticks to the world and, unless ignoreCharacters, to a character's hurtbox, then follows it.</summary>
    public class ProjectileStickOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool ignoreCharacters, ignoreWorld;
        public string stickSoundString;
        public GameObject victim;
        public bool stuck;
        Transform stuckTransform;
        Vector3 localOffset;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo) =>
            On.RoR2.Projectile.ProjectileStickOnImpact.Invoke(On.RoR2.Projectile.ProjectileStickOnImpact.onProjectileImpact, ImpactProcess, this, impactInfo);

        static void ImpactProcess(ProjectileStickOnImpact self, ProjectileImpactInfo impactInfo)
        {
            if (!self.enabled || self.stuck) return;
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox ? self.ignoreCharacters : self.ignoreWorld) return;
            self.stuck = true;
            self.victim = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : impactInfo.collider.gameObject;
            self.stuckTransform = impactInfo.collider.transform;
            self.localOffset = self.stuckTransform.InverseTransformPoint(self.transform.position);
            Util.PlaySound(self.stickSoundString, self.gameObject);
        }

        void FixedUpdate()
        {
            if (stuck && stuckTransform) transform.position = stuckTransform.TransformPoint(localOffset);
        }
    }

    /// <summary>A blast of the projectile's damage x blastDamageCoefficient that carries its modded damage types.</summary>
    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public AttackerFiltering blastAttackerFiltering;
        public Vector3 bonusBlastForce;
        public bool canRejectForce = true;
        public GameObject explosionEffect;
        protected bool detonated;

        public void Detonate()
        {
            if (detonated) return;
            detonated = true;
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            var controller = GetComponent<ProjectileController>();
            var damage = GetComponent<ProjectileDamage>();
            var teamFilter = GetComponent<TeamFilter>();
            // The blast uses blastProcCoefficient alone as its proc coefficient and passes no
            // procChainMask. The game's explosion multiplies in the controller's procCoefficient
            // and copies the controller's procChainMask.
            var blast = new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = teamFilter ? teamFilter.teamIndex : TeamIndex.None,
                baseDamage = (damage ? damage.damage : 0f) * blastDamageCoefficient,
                baseForce = damage ? damage.force : 0f,
                bonusForce = bonusBlastForce,
                position = transform.position,
                radius = blastRadius,
                crit = damage && damage.crit,
                procCoefficient = blastProcCoefficient,
                falloffModel = falloffModel,
                attackerFiltering = blastAttackerFiltering,
                damageType = damage ? damage.damageType : DamageType.Generic,
            };
            var holder = GetComponent<DamageAPI.ModdedDamageTypeHolderComponent>();
            if (holder && holder.types != null) blast.moddedDamageTypes.AddRange(holder.types);
            blast.Fire();
            Destroy(gameObject);
        }
    }

    /// <summary>Explodes when its lifetime runs out, on impact, or lifetimeAfterImpact after its first impact.</summary>
    public class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnWorld, destroyOnEnemy, timerAfterImpact;
        public float lifetime, lifetimeAfterImpact;
        float stopwatch, stopwatchAfterImpact;
        bool hasImpact;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool enemy = impactInfo.collider.GetComponent<HurtBox>();
            if (enemy ? !destroyOnEnemy : !destroyOnWorld) return;
            if (timerAfterImpact) hasImpact = true;
            else Explode();
        }

        void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (hasImpact) stopwatchAfterImpact += Time.fixedDeltaTime;
            if ((lifetime >= 0f && stopwatch >= lifetime) || (timerAfterImpact && hasImpact && stopwatchAfterImpact >= lifetimeAfterImpact)) Explode();
        }

        void Explode()
        {
            if (impactEffect && !detonated) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            Detonate();
        }
    }
}
