/*
 * Loads one beam prefab for each loot rarity from files in an AssetBundles folder next to the
 * assembly, and keeps them in a static cache that GetAllBeamPrefabs returns as copies.
 * LoadAssetbundles clears the cache, then for each rarity opens the file named after it and loads
 * the asset with the same name. A missing file or asset is logged and skipped, so the cache can
 * end up with fewer entries than there are rarities. The callback runs at the end in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LootBeam
{
    /// <summary>
    /// Loads the beam prefab of each loot rarity from the AssetBundles folder beside the mod's DLL.
    /// </summary>
    public static class AssetbundleLoader
    {
        /// <summary>
        /// Static cache shared by every call, keyed by rarity and filled only by LoadAssetbundles.
        /// </summary>
        private static readonly Dictionary<LootRarity, GameObject> _beamPrefabs = new Dictionary<LootRarity, GameObject>();

        /// <summary>
        /// Runs synchronously and then calls onComplete.
        /// </summary>
        public static void LoadAssetbundles(Action onComplete)
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(AssetbundleLoader).Assembly.Location), "AssetBundles");
            // Without this clear, a rarity whose bundle has disappeared since the last load would
            // keep its old prefab.
            _beamPrefabs.Clear();

            foreach (LootRarity rarity in Enum.GetValues(typeof(LootRarity)))
            {
                string path = Path.Combine(folder, rarity.ToString());
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                // When the file is absent, LoadFromFile returns null, so prefab stays null and the
                // error branch is taken.
                GameObject prefab = bundle?.LoadAsset<GameObject>(rarity.ToString());
                if (prefab == null)
                {
                    Debug.LogError($"[AssetbundleLoader] No beam prefab loaded from {path}");
                }
                else
                {
                    _beamPrefabs[rarity] = prefab;
                }
                // Passing false releases the bundle and keeps the prefab already taken from it.
                bundle?.Unload(false);
            }

            Debug.Log($"[AssetbundleLoader] Loaded {_beamPrefabs.Count} beam prefabs");
            onComplete?.Invoke();
        }

        public static Dictionary<LootRarity, GameObject> GetAllBeamPrefabs()
        {
            // Callers get a new dictionary and can't add or remove cache entries. The prefab
            // objects themselves are shared.
            return new Dictionary<LootRarity, GameObject>(_beamPrefabs);
        }
    }
}
