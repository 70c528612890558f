// Plays the game's part: loads the mod as the game's mod loader would, brings up the game's
// manager a moment later, runs frames until the mod has made its manager, then unloads the mod.
using System.Threading;
using LootBeam;
using UnityEngine;

var mod = new LootBeamMod();
mod.OnLoad();
Thread.Sleep(100);
new GameObject("GameManager").AddComponent<GameManager>();
while (LootBeamManager.Instance == null)
{
    mod.OnUpdate();
    Thread.Sleep(16);
}
mod.OnUnload();
