// Stand-in for the game's equipment slot, HUD and crosshair, achievements, runs and the namespaces the plug-in only names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;
using UnityEngine;

namespace RoR2
{
    /// <summary>Stock is 1 while it holds equipment that is not cooling down; a press runs the equipment's action.</summary>
    public class EquipmentSlot : MonoBehaviour
    {
        public float cooldownTimer;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        Inventory inventory => characterBody ? characterBody.inventory : null;
        public EquipmentIndex equipmentIndex => inventory ? inventory.currentEquipmentIndex : EquipmentIndex.None;
        /// <summary>
        /// Stock is only ever 0 or 1 in this stub, taken from the held equipment and this timer;
        /// the game counts the inventory's equipment charges, so extra charges can make it more
        /// than 1.
        /// </summary>
        public int stock => equipmentIndex != EquipmentIndex.None && cooldownTimer <= 0f ? 1 : 0;

        public Ray GetAimRay() => GetComponent<InputBankTest>().GetAimRay();

        public bool ExecuteIfReady()
        {
            if (stock <= 0) return false;
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
            if (!PerformEquipmentAction(def)) return false;
            // This stub restarts the timer at the full def.cooldown, while the game shortens
            // equipment cooldowns by the holder's cooldown items.
            cooldownTimer = def.cooldown;
            return true;
        }

        bool PerformEquipmentAction(EquipmentDef equipmentDef) =>
            On.RoR2.EquipmentSlot.Invoke(On.RoR2.EquipmentSlot.performEquipmentAction, (self, def) => false, this, equipmentDef);

        void FixedUpdate()
        {
            cooldownTimer = Math.Max(0f, cooldownTimer - Time.fixedDeltaTime);
            InputBankTest input = GetComponent<InputBankTest>();
            if (input && input.activateEquipment.justPressed) ExecuteIfReady();
        }
    }

    public enum DifficultyIndex { Drizzle, Rainstorm, Monsoon }

    public class RunReport
    {
        public bool isWin;
        public DifficultyIndex difficulty;
        public BodyIndex playerBodyIndex;
    }

    /// <summary>
    /// Run is static in this stub, and Win raises the game-over event at once; in the game, Run is
    /// a component on the running run's object.
    /// </summary>
    public static class Run
    {
        public static event Action<RunReport> onClientGameOverGlobal;

        /// <summary>Ends the run as won on that difficulty, with the local player on that body.</summary>
        public static void Win(DifficultyIndex difficulty, CharacterBody playerBody) =>
            onClientGameOverGlobal?.Invoke(new RunReport { isWin = true, difficulty = difficulty, playerBodyIndex = playerBody ? playerBody.bodyIndex : BodyIndex.None });
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public Type serverTrackerType;

        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.serverTrackerType = serverTrackerType;
        }
    }

    /// <summary>Installs the achievements of a loaded assembly for the local user; a grant unlocks its unlockable once.</summary>
    public static class AchievementManager
    {
        public static readonly List<string> unlocked = new List<string>();
        /// <summary>The one player at this machine; the host points it at the player's master.</summary>
        public static readonly LocalUser localUser = new LocalUser();

        public static void Install(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<RegisterAchievementAttribute>();
                if (attribute == null) continue;
                var achievement = (BaseAchievement)Activator.CreateInstance(type, true);
                achievement.localUser = localUser;
                achievement.unlockableDef = UnlockableCatalog.GetUnlockableDef(attribute.unlockableRewardIdentifier);
                achievement.OnInstall();
            }
        }

        internal static void Grant(BaseAchievement achievement)
        {
            string name = achievement.unlockableDef ? achievement.unlockableDef.cachedName : achievement.GetType().Name;
            if (!unlocked.Contains(name)) unlocked.Add(name);
            achievement.OnUninstall();
        }
    }

    public class LocalUser
    {
        public CharacterMaster cachedMaster;
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public UnlockableDef unlockableDef;
        public LocalUser localUser;
        bool installed;

        public virtual void OnInstall() => installed = true;
        public virtual void OnUninstall() => installed = false;

        public void Grant()
        {
            if (installed) AchievementManager.Grant(this);
        }
    }

    /// <summary>Granted when a run is won on Monsoon by a player on the required body.</summary>
    public abstract class BasePerSurvivorClearGameMonsoonAchievement : BaseAchievement
    {
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public override void OnInstall()
        {
            base.OnInstall();
            Run.onClientGameOverGlobal += OnGameOver;
        }

        public override void OnUninstall()
        {
            Run.onClientGameOverGlobal -= OnGameOver;
            base.OnUninstall();
        }

        void OnGameOver(RunReport report)
        {
            if (report.isWin && report.difficulty >= DifficultyIndex.Monsoon && report.playerBodyIndex == LookUpRequiredBodyIndex()) Grant();
        }
    }
}

namespace RoR2.UI
{
    public class HudElement : MonoBehaviour
    {
        public CharacterBody targetCharacterBody;
        public GameObject hud;
    }

    public class CrosshairController : MonoBehaviour
    {
        [Serializable]
        public struct SpritePosition
        {
            public RectTransform target;
            public Vector3 zeroPosition, onePosition;
        }

        public SpritePosition[] spriteSpreadPositions = new SpritePosition[0];
    }

    /// <summary>Shows the target body's current default crosshair, swapping it when the body's choice changes.</summary>
    public class CrosshairManager : MonoBehaviour
    {
        public CharacterBody targetCharacterBody;
        public GameObject crosshairPrefab, crosshairInstance;

        void Update()
        {
            GameObject wanted = targetCharacterBody ? targetCharacterBody.defaultCrosshairPrefab : null;
            if (wanted == crosshairPrefab && (crosshairInstance || !wanted)) return;
            if (crosshairInstance) Destroy(crosshairInstance);
            crosshairPrefab = wanted;
            crosshairInstance = null;
            if (!wanted) return;
            crosshairInstance = Instantiate(wanted, transform);
            var element = crosshairInstance.GetComponent<HudElement>();
            if (element) element.targetCharacterBody = targetCharacterBody;
        }
    }
}

namespace RoR2.Networking
{
    public static class NetworkManagerSystem { }
}

namespace RoR2.Mecanim
{
    public class AnimatorParameterSetter : MonoBehaviour { }
}

namespace RoR2.Audio
{
    public class NetworkSoundEventDef : ScriptableObject { }
}
