/*
 * Checks what the plug-in registers when loaded: the survivor, its body with four skills and a
 * passive, the content lists, and the monster-team doppelganger. It also covers the two skins and
 * their swaps, and the config file that a separate process writes on first start and reads on the
 * next.
 */
using System.IO;
using System.Linq;
using Example;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests : Game
    {
        [Fact]
        public void Awake_registers_the_survivor_body_skills_and_content()
        {
            // Single also fails if the survivor is registered twice.
            SurvivorDef survivor = ContentAddition.survivorDefs.Single(s => s.cachedName == "BOMBER_NAME");
            GameObject body = Bomber.Bomber.characterPrefab;
            Assert.Same(body, survivor.bodyPrefab);
            Assert.Equal("Bomber", Language.GetString(survivor.cachedName));
            Assert.Equal("The Demolitioner", Language.GetString(body.GetComponent<CharacterBody>().subtitleNameToken));
            Assert.StartsWith("Bomber is a great mid-range", Language.GetString(survivor.descriptionToken));
            Assert.Equal("BomberDisplay", survivor.displayPrefab.name);
            // This is the same unlockable id that AchievementTests expects to be granted.
            Assert.Same(UnlockableCatalog.GetUnlockableDef("ACHIEVEMENT_BOMBER_SURVIVORUNLOCKABLE_UNLOCKABLE_ID"), survivor.unlockableDef);
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("DragonBomberBody"));

            // The commando's skills and model are gone; Bomber's four skills and passive remain.
            SkillLocator skills = body.GetComponent<SkillLocator>();
            // Only four GenericSkill components remain on the body; the passive is read from the
            // skill locator rather than counted here.
            Assert.Equal(4, body.GetComponents<GenericSkill>().Length);
            Assert.Equal(new[] { "Sticky Bomb", "Detonate", "Pulse Bomb", "Flash Bomb" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => Language.GetString(s.skillFamily.defaultSkillDef.skillNameToken)));
            Assert.Equal("Galvanized Coating", Language.GetString(skills.passiveSkill.skillNameToken));
            // Exactly one ModelBase child, whose model is Bomber's, shows that the commando's
            // model was replaced rather than added to.
            Assert.Single(body.transform.Cast<Transform>(), t => t.gameObject.name == "ModelBase");
            Assert.Equal("bomber", body.GetComponent<ModelLocator>().modelTransform.gameObject.name);

            // Counts and order are exact, so adding a state or projectile, or reordering the
            // projectiles, changes these expectations.
            Assert.Equal(11, ContentAddition.entityStates.Count);
            Assert.Equal(new[] { "BomberStickyBombPrefab", "BomberAAPrefab", "BomberFlashbombPrefab", "BomberPoppyBombPrefab" }, ContentAddition.projectiles.Select(p => p.name));
            Assert.Contains(ContentAddition.effects, e => e.name == "AANukeEffect");
            Assert.Contains(BuffCatalog.buffDefs, b => b.name == "Lightweight");
            // The equipment's name token resolves to NOV_AA as it stands.
            Assert.Contains(EquipmentCatalog.equipmentDefs, e => Language.GetString(e.nameToken) == "NOV_AA");
            Assert.Equal("Unlock via Demolitionist: Pickup 20 Sticky Bombs in a single run.",
                UnlockableCatalog.GetUnlockableDef("ACHIEVEMENT_BOMBER_SURVIVORUNLOCKABLE_UNLOCKABLE_ID").getHowToUnlockString());
            Assert.Contains(ContentAddition.masters, m => m.name == "BomberMaster");
        }

        [Fact]
        public void The_doppelganger_master_spawns_a_bomber_body_on_the_monster_team()
        {
            // The host spawns the enemy from BomberMaster, so its body comes from that master's
            // prefab and starts in BomberMain.
            Assert.Equal("BomberMaster(Clone)", host.enemyMaster.gameObject.name);
            Assert.Equal("DragonBomberBody(Clone)", enemy.gameObject.name);
            Assert.Equal(TeamIndex.Monster, enemy.teamComponent.teamIndex);
            Assert.Equal("BomberMain", State(enemy, "Body"));
        }

        [Fact]
        public void Skins_swap_meshes_materials_and_activations_and_the_display_carries_both()
        {
            SurvivorDef survivor = ContentAddition.survivorDefs.Single(s => s.cachedName == "BOMBER_NAME");
            // The display carries both skins in this order, so skin index 0 is Default and 1 is
            // Solus.
            Assert.Equal(new[] { "Default", "Solus" }, survivor.displayPrefab.GetComponentInChildren<ModelSkinController>().skins.Select(s => Language.GetString(s.nameToken)));

            // skin=1 reports each renderer's mesh and material. The mastery skin swaps the body
            // and head meshes but keeps the wheel mesh, changing only its material.
            string mastery = Run("skin=1");
            Assert.Contains("BomberBody mesh mBomber material texMasteryBomber,", mastery);
            Assert.Contains("Head mesh mHead material texMasteryBomberHead,", mastery);
            Assert.Contains("Wheel mesh meshWheel material texMasteryBomber,", mastery);

            // Hiding StickyBombs first checks that switching back to the default skin turns that
            // object on again.
            player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("StickyBombs").gameObject.SetActive(false);
            string standard = Run("skin=0");
            Assert.Contains("BomberBody mesh meshBomberBody material texBomber, Head mesh meshHead material texBomber, Wheel mesh meshWheel material texBomber, StickyBombs mesh meshStickyBombs material texStickyBomb", standard);
            Assert.DoesNotContain("(hidden)", standard);
        }

        [Fact]
        public void Config_is_written_with_defaults_then_read_for_crosshair_size_and_old_icons()
        {
            string folder = NewFolder();
            // The first start in an empty folder writes the config under BepInEx/config with
            // default values and uses them.
            string first = Start(folder);
            string path = Path.Combine(folder, "BepInEx", "config", "com.Garterio.Bomber.cfg");
            string config = File.ReadAllText(path);
            Assert.Contains("[Crosshair Size]", config);
            Assert.Contains("Size = 60", config);
            Assert.Contains("Enable = false", config);
            Assert.Contains("BomberCrosshairImage crosshairx128 60x60", first);
            Assert.Contains("Primary: Sticky Bomb icon M1New", first);

            // The file is edited between runs, so the second process must read it rather than
            // rewrite the defaults.
            File.WriteAllText(path, config.Replace("Size = 60", "Size = 30").Replace("Enable = false", "Enable = true"));
            // Aims, fires utility, waits and fires special, so the flash bomb crosshair and the
            // utility and primary lines appear in the output.
            string second = Start(folder, "aim=0,-1,1", "utility", "wait=0.3", "special");
            // Size 30 applies only to the main crosshair; the stack image stays 60x60.
            Assert.Contains("BomberCrosshairImage crosshairx128 30x30, BomberCrosshairStack1 crosshairStack1 60x60", second);
            Assert.Contains("BomberFlashbombCrosshairImage flashbombcrosshair1 60x60", second);
            // Old icons replace names such as M1New with these for all four slots.
            foreach (string line in new[] { "Primary: Sticky Bomb icon m1,", "Secondary: Detonate icon m2,", "Utility: Pulse Bomb icon util,", "Special: Flash Bomb icon spec," })
                Assert.Contains(line, second);
            Assert.Contains("utility=PoppyBomb(util2):0", second);
            Assert.Contains("primary=FlashBomb(spec):1", second);
            // The edited value survives the second run.
            Assert.Contains("Size = 30", File.ReadAllText(path));
        }
    }
}
