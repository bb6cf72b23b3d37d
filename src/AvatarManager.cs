/*
 * Shows one player's name, avatar and flag: SetPanel fills the text and images, and the two toggle
 * methods show or hide the avatarHolder object.
 */
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using TMPro;

public class AvatarManager : MonoBehaviour
{
    public GameObject avatarHolder;
    public TextMeshProUGUI playerNameText;
    public Image playerAvatarImage;
    public Image playerFlagImage;


    internal void SetPanel(string playerNameString, Sprite avatarSprite, Sprite flagSprite)
    {
        playerNameText.text = playerNameString;
        playerAvatarImage.sprite = avatarSprite;
        playerFlagImage.sprite = flagSprite;
    }

    /// <summary>
    /// Leaves playerFlagImage showing whatever sprite it already had.
    /// </summary>
    internal void SetPanel(string playerNameString, Sprite avatarSprite)
    {
        playerNameText.text = playerNameString;
        playerAvatarImage.sprite = avatarSprite;    
    }
    internal void DisableAvatar()
    {
        avatarHolder.SetActive(false);
    }

    internal void EnableAvatar()
    {
        avatarHolder.SetActive(true);
    }
}
