// The host's part, standing in for the Unity player's assets: the ScriptableObjects filled from
// src/Data/*.json, blank art, the prefabs, and small builders the scenes share.
using System;
using System.IO;
using DoozyUI;
using Newtonsoft.Json.Linq;
using NuclearReaction;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds, once per process, the shared data assets, blank sprites and prefabs that every scene
/// wires into its components, and supplies the small object builders the scenes use. Make sets a
/// flag and hands MakeAll to EngineHost.Build. MakeAll runs in a fixed order: the JSON-backed
/// ScriptableObjects first, then the atoms with their atom and blast prefabs, then the references
/// and sprites JSON cannot hold, and last the cell, message and avatar prefabs, which copy
/// references to the assets loaded before them. The public static fields are the shared state; they
/// stay null until Make has run, so a scene builder must not read them earlier. Every builder goes
/// through Child, so each object is parented without moving, and Element decides whether it starts
/// active.
/// </summary>
public static class Assets
{
    /// <summary>
    /// gameDetails is the one match-details asset that every board template and gameplay panel
    /// points at. tutorialGameDetails is a separate instance loaded from the same file, so setting
    /// its players leaves gameDetails untouched.
    /// </summary>
    public static GameDetails gameDetails, tutorialGameDetails;
    public static CellDetails cellDetails;
    /// <summary>
    /// There is one entry per element of the atoms array in Atoms.json, in file order. Entry i owns
    /// the prefabs Atom(i+1) and Blast(i+1), and the same array is handed to cellDetails.
    /// </summary>
    public static AtomDetails[] atomDetails;
    public static TextEffectDetails textEffectDetails;
    public static MessagingDetails messagingDetails;
    public static FlagDetails flagDetails;
    public static BoardTemplates boardTemplates;
    public static AvatarDetails avatarDetails;
    public static PlayerDetails playerDetails;
    public static ColorDetails colorDetails;

    /// <summary>
    /// The Make*Prefabs methods fill these at the end of MakeAll; they are null until Make has run.
    /// </summary>
    public static GameObject cellPrefab, cellRowPrefab;
    public static GameObject messageHolderPrefab, blankMessageHolderPrefab, messageRowPrefab;
    public static GameObject smileyHolderPrefab, blankSmileyHolderPrefab, smileyRowPrefab;
    public static GameObject avatarHolderPrefab, avatarRowPrefab;

    /// <summary>
    /// The order fixes each entry's index in messagingDetails.emoticonObjects, so index 1 is always
    /// the Smile entry.
    /// </summary>
    static readonly string[] emoticonNames = { "Angry", "Smile", "Cool", "Cry", "Disappointed", "Drool", "Happy", "Kiss", "Sad", "Shocked", "Sick", "Silly" };
    /// <summary>
    /// Nothing here ever clears this flag, so a second Boot reuses the assets built the first time.
    /// </summary>
    static bool made;

    // Once per process: every scene shares these, as a Unity player shares its asset files.
    public static void Make()
    {
        // A repeat call returns at once, before EngineHost.Build, so the JSON is read and the
        // prefabs are made only on the first call.
        if (made)
        {
            return;
        }
        // The flag is set before the build starts, so even a call made during the build returns.
        made = true;
        EngineHost.Build(MakeAll);
    }

