/*
 * Builds the game's objects and links their fields by hand, then turns each typed command into UI
 * edits, key presses, drag events or calls that stand in for other players' network messages. Load
 * must run first, because Run uses the screen, game and manager fields it fills. The players map
 * ties each joined player's name to the client id from ConnectClient, so later take, drop and
 * leave commands can find that player. After each command, Run advances 150 frames, and print
 * reads the menu, slots and cards back as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Unity's part of the game: the scene's objects wired as the editor would, the frames, the input,
// and the messages of the other players, driven by typed commands.
public class Scene
{
    public ScreenHandler screen;
    public GameHandler game;
    public NetworkManager manager;
    /// <summary>
    /// Join overwrites an existing name. Take, drop or leave with an unknown name throws
    /// KeyNotFoundException, and the input loop prints its message.
    /// </summary>
    public Dictionary<string, ulong> players = new Dictionary<string, ulong>();

    /// <summary>
    /// Reads the game handler's private _cardsInDeck list by reflection, so renaming that field or
    /// changing its type breaks this property; Print is its only user.
    /// </summary>
    public int deckCount => ((List<string>)typeof(GameHandler).GetField("_cardsInDeck", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game)).Count;

    // A 1920 x 1080 screen with the canvas at its centre.
    public static Scene Load()
    {
        Engine.Clear();
        var scene = new Scene();
        Transform canvas = Make("Canvas", null, 960, 540, 1920, 1080).transform;
        Transform prefabs = Make("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);

        GameObject network = Make("NetworkManager", null);
        scene.manager = network.AddComponent<NetworkManager>();
        GameObject player = Make("Player", prefabs);
        player.AddComponent<NetworkObject>();
        player.AddComponent<PlayerData>();
        scene.manager.PlayerPrefab = player;

        GameObject card = Make("Card", prefabs, 0, 0, 30, 50);
        card.AddComponent<NetworkObject>();
        Card prefabCard = card.AddComponent<Card>();
        prefabCard.imageCard = card.AddComponent<Image>();
        prefabCard.textLeftTop = Text("LeftTop", card.transform, "");
        prefabCard.textRightBottom = Text("RightBottom", card.transform, "");
        prefabCard.cardSprites = new[] { "hearts", "spades", "clubs", "diamonds", "back" }.Select(n => new Sprite { name = n }).ToArray();

        GameObject handlers = Make("-GameHandler", null);
        handlers.AddComponent<NetworkObject>();
        GameHandler game = scene.game = handlers.AddComponent<GameHandler>();
        game.prefabCard = prefabCard;
        game.prefabPlayerData = player.GetComponent<PlayerData>();
        game.transformWorld = Make("Table", canvas, 0, 0, 1920, 1080).transform;
        game.areaBoard = Make("Board", canvas, 0, 60, 1600, 800).AddComponent<Area>();
        game.areaPlayer = Make("Hand", canvas, 0, -440, 1600, 200).AddComponent<Area>();
        // Makes four player slots: below, left of, above and right of the canvas centre. Each gets
        // a Spawn child and a name label and starts hidden, and boardSlots keeps this order, which
        // Print reports as the slot index.
        foreach (var (x, y) in new[] { (0, -440), (-860, 0), (0, 470), (860, 0) })
        {
            GameObject slot = Make("Slot", canvas, x, y);
            Make("Spawn", slot.transform);
            Text("Name", slot.transform, "Waiting for sync..");
            slot.SetActive(false);
            game.boardSlots.Add(slot);
        }

        ScreenHandler screen = scene.screen = Make("-ScreenHandler", null).AddComponent<ScreenHandler>();
        game.screenHandler = screen;
        screen.gameHandler = game;
        screen.networkManager = scene.manager;
        screen.networkTransport = network.AddComponent<UnityTransport>();
        screen.menuView = Make("Menu", canvas);
        screen.textTitle = Text("Title", screen.menuView.transform, "Tabletop cards");
        screen.textVersion = Text("Version", screen.menuView.transform, "");
        screen.inputName = Make("Name", screen.menuView.transform).AddComponent<TMP_InputField>();
        screen.inputNameTextField = Text("Text", screen.inputName.transform, "");
        screen.inputIP = Make("IP", screen.menuView.transform).AddComponent<TMP_InputField>();
        screen.colorGradients = new[] { "dev", "orin", "nova", "rex" }.Select(n => new TMP_ColorGradient { name = n }).ToArray();
        screen.rectSimon = (RectTransform)Make("Simon", screen.menuView.transform, -795, 776).transform;
        screen.rectTim = (RectTransform)Make("Tim", screen.menuView.transform, 775, -830).transform;
        // Both pictures start hidden; Print lists whichever of them is active while the menu
        // shows.
        screen.rectSimon.gameObject.SetActive(false);
        screen.rectTim.gameObject.SetActive(false);

        GameObject host = Make("HostSettings", canvas);
        screen.canvasHost = host.AddComponent<Canvas>();
        screen.canvasHostGroup = host.AddComponent<CanvasGroup>();
        // The host settings start fully transparent; Print reports this alpha once the menu is
        // hidden.
        screen.canvasHostGroup.alpha = 0;
        screen.textDecks = Text("Decks", host.transform, "Hur många kortlekar? - 1");
        screen.sliderDecks = Make("DecksSlider", host.transform).AddComponent<Slider>();
        // The slider values match the defaults written into the label texts, 1 deck and 5 cards.
        screen.sliderDecks.value = 1;
        screen.textGiveCards = Text("GiveCards", host.transform, "Hur många kort ska alla få? - 5");
        screen.sliderGiveCards = Make("GiveCardsSlider", host.transform).AddComponent<Slider>();
        screen.sliderGiveCards.value = 5;
        screen.toggleAllowFlip = Make("AllowFlip", host.transform).AddComponent<Toggle>();
        return scene;
    }

    /// <summary>
    /// Casting the transform assumes every new object gets a RectTransform. SetParent with false
    /// keeps the local values rather than the world position. The rect is centred on the anchored
    /// position, so width 30 and height 50 give a rect from (-15, -25) to (15, 25).
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float width = 0, float height = 0)
    {
        var gameObject = new GameObject(name);
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.rect = new Rect(-width / 2, -height / 2, width, height);
        return gameObject;
    }

    /// <summary>
    /// The label object is made with zero size at its parent's origin.
    /// </summary>
    static TMP_Text Text(string name, Transform parent, string text)
    {
        TMP_Text label = Make(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// First throws if no card under the table has this name, and the input loop then prints the
    /// error message.
    /// </summary>
    public Card FindCard(string name) => game.transformWorld.GetComponentsInChildren<Card>().First(c => c.cardName.Value.ToString() == name);

    // Runs one command, then enough frames for the tweens to land; returns what it prints.
    public string Run(string line)
    {
        // Dropping empty entries stops repeated spaces from shifting the arguments. Rest is cut at
        // the first space of the raw line, so a name or IP may contain spaces, but a leading space
        // puts the command word itself into rest.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Contains(' ') ? line.Substring(line.IndexOf(' ') + 1) : "";
        // An empty or blank line gives null here and falls to default, which returns the help text
        // without running any frames.
        switch (words.FirstOrDefault())
        {
            case "name":
                screen.inputName.text = rest;
                // The change handler is called by name after the text is set, as the input field's
                // callback would.
                Engine.Call(screen, "OnNameValueChanged");
                break;
            case "ip":
                screen.inputIP.text = rest;
                break;
            case "key":
                // Key names are parsed ignoring case, so "space" and "Space" both give
                // KeyCode.Space; an unknown name throws.
                Input.Press(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "click":
                // Deal goes to the game handler and the other buttons go to the screen handler; an
                // unknown button word throws KeyNotFoundException.
                string method = new Dictionary<string, string> { ["host"] = "ButtonStartHost", ["join"] = "ButtonStartClient", ["quit"] = "ButtonQuit", ["deal"] = "GiveCardsFromDeckRpc" }[words[1]];
                Engine.Call(words[1] == "deal" ? game : screen, method);
                break;
            case "decks":
                screen.sliderDecks.value = float.Parse(words[1]);
                break;
            case "cards":
                screen.sliderGiveCards.value = float.Parse(words[1]);
                break;
            case "flip":
                // Any word other than on, off included, turns flipping off.
                screen.toggleAllowFlip.isOn = words[1] == "on";
                break;
            case "drag":
                // The target x and y are screen coordinates; an optional fifth word, right, makes
                // the drag press the right mouse button before release.
                Drag(FindCard(words[1]), new Vector3(float.Parse(words[2]), float.Parse(words[3])), words.Length > 4 && words[4] == "right");
                break;
            case "join":
                // Connects a new client, then sends its ready call with the name and the returned
                // id, as that player's game would announce itself.
                players[rest] = manager.ConnectClient();
                Engine.Call(game, "PlayerReadyRpc", rest, players[rest]);
                break;
            case "take":
                // Take and drop name the player first and the card second, and the call carries
                // that player's client id.
                Engine.Call(FindCard(words[2]), "NotifyServerOfDragRpc", players[words[1]]);
                break;
            case "drop":
                // Dropping into the hand sends the zero vector; otherwise DropPoint turns the x
                // and y into a point relative to the table.
                Engine.Call(FindCard(words[2]), "NotifyServerOfDropRpc", players[words[1]], words[3] == "hand" ? Vector2.zero : DropPoint(float.Parse(words[3]), float.Parse(words[4])));
                break;
            case "leave":
                manager.DisconnectClient(players[words[1]]);
                // The name is removed after disconnecting, so later commands with it throw until
                // that player joins again.
                players.Remove(words[1]);
                break;
            // Print does nothing here, but it still runs the frames below, so its report shows the
            // state after them.
            case "print":
                break;
            default:
                return "commands: name, ip, key, click, decks, cards, flip, drag, join, take, drop, leave, print\n";
        }
        // These frames run even for commands that only set a field, such as ip, so every command
        // that reaches this point costs the same 150 frames.
        for (int i = 0; i < 150; i++) Engine.Frame();
        return words[0] == "print" ? Print() : "";
    }

    // The engine's drag events, as a player drags with the mouse.
    void Drag(Card card, Vector3 to, bool rightClick)
    {
        // The pointer starts on the card's own position, so the begin event sees the mouse over
        // the card.
        Input.mousePosition = card.transform.position;
        Engine.Call(card, "OnBeginDrag", new PointerEventData());
        // One frame between events lets the card react to each mouse position before the next
        // event arrives.
        Engine.Frame();
        Input.mousePosition = to;
        Engine.Call(card, "OnDrag", new PointerEventData());
        Engine.Frame();
        if (rightClick)
        {
            // The right button is pressed while the drag is still going and gets its own frame
            // before OnEndDrag.
            Input.Press(KeyCode.Mouse1);
            Engine.Frame();
        }
        Engine.Call(card, "OnEndDrag", new PointerEventData());
    }

    // A screen point as another player's card sends it: its place on the table over the table's size.
    Vector2 DropPoint(float x, float y)
    {
        var table = (RectTransform)game.transformWorld;
        // Divides the offset from the table's centre by the table's width and height. For a table
        // at (960, 540) sized 1920 x 1080, the point (1440, 810) gives (0.25, 0.25), and the
        // table's edges fall at -0.5 and 0.5.
        return new Vector2((x - table.position.x) / table.rect.width, (y - table.position.y) / table.rect.height);
    }

    string Print()
    {
        var s = new StringBuilder();
        // While the menu object is active, the menu line is printed; once it is hidden, the line
        // reports the host settings, flipping and the deck size instead.
        if (screen.menuView.activeSelf)
            s.AppendLine($"menu: name \"{screen.inputName.text}\" {Gradient(screen.inputNameTextField)}, pictures:{(screen.rectSimon.gameObject.activeSelf ? " simon" : "")}{(screen.rectTim.gameObject.activeSelf ? " tim" : "")}, title scale {screen.textTitle.transform.localScale.x:0.00}, {screen.textVersion.text}");
        else
            s.AppendLine($"game: settings alpha {screen.canvasHostGroup.alpha:0.##}, {screen.textDecks.text}, {screen.textGiveCards.text}, flipping {game.allowFlipping.Value}, deck {deckCount}");
        // Only active slots are listed, each by its index in boardSlots, so indices stay fixed
        // even when earlier slots are hidden.
        foreach (GameObject slot in game.boardSlots.Where(b => b.activeSelf))
        {
            TMP_Text name = slot.GetComponentInChildren<TMP_Text>();
            s.AppendLine($"slot {game.boardSlots.IndexOf(slot)}: {name.text} {Gradient(name)}");
        }
        foreach (Card card in game.transformWorld.GetComponentsInChildren<Card>())
        {
            ulong holder = card.isSelectedByClient.Value;
            // A card counts as face up while its corner text is active, and a holder id of 999
            // prints as nobody.
            s.AppendLine($"card {card.cardName.Value} {(card.textLeftTop.gameObject.activeSelf ? "up " + card.textLeftTop.text : "down")} at {(Vector2)card.transform.position} held by {(holder == 999 ? "nobody" : holder)}");
        }
        return s.ToString();
    }

    /// <summary>
    /// The preset name is shown only when vertex gradients are on; a null preset leaves the name
    /// empty.
    /// </summary>
    static string Gradient(TMP_Text text) => text.enableVertexGradient ? "gradient " + text.colorGradientPreset?.name : "no gradient";
}
