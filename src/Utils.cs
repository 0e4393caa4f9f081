using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace Bomber
{
    // containing: material, component and effect helpers used while the prefabs are built
    internal static class Utils
    {
        /// <summary>
        /// Returns a copy of the commando model's material, named "matCommandoDualies(Clone)", with
        /// the given colours, textures and strengths set on it.
        /// </summary>
        public static Material InstantiateMaterial(Color color, Texture tex, Color emColor, float emPower, Texture emTex, float normStr, Texture normTex)
        {
            Material commandoMaterial = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            Material mat = Object.Instantiate(commandoMaterial);

            mat.SetColor("_Color", color);
            mat.SetTexture("_MainTex", tex);
            mat.SetColor("_EmColor", emColor);
            mat.SetFloat("_EmPower", emPower);
            mat.SetTexture("_EmTex", emTex);
            mat.SetFloat("_NormalStrength", normStr);
            mat.SetTexture("_NormalTex", normTex);

            return mat;
        }

        /// <summary>
        /// Adds a T to destination with every field copied from original, and returns it.
        /// </summary>
        public static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            T copy = destination.AddComponent<T>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(copy, field.GetValue(original));
            }
            return copy;
        }

        /// <summary>
        /// Makes effect a registered effect that plays soundName when spawned and removes itself
        /// after duration seconds.
        /// </summary>
        public static void RegisterEffect(GameObject effect, float duration, string soundName, bool parentToTransform)
        {
            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            if (!effectComponent)
            {
                effectComponent = effect.AddComponent<EffectComponent>();
            }
            effectComponent.applyScale = true;
            effectComponent.soundName = soundName;
            effectComponent.parentToReferencedTransform = parentToTransform;

            VFXAttributes vfxAttributes = effect.GetComponent<VFXAttributes>();
            if (!vfxAttributes)
            {
                vfxAttributes = effect.AddComponent<VFXAttributes>();
            }
            vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Always;

            DestroyOnTimer destroyOnTimer = effect.GetComponent<DestroyOnTimer>();
            if (!destroyOnTimer)
            {
                destroyOnTimer = effect.AddComponent<DestroyOnTimer>();
            }
            destroyOnTimer.duration = duration;

            ContentAddition.AddEffect(effect);
        }
    }
}
