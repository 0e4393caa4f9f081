// Stand-in for the game's bodies, health, damage, teams, masters, inventories, items, buffs, equipment and catalogs (RoR2).
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2 }
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Poison, WeakPoint, CritHeal, Fragile, DeathMark, Sniper, Void }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, Stun1s = 32,
        IgniteOnHit = 128, BypassOneShotProtection = 256, AOE = 1 << 17
    }

    public struct ProcChainMask { public uint mask; }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        internal readonly List<int> moddedDamageTypes = new List<int>();
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
        public bool hideAllyCardDisplay;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, IsGoo = 16, ImmuneToExecutes = 32, SprintAnyDirection = 64
        }

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState, wasLucky, hideCrosshair, isChampion;
        public float mainRootSpeed;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower;
        public float baseDamage = 12f, levelDamage, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit = 1f, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public GameObject _defaultCrosshairPrefab;
        public Transform aimOriginTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public GameObject currentVehicle;
        public uint skinIndex;
        public GameObject preferredPodPrefab;
        public Color bodyColor;
        public BodyIndex bodyIndex = BodyIndex.None;

        public float level = 1f;
        public float maxHealth, moveSpeed, damage, attackSpeed, crit, armor;
        public bool isSprinting;
        public CharacterMaster master;
        int[] buffs = new int[0];
        List<(BuffIndex index, float timer)> timedBuffs = new List<(BuffIndex, float)>();
        float aimTimer;

        public GameObject defaultCrosshairPrefab => _defaultCrosshairPrefab;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Inventory inventory => master ? master.inventory : null;
        public bool isPlayerControlled => master && master.GetComponent<PlayerCharacterMasterController>();
        public bool isFlying => !characterMotor || characterMotor.isFlying;
        public Vector3 corePosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position;

        void Awake()
        {
            bodyIndex = BodyCatalog.FindBodyIndex(gameObject.name.Replace("(Clone)", ""));
            RecalculateStats();
        }

        void Start()
        {
            RecalculateStats();
            if (healthComponent) healthComponent.health = maxHealth;
        }

        /// <summary>Stats from level, then the modifiers that RecalculateStatsAPI gathers.</summary>
        public void RecalculateStats()
        {
            float levelBonus = level - 1f;
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Raise(this);
            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            damage = baseDamage + levelDamage * levelBonus;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levelBonus;
            crit = baseCrit + levelCrit * levelBonus;
            armor = baseArmor + levelArmor * levelBonus;
            // Only the level terms and the moveSpeedMultAdd bonus feed these stats here; the
            // game's RecalculateStats also folds in items, buffs and the other RecalculateStatsAPI
            // fields.
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * levelBonus) * (1f + args.moveSpeedMultAdd) * (isSprinting ? sprintingSpeedMultiplier : 1f);
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public void SetAimTimer(float duration) => aimTimer = duration;

        public int GetBuffCount(BuffIndex buffIndex) => (int)buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        public bool HasBuff(BuffDef buffDef) => buffDef && GetBuffCount(buffDef.buffIndex) > 0;

        public void AddBuff(BuffIndex buffIndex)
        {
            if (buffs.Length <= (int)buffIndex) Array.Resize(ref buffs, (int)buffIndex + 1);
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (def.canStack || buffs[(int)buffIndex] == 0) buffs[(int)buffIndex]++;
            RecalculateStats();
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            if (GetBuffCount(buffIndex) == 0) return;
            buffs[(int)buffIndex]--;
            if (buffs[(int)buffIndex] == 0) OnBuffFinalStackLost(BuffCatalog.GetBuffDef(buffIndex));
            RecalculateStats();
        }

        /// <summary>A buff that runs out after duration seconds; a buff that cannot stack has its timer renewed.</summary>
        public void AddTimedBuff(BuffIndex buffIndex, float duration)
        {
            int i = timedBuffs.FindIndex(t => t.index == buffIndex);
            if (i >= 0 && !BuffCatalog.GetBuffDef(buffIndex).canStack)
            {
                timedBuffs[i] = (buffIndex, Math.Max(timedBuffs[i].timer, duration));
                return;
            }
            timedBuffs.Add((buffIndex, duration));
            AddBuff(buffIndex);
        }

        public void AddTimedBuffAuthority(BuffIndex buffIndex, float duration) => AddTimedBuff(buffIndex, duration);

        public IEnumerable<(BuffDef buff, float timer)> activeBuffs =>
            Enumerable.Range(0, buffs.Length).Where(i => buffs[i] > 0)
                .Select(i => (BuffCatalog.GetBuffDef((BuffIndex)i), timedBuffs.Where(t => (int)t.index == i).Select(t => t.timer).DefaultIfEmpty(0f).Max()));

        void FixedUpdate()
        {
            aimTimer -= Time.fixedDeltaTime;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                (BuffIndex index, float timer) = timedBuffs[i];
                timedBuffs[i] = (index, timer - Time.fixedDeltaTime);
                if (timer - Time.fixedDeltaTime <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(index);
                }
            }
        }

        void OnBuffFinalStackLost(BuffDef buffDef) =>
            On.RoR2.CharacterBody.Invoke(On.RoR2.CharacterBody.onBuffFinalStackLost, (self, def) => { }, this, buffDef);

        public void OnEquipmentGained(EquipmentDef equipmentDef) =>
            On.RoR2.CharacterBody.Invoke(On.RoR2.CharacterBody.onEquipmentGained, (self, def) => { }, this, equipmentDef);

        public void OnEquipmentLost(EquipmentDef equipmentDef) =>
            On.RoR2.CharacterBody.Invoke(On.RoR2.CharacterBody.onEquipmentLost, (self, def) => { }, this, equipmentDef);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f, shield, barrier, magnetiCharge, globalDeathEventChanceCoefficient = 1f;
        public CharacterBody body;
        public bool dontShowHealthbar;
        /// <summary>The damage this component took, for the host's status.</summary>
        public readonly List<DamageInfo> taken = new List<DamageInfo>();

        public float fullHealth => body ? body.maxHealth : 100f;
        public float combinedHealthFraction => fullHealth > 0f ? (health + shield) / fullHealth : 0f;
        public bool alive => health > 0f;

        void Awake() => body = GetComponent<CharacterBody>();

        public void TakeDamage(DamageInfo damageInfo) =>
            On.RoR2.HealthComponent.Invoke(On.RoR2.HealthComponent.takeDamage, TakeDamageProcess, this, damageInfo);

        /// <summary>Crits double the damage and armor reduces it; health does not go below zero.</summary>
        static void TakeDamageProcess(HealthComponent self, DamageInfo damageInfo)
        {
            // This stub ignores shield, barrier and the damage type flags: the game's
            // HealthComponent spends barrier and shield before health, and a NonLethal hit there
            // leaves at least 1 health.
            if (!self.alive) return;
            float damage = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float armor = self.body ? self.body.armor : 0f;
            damage *= armor >= 0f ? 1f - armor / (armor + 100f) : 2f - 100f / (100f - armor);
            damageInfo.damage = damage;
            self.health = Math.Max(0f, self.health - damage);
            self.taken.Add(damageInfo);
            if (self.body && self.body.characterMotor && damageInfo.force != Vector3.zero)
                self.body.characterMotor.ApplyForce(damageInfo.force, false, false);
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;
        public TeamIndex teamIndex => healthComponent && healthComponent.body ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
        public Collider collider => GetComponent<Collider>();
    }

    public class PlayerCharacterMasterController : MonoBehaviour { }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject bodyObject = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            body.master = this;
            bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            body.RecalculateStats();
            return body;
        }

        public void OnInventoryChanged() =>
            On.RoR2.CharacterMaster.Invoke(On.RoR2.CharacterMaster.onInventoryChanged, self => { if (self.body) self.body.RecalculateStats(); }, this);
    }

    public class Inventory : MonoBehaviour
    {
        int[] itemStacks = new int[0];
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        public int GetItemCount(ItemDef itemDef) => itemDef && (int)itemDef.itemIndex < itemStacks.Length ? itemStacks[(int)itemDef.itemIndex] : 0;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (itemStacks.Length <= (int)itemDef.itemIndex) Array.Resize(ref itemStacks, (int)itemDef.itemIndex + 1);
            itemStacks[(int)itemDef.itemIndex] = Math.Max(0, itemStacks[(int)itemDef.itemIndex] + count);
            GetComponent<CharacterMaster>()?.OnInventoryChanged();
        }

        /// <summary>Changes the held equipment; the body loses the old one and gains the new one.</summary>
        public void SetEquipmentIndex(EquipmentIndex index)
        {
            if (index == currentEquipmentIndex) return;
            EquipmentIndex old = currentEquipmentIndex;
            currentEquipmentIndex = index;
            var master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (body && old != EquipmentIndex.None) body.OnEquipmentLost(EquipmentCatalog.GetEquipmentDef(old));
            if (body && index != EquipmentIndex.None) body.OnEquipmentGained(EquipmentCatalog.GetEquipmentDef(index));
            if (master) master.OnInventoryChanged();
        }
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef StickyBomb = new ItemDef { name = "StickyBomb", itemIndex = (ItemIndex)0 };
            public static readonly ItemDef SecondarySkillMagazine = new ItemDef { name = "SecondarySkillMagazine", itemIndex = (ItemIndex)1 };
            public static ItemDef Find(string name) => new[] { StickyBomb, SecondarySkillMagazine }.FirstOrDefault(i => i.name == name);
        }
    }

    public class EliteDef : ScriptableObject { }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor;
        public bool canStack, isDebuff;
        public EliteDef eliteDef;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class EquipmentDef : ScriptableObject
    {
        public ColorCatalog.ColorIndex colorIndex;
        public bool appearsInMultiPlayer, appearsInSinglePlayer, canBeRandomlyTriggered, canDrop, enigmaCompatible, isBoss, isLunar;
        public float cooldown;
        public string nameToken, descriptionToken, pickupToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public Func<string> getHowToUnlockString, getUnlockedString;
        public Sprite achievementIcon;
        public int sortScore;
        public bool hidden;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public static class BodyCatalog
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();

        internal static void Register(GameObject bodyPrefab)
        {
            bodyPrefabs.Add(bodyPrefab);
            bodyPrefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)(bodyPrefabs.Count - 1);
        }

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(b => b.name == bodyName);
    }

    public static class BuffCatalog
    {
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        internal static void Register(BuffDef buffDef)
        {
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
        }

        /// <summary>
        /// An index outside the list throws here, while the game's BuffCatalog.GetBuffDef returns
        /// null for an index it does not hold.
        /// </summary>
        public static BuffDef GetBuffDef(BuffIndex index) => buffDefs[(int)index];
    }

    public static class EquipmentCatalog
    {
        public static readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();

        internal static void Register(EquipmentDef equipmentDef)
        {
            equipmentDef.equipmentIndex = (EquipmentIndex)equipmentDefs.Count;
            equipmentDefs.Add(equipmentDef);
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index == EquipmentIndex.None ? null : equipmentDefs[(int)index];
    }

    public static class UnlockableCatalog
    {
        public static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static void Register(UnlockableDef def) => unlockableDefs.Add(def);
        public static UnlockableDef GetUnlockableDef(string name) => unlockableDefs.FirstOrDefault(u => u.cachedName == name);
    }

    public static class EffectCatalog
    {
        public static readonly List<GameObject> effects = new List<GameObject>();
        internal static void Register(GameObject effect) { if (!effects.Contains(effect)) effects.Add(effect); }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            ["UNLOCKED_FORMAT"] = "{0}: {1}",
            ["UNLOCK_VIA_FORMAT"] = "Unlock via {0}: {1}",
        };

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public static class Util
    {
        /// <summary>
        /// The master is ignored in this stub, so no luck applies; the game's CheckRoll rerolls by
        /// the luck of the given master.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);

        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.Post(soundString, gameObject);
    }
}
