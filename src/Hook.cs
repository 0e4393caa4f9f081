/*
 * Installs the mod's game hooks; each call to Hooks subscribes every handler again. Gaining the AA
 * equipment adds an AAController, and losing it detonates and removes that controller. Using the
 * equipment either launches the bomb at the controller's stored point or detonates it.
 * ProjectileController_Start ties each spawned projectile back to its owner's controller by
 * matching prefab-name substrings, and caps how many of each kind are kept. TakeDamage scales AOE
 * damage taken by Bomber and grants poppyBombBuff, which the stat hook turns into faster movement
 * and fall-damage immunity until the buff's last stack ends.
 */
using System;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.Networking;

namespace Bomber
{
    internal class Hook
    {
        internal static void Hooks()
        {
            On.RoR2.Projectile.ProjectileController.Start += ProjectileController_Start;

            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            On.RoR2.CharacterBody.OnBuffFinalStackLost += CharacterBody_OnBuffFinalStackLost;

            On.RoR2.Projectile.ProjectileStickOnImpact.OnProjectileImpact += ProjectileStickOnImpact_OnProjectileImpact;

            On.RoR2.CharacterBody.OnEquipmentGained += CharacterBody_OnEquipmentGained;

            On.RoR2.CharacterBody.OnEquipmentLost += CharacterBody_OnEquipmentLost;

            On.RoR2.EquipmentSlot.PerformEquipmentAction += EquipmentSlot_PerformEquipmentAction;
        }