    static void MakeAll()
    {
        // The plain detail assets are loaded first because the atom, cell, message and panel
        // builders below copy references to them.
        gameDetails = Load<GameDetails>("GameDetails.json");
        cellDetails = Load<CellDetails>("CellDetails.json");
        textEffectDetails = Load<TextEffectDetails>("TextEffectDetails.json");
        messagingDetails = Load<MessagingDetails>("MessagingDetails.json");
        flagDetails = Load<FlagDetails>("FlagDetails.json");
        boardTemplates = Load<BoardTemplates>("BoardTemplates.json");
        // These three have no data file: Load returns a blank instance named after its type, which
        // the loops below and the scenes then fill.
        avatarDetails = Load<AvatarDetails>(null);
        playerDetails = Load<PlayerDetails>(null);
        colorDetails = Load<ColorDetails>(null);

        // Atoms.json holds an object whose atoms property is an array. Each element is turned back
        // into text so JsonUtility can overwrite one AtomDetails instance at a time.
        JArray atoms = (JArray)JObject.Parse(File.ReadAllText(DataPath("Atoms.json")))["atoms"];
        atomDetails = new AtomDetails[atoms.Count];
        for (int i = 0; i < atoms.Count; i++)
        {
            atomDetails[i] = ScriptableObject.CreateInstance<AtomDetails>();
            JsonUtility.FromJsonOverwrite(atoms[i].ToString(), atomDetails[i]);
            // The asset takes its atomName from the data as its name. Its prefabs are numbered
            // from one, so entry 0 gets Atom1 and Blast1.
            atomDetails[i].name = atomDetails[i].atomName;
            // Both prefabs are built after FromJsonOverwrite, because AtomPrefab hands the filled
            // details to the atom's controller.
            atomDetails[i].atomPrefab = AtomPrefab("Atom" + (i + 1), atomDetails[i], false);
            atomDetails[i].blastPrefab = AtomPrefab("Blast" + (i + 1), atomDetails[i], true);
        }
        // This is set only after the loop, once every entry has both prefabs.
        cellDetails.atomDetails = atomDetails;

        // What the JSON cannot hold: references to other assets and art.
        for (int i = 0; i < boardTemplates.boardDetails.Length; i++)
        {
            // Every board template shares the one gameDetails asset, not a copy of it.
            boardTemplates.boardDetails[i].gameDetails = gameDetails;
        }
        // The tutorial's own match details hold the presets' players, whom its banners name.
        tutorialGameDetails = Load<GameDetails>("GameDetails.json");
        // This needs at least one board template. The tutorial takes the first preset's player
        // list: the same list object the template holds.
        tutorialGameDetails.playerDetails = boardTemplates.boardDetails[0].playerDetails;
        foreach (FlagClass flag in flagDetails.flags)
        {
            // Each flag gets a blank sprite that carries its flagName.
            flag.flagSprite = new Sprite { name = flag.flagName };
        }
        // These are ten blank avatar sprites, named Avatar0 to Avatar9. avatarDetails has no data
        // file, so this is all that avatarSprite holds.
        avatarDetails.avatarSprite = new Sprite[10];
        for (int i = 0; i < avatarDetails.avatarSprite.Length; i++)
        {
            avatarDetails.avatarSprite[i] = new Sprite { name = "Avatar" + i };
        }
        messagingDetails.emoticonObjects = new EmoticonClass[emoticonNames.Length];
        for (int i = 0; i < emoticonNames.Length; i++)
        {
            // Each emoticon is a UI object whose Image carries a blank sprite named after it. The
            // entry keeps that same sprite as emoticonImage and the prefab made from the object as
            // emoticonGameObject.
            GameObject emoji = new GameObject(emoticonNames[i], typeof(RectTransform), typeof(Image));
            emoji.GetComponent<Image>().sprite = new Sprite { name = emoticonNames[i] };
            messagingDetails.emoticonObjects[i] = new EmoticonClass { emoticonImage = emoji.GetComponent<Image>().sprite, emoticonGameObject = EngineHost.MakePrefab(emoji) };
        }

        // The prefabs come last because the cell prefab copies cellDetails, which by now holds the
        // atom array.
        MakeCellPrefabs();
        MakeMessagePrefabs();
        MakeAvatarPrefabs();
    }

    static string DataPath(string file)
    {
        // Data files are read from a Data folder under the application's base directory, not the
        // working directory, so the host finds them wherever it is started from.
        return Path.Combine(AppContext.BaseDirectory, "Data", file);
    }

