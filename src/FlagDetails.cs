/*
 * Defines an asset listing country flags, each with a name, a country code and a sprite.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "FlagDetails", menuName = "Nuclear Reaction/FlagInfo")]
public class FlagDetails : ScriptableObject
{
    public FlagClass[] flags;
}

[System.Serializable]
public class FlagClass
{
    public string flagName;
    public string flagCountryCode;
    public Sprite flagSprite;
}
