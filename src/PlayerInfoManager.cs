/*
 * Shows one reusable info dialog and binds its buttons to the action that fits the chosen
 * PlayerOptions value. Both DisplayInfo overloads record lastMenuInt (-1 when none is given) and
 * hand off to DisplayInfoCommonFunction. That function clears the old listeners from the three
 * buttons, sets the texts, builds buttonAction and shows the dialog. The handlers then reconnect
 * GameSparks, quit, connect Google Play, close the dialog, or show the winner menu. The remaining
 * handlers leave the match and load the main menu scene after 0.2 seconds.
 */
using DoozyUI;
using NuclearReaction;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PlayerInfoManager : MonoBehaviour {
    public enum PlayerOptions {
        PlayerDisconnected,
        PlayerLeft,
        DisplayMessage,
        GoogleConnectButton,
        ExitGame,
        GoToMainMenu,
        GSGameReconnect
    }

    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descritionText;
    public TextMeshProUGUI buttonText;

    public UIButton mainButton;
    public UIButton closeButton;
    public UIButton blankScreen;

    public NRGameController gameController;

    /// <summary>
    /// Delegate for the main button. It is rebuilt for each dialog, and each handler removes itself
    /// from it when it runs.
    /// </summary>
    UnityAction buttonAction;

    /// <summary>
    /// Static, so the value can be read from other classes without a reference. -1 means no last
    /// menu was given.
    /// </summary>
    internal static int lastMenuInt = -1;

    public void DisplayInfo(string titleString, string descrptionString, string buttonString, PlayerOptions option) {
        lastMenuInt = -1;
        DisplayInfoCommonFunction(titleString, descrptionString, buttonString, option);
    }

    public void DisplayInfo(string titleString, string descrptionString, string buttonString, PlayerOptions option, int LastMenuInt) {
        lastMenuInt = LastMenuInt;
        DisplayInfoCommonFunction(titleString, descrptionString, buttonString, option);
    }

    public void DisplayInfoCommonFunction(string titleString, string descrptionString, string buttonString, PlayerOptions option) {
        // The previous dialog's listeners are removed first, so reopening the dialog does not
        // stack old actions onto the buttons.
        closeButton.OnClick.RemoveAllListeners();
        blankScreen.OnClick.RemoveAllListeners();
        mainButton.OnClick.RemoveAllListeners();

        titleText.text = titleString;
        descritionText.text = descrptionString;
        buttonText.text = buttonString;

        // Each dialog's main button runs that dialog's action alone.
        buttonAction = null;
        switch (option) {
            case PlayerOptions.PlayerDisconnected:
                // A disconnected opponent ends the game whichever button is pressed, because close
                // and backdrop run the same action as the main button.
                buttonAction += EndGameAction;

                closeButton.OnClick.AddListener(buttonAction);
                blankScreen.OnClick.AddListener(buttonAction);
                break;
            case PlayerOptions.PlayerLeft:
                buttonAction += PlayerLeftAction;

                closeButton.OnClick.AddListener(buttonAction);
                blankScreen.OnClick.AddListener(buttonAction);
                break;
            case PlayerOptions.DisplayMessage:
                // For a plain message, every button just hides the dialog.
                buttonAction += DisplayMessage;
                closeButton.OnClick.AddListener(CloseMenu);
                blankScreen.OnClick.AddListener(CloseMenu);
                break;
            case PlayerOptions.GoogleConnectButton:
                buttonAction += GoogleConnect;
                closeButton.OnClick.AddListener(CloseMenu);
                blankScreen.OnClick.AddListener(CloseMenu);
                break;
            case PlayerOptions.ExitGame:
                buttonAction += ExitGame;
                closeButton.OnClick.AddListener(CloseMenu);
                blankScreen.OnClick.AddListener(CloseMenu);
                break;
            case PlayerOptions.GoToMainMenu:
                // Runs the same end-game action as PlayerDisconnected, but closing or tapping
                // outside only hides the dialog, so leaving the game takes the main button.
                buttonAction += EndGameAction;
                closeButton.OnClick.AddListener(CloseMenu);
                blankScreen.OnClick.AddListener(CloseMenu);
                break;
            case PlayerOptions.GSGameReconnect:
                buttonAction += GSReconnect;
                // Every button reconnects, so this dialog can only be left through a reconnect
                // attempt.
                closeButton.OnClick.AddListener(GSReconnect);
                blankScreen.OnClick.AddListener(GSReconnect);
                break;
            default:
                break;
        }
        // The delegate is registered as one listener. Delegates are immutable, so a handler later
        // removing itself from buttonAction does not change what is already registered on the
        // button.
        mainButton.OnClick.AddListener(buttonAction);
        UIManager.ShowUiElement("PlayerInfoMenu", "EndGame");
    }

    private void GSReconnect() {
        // Reconnects, then goes to the main menu scene through the same hide-and-load coroutine as
        // EndGameAction.
        GameSparks.Core.GS.Reconnect();
        buttonAction -= GSReconnect;
        StartCoroutine(EndTimerCoroutine());
    }

    private void ExitGame() {
        buttonAction -= ExitGame;
        Application.Quit();
    }

    private void GoogleConnect() {
        buttonAction -= GoogleConnect;
        GooglePlayConnection.Instance.Connect();
    }

    private void CloseMenu() {
        UIManager.HideUiElement("PlayerInfoMenu", "EndGame");
    }

    private void DisplayMessage() {
        buttonAction -= DisplayMessage;
        UIManager.HideUiElement("PlayerInfoMenu", "EndGame");
    }

    /// <summary>
    /// Hides the dialog and shows the winner at once. PlayerLeftCoroutine does the same with a
    /// 0.2-second gap.
    /// </summary>
    private void PlayerLeftAction() {
        buttonAction -= PlayerLeftAction;
        UIManager.HideUiElement("PlayerInfoMenu", "EndGame");
        gameController.ShowWinnerMenu();
    }

    private IEnumerator PlayerLeftCoroutine() {
        UIManager.HideUiElement("PlayerInfoMenu", "EndGame");
        yield return new WaitForSeconds(0.2f);
        gameController.ShowWinnerMenu();
    }

    private void EndGameAction() {
        // Reports the exit and leaves the match before the scene change starts.
        AnalyticsManager.Instance().ExitGame();
        GameSparksManager.Instance().LeaveMatch();
        buttonAction -= EndGameAction;
        StartCoroutine(EndTimerCoroutine());
    }

    /// <summary>
    /// Hides the gameplay panels and the dialog, then waits 0.2 seconds so those hides can start
    /// before the MainMenu scene loads.
    /// </summary>
    private IEnumerator EndTimerCoroutine() {
        HideGameplay();
        UIManager.HideUiElement("PlayerInfoMenu", "EndGame");
        yield return new WaitForSeconds(0.2f);
        bl_SceneLoaderUtils.GetLoader.LoadLevel("MainMenu");
    }

    private void HideGameplay() {
        UIManager.HideUiElement("PlayerPanel1", "Gameplay");
        UIManager.HideUiElement("PlayerPanel2", "Gameplay");
        UIManager.HideUiElement("PlayerPanel3", "Gameplay");
        UIManager.HideUiElement("PlayerPanel4", "Gameplay");
        UIManager.HideUiElement("GameBoard", "Gameplay");
        UIManager.HideUiElement("TextEffectPanel", "Gameplay");
    }
}
