/*
 * Loads the mod's embedded asset bundle and Wwise sound bank from the assembly's manifest
 * resources and caches sprites in static fields that other classes read. PopulateAssets must run
 * before anything touches MainAssetBundle or these fields. The bundle is loaded only when it is
 * still null, but every call adds the sound bank again and reloads the sprites.
 */
using System.Reflection;
using R2API;
using UnityEngine;

namespace Bomber
{
    // containing: loading assets from the specific .bundle(s) and assigning them to variables
    public static class Assets
    {
        // main asset bundle
        public static AssetBundle MainAssetBundle = null;

        // assign them at startup
        public static Texture charPortrait;
        public static Sprite charPortraitSkin;

        public static Sprite icon1;
        public static Sprite icon2;
        public static Sprite icon3;
        public static Sprite icon3Alt;
        public static Sprite icon4;

        public static void PopulateAssets()
        {
            if (MainAssetBundle == null)
            {
                // Manifest resource names take the form default namespace plus file name, so
                // "Bomber.bomber" is the embedded file "bomber".
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Bomber" + ".bomber"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(resourceStream);
                }
            }

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Bomber" + ".Bomber" + ".bnk"))
            {
                // The whole bank is copied into one array sized to the stream, then passed to
                // SoundAPI to register with the sound engine.
                byte[] bytes = new byte[stream.Length];

                stream.Read(bytes, 0, bytes.Length);
                SoundAPI.SoundBanks.Add(bytes);
            }

            // loading the image sprite textures from the asset bundle
            charPortrait = MainAssetBundle.LoadAsset<Sprite>("portrait").texture;
            charPortraitSkin = MainAssetBundle.LoadAsset<Sprite>("portrait");
            icon1 = MainAssetBundle.LoadAsset<Sprite>("m1");
            icon2 = MainAssetBundle.LoadAsset<Sprite>("m2");
            icon3 = MainAssetBundle.LoadAsset<Sprite>("util");
            icon3Alt = MainAssetBundle.LoadAsset<Sprite>("util2");
            icon4 = MainAssetBundle.LoadAsset<Sprite>("spec");
        }
    }
}
