// Stand-in for the character controller, the input library's UI effect, the emote API and the sound engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController { }
    public enum StepHandlingMethod { None, Standard, Extra }
    public enum RigidbodyInteractionType { None, Kinematic, SimulatedDynamic }

    /// <summary>
    /// Holds settings only in this stub and moves nothing, unlike the library's motor.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController;
        public CapsuleCollider Capsule;
        public Rigidbody Rigidbody;
        public bool DetectDiscreteCollisions, PreventSnappingOnLedges, PreserveAttachedRigidbodyMomentum, HasPlanarConstraint, LedgeHandling, InteractiveRigidbodyHandling, SafeMovement;
        public float GroundDetectionExtraDistance, MaxStepHeight, MinRequiredStepDepth, MaxStableSlopeAngle, MaxStableDistanceFromLedge, MaxStableDenivelationAngle;
        public RigidbodyInteractionType RigidbodyInteractionType;
        public Vector3 PlanarConstraintAxis;
        public StepHandlingMethod StepHandling;
    }
}

namespace Rewired.ComponentControls.Effects
{
    /// <summary>Turns its object about one axis each frame.</summary>
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum Speed { Stopped, Slow, Fast }
        public enum RotationAxis { X, Y, Z }
        public Speed speed;
        public float slowRotationSpeed = 15f, fastRotationSpeed = 30f;
        public RotationAxis rotateAroundAxis;
        public Space relativeTo;
        public bool reverse;

        void Update()
        {
            float degrees = (speed == Speed.Fast ? fastRotationSpeed : speed == Speed.Slow ? slowRotationSpeed : 0f) * Time.deltaTime * (reverse ? -1f : 1f);
            Vector3 axis = rotateAroundAxis == RotationAxis.X ? Vector3.right : rotateAroundAxis == RotationAxis.Y ? Vector3.up : Vector3.forward;
            transform.Rotate(axis, degrees, relativeTo);
        }
    }
}

namespace EmotesAPI
{
    public class BoneMapper : MonoBehaviour
    {
        public string currentAnimation = "none";
    }

    public static class CustomEmotesAPI
    {
        public delegate void AnimationChanged(string newAnimation, BoneMapper mapper);
        public static event AnimationChanged animChanged;

        /// <summary>Puts a copy of the rig, named after the body and carrying a BoneMapper, under the body prefab's model.</summary>
        public static void ImportArmature(GameObject bodyPrefab, GameObject rigToAnimate, bool jank, int meshPos = 0, bool hideMeshes = true)
        {
            Transform model = bodyPrefab.GetComponent<RoR2.ModelLocator>().modelTransform;
            GameObject rig = UnityEngine.Object.Instantiate(rigToAnimate, model);
            rig.name = bodyPrefab.name;
            rig.AddComponent<BoneMapper>();
        }

        /// <summary>Plays an emote on the mapper; "none" ends it.</summary>
        public static void PlayAnimation(string animationName, BoneMapper mapper)
        {
            mapper.currentAnimation = animationName;
            animChanged?.Invoke(animationName, mapper);
        }
    }
}

/// <summary>The sound engine: every event posted is recorded so the host can show it.</summary>
public static class AkSoundEngine
{
    public static readonly List<string> posted = new List<string>();
    static uint playingId;

    public static uint PostEvent(uint eventId, GameObject gameObject) => Post(eventId.ToString(), gameObject);
    public static uint PostEvent(string eventName, GameObject gameObject) => Post(eventName, gameObject);

    internal static uint Post(string name, GameObject gameObject)
    {
        posted.Add(gameObject ? $"{name}@{gameObject.name}" : name);
        return ++playingId;
    }

    /// <summary>
    /// Does nothing in this stub; the sound engine stops the playing event.
    /// </summary>
    public static void StopPlayingID(uint id) { }
}
