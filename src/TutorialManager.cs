/*
 * Tracks how long the tutorial scene has run. On leaving, it reports that time to analytics, marks
 * the tutorial done and loads the main menu.
 */
using UnityEngine;
using NuclearReaction;

public class TutorialManager : MonoBehaviour
{
    public NRGameBoardManager gameController;
    private float timer;
    private int timeSpendInSeconds;

    private void Update()
    {
        timer += Time.deltaTime;
        // Truncated to whole seconds, so 12.9 seconds is reported as 12.
        timeSpendInSeconds = (int)timer;
    }

    //Change between previous and next button
    public void TutorialPanelChanged(GameObject currentPanel)
    {
        currentPanel.GetComponent<TutorialPanelScript>().ChangePreset(true);
    }

    public void GoToMainMenu()
    {
        // The completion flag is read before DoneTutorial is called.
        AnalyticsManager.Instance().TotalTimeSpendInTutorialSection(timeSpendInSeconds,!AnalyticsManager.TutorialCompleted);
        AnalyticsManager.Instance().DoneTutorial();
        bl_SceneLoaderUtils.GetLoader.LoadLevel("MainMenu");
    }
}
