// Stand-in for the game's generated hook events (On.RoR2...): each wraps the stand-in's real method, hooks chained with the next as orig.
using System;
using System.Collections.Generic;

namespace On
{
    internal static class HookChain
    {
        /// <summary>The first hook added sits next to the real method; the last added runs first.</summary>
        internal static T Build<T, THook>(List<THook> hooks, T real, Func<THook, T, T> wrap)
        {
            T orig = real;
            foreach (THook hook in hooks.ToArray()) orig = wrap(hook, orig);
            return orig;
        }
    }
}

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_OnBuffFinalStackLost(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void orig_OnEquipmentGained(global::RoR2.CharacterBody self, global::RoR2.EquipmentDef equipmentDef);
        public delegate void hook_OnEquipmentGained(orig_OnEquipmentGained orig, global::RoR2.CharacterBody self, global::RoR2.EquipmentDef equipmentDef);
        public delegate void orig_OnEquipmentLost(global::RoR2.CharacterBody self, global::RoR2.EquipmentDef equipmentDef);
        public delegate void hook_OnEquipmentLost(orig_OnEquipmentLost orig, global::RoR2.CharacterBody self, global::RoR2.EquipmentDef equipmentDef);

        internal static readonly List<hook_OnBuffFinalStackLost> onBuffFinalStackLost = new List<hook_OnBuffFinalStackLost>();
        internal static readonly List<hook_OnEquipmentGained> onEquipmentGained = new List<hook_OnEquipmentGained>();
        internal static readonly List<hook_OnEquipmentLost> onEquipmentLost = new List<hook_OnEquipmentLost>();

        public static event hook_OnBuffFinalStackLost OnBuffFinalStackLost { add => onBuffFinalStackLost.Add(value); remove => onBuffFinalStackLost.Remove(value); }
        public static event hook_OnEquipmentGained OnEquipmentGained { add => onEquipmentGained.Add(value); remove => onEquipmentGained.Remove(value); }
        public static event hook_OnEquipmentLost OnEquipmentLost { add => onEquipmentLost.Add(value); remove => onEquipmentLost.Remove(value); }

        internal static void Invoke(List<hook_OnBuffFinalStackLost> hooks, orig_OnBuffFinalStackLost real, global::RoR2.CharacterBody self, global::RoR2.BuffDef def) =>
            HookChain.Build(hooks, real, (h, o) => (s, d) => h(o, s, d))(self, def);
        internal static void Invoke(List<hook_OnEquipmentGained> hooks, orig_OnEquipmentGained real, global::RoR2.CharacterBody self, global::RoR2.EquipmentDef def) =>
            HookChain.Build(hooks, real, (h, o) => (s, d) => h(o, s, d))(self, def);
        internal static void Invoke(List<hook_OnEquipmentLost> hooks, orig_OnEquipmentLost real, global::RoR2.CharacterBody self, global::RoR2.EquipmentDef def) =>
            HookChain.Build(hooks, real, (h, o) => (s, d) => h(o, s, d))(self, def);
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        internal static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }

        internal static void Invoke(List<hook_TakeDamage> hooks, orig_TakeDamage real, global::RoR2.HealthComponent self, global::RoR2.DamageInfo info) =>
            HookChain.Build(hooks, real, (h, o) => (s, i) => h(o, s, i))(self, info);
    }

    public static class CharacterMaster
    {
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterMaster self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterMaster self);
        internal static readonly List<hook_OnInventoryChanged> onInventoryChanged = new List<hook_OnInventoryChanged>();
        public static event hook_OnInventoryChanged OnInventoryChanged { add => onInventoryChanged.Add(value); remove => onInventoryChanged.Remove(value); }

        internal static void Invoke(List<hook_OnInventoryChanged> hooks, orig_OnInventoryChanged real, global::RoR2.CharacterMaster self) =>
            HookChain.Build(hooks, real, (h, o) => s => h(o, s))(self);
    }

    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        internal static readonly List<hook_PerformEquipmentAction> performEquipmentAction = new List<hook_PerformEquipmentAction>();
        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => performEquipmentAction.Add(value); remove => performEquipmentAction.Remove(value); }

        internal static bool Invoke(List<hook_PerformEquipmentAction> hooks, orig_PerformEquipmentAction real, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef def) =>
            HookChain.Build(hooks, real, (h, o) => (s, d) => h(o, s, d))(self, def);
    }
}

namespace On.RoR2.Projectile
{
    public static class ProjectileController
    {
        public delegate void orig_Start(global::RoR2.Projectile.ProjectileController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.Projectile.ProjectileController self);
        internal static readonly List<hook_Start> start = new List<hook_Start>();
        public static event hook_Start Start { add => start.Add(value); remove => start.Remove(value); }

        internal static void Invoke(List<hook_Start> hooks, orig_Start real, global::RoR2.Projectile.ProjectileController self) =>
            HookChain.Build(hooks, real, (h, o) => s => h(o, s))(self);
    }

    public static class ProjectileStickOnImpact
    {
        public delegate void orig_OnProjectileImpact(global::RoR2.Projectile.ProjectileStickOnImpact self, global::RoR2.Projectile.ProjectileImpactInfo impactInfo);
        public delegate void hook_OnProjectileImpact(orig_OnProjectileImpact orig, global::RoR2.Projectile.ProjectileStickOnImpact self, global::RoR2.Projectile.ProjectileImpactInfo impactInfo);
        internal static readonly List<hook_OnProjectileImpact> onProjectileImpact = new List<hook_OnProjectileImpact>();
        public static event hook_OnProjectileImpact OnProjectileImpact { add => onProjectileImpact.Add(value); remove => onProjectileImpact.Remove(value); }

        internal static void Invoke(List<hook_OnProjectileImpact> hooks, orig_OnProjectileImpact real, global::RoR2.Projectile.ProjectileStickOnImpact self, global::RoR2.Projectile.ProjectileImpactInfo info) =>
            HookChain.Build(hooks, real, (h, o) => (s, i) => h(o, s, i))(self, info);
    }
}
