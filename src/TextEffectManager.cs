/*
 * Shows achievement banners for two counters, bursts and series. AddBurstAtom and AddSeriesAtom
 * bump or set a counter and pick the highest tier in textEffectDetails whose threshold it has
 * reached. They then start MultiBurstCalled or SeriesBurstCalled, which selects that tier and
 * starts ShowInGameAchievement, unless a banner with an equal or higher display value is already
 * showing. ShowInGameAchievement fills the texts, colour, panel and particles, shows the panel and
 * plays a sound. It then records new static records with a screenshot and hides the panel a few
 * seconds later. runningAchievementValue, achievementRunning and achievementCoroutine are the
 * shared state that lets a stronger tier replace a weaker banner mid-display.
 */
using UnityEngine;
using System.Collections;
using NuclearReaction;
using TMPro;
using UnityEngine.UI;

public class TextEffectManager : MonoBehaviour
{
    //Details of our text effect
    public TextEffectDetails textEffectDetails;

    //Text on our UI objects
    public TextMeshProUGUI topText;
    public TextMeshProUGUI bottomText;

    //ParticleSystem and image for our background object
    public ParticleSystem backgroundGlow;
    public Image panelImage;
    public GameObject TextEffectPanelHolder;

    //Variable determines if we already showing a text effect
    [HideInInspector] int runningAchievementValue = -1;
    /// <summary>
    /// True from the start of ShowInGameAchievement until it finishes. It decides between the
    /// replace path and the fresh-start path.
    /// </summary>
    bool achievementRunning = false;
    /// <summary>
    /// Handle of the running ShowInGameAchievement coroutine, kept so a replacement can stop it.
    /// </summary>
    IEnumerator achievementCoroutine;

    /// <summary>
    /// Counters compared against tier thresholds. ClearLists zeroes both.
    /// </summary>
    private int currentBurstValue = 0;
    int currentSeriesValue = 0;

    //Achievment managers
    internal static int highestBurstValue = 0;
    internal static int highestSeriesValue = 0;

    /// <summary>
    /// Bottom text of the banner that set each record.
    /// </summary>
    internal static string highestBurstName = string.Empty;
    internal static string highestSeriesName = string.Empty;

    /// <summary>
    /// Moves the panel holder to NRGameController.zeroVector one second after Start.
    /// </summary>
    IEnumerator StartWithDelay()
    {
        yield return new WaitForSeconds(1f);
        TextEffectPanelHolder.transform.localPosition = NRGameController.zeroVector;
    }

    void Start()
    {
        StartCoroutine(StartWithDelay());
    }

