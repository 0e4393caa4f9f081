/*
 * Tests the Bomber survivor's skills end to end: each test drives the player (and sometimes the
 * enemy) through Run command strings such as "aim=", "wait=", "hold=" and skill names. It then
 * checks the resulting projectiles, damage, buffs, body flags, entity states, crosshair and posted
 * sounds. The recorders the assertions read are AkSoundEngine.posted, EffectManager.spawned,
 * SetStateOnHurt.stuns and HealthComponent.taken. Each records in order, so several tests snapshot
 * a count first and Skip past it to see only their own entries.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SkillTests : Game
    {
        /// <summary>
        /// Builds the "sound@object" key used to match entries in AkSoundEngine.posted for a given
        /// sound id and emitter.
        /// </summary>
        static string Posted(uint sound, GameObject on) => $"{sound}@{on.name}";

        [Fact]
        public void Primary_throws_bombs_that_stick_to_the_enemy_or_the_floor_from_alternating_hands()
        {
            // Baseline of spawned effects, so the later Skip looks only at muzzle flashes from
            // this test's two throws.
            int effects = EffectManager.spawned.Count;
            Run("primary", "wait=0.4");
            GameObject onEnemy = Assert.Single(Live("BomberStickyBombPrefab"));
            Assert.Same(enemy.gameObject, onEnemy.GetComponent<ProjectileStickOnImpact>().victim);
            Assert.Equal(player.damage * 2.6f, onEnemy.GetComponent<ProjectileDamage>().damage, 3);
            Assert.Contains(Posted(Bomber.Sounds.Enemy_Attach, enemy.gameObject), AkSoundEngine.posted);

            // The same vector form is written directly to aimDirection elsewhere; pointing down
            // and forward puts the second bomb on the floor instead of the enemy.
            Run("aim=0,-1,1", "primary", "wait=0.4");
            GameObject onFloor = Live("BomberStickyBombPrefab").Single(b => b != onEnemy);
            Assert.Equal("Floor", onFloor.GetComponent<ProjectileStickOnImpact>().victim.name);
            // One muzzle-flash effect per throw; the two names must differ, which is how
            // alternating hands is observed.
            string[] hands = EffectManager.spawned.Skip(effects).Where(e => e.StartsWith("MuzzleflashEngiGrenade")).ToArray();
            Assert.Equal(2, hands.Length);
            Assert.NotEqual(hands[0], hands[1]);
        }

        [Fact]
        public void Holding_primary_keeps_throwing_and_a_seventh_bomb_removes_the_oldest()
        {
            Run("aim=0,-1,1", "primary", "wait=0.1");
            GameObject first = Assert.Single(Live("BomberStickyBombPrefab"));
            // Counts throw sounds from the single throw so the later check measures only the
            // sounds from the three-second hold.
            int throws = AkSoundEngine.posted.Count(p => p == Posted(Bomber.Sounds.M1, player.gameObject));
            Run("hold=primary,3");
            Assert.True(AkSoundEngine.posted.Count(p => p == Posted(Bomber.Sounds.M1, player.gameObject)) - throws >= 7);
            Assert.Equal(6, Live("BomberStickyBombPrefab").Length);
            // A destroyed Unity object compares as false, so this proves the first bomb was
            // removed when the seventh arrived.
            Assert.False(first);
        }

        [Fact]
        public void Secondary_detonates_every_bomb_with_the_bonus_for_each_bomb_on_the_enemy()
        {
            // The first two bombs are aimed at the enemy; the third is aimed down and backward so
            // it sticks elsewhere and adds no bonus.
            Run("primary", "wait=0.4", "primary", "wait=0.4", "aim=0,-1,-1", "primary", "wait=0.4");
            Assert.Equal(3, Live("BomberStickyBombPrefab").Length);
            // Per-bomb bonus is a share of the enemy's full health; at level 1 it is 0.005 +
            // 0.0013 = 0.0063 of full health.
            float bonus = enemy.healthComponent.fullHealth * (0.005f + 0.0013f * player.level);
            float lost = EnemyLost(() => Run("secondary"));
            // Only the two bombs on the enemy count: 2 × 2.6 × damage plus one bonus for each of
            // them.
            Assert.Equal(2 * player.damage * 2.6f + 2 * bonus, lost, 2);
            Assert.Empty(Live("BomberStickyBombPrefab"));
            Assert.Contains(Posted(Bomber.Sounds.Detonate, player.gameObject), AkSoundEngine.posted);
        }

        [Fact]
        public void Detonate_does_nothing_without_bombs_scales_with_magazines_and_needs_a_fresh_press()
        {
            // With no bombs out, pressing secondary must cost the enemy nothing.
            Assert.Equal(0f, EnemyLost(() => Run("secondary", "wait=0.2")));

            Run("give=SecondarySkillMagazine,3", "primary", "wait=0.4");
            float bonus = enemy.healthComponent.fullHealth * (0.005f + 0.0013f * player.level);
            // With three magazines the test expects the 2.6 damage coefficient scaled by 1.3, plus
            // one bonus for the single attached bomb.
            Assert.Equal(player.damage * 2.6f * 1.3f + bonus, EnemyLost(() => Run("secondary")), 2);

            var slide = new List<string>();
            // The short hold starts a fresh press; the loop then keeps the button down in 0.02 s
            // steps, 0.6 s in all.
            Run("hold=secondary,0.01");
            for (int i = 0; i < 30; i++)
            {
                Run("hold=secondary,0.02");
                slide.Add(State(player, "Slide"));
            }
            Assert.Equal("Detonate", slide[0]);
            // Past the first 0.2 s of holding, the Slide machine must not re-enter Detonate, so a
            // held button never fires again.
            Assert.DoesNotContain("Detonate", slide.Skip(10));
        }

        [Fact]
        public void Utility_throws_then_detonates_the_pulse_bomb_pushing_bodies_and_granting_lightweight()
        {
            BuffDef lightweight = BuffCatalog.buffDefs.Single(b => b.name == "Lightweight");
            Run("aim=0,-1,1", "utility", "wait=0.3");
            GameObject bomb = Assert.Single(Live("BomberPoppyBombPrefab"));
            Assert.Equal("Floor", bomb.GetComponent<ProjectileStickOnImpact>().victim.name);
            Assert.Equal(player.damage * 4f, bomb.GetComponent<ProjectileDamage>().damage, 3);
            Assert.Equal("PoppyBomb", player.skillLocator.utility.skillDef.activationState.stateType.Name);

            // Self-damage is 4 × damage × (0.3 − level/100); at level 1 that is 0.29 of four times
            // damage.
            float playerHealth = player.healthComponent.health, selfDamage = player.damage * 4f * (0.3f - player.level / 100f);
            Assert.True(EnemyLost(() => Run("utility")) >= player.damage * 4f);
            Assert.Equal(selfDamage, playerHealth - player.healthComponent.health, 2);
            Assert.True(player.characterMotor.pushVelocity.z < 0f);
            Assert.True(enemy.characterMotor.pushVelocity.z > 0f);
            Assert.True(player.HasBuff(lightweight));
            Assert.Equal(CharacterBody.BodyFlags.IgnoreFallDamage | CharacterBody.BodyFlags.ImmuneToExecutes, player.bodyFlags);
            // The lightweight buff is expected to raise the 7 base move speed by 20 %, to 8.4.
            Assert.Equal(7f * 1.2f, player.moveSpeed, 3);
            // After the pulse bomb detonates, the utility slot goes back to its base state and its
            // single charge is spent.
            Assert.Equal("PoppyBombBase", player.skillLocator.utility.skillDef.activationState.stateType.Name);
            Assert.Equal(0, player.skillLocator.utility.stock);

            // Waiting just over five seconds, the buff and IgnoreFallDamage must be gone and the
            // charge restored.
            Run("wait=5.1");
            Assert.False(player.HasBuff(lightweight));
            Assert.Equal(CharacterBody.BodyFlags.ImmuneToExecutes, player.bodyFlags);
            Assert.Equal(7f, player.moveSpeed, 3);
            Assert.Equal(1, player.skillLocator.utility.stock);
        }

        [Fact]
        public void Two_bombers_throwing_pulse_bombs_each_detonate_their_own()
        {
            Run("aim=0,-1,1", "utility", "wait=0.3");
            // The enemy is a second bomber; pressing skill3 for one host step gives it a one-frame
            // press of its own utility.
            enemy.inputBank.aimDirection = new Vector3(0f, -1f, -1f);
            enemy.inputBank.skill3.PushState(true);
            host.Step();
            enemy.inputBank.skill3.PushState(false);
            Run("wait=0.3");
            Assert.Equal("PoppyBomb", enemy.skillLocator.utility.skillDef.activationState.stateType.Name);

            // The player's second press must detonate only its own bomb, leaving the enemy's
            // utility override still armed.
            Run("utility", "wait=0.1");
            Assert.Equal("PoppyBombBase", player.skillLocator.utility.skillDef.activationState.stateType.Name);
            Assert.Equal("PoppyBomb", enemy.skillLocator.utility.skillDef.activationState.stateType.Name);
        }

        [Fact]
        public void Special_aims_then_primary_fires_the_flash_bomb_that_strikes_and_stuns_after_landing()
        {
            // Special enters an aiming state that swaps the crosshair, overrides primary, and
            // shows a ground marker at height zero.
            Run("aim=0,-0.2,1", "special", "wait=0.1");
            Assert.Equal("FlashBombBase", State(player, "Slide"));
            Assert.Equal("BomberFlashBombCrosshair(Clone)", host.hud.crosshairInstance.name);
            Assert.Equal("FlashBomb", player.skillLocator.primary.skillDef.activationState.stateType.Name);
            GameObject marker = Assert.Single(Live("HuntressArrowRainIndicator"));
            Assert.Equal(0f, marker.transform.position.y, 2);
            Assert.Single(Live("LaserGolem"));

            // Firing with primary ends aiming and restores the sticky-bomb primary, crosshair and
            // marker cleanup.
            Run("primary", "wait=0.1");
            Assert.Equal("Idle", State(player, "Slide"));
            Assert.Equal("StickyBomb", player.skillLocator.primary.skillDef.activationState.stateType.Name);
            Assert.Equal("BomberCrosshair(Clone)", host.hud.crosshairInstance.name);
            Assert.Empty(Live("HuntressArrowRainIndicator"));
            GameObject bomb = Assert.Single(Live("BomberFlashbombPrefab"));
            Assert.Equal(player.damage * 8f, bomb.GetComponent<ProjectileDamage>().damage, 3);
            EntityStateMachine ghost = bomb.GetComponent<ProjectileController>().ghost.GetComponentInChildren<EntityStateMachine>();
            Assert.Equal("FlashbombEntryState", ghost.state.GetType().Name);
            // Checks that the shared airstrike projectile's impact effect scales, which the flash
            // bomb's blast visuals depend on.
            Assert.True(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/captainairstrikeprojectile1").GetComponent<ProjectileImpactExplosion>().impactEffect.GetComponent<EffectComponent>().applyScale);

            // About 0.7 s after firing, the ghost has moved to its deploy state and a 4 × damage
            // strike has landed.
            Run("wait=0.6");
            Assert.Equal("DeployState", ghost.state.GetType().Name);
            Assert.Contains(enemy.healthComponent.taken, d => d.damage == player.damage * 4f);
            int stuns = SetStateOnHurt.stuns.Count;
            // The later 8 × damage hit applies a three-second stun to the enemy.
            Run("wait=1.5");
            Assert.Equal(player.damage * 8f, enemy.healthComponent.taken.Last().damage, 3);
            Assert.Contains((enemy.gameObject, 3f), SetStateOnHurt.stuns.Skip(stuns));
            Assert.Equal("StunState", State(enemy, "Body"));

            Assert.Equal(0, player.skillLocator.special.stock);
            // Six more seconds bring back the special's single charge.
            Run("wait=6");
            Assert.Equal(1, player.skillLocator.special.stock);
        }

        [Fact]
        public void Two_bombers_aiming_the_special_at_once_keep_their_own_markers_and_overrides()
        {
            Run("aim=0,-1,1", "special", "wait=0.1");
            // The enemy aims straight down and holds skill4, so both bombers are aiming at once.
            enemy.inputBank.aimDirection = new Vector3(0f, -1f, 0f);
            enemy.inputBank.skill4.PushState(true);
            Run("wait=0.1");
            Assert.Equal("FlashBombBase", State(enemy, "Slide"));

            Run("primary", "wait=0.1");
            Assert.Equal("StickyBomb", player.skillLocator.primary.skillDef.activationState.stateType.Name);
            // The player's flash bomb lands near the player, while the only marker left sits at
            // about z = 10 under the enemy, which is still aiming.
            Assert.True(Assert.Single(Live("BomberFlashbombPrefab")).transform.position.z < 5f);
            Assert.Equal(10f, Assert.Single(Live("HuntressArrowRainIndicator")).transform.position.z, 1);

            // The enemy's primary press must end its own aiming and remove its marker, independent
            // of the player.
            enemy.inputBank.skill1.PushState(true);
            Run("wait=0.1");
            Assert.Equal("Idle", State(enemy, "Slide"));
            Assert.Empty(Live("HuntressArrowRainIndicator"));
        }

        [Fact]
        public void Sticky_blasts_stun_flying_enemies_by_chance_more_at_low_health_and_grounded_ones_never()
        {
            int Stuns(float healthFraction, int tries)
            {
                int before = SetStateOnHurt.stuns.Count;
                for (int i = 0; i < tries; i++)
                {
                    // Seeding per try makes each roll repeatable, so the exact counts below hold.
                    Random.InitState(i);
                    Run("primary", "wait=0.4");
                    // Sets health after the bombs stick and before detonating, so the stun roll
                    // sees the chosen health fraction.
                    enemy.healthComponent.health = enemy.healthComponent.fullHealth * healthFraction;
                    Run("secondary", "wait=0.3");
                }
                Assert.All(SetStateOnHurt.stuns.Skip(before), s => Assert.Equal((enemy.gameObject, 0.25f), s));
                return SetStateOnHurt.stuns.Count - before;
            }

            // On the ground the enemy is never stunned, even at 1 % health; flying at 1 % every
            // try stuns, and at full health at most 2 of 10 do.
            Assert.Equal(0, Stuns(0.01f, 3));
            Run("fly");
            Assert.Equal(3, Stuns(0.01f, 3));
            Assert.InRange(Stuns(1f, 10), 0, 2);
        }

        [Fact]
        public void Lightweight_self_damage_shrinks_with_level()
        {
            Run("level=2", "aim=0,-1,1", "utility", "wait=0.3");
            float before = player.healthComponent.health;
            Run("utility");
            // At level 2 the self-damage fraction is 0.3 − 0.02 = 0.28.
            Assert.Equal(player.damage * 4f * 0.28f, before - player.healthComponent.health, 2);
        }

        [Fact]
        public void The_main_state_spins_the_wheel_while_moving()
        {
            Transform wheel = player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("wheelbone");
            Run("wait=0.2");
            // Standing still leaves the wheel bone unrotated; moving along x for 0.5 s must turn
            // it and carry the body past x = 2.
            Assert.Equal(0f, wheel.localRotation.eulerAngles.x, 3);
            Run("move=1,0,0", "wait=0.5");
            Assert.NotEqual(0f, wheel.localRotation.eulerAngles.x, 1);
            Assert.True(player.transform.position.x > 2f);
        }

        [Fact]
        public void The_crosshair_lights_one_pip_for_each_live_sticky_bomb()
        {
            // Counts active crosshair children whose names start with BomberCrosshairStack; each
            // one is a pip.
            int Pips() => host.hud.crosshairInstance.transform.Cast<Transform>().Count(t => t.gameObject.name.StartsWith("BomberCrosshairStack") && t.gameObject.activeSelf);
            Run("aim=0,-1,1", "primary", "wait=0.4", "primary", "wait=0.4", "primary", "wait=0.4");
            Assert.Equal(3, Pips());
            // Detonating clears all sticky bombs, so every pip must go dark.
            Run("secondary", "wait=0.1");
            Assert.Equal(0, Pips());
        }
    }
}
