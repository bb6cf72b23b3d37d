/*
 * Asset describing the text effect for a streak achievement. SelectAchievement stores two private
 * positions: a category (0 Multiburst, 1 Reaction, 2 Capture) and a tier. Every other getter reads
 * the achievementType entry at those positions, so SelectAchievement must be called first. The
 * selection lives on the asset, so all users of one asset share it and the last call wins.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TextEffectsDetails", menuName = "Nuclear Reaction/TextEffects")]
public class TextEffectDetails : ScriptableObject
{
    /// <summary>
    /// Ordered by category position: element 0 is Multiburst, 1 is Reaction and 2 is Capture.
    /// </summary>
    public AchievementType[] achievementType;
    

    /// <summary>
    /// Both stay -1 until SelectAchievement runs. While either is -1, the getters that index the
    /// arrays cannot work.
    /// </summary>
    int achievementEnumPosition = -1;
    int achievementInfoPosition = -1;

    public void SelectAchievement(AchievementEnum achievementEnum,int achievementNumber)
    {
        // An enum value outside the three cases keeps the previous category, yet the tier below is
        // still replaced.
        switch (achievementEnum)
        {
            case AchievementEnum.Multiburst:
                achievementEnumPosition = 0;
                break;
            case AchievementEnum.Reaction:
                achievementEnumPosition = 1;
                break;
            case AchievementEnum.Capture:
                achievementEnumPosition = 2;
                break;
            default:
                break;
        }
        // achievementNumber is used as a tier index into that category's achivementInfo array; it
        // is not compared with achievementValue.
        achievementInfoPosition = achievementNumber;
    }

    public string GetBottomText()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].achievementName;
    }

    /// <summary>
    /// Each phrase begins with a space. With no category selected, the result is an empty string.
    /// </summary>
    public string GetTopText()
    {
        switch (achievementEnumPosition)
        {
            case 0:
                return " is on a Parallel streak";
            case 1:
                return " is on a Series streak";
            case 2:
                return " is on a Capture streak";
            default:
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// With no category selected, it logs an error and falls back to Multiburst.
    /// </summary>
    public AchievementEnum GetCurrentAchievement()
    {
        switch (achievementEnumPosition)
        {
            case 0:
                return AchievementEnum.Multiburst;
            case 1:
                return AchievementEnum.Reaction;
            case 2:
                return AchievementEnum.Capture;
            default:
                Debug.LogError("No Achievement Selected");
                return AchievementEnum.Multiburst;
        }
    }

    public Color GetTextColor()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].textColor;
    }

    public Gradient GetParticleSystemGradient()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].particleSystemColor;
    }

    public bool HasColor()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].achievementHasColor;
    }

    public bool HasPanel()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].achievementHasPanel;
    }

    public bool HasParticleEffect()
    {
        return achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].achievementHasParticleEffect;
    }

    /// <summary>
    /// Maps the tier's sound level to 0 for Low, 1 for Medium and 2 for High.
    /// </summary>
    public int GetAchievementSound()
    {
        switch (achievementType[achievementEnumPosition].achivementInfo[achievementInfoPosition].AchievementSoundLevel)
        {
            case AchivementInfo.AchievementSound.Low:
                return 0;
            case AchivementInfo.AchievementSound.Medium:
                return 1;
            case AchivementInfo.AchievementSound.High:
                return 2;
            default:
                Debug.LogError("Default Achievement Sound Called");
                return 0;
        }
    }
}

public enum AchievementEnum
{
    Multiburst,
    Reaction,
    Capture
}

[System.Serializable]
public class AchievementType
{
    /// <summary>
    /// Tiers in ascending achievementValue.
    /// </summary>
    public AchivementInfo[] achivementInfo;
}

[System.Serializable]
public class AchivementInfo
{
    public enum AchievementSound
    {
        Low,
        Medium,
        High
    }

    public string achievementName;
    public int achievementValue;
    public int achievementDisplayValue;
    public Color textColor;
    public bool achievementHasColor;
    public bool achievementHasPanel;
    public bool achievementHasParticleEffect;
    public Gradient particleSystemColor;
    public AchievementSound AchievementSoundLevel;
}
