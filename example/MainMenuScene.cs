// The host's part, standing in for the Unity player's MainMenu scene: the menu controller, the
// panels (DoozyUI elements, hidden ones inactive) and the fields and buttons their scripts read.
// Every panel sits under the root Canvas, so a player's paths read Canvas/<Panel>/<Button>.
using System;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the main menu scene: a tagged camera, one GameController object carrying the menu,
/// online, settings, purchase and local-play scripts, and a Canvas holding every panel. Build first
/// hands the shared assets and the info dialog to the scripts. Each BuildX method then makes one
/// hidden DoozyUI panel, gives its texts, images and buttons to the scripts' fields, and wires the
/// buttons to lambdas. Most lambdas call a script and then Open, which hides one element, shows
/// another and records the panel in NRMenuManager; others only record the position. Order matters
/// where one builder needs another's object: the local button made on the main menu is wired only
/// after BuildLocalMultiplayer has made its panel.
/// </summary>
public static class MainMenuScene
{
    /// <summary>
    /// Every menu panel is made with this element category, and Open passes the same category to
    /// UIManager, so the two must agree.
    /// </summary>
    const string Menu = "Nuclear Reaction";

    /// <summary>
    /// The index order is the colour number: RedButton is 0 and YellowButton is 3, the same order
    /// as the letters RBGY that Host prints for the board.
    /// </summary>
    static readonly string[] colourNames = { "Red", "Blue", "Green", "Yellow" };

    public static void Build()
    {
        // The camera starts on the dark colour: NRMenuManager's menuColorDisabled starts true.
        Camera camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
        // The MainCamera tag makes this the scene's main camera.
        camera.gameObject.tag = "MainCamera";
        camera.backgroundColor = new Color32(7, 28, 52, 255);

        // One object carries all five controller scripts, which is why BuildLocalMultiplayer can
        // find LocalMultiplayer with a GetComponent on the menu.
        GameObject controller = new GameObject("GameController", typeof(NRMenuManager), typeof(OnlineMultiplayerManager), typeof(NRSettingMenu), typeof(Purchaser), typeof(LocalMultiplayer));
        controller.tag = "GameController";
        NRMenuManager menu = controller.GetComponent<NRMenuManager>();
        // The back key's table starts on the main menu, as the shown MainMenu panel sets it.
        NRMenuManager.currentMenuPosition = NRMenuManager.CurrentOpenPanel.MainMenu;
        OnlineMultiplayerManager online = controller.GetComponent<OnlineMultiplayerManager>();
        NRSettingMenu settings = controller.GetComponent<NRSettingMenu>();
        Purchaser purchaser = controller.GetComponent<Purchaser>();

        // Every panel below is parented to this Canvas root, in build order.
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        // The info dialog is built first because the menu, the online manager and the settings all
        // take the same PlayerInfoManager.
        PlayerInfoManager info = Scenes.InfoDialog(controller, canvas);

        // The menu and the online manager are handed the same asset instances from Assets, not
        // copies.
        menu.avatarImages = Assets.avatarDetails;
        menu.flagDetials = Assets.flagDetails;
        menu.playerDetails = Assets.playerDetails;
        menu.gameDetails = Assets.gameDetails;
        menu.infoManager = info;
        // infoCloseButton is the dialog's own close button.
        menu.infoCloseButton = info.closeButton;
        menu.onlineMultiplayerManager = online;

        online.colorDetails = Assets.colorDetails;
        online.gameDetails = Assets.gameDetails;
        online.avatarDetails = Assets.avatarDetails;
        online.playerDetails = Assets.playerDetails;
        online.infoManager = info;

        // The local button comes back unwired, because its panel is built only later by
        // BuildLocalMultiplayer. The remaining panels are made hidden, one after another, in this
        // order.
        Button localButton = BuildMainMenu(canvas, menu, online);
        BuildAvatarMenu(canvas, menu);
        BuildSettings(canvas, menu, settings, info);
        BuildShop(canvas, menu, purchaser);
        BuildLocalMultiplayer(canvas, menu, localButton);
        BuildPlayerSelect(canvas, menu, online);
        BuildLobby(canvas, menu, online);
        BuildPlayWithFriends(canvas, menu, online);

        // A debug panel the online manager switches off at start.
        online.EditorPanel = Assets.Child(canvas, "EditorPanel", typeof(RectTransform));
        // This is built last and is not a DoozyUI element, so it is active from the start.
        BuildGooglePlayPanel(canvas);
    }