    static T Load<T>(string file) where T : ScriptableObject
    {
        // Every asset is a fresh instance named after its type. FromJsonOverwrite sets only the
        // fields the JSON names, so the rest keep the type's own defaults.
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = typeof(T).Name;
        if (file != null)
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(DataPath(file)), asset);
        }
        return asset;
    }

    // An atom: NRAtomController, a TrailRenderer and one child particle system (one particleColor
    // entry per player colour in the data). A blast has its particle system on the root, whose
    // duration the cell waits for before switching it off.
    static GameObject AtomPrefab(string name, AtomDetails details, bool blast)
    {
        // The controller is added along with the object so its atomDetails can be set before the
        // object becomes a prefab.
        GameObject root = new GameObject(name, typeof(NRAtomController));
        root.GetComponent<NRAtomController>().atomDetails = details;
        if (blast)
        {
            // MainModule is a handle onto the particle system, so setting duration through this
            // local copy changes the component itself.
            ParticleSystem.MainModule main = root.AddComponent<ParticleSystem>().main;
            main.duration = 0.5f;
        }
        else
        {
            // The atom's trail starts switched off, and its particles live on a Particles child
            // rather than on the root.
            root.AddComponent<TrailRenderer>().enabled = false;
            Child(root.transform, "Particles", typeof(ParticleSystem));
        }
        return EngineHost.MakePrefab(root);
    }

    static void MakeCellPrefabs()
    {
        // One object carries the cell's background Image, its Button and its NRCellController. The
        // controller's fields are filled before the prefab is made, so every clone starts with
        // them.
        GameObject cell = new GameObject("Cell", typeof(RectTransform), typeof(Image), typeof(Button), typeof(NRCellController));
        NRCellController controller = cell.GetComponent<NRCellController>();
        // The background array holds only the cell's own Image.
        controller.gridBackground = new[] { cell.GetComponent<Image>() };
        controller.atomHolder = Child(cell.transform, "AtomHolder").transform;
        controller.cellDetails = cellDetails;
        // The cell's count text starts at 0.
        controller.cellText = Text(cell.transform, "Text", "0");
        cellPrefab = EngineHost.MakePrefab(cell);
        // A row is a bare RectTransform with no script.
        cellRowPrefab = EngineHost.MakePrefab(new GameObject("Row", typeof(RectTransform)));
    }

    static void MakeMessagePrefabs()
    {
        // A message holder carries its own Image, UIButton and MessagePanelManager. messageButton
        // is that same UIButton, so the holder itself is the tap target.
        GameObject holder = new GameObject("MessageHolder", typeof(RectTransform), typeof(Image), typeof(UIButton), typeof(MessagePanelManager));
        MessagePanelManager message = holder.GetComponent<MessagePanelManager>();
        message.messageText = Text(holder.transform, "Text", "");
        message.messageButton = holder.GetComponent<UIButton>();
        messageHolderPrefab = EngineHost.MakePrefab(holder);
        // The blank holder and the row are bare RectTransforms with no script.
        blankMessageHolderPrefab = EngineHost.MakePrefab(new GameObject("BlankMessageHolder", typeof(RectTransform)));
        messageRowPrefab = EngineHost.MakePrefab(new GameObject("MessageRow", typeof(RectTransform)));

        // The smiley holder mirrors the message holder: simleyImage is the holder's own Image and
        // simleyButton is its own UIButton.
        GameObject smiley = new GameObject("SmileyHolder", typeof(RectTransform), typeof(Image), typeof(UIButton), typeof(SmielyPanelManager));
        SmielyPanelManager panel = smiley.GetComponent<SmielyPanelManager>();
        panel.simleyImage = smiley.GetComponent<Image>();
        panel.simleyButton = smiley.GetComponent<UIButton>();
        smileyHolderPrefab = EngineHost.MakePrefab(smiley);
        blankSmileyHolderPrefab = EngineHost.MakePrefab(new GameObject("BlankSmileyHolder", typeof(RectTransform)));
        smileyRowPrefab = EngineHost.MakePrefab(new GameObject("SmileyRow", typeof(RectTransform)));
    }

    // The profile's avatar grid: a holder whose button calls its AvatarUpdater (the listener
    // follows the clone, as a wired button does in a prefab).
    static void MakeAvatarPrefabs()
    {
        GameObject holder = new GameObject("AvatarHolder", typeof(RectTransform), typeof(Image), typeof(Button), typeof(AvatarUpdater));
        AvatarUpdater updater = holder.GetComponent<AvatarUpdater>();
        updater.avatarImage = holder.GetComponent<Image>();
        // The listener is added before MakePrefab, so the object the prefab is made from already
        // has it.
        holder.GetComponent<Button>().onClick.AddListener(updater.ChangeAvatar);
        avatarHolderPrefab = EngineHost.MakePrefab(holder);
        avatarRowPrefab = EngineHost.MakePrefab(new GameObject("AvatarRow", typeof(RectTransform)));
    }

    // Shared builders. Objects made inside a scene builder get their messages after it returns.

    public static GameObject Child(Transform parent, string name, params Type[] components)
    {
        // The object is created with the given components and parented with worldPositionStays
        // false, so it keeps its local position, rotation and scale under the parent.
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text)
    {
        // A RectTransform is always added alongside the TextMeshProUGUI, and the text is set once
        // the component exists.
        TextMeshProUGUI t = Child(parent, name, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // A DoozyUI element; one that starts hidden is an inactive GameObject.
    public static GameObject Element(Transform parent, string name, string category, bool shown, params Type[] components)
    {
        // The UIElement is added after the given components, named after the object and given its
        // category. The active state is set last, so an element made hidden is inactive from the
        // moment it is returned.
        GameObject go = Child(parent, name, components);
        UIElement element = go.AddComponent<UIElement>();
        element.elementName = name;
        element.elementCategory = category;
        go.SetActive(shown);
        return go;
    }

    public static UIButton NewUIButton(Transform parent, string name, UnityAction onClick)
    {
        // A null onClick leaves the UIButton without a listener, for callers that wire it later or
        // only hand it to a script.
        UIButton button = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(UIButton)).GetComponent<UIButton>();
        if (onClick != null)
        {
            button.OnClick.AddListener(onClick);
        }
        return button;
    }

    public static Button NewButton(Transform parent, string name, UnityAction onClick)
    {
        // This matches NewUIButton but uses a plain Button. Host's click command invokes this
        // onClick and refuses the tap while interactable is false.
        Button button = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    // A GameplayPlayerPanelManager panel (Game and Tutorial): UIElement PlayerPanelN (Gameplay),
    // hidden until the controller shows it.
    public static GameplayPlayerPanelManager PlayerPanel(Transform parent, int number)
    {
        // The panel is made hidden. Its gameDetails is always the shared match details, not the
        // tutorial's.
        GameObject go = Element(parent, "PlayerPanel" + number, "Gameplay", false, typeof(RectTransform), typeof(Image), typeof(GameplayPlayerPanelManager));
        GameplayPlayerPanelManager panel = go.GetComponent<GameplayPlayerPanelManager>();
        panel.gameDetails = gameDetails;
        panel.onlyPlayerNameText = Text(go.transform, "OnlyPlayerName", "");
        panel.playerImageHolder = Child(go.transform, "PlayerImageHolder", typeof(RectTransform));
        // The name, picture and flag sit under PlayerImageHolder, while OnlyPlayerName sits
        // directly on the panel.
        panel.playerNameText = Text(panel.playerImageHolder.transform, "PlayerName", "");
        panel.playerImage = Child(panel.playerImageHolder.transform, "PlayerImage", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        panel.playerFlag = Child(panel.playerImageHolder.transform, "PlayerFlag", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // The message button gets no listener here, and messageImage is the button's own Image.
        panel.messagingButton = NewUIButton(go.transform, "MessageButton", null);
        panel.messageImage = panel.messagingButton.GetComponent<Image>();
        panel.timeBar = Child(go.transform, "TimeBar", typeof(RectTransform), typeof(EnergyBar)).GetComponent<EnergyBar>();
        // The time bar's maximum is fixed at 500.
        panel.timeBar.valueMax = 500;
        return panel;
    }

    // The UIElement GameBoard (Gameplay), hidden until the controller shows it, and the Board the rows
    // of cells go into. The Board stays active: a cell must wake when it is made (its Awake finds the
    // controller before SetCell), as in the game, where a hidden element's object stays active.
    public static Transform GameBoard(Transform parent)
    {
        // The element object is not returned. Board is its sibling under parent, not its child, so
        // hiding GameBoard never deactivates the cells.
        Element(parent, "GameBoard", "Gameplay", false, typeof(RectTransform));
        return Child(parent, "Board", typeof(RectTransform)).transform;
    }

    // The streak banner: TextEffectPanelHolder holding the UIElement TextEffectPanel (Gameplay).
    public static TextEffectManager TextEffects(GameObject managerObject, Transform parent)
    {
        // The manager goes on whatever object the caller passes, while the holder and its hidden
        // panel are built under parent.
        TextEffectManager manager = managerObject.AddComponent<TextEffectManager>();
        manager.textEffectDetails = textEffectDetails;
        manager.TextEffectPanelHolder = Child(parent, "TextEffectHolder", typeof(RectTransform));
        GameObject panel = Element(manager.TextEffectPanelHolder.transform, "TextEffectPanel", "Gameplay", false, typeof(RectTransform), typeof(Image));
        manager.panelImage = panel.GetComponent<Image>();
        manager.topText = Text(panel.transform, "TopText", "");
        manager.bottomText = Text(panel.transform, "BottomText", "");
        // BackgroundGlow is a particle system on its own child of the panel, so it hides along
        // with the panel.
        manager.backgroundGlow = Child(panel.transform, "BackgroundGlow", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        return manager;
    }
}
