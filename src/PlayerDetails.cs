/*
 * Asset whose properties store nothing on the asset itself: each getter and setter reads or writes
 * a PlayerPrefs key, so every instance sees the same values. Unset keys read as "Guest" for the
 * name and 0 for the rest. The setters never call PlayerPrefs.Save, so writes wait for Unity to
 * flush prefs itself.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerDetails", menuName = "Nuclear Reaction/PlayerInfo")]
public class PlayerDetails : ScriptableObject
{
    public string PlayerName
    {
        set
        {
            PlayerPrefs.SetString("PlayerName", value);
        }
        get
        {
            return PlayerPrefs.GetString("PlayerName","Guest");
        }
    }
    internal int AvatarNumber
    {
        set
        {
            PlayerPrefs.SetInt("AvatarNumber",value);
        }
        get
        {
            return PlayerPrefs.GetInt("AvatarNumber", 0);
        }
    }
    internal int PlayerCountryIndex
    {
        set
        {
            PlayerPrefs.SetInt("PlayerCountryIndex", value);
        }
        get
        {
            return PlayerPrefs.GetInt("PlayerCountryIndex", 0);
        }
    }
    internal int SelectedAtom
    {
        set
        {
            PlayerPrefs.SetInt("SelectedAtom", value);
        }
        get
        {
            return PlayerPrefs.GetInt("SelectedAtom", 0);
        }
    }
    internal int PlayerColor
    {
        set
        {
            PlayerPrefs.SetInt("PlayerColor", value);
        }
        get
        {
            return PlayerPrefs.GetInt("PlayerColor", 0);
        }
    }

}
