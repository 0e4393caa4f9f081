// Stand-in for the game's entity states (EntityStates): the base states the plug-in's states build on, and the game states it names.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;
        public SerializableEntityStateType(Type stateType) { typeName = stateType?.AssemblyQualifiedName; }
        public Type stateType => typeName == null ? null : Type.GetType(typeName);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub; in the game it depends on which side has network authority
        /// over the object.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => gameObject.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => gameObject.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => gameObject.GetComponent<CharacterDirection>();
        public InputBankTest inputBank => gameObject.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => gameObject.GetComponent<SkillLocator>();
        public ModelLocator modelLocator => gameObject.GetComponent<ModelLocator>();
        public HealthComponent healthComponent => gameObject.GetComponent<HealthComponent>();
        public Transform cachedModelTransform => GetModelTransform();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator() => GetModelTransform() ? GetModelTransform().GetComponent<Animator>() : null;
        public ChildLocator GetModelChildLocator() => GetModelTransform() ? GetModelTransform().GetComponent<ChildLocator>() : null;
        public Transform FindModelChild(string childName) => GetModelChildLocator()?.FindChild(childName);

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);

        /// <summary>
        /// The snap argument is ignored in this stub.
        /// </summary>
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            if (characterDirection) characterDirection.moveVector = aimRay.direction;
            if (characterBody) characterBody.SetAimTimer(duration);
        }

        /// <summary>Animations are recorded on the model's animator, so the host can show them.</summary>
        public void PlayAnimation(string layerName, string animationStateName) => Record(layerName, animationStateName);
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) => Record(layerName, animationStateName);
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => Record(layerName, animationStateName);

        void Record(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.played.Add(layerName + "/" + animationStateName);
        }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat => characterBody ? characterBody.attackSpeed : 1f;
        public bool RollCrit() => characterBody && characterBody.RollCrit();
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    public class Idle : EntityState { }

    /// <summary>A body's first state: it goes straight on to the machine's main state.</summary>
    public class SpawnTeleporterState : BaseState
    {
        public override void OnEnter() => outer.SetNextStateToMain();
    }

    public class BaseCharacterMain : BaseState { }

    /// <summary>Moves the body from its input bank and runs each skill whose button is down.</summary>
    public class GenericCharacterMain : BaseCharacterMain
    {
        /// <summary>
        /// Jumping is not handled in this stub, unlike the game's GenericCharacterMain; only
        /// movement, facing and the four skills are.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            InputBankTest input = inputBank;
            if (!input) return;
            if (characterMotor) characterMotor.moveDirection = input.moveVector;
            if (characterDirection && input.moveVector != Vector3.zero) characterDirection.moveVector = input.moveVector;
            SkillLocator skills = skillLocator;
            if (!skills) return;
            Handle(skills.primary, input.skill1);
            Handle(skills.secondary, input.skill2);
            Handle(skills.utility, input.skill3);
            Handle(skills.special, input.skill4);
        }

        static void Handle(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && button.down && (!skill.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }

    public class GenericCharacterDeath : BaseState { }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace EntityStates.Commando
{
    public class DeathState : GenericCharacterDeath { }
}

namespace EntityStates.GolemMonster
{
    public class ChargeLaser : BaseState
    {
        public static GameObject laserPrefab;
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab;
    }
}

namespace EntityStates.Treebot.Weapon
{
    public class FireSyringe : BaseState { }
}

namespace EntityStates.CaptainSupplyDrop
{
    public class BaseCaptainSupplyDropState : BaseState { }

    public class EntryState : BaseCaptainSupplyDropState
    {
        public float duration = 0.5f;
    }

    public class HitGroundState : BaseCaptainSupplyDropState
    {
        public static float impactBulletDistance = 10f;
        public static float impactBulletRadius = 1f;
        public static GameObject effectPrefab;
    }

    public class DeployState : BaseCaptainSupplyDropState { }
}
