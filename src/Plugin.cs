/*
 * Hooks a loot beam manager into the game once a GameManager object exists and beam prefabs have
 * been loaded from asset bundles. OnLoad starts both attaching and bundle loading, and whichever
 * finishes later decides whether the manager is created with the loaded prefabs or just handed
 * them. A missing GameManager schedules a one-second delayed retry, and OnUpdate keeps retrying
 * each frame once bundles are loaded but no manager exists. OnUnload destroys the manager and
 * bumps a counter that makes any pending retry give up.
 */
using System;
using UnityEngine;

using System.Threading.Tasks;

namespace LootBeam
{
    public class LootBeamMod : IMod
    {
        private LootBeamManager _beamManager;
        /// <summary>
        /// Stops a second delayed retry from being scheduled while one is pending; while it is set,
        /// further failed attempts only log a warning.
        /// </summary>
        private bool _isRetrying = false;
        /// <summary>
        /// Set only by the bundle-loading callback; from then on OnUpdate retries attaching every
        /// frame while no manager exists.
        /// </summary>
        private bool _assetBundlesLoaded = false;
        /// <summary>
        /// Bumped by OnUnload; DelayedRetry compares a captured copy against it to drop retries
        /// scheduled before an unload.
        /// </summary>
        private int _unloadCount = 0;

        public void OnLoad()
        {
            Debug.Log("[LootBeamMod] LootBeam mod loaded.");
            
            // Start attaching process
            TryAttachToGameManager();
            
            // Load AssetBundles asynchronously
            LoadAssetBundlesAsync(() =>
            {
                _assetBundlesLoaded = true;

                // If attaching already succeeded, the manager was initialized with whatever
                // prefabs existed at that moment, so here it is given the full loaded set instead
                // of being recreated.
                if (_beamManager == null)
                {
                    // Try attaching again after bundles are loaded
                    TryAttachToGameManager();
                }
                else
                {
                    // Get loaded beam prefabs and update manager
                    var beamPrefabs = AssetbundleLoader.GetAllBeamPrefabs();
                    _beamManager.SetBeamPrefabs(beamPrefabs);
                    Debug.Log($"[LootBeamMod] Updated manager with {beamPrefabs.Count} loaded AssetBundles");
                }
            });
        }

        private async void LoadAssetBundlesAsync(Action onComplete)
        {
            Debug.Log("[LootBeamMod] Starting AssetBundle loading...");

            // Use AssetbundleLoader's AssetLoader system
            AssetbundleLoader.LoadAssetbundles(() =>
            {
                Debug.Log("[LootBeamMod] AssetBundles loaded via AssetbundleLoader");
                onComplete?.Invoke();
            });
        }

        private void TryAttachToGameManager()
        {
            Debug.Log("[LootBeamMod] Attempting to attach to GameManager...");

            GameObject gameManager = null;

            // First try to get GameManager instance
            if (GameManager.gameManagerInstance != null)
            {
                gameManager = GameManager.gameManagerInstance.gameObject;
                Debug.Log("[LootBeamMod] Found GameManager via gameManagerInstance");
            }

            // Fallback to GameObject.Find
            if (gameManager == null)
            {
                gameManager = GameObject.Find("GameManager");
                if (gameManager != null)
                {
                    Debug.Log("[LootBeamMod] Found GameManager via GameObject.Find");
                }
            }

            if (gameManager == null)
            {
                if (!_isRetrying)
                {
                    _isRetrying = true;
                    Debug.LogWarning("[LootBeamMod] GameManager not found, will retry...");
                    DelayedRetry();
                }
                else
                {
                    Debug.LogWarning("[LootBeamMod] GameManager still not found after retry");
                }
                return;
            }
            
            // The GameManager object only serves as a readiness check; the beam manager is created
            // on its own GameObject, not under it.
            Debug.Log("[LootBeamMod] GameManager found, creating beam manager...");
            CreateBeamManager();
            // Cleared after success so a later failed attempt can schedule a fresh retry.
            _isRetrying = false;
        }
        
        private void CreateBeamManager()
        {
            Debug.Log("[LootBeamMod] Creating LootBeamManager...");

            // Check if LootBeamManager already exists
            if (LootBeamManager.Instance != null)
            {
                _beamManager = LootBeamManager.Instance;
            }
            else
            {
                // Create as independent GameObject
                GameObject beamManagerObj = new GameObject("LootBeamManager");
                _beamManager = beamManagerObj.AddComponent<LootBeamManager>();
            }

            // Get beam prefabs from AssetbundleLoader
            var beamPrefabs = AssetbundleLoader.GetAllBeamPrefabs();
            Debug.Log($"[LootBeamMod] Retrieved {beamPrefabs.Count} prefabs from AssetbundleLoader");

            // Initialize the manager with beam prefabs
            _beamManager.Initialize(beamPrefabs);

            Debug.Log($"[LootBeamMod] Created LootBeamManager with {beamPrefabs.Count} prefabs");
        }
        
        private async void DelayedRetry()
        {
            Debug.Log("[LootBeamMod] Waiting 1 second before retry...");
            // Snapshot of the unload counter: an OnUnload during the one-second wait changes
            // _unloadCount, so this retry returns without touching any state.
            int unloadCount = _unloadCount;
            await Task.Delay(1000);
            if (unloadCount != _unloadCount)
            {
                return;
            }
            // Cleared before calling back in so that, if the manager is still missing, the next
            // attempt logs a warning and schedules one more one-second retry, repeating every
            // second until found or unloaded.
            _isRetrying = false;
            TryAttachToGameManager();
        }
        
        public void OnUnload()
        {
            Debug.Log("[LootBeamMod] Unloading mod...");
            // Incrementing invalidates any DelayedRetry still waiting, and clearing _isRetrying
            // lets a later load schedule its own retry.
            _unloadCount++;
            _isRetrying = false;

            if (_beamManager != null)
            {
                UnityEngine.Object.Destroy(_beamManager.gameObject);
                _beamManager = null;
            }

            Debug.Log("[LootBeamMod] LootBeam mod unloaded.");
        }

        public void OnUpdate()
        {
            // Try to reattach if AssetBundles are loaded but manager is missing
            if (_assetBundlesLoaded && _beamManager == null)
            {
                Debug.Log("[LootBeamMod] AssetBundles loaded but manager not created, retrying...");
                TryAttachToGameManager();
            }
        }
    }
    
    // Rarity enum for reference
    public enum LootRarity
    {
        /// <summary>
        /// Underlying values run from 0 for Uncommon to 4 for ExtremelyRare, so inserting or
        /// reordering members shifts them.
        /// </summary>
        Uncommon,
        Rare,
        VeryRare,
        SuperRare,
        ExtremelyRare
    }
}
