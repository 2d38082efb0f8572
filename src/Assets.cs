/*
 * Loads the embedded asset bundle into a static field and registers an embedded sound bank with
 * SoundAPI. Load<T> then fetches assets by name from that bundle, so PopulateAssets must run
 * before any Load call.
 */
using System;
using UnityEngine;
using System.Reflection;

using R2API;

namespace Skarner
{
    internal class Assets
    {        

        public static AssetBundle MainAssetBundle;

        public static T Load<T>(string name) where T : UnityEngine.Object
        {
            return MainAssetBundle.LoadAsset<T>(name);
        }

        public static void PopulateAssets()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // This guard loads the bundle only once. The sound bank below has no guard and is
            // added each time this method runs.
            if (MainAssetBundle == null)
            {
                using (var assetStream = assembly.GetManifestResourceStream("Skarner.AssetBundle." + ("Skarner".ToLower() + "assets")))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }

            using (var bankStream = assembly.GetManifestResourceStream("Skarner.Skarner.bnk"))
            {
                var bytes = new byte[bankStream.Length];
                bankStream.Read(bytes, 0, bytes.Length);
                SoundAPI.SoundBanks.Add(bytes);
            }
        }
    }
}
