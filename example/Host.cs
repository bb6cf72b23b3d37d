// The host's part, standing in for the Unity player's input and screen: boots the game and runs the
// commands a player types (call, click, set, key, wait, load, show, quit); tests use it directly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DoozyUI;
using NuclearReaction;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boots the game and runs one command line at a time against it, printing text instead of drawing.
/// Execute splits a line into words, dispatches on the first and returns any failure as an error
/// line. click, set and call resolve their targets with Find, whose slash paths accept names or
/// child indexes, and call invokes a named method by reflection, converting each word to its
/// parameter type. Show walks the active objects to report the scene, the shown UI elements, every
/// text and, during a match or tutorial, the board, writing paths in the same form Find reads back.
/// Time moves only through Frames and Wait, one EngineHost.Step per frame, so effects that need
/// frames appear only after a wait.
/// </summary>
public static class Host
{
    /// <summary>
    /// One frame is 0.02 seconds, which makes 50 frames per second; Wait converts seconds to frames
    /// with this.
    /// </summary>
    public const float FrameTime = 0.02f;

    // Set by the quit command (Application.Quit sets EngineHost.QuitRequested).
    public static bool QuitCommanded { get; private set; }

    // Registers the scenes and makes the assets (once per process), clears the engine, reads the
    // prefs file (null: none) and loads the first scene.
    public static void Boot(string prefsPath)
    {
        // Scenes are registered and assets made before the engine is reset. Assets.Make does work
        // only on the first Boot, so later Boots keep the same assets and only clear the engine
        // and the quit request.
        Scenes.Register();
        Assets.Make();
        EngineHost.Reset();
        QuitCommanded = false;
        // The prefs path is set before Splash loads, so the first scene already reads prefs from
        // that file.
        EngineHost.PrefsPath = prefsPath;
        EngineHost.LoadScene("Splash");
    }

    public static void Frames(int n)
    {
        // The loop stops early once the engine reports a quit request, so no frame is stepped
        // after Application.Quit.
        for (int i = 0; i < n && !EngineHost.QuitRequested; i++)
        {
            EngineHost.Step();
        }
    }

    public static void Wait(float seconds)
    {
        Frames(FramesFor(seconds));
    }

    public static int FramesFor(float seconds)
    {
        // This rounds to the nearest whole frame: wait 0.5 gives 25 frames and wait 1 gives 50.
        return (int)Math.Round(seconds / FrameTime);
    }

    // Runs one command line and returns what it prints ("" for none; "error: ..." when it fails).
    public static string Execute(string line)
    {
        // Empty lines, and lines whose first word starts with #, are comments and print nothing.
        List<string> words = Split(line);
        if (words.Count == 0 || words[0].StartsWith("#"))
        {
            return "";
        }
        // Every failure inside a command becomes an error line instead of escaping to the caller,
        // including a missing word, such as set with no path.
        try
        {
            switch (words[0])
            {
                case "call":
                    return Call(words);
                case "click":
                    // Everything after click is rejoined with single spaces into one path, so a
                    // path containing spaces works even unquoted.
                    Click(Find(string.Join(" ", words.Skip(1))));
                    return "";
                case "set":
                    // The path is the second word, and the value is all the rest rejoined, so a
                    // typed name may contain spaces.
                    Set(Find(words[1]), string.Join(" ", words.Skip(2)));
                    return "";
                case "key":
                    // key takes a KeyCode name in any letter case and releases that key through
                    // the engine.
                    EngineHost.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    return "";
                case "wait":
                    // This parses with the invariant culture, so 0.5 means half a second in every
                    // locale.
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "load":
                    EngineHost.LoadScene(words[1]);
                    return "";
                case "show":
                    return Show();
                case "quit":
                    // quit only records the request in QuitCommanded and leaves the engine
                    // running.
                    QuitCommanded = true;
                    return "";
                default:
                    return "error: unknown command '" + words[0] + "'";
            }
        }
        catch (Exception ex)
        {
            // Methods run by call fail through reflection wrapped in TargetInvocationException.
            // The loop unwraps to the innermost cause so the line shows the method's own message.
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return "error: " + ex.Message;
        }
    }

