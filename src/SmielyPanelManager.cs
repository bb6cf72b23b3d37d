/*
 * Button on one emoji tile: SetSmiely gives it a sprite and a number, and a click sends that
 * number to GameplayPlayerPanelManager.selectedPlayerID through the game controller. The
 * controller is found once by tag and cached in a static field shared by every tile.
 */
using UnityEngine;
using UnityEngine.UI;
using NuclearReaction;

public class SmielyPanelManager : MonoBehaviour
{
    public Image simleyImage;
    public DoozyUI.UIButton simleyButton;
    int smileyNumber;
    static NRGameController gameController = null;
    private void Start()
    {
        if (gameController == null)
        {
            gameController = GameObject.FindWithTag("GameController").GetComponent<NRGameController>();
        }
    }

    public void SetSmiely(Sprite smileySprite,int smileyNumberInt)
    {
        smileyNumber = smileyNumberInt;
        simleyImage.sprite = smileySprite;
        simleyButton.OnClick.AddListener(ButtonClicked);
    }
    private void ButtonClicked()
    {
        gameController.SendEmoji(GameplayPlayerPanelManager.selectedPlayerID,smileyNumber);
    }
}
