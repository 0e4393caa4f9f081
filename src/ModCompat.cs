/*
 * Detects optional plugins and wires up emote support. Each Enabled property asks the BepInEx
 * chainloader once whether a plugin with the given GUID is loaded, then returns the cached answer
 * on later reads. AddEmoteSupport imports an emote skeleton from the asset bundle onto
 * Bomber.characterPrefab and subscribes to animation changes. That handler shows the body's
 * sticky-bomb child only while no emote plays.
 */
using BepInEx;
using BepInEx.Bootstrap;
using R2API;
using R2API.Utils;
using RoR2;
using EmotesAPI;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;

namespace Bomber
{
    public static class ModCompat
    {
        public static bool EmoteAPIEnabled
        {
            get
            {
                // Null means the plugin list has not been queried yet; after the first read, the
                // stored bool is returned without another lookup.
                if (emoteEnabled == null)
                    emoteEnabled = Chainloader.PluginInfos.ContainsKey("com.weliveinasociety.CustomEmotesAPI");
                return (bool)emoteEnabled;
            }
        }

        private static bool? emoteEnabled;

        public static bool SkillsPlusPlusEnabled
        {
            get
            {
                if (skillsEnabled == null)
                    skillsEnabled = Chainloader.PluginInfos.ContainsKey("com.cwmlolzlz.skills");
                return (bool)skillsEnabled;
            }
        }
        private static bool? skillsEnabled;

        public static bool AncientScepterEnabled
        {
            get
            {
                if (ancientEnabled == null)
                    ancientEnabled = Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter");
                return (bool)ancientEnabled;
            }
        }
        private static bool? ancientEnabled;

        public static void AddSkillsSupport()
        {
        }

        public static void AddEmoteSupport()
        {
            // Reads Assets.MainAssetBundle, so the bundle must be loaded before this call.
            CustomEmotesAPI.ImportArmature(Bomber.characterPrefab, Assets.MainAssetBundle.LoadAsset<GameObject>("BomberHumanoidEmoteSetup"), false, 0, true);
            CustomEmotesAPI.animChanged += CustomEmotesAPI_animChanged;
        }

        private static void CustomEmotesAPI_animChanged(string newAnimation, BoneMapper mapper)
        {
            // Only mappers whose name contains "DragonBomber" are handled. The parent's
            // ChildLocator must have a "StickyBombs" child, which is active only when the new
            // animation is "none".
            if (mapper.transform.name.Contains("DragonBomber"))
                mapper.transform.parent.GetComponent<ChildLocator>().FindChild("StickyBombs").gameObject.SetActive(newAnimation == "none");
        }
    }
}
