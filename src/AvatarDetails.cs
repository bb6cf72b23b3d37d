/*
 * Defines an asset that holds an array of avatar sprites.
 */
using UnityEngine;


[CreateAssetMenuAttribute(fileName = "AvatarImages", menuName = "Nuclear Reaction/Avatar Images")]
public class AvatarDetails : ScriptableObject
{
    public Sprite[] avatarSprite;
}
