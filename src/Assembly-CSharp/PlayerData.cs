/*
 * Keeps each player's networked ID, ready flag and username, and ties the player to a board slot
 * owned by the GameHandler scene object. When a player that is not yet ready spawns on a machine
 * that doesn't own it, OnNetworkSpawn asks GameHandler for a placement and stores it.
 * OnNetworkDespawn hands that same placement back. SetNameColor styles the text inside that
 * placement, so it needs the placement to be set first.
 */
using Unity.Netcode;
using UnityEngine;


public class PlayerData : NetworkBehaviour
{
    /// <summary>
    /// Starts at 99 on every instance until a new value is written and synced.
    /// </summary>
    public NetworkVariable<ulong> playerID = new NetworkVariable<ulong>(99);
    /// <summary>
    /// Chooses the path in OnNetworkSpawn: true means the player is treated as already loaded, and
    /// no board slot is requested.
    /// </summary>
    public NetworkVariable<bool> playerReady = new NetworkVariable<bool>(false);
    public NetworkVariable<Unity.Collections.FixedString32Bytes> username = new NetworkVariable<Unity.Collections.FixedString32Bytes>("Who dis?");
    /// <summary>
    /// Set only in OnNetworkSpawn for a player that is neither ready nor locally owned; otherwise
    /// it stays at whatever the inspector gave it.
    /// </summary>
    public GameObject boardPlacement;


    public override void OnNetworkSpawn()
    {
        //ALL PLAYERS!
        if (this.playerReady.Value)
        {
            //Loading player from save
            Debug.Log("Loading player: " + this.username.Value.ToString());
        }
        else
        {
            //First time playing
            if (IsOwner)//ME!
            {
                Debug.Log("Loading and spawning client..");
            }
            else
            {
                Debug.Log("New player connected! Spawning them..");
                // Looks the handler up by object name each time, so a scene without "-GameHandler"
                // throws here.
                this.boardPlacement = GameObject.Find("-GameHandler").GetComponent<GameHandler>().AddPlayerToBoard();
            }
        }
        base.OnNetworkSpawn();
    }

    public override void OnNetworkDespawn()
    {
        if (IsOwner)
        {
            Debug.Log("Despawning client and resetting board");
        }
        else
        {
            // Returns the placement stored at spawn, together with this component, so GameHandler
            // can clear that slot.
            GameObject.Find("-GameHandler").GetComponent<GameHandler>().RemovePlayerFromBoard(this.boardPlacement, this);
        }

        base.OnNetworkDespawn();
    }

    public bool DoWeOwnThisPlayer()
    {
        return IsOwner;
    }

    /// <summary>
    /// Tests run top to bottom and the first matching substring wins, ignoring case. A name that
    /// matches none leaves the text's current gradient settings untouched rather than turning the
    /// gradient off.
    /// </summary>
    public void SetNameColor(string value)
    {
        var screenHandler = GameObject.Find("-ScreenHandler").GetComponent<ScreenHandler>();
        // Reads the first TMP_Text under the stored placement, so boardPlacement must already be
        // assigned.
        var textName = this.boardPlacement.GetComponentInChildren<TMPro.TMP_Text>();
        //Thingys :D
        if (value.IndexOf("nova", System.StringComparison.OrdinalIgnoreCase) >= 0
            || value.IndexOf("quokka", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            textName.enableVertexGradient = true;
            textName.colorGradientPreset = screenHandler.GetUsernameGradient("nova");
        }
        else if (value.IndexOf("rex", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            textName.enableVertexGradient = true;
            textName.colorGradientPreset = screenHandler.GetUsernameGradient("rex");
        }
        else if (value.IndexOf("mr.coder", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            textName.enableVertexGradient = true;
            textName.colorGradientPreset = screenHandler.GetUsernameGradient("dev");
        }
        else if (value.IndexOf("orin", System.StringComparison.OrdinalIgnoreCase) >= 0
            || value.IndexOf("dunewalker", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            textName.enableVertexGradient = true;
            textName.colorGradientPreset = screenHandler.GetUsernameGradient("orin");
        }
    }

}
