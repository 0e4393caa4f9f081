// Stand-in for R2API: content registration, prefab cloning, language, skins, damage types, stats and items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "com.bepis.r2api";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public string[] SubmoduleNames;
        public R2APISubmoduleDependency(params string[] submoduleNames) { SubmoduleNames = submoduleNames; }
    }

    public static class PrefabAPI
    {
        static GameObject holder;
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();

        /// <summary>A copy named newName that sits under an inactive parent, so it runs nothing.</summary>
        public static GameObject InstantiateClone(GameObject g, string newName, bool registerNetwork = true)
        {
            holder = holder ?? Engine.Holder("PrefabAPIHolder");
            GameObject copy = UnityEngine.Object.Instantiate(g, holder.transform);
            copy.name = newName;
            if (registerNetwork) RegisterNetworkPrefab(copy);
            return copy;
        }

        public static void RegisterNetworkPrefab(GameObject g)
        {
            if (!networkPrefabs.Contains(g)) networkPrefabs.Add(g);
        }
    }

    public static class SoundAPI
    {
        public static readonly List<byte[]> SoundBanks = new List<byte[]>();
    }

    public static class LanguageAPI
    {
        public static void Add(string token, string text) => Language.strings[token] = text;
    }

    public static class LoadoutAPI
    {
        public class SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken;
            public UnlockableDef UnlockableDef;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
            public string Name;
        }

        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left) =>
            new Sprite { name = $"skinIcon {top} {right} {bottom} {left}", texture = new Texture2D() };

        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = info.Name;
            skin.nameToken = info.NameToken;
            skin.icon = info.Icon;
            skin.unlockableDef = info.UnlockableDef;
            skin.rootObject = info.RootObject;
            skin.baseSkins = info.BaseSkins;
            skin.rendererInfos = info.RendererInfos;
            skin.meshReplacements = info.MeshReplacements;
            skin.gameObjectActivations = info.GameObjectActivations;
            skin.projectileGhostReplacements = info.ProjectileGhostReplacements;
            skin.minionSkinReplacements = info.MinionSkinReplacements;
            return skin;
        }
    }

    public static class DamageAPI
    {
        public struct ModdedDamageType
        {
            internal int index;
            public override string ToString() => "ModdedDamageType" + index;
        }

        static int reserved;

        public static ModdedDamageType ReserveDamageType() => new ModdedDamageType { index = ++reserved };

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => damageInfo.moddedDamageTypes.Contains(type.index);

        /// <summary>Carries damage types that the projectile's attacks copy onto their damage.</summary>
        public class ModdedDamageTypeHolderComponent : MonoBehaviour
        {
            public List<int> types;
            public void Add(ModdedDamageType type) => (types = types ?? new List<int>()).Add(type.index);
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            /// <summary>
            /// Only the move speed bonus exists in this stub; R2API's StatHookEventArgs also
            /// carries many other fields, such as health, damage, attack speed, crit and armor
            /// bonuses, that RecalculateStats applies.
            /// </summary>
            public float moveSpeedMultAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public class CustomEquipment
    {
        public EquipmentDef EquipmentDef;
        /// <summary>
        /// The item display rules are dropped in this stub, while R2API's CustomEquipment keeps
        /// them for showing the equipment on character models.
        /// </summary>
        public CustomEquipment(EquipmentDef equipmentDef, ItemDisplayRule[] itemDisplayRules) { EquipmentDef = equipmentDef; }
    }

    public static class ItemAPI
    {
        public static bool Add(CustomEquipment equipment)
        {
            EquipmentCatalog.Register(equipment.EquipmentDef);
            return true;
        }
    }

    /// <summary>Registers content with the game's catalogs; each list is what the game would load.</summary>
    public static class ContentAddition
    {
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<GameObject> masters = new List<GameObject>();
        public static readonly List<GameObject> projectiles = new List<GameObject>();
        public static readonly List<GameObject> effects = new List<GameObject>();
        public static readonly List<Type> entityStates = new List<Type>();

        public static bool AddSkillDef(SkillDef skillDef) { skillDefs.Add(skillDef); return true; }
        public static bool AddSkillFamily(SkillFamily skillFamily) { skillFamilies.Add(skillFamily); return true; }
        public static bool AddBody(GameObject bodyPrefab) { BodyCatalog.Register(bodyPrefab); return true; }
        public static bool AddSurvivorDef(SurvivorDef survivorDef) { survivorDefs.Add(survivorDef); return true; }
        public static bool AddMaster(GameObject masterPrefab) { masters.Add(masterPrefab); return true; }
        public static bool AddProjectile(GameObject projectilePrefab) { projectiles.Add(projectilePrefab); return true; }
        public static bool AddEffect(GameObject effectPrefab) { EffectCatalog.Register(effectPrefab); effects.Add(effectPrefab); return true; }
        public static bool AddBuffDef(BuffDef buffDef) { BuffCatalog.Register(buffDef); return true; }
        public static bool AddUnlockableDef(UnlockableDef unlockableDef) { UnlockableCatalog.Register(unlockableDef); return true; }

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !entityStates.Contains(typeof(T));
            if (wasAdded) entityStates.Add(typeof(T));
            return new SerializableEntityStateType(typeof(T));
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Both arguments are ignored here, whereas R2API's attribute stores the compatibility
        /// level and version strictness for its network mod check.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }

    public static class Reflection
    {
        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        public static void SetFieldValue<T>(this object instance, string fieldName, T value) => Field(instance.GetType(), fieldName).SetValue(instance, value);
        public static T GetFieldValue<T>(this object instance, string fieldName) => (T)Field(instance.GetType(), fieldName).GetValue(instance);
    }
}

namespace R2API.Networking
{
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    public interface INetMessage { }
}
