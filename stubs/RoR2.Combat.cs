// Stand-in for the game's attacks, searches and effects (RoR2): blast and bullet attacks, sphere search, effect spawning.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    internal static class HurtBoxes
    {
        /// <summary>Every hurtbox whose collider lies within radius of position, with its distance and closest point.</summary>
        internal static List<(HurtBox hurtBox, float distance, Vector3 point)> Within(Vector3 position, float radius, int mask) =>
            Physics.Colliders(mask)
                .Select(c => (hurtBox: c.GetComponent<HurtBox>(), distance: Physics.Distance(c, position, out Vector3 p), point: p))
                .Where(h => h.hurtBox && h.distance <= radius).ToList();

        /// <summary>Hurtboxes within radius of position, one per health component, nearest first.</summary>
        internal static List<(HurtBox hurtBox, float distance, Vector3 point)> Near(Vector3 position, float radius, int mask)
        {
            return Within(position, radius, mask)
                .Where(h => h.hurtBox.healthComponent)
                .OrderBy(h => h.distance)
                .GroupBy(h => h.hurtBox.healthComponent).Select(g => g.First())
                .Select(h => (h.hurtBox, Math.Max(0f, h.distance), h.point)).ToList();
        }
    }

    /// <summary>Damages every other team's hurtbox within radius, scaled by the falloff model.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float baseDamage, baseForce, radius, procCoefficient = 1f;
        public Vector3 position, bonusForce;
        public AttackerFiltering attackerFiltering;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel = FalloffModel.Linear;
        internal readonly List<int> moddedDamageTypes = new List<int>();

        public Result Fire()
        {
            int hits = 0;
            foreach (var (hurtBox, distance, point) in HurtBoxes.Near(position, radius, LayerIndex.entityPrecise.mask))
            {
                HealthComponent health = hurtBox.healthComponent;
                bool self = attacker && health.gameObject == attacker;
                if (self ? attackerFiltering != AttackerFiltering.AlwaysHitSelf : hurtBox.teamIndex == teamIndex && teamIndex != TeamIndex.None) continue;
                float fraction = distance / Math.Max(radius, 0.0001f);
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(fraction)
                    : falloffModel == FalloffModel.SweetSpot ? 1f - (fraction > 0.5f ? 0.75f : 0f) : 1f;
                var info = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = point,
                    force = (health.transform.position - position).normalized * baseForce * falloff + bonusForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                };
                info.moddedDamageTypes.AddRange(moddedDamageTypes);
                health.TakeDamage(info);
                hits++;
            }
            return new Result { hitCount = hits };
        }
    }

    /// <summary>Sweeps a sphere of radius along the aim; hits other teams' hurtboxes up to the first stopper.</summary>
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public Vector3 origin, aimVector;
        public float maxDistance = 200f, damage, minSpread, maxSpread, procCoefficient = 1f, force, radius;
        public LayerMask stopperMask, hitMask;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public uint bulletCount = 1;
        public GameObject owner, weapon, hitEffectPrefab;
        public FalloffModel falloffModel;
        public bool isCrit, smartCollision, sniper;

        /// <summary>
        /// This stub fires one bullet straight along aimVector. It ignores bulletCount, minSpread,
        /// maxSpread, falloffModel, smartCollision and sniper, unlike the game, which fires
        /// bulletCount bullets scattered between minSpread and maxSpread and scales their damage by
        /// the falloff model.
        /// </summary>
        public void Fire()
        {
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            var ray = new Ray(origin, aimVector);
            float stop = maxDistance;
            if (stopperMask.value != 0 && Physics.SphereCast(ray, radius, out RaycastHit stopper, maxDistance, stopperMask)) stop = stopper.distance;
            var hit = new HashSet<HealthComponent>();
            for (float travelled = 0f; travelled <= stop; travelled += Math.Max(0.1f, radius / 2f))
                foreach (var (hurtBox, distance, point) in HurtBoxes.Near(ray.GetPoint(travelled), radius, hitMask & LayerIndex.entityPrecise.mask))
                {
                    if (hurtBox.teamIndex == team || !hit.Add(hurtBox.healthComponent)) continue;
                    if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = point, scale = 1f }, true);
                    hurtBox.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = point,
                        force = aimVector.normalized * force, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
                    });
                }
        }
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        List<(HurtBox hurtBox, float distance, Vector3 point)> candidates = new List<(HurtBox, float, Vector3)>();

        public SphereSearch RefreshCandidates()
        {
            candidates = HurtBoxes.Within(origin, radius, mask);
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(c => c.hurtBox.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates = candidates.OrderBy(c => c.distance).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.Select(c => c.hurtBox).ToArray();
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    /// <summary>Spawns effects; every one is recorded so the host can show it.</summary>
    public static class EffectManager
    {
        public static readonly List<string> spawned = new List<string>();

        /// <summary>
        /// Only a text entry is recorded here, and nothing is spawned. The game instead spawns the
        /// effect at the muzzle named on the object's model.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) =>
            spawned.Add($"{effectPrefab.name}@{muzzleName}");

        /// <summary>Placed at the data's origin; scaled by it when the effect applies scale; plays the effect's sound.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData;
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
                if (!string.IsNullOrEmpty(component.soundName)) Util.PlaySound(component.soundName, effect);
            }
            spawned.Add($"{effectPrefab.name} at {effectData.origin} scale {effectData.scale:0.###}");
        }
    }
}
