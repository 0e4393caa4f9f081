/*
 * Drives the AA equipment through host commands and reads scene objects, projectile components,
 * posted sounds and spawned effects to follow one bomb from indicator to blast. It also checks
 * that unequipping tears everything down.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EquipmentTests : Game
    {
        /// <summary>
        /// Matched by type name, so the controller is found without referencing its type.
        /// </summary>
        bool HasController() => player.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name == "AAController");

        [Fact]
        public void The_aa_bomb_launches_at_the_indicator_grows_beeps_and_detonates_after_three_seconds()
        {
            Run("equip", "wait=0.1");
            Assert.True(HasController());
            GameObject indicator = Assert.Single(Live("AAIndicator"));
            // The indicator appears at z 10 and at ground height, y 0.
            Assert.Equal(10f, indicator.transform.position.z, 1);
            Assert.Equal(0f, indicator.transform.position.y, 2);

            Run("equipment", "wait=0.1");
            GameObject bomb = Assert.Single(Live("BomberAAPrefab"));
            Assert.Equal(indicator.transform.position, bomb.transform.position);
            // Unity's overloaded bool is false once the launch has destroyed the indicator.
            Assert.False(indicator);
            Assert.Equal(player.damage * 6f, bomb.GetComponent<ProjectileDamage>().damage, 3);
            var explosion = bomb.GetComponent<ProjectileImpactExplosion>();
            float radius = explosion.blastRadius, coefficient = explosion.blastDamageCoefficient;
            // Beeps posted so far are counted as a baseline, so only those during the next wait
            // are compared.
            int beeps = AkSoundEngine.posted.Count(p => p.StartsWith(Bomber.Sounds.SpecOut + "@BomberAAPrefab"));
            Run("wait=2.5");
            // Radius and coefficient each grow by about one per second, so 2.5 s adds 2.5 to both.
            Assert.Equal(radius + 2.5f, explosion.blastRadius, 1);
            Assert.Equal(coefficient + 2.5f, explosion.blastDamageCoefficient, 1);
            Assert.Equal(1, AkSoundEngine.posted.Count(p => p.StartsWith(Bomber.Sounds.SpecOut + "@BomberAAPrefab")) - beeps);

            // A second press before three seconds leaves the bomb alive and the charge unspent.
            Run("equipment", "wait=0.1");
            Assert.True(bomb);
            Assert.Equal(1, player.equipmentSlot.stock);

            Run("wait=0.5");
            int effects = EffectManager.spawned.Count;
            // About 3.2 s after launch, the press detonates the bomb. The effect scale is the
            // grown radius divided by 1000.
            Run("equipment");
            Assert.Contains($"AANukeEffect at {bomb.transform.position} scale {(explosion.blastRadius / 1000f):0.###}", EffectManager.spawned.Skip(effects));
            Run("wait=0.1");
            Assert.False(bomb);
            Assert.True(explosion.blastDamageCoefficient > coefficient + 3f);
            // The blast takes the coefficient grown so far; the bomb's last step may still add one step after it.
            Assert.InRange(enemy.healthComponent.taken.Last().damage, player.damage * 6f * (explosion.blastDamageCoefficient - 1.01f / 60f), player.damage * 6f * explosion.blastDamageCoefficient + 0.01f);
            Assert.Equal(0, player.equipmentSlot.stock);
            // Only after detonation is the charge used and the 25 s cooldown started.
            Assert.Equal(25f, player.equipmentSlot.cooldownTimer, 0);
        }

        [Fact]
        public void Unequipping_detonates_a_lying_bomb_and_removes_the_controller_and_indicator()
        {
            Run("equip", "wait=0.1");
            Assert.Single(Live("AAIndicator"));
            Run("unequip", "wait=0.1");
            Assert.False(HasController());
            Assert.Empty(Live("AAIndicator"));

            // A bomb that has been lying for one second must still be detonated, and so hurt the
            // enemy, when the equipment is removed.
            Run("equip", "wait=0.1", "equipment", "wait=1");
            GameObject bomb = Assert.Single(Live("BomberAAPrefab"));
            float before = enemy.healthComponent.health;
            Run("unequip", "wait=0.1");
            Assert.False(bomb);
            Assert.True(enemy.healthComponent.health < before);
            Assert.False(HasController());
        }
    }
}
