// Stand-in for the game's model, camera, locator, skin and effect components (RoR2), mostly plain settings.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class TemporaryOverlay : MonoBehaviour { }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlay> temporaryOverlays;
        [SerializeField] private SkinnedMeshRenderer mainSkinnedMeshRenderer;

        /// <summary>Puts each renderer's default material on it.</summary>
        internal void UpdateMaterials()
        {
            foreach (RendererInfo info in baseRendererInfos)
                if (info.renderer) info.renderer.sharedMaterial = info.defaultMaterial;
        }
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        [Serializable] public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        [Serializable] public struct ProjectileGhostReplacement { public GameObject projectilePrefab; public GameObject projectileGhostReplacementPrefab; }

        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];

        /// <summary>
        /// Applies the skin to a model copied from rootObject: each object the skin names is found
        /// in the model by its path below rootObject.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            foreach (SkinDef baseSkin in baseSkins ?? new SkinDef[0]) baseSkin.Apply(modelObject);
            var model = modelObject.GetComponent<CharacterModel>();
            if (model)
            {
                model.baseRendererInfos = rendererInfos.Select(info => { info.renderer = Match(info.renderer, modelObject); return info; }).ToArray();
                model.UpdateMaterials();
            }
            foreach (GameObjectActivation activation in gameObjectActivations)
                Match(activation.gameObject.transform, modelObject)?.gameObject.SetActive(activation.shouldActivate);
            foreach (MeshReplacement replacement in meshReplacements)
                if (Match(replacement.renderer, modelObject) is SkinnedMeshRenderer skinned) skinned.sharedMesh = replacement.mesh;
        }

        T Match<T>(T component, GameObject modelObject) where T : Component
        {
            if (!component) return null;
            var path = new List<string>();
            for (Transform t = component.transform; t != rootObject.transform; t = t.parent)
                path.Insert(0, t.gameObject.name);
            Transform found = path.Count == 0 ? modelObject.transform : modelObject.transform.Find(string.Join("/", path));
            return found ? (T)(object)found.GetComponent(component.GetType()) : null;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
        }
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }

    public class CharacterCameraParams : ScriptableObject { }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public Component rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed;
    }

    public class Interactor : MonoBehaviour { public float maxInteractionDistance; }
    public class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    public class SprintEffectController : MonoBehaviour { }

    public class LoopSoundWhileCharacterMoving : MonoBehaviour
    {
        public string startSoundName, stopSoundName;
        public float minSpeed;
        public bool requireGrounded, disableWhileSprinting, applyScale;
    }

    public class SkateSparks : MonoBehaviour
    {
        public float maxStress, minStressForEmission, overspeedStressCoefficient, accelerationStressCoefficient, perpendicularTravelStressCoefficient, maxEmissionRate, landingStress;
        public ParticleSystem leftParticleSystem;
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMax, pitchRangeMin, yawRangeMin, yawRangeMax, pitchGiveupRange, yawGiveupRange, giveupDuration;
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStates.SerializableEntityStateType deathState;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    public class FlickerLight : MonoBehaviour { }

    public class ShakeEmitter : MonoBehaviour
    {
        public float duration, radius, amplitudeTimeDecay;
    }

    public class ObjectScaleCurve : MonoBehaviour
    {
        public bool useOverallCurveOnly;
        public AnimationCurve overallCurve;
        public float timeMax;
        public Vector3 baseScale = Vector3.one;
        float time;

        void Awake() => time = 0f;

        /// <summary>
        /// Scale here comes from overallCurve alone, whatever useOverallCurveOnly holds. The game's
        /// component can also scale each axis by its own curve.
        /// </summary>
        void Update()
        {
            time += Time.deltaTime;
            if (overallCurve != null) transform.localScale = baseScale * overallCurve.Evaluate(timeMax > 0f ? time / timeMax : 1f);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public EffectData effectData;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
    }

    public enum HullClassification { Human, Golem, BeetleQueen }

    public class ViewablesCatalog
    {
        public class Node
        {
            public string name;
            public bool shouldShowUnviewed;
            public Node parent;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.parent = parent; }
        }
    }

    public struct ItemDisplayRule { public GameObject followerPrefab; public string childName; }

    public class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 10 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
        }
    }
}
