// Stand-in for the game's skills, state machines, input and movement (RoR2, RoR2.Skills).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true, isCombatSkill, mustKeyPress, cancelSprintingOnActivation;
        public InterruptPriority interruptPriority;
        public Sprite icon;
        public string skillDescriptionToken, skillName, skillNameToken;
        public string[] keywordTokens;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        /// <summary>
        /// Always the first variant in this stub; the game picks variants[defaultVariantIndex].
        /// </summary>
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}

namespace RoR2
{
    /// <summary>
    /// A skill slot: stock, recharge (held while its state runs when beginSkillCooldownOnSkillEnd),
    /// and overrides, the highest priority and latest of which is the current skill.
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        [SerializeField] private SkillFamily _skillFamily;
        public string skillName;
        public int stock;
        public float rechargeStopwatch;
        SkillDef baseSkillDef;
        readonly List<(object source, SkillDef skillDef, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
        EntityState runningState;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill => baseSkillDef ? baseSkillDef : (baseSkillDef = _skillFamily ? _skillFamily.defaultSkillDef : null);
        public SkillDef skillDef { get; private set; }
        /// <summary>
        /// Only the def's baseMaxStock counts in this stub; the game adds bonus stock granted by
        /// items.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        /// <summary>
        /// This stub applies no cooldown scaling. The game shrinks the interval by the body's
        /// cooldown modifiers, with a 0.5 s floor for intervals longer than that.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        void Awake()
        {
            Assign(baseSkill);
            stock = maxStock;
        }

        void Assign(SkillDef def)
        {
            if (def == skillDef) return;
            skillDef = def;
            rechargeStopwatch = 0f;
            if (def && def.fullRestockOnAssign) stock = maxStock;
            else stock = Math.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add((source, skillDef, priority));
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            Refresh();
        }

        void Refresh() => Assign(overrides.Count == 0 ? baseSkill : overrides.OrderBy(o => o.priority).Last().skillDef);

        public bool CanExecute()
        {
            EntityStateMachine machine = stateMachine;
            return skillDef && stock >= skillDef.requiredStock && machine && !machine.HasPendingState() && machine.CanInterruptState(skillDef.interruptPriority);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            var state = (EntityState)Activator.CreateInstance(skillDef.activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            stateMachine.SetInterruptState(state, skillDef.interruptPriority);
            runningState = state;
            stock -= skillDef.stockToConsume;
            rechargeStopwatch = 0f;
            CharacterBody body = GetComponent<CharacterBody>();
            if (body && skillDef.cancelSprintingOnActivation) body.isSprinting = false;
            return true;
        }

        void FixedUpdate()
        {
            if (!skillDef) return;
            EntityStateMachine machine = stateMachine;
            bool running = runningState != null && machine && (machine.state == runningState || machine.nextState == runningState);
            if (!running) runningState = null;
            if (stock >= maxStock || (running && skillDef.beginSkillCooldownOnSkillEnd)) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
                rechargeStopwatch = 0f;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken, keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    /// <summary>Runs one state at a time: a pending state is entered at the start of the next update.</summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        void Start()
        {
            if (state == null) SetState(Create(initialStateType.stateType != null ? initialStateType : mainStateType));
        }

        static EntityState Create(SerializableEntityStateType type) => (EntityState)Activator.CreateInstance(type.stateType ?? typeof(Idle));

        public bool HasPendingState() => nextState != null;

        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= priority;

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(Create(mainStateType));

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            if (state == newState) newState.OnEnter();
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        void OnDestroy() => state?.OnExit();
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, activateEquipment, jump, sprint;

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    /// <summary>Walks at the body's move speed along moveDirection; forces add a push that fades. No gravity.</summary>
    public class CharacterMotor : MonoBehaviour, KinematicCharacterController.ICharacterController
    {
        public float walkSpeedPenaltyCoefficient = 1f, mass = 100f, airControl = 0.25f;
        public CharacterDirection characterDirection;
        public bool muteWalkMotion, disableAirControlUntilCollision, generateParametersOnAwake, isFlying;
        public Vector3 velocity, moveDirection, pushVelocity;

        /// <summary>
        /// This stub ignores alwaysApply and disableAirControlUntilCollision and keeps the push
        /// apart from the walk velocity. In the game, the motor sets its own
        /// disableAirControlUntilCollision field from that argument.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            pushVelocity += force / mass;
        }

        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            float speed = body ? body.moveSpeed : 7f;
            Vector3 walk = moveDirection.magnitude > 1f ? moveDirection.normalized : moveDirection;
            velocity = walk * speed * walkSpeedPenaltyCoefficient + pushVelocity;
            transform.position += velocity * Time.fixedDeltaTime;
            pushVelocity *= Math.Max(0f, 1f - 8f * Time.fixedDeltaTime);
            if (pushVelocity.sqrMagnitude < 0.01f) pushVelocity = Vector3.zero;
        }
    }

    /// <summary>Puts a body's state machine into a stun; every stun is recorded for the host's status.</summary>
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public bool canBeStunned = true;
        public static readonly List<(GameObject target, float duration)> stuns = new List<(GameObject, float)>();

        public static void SetStunOnObject(GameObject target, float duration)
        {
            stuns.Add((target, duration));
            SetStateOnHurt hurt = target.GetComponent<SetStateOnHurt>();
            if (hurt && hurt.canBeStunned && hurt.targetStateMachine)
                hurt.targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun);
        }
    }
}
