using UnityEngine;

/// <summary>
/// Entry scene choosing tutorial or menu.
/// </summary>
public class SplashScreenManager : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        //check if the game is played for the first time
        if (NRMenuManager.FirstTimeLauched)
        {//start the tutorial
            // First launch goes to the tutorial before any menu.
            bl_SceneLoaderUtils.GetLoader.LoadLevel("Tutorial");
        }
        else
        {//continue to the menu
            bl_SceneLoaderUtils.GetLoader.LoadLevel("MainMenu");
        }
    }
}