    // The main menu (hidden until NRMenuManager.Start shows it, or the Avatar Menu on a first launch).
    static Button BuildMainMenu(Transform canvas, NRMenuManager menu, OnlineMultiplayerManager online)
    {
        // The main menu is made hidden and has no panel script of its own; its buttons call the
        // menu directly.
        Transform panel = Assets.Element(canvas, "MainMenu", Menu, false, typeof(RectTransform)).transform;
        // The profile button opens the Avatar Menu by its element name, which contains a space.
        Button profile = Assets.NewButton(panel, "ProfileButton", () => Open(menu, "MainMenu", "Avatar Menu", NRMenuManager.CurrentOpenPanel.AvatarMenu));
        // The avatar, flag and name are children of the profile button and are handed to the menu.
        menu.playerImage = Assets.Child(profile.transform, "PlayerAvatar", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        menu.playerFlag = Assets.Child(profile.transform, "PlayerFlag", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        menu.playerName = Assets.Text(profile.transform, "PlayerName", "");

        // The tutorial button calls GoToTutorial and makes no panel change of its own.
        Assets.NewButton(panel, "TutorialButton", menu.GoToTutorial);
        // Playing against the computer is not made yet: its button says so.
        Assets.NewButton(panel, "ComputerButton", () =>
        {
            // This records the click, shows the in-development message and sets the position to
            // the info dialog, without hiding the main menu.
            menu.PlayWithComputerClicked();
            menu.DisplayInDevelopementMessage();
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.DialogInfo);
        });
        // Wired with the panel it opens (BuildLocalMultiplayer).
        Button localButton = Assets.NewButton(panel, "LocalButton", null);
        // The online choices open the player count over the main menu; they wait for GameSparks.
        Button onlineButton = Assets.NewButton(panel, "OnlineButton", () =>
        {
            // CheckOnline takes 0 for online play and 1 for playing with friends. Neither button
            // hides the main menu; both move the position to SelectPlayers.
            online.CheckOnline(0);
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.SelectPlayers);
        });
        Button friendsButton = Assets.NewButton(panel, "FriendsButton", () =>
        {
            online.CheckOnline(1);
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.SelectPlayers);
        });
        // Both start not interactable, so a click from the host fails until something re-enables
        // them; the menu holds them in disableUntilInternetAvailable.
        onlineButton.interactable = false;
        friendsButton.interactable = false;
        menu.disableUntilInternetAvailable = new[] { onlineButton, friendsButton };

