/*
 * Plays online matches end to end against a GameSparksServer.Server started for each test. The
 * constructor starts it and points GAMESPARKS_ADDRESS at its port. Dispose kills Bob's process,
 * closes every Peer, stops the server, restores the variable and waits for the sign-out. The
 * engine only moves when frames are stepped, so every wait goes through Until, which steps frames
 * until a condition holds or fails the test once its time runs out. Bob is driven through his
 * standard input by Tell, while Peer clients send one JSON message per line and keep what they
 * receive for Got to search.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Online play over the server stand-in on a free loopback port. The other side is Bob, a second copy
// of the program (Other, Tell), or clients speaking the server's protocol (Peer).
public class OnlineTests : IDisposable
{
    /// <summary>
    /// "IN" is the account country that the sign-in test expects to become flag 1; Start returns
    /// the port that is then used everywhere.
    /// </summary>
    readonly GameSparksServer.Server server = new GameSparksServer.Server(0, null, "IN");
    /// <summary>
    /// The address from before the test is saved so Dispose can put it back for tests that follow.
    /// </summary>
    readonly string address = Environment.GetEnvironmentVariable("GAMESPARKS_ADDRESS");
    readonly int port;
    readonly List<Peer> peers = new List<Peer>();
    /// <summary>
    /// Both queues are filled from the process's output-event threads while the test thread reads
    /// them, so they are concurrent collections.
    /// </summary>
    readonly ConcurrentQueue<string> otherOut = new ConcurrentQueue<string>(), otherLog = new ConcurrentQueue<string>();
    Process other;

    public OnlineTests()
    {
        port = server.Start();
        Environment.SetEnvironmentVariable("GAMESPARKS_ADDRESS", "127.0.0.1:" + port);
    }

    public void Dispose()
    {
        // Bob's process may already have ended, for example after a test sends him quit.
        if (other != null && !other.HasExited)
        {
            other.Kill();
        }
        peers.ForEach(p => p.Dispose());
        server.Stop();
        Environment.SetEnvironmentVariable("GAMESPARKS_ADDRESS", address);
        // The wait until GS.Available is false keeps a signed-in client from carrying over into
        // the next test.
        Until(() => !GS.Available, 10, "sign-out");
    }

    // Frames in step with the clock until done holds.
    static void Until(Func<bool> done, double seconds, string what)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            // The time check runs before each frame, so a condition that never holds fails with
            // the name of what was awaited.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            EngineHost.Step();
            // The sleep gives the server threads and Bob's process time to work between frames.
            Thread.Sleep(20);
        }
    }

    static string Log()
    {
        lock (Console.Error) // the server writes there from its threads
        {
            return Play.Log.ToString();
        }
    }

    static int Count(string text, string part)
    {
        // Splitting on the part gives one more piece than there are matches: "x a x a" split on
        // "a" gives 3 pieces, so the count is 2.
        return text.Split(part).Length - 1;
    }

    static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMP_Text>().text;
    }

    static bool Interactable(string button)
    {
        return Host.Find("Canvas/MainMenu/" + button).GetComponent<Button>().interactable;
    }

    static string Code()
    {
        return Host.Find("Canvas/HostRoomMenu/RoomCode").GetComponent<TMP_InputField>().text;
    }

    /// <summary>
    /// Builds a search: the menu button, two players, Next, red and Play, followed by any extra
    /// commands.
    /// </summary>
    static string[] Search(string button, params string[] more)
    {
        return new[] { "click Canvas/MainMenu/" + button, "click Canvas/SelectPlayer/TwoPlayers", "click Canvas/SelectPlayer/NextButton",
            "click Canvas/SelectColorMenu/RedButton", "click Canvas/SelectColorMenu/PlayButton" }.Concat(more).ToArray();
    }

    static void SignIn()
    {
        Play.Start();
        GS.Reconnect();
        Play.Do("load MainMenu");
        // Reconnect makes the client connect to this test's server; the online button becomes
        // interactable once authentication has finished.
        Until(() => GS.Authenticated && Interactable("OnlineButton"), 10, "sign-in");
        Play.Do("set Canvas/AvatarMenu/NameInput Ann", "click Canvas/AvatarMenu/CloseButton");
    }

    void Other()
    {
        // Bob is a second process of the same program with a new prefs file, so he also starts as
        // a first launch.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--prefs", Play.NewPrefsFile() });
        start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
        start.Environment["GAMESPARKS_ADDRESS"] = "127.0.0.1:" + port;
        other = Process.Start(start);
        other.OutputDataReceived += (s, e) => otherOut.Enqueue(e.Data);
        other.ErrorDataReceived += (s, e) => otherLog.Enqueue(e.Data);
        other.BeginOutputReadLine();
        other.BeginErrorReadLine();
        // Bob gets 30 s because a new process must start before it can sign in.
        Until(() => OtherLog().Contains("GSM| Device Authenticated"), 30, "Bob's sign-in");
        Tell("load MainMenu", "wait 0.5", "set Canvas/AvatarMenu/NameInput Bob", "click Canvas/AvatarMenu/CloseButton");
    }

    // Types lines and `show` into Bob's program and runs our frames until the show is out (a second
    // show marks its end).
    string Tell(params string[] lines)
    {
        // The "scene:" lines already printed are the baseline for this call.
        int shows = otherOut.Count(l => l != null && l.StartsWith("scene:"));
        // Each show prints a "scene:" line, so the second show marks where the first one's output
        // ends.
        foreach (string line in lines.Concat(new[] { "show", "show" }))
        {
            other.StandardInput.WriteLine(line);
        }
        // More than baseline + 1 means both shows have printed.
        Until(() => otherOut.Count(l => l != null && l.StartsWith("scene:")) > shows + 1, 30, "Bob: " + string.Join("; ", lines));
        string output = string.Join("\n", otherOut);
        // Any "error:" anywhere in Bob's output so far fails the test, not only in this call's
        // lines.
        Assert.DoesNotContain("error:", output);
        // The text from the second-to-last "scene:" up to the last one is the first show's output,
        // taken after the commands ran.
        int last = output.LastIndexOf("scene:");
        int first = output.LastIndexOf("scene:", last - 1);
        return output.Substring(first, last - first);
    }

    string OtherLog()
    {
        return string.Join("\n", otherLog);
    }

    static string OtherCell(string show, int row, int column)
    {
        string[] lines = show.Split('\n');
        // The board's rows follow the "board" line, so row r is r+1 lines after it; empty entries
        // are dropped so repeated spaces do not shift the columns.
        return lines[Array.FindIndex(lines, l => l.StartsWith("board")) + 1 + row].Split(' ', StringSplitOptions.RemoveEmptyEntries)[column];
    }

    // A signed-in protocol client; its search (matchGroup: null or a code) is request 2.
    Peer Peer(string name, bool search, string code = null)
    {
        Peer peer = new Peer(port);
        peers.Add(peer);
        // The authentication is the peer's first request and gets requestId "1", so the search
        // below gets "2".
        peer.Send(".DeviceAuthenticationRequest", "deviceId", name, "displayName", name);
        if (search)
        {
            // These participant numbers are what a searching Peer sends for avatar, country and
            // atom.
            JObject data = new JObject { { "Avatar", 2 }, { "Country", 3 }, { "Atom", 0 } };
            peer.Send(".MatchmakingRequest", "matchShortCode", "2PlayerMatch", "matchGroup", code, "participantData", data);
            // The wait is for the server's answer to request "2", which shows the search was
            // accepted.
            Until(() => peer.Got("2") != null, 5, name + "'s search");
        }
        return peer;
    }

    // The searcher's real-time client joins its match and tells us it is connected.
    Peer Join(Peer searcher)
    {
        Until(() => searcher.Got(".MatchFoundMessage") != null, 5, "a match");
        Peer rt = new Peer(port);
        peers.Add(rt);
        // The match-found message carries the access token that lets the real-time client join
        // that match.
        rt.Send(".RTJoin", "accessToken", (string)searcher.Got(".MatchFoundMessage")["accessToken"]);
        // The first real-time packet received is taken as the server reporting our GameConnected.
        Until(() => rt.Got(".RTPacket") != null, 10, "our GameConnected");
        rt.Send(".RTSend", "opCode", 1);
        Until(() => Play.Shown("GameBoard"), 10, "the board");
        return rt;
    }

    [Fact]
    public void SignInEnablesOnlineAndProfileReachesServer()
    {
        SignIn();
        Assert.True(GS.Available && Interactable("FriendsButton"));
        // No flag chosen: the account's country IN (flag 1) is taken.
        Until(() => Assets.playerDetails.PlayerCountryIndex == 1, 5, "the account's country");
        // The pause gives earlier answers time to arrive before the country is changed.
        Stopwatch pause = Stopwatch.StartNew();
        Until(() => pause.ElapsedMilliseconds > 300, 5, "a pause"); // earlier tests' managers answer too
        Play.Do("click Canvas/MainMenu/ProfileButton", "set Canvas/AvatarMenu/CountryDropdown 3");
        Until(() => Count(Log(), "Player Info Send") == 2 && Log().Contains("Display Name Changed"), 5, "the profile sent");
        // Signing in with our own device id reaches the same account, so this peer's requests read
        // our saved data.
        Peer peer = Peer(PlayerPrefs.GetString("gamesparks.deviceid"), false);
        peer.Send(".AccountDetailsRequest");
        peer.Send(".LogEventRequest", "eventKey", "Get_Player_Info");
        Until(() => peer.Got("3") != null, 5, "the server's answers");
        // AccountDetailsRequest was request 2 and the Get_Player_Info event request 3, so their
        // answers are looked up by those ids.
        Assert.Equal("Ann", (string)peer.Got("2")["displayName"]);
        Assert.Equal(3, (int)peer.Got("3")["scriptData"]["INFO"]["CountryID"]);
        // A main menu that starts signed in (on a first launch sign-in ends in the tutorial) asks for the country too.
        Assets.playerDetails.PlayerCountryIndex = 0;
        Play.Do("load Tutorial", "load MainMenu");
        Until(() => Assets.playerDetails.PlayerCountryIndex == 1, 5, "the account's country on a new main menu");

        // With the server stopped the client loses its link, which must disable the online button.
        server.Stop();
        Until(() => !GS.Available, 10, "the server's end");
        Assert.False(Interactable("OnlineButton"));
        // Without a connection, CheckOnline opens the info dialog in place of a search.
        Play.Do("call OnlineMultiplayerManager CheckOnline 0");
        Assert.True(Play.Shown("PlayerInfoMenu"));
        Assert.Equal("Internet Connection not available", Text("Canvas/PlayerInfoMenu/Title"));
    }

    [Fact]
    public void OnlineGameBetweenTwoPlayers()
    {
        SignIn();
        Other();
        // Searching opens the lobby with our own name on our holder.
        Play.Do(Search("OnlineButton"));
        Assert.True(Play.Shown("LobbyMenu"));
        Assert.Equal("Ann", Text("Canvas/LobbyMenu/PlayerAvatar/Holder/Name"));
        // The countdown must reach 1:59 within 3 s.
        Until(() => Text("Canvas/LobbyMenu/TimerText") == "1:59", 3, "the countdown");
        Play.Do("click Canvas/LobbyMenu/CancelButton");
        Assert.True(Play.Shown("MainMenu") && !Play.Shown("LobbyMenu"));
        Until(() => Log().Contains("action=cancel"), 5, "the cancel");
        // Bob searches: our cancelled search is not matched.
        Assert.Contains("LobbyMenu (", Tell(Search("OnlineButton", "wait 1")));
        // No real-time session exists because no match was made.
        Assert.Null(GameSparksManager.Instance().GetRTSession());

        Play.Do(Search("OnlineButton"));
        // Either the scene has changed or the opponent's holder is shown, so the match is seen
        // even if the lobby is already gone.
        Until(() => EngineHost.CurrentScene != "MainMenu" || Host.Find("Canvas/LobbyMenu/OpponentAvatar1/Holder").activeSelf, 10, "a match");
        Assert.Equal("Bob", Text("Canvas/LobbyMenu/OpponentAvatar1/Holder/Name"));
        Until(() => Play.Shown("GameBoard"), 15, "the board");
        Assert.Contains("GameBoard (", Tell("wait 1"));

        // Bob searched first, so he moves first: our tap is refused.
        Play.Do("click Canvas/GameplayPanel/Board/9/0");
        Assert.Equal(".", Play.Cell(9, 0));
        // The same atom reads 1R on Bob's board and 1B on ours: each side shows its own atoms as
        // R.
        Assert.Equal("1R", OtherCell(Tell("click Canvas/GameplayPanel/Board/0/0"), 0, 0));
        Until(() => Play.Cell(0, 0) != ".", 5, "Bob's move");
        Assert.Equal("1B", Play.Cell(0, 0));
        Play.Do("click Canvas/GameplayPanel/Board/5/5");
        Assert.Equal("1R", Play.Cell(5, 5));
        string show = Tell("wait 1");
        Assert.Equal("1B", OtherCell(show, 5, 5));
        // The refused tap at 9,0 never reached Bob's board.
        Assert.Equal(".", OtherCell(show, 9, 0));

        // Quit ends Bob's program, which shows as an opponent leaving.
        other.StandardInput.WriteLine("quit");
        Until(() => Play.Shown("PlayerInfoMenu"), 10, "Bob's leave");
        Assert.Equal("Opponent Left", Text("Canvas/PlayerInfoMenu/Title"));
        // Closing the dialog ends the game with us as the winner.
        Play.Do("click Canvas/PlayerInfoMenu/MainButton", "wait 2");
        Assert.Equal("Ann Wins!", Text("Canvas/GameOverPanel/TitlePanel/Title"));
    }

    [Fact]
    public void PlayWithFriendsMatchesTheRoomCodeOnly()
    {
        SignIn();
        Other();
        Play.Do(Search("FriendsButton", "click Canvas/PlayWithFriendsMenu/HostButton"));
        string code = Code();
        // The room code has nine digits and no leading zero.
        Assert.Matches("^[1-9][0-9]{8}$", code);
        // Calling GenerateCode again keeps the existing code; only Regenerate replaces it.
        Play.Do("call OnlineMultiplayerManager GenerateCode");
        Assert.Equal(code, Code());
        Play.Do("click Canvas/HostRoomMenu/RegenerateButton", "click Canvas/HostRoomMenu/ShareButton");
        // The code shared is the new one, as the log check below shows.
        Assert.NotEqual(code, Code());
        code = Code();
        Assert.Contains("share caption=\"Nuclear Reaction\" text=\"I challenge you in nuclear reaction! Code: " + code, Log());

        // Cy waits with another code; Bob types ours.
        Peer cy = Peer("Cy", true, "123456789");
        Play.Do("click Canvas/HostRoomMenu/StartButton");
        Tell(Search("FriendsButton", "click Canvas/PlayWithFriendsMenu/JoinButton", "set Canvas/JoinRoomMenu/RoomCode " + code, "click Canvas/JoinRoomMenu/StartButton"));
        Until(() => Play.Shown("GameBoard"), 15, "the board");
        // Only the two players with the same code end up in the game.
        Assert.Equal("Ann,Bob", string.Join(",", Assets.gameDetails.playerDetails.Select(p => p.playerName).OrderBy(n => n)));
        Assert.Contains("GameBoard (", Tell("wait 1"));
        Assert.Null(cy.Got(".MatchFoundMessage"));
    }

    [Fact]
    public void MessagesAndEmojisReachTheOtherPlayer()
    {
        SignIn();
        Other();
        Play.Do(Search("OnlineButton"));
        Tell(Search("OnlineButton"));
        Until(() => Play.Shown("GameBoard"), 15, "the board");
        Assert.Contains("GameBoard (", Tell("wait 1"));
        // Nine messages two to a row (and a blank), twelve emojis four to a row.
        GameObject messages = Host.Find("Canvas/GameplayPanel/MessagingPanel/Messages"), smileys = Host.Find("Canvas/GameplayPanel/SmileyPanel/Smileys");
        // The nine messages fill five rows of two, the last row holding one message and a blank.
        Assert.Equal((5, 9), (messages.transform.childCount, messages.GetComponentsInChildren<MessagePanelManager>(true).Length));
        // The twelve emojis fill three rows of four.
        Assert.Equal((3, 12), (smileys.transform.childCount, smileys.GetComponentsInChildren<SmielyPanelManager>(true).Length));

        // Our panel's button opens the messages, Bob's the emojis; Escape closes either.
        Play.Do("click Canvas/GameplayPanel/PlayerPanel1/MessageButton");
        Assert.True(Play.Shown("MessagingPanel") && !Play.Shown("SmileyPanel"));
        Play.Do("key Escape", "wait 0.1");
        Assert.False(Play.Shown("MessagingPanel"));
        Play.Do("click Canvas/GameplayPanel/PlayerPanel2/MessageButton");
        Assert.True(Play.Shown("SmileyPanel") && !Play.Shown("MessagingPanel"));
        Play.Do("key Escape", "wait 0.1");
        Assert.False(Play.Shown("SmileyPanel"));

        // Messages/1/0 is row 1, column 0; sending it closes the panel and shows it in our popup.
        Play.Do("click Canvas/GameplayPanel/PlayerPanel1/MessageButton", "click Canvas/GameplayPanel/MessagingPanel/Messages/1/0");
        Assert.True(Play.Shown("PopupText1") && !Play.Shown("MessagingPanel"));
        Assert.Equal("Grr!", Text("Canvas/GameplayPanel/PopupText1"));
        Assert.Contains("MasterAudio: play AngerM", Log());
        string show = Tell("wait 0.5");
        // Bob shows our message in his second player's popup.
        Assert.Contains("PopupText2 (Gameplay)", show);
        Assert.Contains("Canvas/GameplayPanel/PopupText2 = Grr!", show);
        Until(() => OtherLog().Contains("MasterAudio: play AngerM"), 5, "the message's sound");

        // Emoji 3 to Bob: on his side it flies from our panel (1) to his (0).
        Play.Do("click Canvas/GameplayPanel/PlayerPanel2/MessageButton", "click Canvas/GameplayPanel/SmileyPanel/Smileys/0/3");
        Assert.False(Play.Shown("SmileyPanel"));
        Until(() => OtherLog().Contains("MasterAudio: play Cry"), 5, "the emoji");
        // On Bob's side the emoji flies from panel 1, ours, to panel 0, his.
        Assert.Contains("Initial Panel Position: 1\n Final Panel Position: 0\n Emoji Index: 3", OtherLog());
    }

    [Fact]
    public void CraftedTurnsAreIgnoredAndLeavingTellsTheOpponent()
    {
        SignIn();
        Peer rex = Peer("Rex", true);
        Play.Do(Search("OnlineButton"));
        Peer rt = Join(rex);

        // Rex (peer 1) has turn 0: cells off the grid do nothing, his turn 0 counts.
        Turns(rt, 0, 10, 0, 0, 0, -1, 0, 0, 0);
        Until(() => Play.Cell(0, 0) != ".", 5, "Rex's turn");
        // Each off-grid cell logs one ignored turn, giving two.
        Assert.Equal(2, Count(Log(), "Turn Ignored, Cell Out Of Grid"));
        // His turn 2 comes early and waits for our turn 1. His turn 0 again then plays the waiting
        // turn's cell, not its own (checked last, so that the leave runs too).
        Turns(rt, 2, 3, 3);
        Until(() => Count(Log(), "Turn ID Recieved") == 2, 5, "the early turn");
        // Our click is turn 1, after which the waiting turn 2 can be played.
        Play.Do("click Canvas/GameplayPanel/Board/9/0");
        // This is turn 0 again, at 9,5; per the comment above, it plays the waiting turn's cell,
        // not its own.
        Turns(rt, 0, 9, 5);
        Until(() => Count(Log(), "Turn ID Recieved") == 3, 5, "the repeated turn");
        // Both cells are read now, before leaving, because the board is gone once the menu loads.
        string repeated = Play.Cell(9, 5), waited = Play.Cell(3, 3);

        Play.Do("click Canvas/GameplayPanel/ExitButton", "click Canvas/PlayerInfoMenu/MainButton", "wait 0.5");
        Assert.Equal("MainMenu", EngineHost.CurrentScene);
        Until(() => rt.Got(".RTPeerDisconnect") != null, 5, "Rex told of our leave");
        // The repeated turn's own cell, 9,5, stays empty, while 3,3 holds an atom.
        Assert.Equal(".", repeated);
        Assert.NotEqual(".", waited);
    }

    [Fact]
    public void FinishedMatchIsLeftBeforeTheNextOne()
    {
        SignIn();
        // We search first, so we are peer 1 and move first; Rex is peer 2. Our chain takes his last cell.
        Play.Do(Search("OnlineButton"));
        // The wait until our request is logged makes us the first searcher and so peer 1.
        Until(() => Count(Log(), ".MatchmakingRequest") == 1, 5, "our search");
        Peer rex = Join(Peer("Rex", true));
        // We play turns 0, 2 and 4 (0/0 twice, then 0/1) and Rex plays 1, 3 and 5, all at 1,1.
        for (int turn = 0; turn < 6; turn += 2)
        {
            Play.Do("click Canvas/GameplayPanel/Board/" + (turn < 4 ? "0/0" : "0/1"), "wait 1");
            Turns(rex, turn + 1, 1, 1);
            // After Rex's turn t his cell's count starts with t/2+1: 1, then 2, then 3.
            Until(() => Play.Cell(1, 1).StartsWith((turn / 2 + 1).ToString()), 5, "Rex's turn " + (turn + 1));
        }
        // This click sets off the chain that takes Rex's last cell; the 4 s wait lets it finish
        // before the result is checked.
        Play.Do("click Canvas/GameplayPanel/Board/0/1", "wait 4");
        Assert.Equal("Ann Wins!", Text("Canvas/GameOverPanel/TitlePanel/Title"));
        Play.Do("click Canvas/GameOverPanel/ContinueButton", "wait 1");

        // Kofi is peer 2 of the next match: Rex leaving the finished one does not touch him.
        Play.Do(Search("OnlineButton"));
        Until(() => Count(Log(), ".MatchmakingRequest") == 3, 5, "our second search");
        Join(Peer("Kofi", true));
        Until(() => rex.Got(".RTPeerDisconnect") != null, 5, "the finished match left");
        // Closing Rex's socket makes the server log his leave as peer 2, the same number Kofi has
        // in the new match.
        rex.Dispose();
        Until(() => Log().Contains("RT leave peer 2"), 5, "Rex's leave");
        Stopwatch pause = Stopwatch.StartNew();
        Until(() => pause.ElapsedMilliseconds > 500, 5, "a pause");
        // Kofi must still be active and no leave dialog shown, so Rex's leave did not touch the
        // new match.
        Assert.True(Assets.gameDetails.playerDetails.Single(p => p.playerName == "Kofi").IsActive && !Play.Shown("PlayerInfoMenu"));
    }

    [Fact]
    public void SearchTimeoutGroupsAndAbsentOpponent()
    {
        SignIn();
        // A 2 s search timer makes the timeout quick.
        Host.FindComponent<OnlineMultiplayerManager>().timmerWaitSeconds = 2;
        // Waiting 2.1 s passes the timer, so the search reports not found and returns to the main
        // menu.
        Play.Do(Search("OnlineButton", "wait 2.1"));
        Assert.Contains("Analytics: SearchNotFound", Log());
        Assert.True(Play.Shown("MainMenu") && !Play.Shown("LobbyMenu"));
        Until(() => Log().Contains("action=cancel"), 5, "the cancel");

        // Dee searches at random: not matched with our timed-out search, nor with our room.
        Peer dee = Peer("Dee", true);
        // After 1.5 s of the 2 s countdown we are in its last second when Eve joins.
        Play.Do(Search("FriendsButton", "click Canvas/PlayWithFriendsMenu/HostButton", "click Canvas/HostRoomMenu/StartButton", "wait 1.5"));
        // Eve joins our room in the countdown's last second: the countdown must not end that match.
        Peer("Eve", true, Code());
        // Eve gives our room code, so her search matches our room.
        Until(() => Log().Contains("Analytics: SearchFound"), 5, "the match with Eve");
        Assert.Null(dee.Got(".MatchFoundMessage"));
        // Either the game starts or a second not-found shows the countdown ended the match; only
        // the first may happen.
        Until(() => EngineHost.CurrentScene == "Game" || Count(Log(), "Analytics: SearchNotFound") > 1, 10, "the game");
        Assert.Equal(1, Count(Log(), "Analytics: SearchNotFound"));
        Assert.NotNull(GameSparksManager.Instance().GetRTSession());

        // Eve never connects: after 10 s the game gives up.
        Play.Do("wait 10.2");
        Assert.True(Play.Shown("PlayerInfoMenu"));
        Assert.Equal("Opponents Didnt Connect", Text("Canvas/PlayerInfoMenu/Title"));
    }

    // Turn packets from id, row, column triples.
    static void Turns(Peer rt, params int[] turns)
    {
        // Each turn takes three values; for example 2, 3, 3 sends turn 2 at row 3, column 3.
        for (int i = 0; i < turns.Length; i += 3)
        {
            // The turn id goes in data key "8", the row in "6" and the column in "7", sent with
            // opCode 3.
            rt.Send(".RTSend", "opCode", 3, "data", new JObject { { "8", turns[i] }, { "6", turns[i + 1] }, { "7", turns[i + 2] } });
        }
    }
}

// A client speaking the server's protocol; it keeps what it receives.
class Peer : IDisposable
{
    readonly TcpClient client = new TcpClient();
    readonly StreamWriter writer;
    readonly List<JObject> got = new List<JObject>();
    int requests;

    public Peer(int port)
    {
        client.Connect("127.0.0.1", port);
        // AutoFlush sends each message as soon as it is written, and the "\n" line end separates
        // messages.
        writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
        StreamReader reader = new StreamReader(client.GetStream());
        // The reader task parses one JSON message per line and stops when the stream ends and
        // ReadLine returns null.
        Task.Run(() =>
        {
            for (string line; (line = reader.ReadLine()) != null;)
            {
                // The list is shared with Got on the test thread, so both take the same lock.
                lock (got)
                {
                    got.Add(JObject.Parse(line));
                }
            }
        });
    }

    // A message with "name", value pairs; a request gets the next requestId.
    public void Send(string kind, params object[] fields)
    {
        JObject message = new JObject { { "@class", kind } };
        if (kind.EndsWith("Request"))
        {
            // The counter is incremented first, so a peer's first request gets "1", the next "2",
            // and so on.
            message["requestId"] = (++requests).ToString();
        }
        for (int i = 0; i < fields.Length; i += 2)
        {
            // A null value, such as a search's matchGroup when no code is given, is stored as JSON
            // null.
            message[(string)fields[i]] = fields[i + 1] == null ? null : JToken.FromObject(fields[i + 1]);
        }
        // Unindented output keeps the whole message on one line.
        writer.WriteLine(message.ToString(Newtonsoft.Json.Formatting.None));
    }

    // The first message received of that "@class", or the answer with that "requestId".
    public JObject Got(string kindOrId)
    {
        lock (got)
        {
            // When several messages match, the earliest received is returned.
            return got.FirstOrDefault(m => (string)m["@class"] == kindOrId || (string)m["requestId"] == kindOrId);
        }
    }

    public void Dispose()
    {
        // Closing the client ends the reader task's stream and lets the server see the peer leave.
        client.Close();
    }
}
