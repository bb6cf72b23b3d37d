/*
 * Fills in one player's panel in the gameplay UI, either as a name-only layout or as an avatar
 * layout with a flag, a message button and a timer bar. A click on the message button opens the
 * messaging panel if the panel is the local player's own. Otherwise it stores that player in the
 * static selectedPlayerID and opens the smiley panel. The controller reference is static, so it is
 * shared by every panel.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplayPlayerPanelManager : MonoBehaviour
{
    public GameDetails gameDetails;

    public TextMeshProUGUI playerNameText, onlyPlayerNameText;
    public Image playerImage, playerFlag;
    public GameObject playerImageHolder;

    public UIButton messagingButton;

    public Image messageImage;

    public EnergyBar timeBar;

    /// <summary>
    /// Shared by all panels; it holds the player whose button was last clicked from another
    /// player's panel, and stays -1 until then.
    /// </summary>
    public static int selectedPlayerID = -1;

    private int playerID;

    private static NuclearReaction.NRGameController gameController;

    private void Start()
    {
        // Only the first panel to start finds the controller by tag; later panels reuse the static
        // reference.
        if (gameController == null)
            gameController = GameObject.FindWithTag("GameController").GetComponent<NuclearReaction.NRGameController>();
    }

    internal void SetPanel(string name, Color panelColor)
    {
        playerImageHolder.SetActive(false);
        onlyPlayerNameText.text = name;
        GetComponent<Image>().color = panelColor;
        timeBar.gameObject.SetActive(false);
    }
    /// <summary>
    /// The button click handler depends on playerID, set here, to tell whether this is the local
    /// player's panel.
    /// </summary>
    internal void SetPanelwithAvatar(string name, Color panelColor, Sprite avatarImage, Sprite flagImage,int newPlayerID)
    {
        playerID = newPlayerID;
        playerImageHolder.SetActive(true);
        onlyPlayerNameText.text = string.Empty;
        GetComponent<Image>().color = panelColor;
        messageImage.color = panelColor;
        playerNameText.text = name;
        playerImage.sprite = avatarImage;
        playerFlag.sprite = flagImage;
        messagingButton.OnClick.AddListener(MessageButtonClick);
        timeBar.gameObject.SetActive(false);
    }

    internal void SetTimmerAmount(int amount)
    {
        timeBar.SetValueCurrent(amount);
    }

    /// <summary>
    /// Both showing and hiding refill the bar to valueMax, and SetTimmerAmount then lowers it.
    /// </summary>
    internal void SetTimmerActive(bool status)
    {
        timeBar.gameObject.SetActive(status);
        timeBar.SetValueCurrent(timeBar.valueMax);
    }
     
    private void MessageButtonClick()
    {
        if (gameDetails.myID == playerID)
            UIManager.ShowUiElement("MessagingPanel", "Gameplay");
        else
        {
            selectedPlayerID = playerID;
            UIManager.ShowUiElement("SmileyPanel", "Gameplay");
        }
    }
}
