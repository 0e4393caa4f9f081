/*
 * Defines two unlockables for the Bomber survivor and the achievements that grant them.
 * RegisterUnlockables builds each UnlockableDef through NewUnlockable, which adds name and
 * description language tokens and sets a cachedName. That cachedName must match the unlockable ID
 * string in the matching achievement's RegisterAchievement attribute, since that string is what
 * ties an achievement to its reward. SurvivorChallenge grants once the local player's inventory
 * holds 20 Sticky Bombs, and BomberMonsoonChallenge reuses the game's per-survivor Monsoon-clear
 * base keyed to the DragonBomberBody body index. RegisterUnlockables reads Assets.MainAssetBundle
 * and Assets.charPortraitSkin, so Assets.PopulateAssets must run before it.
 */
using System;
using R2API;
using RoR2;
using UnityEngine;
using RoR2.Achievements;

namespace Bomber
{
    internal class Achievements
    {
        /// <summary>
        /// Both defs stay null until RegisterUnlockables runs.
        /// </summary>
        internal static UnlockableDef bomberUnlockDef;
        internal static UnlockableDef bomberMasteryDef;

        public static void RegisterUnlockables()
        {
            // The identifier "SURVIVORUNLOCKABLE" yields the cachedName
            // "ACHIEVEMENT_BOMBER_SURVIVORUNLOCKABLE_UNLOCKABLE_ID", which is the exact reward
            // string in SurvivorChallenge's attribute.
            bomberUnlockDef = NewUnlockable<SurvivorChallenge>("SURVIVORUNLOCKABLE", Assets.MainAssetBundle.LoadAsset<Sprite>("portrait"), "Demolitionist", "Pickup 20 Sticky Bombs in a single run.");
            bomberMasteryDef = NewUnlockable<BomberMonsoonChallenge>("MASTERYUNLOCKABLE", Assets.charPortraitSkin, "Bomber: Mastery", "As Bomber, beat the game or obliterate on Monsoon.");
        }

        /// <summary>
        /// All keys share one prefix, so the identifier "MASTERYUNLOCKABLE" gives the tokens
        /// ACHIEVEMENT_BOMBER_MASTERYUNLOCKABLE_NAME and
        /// ACHIEVEMENT_BOMBER_MASTERYUNLOCKABLE_DESCRIPTION and the ID
        /// ACHIEVEMENT_BOMBER_MASTERYUNLOCKABLE_UNLOCKABLE_ID.
        /// </summary>
        internal static UnlockableDef NewUnlockable<T>(string AchievementIdentifier, Sprite Icon, string Title, string Description) where T : BaseAchievement
        {
            var AchievementName = "ACHIEVEMENT_BOMBER_";

            var def = ScriptableObject.CreateInstance<UnlockableDef>();
            var langName = AchievementName + AchievementIdentifier + "_NAME";
            var langDesc = AchievementName + AchievementIdentifier + "_DESCRIPTION";
            LanguageAPI.Add(langName, Title);
            LanguageAPI.Add(langDesc, Description);
            def.cachedName = AchievementName + AchievementIdentifier + "_UNLOCKABLE_ID";
            // The lambdas resolve the tokens each time they are called, so the unlock text follows
            // the language in use at display time rather than at registration.
            Func<string> GetHowToUnlock = () => Language.GetStringFormatted("UNLOCK_VIA_FORMAT", Language.GetString(langName), Language.GetString(langDesc));
            Func<string> GetUnlocked = () => Language.GetStringFormatted("UNLOCKED_FORMAT", Language.GetString(langName), Language.GetString(langDesc));
            def.getHowToUnlockString = GetHowToUnlock;
            def.getUnlockedString = GetUnlocked;
            def.achievementIcon = Icon;
            def.sortScore = 200;
            def.hidden = false;
            // Registering through ContentAddition puts the def into the game's content, where the
            // achievement system can find it by cachedName.
            ContentAddition.AddUnlockableDef(def);

            return def;
        }
    }



    /// <summary>
    /// The second argument must equal the cachedName built in NewUnlockable. The two nulls give the
    /// achievement no prerequisite achievement and no server tracker.
    /// </summary>
    [RegisterAchievement("BOMBER_SURVIVORUNLOCKABLE", "ACHIEVEMENT_BOMBER_SURVIVORUNLOCKABLE_UNLOCKABLE_ID", null, null)]
    internal class SurvivorChallenge : BaseAchievement
    {
        /// <summary>
        /// Runs on every inventory change of any master; only the local user's own master, on the
        /// player team with a live body and 20 or more Sticky Bombs, grants it.
        /// </summary>
        private void OnInventoryChanged(On.RoR2.CharacterMaster.orig_OnInventoryChanged orig, RoR2.CharacterMaster self)
        {
            // The game's own handler always runs first, whether or not this achievement cares
            // about the change.
            orig(self);
            // The hook fires for every master's inventory change, so the check on
            // localUser.cachedMaster limits granting to this achievement's own player.
            if (self && self.teamIndex is TeamIndex.Player && self == base.localUser.cachedMaster && self.inventory && self.GetBody())
            {
                ItemDef stickBombs = RoR2Content.Items.StickyBomb;
                if (self.inventory.GetItemCount(stickBombs) >= 20)
                {
                    Grant();
                }
            }
        }

        public override void OnInstall()
        {
            base.OnInstall();
            On.RoR2.CharacterMaster.OnInventoryChanged += OnInventoryChanged;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            On.RoR2.CharacterMaster.OnInventoryChanged -= OnInventoryChanged;
        }
    }


    [RegisterAchievement("BOMBER_MASTERYUNLOCKABLE", "ACHIEVEMENT_BOMBER_MASTERYUNLOCKABLE_UNLOCKABLE_ID", null, null)]
    internal class BomberMonsoonChallenge : BasePerSurvivorClearGameMonsoonAchievement
    {
        public override BodyIndex LookUpRequiredBodyIndex()
        {
            // FindBodyIndex matches the body prefab name; if no such body is registered, it gives
            // BodyIndex.None.
            return BodyCatalog.FindBodyIndex("DragonBomberBody");
        }
    }
}
