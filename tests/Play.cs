using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

// Starts the game as the host program does, each time with a prefs file of its own, keeps the
// player log and runs the host's commands.
static class Play
{
    public static StringWriter Log;

    public static string NewPrefsFile()
    {
        return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");
    }

    public static void Start(string prefsFile = null)
    {
        Log = new StringWriter();
        Console.SetError(Log);
        Host.Boot(prefsFile ?? NewPrefsFile());
        Host.Wait(0.2f);
        // Analytics events are sent once the Firebase check, which ends off the main thread, has passed.
        FieldInfo ready = typeof(AnalyticsManager).GetField("firebaseReady", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.True(SpinWait.SpinUntil(() => (bool)ready.GetValue(AnalyticsManager.Instance()), 5000), "Firebase not ready");
    }

    // Runs commands as a player types them; a command that fails fails the test.
    public static string Do(params string[] lines)
    {
        string output = "";
        foreach (string line in lines)
        {
            output = Host.Execute(line);
            Assert.False(output.StartsWith("error:"), line + " -> " + output);
        }
        return output;
    }

    // A cell of the shown board: its atoms and the owner's colour letter ("2R"), "." when empty.
    public static string Cell(int row, int column)
    {
        string[] lines = Host.Show().Split('\n');
        int board = Array.FindIndex(lines, l => l.StartsWith("board"));
        Assert.True(board >= 0, "no board shown");
        return lines[board + 1 + row].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[column];
    }

    public static bool Shown(string element)
    {
        string shown = Host.Show().Split('\n').First(l => l.StartsWith("shown:"));
        return shown.Contains(" " + element + " (");
    }
}
