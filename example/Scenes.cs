// The host's part, standing in for the Unity player's scenes Splash, Tutorial and Game: each builder
// makes only what the scene's scripts read (MainMenu and Test are built in their own files).
using System;
using DoozyUI;
using NuclearReaction;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Guards Register against a second run. Nothing resets it, so the five scenes are registered
    /// at most once per process.
    /// </summary>
    static bool registered;

    /// <summary>
    /// One tutorial panel is built per entry. An entry's index becomes that panel's presetNo, so
    /// reordering or adding entries changes which preset each panel carries.
    /// </summary>
    static readonly string[] tutorialTexts =
    {
        "Place atoms: a full cell (corner 2, edge 3, inside 4) bursts into its neighbours, and one burst can set off the next.",
        "Cells that fill up together burst together.",
        "A burst captures every cell it reaches.",
        "Take every cell of the others to win."
    };

    /// <summary>
    /// Maps each scene name to its builder through EngineHost.RegisterScene. Splash, Tutorial and
    /// Game use builders in this class, while MainMenu and Test use their own classes' Build
    /// methods. Later calls return at once.
    /// </summary>
    public static void Register()
    {
        if (registered)
        {
            return;
        }
        registered = true;
        EngineHost.RegisterScene("Splash", Splash);
        EngineHost.RegisterScene("Tutorial", Tutorial);
        EngineHost.RegisterScene("Game", Game);
        EngineHost.RegisterScene("MainMenu", MainMenuScene.Build);
        EngineHost.RegisterScene("Test", TestScene.Build);
    }

    // The first scene: the two managers keep themselves across scene loads.
    static void Splash()
    {
        // These two objects exist only for their components, and the builder keeps no reference to
        // either.
        new GameObject("SplashScreen", typeof(SplashScreenManager));
        new GameObject("AnalyticsManager", typeof(AnalyticsManager));
        GameSparksManager gameSparks = new GameObject("GameSparksManager", typeof(GameSparksManager)).GetComponent<GameSparksManager>();
        // The third manager gets the shared gameDetails, playerDetails and colorDetails assets,
        // the same objects the Game scene hands to its controller.
        gameSparks.gameDetails = Assets.gameDetails;
        gameSparks.playerDetails = Assets.playerDetails;
        gameSparks.colorDetails = Assets.colorDetails;
    }

    static void Tutorial()
    {
        // One object carries both the board manager and the TutorialManager and is tagged
        // GameController, as the Game scene's controller is.
        GameObject controller = new GameObject("GameController", typeof(NRGameBoardManager), typeof(TutorialManager));
        controller.tag = "GameController";
        // The canvas is a bare RectTransform root. The gameplay panel, the tutorial panels and the
        // buttons all hang from it.
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        RectTransform gameplay = Assets.Child(canvas, "GameplayPanel", typeof(RectTransform)).GetComponent<RectTransform>();

        NRGameBoardManager board = controller.GetComponent<NRGameBoardManager>();
        board.boardTempDetail = Assets.boardTemplates;
        board.cellDetails = Assets.cellDetails;
        // The only asset that differs from the Game scene's wiring: the tutorial board gets
        // tutorialGameDetails instead of gameDetails.
        board.gameDetails = Assets.tutorialGameDetails;
        board.flagDetails = Assets.flagDetails;
        board.avatarDetails = Assets.avatarDetails;
        // Two player panels, numbered 1 and 2, where the Game scene builds four.
        board.playerPanels = new[] { Assets.PlayerPanel(gameplay, 1), Assets.PlayerPanel(gameplay, 2) };
        board.gameboard = Assets.GameBoard(gameplay);
        board.gameplayPanel = gameplay;
        board.cellPrefab = Assets.cellPrefab;
        board.cellHolderPrefab = Assets.cellRowPrefab;
        board.textEffectManager = Assets.TextEffects(controller, gameplay);

        TutorialManager tutorial = controller.GetComponent<TutorialManager>();
        tutorial.gameController = board;
        // The panel count follows tutorialTexts, so four texts give TutorialPanel1 to
        // TutorialPanel4 with presetNo 0 to 3.
        GameObject[] panels = new GameObject[tutorialTexts.Length];
        for (int i = 0; i < panels.Length; i++)
        {
            // Only the first panel (i == 0) starts shown. TurnPanel depends on this, since it
            // treats the first active panel as the current one. Every panel belongs to the
            // "Tutorial" category.
            panels[i] = Assets.Element(canvas, "TutorialPanel" + (i + 1), "Tutorial", i == 0, typeof(RectTransform), typeof(TutorialPanelScript));
            TutorialPanelScript script = panels[i].GetComponent<TutorialPanelScript>();
            script.gameController = board;
            script.presetNo = i;
            Assets.Text(panels[i].transform, "Text", tutorialTexts[i]);
        }
        // The board manager shows and hides these two; each shows the panel beside the current one.
        board.PreviousButton = Assets.Element(canvas, "PreviousButton", "Tutorial", false, typeof(RectTransform), typeof(UIButton));
        // Previous starts hidden and Next starts shown, matching the first panel being current.
        // Both buttons share the panels array and differ only in step.
        board.PreviousButton.GetComponent<UIButton>().OnClick.AddListener(TurnPanel(panels, tutorial, -1));
        board.NextButton = Assets.Element(canvas, "NextButton", "Tutorial", true, typeof(RectTransform), typeof(UIButton));
        board.NextButton.GetComponent<UIButton>().OnClick.AddListener(TurnPanel(panels, tutorial, 1));
        // The main menu button calls TutorialManager.GoToMainMenu directly.
        Assets.NewUIButton(canvas, "MainMenuButton", tutorial.GoToMainMenu);
    }

    // What the tutorial's Previous and Next buttons do: hide the shown panel, show its neighbour and
    // tell the TutorialManager.
    static UnityAction TurnPanel(GameObject[] panels, TutorialManager tutorial, int step)
    {
        // The closure keeps no index of its own. Each click finds the current panel again from
        // activeSelf.
        return () =>
        {
            // FindIndex returns the first panel whose own active flag is set, or -1 when none is.
            int current = Array.FindIndex(panels, p => p.activeSelf);
            int next = current + step;
            // With four panels and index 3 shown, Next gives next = 4, which is out of range, so
            // the click does nothing. At index 0, Previous gives -1 and also does nothing, as does
            // a click with no panel active.
            if (current < 0 || next < 0 || next >= panels.Length)
            {
                return;
            }
            // Panels are addressed by name and the "Tutorial" category, the same pair
            // Assets.Element gave them. Renaming a panel there breaks this lookup.
            UIManager.HideUiElement(panels[current].name, "Tutorial");
            UIManager.ShowUiElement(panels[next].name, "Tutorial");
            // The TutorialManager is told only after the hide and show calls, and it receives the
            // newly shown panel object.
            tutorial.TutorialPanelChanged(panels[next]);
        };
    }

    static void Game()
    {
        // The Game scene makes its own camera tagged MainCamera.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        // All four managers sit on one GameController object. The controller's screenshotManager
        // and infoManager fields point at components of this same object.
        GameObject controller = new GameObject("GameController", typeof(NRGameController), typeof(ScreenshotManager), typeof(PlayerInfoManager), typeof(MessageController));
        controller.tag = "GameController";
        NRGameController game = controller.GetComponent<NRGameController>();
        // currentMenuPosition is static, so each build of this scene resets it to Gameplay,
        // whatever an earlier scene left there.
        NRGameController.currentMenuPosition = NRGameController.CurrentOpenPanel.Gameplay;
        ScreenshotManager screenshots = controller.GetComponent<ScreenshotManager>();
        game.screenshotManager = screenshots;
        game.messagingDetails = Assets.messagingDetails;
        game.flagDetails = Assets.flagDetails;
        game.avatarDetails = Assets.avatarDetails;
        game.playerDetails = Assets.playerDetails;
        game.gameDetails = Assets.gameDetails;
        game.cellDetails = Assets.cellDetails;
        game.cellPrefab = Assets.cellPrefab;
        game.cellHolderPrefab = Assets.cellRowPrefab;
        game.SfxSoundGroup = new GameObject("SfxSoundGroup");

        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        RectTransform gameplay = Assets.Child(canvas, "GameplayPanel", typeof(RectTransform)).GetComponent<RectTransform>();
        game.gameplayPanel = gameplay;
        // Each of the three arrays holds four slots indexed 0 to 3, while the panels they belong
        // to are numbered 1 to 4.
        game.playerPanels = new GameplayPlayerPanelManager[4];
        game.messageButtonGO = new GameObject[4];
        game.popupText = new TextMeshProUGUI[4];
        for (int i = 0; i < 4; i++)
        {
            game.playerPanels[i] = Assets.PlayerPanel(gameplay, i + 1);
            game.messageButtonGO[i] = game.playerPanels[i].messagingButton.gameObject;
            // As a designer wires it: the own (first) panel's button opens the messages, the others' the emoticons.
            int panelOpened = (int)(i == 0 ? NRGameController.CurrentOpenPanel.Messenger : NRGameController.CurrentOpenPanel.Emoticon);
            game.playerPanels[i].messagingButton.OnClick.AddListener(() => game.SetCurrentPanel(panelOpened));
            game.popupText[i] = Assets.Element(gameplay, "PopupText" + (i + 1), "Gameplay", false, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        }
        // Four positions, mirrored left to right and top to bottom.
        game.emojiPositions = new[] { new Vector3(-400, -850, 0), new Vector3(400, -850, 0), new Vector3(-400, 850, 0), new Vector3(400, 850, 0) };
        game.gameboard = Assets.GameBoard(gameplay);
        game.textEffectManager = Assets.TextEffects(controller, gameplay);
        game.connectingPlayerText = Assets.Text(gameplay, "ConnectingPlayerText", "Waiting for the other players...");
        // The waiting text is created at build time but starts disabled.
        game.connectingPlayerText.enabled = false;
        Assets.NewUIButton(gameplay, "ExitButton", game.ExitMenu);

        MessageController messages = controller.GetComponent<MessageController>();
        messages.messagingDetails = Assets.messagingDetails;
        // A hidden MessagingPanel element in the "Gameplay" category wraps a child named Messages.
        // That child's transform is what the MessageController gets as its message layout parent,
        // and the smiley panel below is built the same way.
        messages.messageVertialLayoutGroup = Assets.Child(Assets.Element(gameplay, "MessagingPanel", "Gameplay", false, typeof(RectTransform)).transform, "Messages", typeof(RectTransform)).transform;
        messages.messageHolder = Assets.messageHolderPrefab;
        messages.blackMessageHolder = Assets.blankMessageHolderPrefab;
        messages.messageHolderHorizontalGroup = Assets.messageRowPrefab;
        messages.smielyVertialLayoutGroup = Assets.Child(Assets.Element(gameplay, "SmileyPanel", "Gameplay", false, typeof(RectTransform)).transform, "Smileys", typeof(RectTransform)).transform;
        messages.smielyHolder = Assets.smileyHolderPrefab;
        messages.blackSmielyHolder = Assets.blankSmileyHolderPrefab;
        messages.smielyHolderHorizontalGroup = Assets.smileyRowPrefab;

        // GameOverPanel is a plain child rather than an element. Everything placed in it is an
        // element that starts hidden, mostly in the "EndGame" category.
        RectTransform gameOver = Assets.Child(canvas, "GameOverPanel", typeof(RectTransform)).GetComponent<RectTransform>();
        game.gameOverPanel = gameOver;
        Assets.Element(gameOver, "FirstStar", "EndGame", false, typeof(RectTransform), typeof(Image));
        Assets.Element(gameOver, "SecondStar", "EndGame", false, typeof(RectTransform), typeof(Image));
        Assets.Element(gameOver, "ThirdStar", "EndGame", false, typeof(RectTransform), typeof(Image));
        // The title text starts empty, and its element is the TitlePanel wrapper.
        game.gameOverTitleText = Assets.Text(Assets.Element(gameOver, "TitlePanel", "EndGame", false, typeof(RectTransform)).transform, "Title", "");
        game.winningParticleSystem = Assets.Child(gameOver, "WinningParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        GameObject screenshotPanel = Assets.Element(gameOver, "ScreenshotPanel", "EndGame", false, typeof(RectTransform));
        game.screenshotImage = Assets.Child(screenshotPanel.transform, "ScreenshotImage", typeof(RectTransform), typeof(RawImage), typeof(AspectRatioFitter)).GetComponent<RawImage>();
        Assets.Element(gameOver, "PlayRecordingButton", "EndGame", false, typeof(RectTransform), typeof(UIButton));
        UIButton screenshotButton = Assets.Element(gameOver, "ScreenshotButton", "EndGame", false, typeof(RectTransform), typeof(UIButton)).GetComponent<UIButton>();
        // This button has two listeners, which UnityEvent runs in the order added. The screenshot
        // menu opens on the ScreenshotManager first, and SelectScreenshot is recorded as the
        // current panel after it.
        screenshotButton.OnClick.AddListener(screenshots.OpenScreenshotMenu);
        screenshotButton.OnClick.AddListener(() => game.SetCurrentPanel((int)NRGameController.CurrentOpenPanel.SelectScreenshot));
        Assets.Element(gameOver, "ContinueButton", "EndGame", false, typeof(RectTransform), typeof(UIButton)).GetComponent<UIButton>().OnClick.AddListener(game.LoadMainMenu);

        // The screenshot picker (one holder per kind: burst, series, final, custom) and the share menu.
        GameObject select = Assets.Element(gameOver, "SelectScreenshotMenu", "Gameplay", false, typeof(RectTransform));
        // Four screenshot slots, one per holder built below.
        game.screenshotDetails = new NRGameController.ScreenshotDetails[4];
        for (int i = 0; i < 4; i++)
        {
            // number copies i for the same closure reason as above. Clicking Screenshot3 therefore
            // calls SetCurrentScreenshot(2).
            int number = i;
            UIButton holder = Assets.NewUIButton(select.transform, "Screenshot" + (i + 1), () =>
            {
                screenshots.SetCurrentScreenshot(number);
                // The selection menu was created in the "Gameplay" category and the share menu in
                // "EndGame", so hide and show must pass those same categories.
                UIManager.HideUiElement("SelectScreenshotMenu", "Gameplay");
                UIManager.ShowUiElement("ShareScreenshotMenu", "EndGame");
                game.SetCurrentPanel((int)NRGameController.CurrentOpenPanel.ShareScreenshot);
            });
            game.screenshotDetails[i].screenshotHolder = holder.gameObject;
            game.screenshotDetails[i].screenshotSelectImage = Assets.Child(holder.transform, "Image", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
            // Each holder's image and label start empty.
            game.screenshotDetails[i].screenshotSelectText = Assets.Text(holder.transform, "Label", "");
        }
        GameObject share = Assets.Element(gameOver, "ShareScreenshotMenu", "EndGame", false, typeof(RectTransform));
        game.screenshotShareImage = Assets.Child(share.transform, "ShareImage", typeof(RectTransform), typeof(RawImage), typeof(AspectRatioFitter)).GetComponent<RawImage>();
        // Each share button is bound straight to one ScreenshotManager method.
        Assets.NewUIButton(share.transform, "Facebook", screenshots.FacebookShare);
        Assets.NewUIButton(share.transform, "Twitter", screenshots.TwitterShare);
        Assets.NewUIButton(share.transform, "Instagram", screenshots.InstagramShare);
        Assets.NewUIButton(share.transform, "GooglePlus", screenshots.GooglePlusShare);
        Assets.NewUIButton(share.transform, "WhatsApp", screenshots.WhatsAppShare);
        Assets.NewUIButton(share.transform, "Snapchat", screenshots.SnapchatShare);
        Assets.NewUIButton(share.transform, "Email", screenshots.EmailShare);
        Assets.NewUIButton(share.transform, "Share", screenshots.DefaultShare);
        Assets.NewUIButton(share.transform, "Save", screenshots.SaveImage);
        screenshots.textEffectDetails = Assets.textEffectDetails;
        screenshots.screenshotPanel = screenshotPanel;
        // The aspect ratio fitters of the end-screen image and of the share image, in that order.
        // Both were added by the Child calls above, so GetComponent finds them.
        screenshots.aspectRatio = new[] { game.screenshotImage.GetComponent<AspectRatioFitter>(), game.screenshotShareImage.GetComponent<AspectRatioFitter>() };

        // The controller object already carries a PlayerInfoManager, so InfoDialog reuses it. The
        // back reference to the game is set afterwards.
        game.infoManager = InfoDialog(controller, canvas);
        game.infoManager.gameController = game;
    }

    // PlayerInfoManager and its dialog, the UIElement PlayerInfoMenu (EndGame). The manager sits on an
    // object that stays active, since it runs coroutines after hiding the dialog.
    public static PlayerInfoManager InfoDialog(GameObject managerObject, Transform canvas)
    {
        // Takes the component already on the object and adds one only when GetComponent yields
        // null. This lets callers pass an object with or without the manager.
        PlayerInfoManager info = managerObject.GetComponent<PlayerInfoManager>() ?? managerObject.AddComponent<PlayerInfoManager>();
        // The dialog is a hidden element in the "EndGame" category, placed under the canvas rather
        // than under managerObject.
        GameObject dialog = Assets.Element(canvas, "PlayerInfoMenu", "EndGame", false, typeof(RectTransform));
        info.titleText = Assets.Text(dialog.transform, "Title", "");
        info.descritionText = Assets.Text(dialog.transform, "Description", "");
        // The three buttons are created here with no click action. buttonText is parented under
        // mainButton, so it moves and hides with that button.
        info.mainButton = Assets.NewUIButton(dialog.transform, "MainButton", null);
        info.buttonText = Assets.Text(info.mainButton.transform, "Text", "");
        info.closeButton = Assets.NewUIButton(dialog.transform, "CloseButton", null);
        info.blankScreen = Assets.NewUIButton(dialog.transform, "BlankScreen", null);
        // Returns the manager without setting gameController, so the caller must set that field,
        // as Game does.
        return info;
    }
}
