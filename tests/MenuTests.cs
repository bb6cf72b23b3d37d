/*
 * Drives the game's menus end to end through text commands: each test starts the program with
 * Play.Start, feeds Play.Do commands such as load, click, set, key, call and wait, then checks UI
 * text, sprite names, PlayerPrefs values and the shared Play.Log, which records analytics events,
 * opened URLs and plugin calls. The constructor points GameSparks at a closed port, so every
 * online request fails, the online buttons stay disabled and server saves end as logged errors.
 * Tests also read and write static state directly, such as the menu position, Purchaser's store
 * fields and event delegates found by reflection, and some restore what they change.
 */
using System;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Panel = NRMenuManager.CurrentOpenPanel;

// The MainMenu scene's panels and the Test scene, played through the host's commands.
public class MenuTests
{
    /// <summary>
    /// Every path ends in a slash so a child's name can be appended directly; Profile is nested
    /// inside the MainMenu path.
    /// </summary>
    const string Menu = "Canvas/MainMenu/", Profile = Menu + "ProfileButton/", Avatar = "Canvas/AvatarMenu/", Dialog = "Canvas/PlayerInfoMenu/",
        Shop = "Canvas/ShopMenu/", Settings = "Canvas/SettingsMenu/";

    /// <summary>
    /// xUnit builds a new instance for each test, so this setup runs before every test in the
    /// class.
    /// </summary>
    public MenuTests()
    {
        // A closed loopback port (a link left by other tests is dropped): GameSparks answers requests with errors.
        Environment.SetEnvironmentVariable("GAMESPARKS_ADDRESS", "127.0.0.1:1");
        GameSparks.Core.GS.Reconnect();
    }

    // First launch: Splash -> Tutorial; the first MainMenu shows the profile, closed here.
    static void ToMainMenu(string prefs = null)
    {
        // Passing the same prefs file to two starts lets a test check what the first run saved.
        Play.Start(prefs);
        Play.Do("load MainMenu", "wait 0.5", "click " + Avatar + "CloseButton", "wait 0.3");
    }