        /// <summary>
        /// The return value tells the game whether the use counted. True spends stock and starts
        /// the cooldown, and false leaves both alone. So the first press fires the bomb and returns
        /// false, a press before 3 s does nothing, and a press at 3 s or later detonates and
        /// returns true.
        /// </summary>
        private static bool EquipmentSlot_PerformEquipmentAction(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig, EquipmentSlot self, EquipmentDef equipmentDef)
        {
            if (equipmentDef == Equipment.AADef)
            {
                var AAowner = self.characterBody.GetComponent<AAController>();
                if (AAowner && NetworkServer.active)
                {
                    Vector3 aimorigin = self.transform.position;
                    var position = new Vector3(aimorigin.x, aimorigin.y - 1, aimorigin.z);

                    if (AAowner.bomb == null)
                    {
                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                        {
                            crit = self.characterBody.RollCrit(),
                            damage = self.characterBody.damage * 6,
                            damageColorIndex = DamageColorIndex.Default,
                            force = 500,
                            owner = self.gameObject,
                            position = AAowner.position,
                            procChainMask = default,
                            projectilePrefab = Prefabs.AAPrefab,
                            rotation = Quaternion.identity,
                            useFuseOverride = false,
                            useSpeedOverride = false,
                            target = null,
                        };
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                        return false;
                    }
                    else if (AAowner.stopwatch >= 3f)
                    {
                        AAowner.Detonate();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                orig(self, equipmentDef);
            }
            else
            {
                return orig(self, equipmentDef);
            }
            return true;
        }

        /// <summary>
        /// The game's handler runs first. Then any bomb is detonated, the indicator is destroyed
        /// and the controller is removed from the body.
        /// </summary>
        private static void CharacterBody_OnEquipmentLost(On.RoR2.CharacterBody.orig_OnEquipmentLost orig, CharacterBody self, EquipmentDef equipmentDef)
        {
            orig(self, equipmentDef);
            if (self && equipmentDef == Equipment.AADef)
            {
                AAController AAcontroller = self.gameObject.GetComponent<AAController>();
                if (AAcontroller)
                {
                    AAcontroller.Detonate();
                    if (AAcontroller.indicatorInstance)
                    {
                        UnityEngine.Object.Destroy(AAcontroller.indicatorInstance);
                    }
                    UnityEngine.Object.Destroy(self.gameObject.GetComponent<AAController>());
                }
            }
        }

        /// <summary>
        /// The added controller holds the per-body aim point, bomb and timer that
        /// PerformEquipmentAction and ProjectileController_Start read.
        /// </summary>
        private static void CharacterBody_OnEquipmentGained(On.RoR2.CharacterBody.orig_OnEquipmentGained orig, CharacterBody self, EquipmentDef equipmentDef)
        {
            orig(self, equipmentDef);

            if (self && equipmentDef == Equipment.AADef)
            {
                self.gameObject.AddComponent<AAController>();
            }
        }

        /// <summary>
        /// After the game sticks the projectile, a Bomber sticky bomb that lands on a non-player
        /// character with a health component plays the attach sound on the victim. It also gets one
        /// StickyBombBonusController that records the victim's full health at that moment.
        /// </summary>
        private static void ProjectileStickOnImpact_OnProjectileImpact(On.RoR2.Projectile.ProjectileStickOnImpact.orig_OnProjectileImpact orig, RoR2.Projectile.ProjectileStickOnImpact self, RoR2.Projectile.ProjectileImpactInfo impactInfo)
        {
            orig(self, impactInfo);
            if (self)
            {
                if (self.gameObject)
                {
                    // Spawned projectiles carry their prefab's name plus "(Clone)", so a substring
                    // match picks out this mod's bomb.
                    if (self.gameObject.name.Contains("BomberStickyBombPrefab"))
                    {
                        if (self.victim)
                        {
                            CharacterBody victimBody = self.victim.GetComponent<CharacterBody>();
                            if (victimBody)
                            {
                                if (victimBody.healthComponent)
                                {
                                    if (!victimBody.isPlayerControlled)
                                    { 
                                        AkSoundEngine.PostEvent(Sounds.Enemy_Attach, self.victim);
                                        StickyBombBonusController bonusController = self.gameObject.GetComponent<StickyBombBonusController>();
                                        // The check keeps a second impact of the same bomb from
                                        // adding another controller or overwriting the recorded
                                        // health.
                                        if (!bonusController)
                                        {
                                            bonusController = self.gameObject.AddComponent<StickyBombBonusController>();
                                            bonusController.targetMaxHealth = victimBody.healthComponent.fullHealth;
                                        }
                                    }
                                    
                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void CharacterBody_OnBuffFinalStackLost(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);
            if (buffDef == Prefabs.poppyBombBuff)
            {
                // This undoes the flag that the stat hook sets while the buff is present.
                self.bodyFlags -= CharacterBody.BodyFlags.IgnoreFallDamage;
            }
        }

        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // This runs on every stat recalculation. While the buff is present, speed rises by
            // 0.2, that is 20%, and fall damage is ignored.
            if (sender.HasBuff(Prefabs.poppyBombBuff))
            {
                sender.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                args.moveSpeedMultAdd += 0.2f;
            }
        }

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // The test compares the whole damage type to AOE, so a hit that also carries other
            // flags does not match. Only the type and the victim's name are checked, so the
            // scaling applies whoever dealt the hit.
            if (damageInfo.damageType == DamageType.AOE)
            {
                if(self.body.name.Contains("DragonBomberBody")) 
                {
                    // Bomber resists 70% + level of its own explosions: level 1 keeps 29%.
                    damageInfo.damage *= 0.3f - self.body.level / 100f;
                    if (NetworkServer.active)
                    {
                        // The buff lasts 5 s and is added only on the server.
                        self.body.AddTimedBuffAuthority(Prefabs.poppyBombBuff.buffIndex, 5);
                    }
                } 
            }
            orig(self, damageInfo);

            if (DamageAPI.HasModdedDamageType(damageInfo, Prefabs.stickyBombHit) && self.body)
            {
                // The roll runs after orig, so combinedHealthFraction already reflects this hit.
                // The roll is 0 to 99, and the threshold is 6 / (5 * fraction). At full health
                // that is 1.2, so rolls of 0 or 1 stun (2%). At 10% health it is 12, so rolls of 0
                // to 12 stun (13%).
                if (self.body.isFlying)
                {
                    int roll = UnityEngine.Random.Range(0, 100);
                    if (roll <= 6/ (5*self.combinedHealthFraction))
                    {
                        SetStateOnHurt.SetStunOnObject(self.body.gameObject, 0.25f);
                    }
                }
            }

            if (DamageAPI.HasModdedDamageType(damageInfo, Prefabs.flashBombHit) && self.body)
            {
                // Every flash bomb hit stuns for 3 s, with no roll.
                SetStateOnHurt.SetStunOnObject(self.body.gameObject, 3);
            }
        }

        /// <summary>
        /// The game's Start runs first. Each branch then matches the spawned object's name and
        /// records it on the owner's controller, wherever the projectile starts.
        /// </summary>
        private static void ProjectileController_Start(On.RoR2.Projectile.ProjectileController.orig_Start orig, RoR2.Projectile.ProjectileController self)
        {
            orig(self);
            if (self)
            {
                if (self && self.gameObject)
                {
                    if (self.gameObject.name.Contains("BomberAA"))
                    {
                        if (self.owner)
                        {
                            AAController aaController = self.owner.GetComponent<AAController>();
                            if (aaController)
                            {
                                // Setting bomb switches the owner's AAController from aiming to
                                // counting its stopwatch.
                                aaController.bomb = self.gameObject;
                            }
                        }
                    }
                    if (self.gameObject.name.Contains("BomberStickyBombPrefab"))
                    {
                        if (self.owner)
                        {
                            StickyBombController stickBombBehaviour = self.owner.GetComponent<StickyBombController>();
                            if (stickBombBehaviour)
                            {
                                // At most six sticky bombs are kept: the seventh destroys the
                                // oldest bomb object and drops it from the list.
                                if (stickBombBehaviour.BombList.Count >= 6)
                                {
                                    UnityEngine.Object.Destroy(stickBombBehaviour.BombList[0]);
                                    stickBombBehaviour.BombList.RemoveAt(0);
                                }
                                stickBombBehaviour.BombList.Add(self.gameObject);
                            }
                        }
                    }
                    if (self.gameObject.name.Contains("BomberPoppyBomb"))
                    {
                        if (self.owner)
                        {
                            StickyBombController comp = self.owner.GetComponent<StickyBombController>();
                            if (comp)
                            {
                                // Only the last two poppy bombs are listed; the oldest is removed
                                // from the list but its object is not destroyed.
                                if (comp.PoppyBombList.Count >= 2)
                                {
                                    comp.PoppyBombList.RemoveAt(0);
                                }
                                comp.PoppyBombList.Add(self.gameObject);
                            }
                        }
                    }

                    if (self.gameObject.name.Contains("BomberPulseBombProjectile"))
                    {
                        if (self.owner)
                        {
                            TeamFilter teamFilter = self.GetComponent<TeamFilter>();
                            if (teamFilter)
                            {
                                // The pulse bomb's team is set to Monster before it is recorded.
                                teamFilter.teamIndex = TeamIndex.Monster;
                            }
                            StickyBombController comp = self.owner.GetComponent<StickyBombController>();
                            if (comp)
                            {
                                // The list holds one pulse bomb, and a new one replaces the
                                // previous entry.
                                if (comp.PulseBombList.Count >= 1)
                                {
                                    comp.PulseBombList.RemoveAt(0);
                                }
                                comp.PulseBombList.Add(self.gameObject);
                            }
                        }
                    }
                }
            }
        }
    }
}
