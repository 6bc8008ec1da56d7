// The engine's part: builds the game's scenes in code as the editor held them, runs the frames and
// delivers clicks and typing read from standard input, one command a line, printing what changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Seconds added to engine time per frame; a wait turns its seconds into frames with it, so
    /// wait 0.5 gives 0.5 / (1/60) = 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    private static bool running = true;

    public static void Main()
    {
        // Application.Quit raises quitting, so the quit command ends the loop after its line;
        // closing standard input ends it too, as ReadLine then gives null.
        Application.quitting += () => running = false;
        Start();
        Console.WriteLine("commands: click NAME, type NAME TEXT, select NAME INDEX, call NAME METHOD ARGS..., wait SECONDS, scene NAME|INDEX, look, quit");
        // A look empties the comparison baseline, so this first call prints a line for every
        // object of scene 0.
        Run("look");
        for (string line; running && (line = Console.ReadLine()) != null;)
        {
            Run(line);
        }
    }

    /// <summary>
    /// Registers the scenes by build index, makes the NetworkManager kept across them and opens
    /// scene 0.
    /// </summary>
    public static void Start()
    {
        // Clearing first drops the objects, coroutines and scenes of any earlier Start, so the
        // order below gives build indices 0 to 3: MainMenu 0, RoomCreator 1, Game 2,
        // DropdownSample 3.
        Engine.Reset();
        Engine.AddScene("MainMenu", MainMenu);
        Engine.AddScene("RoomCreator", RoomScreen);
        Engine.AddScene("Game", Game);
        Engine.AddScene("DropdownSample", Dropdowns);
        // Made outside any scene build; the NetworkManager's Awake, run by AddComponent, marks the
        // object as kept, so the scene replacement in the next frame spares it.
        GameObject network = new("NetworkManager");
        network.AddComponent<NetworkManager>();
        network.AddComponent<UnityTransport>();
        // LoadScene only records the pending index; the frame below removes every unkept object,
        // builds scene 0 and calls Start, then Update, on its behaviours.
        SceneManager.LoadScene(0);
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Runs one command, then one frame (or the frames of a wait), and prints what changed.
    /// </summary>
    public static void Run(string line)
    {
        // Runs of spaces collapse, so type joins its text words with single spaces: "type Field a
        // b" sets "a b".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Snapshot of every object line before the command; only lines absent from it are printed
        // afterwards.
        List<string> before = Describe();
        int frames = 1;
        try
        {
            // A blank line has no first word, so null falls to default and is reported as unknown
            // without a frame.
            switch (words.FirstOrDefault())
            {
                case "click":
                    // An unknown name throws ArgumentException and a missing Button gives null,
                    // whose use throws NullReferenceException; both are caught below.
                    Button button = Find(words[1]).GetComponent<Button>();
                    // A button that is not interactable invokes nothing, but the frame still runs.
                    if (button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                    break;
                case "type":
                    // The input field raises onValueChanged only when the text differs, so typing
                    // the current text again calls no listener.
                    Find(words[1]).GetComponent<TMP_InputField>().text = string.Join(' ', words.Skip(2));
                    break;
                case "select":
                    Find(words[1]).GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
                    break;
                case "call":
                    // words[2] is read first, so fewer than three words throws
                    // IndexOutOfRangeException; with exactly three the argument range is empty.
                    Call(Find(words[1]), words[2], words[3..]);
                    break;
                case "wait":
                    // Parsed with the invariant culture, so the decimal point is a dot; the count
                    // is rounded and at least 1, so wait 0 runs one frame and wait 1 runs 60.
                    frames = Math.Max(1, (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime));
                    break;
                case "scene":
                    // A word that parses as an integer is a build index, so "scene 2" loads Game;
                    // any other word is looked up by scene name.
                    if (int.TryParse(words[1], out int index))
                    {
                        SceneManager.LoadScene(index);
                    }
                    else
                    {
                        SceneManager.LoadScene(words[1]);
                    }
                    break;
                case "look":
                    before.Clear();
                    break;
                case "quit":
                    // Quit raises quitting, which stops the read loop; returning here runs no
                    // frame and prints nothing.
                    Application.Quit();
                    return;
                default:
                    Console.WriteLine("unknown command: " + line);
                    return;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException or FormatException or ArgumentException or InvalidOperationException or NullReferenceException)
        {
            // These cover missing words, unparsable numbers, unknown objects, no matching method
            // (First throws InvalidOperationException) and missing components; the command is
            // dropped with no frame run, and any other exception leaves Run.
            Console.WriteLine("cannot run \"" + line + "\": " + e.Message);
            return;
        }
        // Frames run after the command so its effects, a pending scene load, Start and Update
        // calls and due coroutine steps, show in the comparison.
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(FrameTime);
        }
        // Lines compare as whole strings: a changed object prints its new line, a removed object
        // prints nothing, and a new line identical to an old one is not printed.
        foreach (string changed in Describe().Where(l => !before.Contains(l)))
        {
            Console.WriteLine(changed);
        }
    }

    /// <summary>
    /// Matches the object's own name, not its path, taking the first live object so named; objects
    /// taken out as assets are not live, so the joker prefab is never found.
    /// </summary>
    public static GameObject Find(string name) =>
        Engine.Objects.FirstOrDefault(go => go.name == name) ?? throw new ArgumentException("no object named " + name);

    // Calls a public method of a component on the object, converting the words to its parameters.
    private static void Call(GameObject target, string method, string[] args)
    {
        (MonoBehaviour component, MethodInfo info) = target.transform.GetComponentsInChildren<MonoBehaviour>()
            .Where(c => c.gameObject == target)
            .SelectMany(c => c.GetType().GetMethods().Select(m => (c, m)))
            .First(x => x.m.Name == method && x.m.GetParameters().Skip(args.Length).All(p => p.IsOptional) && x.m.GetParameters().Length >= args.Length);
        // The method is the first public one, on the target's own components only, with that name,
        // at least as many parameters as words and all the rest optional. Parameters past the
        // words take their defaults; an enum word is parsed by member name, any other through
        // Convert.ChangeType, so "3" becomes 3 for an int.
        object[] values = info.GetParameters().Select((p, i) => i >= args.Length ? p.DefaultValue
            : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        object result = info.Invoke(component, values);
        // A returned task is replaced by its Result property where its runtime type has one;
        // reading it waits for the task to finish.
        if (result is Task task)
        {
            result = task.GetType().GetProperty("Result")?.GetValue(task);
        }
        if (info.ReturnType != typeof(void))
        {
            // Null and values with a non-Object type code (strings, numbers, enums) print as text;
            // any other value prints its public fields, so a struct with id 3 and cost 5 prints
            // "id=3, cost=5".
            Console.WriteLine(result == null || Type.GetTypeCode(result.GetType()) != TypeCode.Object ? $"{method}: {result}"
                : $"{method}: " + string.Join(", ", result.GetType().GetFields().Select(f => $"{f.Name}={f.GetValue(result)}")));
        }
    }

    // One line an object: its path of names, tag, position, scale and what its components show.
    private static List<string> Describe()
    {
        List<string> lines = new();
        // Only roots start a walk, each recursing through its children, so every object gets one
        // line, depth first under its root.
        foreach (GameObject go in Engine.Objects.Where(go => go.transform.parent == null))
        {
            Describe(go.transform, go.name, lines);
        }
        return lines;
    }

    private static void Describe(Transform t, string path, List<string> lines)
    {
        GameObject go = t.gameObject;
        // Every GameObject here is constructed with a RectTransform, so the cast holds.
        RectTransform rect = (RectTransform)t;
        string line = $"{path}{(go.tag == "Untagged" ? "" : $" [{go.tag}]")} position {t.position} scale {t.localScale}";
        // Compared field by field with identity, so any difference at all shows the rotation.
        if (!t.rotation.Equals(Quaternion.identity))
        {
            line += $" rotation {t.rotation}";
        }
        if (!rect.offsetMin.Equals(default(Vector2)) || !rect.offsetMax.Equals(default(Vector2)))
        {
            line += $" offsets {rect.offsetMin} {rect.offsetMax}";
        }
        // Newlines are escaped so an object stays on one line, which the line comparison in Run
        // relies on.
        line += go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text ? $" text \"{text.text.Replace("\n", "\\n")}\"" : "";
        line += go.GetComponent<TMP_InputField>() is TMP_InputField field ? $" input \"{field.text}\"" : "";
        line += go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown ? $" value {dropdown.value}" : "";
        line += go.GetComponent<Button>() is Button button ? (button.interactable ? " button on" : " button off") : "";
        line += go.GetComponent<NetworkManager>() is NetworkManager network ? $" host {network.IsHost} client {network.IsClient}" : "";
        if (go.GetComponent<GameManager>() is GameManager game)
        {
            line += $" money host {game.hostMoney.Value} guest {game.guestMoney.Value}, jokers host {game.hostJokers.Count} guest {game.guestJokers.Count}"
                + $", in shop host {game.hostInShop.Value} guest {game.guestInShop.Value}";
        }
        lines.Add(line);
        foreach (Transform child in t)
        {
            Describe(child, path + "/" + child.gameObject.name, lines);
        }
    }

    private static void MainMenu()
    {
        RectTransform background = (RectTransform)new GameObject("Background") { tag = "Background" }.transform;
        background.offsetMin = new Vector2(960, 0);
        background.offsetMax = new Vector2(960, 0);
        // The tag is set in the object initializer, before AddComponent runs Menu's Awake, so
        // Awake already sees it.
        Menu menu = new GameObject("Menu") { tag = "Menu" }.AddComponent<Menu>();
        Multiplayer multiplayer = new GameObject("Multiplayer") { tag = "Multiplayer" }.AddComponent<Multiplayer>();
        AddButton("MultiplayerButton", background, menu.Multiplayer);
        AddButton("QuitButton", background, menu.QuitGame);
        AddButton("ReturnButton", background, multiplayer.Return);
        AddButton("RoomButton", background, multiplayer.RoomCreator);
    }

    private static void RoomScreen()
    {
        RectTransform background = (RectTransform)new GameObject("Background") { tag = "Background" }.transform;
        background.offsetMin = new Vector2(0, -960);
        background.offsetMax = new Vector2(0, -960);
        RoomCreator room = new GameObject("RoomCreator").AddComponent<RoomCreator>();
        TMP_InputField field = AddChild("CodeInputField", background).AddComponent<TMP_InputField>();
        field.onValueChanged.AddListener(room.OnInputValueChange);
        // A null listener adds nothing, so clicking QuitButton calls no method.
        Button quit = AddButton("QuitButton", background, null);
        Button start = AddButton("StartButton", background, room.StartGame);
        Button kick = AddButton("KickButton", background, room.KickPlayer);
        // Start and Kick begin at zero scale, so their lines show scale (0, 0, 0) until something
        // changes it.
        start.transform.localScale = kick.transform.localScale = new Vector3(0, 0, 0);
        AddButton("CreateButton", background, room.CreateRoom);
        AddButton("JoinButton", background, room.JoinRoom);
        // Each name is looked up on RoomCreator and its base types; a name no type declares sets
        // nothing, with no error.
        Set(room, "code", AddText("Code", background), "codeInput", AddText("CodeInput", field.transform), "codeInputField", field,
            "errorText", AddText("ErrorText", background), "hostText", AddText("HostText", background),
            "guestText", AddText("GuestText", background), "quitButton", quit, "startButton", start.transform,
            "kickButton", kick.transform, "quit", AddText("QuitText", quit.transform));
    }

    private static void Game()
    {
        Transform canvas = new GameObject("Canvas").transform;
        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        game.handInfo = AddChild("HandInfo", canvas);
        GameObject shopObject = AddChild("Shop", canvas);
        shopObject.transform.localPosition = new Vector3(1600, 0, 0);
        Shop shop = shopObject.AddComponent<Shop>();
        shopObject.AddComponent<Mover>();
        // The joker prefab is built, then taken out of the live objects, so it gets no Start,
        // Update or Describe line, yet can still be cloned.
        Set(shop, "gameManager", game, "jokerPrefab", JokerPrefab());
        foreach (string side in new[] { "left", "middle", "right" })
        {
            // Bound by method name on the shop, so side left binds leftBuyButtonClick, and
            // likewise for middle and right.
            Button buy = AddButton(side + "BuyButton", shop.transform, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), shop, side + "BuyButtonClick"));
            AddText(side + "BuyText", buy.transform);
            Set(shop, side + "BuyButton", buy, side + "Price", AddText(side + "Price", shop.transform));
        }
        AddButton("CloseButton", shop.transform, shop.closeShop);
        GameObject card = new("Card");
        card.AddComponent<Card>();
        card.AddComponent<Mover>();
    }

    private static GameObject JokerPrefab()
    {
        GameObject joker = new("Joker");
        joker.AddComponent<Joker>();
        joker.AddComponent<Mover>();
        joker.AddComponent<RawImage>();
        AddText("Title", joker.transform).gameObject.tag = "tytul";
        AddText("Description", joker.transform).gameObject.tag = "opis";
        AddText("Lifetime", joker.transform).gameObject.tag = "zycie";
        foreach (string tag in new[] { "top", "left", "middle", "right" })
        {
            GameObject overlay = AddChild(tag + "Overlay", joker.transform);
            overlay.tag = tag;
            overlay.transform.localScale = new Vector3(0, 0, 0);
        }
        return Engine.Asset(joker);
    }

    private static void Dropdowns()
    {
        DropdownSample sample = new GameObject("DropdownSample").AddComponent<DropdownSample>();
        TMP_Dropdown withPlaceholder = new GameObject("DropdownWithPlaceholder").AddComponent<TMP_Dropdown>();
        // Set before the frame that calls Start on the sample.
        withPlaceholder.value = -1;
        Set(sample, "text", AddText("Text", null), "dropdownWithPlaceholder", withPlaceholder,
            "dropdownWithoutPlaceholder", new GameObject("DropdownWithoutPlaceholder").AddComponent<TMP_Dropdown>());
        AddButton("Button", null, sample.OnButtonClick);
    }

    private static GameObject AddChild(string name, Transform parent)
    {
        GameObject go = new(name);
        // worldPositionStays false keeps the local position, so a new child sits at its parent's
        // position; a null parent makes a root.
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TextMeshProUGUI AddText(string name, Transform parent) => AddChild(name, parent).AddComponent<TextMeshProUGUI>();

    private static Button AddButton(string name, Transform parent, UnityAction onClick)
    {
        Button button = AddChild(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    // Sets serialized fields given as name, value pairs.
    private static void Set(object target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // Even entries are field names, each followed by its value.
            Engine.SetField(target, (string)pairs[i], pairs[i + 1]);
        }
    }
}
