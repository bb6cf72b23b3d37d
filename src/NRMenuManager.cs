/*
 * Drives the main menu. It fills in the player's name, flag and avatar, enables online-only
 * buttons once the GameSparks session is authenticated, and makes Escape act as a back button.
 * currentMenuPosition is a static record of the open panel: UI buttons set it through
 * SetCurrentPanel, and Update reads it to choose which panel to hide and which to show. On first
 * launch, Start opens the avatar menu instead of the main menu and clears a stored flag, so later
 * launches go straight to the main menu. Camera background fades, analytics calls, and the share
 * and rating actions also start here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DoozyUI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class NRMenuManager : MonoBehaviour {

    #region Variables

    /// <summary>
    /// Stored in PlayerPrefs as an int. A missing key defaults to 1, so a fresh install reads true,
    /// and any stored value other than 0 also reads true.
    /// </summary>
    internal static bool FirstTimeLauched {
        get {
            if (PlayerPrefs.GetInt("FirstTimeLauched", 1) == 0)
                return false;
            else
                return true;
        }

        set {
            if (value == true)
                PlayerPrefs.SetInt("FirstTimeLauched", 1);
            else
                PlayerPrefs.SetInt("FirstTimeLauched", 0);
        }
    }

    public AvatarDetails avatarImages;
    public FlagDetails flagDetials;
    public PlayerDetails playerDetails;
    public GameDetails gameDetails;

    /// <summary>
    /// Buttons that stay non-interactable until GameSparks reports an authenticated session.
    /// </summary>
    public UnityEngine.UI.Button[] disableUntilInternetAvailable;

    public PlayerInfoManager infoManager;
    public ShopManager shopManager;
    public UIButton infoCloseButton;
    public OnlineMultiplayerManager onlineMultiplayerManager;
    public AvatarMenu avatarMenu;

    /// <summary>
    /// The numeric order matters: SetCurrentPanel and the DialogInfo case cast ints into this enum,
    /// and MainMenu is passed as 7. Inserting or moving a member changes what those ints mean.
    /// </summary>
    public enum CurrentOpenPanel {
        SelectColor,
        SelectPlayers,
        Settigns,
        Shop,
        EveryplayAlert,
        DialogInfo,
        Lobby,
        MainMenu,
        AvatarMenu,
        LocalMultiplayer,
        SceneLoader,
        PlayWithFriends,
        HostRoom,
        JoinRoom,
    }

    /// <summary>
    /// Static, so it is shared by every instance and keeps its value across scene loads within a
    /// run.
    /// </summary>
    public static CurrentOpenPanel currentMenuPosition;

    public TMPro.TextMeshProUGUI playerName;
    public UnityEngine.UI.Image playerImage;
    public UnityEngine.UI.Image playerFlag;

    private Camera mainCamera;
    private readonly Color32 disabledBackgroundColor = new Color32(7, 28, 52, 255);
    private readonly Color32 enabledBackgroundColor = new Color32(68, 146, 225, 255);
    /// <summary>
    /// timerRunning makes camera fades run one after another. menuColorDisabled starts true, so a
    /// MenuDisabled call before any MenuEnabled does nothing.
    /// </summary>
    private bool timerRunning = false;
    private bool menuColorDisabled = true;

    public ParticleSystem[] playerColorSelectPS;

    #endregion Variables

    #region Buttons

    public void ToggleButton(bool toggle) {
        for (int i = 0; i < disableUntilInternetAvailable.Length; i++)
            disableUntilInternetAvailable[i].interactable = toggle;
    }

    /// <summary>
    /// Sets the buttons from the authentication state once; later changes arrive through the events
    /// subscribed in OnEnable.
    /// </summary>
    public void CheckInternetConnection() {
        if (GS.Authenticated)
            ToggleButton(true);
        else
            ToggleButton(false);
    }

    public void GoToTutorial() {
        UIManager.HideUiElement("MainMenu", "Nuclear Reaction");
        AnalyticsManager.Instance().ShowTutorialButtonClicked();
        bl_SceneLoaderUtils.GetLoader.LoadLevel("Tutorial");
    }

    #endregion Buttons

    private void GameSparksActivated(string result) {
        ToggleButton(true);
    }

    /// <summary>
    /// Availability turning false disables the buttons, but availability turning true does nothing
    /// here, so the buttons come back only with a new authentication event.
    /// </summary>
    private void GameSparksStatus(bool status) {
        if (status == false)
            ToggleButton(false);
    }

    /// <summary>
    /// The authentication checks run here because GS.Authenticated may already be true when the
    /// menu starts, and the handlers from OnEnable receive only events raised after they were
    /// added.
    /// </summary>
    private void Start() {
        mainCamera = Camera.main;
        SetPlayerInfo();
        CheckInternetConnection();
        if (GS.Authenticated)
            CallDeviceAuthenticated();
        if (FirstTimeLauched)
            StartCoroutine(FirstTimeLaunchSettigns());
        else
            DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
    }

    private void OnEnable() {
        GS.GameSparksAuthenticated += GameSparksActivated;
        GS.GameSparksAvailable += GameSparksStatus;
    }

    private void OnDisable() {
        GS.GameSparksAuthenticated -= GameSparksActivated;
        GS.GameSparksAvailable -= GameSparksStatus;
    }

    /// <summary>
    /// Index 0 doubles as "no country chosen", so the lookup runs only then. The account's country
    /// string is compared ordinally (case-sensitive) with each flag's code, and the first match is
    /// stored. An error response, or a country with no matching flag, leaves the index at 0.
    /// </summary>
    public void CallDeviceAuthenticated() {
        if (playerDetails.PlayerCountryIndex == 0) {
            new AccountDetailsRequest().Send((accountDetailResponse) => {
                if (accountDetailResponse.HasErrors)
                    return;
                string country = accountDetailResponse.Location.Country;
                for (int i = 0; i < flagDetials.flags.Length; i++) {
                    if (string.Equals(country, flagDetials.flags[i].flagCountryCode, System.StringComparison.Ordinal)) {
                        playerDetails.PlayerCountryIndex = i;
                        avatarMenu.ResetFlag();
                        break;
                    }
                }
            });
        }
    }

    private void Update() {
        // Each case hides the open panel, shows its parent, and records the parent 0.25 s later
        // through DelayChangeValue, so a second Escape within that window still runs the old
        // panel's case.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            switch (currentMenuPosition) {
                case CurrentOpenPanel.SelectColor:
                    DoozyUI.UIManager.HideUiElement("SelectColorMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("SelectPlayer", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.SelectPlayers, 0.25f));
                    break;

                case CurrentOpenPanel.SelectPlayers:
                    DoozyUI.UIManager.HideUiElement("SelectPlayer", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.Settigns:
                    DoozyUI.UIManager.HideUiElement("SettingsMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.Shop:
                    DoozyUI.UIManager.HideUiElement("ShopMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    // Only the shop case notifies its manager when it closes.
                    shopManager.ShopClosed();
                    break;

                case CurrentOpenPanel.EveryplayAlert:
                    DoozyUI.UIManager.HideUiElement("EveryplayActionAlert", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("SettingsMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.Settigns, 0.25f));
                    break;

                case CurrentOpenPanel.DialogInfo:
                    // A lastMenuInt of -1 means there is no panel to return to, so the position
                    // stays DialogInfo; otherwise the int is cast into CurrentOpenPanel and
                    // applied after the delay. The close button's click runs either way, firing
                    // its handlers as if tapped.
                    if (PlayerInfoManager.lastMenuInt != -1) {
                        StartCoroutine(DelayChangeValue((CurrentOpenPanel) PlayerInfoManager.lastMenuInt, 0.25f));
                    }
                    infoManager.closeButton.OnClick.Invoke();
                    break;

                case CurrentOpenPanel.Lobby:
                    // The lobby leaves navigation to CancelSearch and changes no panel here.
                    onlineMultiplayerManager.CancelSearch();
                    break;

                case CurrentOpenPanel.MainMenu:
                    // Escape on the main menu asks to quit instead of leaving, passing 7, the
                    // MainMenu value, as the panel to return to.
                    infoManager.DisplayInfo("Quit Game", "Do you want to quit the game?", "Exit", PlayerInfoManager.PlayerOptions.ExitGame, (int)CurrentOpenPanel.MainMenu);
                    break;

                case CurrentOpenPanel.AvatarMenu:
                    DoozyUI.UIManager.HideUiElement("Avatar Menu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.LocalMultiplayer:
                    DoozyUI.UIManager.HideUiElement("LocalMultiplayerPanel", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.SceneLoader:
                    // Escape is ignored while a scene is loading.
                    break;

                case CurrentOpenPanel.PlayWithFriends:
                    DoozyUI.UIManager.HideUiElement("PlayWithFriendsMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.HostRoom:
                    DoozyUI.UIManager.HideUiElement("HostRoomMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;

                case CurrentOpenPanel.JoinRoom:
                    DoozyUI.UIManager.HideUiElement("JoinRoomMenu", "Nuclear Reaction");
                    DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    StartCoroutine(DelayChangeValue(CurrentOpenPanel.MainMenu, 0.25f));
                    break;
            }
        }
    }

    /// <summary>
    /// Pending calls each apply when their wait ends, so the last one to finish decides the final
    /// value.
    /// </summary>
    private IEnumerator DelayChangeValue(CurrentOpenPanel option, float waitTime) {
        yield return new WaitForSeconds(waitTime);
        currentMenuPosition = option;
    }

    /// <summary>
    /// Takes an int so UI events can pass it. Values outside 0 to 13 are cast without a check and
    /// match no case in Update, so Escape then does nothing.
    /// </summary>
    public void SetCurrentPanel(int panelInt) {
        currentMenuPosition = (CurrentOpenPanel) panelInt;
    }

    /// <summary>
    /// Computer and LocalMultiplayer start nothing here. Online looks up OnlineMultiplayerManager
    /// on this same GameObject instead of using the onlineMultiplayerManager field, so that
    /// component must sit beside this one.
    /// </summary>
    public void GameStart() {
        switch (gameDetails.gameType) {
            case GameDetails.GameType.Computer:
                break;

            case GameDetails.GameType.Online:
                gameObject.GetComponent<OnlineMultiplayerManager>().SearchForPlayers();
                DoozyUI.UIManager.HideUiElement("SelectColorMenu", "Nuclear Reaction");
                break;

            case GameDetails.GameType.LocalMultiplayer:
                break;

            case GameDetails.GameType.PlayWithFriends:
                DoozyUI.UIManager.ShowUiElement("PlayWithFriendsMenu", "Nuclear Reaction");
                DoozyUI.UIManager.HideUiElement("SelectColorMenu", "Nuclear Reaction");
                onlineMultiplayerManager.GenerateCode();
                break;
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then swaps the main menu for the avatar menu. The flag is
    /// cleared only after the swap, so a run that ends before then shows the avatar menu again on
    /// the next launch.
    /// </summary>
    private IEnumerator FirstTimeLaunchSettigns() {
        yield return new WaitForEndOfFrame();
        DoozyUI.UIManager.ShowUiElement("Avatar Menu", "Nuclear Reaction");
        DoozyUI.UIManager.HideUiElement("MainMenu", "Nuclear Reaction");
        FirstTimeLauched = false;
    }

    /// <summary>
    /// Indexes the flag and avatar arrays directly, so PlayerCountryIndex and AvatarNumber must be
    /// within those arrays' bounds or this throws.
    /// </summary>
    public void SetPlayerInfo() {
        playerName.text = playerDetails.PlayerName;
        playerFlag.sprite = flagDetials.flags[playerDetails.PlayerCountryIndex].flagSprite;
        playerImage.sprite = avatarImages.avatarSprite[playerDetails.AvatarNumber];
    }

    /// <summary>
    /// menuColorDisabled is true while the disabled colour is showing. The two methods toggle it
    /// so each fade runs only once per change.
    /// </summary>
    public void MenuDisabled() {
        if (!menuColorDisabled) {
            StartCoroutine(CameraColorChange(enabledBackgroundColor, disabledBackgroundColor, 0.3f, 8));
            menuColorDisabled = true;
        }
    }

    public void DisplayInDevelopementMessage() {
        infoManager.DisplayInfo("In Developement", "Sorry :( \n\n This feature is currently in developement", "Back", PlayerInfoManager.PlayerOptions.DisplayMessage, (int)CurrentOpenPanel.MainMenu);
    }

    /// <summary>
    /// Fades in `steps` increments over waitTime seconds. With 0.3 s and 8 steps, that is a step
    /// every 0.0375 s, the last at 8/8, so newColor is reached. A call made while a fade is
    /// running waits for it to end.
    /// </summary>
    private IEnumerator CameraColorChange(Color32 oldColor, Color32 newColor, float waitTime, int steps) {
        while (timerRunning)
            yield return null;
        // After the wait, this test always passes within this method. Setting timerRunning here
        // holds off any fade that started waiting in the meantime.
        if (!timerRunning) {
            timerRunning = true;
            float i = 0f;
            while (i < 1f) {
                yield return new WaitForSeconds(waitTime / steps);
                // Keeping steps a power of two, as 8 is, makes each increment exact in float, so i
                // lands on 1 rather than just short of it or just past it.
                i += (1f / steps);
                mainCamera.backgroundColor = Color32.LerpUnclamped(oldColor, newColor, i);
            }
            timerRunning = false;
        }
    }

    public void MenuEnabled() {
        if (menuColorDisabled) {
            StartCoroutine(CameraColorChange(disabledBackgroundColor, enabledBackgroundColor, 0.3f, 8));
            menuColorDisabled = false;
        }
    }

    /// <summary>
    /// In these outbound actions the analytics call comes first, so it is made before the app hands
    /// off to the browser, the share sheet or the store.
    /// </summary>
    public void FacebookLike() {
        AnalyticsManager.Instance().LikeButtonClicked();
        Application.OpenURL("https://www.facebook.com/velrevan/");
    }

    public void ShareGame() {
        AnalyticsManager.Instance().ShareButtonClicked();
        AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Beat me if you can, Join Now!: https://play.google.com/store/apps/details?id=com.velrevan.nuclearreaction", string.Empty);
    }

    public void RateGame() {
        AnalyticsManager.Instance().RateButtonClicked();
        AndroidNativeUtility.OpenAppRatingPage("market://details?id=com.velrevan.nuclearreaction");
    }

    public void PlayWithComputerClicked() {
        AnalyticsManager.Instance().PlayWithComputerClicked();
    }

    public void LocalMultiplayerClicked() {
        AnalyticsManager.Instance().LocalMultiplayerClicked();
    }

    /// <summary>
    /// Stop and Play walk the whole array; every entry must be assigned or the loop throws partway
    /// through.
    /// </summary>
    public void DisablePlayerColorSelectPS() {
        foreach (ParticleSystem particleSystem in playerColorSelectPS) {
            particleSystem.Stop();
        }
    }

    public void EnablePlayerColorSelectPS() {
        foreach (ParticleSystem particleSystem in playerColorSelectPS) {
            particleSystem.Play();
        }
    }

    public void SettingsButtonClicked() {
        AnalyticsManager.Instance().SettingButtonClicked();
    }

    public void ShopButtonClicked() {
        AnalyticsManager.Instance().ShopButtonClicked();
    }
}