    /// <summary>
    /// All paths go into one Do call, so the clicks run in the order given.
    /// </summary>
    static void Click(params string[] paths) => Play.Do(paths.Select(p => "click " + p).ToArray());
    static void Info(string words) => Play.Do("call PlayerInfoManager DisplayInfo " + words);
    /// <summary>
    /// The menu position is set by the enum's number, so Escape is handled as if that panel were
    /// the one open; the wait runs frames after the key.
    /// </summary>
    static void Back(Panel from) => Play.Do("call NRMenuManager SetCurrentPanel " + (int)from, "key Escape", "wait 0.3");
    static string Text(string path) => Host.Find(path).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Sprite names are joined with spaces, for example "Avatar3 United States" for an avatar image
    /// and a flag image.
    /// </summary>
    static string Sprites(params string[] paths) => string.Join(" ", paths.Select(p => Host.Find(p).GetComponent<Image>().sprite.name));
    static string ShopShows() => Text(Shop + "AtomCount") + " " + Text(Shop + "AtomName") + " " + Text(Shop + "SelectButton/Text");
    /// <summary>
    /// Logged searches the whole log gathered so far, so a line from earlier in the same test also
    /// matches; Count counts each matching log line, so a line logged twice counts twice.
    /// </summary>
    static bool Logged(string line) => Play.Log.ToString().Contains(line);
    static int Count(string text) => Play.Log.ToString().Split('\n').Count(l => l.Contains(text));
    static Panel Position => NRMenuManager.currentMenuPosition;
    /// <summary>
    /// Reads a non-public static delegate field by reflection and returns how many handlers it
    /// holds, or 0 when the field is null.
    /// </summary>
    static int Handlers(Type type, string name) => ((Delegate)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;

    [Fact]
    public void MainMenuShowsTheProfileRunsItsButtonsAndQuitsFromTheBackKey()
    {
        // A new prefs file makes this a first launch, so the profile (Avatar Menu) is shown in
        // place of the main menu.
        string prefs = Play.NewPrefsFile();
        Play.Start(prefs);
        Play.Do("load MainMenu", "wait 0.5");
        Assert.True(Play.Shown("Avatar Menu") && !Play.Shown("MainMenu"));

        // The flag is cleared: a second start with saved details goes straight to the main menu, which shows them.
        PlayerPrefs.SetString("PlayerName", "Ann");
        // These values are saved before the second start, which must read them and fill in the
        // profile button.
        PlayerPrefs.SetInt("AvatarNumber", 3);
        PlayerPrefs.SetInt("PlayerCountryIndex", 2);
        Play.Start(prefs);
        Play.Do("wait 0.8");
        Assert.True(Play.Shown("MainMenu") && !Play.Shown("Avatar Menu"));
        Assert.Equal("Ann", Text(Profile + "PlayerName"));
        // Country index 2 is the third dropdown option: Unknown, India, United States, so the flag
        // sprite is United States.
        Assert.Equal("Avatar3 United States", Sprites(Profile + "PlayerAvatar", Profile + "PlayerFlag"));
        // No server: the online buttons stay off.
        Assert.Equal("error: OnlineButton is not interactable", Host.Execute("click " + Menu + "OnlineButton"));

        // Each social button is expected to log both its own action and an analytics event.
        Click(Menu + "LikeButton", Menu + "ShareButton", Menu + "RateButton");
        Assert.True(Logged("OpenURL: https://www.facebook.com/velrevan/") && Logged("Analytics: LikeGame"));
        Assert.True(Logged("AndroidSocialGate: share caption=\"Nuclear Reaction\" text=\"Beat me") && Logged("Analytics: ShareGame"));
        Assert.True(Logged("AndroidNativeUtility: rating page market://details?id=com.velrevan.nuclearreaction") && Logged("Analytics: RateGame"));

        // The camera starts dark: MenuDisabled does nothing; MenuEnabled fades all the way to the light colour, MenuDisabled back.
        Camera camera = Camera.main;
        Play.Do("call NRMenuManager MenuDisabled", "wait 0.5");
        // The Color32 values are converted to Color so they compare directly with the camera's
        // background colour; after 0.5 s the fade has reached its end colour.
        Assert.Equal((Color)new Color32(7, 28, 52, 255), camera.backgroundColor);
        Play.Do("call NRMenuManager MenuEnabled", "wait 0.5");
        Assert.Equal((Color)new Color32(68, 146, 225, 255), camera.backgroundColor);
        Play.Do("call NRMenuManager MenuDisabled", "wait 0.5");
        Assert.Equal((Color)new Color32(7, 28, 52, 255), camera.backgroundColor);

        // Quit Game closed with its Close button: the next dialog's main button runs that dialog's action alone.
        Play.Do("key Escape", "wait 0.1", "click " + Dialog + "CloseButton", "wait 0.3");
        // After the Quit Game dialog is closed, the Computer button reuses the same dialog. Its
        // main button must run only this dialog's action and close it, with no quit left over from
        // before.
        Play.Do("click " + Menu + "ComputerButton", "wait 0.1");
        Assert.True(Play.Shown("PlayerInfoMenu") && Logged("Analytics: PlayWithComputerClicked"));
        Assert.Equal("In Developement", Text(Dialog + "Title"));
        Play.Do("click " + Dialog + "MainButton", "wait 0.3");
        Assert.True(!Play.Shown("PlayerInfoMenu") && !EngineHost.QuitRequested);
        Play.Do("key Escape", "wait 0.5");
        Assert.False(Play.Shown("PlayerInfoMenu"));
        Assert.Equal(Panel.MainMenu, Position);

        // From the main menu, Escape opens the Quit Game dialog with an Exit main button, and that
        // button asks the engine to quit.
        Play.Do("key Escape", "wait 0.1");
        Assert.Equal("Quit Game Exit", Text(Dialog + "Title") + " " + Text(Dialog + "MainButton/Text"));
        Click(Dialog + "MainButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void ProfileChangesAreSavedLoggedSentAndShownOnTheMainMenu()
    {
        // Eight sprites: the grid holds avatars 1-7, three a row, the last row filled up with two blank holders.
        Play.Start();
        // The shared sprite array is cut to eight while the menu loads and put back straight
        // after, so the grid is built from eight and later tests see the full set.
        Sprite[] sprites = Assets.avatarDetails.avatarSprite;
        Assets.avatarDetails.avatarSprite = sprites.Take(8).ToArray();
        Play.Do("load MainMenu", "wait 0.5");
        Assets.avatarDetails.avatarSprite = sprites;
        // The avatar panel's height is expected to be 210 for this three-row grid.
        Assert.Equal(210, Host.Find(Avatar + "Avatars").GetComponent<RectTransform>().sizeDelta.y);
        // With seven avatars three to a row, the rows hold 1-3, 4-6 and 7; row 2 is padded with
        // two blank holders, so it has three children.
        Assert.Equal(3, Host.Find(Avatar + "Avatars/Grid/2").transform.childCount);
        // Row 1, holder 2 is avatar 6.
        Click(Avatar + "Avatars/Grid/1/2");
        // Grid/1/2 is row 1, holder 2: row 1 holds avatars 4, 5 and 6, so the click picks avatar
        // 6.
        Assert.Equal("Avatar6", Sprites(Avatar + "SelectedAvatar"));
        Assert.True(Logged("Analytics: AvatarImageModified NewImageID=6") && Logged("MasterAudio: play Click"));

        // An empty name is ignored.
        Play.Do("set " + Avatar + "NameInput \"Ann Lee\"", "set " + Avatar + "NameInput \"\"");
        // The "?" default makes a missing key fail the check and not match by chance.
        Assert.Equal("Ann Lee", PlayerPrefs.GetString("PlayerName", "?"));
        Assert.True(Logged("Analytics: PlayerNameModified NewName=Ann Lee"));
        // Exactly one name event shows that the empty name logged nothing.
        Assert.Equal(1, Count("Analytics: PlayerNameModified"));

        TMP_Dropdown countries = Host.Find(Avatar + "CountryDropdown").GetComponent<TMP_Dropdown>();
        Assert.Equal("Unknown India United States United Kingdom Germany Japan Brazil", string.Join(" ", countries.options.Select(o => o.text)));
        // Index 5 counts from 0 in the list above (Unknown, India, United States, United Kingdom,
        // Germany, Japan), so it selects Japan.
        Play.Do("set " + Avatar + "CountryDropdown 5", "wait 0.2");
        Assert.Equal(5, PlayerPrefs.GetInt("PlayerCountryIndex", 0));
        Assert.True(Logged("Analytics: CountryModified NewCountry=Japan"));
        // No server: the display name and the player info requests are answered with errors.
        Assert.True(Logged("{\"error\":\"not connected\"}") && Logged("Error Saving Player Info: "));

        // Closing the profile refreshes the main menu's profile button with the new name, avatar
        // and flag.
        Play.Do("click " + Avatar + "CloseButton", "wait 0.2");
        Assert.Equal("Ann Lee", Text(Profile + "PlayerName"));
        Assert.Equal("Avatar6 Japan", Sprites(Profile + "PlayerAvatar", Profile + "PlayerFlag"));
    }

    [Fact]
    public void SettingsToggleAndPersistMusicSoundAndDebugAndOpenTheirAddresses()
    {
        // A new prefs file shared by both starts lets the second start apply the settings saved by
        // the first.
        string prefs = Play.NewPrefsFile();
        ToMainMenu(prefs);
        Click(Menu + "SettingsButton", Settings + "MusicButton");
        // One click on Music mutes the playlists, logs the change and swaps both the button and
        // icon sprites to their off versions.
        Assert.True(Logged("Analytics: SettingButtonClicked") && MasterAudio.PlaylistsMuted);
        Assert.Equal("ButtonDisable MusicOff", Sprites(Settings + "MusicButton", Settings + "MusicButton/Icon"));
        Assert.True(Logged("Analytics: MusicModified Status=False"));
        Click(Settings + "MusicButton");
        Assert.False(MasterAudio.PlaylistsMuted);
        Assert.Equal("ButtonActive MusicOn", Sprites(Settings + "MusicButton", Settings + "MusicButton/Icon"));
        // Turning music back on must not touch the sound-effects setting or log its event.
        Assert.True(Logged("Analytics: MusicModified Status=True") && !Logged("Analytics: SFXModified"));

        // Sfx mutes the MasterAudio "SFX" bus; Debug turns on the static DebuggableMode and shows
        // its check image.
        Click(Settings + "SfxButton", Settings + "DebugButton");
        Assert.True(MasterAudio.IsBusMuted("SFX") && Logged("Analytics: SFXModified Status=False"));
        Assert.Equal("ButtonDisable SfxOff", Sprites(Settings + "SfxButton", Settings + "SfxButton/Icon"));
        Assert.True(NRSettingMenu.DebuggableMode && Host.Find(Settings + "DebugButton/Check").GetComponent<Image>().enabled);

        // Feedback opens a mail link and Privacy Policy opens a web page; both also log analytics
        // events.
        Click(Settings + "FeedbackButton", Settings + "PrivacyPolicyButton");
        Assert.True(Logged("OpenURL: mailto:support@velrevan.example?subject=Feedback%20Regarding%20Chain%20Reaction&body=Hi%20Velrevan%20Team"));
        Assert.True(Logged("Analytics: FeedbackButtonClicked") && Logged("Analytics: PrivacyPolicyButtonClicked"));
        Assert.True(Logged("OpenURL: https://www.velrevan.example/privacypolicy.html"));

        // The next start applies the saved choices (sound off, debug on); the toggles undo them.
        Play.Start(prefs);
        Play.Do("wait 0.5", "click " + Menu + "SettingsButton");
        // Music was turned back on before the restart and sound was left off, so the icons read
        // MusicOn and SfxOff.
        Assert.Equal("MusicOn SfxOff", Sprites(Settings + "MusicButton/Icon", Settings + "SfxButton/Icon"));
        Assert.True(Host.Find(Settings + "DebugButton/Check").GetComponent<Image>().enabled);
        // The second clicks undo the saved choices, so both the debug flag and the SFX mute read
        // false again.
        Click(Settings + "DebugButton", Settings + "SfxButton");
        Assert.False(NRSettingMenu.DebuggableMode || MasterAudio.IsBusMuted("SFX"));
    }

    [Fact]
    public void ShopBrowsesWithWrapAroundSelectsRecoloursAndBursts()
    {
        ToMainMenu();
        Click(Menu + "ShopButton");
        Assert.True(Logged("Analytics: ShopButtonClicked"));
        // ShopShows joins count, name and button text; Hydrogen is atom 1 of 6 and already
        // selected on a new launch.
        Assert.Equal("1/6 Hydrogen Selected", ShopShows());
        // Previous from the first atom wraps to the last one, 6/6; a locked atom shows its price
        // on the button.
        Click(Shop + "PreviousButton");
        Assert.Equal("6/6 Uranium 2.99$", ShopShows());
        // Two Next clicks from atom 6 wrap to 1 and then reach 2, Helium.
        Click(Shop + "NextButton", Shop + "NextButton");
        Assert.Equal("2/6 Helium 0.99$", ShopShows());
        Assert.Equal("A calm noble gas that floats around the board.", Text(Shop + "AtomDescription"));

        // Debug mode: the locked Helium is offered and selected without a purchase.
        Play.Do("call NRSettingMenu ToggleDebuggableMode");
        // Moving away and back redraws Helium, so the button shows the debug-mode text.
        Click(Shop + "PreviousButton", Shop + "NextButton");
        Assert.Equal("2/6 Helium Select", ShopShows());
        Click(Shop + "SelectButton");
        // SelectedAtom is counted from zero: Helium, atom 2 of 6, is stored as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedAtom", 0));
        Assert.True(Play.Shown("MainMenu") && !Play.Shown("ShopMenu"));

        // Out of debug mode the shop opens on Helium, locked; the unlocked Hydrogen offers Select.
        Play.Do("call NRSettingMenu ToggleDebuggableMode");
        // The shop reopens on the selected atom, and without debug mode Helium is locked again and
        // shows its price.
        Click(Menu + "ShopButton");
        Assert.Equal("2/6 Helium 0.99$", ShopShows());
        Click(Shop + "PreviousButton");
        Assert.Equal("1/6 Hydrogen Select", ShopShows());
        Click(Shop + "SelectButton");
        // The default of 1 makes a missing key fail, since the expected value is 0.
        Assert.Equal(0, PlayerPrefs.GetInt("SelectedAtom", 1));
        Assert.True(Play.Shown("MainMenu") && !Play.Shown("ShopMenu"));

        // The holder keeps atom i at 2i and its blast at 2i+1.
        Click(Menu + "ShopButton", Shop + "GreenButton");
        Color green = new Color(0.2f, 0.8f, 0.3f, 1f);
        Assert.Equal(green, Host.Find(Shop + "AtomHolder/0/Particles").GetComponent<ParticleSystem>().main.startColor.color);
        // Atom 5 is kept at child 10 and its blast at 2*5+1 = 11, so both the preview's particles
        // and a blast effect take the new colour.
        Assert.Equal(green, Host.Find(Shop + "AtomHolder/11").GetComponent<ParticleSystem>().main.startColor.color);
        // Child 1 is atom 0's blast: it is active 0.1 s after Burst and inactive again by 0.6 s.
        Play.Do("click " + Shop + "BurstButton", "wait 0.1");
        Assert.True(Host.Find(Shop + "AtomHolder/1").activeSelf);
        Play.Do("wait 0.5");
        Assert.False(Host.Find(Shop + "AtomHolder/1").activeSelf);
    }

    [Fact]
    public void LockedAtomStaysLockedWhenUnpaidAndUnlocksWhenThePurchaseIsApproved()
    {
        // A fresh launch: the store connection that Purchaser keeps in static fields starts empty.
        foreach (string field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
        {
            // Purchaser keeps its store connection in static fields that outlast earlier tests, so
            // they are cleared here to make this a fresh start.
            typeof(Purchaser).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        ToMainMenu();
        // Helium's details are shared asset data, so the finally block puts its lock status back
        // for later tests.
        AtomDetails helium = Assets.cellDetails.atomDetails[1];
        try
        {
            // Select on the locked Helium starts a purchase of product "atom2", which the test
            // store declines.
            Click(Menu + "ShopButton", Shop + "NextButton", Shop + "SelectButton");
            Assert.True(Logged("UnityPurchasing: purchase of atom2 declined (no payment)"));
            Assert.True(Logged("OnPurchaseFailed: FAIL. Product: 'atom2', PurchaseFailureReason: PaymentDeclined"));
            Assert.Equal(AtomDetails.AtomLockStatus.Locked, helium.lockStatus);
            Assert.Equal("2/6 Helium 0.99$", ShopShows());
            // A declined purchase leaves the shop open and the saved selection unchanged.
            Assert.True(Play.Shown("ShopMenu") && PlayerPrefs.GetInt("SelectedAtom", 0) == 0);

            // Approving the pending purchase must unlock Helium and redraw the shop at once.
            UnityPurchasing.ApproveForTest("atom2");
            Assert.Equal(AtomDetails.AtomLockStatus.Unlocked, helium.lockStatus);
            Assert.Equal("2/6 Helium Select", ShopShows());
        }
        finally
        {
            helium.lockStatus = AtomDetails.AtomLockStatus.Locked;
        }
    }

    [Fact]
    public void InfoDialogWiresEachOptionsButtons()
    {
        ToMainMenu();
        // The words are title, description, main-button text and the dialog option name; the
        // quoted description counts as one word.
        Info("Note \"Just so you know\" Back DisplayMessage");
        Assert.Equal("Note Just so you know Back", Text(Dialog + "Title") + " " + Text(Dialog + "Description") + " " + Text(Dialog + "MainButton/Text"));
        Assert.True(Play.Shown("PlayerInfoMenu"));
        Click(Dialog + "MainButton");
        Assert.False(Play.Shown("PlayerInfoMenu"));

        // Google connect: closing only hides; the main button connects.
        Info("Google Offline Connect GoogleConnectButton");
        // Closing a Google connect dialog must only hide it, with no connection attempt.
        Click(Dialog + "CloseButton");
        Assert.False(Play.Shown("PlayerInfoMenu") || Logged("GooglePlayConnection: connect"));
        Info("Google Offline Connect GoogleConnectButton");
        Click(Dialog + "MainButton");
        Assert.True(Logged("GooglePlayConnection: connect"));

        // The main button of "go to main menu", and even the close button of a GameSparks reconnect, reload the menu.
        PlayerInfoManager before = Host.FindComponent<PlayerInfoManager>();
        // Before clicking, the test holds the dialog's manager so it can check whether the scene
        // was reloaded.
        Info("Leave Sure? Leave GoToMainMenu");
        Play.Do("click " + Dialog + "MainButton", "wait 0.5");
        // Unity's overloaded == reports a destroyed object as null, so before == null shows the
        // menu scene was reloaded.
        Assert.True(before == null && Logged("Analytics: ExitGame"));
        before = Host.FindComponent<PlayerInfoManager>();
        Info("Server Lost Retry GSGameReconnect");
        Play.Do("click " + Dialog + "CloseButton", "wait 0.5");
        Assert.True(before == null && EngineHost.CurrentScene == "MainMenu");

        Info("Quit Sure? Exit ExitGame");
        // Clicking the blank backdrop hides the dialog without running its Exit action.
        Click(Dialog + "BlankScreen");
        Assert.False(Play.Shown("PlayerInfoMenu") || EngineHost.QuitRequested);
        Info("Quit Sure? Exit ExitGame");
        Click(Dialog + "MainButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void GooglePlayPanelReportsEachStepInItsStatusText()
    {
        ToMainMenu();
        const string panel = "Canvas/GooglePlayPanel/";
        // Not connected: an automatch is dropped.
        Click(panel + "AutoMatchButton");
        Assert.False(Logged("find match"));
        // The second Connect click exercises a repeated connect, whose handlers are counted later.
        Click(panel + "ConnectButton");
        Assert.Equal("Google Connected!", Text(panel + "StatusText"));
        Click(panel + "ConnectButton");
        Click(panel + "FriendsButton");
        Assert.True(Logged("StatusBar: Load Friends Result:  STATUS_OK"));
        // Two automatch clicks while connected test repeated rooms; each finds a match and shows
        // and closes the waiting room.
        Click(panel + "AutoMatchButton", panel + "AutoMatchButton");
        Assert.True(Logged("GooglePlayRTM: find match (1-2 players)") && Logged("waiting room shown and closed"));
        // Repeated connects and rooms attach the panel's handlers once; a destroyed panel keeps none.
        Assert.Equal((1, 1), (Handlers(typeof(GooglePlayConnection), "ActionConnectionResultReceived"), Handlers(typeof(GooglePlayRTM), "ActionWatingRoomIntentClosed")));
        // The status text shows the last event the panel handled.
        Assert.Equal("GooglePlayRTM_ActionRoomConnected", Text(panel + "StatusText"));
        Click(panel + "SendDataButton");
        // With no other participants the 20-byte packet is sent to 0 participants.
        Assert.True(Logged("GooglePlayRTM: RELIABLE data of 20 bytes to 0 participants"));
        Click(panel + "DisconnectButton");
        Assert.Equal("Google Disconnected!", Text(panel + "StatusText"));
        Assert.True(Logged("GooglePlusAPI: default account cleared"));
        // Reloading the scene destroys the panel, and its handlers must be removed from both
        // static events.
        Play.Do("load MainMenu");
        Assert.Equal((0, 0), (Handlers(typeof(GooglePlayConnection), "ActionConnectionResultReceived"), Handlers(typeof(GooglePlayRTM), "ActionWatingRoomIntentClosed")));
    }

    [Fact]
    public void TestSceneCapturesSharesResendsWaitsAndSpawnsTexts()
    {
        Play.Start();
        Play.Do("load Test", "wait 0.1");
        UMTestScript share = Host.FindComponent<UMTestScript>();
        // The Test scene captures a screenshot on start and shows that same texture in its image.
        Assert.True(share.texture2D != null && share.screenshotImage.texture == share.texture2D);
        Click("Canvas/EmailButton", "Canvas/ShareButton", "Canvas/SaveButton");
        Assert.True(Logged("UM_ShareUtility: mail subject=\"Blasting atoms in Nuclear Reaction!\""));
        Assert.True(Logged("AndroidSocialGate: share caption=\"Nuclear Reaction\" text=\"Hey, check out my gameplay screenshot."));
        Assert.True(Logged("UM_Camera: image saved to gallery"));
        // Email, share and save each log the 1080x1920 image, so three lines match.
        Assert.Equal(3, Count("image=1080x1920"));

        // One send per 0.5 s, the wait first.
        Play.Do("click Canvas/MessageButton", "wait 1.2");
        // With the wait first and one send per 0.5 s, the 1.2 s run sends at 0.5 s and 1.0 s: two
        // packets.
        Assert.Equal(2, Count("GooglePlayRTM: RELIABLE data of 2 bytes"));

        // The wait timer marks every player active.
        Assert.Equal(new[] { true, true, true, true }, typeof(NRPlayerWaitTimer).GetField("totalActivePlayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Host.FindComponent<NRPlayerWaitTimer>()));

        // The default spawn type is expected to give twelve root objects with TextMeshPro text
        // "@".
        Assert.Equal(12, EngineHost.Roots.Count(r => r.GetComponent<TextMeshPro>()?.text == "@"));
        // SpawnType 1, set before the scene's first frame: TextMesh with the given font.
        Play.Do("load Test");
        // SpawnType is set after the load but before any wait runs a frame, so the benchmark sees
        // it when it starts.
        Host.FindComponent<TMPro.Examples.Benchmark03>().SpawnType = 1;
        Play.Do("wait 0.1");
        Assert.Equal(12, EngineHost.Roots.Count(r => r.GetComponent<TextMesh>()?.text == "@" && r.GetComponent<TextMesh>().font.name == "Blank"));
    }

    [Fact]
    public void BackKeyClosesEachPanelAsThePositionSays()
    {
        ToMainMenu();
        // Each pair is a main-menu button and the panel it opens; Escape must close that panel and
        // bring the main menu back.
        foreach (string[] open in new[] { new[] { "ProfileButton", "Avatar Menu" }, new[] { "SettingsButton", "SettingsMenu" }, new[] { "ShopButton", "ShopMenu" }, new[] { "LocalButton", "LocalMultiplayerPanel" } })
        {
            Play.Do("click " + Menu + open[0], "key Escape", "wait 0.3");
            // The panel name is the failure message, so a failing case names its panel.
            Assert.True(!Play.Shown(open[1]) && Play.Shown("MainMenu") && Position == Panel.MainMenu, open[1]);
        }
        // The shop's preview is put away.
        Assert.False(Host.Find(Shop + "AtomHolder/0").activeSelf);

        // The colour choice goes back to the player count (the position changes after 0.25 s), the alert to the settings.
        Play.Do("call NRMenuManager SetCurrentPanel 0", "key Escape", "wait 0.1");
        // Position 0 plus Escape shows the player-count panel, but after 0.1 s the position is
        // still SelectColor.
        Assert.True(Play.Shown("SelectPlayer") && Position == Panel.SelectColor);
        // 0.2 s more passes the 0.25 s mark, so the position is now the player count and the next
        // Escape returns to the main menu.
        Play.Do("wait 0.2", "key Escape", "wait 0.3");
        Assert.True(!Play.Shown("SelectPlayer") && Play.Shown("MainMenu"));
        // Back from EveryplayAlert opens the settings panel and sets its position.
        Back(Panel.EveryplayAlert);
        Assert.True(Play.Shown("SettingsMenu") && Position == Panel.Settigns);

        // Friends' panels close to the main menu; the lobby cancels the search and shows the main menu.
        foreach (Panel from in new[] { Panel.PlayWithFriends, Panel.HostRoom, Panel.JoinRoom })
        {
            // The main menu is hidden first, so the check below proves that the back key showed it
            // again.
            DoozyUI.UIManager.HideUiElement("MainMenu", "Nuclear Reaction");
            Back(from);
            Assert.True(Play.Shown("MainMenu") && Position == Panel.MainMenu, from.ToString());
        }
        Assert.True(Logged("hide PlayWithFriendsMenu") && Logged("hide HostRoomMenu") && Logged("hide JoinRoomMenu"));
        // The lobby's back path hides the lobby through UIManager and shows the main menu.
        Back(Panel.Lobby);
        Assert.True(Logged("UIManager: hide LobbyMenu") && Play.Shown("MainMenu"));

        // While a scene loads the key is ignored; a dialog with no recorded menu keeps the position.
        Back(Panel.SceneLoader);
        // Back from SceneLoader does nothing: no dialog opens and the position stays SceneLoader.
        Assert.True(!Play.Shown("PlayerInfoMenu") && Position == Panel.SceneLoader);
        Info("Note Text Back DisplayMessage");
        // The dialog closes, but with no menu recorded for it the position stays DialogInfo.
        Back(Panel.DialogInfo);
        Assert.True(!Play.Shown("PlayerInfoMenu") && Position == Panel.DialogInfo);
    }
}
