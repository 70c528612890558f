// Stand-in for the game's own types that the mod uses: the mod loader's IMod and the game's
// GameManager. The game can't be had here.
using UnityEngine;

public interface IMod
{
    void OnLoad();
    void OnUnload();
    void OnUpdate();
}

public class GameManager : MonoBehaviour
{
    public static GameManager gameManagerInstance;

    private void Awake()
    {
        gameManagerInstance = this;
    }

    private void OnDestroy()
    {
        gameManagerInstance = null;
    }
}