        Assets.NewButton(panel, "SettingsButton", () =>
        {
            // Settings and the shop each run the menu's own handler before the panel swap.
            menu.SettingsButtonClicked();
            Open(menu, "MainMenu", "SettingsMenu", NRMenuManager.CurrentOpenPanel.Settigns);
        });
        Assets.NewButton(panel, "ShopButton", () =>
        {
            menu.ShopButtonClicked();
            Open(menu, "MainMenu", "ShopMenu", NRMenuManager.CurrentOpenPanel.Shop);
        });
        // These last three have only the menu's handlers and make no panel change.
        Assets.NewButton(panel, "LikeButton", menu.FacebookLike);
        Assets.NewButton(panel, "ShareButton", menu.ShareGame);
        Assets.NewButton(panel, "RateButton", menu.RateGame);
        return localButton;
    }

    // Hides one panel, shows another and records the new position (what the menu's buttons do).
    static void Open(NRMenuManager menu, string hide, string show, NRMenuManager.CurrentOpenPanel position)
    {
        // Passing null for a name skips that half, which lets the online overlays close without
        // reshowing the main menu. The position is always recorded.
        if (hide != null)
        {
            UIManager.HideUiElement(hide, Menu);
        }
        if (show != null)
        {
            UIManager.ShowUiElement(show, Menu);
        }
        menu.SetCurrentPanel((int)position);
    }

    // A hidden panel whose object name has no space (the element name may have one).
    static GameObject Panel(Transform canvas, string objectName, string elementName, params Type[] components)
    {
        // Element names the object after the element. Renaming it afterwards keeps the element
        // name for UIManager and Show but gives host paths a name without spaces, for example
        // Canvas/AvatarMenu for the element Avatar Menu.
        GameObject go = Assets.Element(canvas, elementName, Menu, false, components);
        go.name = objectName;
        return go;
    }

    static Image NewImage(Transform parent, string name)
    {
        return Assets.Child(parent, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
    }

    static TMP_Dropdown Dropdown(Transform parent, string name, params string[] options)
    {
        TMP_Dropdown dropdown = Assets.Child(parent, name, typeof(RectTransform), typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        foreach (string option in options)
        {
            // Options are appended in the given order with no image, so each option's index equals
            // its position in the arguments.
            dropdown.options.Add(new TMP_Dropdown.OptionData(option, null));
        }
        return dropdown;
    }

    static TMP_InputField Input(Transform parent, string name)
    {
        return Assets.Child(parent, name, typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
    }

    // The profile ("Avatar Menu"): AvatarMenu fills the grid and wires the name and country itself.
    static void BuildAvatarMenu(Transform canvas, NRMenuManager menu)
    {
        // AvatarMenu sits on the panel itself.
        GameObject panel = Panel(canvas, "AvatarMenu", "Avatar Menu", typeof(RectTransform), typeof(AvatarMenu));
        AvatarMenu avatar = panel.GetComponent<AvatarMenu>();
        menu.avatarMenu = avatar;
        avatar.avatarImages = Assets.avatarDetails;
        avatar.flagDetials = Assets.flagDetails;
        avatar.playerDetails = Assets.playerDetails;
        avatar.selectedAvatarImage = NewImage(panel.transform, "SelectedAvatar");
        avatar.InputNameField = Input(panel.transform, "NameInput");
        // ClearNameButton empties the name field through the avatar menu.
        Assets.NewButton(panel.transform, "ClearNameButton", avatar.RemoveInputFieldText);
        // The country dropdown is made here with no options.
        avatar.CountryList = Dropdown(panel.transform, "CountryDropdown");
        // The scroll content (its height set from the rows) and the vertical layout the rows go into.
        avatar.avatarContentRect = Assets.Child(panel.transform, "Avatars", typeof(RectTransform)).GetComponent<RectTransform>();
        avatar.avatarVerticalLayoutRect = Assets.Child(avatar.avatarContentRect, "Grid", typeof(RectTransform)).GetComponent<RectTransform>();
        // Rows and holders come from the shared prefabs, and each holder's button already calls
        // its own AvatarUpdater.
        avatar.avatarHorizontalPanel = Assets.avatarRowPrefab;
        avatar.avatarHolder = Assets.avatarHolderPrefab;
        Assets.NewButton(panel.transform, "CloseButton", () =>
        {
            // Closing hides the Avatar Menu by its element name, shows the main menu and then
            // refreshes the profile button through SetPlayerInfo.
            Open(menu, "Avatar Menu", "MainMenu", NRMenuManager.CurrentOpenPanel.MainMenu);
            menu.SetPlayerInfo();
        });
    }

    static void BuildSettings(Transform canvas, NRMenuManager menu, NRSettingMenu settings, PlayerInfoManager info)
    {
        Transform panel = Panel(canvas, "SettingsMenu", "SettingsMenu", typeof(RectTransform)).transform;
        settings.infoManager = info;
        // Each state sprite is a blank named after its state, so an image's sprite name shows
        // which state it holds.
        settings.ButtonActive = new Sprite { name = "ButtonActive" };
        settings.ButtonDisable = new Sprite { name = "ButtonDisable" };
        settings.MusicOn = new Sprite { name = "MusicOn" };
        settings.MusicOff = new Sprite { name = "MusicOff" };
        settings.SfxOn = new Sprite { name = "SfxOn" };
        settings.SfxOff = new Sprite { name = "SfxOff" };

        // Each toggle button keeps its own Image for the background and an Icon child for the on
        // or off sprite.
        Button music = Assets.NewButton(panel, "MusicButton", settings.ToggleMusic);
        settings.MusicButtonImage = music.GetComponent<Image>();
        settings.MusicIconImage = NewImage(music.transform, "Icon");
        Button sfx = Assets.NewButton(panel, "SfxButton", settings.ToggleSFX);
        settings.SfxButtonImage = sfx.GetComponent<Image>();
        settings.SfxIconImage = NewImage(sfx.transform, "Icon");
        // A developer build: the debug toggle is offered.
        settings.debuggableMode = true;
        Button debug = Assets.NewButton(panel, "DebugButton", settings.ToggleDebuggableMode);
        // DebuggableGO is the debug button's own object, handed to the settings script together
        // with its Check image.
        settings.DebuggableGO = debug.gameObject;
        settings.DebuggableModeCheckImage = NewImage(debug.transform, "Check");
        Assets.NewButton(panel, "FeedbackButton", settings.FeedbackButton);
        Assets.NewButton(panel, "PrivacyPolicyButton", settings.PrivacyPolicyButton);
        // Closing the settings returns to the main menu and sets the position to MainMenu.
        Assets.NewButton(panel, "CloseButton", () => Open(menu, "SettingsMenu", "MainMenu", NRMenuManager.CurrentOpenPanel.MainMenu));

        // Only the back key hides this alert (it returns to the settings).
        Panel(canvas, "EveryplayActionAlert", "EveryplayActionAlert", typeof(RectTransform));
    }

    // The shop: ShopManager sits on the panel (it makes the previews when first shown and refreshes
    // whenever the panel is shown).
    static void BuildShop(Transform canvas, NRMenuManager menu, Purchaser purchaser)
    {
        // ShopManager sits on the panel object, not on the controller.
        GameObject panel = Panel(canvas, "ShopMenu", "ShopMenu", typeof(RectTransform), typeof(ShopManager));
        ShopManager shop = panel.GetComponent<ShopManager>();
        menu.shopManager = shop;
        // The purchaser and the shop point at each other and share the cell details.
        purchaser.cellDetails = Assets.cellDetails;
        purchaser.shopManager = shop;
        shop.cellDetails = Assets.cellDetails;
        shop.playerDetails = Assets.playerDetails;
        shop.purchaser = purchaser;
        shop.currentAtomText = Assets.Text(panel.transform, "AtomCount", "");
        shop.atomNameText = Assets.Text(panel.transform, "AtomName", "");
        shop.atomDescriptionText = Assets.Text(panel.transform, "AtomDescription", "");
        // atomHolder is a plain child under which the shop makes its previews.
        shop.atomHolder = Assets.Child(panel.transform, "AtomHolder", typeof(RectTransform)).transform;
        Button select = Assets.NewButton(panel.transform, "SelectButton", shop.ButtonClicked);
        shop.buttonText = Assets.Text(select.transform, "Text", "");
        Assets.NewButton(panel.transform, "NextButton", shop.NextButton);
        Assets.NewButton(panel.transform, "PreviousButton", shop.BackButton);
        Assets.NewButton(panel.transform, "BurstButton", shop.BurstButton);
        for (int i = 0; i < colourNames.Length; i++)
        {
            // colour copies i for each button. A for-loop variable is one variable across all
            // iterations, so capturing i directly would give every button the final value 4.
            int colour = i;
            Assets.NewButton(panel.transform, colourNames[i] + "Button", () => shop.ColorChanged(colour));
        }
        Assets.NewButton(panel.transform, "CloseButton", () =>
        {
            Open(menu, "ShopMenu", "MainMenu", NRMenuManager.CurrentOpenPanel.MainMenu);
            // ShopClosed runs after the panel swap.
            shop.ShopClosed();
        });
    }

    // Local games: a count dropdown and four player panels (name field and colour dropdown), wired to
    // LocalMultiplayer's handlers as in the inspector. LocalMultiplayer sits on the controller (the
    // button that opens the panel tells it), so its Start has run before the panel opens.
    static void BuildLocalMultiplayer(Transform canvas, NRMenuManager menu, Button localButton)
    {
        GameObject panel = Panel(canvas, "LocalMultiplayerPanel", "LocalMultiplayerPanel", typeof(RectTransform));
        // LocalMultiplayer is taken from the controller object rather than the panel, so it stays
        // active while the panel is hidden.
        LocalMultiplayer local = menu.GetComponent<LocalMultiplayer>();
        local.gameDetails = Assets.gameDetails;
        local.playerDetails = Assets.playerDetails;

        // The count dropdown's index goes to PlayerNumberChanged: 0 for two players, 1 for three,
        // 2 for four. No field keeps a reference to the dropdown.
        Dropdown(panel.transform, "PlayerCount", "2 Players", "3 Players", "4 Players").onValueChanged.AddListener(local.PlayerNumberChanged);

        local.playerInfoPanels = new GameObject[4];
        local.playerColorDropdown = new TMP_Dropdown[4];
        // The name fields are held only in this local array, for the wiring below.
        TMP_InputField[] names = new TMP_InputField[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject player = Assets.Child(panel.transform, "Player" + (i + 1), typeof(RectTransform));
            local.playerInfoPanels[i] = player;
            names[i] = Input(player.transform, "NameInput");
            local.playerColorDropdown[i] = Dropdown(player.transform, "ColorDropdown", colourNames);
            // Player i starts with colour i, as LocalMultiplayer.Start sets it.
            local.playerColorDropdown[i].value = i;
            // Only players 1 and 2 start shown, as the count dropdown starts on its first option,
            // 2 Players.
            player.SetActive(i < 2);
        }
        // Listeners are added only after the initial colours are set, so setting them runs no
        // handler. Each player is wired to its own handler method.
        names[0].onEndEdit.AddListener(local.Player1NameChanged);
        names[1].onEndEdit.AddListener(local.Player2NameChanged);
        names[2].onEndEdit.AddListener(local.Player3NameChanged);
        names[3].onEndEdit.AddListener(local.Player4NameChanged);
        local.playerColorDropdown[0].onValueChanged.AddListener(local.Player1ColorChanged);
        local.playerColorDropdown[1].onValueChanged.AddListener(local.Player2ColorChanged);
        local.playerColorDropdown[2].onValueChanged.AddListener(local.Player3ColorChanged);
        local.playerColorDropdown[3].onValueChanged.AddListener(local.Player4ColorChanged);

        // The local button, made earlier on the main menu, is wired now that its panel exists. It
        // records the click, swaps panels and then tells LocalMultiplayer the panel opened.
        localButton.onClick.AddListener(() =>
        {
            menu.LocalMultiplayerClicked();
            Open(menu, "MainMenu", "LocalMultiplayerPanel", NRMenuManager.CurrentOpenPanel.LocalMultiplayer);
            local.LocalMultiplayerOpened();
        });
        Assets.NewButton(panel.transform, "StartButton", () =>
        {
            // Start begins the game and moves the position to SceneLoader without hiding this
            // panel.
            local.StartGame();
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.SceneLoader);
        });
        Assets.NewButton(panel.transform, "CloseButton", () => Open(menu, "LocalMultiplayerPanel", "MainMenu", NRMenuManager.CurrentOpenPanel.MainMenu));
    }

    // The online choices: the player count (SelectPlayer) and then the colour (SelectColorMenu), each
    // with its own NRPlayerSelectManager and check marks; the online manager resets the first.
    static void BuildPlayerSelect(Transform canvas, NRMenuManager menu, OnlineMultiplayerManager online)
    {
        // Each step has its own NRPlayerSelectManager, and only the count one is handed to the
        // online manager.
        GameObject count = Panel(canvas, "SelectPlayer", "SelectPlayer", typeof(RectTransform), typeof(NRPlayerSelectManager));
        NRPlayerSelectManager counts = count.GetComponent<NRPlayerSelectManager>();
        online.playerSelectManager = counts;
        counts.gameDetails = Assets.gameDetails;
        counts.playerDetails = Assets.playerDetails;
        // Option indexes follow this list: TwoPlayers is 0, ThreePlayers 1 and FourPlayers 2.
        string[] countNames = { "TwoPlayers", "ThreePlayers", "FourPlayers" };
        counts.checkImages = new Image[countNames.Length];
        for (int i = 0; i < countNames.Length; i++)
        {
            // option copies i so each button passes its own index, as with the shop's colour
            // buttons.
            int option = i;
            counts.checkImages[i] = NewImage(Assets.NewButton(count.transform, countNames[i], () => counts.CheckOption(option)).transform, "Check");
        }
        // Shown only when playing with friends; its checkbox may start at zero scale.
        counts.PlayWithFriendsGO = Assets.Child(count.transform, "PlayWithFriends", typeof(RectTransform));
        counts.ZeroScaleCheckboxTransform = Assets.Child(counts.PlayWithFriendsGO.transform, "Checkbox", typeof(RectTransform), typeof(Image)).transform;
        // The checkbox is made at zero scale, so it is active but has no size.
        counts.ZeroScaleCheckboxTransform.localScale = Vector3.zero;
        Assets.NewButton(count.transform, "NextButton", () =>
        {
            // Next stores the count, swaps to the colour panel and starts the colour buttons'
            // particles.
            counts.SetPlayerCount();
            Open(menu, "SelectPlayer", "SelectColorMenu", NRMenuManager.CurrentOpenPanel.SelectColor);
            menu.EnablePlayerColorSelectPS();
        });
        Assets.NewButton(count.transform, "CloseButton", () => Open(menu, "SelectPlayer", "MainMenu", NRMenuManager.CurrentOpenPanel.MainMenu));

        GameObject colour = Panel(canvas, "SelectColorMenu", "SelectColorMenu", typeof(RectTransform), typeof(NRPlayerSelectManager));
        NRPlayerSelectManager colours = colour.GetComponent<NRPlayerSelectManager>();
        colours.gameDetails = Assets.gameDetails;
        colours.playerDetails = Assets.playerDetails;
        colours.checkImages = new Image[colourNames.Length];
        // The menu gets one particle system per colour button, indexed like colourNames.
        menu.playerColorSelectPS = new ParticleSystem[colourNames.Length];
        for (int i = 0; i < colourNames.Length; i++)
        {
            int option = i;
            Button button = Assets.NewButton(colour.transform, colourNames[i] + "Button", () => colours.CheckOption(option));
            colours.checkImages[i] = NewImage(button.transform, "Check");
            menu.playerColorSelectPS[i] = Assets.Child(button.transform, "Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }
        // Online: the lobby opens; with friends: the host or join choice.
        Assets.NewButton(colour.transform, "PlayButton", () =>
        {
            colours.SetColorInt();
            menu.DisablePlayerColorSelectPS();
            menu.GameStart();
            // The next position depends on the shared gameDetails' gameType: PlayWithFriends goes
            // to that choice, and anything else goes to the lobby. No panel is shown or hidden
            // here.
            menu.SetCurrentPanel((int)(Assets.gameDetails.gameType == GameDetails.GameType.PlayWithFriends ? NRMenuManager.CurrentOpenPanel.PlayWithFriends : NRMenuManager.CurrentOpenPanel.Lobby));
        });
        Assets.NewButton(colour.transform, "CloseButton", () =>
        {
            // Going back switches the particles off first, then returns to the count panel.
            menu.DisablePlayerColorSelectPS();
            Open(menu, "SelectColorMenu", "SelectPlayer", NRMenuManager.CurrentOpenPanel.SelectPlayers);
        });
    }

    // The lobby while searching: the countdown, the status texts and the players' AvatarManager panels
    // (the opponents' holders stay hidden until they are found).
    static void BuildLobby(Transform canvas, NRMenuManager menu, OnlineMultiplayerManager online)
    {
        Transform panel = Panel(canvas, "LobbyMenu", "LobbyMenu", typeof(RectTransform)).transform;
        // The lobby's three texts are handed to the online manager.
        online.timmerText = Assets.Text(panel, "TimerText", "");
        online.gameStatusText = Assets.Text(panel, "GameStatusText", "");
        online.participantNumberText = Assets.Text(panel, "ParticipantNumberText", "");
        // The local player's holder starts shown, and the three opponents' holders start hidden.
        online.playerAvatar = AvatarPanel(panel, "PlayerAvatar", true);
        online.opponentsAvatar = new AvatarManager[3];
        for (int i = 0; i < 3; i++)
        {
            online.opponentsAvatar[i] = AvatarPanel(panel, "OpponentAvatar" + (i + 1), false);
        }
        Assets.NewButton(panel, "CancelButton", () =>
        {
            // Cancel stops the search and sets the position back to MainMenu, without an Open.
            online.CancelSearch();
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.MainMenu);
        });
    }

    static AvatarManager AvatarPanel(Transform parent, string name, bool shown)
    {
        AvatarManager avatar = Assets.Child(parent, name, typeof(RectTransform), typeof(AvatarManager)).GetComponent<AvatarManager>();
        // The avatar, flag and name sit under Holder, so hiding the holder hides all three while
        // the AvatarManager object stays active.
        avatar.avatarHolder = Assets.Child(avatar.transform, "Holder", typeof(RectTransform));
        avatar.playerAvatarImage = NewImage(avatar.avatarHolder.transform, "Avatar");
        avatar.playerFlagImage = NewImage(avatar.avatarHolder.transform, "Flag");
        avatar.playerNameText = Assets.Text(avatar.avatarHolder.transform, "Name", "");
        avatar.avatarHolder.SetActive(shown);
        return avatar;
    }

    // Playing with friends: host or join, then the room code (made by the online manager, or typed).
    static void BuildPlayWithFriends(Transform canvas, NRMenuManager menu, OnlineMultiplayerManager online)
    {
        Transform choice = Panel(canvas, "PlayWithFriendsMenu", "PlayWithFriendsMenu", typeof(RectTransform)).transform;
        Assets.NewButton(choice, "HostButton", () => Open(menu, "PlayWithFriendsMenu", "HostRoomMenu", NRMenuManager.CurrentOpenPanel.HostRoom));
        Assets.NewButton(choice, "JoinButton", () => Open(menu, "PlayWithFriendsMenu", "JoinRoomMenu", NRMenuManager.CurrentOpenPanel.JoinRoom));
        // The close buttons here hide only their own panel, since these overlays open over the
        // main menu without hiding it.
        Assets.NewButton(choice, "CloseButton", () => Open(menu, "PlayWithFriendsMenu", null, NRMenuManager.CurrentOpenPanel.MainMenu));

        Transform host = Panel(canvas, "HostRoomMenu", "HostRoomMenu", typeof(RectTransform)).transform;
        // Each room panel hands its code field to the online manager, and the regenerate and share
        // buttons call the online manager directly.
        online.PWFCHostRoomInputField = Input(host, "RoomCode");
        Assets.NewButton(host, "RegenerateButton", online.RegenerateRoomCode);
        Assets.NewButton(host, "ShareButton", online.ShareCode);
        Assets.NewButton(host, "StartButton", () =>
        {
            // StartGameWithCode takes 0 when hosting and 1 when joining; both move the position to
            // the lobby.
            online.StartGameWithCode(0);
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.Lobby);
        });
        Assets.NewButton(host, "CloseButton", () => Open(menu, "HostRoomMenu", null, NRMenuManager.CurrentOpenPanel.MainMenu));

        Transform join = Panel(canvas, "JoinRoomMenu", "JoinRoomMenu", typeof(RectTransform)).transform;
        online.PWFCJoinRoomInputField = Input(join, "RoomCode");
        Assets.NewButton(join, "StartButton", () =>
        {
            online.StartGameWithCode(1);
            menu.SetCurrentPanel((int)NRMenuManager.CurrentOpenPanel.Lobby);
        });
        Assets.NewButton(join, "CloseButton", () => Open(menu, "JoinRoomMenu", null, NRMenuManager.CurrentOpenPanel.MainMenu));
    }

    // The Google Play services panel: its status text shows the latest event.
    static void BuildGooglePlayPanel(Transform canvas)
    {
        // This panel is neither a DoozyUI element nor hidden, so its buttons can be clicked at any
        // time.
        GameObject panel = Assets.Child(canvas, "GooglePlayPanel", typeof(RectTransform), typeof(NRGoogleSerivesManager));
        NRGoogleSerivesManager google = panel.GetComponent<NRGoogleSerivesManager>();
        google.googlePlayConnectedText = Assets.Text(panel.transform, "StatusText", "");
        Assets.NewButton(panel.transform, "ConnectButton", google.GooglePlayConnect);
        Assets.NewButton(panel.transform, "DisconnectButton", google.GooglePlayDisconnect);
        Assets.NewButton(panel.transform, "FriendsButton", google.LoadFriendsList);
        // AutoMatchCliked is always called with 2 from this button.
        Assets.NewButton(panel.transform, "AutoMatchButton", () => google.AutoMatchCliked(2));
        Assets.NewButton(panel.transform, "SendDataButton", google.SendData);
    }
}
