/*
 * Runtime components for the AA equipment. AAController sits on the body that carries the
 * equipment. While it has no bomb, it keeps an indicator on the world point under the equipment
 * aim ray and stores that point in position. Once Hook's ProjectileController_Start sets bomb, it
 * counts stopwatch and removes the indicator, and Hook's PerformEquipmentAction fires at position
 * and later calls Detonate. AABehaviour sits on the bomb projectile itself: while the ghost's
 * sphere is active, it grows the blast radius and damage coefficient every physics step and
 * alternates the model's emission colour with a sound.
 */
using System;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Bomber
{
    internal class AABehaviour : MonoBehaviour
    {
        static GameObject bomb;
        GameObject ghost;

        CharacterBody body;
        RoR2.Projectile.ProjectileImpactExplosion explosion;
        /// <summary>
        /// Static, so every AA bomb adds to the same running total.
        /// </summary>
        public static float duration;
        float sphereScale = 31.5f;
        float effectScale = 60f;

        /// <summary>
        /// Seconds into the current red/yellow flash cycle; FixedUpdate sets it negative to wait
        /// before the next red phase.
        /// </summary>
        float sfxStopwatch;

        MeshRenderer renderer;
        Transform sphere;
        Material AAMatInstance;

        /// <summary>
        /// Parts are looked up on the controller's ghostPrefab. The explosion branch reads ghost,
        /// so it relies on the ghost having been found first.
        /// </summary>
        private void OnEnable()
        {
            CharacterBody newBody = base.gameObject.GetComponent<CharacterBody>();
            if (newBody)
            {
                body = newBody;
            }
            RoR2.Projectile.ProjectileController newController = base.gameObject.GetComponent<RoR2.Projectile.ProjectileController>();
            if (newController && newController.ghostPrefab)
            {
                ghost = newController.ghostPrefab;
            }
            RoR2.Projectile.ProjectileImpactExplosion newExplosion = base.gameObject.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();
            if (newExplosion)
            {

                explosion = newExplosion;
                GameObject model = ghost.transform.Find("BomberAAGhostPrefab0").GetComponent<ModelLocator>().modelTransform.gameObject;

                if (model)
                {
                    GameObject newModel = model.transform.Find("AAmodel(Clone)").gameObject;
                    if (newModel)
                    {
                        renderer = newModel.GetComponent<MeshRenderer>();
                        if (renderer)
                        {
                            // A copy of the material is made so that changing its emission colour
                            // does not change the shared material asset.
                            AAMatInstance = Instantiate(renderer.material);
                            renderer.material = AAMatInstance;
                        }
                    }

                    sphere = model.transform.Find("Sphere");
                }
            }
        }

        /// <summary>
        /// Colour is checked every step, but sfxStopwatch only advances while the sphere is active.
        /// From 0 it is red until 0.4; at 0.4 the SpecOut sound plays, the colour turns yellow and
        /// the watch drops to -2. It then climbs 2 s back to 0 and turns red again, a 2.4 s cycle
        /// of 2 s yellow and 0.4 s red.
        /// </summary>
        private void FixedUpdate()
        {

            if (renderer && sfxStopwatch >= 0 && sfxStopwatch < 0.4f)
            {
                AAMatInstance.SetColor("_EmColor", Color.red);
            }
            if (sfxStopwatch >= 0.4f && renderer)
            {
                AkSoundEngine.PostEvent(Sounds.SpecOut, base.gameObject);
                AAMatInstance.SetColor("_EmColor", Color.yellow);
                sfxStopwatch = -2;
            }

            if (explosion && sphere && sphere.gameObject.activeSelf)
            {
                duration += Time.fixedDeltaTime;
                sfxStopwatch += Time.fixedDeltaTime;
                // Each second the sphere is active adds 1 to the blast radius and 1 to the damage
                // coefficient, so after 5 s both are 5 above their prefab values.
                explosion.blastRadius += Time.fixedDeltaTime;
                explosion.blastDamageCoefficient += Time.fixedDeltaTime;
            }
        }

        private void OnDisable()
        {
            if (explosion)
            {
                // The sound plays whenever a bomb that has the explosion component is disabled or
                // destroyed.
                Util.PlaySound("item_void_critGlasses_01", base.gameObject);
            }
            if (bomb)
            {
                Destroy(bomb);
            }
        }
    }


    internal class AAController : MonoBehaviour
    {
        internal GameObject bomb;
        CharacterBody body;
        internal GameObject indicatorInstance;
        /// <summary>
        /// Longest reach of the aim raycast that places the indicator.
        /// </summary>
        float maxDistance = 1000f;
        Ray aimRay;
        internal Vector3 position;
        /// <summary>
        /// Seconds since the current bomb appeared. PerformEquipmentAction only detonates once this
        /// reaches 3.
        /// </summary>
        internal float stopwatch;

        private void OnEnable()
        {
            CharacterBody newBody = gameObject.GetComponent<CharacterBody>();
            if (newBody)
            {
                body = newBody;
            }
        }

        /// <summary>
        /// Zeroing both lifetimes makes ProjectileImpactExplosion treat the bomb as expired, so it
        /// explodes on its next update. The effect scale is blastRadius / 1000, for example 0.025
        /// for a radius of 25.
        /// </summary>
        public void Detonate() //public for hooks
        {
            if (bomb)
            {
                RoR2.Projectile.ProjectileImpactExplosion bombExplosion = bomb.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();
                if (bombExplosion)
                {
                    bombExplosion.lifetimeAfterImpact = 0;
                    bombExplosion.lifetime = 0;
                    EffectManager.SpawnEffect(Prefabs.AAEffect, new EffectData
                    {
                        origin = bomb.transform.position,
                        scale = bombExplosion.blastRadius / 1000
                    }, true);
                }
            }
        }

        /// <summary>
        /// Runs every frame on the equipment holder. With no bomb, it aims and keeps stopwatch at
        /// zero. Once a bomb exists, it counts time and removes the indicator.
        /// </summary>
        void Update()
        {
            if (body && body.equipmentSlot)
            {
                aimRay = body.equipmentSlot.GetAimRay();
                if (!bomb)
                {
                    stopwatch = 0;
                    if (!indicatorInstance)
                    {
                        // The indicator is only created while the equipment has stock. It is
                        // placed on the following frames by the branch below.
                        if (body.equipmentSlot.stock > 0)
                        {
                            indicatorInstance = UnityEngine.Object.Instantiate(Prefabs.AAIndicator);
                        }
                    }
                    else
                    {

                        // Only world geometry is hit, so the indicator rests on terrain and not on
                        // characters. When the ray misses, position keeps the last hit point.
                        if (Physics.Raycast(aimRay, out RaycastHit raycastHit, maxDistance, LayerIndex.world.mask))
                        {
                            indicatorInstance.transform.position = raycastHit.point;
                            indicatorInstance.transform.up = raycastHit.normal;
                            position = indicatorInstance.transform.position;

                        }
                    }
                }
                else
                {
                    stopwatch += Time.deltaTime;
                    if (indicatorInstance)
                    {
                        UnityEngine.Object.Destroy(indicatorInstance);
                    }
                }
            }
        }
        /// <summary>
        /// Removing the controller also removes its bomb and its aim indicator; Update makes a new
        /// indicator if the controller is enabled again.
        /// </summary>
        private void OnDisable()
        {
            if (bomb)
            {
                Destroy(bomb);
            }
            if (indicatorInstance)
            {
                Destroy(indicatorInstance);
            }
        }
    }
}
