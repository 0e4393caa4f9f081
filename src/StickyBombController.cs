/*
 * Tracks a body's sticky bombs in three lists and detonates them on request. Detonate and
 * DetonateIncreasedDamage explode each live bomb in BombList and then fire its bonus blast when it
 * has one. DetonatePoppyBomb explodes the pulse bombs and then the poppy bombs. BombCount counts
 * the live entries of BombList and drives the crosshair pips, and every loop skips entries whose
 * objects have been destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using RoR2.Projectile;
using R2API.Utils;
using R2API;
using RoR2;
using RoR2.Skills;
namespace Bomber
{
    internal class StickyBombController : MonoBehaviour
    {
        /// <summary>
        /// These lists are not created here, so they must be assigned before any method runs.
        /// </summary>
        public List<UnityEngine.GameObject> BombList;
        public List<GameObject> PoppyBombList;
        public List<GameObject> PulseBombList;
        internal static void Awake()
        {
        }
        public void DetonatePoppyBomb()
        {
            // Pulse bombs go off before poppy bombs.
            for (int j = 0; j < PulseBombList.Count; j++)
            {
                if (PulseBombList[j] != null)
                {
                    PulseBombList[j].GetComponent<ProjectileExplosion>().Detonate();
                }
            }
            for (int i = 0; i < PoppyBombList.Count; i++)
            {
                if (PoppyBombList[i] != null)
                {
                    PoppyBombList[i].GetComponent<ProjectileExplosion>().Detonate();
                }
            }
        }
        /// <summary>
        /// The level is passed through to each bomb's bonus blast, which scales it by the target's
        /// max health.
        /// </summary>
        public void Detonate(float level)
        {
            for (int i = 0; i < BombList.Count; i++)
            {
                if (BombList[i] != null)
                {
                    // Each bomb explodes before its bonus blast, and both use the bomb's current
                    // position.
                    BombList[i].GetComponent<ProjectileExplosion>().Detonate();
                    StickyBombBonusController Bonus = BombList[i].GetComponent<StickyBombBonusController>();
                    if (Bonus)
                    {
                        Bonus.DetonateBonus(level);
                    }
                }
            }
        }
        public void DetonateIncreasedDamage(float damageCoefficient, float level)
        {
            for (int i = 0; i < BombList.Count; i++)
            {
                if (BombList[i] != null)
                {
                    // This overwrites the coefficient the bomb was launched with just before it
                    // explodes.
                    BombList[i].GetComponent<ProjectileExplosion>().blastDamageCoefficient = damageCoefficient;
                    BombList[i].GetComponent<ProjectileExplosion>().Detonate();
                    StickyBombBonusController Bonus = BombList[i].GetComponent<StickyBombBonusController>();
                    if (Bonus)
                    {
                        Bonus.DetonateBonus(level);
                    }
                }
            }
        }
        public float BombCount()
        {
            int count = 0;
            // Counts only entries whose objects still exist, so a list of bomb, destroyed bomb,
            // bomb gives 2.
            for (int i = 0; i < this.BombList.Count; i++)
            {
                if (this.BombList[i] != null)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
