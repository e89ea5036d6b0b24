/*
 * Drives the game through text commands given to Scene.Run (name, ip, click, key, decks, cards,
 * flip, drag, join, take, drop, leave) and checks the menu, the board slots, the cards and the
 * netcode state they leave behind. Each test gets its own instance, so a scene is loaded afresh
 * and console output is captured into a new log. The stubs send Debug.Log and every exception
 * caught by Engine.Call to the console. That lets a test search the log for "Exception" to prove
 * that no message or RPC body failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is global: one test at a time, each on a scene loaded afresh.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Field initializers run before the constructor body, so whatever Scene.Load writes reaches
    /// the previous console writer and not this log.
    /// </summary>
    readonly Scene scene = Scene.Load();
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// The stub's Debug.Log writes through Console, so from here on every log line and every
    /// exception caught by Engine.Call lands in log.
    /// </summary>
    public GameTests() => Console.SetOut(log);

    void Run(params string[] commands)
    {
        // Each command's returned text is dropped; the tests inspect the objects and the log
        // instead.
        foreach (string command in commands) scene.Run(command);
    }

    /// <summary>
    /// In this stub GetComponentsInChildren includes inactive objects, so cards on hidden objects
    /// are counted too.
    /// </summary>
    Card[] Cards => scene.game.transformWorld.GetComponentsInChildren<Card>();
    /// <summary>
    /// Takes the slot's first TMP_Text, which the stub finds even while the slot is hidden.
    /// </summary>
    TMP_Text SlotName(int slot) => scene.game.boardSlots[slot].GetComponentInChildren<TMP_Text>();

    // The jobs

    [Fact]
    public void StartShowsMenuAnimatesTitleAndWritesVersion()
    {
        // A random temp folder keeps the test away from real files. With dataPath at
        // <temp>\<random>\Assets, the next line climbs two folders to <temp>\GameVersions.jaffa.
        Application.dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Assets");
        string file = Path.GetFullPath(Path.Combine(Application.dataPath, "..\\..", "GameVersions.jaffa"));
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // The second key checks that only Tabletop_cards is rewritten and other entries survive.
        File.WriteAllText(file, "{\"Tabletop_cards\":\"0.1\",\"Other\":\"2.0\"}");
        Run("print");
        Assert.True(scene.screen.menuView.activeSelf);
        Assert.Equal("Version: " + Application.version, scene.screen.textVersion.text);
        // A scale other than 1 shows that the title's tween had already stepped during the frames
        // run by the print command.
        Assert.NotEqual(1f, scene.screen.textTitle.transform.localScale.x);
        JsonNode json = JsonNode.Parse(File.ReadAllText(file));
        // In the stub, Application.version is the entry assembly's version, so the file must hold
        // the same string as the label.
        Assert.Equal(Application.version, (string)json["Tabletop_cards"]);
        Assert.Equal("2.0", (string)json["Other"]);
    }

    [Theory]
    [InlineData("Quokka", "Quokka", "nova", "Simon")]
    [InlineData("rex", "rex", "rex", "Tim")]
    [InlineData("orinzest", "mr.coder", "orin", null)]
    [InlineData("dunewalker", "dunewalker", "orin", null)]
    public void NamePicksGradientAndPictureAndAnyOtherNameClearsThem(string typed, string shown, string gradient, string picture)
    {
        Run("name " + typed);
        Assert.Equal(shown, scene.screen.inputName.text);
        Assert.True(scene.screen.inputNameTextField.enableVertexGradient);
        Assert.Equal(gradient, scene.screen.inputNameTextField.colorGradientPreset.name);
        Assert.Equal(picture == "Simon", scene.screen.rectSimon.gameObject.activeSelf);
        Assert.Equal(picture == "Tim", scene.screen.rectTim.gameObject.activeSelf);
        // "bob" matches none of the cases, so the gradient switch and both pictures go off again.
        Run("name bob");
        Assert.False(scene.screen.inputNameTextField.enableVertexGradient);
        Assert.False(scene.screen.rectSimon.gameObject.activeSelf || scene.screen.rectTim.gameObject.activeSelf);
    }

    [Fact]
    public void HostShowsOwnSlotWithNameAndColour()
    {
        Run("name mr.coder", "click host");
        Assert.True(scene.manager.IsHost);
        Assert.False(scene.screen.menuView.activeSelf);
        Assert.True(scene.game.boardSlots[0].activeSelf);
        Assert.Equal("mr.coder", SlotName(0).text);
        Assert.Equal("dev", SlotName(0).colorGradientPreset.name);
    }

    [Fact]
    public void JoinStartsClientAtTypedAddress()
    {
        Run("name ann", "ip localhost", "click join");
        // The stub's StartClient joins as client 1 and logs the transport's address, which the
        // Contains check below reads.
        Assert.True(scene.manager.IsClient && !scene.manager.IsHost);
        Assert.Contains("Connecting to localhost", log.ToString());
        Assert.False(scene.screen.menuView.activeSelf);
        Assert.Equal("ann", scene.manager.LocalClient.PlayerObject.GetComponent<PlayerData>().username.Value.ToString());
        // Although the local client id is 1, its own name shows in slot 0.
        Assert.Equal("ann", SlotName(0).text);

        // On this client, another player becomes ready, the host lays out and the player drops a card in their hand.
        Run("join bob");
        Assert.Equal("bob", SlotName(1).text);
        // RPC methods are called by name, so their bodies run in this process as on the host; any
        // exception is only logged, which the last check of this test catches.
        Engine.Call(scene.game, "ResetGameStateRpc");
        Engine.Call(scene.game, "SpawnAllCardsInDeckRpc");
        Run("take bob HA", "drop bob HA hand");
        Assert.Equal(scene.game.boardSlots[1].transform.position, scene.FindCard("HA").transform.position);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void QFadesHostSettingsAndSlidersRewriteLabels()
    {
        Run("name ann", "click host", "key Q");
        // A single Q brings the host settings to full alpha; the second Q below fades them back to
        // 0.
        Assert.Equal(1f, scene.screen.canvasHostGroup.alpha);
        Run("key Q", "decks 3", "cards 7");
        Assert.Equal(0f, scene.screen.canvasHostGroup.alpha);
        // Each label ends with its slider's value after " - ".
        Assert.Equal("Hur många kortlekar? - 3", scene.screen.textDecks.text);
        Assert.Equal("Hur många kort ska alla få? - 7", scene.screen.textGiveCards.text);
    }

    [Fact]
    public void ResetFillsDeckAndRemovesEveryCard()
    {
        Run("name ann", "click host", "key R", "key S", "decks 2", "key R");
        Assert.Empty(Cards);
        // With 2 decks, a reset refills 2 × 52 = 104 cards and leaves none on the table.
        Assert.Equal(104, scene.deckCount);
    }

    [Fact]
    public void LayOutInOrderAtRandomAndOneCard()
    {
        Run("name ann", "click host", "key R", "key S");
        Assert.Equal(52, Cards.Length);
        Assert.All(Cards, c => Assert.False(c.textLeftTop.gameObject.activeSelf));
        // The ordered layout starts with HA at (750, 650) and ends with DK at (1170, 485).
        Assert.Equal(("HA", new Vector3(750, 650)), (Cards[0].cardName.Value.ToString(), Cards[0].transform.position));
        Assert.Equal(("DK", new Vector3(1170, 485)), (Cards[51].cardName.Value.ToString(), Cards[51].transform.position));
        string[] inOrder = Cards.Select(c => c.cardName.Value.ToString()).ToArray();

        Run("key R", "flip on", "key D");
        Assert.Equal(52, Cards.Length);
        Assert.All(Cards, c => Assert.True(c.isHidden.Value));
        // Shuffled order differs from the ordered one except with a chance of 1 in 52!, so this
        // check is effectively certain.
        Assert.NotEqual(inOrder, Cards.Select(c => c.cardName.Value.ToString()));
        Assert.True(scene.game.allowFlipping.Value);

        Run("key R", "key A");
        Card card = Assert.Single(Cards);
        Assert.True(card.textLeftTop.gameObject.activeSelf);
        // The corner text is the name without its first letter: "HA" gives "A".
        Assert.Equal(card.cardName.Value.ToString().Substring(1), card.textLeftTop.text);
        // One card out of 52 leaves 51 in the deck.
        Assert.Equal(51, scene.deckCount);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void DealGivesEveryPlayerCardsAndHostsGoToItsHand()
    {
        Run("name ann", "click host", "join bob", "key R", "key D", "cards 3", "click deal");
        // A card's holder is the client id of the player holding it; scene.players maps a name to
        // that id, and the host is 0.
        Assert.Equal(3, Cards.Count(c => c.isSelectedByClient.Value == scene.players["bob"]));
        Card[] mine = Cards.Where(c => c.isSelectedByClient.Value == 0).ToArray();
        Assert.Equal(3, mine.Length);
        Assert.All(mine, c => Assert.Equal(scene.game.boardSlots[0].transform.position, c.transform.position));
    }

    [Fact]
    public void DragOntoTableStaysAndIntoHandShowsFace()
    {
        Run("name ann", "click host", "key R", "key S", "drag HA 700 800", "drag H2 960 100");
        Card table = scene.FindCard("HA"), hand = scene.FindCard("H2");
        Assert.Equal(new Vector3(700, 800), table.transform.position);
        // 999 marks a card lying free on the table, as the drop and return tests also expect.
        Assert.Equal(999ul, table.isSelectedByClient.Value);
        Assert.True(hand.textLeftTop.gameObject.activeSelf);
        Assert.Equal(0ul, hand.isSelectedByClient.Value);
    }

    [Theory]
    [InlineData("on", false)]
    [InlineData("off", true)]
    public void RightClickWhileDraggingFlipsOnlyWhenAllowed(string flip, bool hidden)
    {
        // After key D the cards are face down; a right click during the drag turns HA face up only
        // when flipping is on.
        Run("name ann", "click host", "flip " + flip, "key D", "drag HA 700 800 right");
        Assert.Equal(hidden, scene.FindCard("HA").isHidden.Value);
        Assert.Equal(!hidden, scene.FindCard("HA").textLeftTop.gameObject.activeSelf);
    }

    [Fact]
    public void OtherPlayerJoinsTakesDropsAndLeaves()
    {
        Run("name ann", "click host", "join rex");
        Assert.True(scene.game.boardSlots[1].activeSelf);
        Assert.Equal("rex", SlotName(1).text);
        Assert.Equal("rex", SlotName(1).colorGradientPreset.name);

        Run("key R", "key S", "take rex SA");
        Assert.Equal(scene.players["rex"], scene.FindCard("SA").isSelectedByClient.Value);
        Run("drop rex SA 480 270", "take rex S2", "drop rex S2 hand");
        Assert.Equal(new Vector3(480, 270), scene.FindCard("SA").transform.position);
        Assert.Equal(999ul, scene.FindCard("SA").isSelectedByClient.Value);
        Assert.Equal(scene.game.boardSlots[1].transform.position, scene.FindCard("S2").transform.position);

        Run("leave rex");
        Assert.False(scene.game.boardSlots[1].activeSelf);
        // A freed slot hides and falls back to its placeholder text, and only the host's player
        // data remains.
        Assert.Equal("Waiting for sync..", SlotName(1).text);
        Assert.Single(scene.game.playerData);

        // A newcomer takes the freed seat, and the others keep theirs.
        Run("join bob", "join carl", "leave bob", "join dan", "take carl S3", "drop carl S3 hand");
        Assert.Equal(("dan", "carl"), (SlotName(1).text, SlotName(2).text));
        Assert.Equal(scene.game.boardSlots[2].transform.position, scene.FindCard("S3").transform.position);
    }

    [Fact]
    public void EscapeLeavesClearsTableAndHostsAnew()
    {
        Run("name ann", "click host", "key R", "key S", "key Escape");
        Assert.True(scene.screen.menuView.activeSelf);
        // Leaving stops hosting and removes every card, yet the typed name survives for the next
        // host.
        Assert.False(scene.manager.IsHost);
        Assert.Empty(Cards);
        Run("click host");
        Assert.True(scene.manager.IsHost);
        Assert.Equal("ann", SlotName(0).text);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        // The click must reach Application.Quit, which in the stub only raises the quitting event.
        Run("click quit");
        Assert.True(quit);
    }

    // The rules the jobs rest on

    [Fact]
    public void EmptyNameRefusesHostAndJoin()
    {
        // With no name typed, neither button starts a session and the menu stays.
        Run("click host", "click join");
        Assert.False(scene.manager.IsClient);
        Assert.True(scene.screen.menuView.activeSelf);
    }

    [Fact]
    public void QDoesNothingWhenNotHosting()
    {
        Run("name ann", "click join", "key Q");
        // The stub's CanvasGroup starts at alpha 1, so this 0 was set by the game, and Q on a
        // client leaves it.
        Assert.Equal(0f, scene.screen.canvasHostGroup.alpha);
    }

    [Fact]
    public void CardHeldByAnotherPlayerCannotBeTaken()
    {
        Run("name ann", "click host", "join bob", "key R", "key S", "take bob HA", "drag HA 700 800");
        // HA stays at its laid-out place and remains bob's, so the host's drag had no effect.
        Assert.Equal(new Vector3(750, 650), scene.FindCard("HA").transform.position);
        Assert.Equal(scene.players["bob"], scene.FindCard("HA").isSelectedByClient.Value);
    }

    [Fact]
    public void CardDroppedOutsideBothAreasGoesBack()
    {
        Run("name ann", "click host", "key R", "key S", "drag HA 50 50");
        // Dropped outside the table and the hand, HA returns to its laid-out place and is free
        // again.
        Assert.Equal(new Vector3(750, 650), scene.FindCard("HA").transform.position);
        Assert.Equal(999ul, scene.FindCard("HA").isSelectedByClient.Value);
    }

    [Fact]
    public void LayingOutAnEmptyDeckLogsTheErrorAndTheGameGoesOn()
    {
        Run("name ann", "click host", "key S");
        // Laying out before any reset finds an empty deck; Engine.Call logs the exception and the
        // frame goes on, so after R the layout works.
        Assert.Contains("ArgumentOutOfRangeException", log.ToString());
        Run("key R", "key S");
        Assert.Equal(52, Cards.Length);
    }
}
