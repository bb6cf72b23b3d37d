/*
 * Drives the whole game through text commands passed to Play.Do ("click", "set", "wait", "key" and
 * "call", each with a scene path or argument) and then checks the results. The checks read the
 * board line from Host.Show(), single cells through Play.Cell, UI text, the current scene,
 * Play.Log and the static records on TextEffectManager. The helpers build on each other:
 * OpenLocalPanel reaches the local setup panel, StartLocal fills it and starts a game, and Click
 * then plays moves on the board. TextEffectManager's records are static and outlive a single test,
 * so any test that asserts on them calls ClearRecords first.
 */
using System.Collections.Generic;
using System.Linq;
using NuclearReaction;
using UnityEngine;
using Xunit;

// The game started as the host starts it, played through its scenes as a player would.
public class GameTests
{
    /// <summary>
    /// The trailing slash lets callers append a child path directly, as in Panel + "PlayerCount".
    /// </summary>
    const string Panel = "Canvas/LocalMultiplayerPanel/";
    const string Share = "Canvas/GameOverPanel/ShareScreenshotMenu/";

    // From a first launch through the tutorial and the profile to the local game panel.
    static void OpenLocalPanel()
    {
        Play.Start();
        // Leaving the tutorial opens the avatar menu, as the splash test shows, so it must be
        // closed before the main menu's LocalButton can be clicked.
        Play.Do("click Canvas/MainMenuButton", "wait 1", "click Canvas/AvatarMenu/CloseButton", "wait 0.5", "click Canvas/MainMenu/LocalButton", "wait 0.5");
    }

    static void StartLocal(params string[] names)
    {
        OpenLocalPanel();
        // The count control holds the number of players minus two: two names set 0, three set 1,
        // and the setup test shows 2 reveals Player4.
        Play.Do("set " + Panel + "PlayerCount " + (names.Length - 2));
        for (int i = 0; i < names.Length; i++)
        {
            // Player slots are numbered from 1, so names[0] goes into Player1.
            Play.Do("set " + Panel + "Player" + (i + 1) + "/NameInput " + names[i]);
        }
        Play.Do("click " + Panel + "StartButton", "wait 2.5");
    }

    // Clicks cells ("row/column") one after another; a burst needs a wait after it.
    static void Click(params string[] cells)
    {
        foreach (string cell in cells)
        {
            // A cell path is row then column under Board, so "0/1" is row 0, column 1.
            Play.Do("click Canvas/GameplayPanel/Board/" + cell);
        }
    }

    static string Board()
    {
        // The asserts look in this one line for "preset N", "turn: Name Colour" and "game over:
        // Name Colour". First throws if no line starts with "board".
        return Host.Show().Split('\n').First(l => l.StartsWith("board"));
    }

