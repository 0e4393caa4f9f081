/*
 * Adds a bonus area blast at a sticky bomb's position, scaled by a stored target max health and a
 * level. StickyBombController calls DetonateBonus right after it explodes the bomb. The blast
 * fires only on the server and only when the object has a ProjectileController, whose owner
 * supplies the attacker and the team.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

using RoR2.Projectile;
namespace Bomber
{
    class StickyBombBonusController : MonoBehaviour
    {

        /// <summary>
        /// At its default of zero, the bonus blast deals no damage.
        /// </summary>
        public float targetMaxHealth;

        public void DetonateBonus(float level)
        {
            if (NetworkServer.active)
            {
                ProjectileController projectileController = base.gameObject.GetComponent<ProjectileController>();
                if (projectileController)
                {
                    // Damage is the target's max health times (0.005 + 0.0013 × level). For 1000 max
                    // health at level 10, that is 1000 × 0.018 = 18. It cannot crit or proc, and it
                    // pushes nothing.
                    BlastAttack attack = new BlastAttack
                    {
                        attacker = projectileController.owner,
                        inflictor = projectileController.owner,
                        teamIndex = TeamComponent.GetObjectTeam(projectileController.owner),
                        baseDamage = targetMaxHealth * (0.005f + 0.0013f * level),
                        baseForce = 0f,

                        position = base.gameObject.transform.position,
                        radius = 10f,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        crit = false,
                        procCoefficient = 0,
                        damageColorIndex = DamageColorIndex.WeakPoint,
                        falloffModel = BlastAttack.FalloffModel.SweetSpot
                    };

                    // The blast has a radius of 10 with sweet-spot falloff. It never hits its
                    // owner, and the owner's team decides which bodies it can hurt.
                    attack.Fire();
                }
            }
        }
    }

}
