/*
 * Runs the mod through load, retry, reuse and unload, and tests the bundle loader, all against one
 * shared scene and shared static instances. Each test creates the GameManager and LootBeamManager
 * objects it needs, and Dispose destroys every object with those names, so the next test starts
 * with neither. Console output is captured and searched for the expected log lines. The loader
 * tests need an AssetBundles folder beside the test assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LootBeam;
using UnityEngine;
using Xunit;

// One class: the tests share the scene and the static instances, so they run one after another.
public class LootBeamTests : IDisposable
{
    /// <summary>
    /// This text ends both the Initialize message and the SetBeamPrefabs message, so the check is
    /// about which rarities arrived, not which method delivered them.
    /// </summary>
    private const string AllBeams = "holds beams for: Uncommon, Rare, VeryRare, SuperRare, ExtremelyRare";
    private readonly StringWriter _log = new StringWriter();

    public LootBeamTests()
    {
        // xUnit builds a new instance for each test, so each test logs into its own new writer.
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        foreach (string name in new[] { "GameManager", "LootBeamManager" })
        {
            // Destroy removes the object from the scene and sends OnDestroy, which clears the
            // static instance. The loop runs until Find returns null, so duplicate names are all
            // removed.
            for (GameObject found; (found = GameObject.Find(name)) != null;)
            {
                UnityEngine.Object.Destroy(found);
            }
        }
    }

    // Console.Out wraps the writer in one that locks itself; the retry logs from another thread.
    private string Log()
    {
        lock (Console.Out)
        {
            return _log.ToString();
        }
    }

    [Fact]
    public void LoadWithTheGameManagerUpAttachesAManagerWithAllBeams()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        new LootBeamMod().OnLoad();

        Assert.Same(GameObject.Find("LootBeamManager"), LootBeamManager.Instance.gameObject);
        Assert.Contains(AllBeams, Log());
    }

    [Fact]
    public void GameManagerWithoutItsComponentIsFoundByName()
    {
        // Only a named object exists here. The first assert confirms that gameManagerInstance
        // stays null before the test checks that a manager still appeared.
        new GameObject("GameManager");
        new LootBeamMod().OnLoad();

        Assert.Null(GameManager.gameManagerInstance);
        Assert.NotNull(LootBeamManager.Instance);
    }

    [Fact]
    public void RetryAttachesOnceTheGameManagerAppears()
    {
        new LootBeamMod().OnLoad();
        // With no GameManager present, load attaches nothing and logs that it will retry.
        Assert.Null(GameObject.Find("LootBeamManager"));
        Assert.Contains("GameManager not found, will retry", Log());

        new GameObject("GameManager").AddComponent<GameManager>();
        // The retry logs from another thread, so this polls the log for up to 5000 ms until the
        // full beam list appears.
        Assert.True(SpinWait.SpinUntil(() => Log().Contains(AllBeams), 5000));
    }

    [Fact]
    public void LiveManagerIsReused()
    {
        // A manager that exists before load. A second one would take Instance in its Awake, so
        // Same shows it was reused.
        LootBeamManager existing = new GameObject("LootBeamManager").AddComponent<LootBeamManager>();
        new GameObject("GameManager").AddComponent<GameManager>();
        new LootBeamMod().OnLoad();

        Assert.Same(existing, LootBeamManager.Instance);
    }

    [Fact]
    public void UnloadDestroysTheManagerAndALaterUpdateAttachesANewOne()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        LootBeamMod mod = new LootBeamMod();
        mod.OnLoad();
        LootBeamManager first = LootBeamManager.Instance;

        mod.OnUnload();
        Assert.Null(GameObject.Find("LootBeamManager"));
        Assert.Null(LootBeamManager.Instance);

        // The GameManager is still present, so one update is enough. NotSame shows the manager is
        // a new one.
        mod.OnUpdate();
        Assert.NotNull(LootBeamManager.Instance);
        Assert.NotSame(first, LootBeamManager.Instance);
    }

    [Fact]
    public void LoaderLoadsOneBeamPrefabForEachRarity()
    {
        bool completed = false;
        AssetbundleLoader.LoadAssetbundles(() => completed = true);

        Assert.True(completed);
        // Each prefab is named after the asset requested for its rarity, so matching the enum
        // names shows that every rarity was loaded.
        Assert.Equal(Enum.GetNames<LootRarity>(), AssetbundleLoader.GetAllBeamPrefabs().Select(beam => beam.Value.name));
        Assert.Equal(Enum.GetValues<LootRarity>(), AssetbundleLoader.GetAllBeamPrefabs().Keys);
    }

    [Fact]
    public void LoaderLogsAMissingBundleAndStillCompletes()
    {
        // Built the same way as the loader's path, so the move hides exactly the file the loader
        // opens.
        string path = Path.Combine(Path.GetDirectoryName(typeof(AssetbundleLoader).Assembly.Location), "AssetBundles", "Rare");
        File.Move(path, path + ".away");
        try
        {
            bool completed = false;
            AssetbundleLoader.LoadAssetbundles(() => completed = true);

            Assert.True(completed);
            Assert.Contains($"[AssetbundleLoader] No beam prefab loaded from {path}", Log());
            // Only the hidden Rare bundle is missing from the cache.
            Assert.Equal(4, AssetbundleLoader.GetAllBeamPrefabs().Count);
        }
        finally
        {
            // Runs even when an assert fails, so later tests see the full folder.
            File.Move(path + ".away", path);
        }
    }
}
