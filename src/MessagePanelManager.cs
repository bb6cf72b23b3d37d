/*
 * Backs one message button: SetMessagePanel shows the text, stores its index and hooks the click,
 * which asks the game controller to send that index to all players.
 */
using NuclearReaction;

using TMPro;

using UnityEngine;

public class MessagePanelManager : MonoBehaviour
{
    public TextMeshProUGUI messageText;
    public DoozyUI.UIButton messageButton;
    /// <summary>
    /// Static, so the tagged lookup in Start runs once and every panel shares the result.
    /// </summary>
    static NRGameController gameController = null;
    int messageInt;

    void Start()
    {
        if (gameController == null)
        {
            gameController = GameObject.FindWithTag("GameController").GetComponent<NRGameController>(); 
        }
    }
    public void SetMessagePanel(int tempMessageInt, string message)
    {
        messageText.text = message;
        messageInt = tempMessageInt;

        messageButton.OnClick.AddListener(SendMessage);
    }

    void SendMessage()
    {
        gameController.SendMessageToAllPlayers(messageInt);
    }
}
