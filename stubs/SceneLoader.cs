// Stand-in for the scene loader asset (bl_SceneLoaderUtils): plain, not the vendor's code.
// No loading screen: LoadLevel hands the scene name to the engine stand-in's host.
using UnityEngine;

public static class bl_SceneLoaderUtils
{
    private static readonly bl_SceneLoader loader = new bl_SceneLoader();

    public static bl_SceneLoader GetLoader
    {
        get { return loader; }
    }
}

public class bl_SceneLoader
{
    public void LoadLevel(string level)
    {
        EngineHost.LoadScene(level);
    }
}
