/*
 * Death state for the character: on entry it hides the model's StickyBombs child and turns off the
 * character motor, and four seconds later the server removes the body's game object.
 */
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;
using RoR2;
using RoR2.Audio;

namespace Bomber
{
    class BomberDeathMain : GenericCharacterDeath
    {
        private Vector3 previousPosition;
        private float upSpeedVelocity;
        private float upSpeed;
        private Animator modelAnimator;


        public override void OnEnter()
        {
            base.OnEnter();

            Vector3 vector = Vector3.up * 3f;
            Transform modelTransform = base.GetModelTransform();
            if (modelTransform)
            {
                // Hides the bombs carried on the model as soon as the body dies.
                this.FindModelChild("StickyBombs").gameObject.SetActive(false);
                RagdollController component = modelTransform.GetComponent<RagdollController>();
                if (component)
                {
                }
            }
            if (base.characterMotor)
            {
                vector += base.characterMotor.velocity;
                // With the motor disabled, the body no longer moves under its own control while
                // dead.
                base.characterMotor.enabled = false;
            }
            if (base.modelLocator)
            {
                if (base.modelLocator.modelTransform)
                {

                    RagdollController component2 = base.modelLocator.modelTransform.GetComponent<RagdollController>();
                    if (component2)
                    {
                    }
                }
            }
            if (base.cachedModelTransform)
            {
                RagdollController component3 = base.cachedModelTransform.GetComponent<RagdollController>();
                if (component3)
                {
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // fixedAge counts seconds since this state began, so the removal happens 4 s after
            // death and is done only where the server is active.
            if (NetworkServer.active && base.fixedAge > 4f)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Vehicle sits high in the interrupt order, so requests at lower priorities such as skills
        /// or pain cannot replace the death state.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }
    }
}
