/*
 * Runs a networked card table: the server builds a draw pile from the 52 card codes, spawns cards
 * as network objects under the world transform and deals them to players, while each client keeps
 * its own list of known players shown in board slots. After session sync a client calls
 * PlayerReadyRpc; the server writes its name and id onto the player object and rebroadcasts so the
 * other clients register that player. _cardsInDeck is server state filled by SetNumberOfDecksToUse
 * and emptied by the spawn methods, so it must be refilled, for example by a reset, before
 * SpawnAllCardsInDeckRpc or SpawnCard draw again.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;
using System.IO;
using SimpleJSON;

public class GameHandler : NetworkBehaviour
{
	public ScreenHandler screenHandler;
	public Area areaBoard;
	public Area areaPlayer;

	/// <summary>
	/// Only the server writes this; SpawnAllCardsRandomRpc copies the menu toggle into it so
	/// clients read one shared value.
	/// </summary>
	public NetworkVariable<bool> allowFlipping = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

	//Private
	private readonly List<string> _defaultDeck = new List<string>
	{
		"HA", "H2", "H3", "H4", "H5", "H6", "H7", "H8", "H9", "H10", "HJ", "HQ", "HK",
		"SA", "S2", "S3", "S4", "S5", "S6", "S7", "S8", "S9", "S10", "SJ", "SQ", "SK",
		"CA", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "C9", "C10", "CJ", "CQ", "CK",
		"DA", "D2", "D3", "D4", "D5", "D6", "D7", "D8", "D9", "D10", "DJ", "DQ", "DK"
	};
	/// <summary>
	/// Draw pile holding one copy of _defaultDeck per chosen deck; drawing removes codes and both
	/// spawn-all methods clear it afterwards.
	/// </summary>
	private List<string> _cardsInDeck = new List<string>();

	//Public
	public PlayerData prefabPlayerData;
	/// <summary>
	/// Order matters: a player's index here picks its board slot, so the local player always sits
	/// in slot 0.
	/// </summary>
	public List<PlayerData> playerData = new List<PlayerData>();
	public List<GameObject> boardSlots = new List<GameObject>();
	public Transform transformWorld;
	public Card prefabCard;

	//									   //
	//										//
	//---/ Application & Generic Methods /---//
	//										//
	//									   //
	private void Start()
	{
		//DEBUG - Send current version to file
		string filePath = Path.GetFullPath(Path.Combine(Application.dataPath, "..\\..", "GameVersions.jaffa"));
		// The version is written only when the file already exists; nothing is created otherwise.
		if (File.Exists(filePath))
		{
			string json = File.ReadAllText(filePath);
			JSONNode jsonNode = JSON.Parse(json);

			jsonNode["Tabletop_cards"].Value = Application.version;
			File.WriteAllText(filePath, jsonNode.ToString());
		}

		//Subscribe to OnClientConnectedCallback except us
		NetworkManager.Singleton.OnClientConnectedCallback += PlayerConnected;
	}

	protected override void OnNetworkSessionSynchronized()
	{
		Debug.Log("Sync done! Letting server know..");
		PlayerReadyRpc(screenHandler.inputName.text, NetworkManager.Singleton.LocalClientId);

		//Update playerdata list for us
		if (playerData.Count == 0)
		{
			//Add us
			PlayerData human = NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerData>();
			playerData.Add(human);

			// Count is 1 after adding ourselves, so the local player takes slot 0, which
			// SendCardToHandRpc treats as our hand.
			GameObject board = boardSlots[playerData.Count - 1];
			board.GetComponentInChildren<TMP_Text>().text = screenHandler.inputName.text;
			board.SetActive(true);

			human.boardPlacement = board;
			human.SetNameColor(screenHandler.inputName.text);

			//Add the clients in the server
			foreach (NetworkObject client in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList.Where(o => o.IsPlayerObject))
			{
				PlayerData foundClient = client.GetComponent<PlayerData>();

				// Skips our own player object, already added above; each other player takes the
				// next free slot index.
				if (!playerData.Contains(foundClient))
				{
					playerData.Add(foundClient);

					board = boardSlots[playerData.Count - 1];
					board.GetComponentInChildren<TMP_Text>().text = foundClient.username.Value.ToString();
					foundClient.boardPlacement = board;
					foundClient.SetNameColor(foundClient.username.Value.ToString());
					board.SetActive(true);
				}
			}
		}

		base.OnNetworkSessionSynchronized();
	}

	private void Update()
	{
		//DEBUG STUFF

		//If we're in the menu, do not take input from the keybinds
		if (screenHandler.menuView.activeSelf)
		{
			return;
		}

		//While in-game, give the user the ability to exit
		if (Input.GetKeyDown(KeyCode.Escape) && IsClient)
		{
			// Clearing the list lets the next session rebuild it, since
			// OnNetworkSessionSynchronized only fills an empty list.
			NetworkManager.Singleton.Shutdown();
			playerData.Clear();
			screenHandler.BackToMenu();
		}

		// Everything below runs only on an instance that is both host and server.
		if (!IsHost || !IsServer)
		{
			return;
		}

		//a = One card
		if (Input.GetKeyDown(KeyCode.A))
		{
			SpawnCard();
		}
		//s = All cards in the range
		if (Input.GetKeyDown(KeyCode.S))
		{
			Debug.Log("Spawning card");
			SpawnAllCardsInDeckRpc();
		}
		//d = All cards randomized
		if (Input.GetKeyDown(KeyCode.D))
		{
			Debug.Log("Spawning card random");
			SpawnAllCardsRandomRpc();
		}
		//r = Reset
		if (Input.GetKeyDown(KeyCode.R)) 
		{
			Debug.Log("Restarting card");
			ResetGameStateRpc();
		}
	}

	private void SetNumberOfDecksToUse(int numberOfDecks)
	{
		// Example: two decks give 104 codes, each card code twice, in suit order with no shuffle.
		_cardsInDeck.Clear();
		for (int i = 0; i < numberOfDecks; i++)
		{
			foreach (string s in _defaultDeck)
			{
				_cardsInDeck.Add(s);
			}
		}
	}

	//										//
	//									   //
	//---/ Card Dealing & collecting, dev /---//
	//									   //
	//									  //
	[Rpc(SendTo.Server)]
	public void ResetGameStateRpc()
	{
		//Reset the deck
		SetNumberOfDecksToUse((int)screenHandler.sliderDecks.value);

		//Remove all cards
		for (int i = 0; i < transformWorld.childCount; i++)
		{
			transformWorld.GetChild(i).GetComponent<NetworkObject>().Despawn();
		}
	}

	[Rpc(SendTo.Server)]
	public void SpawnAllCardsInDeckRpc()
	{
		Debug.Log("Spawning all cards in deck");

		int c = 0;
		// Lays out a 4 by 13 grid: x runs -210 to 210 in steps of 35, y is 110, 55, 0, -55. Cards
		// are taken in list order, so the pile must hold at least 52 codes.
		for (int i = -2; i < 2; i++)
		{
			for (int j = -6; j < 7; j++)
			{
				Card card = Instantiate(prefabCard);
				card.cardName.Value = _cardsInDeck[c];
				card.isHidden.Value = true;
				// The card is spawned before parenting, then placed at the world origin; InitRpc
				// receives its grid target.
				card.GetComponent<NetworkObject>().Spawn();
				card.GetComponent<NetworkObject>().TrySetParent(transformWorld, true);
				card.transform.localPosition = Vector3.zero;
				card.InitRpc(new Vector3(j * 35, i * -55, 0f));
				c++;
			}
		}
		_cardsInDeck.Clear();
	}

	[Rpc(SendTo.Server)]
	public void SpawnAllCardsRandomRpc()
	{
		allowFlipping.Value = screenHandler.toggleAllowFlip.isOn;
		SetNumberOfDecksToUse((int)screenHandler.sliderDecks.value);
		Debug.Log("Spawning all cards in deck, number of decks: " + (int)screenHandler.sliderDecks.value);
		for (int i = -2; i < 2; i++)
		{
			for (int j = -6; j < 7; j++)
			{
				//Get random number
				int rand = Random.Range(0, _cardsInDeck.Count);

				//Create a random card and then remove it
				Card card = Instantiate(prefabCard);
				card.cardName.Value = _cardsInDeck[rand];
				card.isHidden.Value = true;
				card.GetComponent<NetworkObject>().Spawn();
				card.GetComponent<NetworkObject>().TrySetParent(transformWorld, true);
				card.transform.localPosition = Vector3.zero;
				card.InitRpc(new Vector3(j * 35, i * -55, 0f));
				_cardsInDeck.RemoveAt(rand);
			}
		}
		_cardsInDeck.Clear();
	}

	public void SpawnCard()
	{
		// Draws one random code from the pile, so the pile must not be empty, for example after
		// pressing R.
		Card spawnCard = Instantiate(prefabCard);
		spawnCard.GetComponent<NetworkObject>().Spawn();
		spawnCard.transform.SetParent(transformWorld);
		spawnCard.transform.localPosition = Vector3.zero;

		//Invoke random
		int rand = Random.Range(0, _cardsInDeck.Count);
		string drawnCard = _cardsInDeck[rand];
		_cardsInDeck.RemoveAt(rand);
		spawnCard.cardName.Value = drawnCard;
		spawnCard.InitRpc(Vector3.zero);
	}

	[Rpc(SendTo.Server)]
	public void GiveCardsFromDeckRpc()
	{
		Debug.Log("Giving cards from deck");

		//Shuffle deck first
		Card[] cards = transformWorld.GetComponentsInChildren<Card>();

		// Fisher-Yates shuffle: each index swaps with a random index from itself to the end.
		for (int i = 0; i < cards.Length; i++)
		{
			Card temp = cards[i];
			int rand = Random.Range(i, cards.Length);
			cards[i] = cards[rand];
			cards[rand] = temp;
		}

		//Iterate and give
		for (int i = 0; i < screenHandler.sliderGiveCards.value; i++)
		{
			foreach (PlayerData client in playerData)
			{
				// 999 marks a card no player owns. Cards go round-robin, e.g. slider 5 with 3
				// players deals 15 cards; First throws if no unowned card remains.
				Card card = cards.First(x => x.isSelectedByClient.Value == 999);
				card.isSelectedByClient.Value = client.playerID.Value;
				//Send card to client[x]
				SendCardToHandRpc(client.playerID.Value, card.NetworkObjectId);
			}
		}
	}

	[Rpc(SendTo.ClientsAndHost)]
	public void SendCardToHandRpc(ulong client, ulong networkObjectId)
	{
		// Sent to everyone, but only the addressed client moves the card.
		if (client != NetworkManager.Singleton.LocalClientId)
		{
			return;
		}

		//Player is us!
		Card card = transformWorld.GetComponentsInChildren<Card>().First(x => x.NetworkObjectId == networkObjectId);
		card.NotifyServerOfDropRpc(NetworkManager.Singleton.LocalClientId, Vector2.zero);

		// Converts slot 0's screen position into the world rect's local space, then tweens the
		// card there over 0.2 seconds.
		GameObject player = boardSlots[0];
		RectTransformUtility.ScreenPointToLocalPointInRectangle(
			transformWorld as RectTransform,
			RectTransformUtility.WorldToScreenPoint(null, player.transform.position),
			null,
			out Vector2 spawnPosition
			);

		LeanTween.move(card.transform as RectTransform, spawnPosition, 0.2f).setEaseInSine();
	}

	[Rpc(SendTo.Server)]
	public void PlayerReadyRpc(string pName, ulong playerId)
	{
		Debug.Log("Player is ready and loaded! Name: " + pName + ", playerId: " + playerId);
		// The server looks the player object up by the id the client sent.
		PlayerData foundPlayer = NetworkManager.Singleton.ConnectedClients[playerId].PlayerObject.GetComponent<PlayerData>();
		foundPlayer.playerID.Value = playerId;
		foundPlayer.username.Value = pName;
		foundPlayer.playerReady.Value = true;

		SendToClientsPlayerReadyRpc(pName, playerId);
		return;
	}

	[Rpc(SendTo.ClientsAndHost)]
	public void SendToClientsPlayerReadyRpc(string pName, ulong playerId)
	{
		// The sending client already registered itself during its own sync.
		if(NetworkManager.Singleton.LocalClientId == playerId)
		{
			//Skip because it's us
			Debug.Log("Server accepted our sync!");
			return;
		}

		Debug.Log("Server said " + pName + " is ready and loaded!");
		PlayerData foundPlayer = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(playerId).GetComponent<PlayerData>();
		playerData.Add(foundPlayer);

		// Relies on boardPlacement already being set on that player object; only label and name
		// colour change here.
		GameObject playerBoard = foundPlayer.boardPlacement;

		foundPlayer.SetNameColor(pName);
		playerBoard.GetComponentInChildren<TMP_Text>().text = pName;
	}

	private void PlayerConnected(ulong sender)
	{
	}

	public GameObject AddPlayerToBoard()
	{
		Debug.Log("Adding them to board! Waiting for synchronization...");

		// Takes the first inactive slot; Find returns null when every slot is active.
		GameObject spawnPlace = boardSlots.Find(b => !b.activeSelf);

		spawnPlace.SetActive(true);
		return spawnPlace;
	}

	public void RemovePlayerFromBoard(GameObject board, PlayerData player)
	{
		// Leaves the slot inactive and relabelled so AddPlayerToBoard can hand it out again.
		playerData.Remove(player);
		board.SetActive(false);
		board.GetComponentInChildren<TMP_Text>().text = "Waiting for sync..";
	}
}
