// Stand-in for Unity's UI, rendering, networking, addressable-asset and event modules.
using System;
using RoR2;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : Component
    {
        public bool localPlayerAuthority;
    }

    /// <summary>This process is the host, so the server is always active.</summary>
    public static class NetworkServer
    {
        public static bool active => true;
        public static void Spawn(GameObject obj) { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
        public T Result => result;
    }

    /// <summary>Loads the game's content by its address, through the same table as LegacyResourcesAPI.</summary>
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T> { result = LegacyResourcesAPI.Load<T>((string)key) };
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent { }
}