    // Words split at spaces; "double quotes" keep spaces (and "" is an empty word).
    static List<string> Split(string line)
    {
        // word stays null between words, so runs of spaces add nothing. An opening quote creates
        // an empty builder, which is how "" yields an empty word.
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        foreach (char ch in line.Trim())
        {
            if (ch == '"')
            {
                // A quote only toggles the mode and is never kept. A quote can open mid-word, so
                // a"b c" is the single word ab c.
                quoted = !quoted;
                word = word ?? new StringBuilder();
            }
            else if (ch == ' ' && !quoted)
            {
                if (word != null)
                {
                    words.Add(word.ToString());
                    word = null;
                }
            }
            else
            {
                word = (word ?? new StringBuilder()).Append(ch);
            }
        }
        // An unclosed quote runs to the end of the line, and the last word is still added.
        if (word != null)
        {
            words.Add(word.ToString());
        }
        return words;
    }

    // call <Component>[@path] <Method> [args]: what a wired button or event does.
    static string Call(List<string> words)
    {
        // The split happens at the first @ only, so the path part may itself contain @.
        string[] target = words[1].Split(new[] { '@' }, 2);
        Component component = FindComponent(target[0], target.Length > 1 ? target[1] : null);
        // Arguments start at the fourth word, because words[1] is the target and words[2] is the
        // method name.
        List<string> args = words.Skip(3).ToList();
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        Exception failure = null;
        // Every method with that name is tried in reflection order, public or not, instance or
        // static, until one has the right argument count and its arguments convert. Overloads are
        // therefore chosen by count and convertibility.
        foreach (MethodInfo method in component.GetType().GetMethods(all).Where(m => m.Name == words[2]))
        {
            ParameterInfo[] ps = method.GetParameters();
            List<string> given = args;
            // Extra words go to a last string parameter, so a name may hold spaces.
            if (ps.Length > 0 && ps.Length < args.Count && ps[ps.Length - 1].ParameterType == typeof(string))
            {
                given = args.Take(ps.Length - 1).Concat(new[] { string.Join(" ", args.Skip(ps.Length - 1)) }).ToList();
            }
            // A method that needs a different number of arguments is skipped.
            if (ps.Length != given.Count)
            {
                continue;
            }
            object[] values;
            try
            {
                values = ps.Select((p, i) => Convert(given[i], p.ParameterType)).ToArray();
            }
            catch (Exception ex)
            {
                // A conversion failure is remembered rather than thrown, so a later overload can
                // still match; it is rethrown only if none does.
                failure = ex;
                continue;
            }
            object result = method.Invoke(method.IsStatic ? null : component, values);
            // A coroutine method only returns an enumerator without running. It is started on the
            // component so it runs over later frames, and nothing is printed.
            if (result is IEnumerator routine && component is MonoBehaviour behaviour)
            {
                behaviour.StartCoroutine(routine);
                return "";
            }
            // Void methods and null results print nothing; anything else prints its ToString.
            return method.ReturnType == typeof(void) || result == null ? "" : result.ToString();
        }
        if (failure != null)
        {
            throw failure;
        }
        throw new Exception(component.GetType().Name + " has no method " + words[2] + " taking " + args.Count + " argument(s)");
    }

    static object Convert(string text, Type type)
    {
        // Conversion order: strings pass as they are, enums by name in any case, GameObjects and
        // components by Find path, and everything else through ChangeType with the invariant
        // culture.
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        if (type == typeof(GameObject))
        {
            return Find(text);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A component argument must sit on the object at the path itself, not on one of its
            // children.
            return GetComponent(Find(text), type) ?? throw new Exception(text + " has no " + type.Name);
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static Component GetComponent(GameObject go, Type type)
    {
        // Only components on go itself pass the filter, and go is searched even when inactive.
        return go.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.gameObject == go && type.IsInstanceOfType(c));
    }

