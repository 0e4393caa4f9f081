/*
 * Makes a projectile push and hurt nearby bodies when it is disabled. Start caches the
 * projectile's owner and that owner's CharacterBody. OnDisable searches a 12-unit sphere around
 * the projectile's position and pushes each found body that has a character motor straight away
 * from that point. On the server it also damages those bodies for four times the owner's damage,
 * but only ones that are off the player team or whose name contains DragonBomberBody.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using RoR2.Networking;
using RoR2;
using RoR2.Mecanim;
namespace Bomber
{
    class BounceBehaviour : MonoBehaviour
    {
        private SphereSearch sphereSearch = new SphereSearch();
        private GameObject owner;
        private CharacterBody body;
        /// <summary>
        /// The force is applied along a unit direction, so every pushed body gets the same
        /// magnitude whatever its distance.
        /// </summary>
        private float force = 12000f;
        private float radius = 12f;

        void Start()
        {
            ProjectileController projectileController = base.GetComponent<ProjectileController>();
            if (projectileController)
            {
                if (projectileController.owner)
                {
                    owner = projectileController.owner;
                    // owner and body stay null when there is no ProjectileController or no owner.
                    // The server-side damage in OnDisable reads body.damage, so it relies on Start
                    // having set them.
                    body = owner.GetComponent<CharacterBody>();
                }
            }
        }
        private void OnDisable()
        {
            this.sphereSearch = new SphereSearch();
            this.sphereSearch.origin = base.transform.position;
            this.sphereSearch.radius = this.radius;
            this.sphereSearch.mask = LayerIndex.entityPrecise.mask;
            this.sphereSearch.origin = base.transform.position;
            // The search keeps one hurtbox per entity on the precise entity layer, nearest first.
            // A body with several hurtboxes is therefore pushed and hit only once.
            HurtBox[] hurtBoxes = this.sphereSearch.RefreshCandidates().FilterCandidatesByDistinctHurtBoxEntities().OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes();
            for (int i = 0; i < hurtBoxes.Length; i++)
            {
                if (hurtBoxes[i] && hurtBoxes[i].healthComponent && hurtBoxes[i].healthComponent.body && hurtBoxes[i].healthComponent.body.characterMotor)
                {
                   // The direction runs from the blast centre to the body's core position.
                   hurtBoxes[i].healthComponent.body.characterMotor.ApplyForce((hurtBoxes[i].healthComponent.body.corePosition - base.transform.position).normalized * this.force, true, false);
                    // The push runs on every peer, but damage is dealt only on the server, and
                    // clients move on to the next hurtbox. Player-team bodies not named
                    // DragonBomberBody are pushed without being hurt, and a proc coefficient of
                    // zero means the hit triggers no item effects.
                    if (hurtBoxes[i].healthComponent.body.name.Contains("DragonBomberBody") || hurtBoxes[i].healthComponent.body.teamComponent.teamIndex != TeamIndex.Player)
                    {
                        if (!NetworkServer.active)
                        {
                            continue;
                        }
                        DamageInfo damageInfo = new DamageInfo
                        {
                            attacker = this.owner,
                            damage = this.body.damage * 4f,
                            damageColorIndex = DamageColorIndex.Void,
                            damageType = DamageType.AOE,
                            inflictor = this.owner,
                           position = hurtBoxes[i].healthComponent.body.corePosition,
                            procCoefficient = 0f
                        };
                        hurtBoxes[i].healthComponent.TakeDamage(damageInfo);
                    }
                }
            }
        }
    }
}
