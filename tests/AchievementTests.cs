/*
 * Checks the two Bomber unlocks through the in-process host: the survivor unlock from collecting
 * sticky bombs and the mastery unlock from a Monsoon win. Each must appear exactly once in the
 * unlocked list, even when its trigger repeats.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AchievementTests : Game
    {
        const string Survivor = "ACHIEVEMENT_BOMBER_SURVIVORUNLOCKABLE_UNLOCKABLE_ID", Mastery = "ACHIEVEMENT_BOMBER_MASTERYUNLOCKABLE_UNLOCKABLE_ID";

        [Fact]
        public void Twenty_sticky_bombs_on_a_player_master_with_a_body_unlock_bomber_once()
        {
            // Neither the enemy master nor a player-team master without a body may count, so only
            // the player's own stacks reach 19 and then 20.
            host.enemyMaster.inventory.GiveItem(RoR2Content.Items.StickyBomb, 20);
            var bodiless = new GameObject("BodilessMaster");
            bodiless.AddComponent<Inventory>();
            bodiless.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Player;
            bodiless.GetComponent<Inventory>().GiveItem(RoR2Content.Items.StickyBomb, 20);
            Run("give=StickyBomb,19");
            Assert.DoesNotContain(Survivor, AchievementManager.unlocked);

            Run("give=StickyBomb,1", "give=StickyBomb,1");
            Assert.Single(AchievementManager.unlocked, Survivor);
        }

        [Fact]
        public void Winning_on_monsoon_as_bomber_unlocks_the_mastery_skin()
        {
            CharacterBody commando = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody")).GetComponent<CharacterBody>();
            // RoR2.Run is spelled out because inside this class Run names the helper. A Monsoon
            // win as commando must not grant Bomber's mastery.
            RoR2.Run.Win(DifficultyIndex.Monsoon, commando);
            Run("win=Rainstorm");
            Assert.DoesNotContain(Mastery, AchievementManager.unlocked);

            Run("win=Monsoon", "win=Monsoon");
            Assert.Single(AchievementManager.unlocked, Mastery);
            Assert.Equal("Bomber: Mastery: As Bomber, beat the game or obliterate on Monsoon.", UnlockableCatalog.GetUnlockableDef(Mastery).getUnlockedString());
        }
    }
}