    // The first component of that type name on an active object (on the object at path, if given).
    public static Component FindComponent(string typeName, string path)
    {
        // With no path, every root and all its descendants are searched; with a path, only the
        // object there is searched.
        IEnumerable<GameObject> objects = path == null ? EngineHost.Roots : new[] { Find(path) };
        foreach (GameObject root in objects)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                // Either the short or the full type name matches. With a path, components on the
                // object's children are skipped. The object must be active in the hierarchy either
                // way.
                if (c.gameObject.activeInHierarchy && (c.GetType().Name == typeName || c.GetType().FullName == typeName) && (path == null || c.gameObject == root))
                {
                    return c;
                }
            }
        }
        throw new Exception("no active " + typeName + (path == null ? "" : " at " + path));
    }

    public static T FindComponent<T>() where T : Component
    {
        // Unlike the named lookup, this returns null when no active match exists, and it also
        // matches subclasses of T.
        foreach (GameObject root in EngineHost.Roots)
        {
            foreach (T c in root.GetComponentsInChildren<T>(true))
            {
                if (c.gameObject.activeInHierarchy)
                {
                    return c;
                }
            }
        }
        return null;
    }

    // Names joined with '/', from a root; a number picks a child by index (cells: Canvas/GameplayPanel/Board/row/column).
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // A root that is itself active wins over an inactive one of the same name; failing that,
        // an inactive root is still used.
        GameObject current = EngineHost.Roots.FirstOrDefault(r => r.name == parts[0] && r.activeSelf) ?? EngineHost.Roots.FirstOrDefault(r => r.name == parts[0]);
        // Children are found whether active or not, and the walk stops at the first part with no
        // match.
        for (int i = 1; i < parts.Length && current != null; i++)
        {
            Transform parent = current.transform;
            GameObject next = null;
            // A child's name is tried before its index, so a child named 2 is chosen over the
            // child at index 2.
            for (int k = 0; k < parent.childCount && next == null; k++)
            {
                if (parent.GetChild(k).gameObject.name == parts[i])
                {
                    next = parent.GetChild(k).gameObject;
                }
            }
            int index;
            // For example, Canvas/GameplayPanel/Board/0/3 takes the first row under Board and the
            // fourth cell in it, provided no child is named 0 or 3.
            if (next == null && int.TryParse(parts[i], out index) && index >= 0 && index < parent.childCount)
            {
                next = parent.GetChild(index).gameObject;
            }
            current = next;
        }
        if (current == null)
        {
            throw new Exception("no object at " + path);
        }
        return current;
    }

    // A tap: a Button's onClick or a UIButton's OnClick, on a shown object.
    public static void Click(GameObject go)
    {
        // Only a shown object can be tapped. When an object has both a Button and a UIButton, the
        // Button wins.
        if (!go.activeInHierarchy)
        {
            throw new Exception(go.name + " is not shown");
        }
        Button button = go.GetComponent<Button>();
        UIButton uiButton = go.GetComponent<UIButton>();
        if (button != null)
        {
            // A plain Button refuses taps while not interactable, which is how the online buttons
            // start; a UIButton gets no such check here.
            if (!button.interactable)
            {
                throw new Exception(go.name + " is not interactable");
            }
            button.onClick.Invoke();
        }
        else if (uiButton != null)
        {
            uiButton.OnClick.Invoke();
        }
        else
        {
            throw new Exception(go.name + " has no button");
        }
    }

    // A dropdown's choice (its index) or an input field's text, then its end of edit.
    public static void Set(GameObject go, string value)
    {
        if (!go.activeInHierarchy)
        {
            throw new Exception(go.name + " is not shown");
        }
        TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
        TMP_InputField input = go.GetComponent<TMP_InputField>();
        if (dropdown != null)
        {
            // The value is the option's index, not its caption; Show prints the same index before
            // the caption.
            dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
        }
        else if (input != null)
        {
            input.text = value;
            // Typing is simulated by setting the text and then invoking onEndEdit with the same
            // value, so handlers wired to end of edit run as they would when a player leaves the
            // field.
            input.onEndEdit.Invoke(value);
        }
        else
        {
            throw new Exception(go.name + " has no dropdown or input field");
        }
    }

    // The scene, the shown UI elements, every active text (empty ones left out; input fields and
    // dropdowns as their captions show them) and, on a board, the grid.
    public static string Show()
    {
        StringBuilder text = new StringBuilder();
        List<string> shown = new List<string>();
        List<string> texts = new List<string>();
        // Walk skips inactive objects and everything under them, so only what is shown is listed.
        foreach (GameObject root in EngineHost.Roots)
        {
            Walk(root, root.name, (go, path) =>
            {
                UIElement element = go.GetComponent<UIElement>();
                if (element != null)
                {
                    shown.Add(element.elementName + " (" + element.elementCategory + ")");
                }
                TMP_Text tmp = go.GetComponent<TMP_Text>();
                TextMesh mesh = go.GetComponent<TextMesh>();
                // An enabled TextMeshPro text is taken first, then a TextMesh. A disabled
                // TextMeshPro text with no TextMesh counts as no text.
                string shownText = tmp != null && tmp.enabled ? tmp.text : mesh != null ? mesh.text : null;
                // An input field and a dropdown show their text and chosen option, as their captions do.
                TMP_InputField input = go.GetComponent<TMP_InputField>();
                TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
                if (input != null && input.enabled)
                {
                    shownText = input.text;
                }
                else if (dropdown != null && dropdown.enabled && dropdown.value >= 0 && dropdown.value < dropdown.options.Count)
                {
                    shownText = dropdown.value + ": " + dropdown.options[dropdown.value].text;
                }
                if (!string.IsNullOrEmpty(shownText))
                {
                    // Newlines are escaped so each text stays on one output line.
                    texts.Add(path + " = " + shownText.Replace("\n", "\\n"));
                }
            });
        }
        text.AppendLine("scene: " + EngineHost.CurrentScene);
        text.AppendLine("shown: " + string.Join(", ", shown));
        text.AppendLine("texts:");
        foreach (string t in texts)
        {
            text.AppendLine("  " + t);
        }
        AppendBoard(text);
        // TrimEnd drops the final newline, so the report ends on its last line.
        return text.ToString().TrimEnd();
    }

    // Active objects only; a child sharing its name with a sibling is named by its index.
    static void Walk(GameObject go, string path, Action<GameObject, string> visit)
    {
        // activeSelf is enough here because the recursion already stops at the first inactive
        // ancestor.
        if (!go.activeSelf)
        {
            return;
        }
        visit(go, path);
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject child = t.GetChild(i).gameObject;
            // This counts siblings with the child's name, the child included. A count above 1
            // means a duplicate, which is named by index: two children called Row become Board/0
            // and Board/1, paths Find accepts.
            int same = 0;
            for (int k = 0; k < t.childCount; k++)
            {
                same += t.GetChild(k).gameObject.name == child.name ? 1 : 0;
            }
            Walk(child, path + "/" + (same > 1 ? i.ToString() : child.name), visit);
        }
    }

    // The grid as the controller holds it (its private gridLayout): atoms and the owner's colour
    // letter per cell, '.' for an empty one.
    static void AppendBoard(StringBuilder text)
    {
        NRGameController game = FindComponent<NRGameController>();
        NRGameBoardManager tutorial = FindComponent<NRGameBoardManager>();
        object controller;
        List<GamePlayerDetials> players;
        int currentPlayer;
        string state;
        // The match controller is preferred when both exist. Each counts only once its
        // initializeGameCalled is set; with neither, the board section is left out.
        if (game != null && game.initializeGameCalled)
        {
            controller = game;
            players = game.gameDetails.playerDetails;
            currentPlayer = game.currentPlayer;
            state = game.gameOver ? "game over" : "turn";
        }
        else if (tutorial != null && tutorial.initializeGameCalled)
        {
            controller = tutorial;
            players = tutorial.boardTempDetail.boardDetails[tutorial.PresetNumber].playerDetails;
            currentPlayer = tutorial.currentPlayer;
            state = "preset " + tutorial.PresetNumber + ", turn";
        }
        else
        {
            return;
        }
        // gridLayout is a private two-dimensional array. The private player and currentValue
        // fields of each element give a cell's owner and its atom count.
        Array grid = (Array)controller.GetType().GetField("gridLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
        FieldInfo owner = grid.GetType().GetElementType().GetField("player", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo count = grid.GetType().GetElementType().GetField("currentValue", BindingFlags.Instance | BindingFlags.NonPublic);
        text.AppendLine("board (" + state + ": " + PlayerLabel(players, currentPlayer) + "):");
        for (int row = 0; row < grid.GetLength(0); row++)
        {
            List<string> cells = new List<string>();
            for (int column = 0; column < grid.GetLength(1); column++)
            {
                object cell = grid.GetValue(row, column);
                int player = (int)owner.GetValue(cell);
                // Player 0 means an empty cell, shown as a space and a dot. Otherwise the count
                // comes first, then the colour letter: two atoms of a player whose playerColor is
                // 1 print as 2B.
                cells.Add(player == 0 ? " ." : (int)count.GetValue(cell) + ColourLetter(players, player));
            }
            text.AppendLine("  " + string.Join(" ", cells));
        }
    }

    static string PlayerLabel(List<GamePlayerDetials> players, int id)
    {
        // The label falls back to "player N" when no entry has that id.
        GamePlayerDetials p = players.FirstOrDefault(x => x.playerId == id);
        return p == null ? "player " + id : p.playerName + " " + ColourLetter(players, id);
    }

    static string ColourLetter(List<GamePlayerDetials> players, int id)
    {
        GamePlayerDetials p = players.FirstOrDefault(x => x.playerId == id);
        // playerColor 0 to 3 maps to R, B, G and Y. Any other colour, or an id missing from the
        // list, prints ?.
        return p != null && p.playerColor >= 0 && p.playerColor < 4 ? "RBGY"[p.playerColor].ToString() : "?";
    }
}
