/*
 * A component whose latest awakened instance is reachable through the static Instance. It holds
 * the rarity-to-prefab map it is given. Initialize and SetBeamPrefabs both store the dictionary
 * they receive and log its keys, and differ only in their message.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LootBeam
{
    /// <summary>
    /// Keeps the beam prefab of each loot rarity, as loaded from the mod's asset bundles.
    /// </summary>
    public class LootBeamManager : MonoBehaviour
    {
        public static LootBeamManager Instance { get; private set; }

        /// <summary>
        /// Starts empty, so a manager that was never initialized logs and holds no beams rather
        /// than a null map.
        /// </summary>
        private Dictionary<LootRarity, GameObject> _beamPrefabs = new Dictionary<LootRarity, GameObject>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // This check keeps the newer manager reachable when an older one is destroyed after a
            // newer one has awakened.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Initialize(Dictionary<LootRarity, GameObject> beamPrefabs)
        {
            // Stores the caller's dictionary itself, so later changes to that dictionary show up
            // here.
            _beamPrefabs = beamPrefabs;
            Debug.Log($"[LootBeamManager] Initialized, holds beams for: {string.Join(", ", _beamPrefabs.Keys)}");
        }

        public void SetBeamPrefabs(Dictionary<LootRarity, GameObject> beamPrefabs)
        {
            _beamPrefabs = beamPrefabs;
            Debug.Log($"[LootBeamManager] Beam prefabs replaced, holds beams for: {string.Join(", ", _beamPrefabs.Keys)}");
        }
    }
}