    static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMPro.TMP_Text>().text;
    }

    static string Banner()
    {
        string panel = "Canvas/GameplayPanel/TextEffectHolder/TextEffectPanel/";
        // Joining both texts with " / " lets one EndsWith check the streak line and the tier name
        // together.
        return Text(panel + "TopText") + " / " + Text(panel + "BottomText");
    }

    static void ClearRecords()
    {
        // These are set through the class name and keep the highest values reached so far, so a
        // test checking for a 3 or a "Triple Blast" could otherwise pass on an earlier test's
        // values.
        TextEffectManager.highestBurstValue = 0;
        TextEffectManager.highestSeriesValue = 0;
        TextEffectManager.highestBurstName = "";
        TextEffectManager.highestSeriesName = "";
    }

    [Fact]
    public void SplashSendsAFirstLaunchToTheTutorialAndLaterOnesToTheMainMenu()
    {
        // A new prefs file makes this start a first launch. Passing the same file again at the
        // second Start makes that one a later launch.
        string prefs = Play.NewPrefsFile();
        Play.Start(prefs);
        Assert.Equal("Tutorial", EngineHost.CurrentScene);
        Play.Do("click Canvas/MainMenuButton", "wait 0.5");
        Assert.True(Play.Shown("Avatar Menu"));

        Play.Start(prefs);
        Assert.Equal("MainMenu", EngineHost.CurrentScene);
        Assert.True(Play.Shown("MainMenu"));
    }

    [Fact]
    public void TutorialReplaysPresetsSwitchesThemAndLeavesForTheMainMenu()
    {
        Play.Start();
        Play.Do("wait 1");
        Assert.Contains("preset 0", Board());
        // Cell text is the atom count followed by the owner's colour letter, with "." for an empty
        // cell, so "2R" is two red atoms.
        Assert.Equal("2R", Play.Cell(0, 1));
        Assert.Equal("1B", Play.Cell(9, 5));
        // The cell shows one child object under AtomHolder for each atom, two here to match "2R".
        Assert.Equal(2, Host.Find("Canvas/GameplayPanel/Board/0/1/AtomHolder").transform.childCount);
        Assert.False(Play.Shown("PreviousButton"));

        // The first recorded move bursts along the top row and shows a streak banner.
        Play.Do("wait 2.6");
        Assert.True(Play.Shown("TextEffectPanel"));
        Play.Do("wait 0.5");
        Assert.Equal(".", Play.Cell(0, 2));
        Assert.Equal("1R", Play.Cell(1, 1));

        // Moving to another preset also brings up the next tutorial panel and the Previous button.
        Play.Do("click Canvas/NextButton", "wait 1");
        Assert.Contains("preset 1", Board());
        Assert.Equal("3B", Play.Cell(1, 2));
        Assert.True(Play.Shown("PreviousButton") && Play.Shown("TutorialPanel2"));

        // From preset 1, two Next clicks reach preset 3. It is the last preset, so Next is hidden
        // there.
        Play.Do("click Canvas/NextButton", "click Canvas/NextButton", "wait 1");
        Assert.Contains("preset 3", Board());
        Assert.Equal("3R", Play.Cell(4, 2));
        Assert.False(Play.Shown("NextButton"));

        // Three Previous clicks walk back from preset 3 to 0, where Previous hides again.
        Play.Do("click Canvas/PreviousButton", "click Canvas/PreviousButton", "click Canvas/PreviousButton", "wait 1");
        Assert.Contains("preset 0", Board());
        Assert.False(Play.Shown("PreviousButton"));
        Assert.True(Play.Shown("NextButton") && Play.Shown("TutorialPanel1"));

        Play.Do("click Canvas/MainMenuButton", "wait 0.5");
        // FirstOpen is True because this tutorial visit came from the launch and not from the main
        // menu.
        Assert.Contains("Analytics: TutorialCompleted FirstOpen=True", Play.Log.ToString());
        Assert.Equal("MainMenu", EngineHost.CurrentScene);
        // A later visit from the main menu is not the first. A preset changed while a chain bursts
        // starts clean, and the time spent counts past a minute.
        Play.Do("click Canvas/AvatarMenu/CloseButton", "wait 0.3", "click Canvas/MainMenu/TutorialButton", "wait 2.8");
        Assert.Equal("3R", Play.Cell(0, 1));
        Play.Do("click Canvas/NextButton", "wait 1");
        Assert.Equal("3B", Play.Cell(1, 2));
        Assert.DoesNotContain("Exception", Play.Log.ToString());
        // Time in the tutorial is 2.8 + 1 + 58 = 61.8 seconds from the TutorialButton click, and
        // the log shows it as 61.
        Play.Do("wait 58", "click Canvas/MainMenuButton", "wait 0.5");
        Assert.Contains("Analytics: TutorialCompleted FirstOpen=False TimeSpend=61", Play.Log.ToString());
    }

    [Fact]
    public void LocalSetupShowsPanelsKeepsNamesSwapsColoursAndStartsTheGame()
    {
        OpenLocalPanel();
        Play.Do("set " + Panel + "PlayerCount 2");
        Assert.True(Host.Find(Panel + "Player4").activeSelf);
        Play.Do("set " + Panel + "PlayerCount 0");
        Assert.False(Host.Find(Panel + "Player3").activeSelf);
        Play.Do("set " + Panel + "PlayerCount 1");
        Assert.True(Host.Find(Panel + "Player3").activeSelf);
        Assert.False(Host.Find(Panel + "Player4").activeSelf);

        // Player 2's name is cleared. The details at the end show it falls back to "Player 2".
        Play.Do("set " + Panel + "Player1/NameInput Ann", "set " + Panel + "Player2/NameInput \"\"");
        // Player 1 picks green, which player 3 holds: the two swap.
        Play.Do("set " + Panel + "Player1/ColorDropdown 2");
        // Player 3 now holds index 0, which was Player 1's colour before the swap.
        Assert.Equal(0, Host.Find(Panel + "Player3/ColorDropdown").GetComponent<TMPro.TMP_Dropdown>().value);

        Play.Do("click " + Panel + "StartButton", "wait 0.5");
        GameDetails details = Assets.gameDetails;
        Assert.Equal(GameDetails.GameType.LocalMultiplayer, details.gameType);
        Assert.Equal(3, details.totalPlayerCount);
        // Each entry is a name plus a colour index. Player 2 keeps index 1, and Player 1 and
        // Player 3 have exchanged 0 and 2.
        Assert.Equal(new[] { "Ann 2", "Player 2 1", "Player 3 0" }, details.playerDetails.Select(p => p.playerName + " " + p.playerColor));
        Assert.Equal("Game", EngineHost.CurrentScene);
    }

    [Fact]
    public void LocalGameIsPlayedToAWinnerAndContinuesToTheMainMenu()
    {
        StartLocal("Ann", "Bob");
        Click("0/0");
        Assert.Equal("1R", Play.Cell(0, 0));
        Click("1/1");
        // Bob plays 1/1, then Ann's second atom fills the corner, which holds only 1, so it bursts
        // into (0,1) and (1,0).
        Click("0/0");
        Play.Do("wait 1");
        Assert.Equal(".", Play.Cell(0, 0));
        Assert.Equal("1R", Play.Cell(0, 1));
        Assert.Equal("1R", Play.Cell(1, 0));

        Click("0/1");
        // It is Bob's turn and (0,1) is red, so the click is refused: the cell keeps 1R and the
        // turn stays with Bob.
        Assert.Contains("Cell Occupied", Play.Log.ToString());
        Assert.Equal("1R", Play.Cell(0, 1));
        Assert.Contains("turn: Bob B", Board());

        // Ann's edge cell bursts into Bob's last cell, which bursts on as hers.
        Click("1/1", "0/1", "1/1", "0/1");
        // The chain runs over several timed waves, so a long wait is needed before the game-over
        // panel is checked.
        Play.Do("wait 4");
        Assert.Equal("Ann Wins!", Text("Canvas/GameOverPanel/TitlePanel/Title"));
        Assert.Contains("game over: Ann R", Board());
        Assert.Equal("1R", Play.Cell(2, 1));
        // The element name is passed as the message, so a failure names the missing one.
        Assert.All(new[] { "FirstStar", "SecondStar", "ThirdStar", "ScreenshotPanel", "ContinueButton" }, e => Assert.True(Play.Shown(e), e));

        Play.Do("click Canvas/GameOverPanel/ContinueButton", "wait 1");
        Assert.Equal("MainMenu", EngineHost.CurrentScene);
    }

    [Fact]
    public void ExitDialogOpensFromTheButtonAndEscapeAndReturnsToTheMainMenu()
    {
        StartLocal("Ann", "Bob");
        Click("0/0");
        // Escape opens the same PlayerInfoMenu as the exit button, with the title Exit Game.
        Play.Do("key Escape", "wait 0.1");
        Assert.True(Play.Shown("PlayerInfoMenu"));
        Assert.Equal("Exit Game", Text("Canvas/PlayerInfoMenu/Title"));
        Play.Do("click Canvas/PlayerInfoMenu/CloseButton");
        Assert.False(Play.Shown("PlayerInfoMenu"));

        Play.Do("click Canvas/GameplayPanel/ExitButton");
        // The menu's MainButton leaves the game, logs the ExitGame event and loads the main menu.
        Play.Do("click Canvas/PlayerInfoMenu/MainButton", "wait 0.5");
        Assert.Contains("Analytics: ExitGame", Play.Log.ToString());
        Assert.Equal("MainMenu", EngineHost.CurrentScene);
    }

    [Fact]
    public void StreakBannersShowTheTierNameSoundAndRecordAndAHigherTierReplacesThem()
    {
        // The test below asserts highestSeriesValue is exactly 3, which an earlier test's records
        // could spoil.
        ClearRecords();
        Play.Start();
        // Preset 0: the mover's burst sets off two waves, a chain of 3.
        Play.Do("wait 3.6");
        Assert.True(Play.Shown("TextEffectPanel"));
        string chain = Banner();
        Assert.EndsWith(" is on a Series streak / Chain Reaction", chain);
        Assert.Contains("play Achievement1", Play.Log.ToString());
        Play.Do("wait 0.5");
        Assert.Equal(3, TextEffectManager.highestSeriesValue);
        Assert.Equal("Chain Reaction", TextEffectManager.highestSeriesName);

        // Preset 1 bursts three cells in one wave while the chain banner still runs.
        Play.Do("click Canvas/NextButton");
        // Only log lines written from here on are checked, so output from the chain banner cannot
        // affect the order test below.
        int from = Play.Log.ToString().Length;
        Play.Do("wait 3.1");
        string log = Play.Log.ToString().Substring(from);
        Assert.True(Play.Shown("TextEffectPanel"));
        string burst = Banner();
        Assert.EndsWith(" is on a Parallel streak / Triple Blast", burst);
        // The running banner must be hidden before the new tier's sound plays. The log slice is
        // the failure message.
        Assert.True(log.IndexOf("hide TextEffectPanel") >= 0 && log.IndexOf("hide TextEffectPanel") < log.IndexOf("play Achievement2"), log);
        Play.Do("wait 1");
        Assert.Equal("Triple Blast", TextEffectManager.highestBurstName);

        // The mover of both is the tutorial's Alex.
        Assert.Equal("Alex/Alex", chain.Substring(0, chain.IndexOf(" is on")) + "/" + burst.Substring(0, burst.IndexOf(" is on")));

        // Two higher tiers within a replacement's wait: only the newest banner shows, until its own end.
        StartLocal("Ann", "Bob");
        // The last call comes 0.28 seconds after the first. Its banner is still shown 3.96 seconds
        // later and gone at 4.26, so the replacement runs its full time from its own start.
        Play.Do("call TextEffectManager AddBurstAtom 2", "wait 0.02", "call TextEffectManager AddBurstAtom 3", "wait 0.26", "call TextEffectManager AddBurstAtom 4", "wait 3.96");
        Assert.True(Play.Shown("TextEffectPanel"));
        Assert.EndsWith("Quad Blast", Banner());
        Play.Do("wait 0.3");
        Assert.False(Play.Shown("TextEffectPanel"));
    }

    [Fact]
    public void ScreenshotsAreTakenListedPickedAndShared()
    {
        ClearRecords();
        StartLocal("Ann", "Bob");
        // Ann fills the top row, Bob the cells below; Ann's corner then sets off a chain whose
        // second wave bursts two cells at once (a Double Blast record) and takes Bob's last cell.
        Click("0/0", "1/1", "0/1", "1/1", "0/1", "1/1", "0/2", "1/2", "0/2", "2/1", "0/0");
        Play.Do("wait 4.5");
        Assert.Equal("Ann Wins!", Text("Canvas/GameOverPanel/TitlePanel/Title"));
        // A value of 2 is the Double Blast tier, from the second wave bursting two cells at once.
        Assert.Equal(2, TextEffectManager.highestBurstValue);
        NRGameController game = Host.FindComponent<NRGameController>();
        Assert.Equal(2, game.screenshotManager.screenshotTextures.Count);
        HashSet<Texture2D> cycled = new HashSet<Texture2D>();
        for (int i = 0; i < 4; i++)
        {
            Play.Do("wait 0.5");
            cycled.Add(game.screenshotImage.texture);
        }
        // Sampling the image every 0.5 seconds finds both screenshots, so the game-over image
        // cycles through the taken textures.
        Assert.Equal(2, cycled.Count);

        Play.Do("click Canvas/GameOverPanel/ScreenshotButton");
        Assert.True(Play.Shown("SelectScreenshotMenu"));
        string select = "Canvas/GameOverPanel/SelectScreenshotMenu/Screenshot";
        Assert.Equal("Blasts", Text(select + "1/Label"));
        Assert.Equal("Final Blast!", Text(select + "3/Label"));
        // With two screenshots, slots 1 and 3 carry them and slots 2 and 4 stay hidden.
        Assert.False(Host.Find(select + "2").activeSelf || Host.Find(select + "4").activeSelf);

        Play.Do("click " + select + "3");
        Assert.True(Play.Shown("ShareScreenshotMenu"));
        foreach (string button in new[] { "Facebook", "Twitter", "Instagram", "GooglePlus", "WhatsApp", "Snapchat", "Email", "Share", "Save" })
        {
            Play.Do("click " + Share + button);
        }
        // Reopening the menu and picking slot 1, the Blasts shot, gives the Double Blast mail
        // checked below.
        Play.Do("click Canvas/GameOverPanel/ScreenshotButton", "click " + select + "1", "click " + Share + "Email");
        // The back key closes the share menu, not the game.
        Play.Do("key Escape", "wait 0.3");
        Assert.True(!Play.Shown("ShareScreenshotMenu") && !Play.Shown("PlayerInfoMenu"));

        string log = Play.Log.ToString();
        string shot = "share caption=\"Nuclear Reaction\" text=\"Check out my gameplay screenshot\" image=";
        foreach (string package in new[] { "facebook.katana", "twi", "com.google.android.apps.plus", "com.whatsapp", "com.snapchat" })
        {
            // The shared text is escaped and the package dots are turned into "\." for the regex,
            // and \d+x\d+ matches the image's width and height.
            Assert.Matches("AndroidSocialGate: " + System.Text.RegularExpressions.Regex.Escape(shot) + "\\d+x\\d+ package=\"" + package.Replace(".", "\\.") + "\"", log);
        }
        Assert.Contains("AndroidInstagramManager: share text=\"Check out my gameplay screenshot\" image=", log);
        Assert.Contains("UM_ShareUtility: mail subject=\"Nuclear Reaction: Victory Screenshot\" body=\"Hey, I won a game in Nuclear Reaction. Check out the victory shot!\"", log);
        Assert.Contains("text=\"Hey, I won a game in Nuclear Reaction. Check out the victory shot!\" image=", log);
        Assert.Contains("UM_Camera: image saved to gallery image=", log);
        Assert.Contains("UM_ShareUtility: mail subject=\"Nuclear Reaction: Double Blast screenshot!\" body=\"Hey, I got a Double Blast achievement by bursting 2 atoms in parallel!\"", log);
        // Every share and the gallery save must have carried an image.
        Assert.DoesNotContain("image=none", log);
    }

    [Fact]
    public void Rules_CellsBurstAtTheirCapacityIntoTheirNeighboursAndCaptureThem()
    {
        StartLocal("Ann", "Bob");
        // Corner: bursts at 2 into two neighbours.
        Click("0/0", "9/5");
        Assert.Equal("1R", Play.Cell(0, 0));
        Click("0/0");
        Play.Do("wait 0.6");
        Assert.Equal(new[] { ".", "1R", "1R" }, new[] { Play.Cell(0, 0), Play.Cell(0, 1), Play.Cell(1, 0) });

        // Edge: holds 2, bursts at 3 into three neighbours, taking Bob's cell.
        Click("1/1", "0/1", "1/1");
        Assert.Equal("2R", Play.Cell(0, 1));
        Click("0/1");
        Play.Do("wait 0.6");
        Assert.Equal(new[] { ".", "1R", "1R", "3R" }, new[] { Play.Cell(0, 1), Play.Cell(0, 0), Play.Cell(0, 2), Play.Cell(1, 1) });

        // Inside: holds 3, bursts at 4 into four neighbours, taking Bob's cell.
        Click("2/1", "1/1");
        Play.Do("wait 0.6");
        Assert.Equal(new[] { ".", "1R", "2R", "1R", "2R" }, new[] { Play.Cell(1, 1), Play.Cell(0, 1), Play.Cell(1, 0), Play.Cell(1, 2), Play.Cell(2, 1) });
        Assert.Contains("turn: Bob B", Board());

        // Quick taps: three atoms on 5/2 start three slides before a frame passes, and only the
        // newest goes on; four on 6/4 burst it while its slide still runs.
        Click("9/3", "5/2", "9/2", "5/2", "9/1", "5/2");
        Play.Do("wait 1");
        // Reads the private "routines" list on the program's MonoBehaviour through reflection. An
        // empty list means no coroutine is left running on that cell.
        System.Reflection.FieldInfo routines = typeof(MonoBehaviour).GetField("routines", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Assert.Empty((System.Collections.IList)routines.GetValue(Host.Find("Canvas/GameplayPanel/Board/5/2").GetComponent<NRCellController>()));
        // Bob's moves go to row 8 and 9 cells. Ann's fourth atom on the inner cell 6/4 makes it
        // burst.
        Click("9/0", "6/4", "8/0", "6/4", "8/1", "6/4", "8/2", "6/4");
        Play.Do("wait 0.6");
        Assert.Equal(new[] { ".", "1R", "1R" }, new[] { Play.Cell(6, 4), Play.Cell(7, 4), Play.Cell(6, 5) });
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void Rules_WinOnlyAfterTheFirstRoundAndAnEliminatedPlayerIsSkipped()
    {
        // Three players, so the count control is set to 1.
        StartLocal("Ann", "Bob", "Cid");
        // Only Ann has atoms, but Bob and Cid have not played yet.
        Click("0/0");
        Assert.Contains("turn: Bob B", Board());
        // Bob plays 9/5 and Cid puts one atom on (0,1). Ann's corner then bursts, and Cid's cell
        // becomes 1+1 = 2R, which leaves Cid with nothing.
        Click("9/5", "0/1", "0/0");
        Play.Do("wait 0.6");
        Assert.Equal("2R", Play.Cell(0, 1));
        Assert.Contains("turn: Bob B", Board());
        // Cid has no cells left: after Bob comes Ann.
        Click("9/4");
        Assert.Contains("turn: Ann R", Board());
    }
}