    //Disable TextEffect Object
    public void DisableTextEffect()
    {
        TextEffectPanelHolder.SetActive(false);
    }
    /// <summary>
    /// Adds one to the burst count and starts the banner for the highest tier reached. Tiers in
    /// achievementType[0] are scanned in order. The first tier whose threshold is reached and whose
    /// next threshold is not is chosen, or the last tier if it is reached, so thresholds are
    /// expected to ascend. Example with thresholds 3, 5, 10: a count of 6 skips tier 0 (5 is not
    /// above 6) and picks tier 1. A count of 12 picks tier 2, and a count of 2 starts nothing.
    /// </summary>
    public void AddBurstAtom()
    {
 
        currentBurstValue++;
  
        int tierCount = textEffectDetails.achievementType[0].achivementInfo.Length;
        Debug.Log("Add Burst Atom without Param ");
        Debug.Log("Current Burst Value: "+currentBurstValue);
        for (int i = 0; i < tierCount; i++)
        {
            if (textEffectDetails.achievementType[0].achivementInfo[i].achievementValue <= currentBurstValue)
            {
               
                // The last tier has no successor, so it is taken without reading i + 1, which
                // would be out of range.
                if ((tierCount-1)==i)
                {
                    StartCoroutine(MultiBurstCalled(i));
                    break;
                }
                if (textEffectDetails.achievementType[0].achivementInfo[i + 1].achievementValue > currentBurstValue) 
                {
                    StartCoroutine(MultiBurstCalled(i));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same tier search as the parameterless overload, but sets the burst count to value instead of
    /// incrementing it.
    /// </summary>
    public void AddBurstAtom(int value)
    {
        currentBurstValue = value;
        int tierCount = textEffectDetails.achievementType[0].achivementInfo.Length;
        for (int i = 0; i < tierCount; i++)
        {
            if (textEffectDetails.achievementType[0].achivementInfo[i].achievementValue <= currentBurstValue)
            {
                if ((tierCount - 1) == i)
                {
                    StartCoroutine(MultiBurstCalled(i));
                    break;
                }
                if (textEffectDetails.achievementType[0].achivementInfo[i + 1].achievementValue > currentBurstValue)
                {
                    StartCoroutine(MultiBurstCalled(i));
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Starts the banner for this tier when none is showing. While a banner shows, it replaces it
    /// only if this tier's display value is strictly higher; an equal or lower tier is dropped.
    /// </summary>
    public IEnumerator MultiBurstCalled(int achievementPosition)
    {
        //Check if we already have achievement running
        if(achievementRunning)
        {
            if(runningAchievementValue < textEffectDetails.achievementType[0].achivementInfo[achievementPosition].achievementDisplayValue)
            {
                //Set new achievement value as current running achievements
                runningAchievementValue = textEffectDetails.achievementType[0].achivementInfo[achievementPosition].achievementDisplayValue;
                //Hide the current text effect so new one can be selected
                DoozyUI.UIManager.HideUiElement("TextEffectPanel", "Gameplay");
                //Stop the coroutine for showing previous achievement
                StopCoroutine(achievementCoroutine);
                //Load the new achievement information from list
                textEffectDetails.SelectAchievement(AchievementEnum.Multiburst, achievementPosition); 
                // SelectAchievement has already run, so the new banner starts from the new tier
                // once the hidden panel has had 0.3 seconds.
                yield return new WaitForSeconds(0.3f);
                //Stop a banner that another replacement started during the wait
                StopCoroutine(achievementCoroutine);
                achievementCoroutine = ShowInGameAchievement();
                StartCoroutine(achievementCoroutine);
            }       
        }
        else
        {
            runningAchievementValue = textEffectDetails.achievementType[0].achivementInfo[achievementPosition].achievementDisplayValue;
            // SelectAchievement must come first because ShowInGameAchievement reads its texts,
            // colours and sound from textEffectDetails.
            textEffectDetails.SelectAchievement(AchievementEnum.Multiburst, achievementPosition);
            //Set showing achievementCourotine
            achievementCoroutine = ShowInGameAchievement();
            StartCoroutine(achievementCoroutine);
        }

        yield return null;
    }

    /// <summary>
    /// Series version of AddBurstAtom. It runs the same tier search over achievementType[1] and
    /// leads to SeriesBurstCalled.
    /// </summary>
    public void AddSeriesAtom()
    {
        currentSeriesValue++;
        int tierCount = textEffectDetails.achievementType[1].achivementInfo.Length;
        for (int i = 0; i < tierCount; i++)
        {
            if (textEffectDetails.achievementType[1].achivementInfo[i].achievementValue <= currentSeriesValue)
            {              
                if ((tierCount - 1) == i)
                {
                    StartCoroutine(SeriesBurstCalled(i));
                    break;
                }
                if (textEffectDetails.achievementType[1].achivementInfo[i + 1].achievementValue > currentSeriesValue) {
                    StartCoroutine(SeriesBurstCalled(i));
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Sets the series count to value, then runs the same tier search.
    /// </summary>
    public void AddSeriesAtom(int value)
    {
        currentSeriesValue = value;
        Debug.Log("Series Atom Called: "+currentSeriesValue);
        int tierCount = textEffectDetails.achievementType[1].achivementInfo.Length;
        for (int i = 0; i < tierCount; i++)
        {
            if (textEffectDetails.achievementType[1].achivementInfo[i].achievementValue <= currentSeriesValue)
            {
               if ((tierCount - 1) == i)
                {
                    StartCoroutine(SeriesBurstCalled(i));
                    break;
                }
                if (textEffectDetails.achievementType[1].achivementInfo[i + 1].achievementValue > currentSeriesValue) {
                    StartCoroutine(SeriesBurstCalled(i));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors MultiBurstCalled for achievementType[1], selecting tiers as
    /// AchievementEnum.Reaction.
    /// </summary>
    public IEnumerator SeriesBurstCalled(int achievementPosition)
    {
        if (achievementRunning)
        {
            if (runningAchievementValue < textEffectDetails.achievementType[1].achivementInfo[achievementPosition].achievementDisplayValue)
            {
                runningAchievementValue = textEffectDetails.achievementType[1].achivementInfo[achievementPosition].achievementDisplayValue;
                DoozyUI.UIManager.HideUiElement("TextEffectPanel", "Gameplay");
                StopCoroutine(achievementCoroutine);
                textEffectDetails.SelectAchievement(AchievementEnum.Reaction, achievementPosition);
                yield return new WaitForSeconds(0.3f);
                StopCoroutine(achievementCoroutine);
                achievementCoroutine = ShowInGameAchievement();
                StartCoroutine(achievementCoroutine);
            }
        }
        else
        {
            runningAchievementValue = textEffectDetails.achievementType[1].achivementInfo[achievementPosition].achievementDisplayValue;
            textEffectDetails.SelectAchievement(AchievementEnum.Reaction, achievementPosition);
            achievementCoroutine = ShowInGameAchievement();
            StartCoroutine(achievementCoroutine);
        }
        yield return null;
    }

    /// <summary>
    /// Resets both counters so the next tier search starts from zero. The static records and any
    /// banner already running are left unchanged.
    /// </summary>
    public void ClearLists()
    {
        currentSeriesValue = 0;
        currentBurstValue = 0;
    }

    public void StopParticleSystem() {
        backgroundGlow.Stop();
    }

    /// <summary>
    /// This coroutine shows an achievement in a game with all required things.
    /// </summary>
    public IEnumerator ShowInGameAchievement()
    {
        // Set before the first yield, so a tier arriving during the 0.6-second delay takes the
        // replace path.
        achievementRunning = true;

        //Populate our UI with information
        if (NRCellController.isCellControllerActive)
        {
            // currentPlayer is treated as 1-based, hence the -1. If neither controller is active,
            // the top text keeps its previous value.
            topText.text = NRCellController.cellController.gameDetails.playerDetails[NRCellController.cellController.currentPlayer - 1].playerName + textEffectDetails.GetTopText();
        }
        else if (NRCellController.isAlternateCellControllerActive)
        {
            topText.text = NRCellController.alternateCellController.gameDetails.playerDetails[NRCellController.alternateCellController.currentPlayer - 1].playerName + textEffectDetails.GetTopText();
        }
        bottomText.text = textEffectDetails.GetBottomText();

        if (textEffectDetails.HasColor()) { 
            bottomText.color = textEffectDetails.GetTextColor();
        } else
        {
            bottomText.color = Color.black;
        }

        if (textEffectDetails.HasPanel()) {
            panelImage.enabled = true;
            
        } else {
            panelImage.enabled = false;
        }

        if (textEffectDetails.HasParticleEffect())
        {
            Debug.Log("Particle Effects Called");
            // The module struct writes through to the particle system, so assigning its color
            // changes backgroundGlow.
            ParticleSystem.ColorOverLifetimeModule particles = backgroundGlow.colorOverLifetime;
            particles.color = textEffectDetails.GetParticleSystemGradient();

            backgroundGlow.gameObject.SetActive(true);
            backgroundGlow.Play();
        }
        else
        {
            backgroundGlow.Stop();
            backgroundGlow.gameObject.SetActive(false);
           
        }

        yield return new WaitForSeconds(0.6f);
        DoozyUI.UIManager.ShowUiElement("TextEffectPanel", "Gameplay");
        // Sound indexes 0 to 2 map to three clips. Any other value plays nothing.
        switch (textEffectDetails.GetAchievementSound())
        {
            case 0:
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Achievement1", 1f, null, 0.2f);
                break;
            case 1:
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Achievement2", 1f, null, 0.2f);
                break;
            case 2:
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Achievement3", 1f, null, 0.2f);
                break;
        }

        switch (textEffectDetails.GetCurrentAchievement())
        {
            case AchievementEnum.Multiburst:
                //Take a screenshot
                yield return new WaitForSeconds(0.2f);

                // Only a strictly larger count beats the record. The screenshot is taken only when
                // the main cell controller is active, not the alternate one.
                if (currentBurstValue > highestBurstValue)
                {
                    highestBurstValue = currentBurstValue;
                    highestBurstName = textEffectDetails.GetBottomText();

                    if (NRCellController.isCellControllerActive)
                    {
                        NRCellController.cellController.screenshotManager.TakeScreenshot(1);
                    }
                }
                break;

            case AchievementEnum.Reaction:
                yield return new WaitForSeconds(0.2f);

                if (currentSeriesValue > highestSeriesValue)
                {
                    highestSeriesValue = currentSeriesValue;
                    highestSeriesName = textEffectDetails.GetBottomText();
                    if (NRCellController.isCellControllerActive) {
                        NRCellController.cellController.screenshotManager.TakeScreenshot(2);
                    }
                }
                break;

            case AchievementEnum.Capture:
                break;

            default:
                break;
        }

        // The banner stays up for three seconds. If a replacement stops this coroutine first, the
        // lines below never run here; the replacement resets the state when it ends.
        yield return new WaitForSeconds(3f);
        DoozyUI.UIManager.HideUiElement("TextEffectPanel", "Gameplay");

        // Reset so the next tier takes the fresh-start path.
        achievementRunning = false;
        runningAchievementValue = -1;
    }
}
