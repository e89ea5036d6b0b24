/*
 * Turns a UI card into a networked object that players drag across a shared canvas. Starting a
 * drag asks the server to record the dragging client in isSelectedByClient, and then every peer
 * scales the card up. Dropping the card sends the server a point, which it passes on to the other
 * peers so they can animate the card to match. Board positions travel as fractions of the parent
 * rect, so each peer scales them to its own layout. Flips and hidden state all go through
 * SetHidden, which swaps the sprite and the corner texts.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Card : NetworkBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Vector3 _offset;
    private GameHandler _gameHandler;
    public Sprite[] cardSprites;
    public Image imageCard;
    public TMPro.TMP_Text textLeftTop;
    public TMPro.TMP_Text textRightBottom;

    // boolean for isDragging
    private bool _isDragging;
    private Vector3 _startPosition;

    public NetworkVariable<Unity.Collections.FixedString32Bytes> cardName = new NetworkVariable<Unity.Collections.FixedString32Bytes>();
    public NetworkVariable<bool> isHidden = new NetworkVariable<bool>();
    /// <summary>
    /// IsAllowedToTouchCard treats 999 as a card that no client holds, so any client may start
    /// dragging it.
    /// </summary>
    public NetworkVariable<ulong> isSelectedByClient = new NetworkVariable<ulong>(999);

    /// <summary>
    /// Holds whether the pointer was inside the player area on the last drag update, so OnDrag
    /// reacts only when the pointer crosses that boundary.
    /// </summary>
    private bool wasLastOnBoard = false;

    [Rpc(SendTo.ClientsAndHost)]
    public void InitRpc(Vector3 animationPoint)
    {
        // Update and the drag handlers read _gameHandler, so this RPC has to reach the card before
        // they run.
        _gameHandler = GameObject.Find("-GameHandler").GetComponent<GameHandler>();

        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        LeanTween.move(transform.GetComponent<RectTransform>(),  animationPoint, 0.55f).setEaseSpring();
        // A drop outside both areas returns the card to this target until a drag overwrites
        // _startPosition.
        _startPosition = animationPoint;
        UpdateCard();
    }

    public void UpdateCard()
    {
        Debug.Log("InitClientRpc");
        
        Debug.Log("name: " + cardName.Value.ToString());
        Debug.Log("Hidden: " + isHidden.Value.ToString());
        SetHidden(isHidden.Value);
        
        // The first character is dropped and the rest is shown as the rank, e.g. "H10" shows "10"
        // in both corners.
        string numberString = cardName.Value.ToString().Substring(1);
        textLeftTop.text = numberString;
        textRightBottom.text = numberString;
    }
    [Rpc(SendTo.Server)]
    public void NotifyServerOfDragRpc(ulong sender)
    {
        Debug.Log(sender.ToString() + " dragged");
        // The dragging client is replicated here, which makes IsAllowedToTouchCard fail on every
        // other peer.
        isSelectedByClient.Value = sender;
        NotifyClientsOfDragRpc();
    }
    [Rpc(SendTo.Server)]
    public void NotifyServerOfDropRpc(ulong sender, Vector2 dropPoint)
    {
        Debug.Log(sender.ToString() + " dropped");
        // The zero point is sent while the card crosses the player-area boundary and on a drop
        // into that area, so in those cases the card stays selected by the sender.
        if (dropPoint != Vector2.zero)
            isSelectedByClient.Value = 999;
        NotifyClientsOfDropRpc(sender, dropPoint);
    }
    [Rpc(SendTo.ClientsAndHost)]
    public void NotifyClientsOfDragRpc()
    {
        _startPosition = transform.position;
        LeanTween.scale(transform.GetComponent<RectTransform>(), Vector3.one * 1.2f, 0.2f).setEaseInSine();
    }
    [Rpc(SendTo.ClientsAndHost)]
    public void NotifyClientsOfDropRpc(ulong sender, Vector2 dropPoint)
    {
        LeanTween.scale(transform.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseInSine();
        // This point marks a drop outside both areas: peers only shrink the card, because the
        // dropping client has already reset its own position in OnEndDrag.
        if (dropPoint == new Vector2(-1337, -1337))
            return;
        
        // The sender has already placed the card locally, so only the other peers animate it.
        if (NetworkManager.Singleton.LocalClientId == sender)
            return;

        // snapback to players rectangle
        Vector2 position = Vector2.zero;
        RectTransform rect = GetComponent<RectTransform>();
        if (dropPoint == Vector2.zero)
        {
            // The sender's boardPlacement is converted from world to screen space and then into
            // the local space of the card's parent.
            PlayerData playerData = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(sender)
                .GetComponent<PlayerData>();
            GameObject playerArea = playerData.boardPlacement;
            Vector2 platform2D;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, RectTransformUtility.WorldToScreenPoint(null, playerArea.transform.position), null, out platform2D);
            
            LeanTween.move(transform.GetComponent<RectTransform>(), platform2D, 0.2f).setEaseInSine();
            
            return;
        }

        RectTransform parentTr = transform.parent as RectTransform;
        // The fraction is scaled to this peer's parent, e.g. (0.25, -0.1) in an 800x600 rect gives
        // (200, -60).
        position = new Vector2(dropPoint.x * parentTr.rect.width, dropPoint.y * parentTr.rect.height);
        LeanTween.value(rect.gameObject, rect.anchoredPosition, position, 0.2f).setOnUpdate((Vector2 val) =>
            {
                rect.anchoredPosition = val;
            })
            .setEaseInSine();
    }
    [Rpc(SendTo.Server)]
    public void NotifyServerOfFlipRpc(ulong sender)
    {
        NotifyClientsOfFlipRpc(sender);
    }
    [Rpc(SendTo.ClientsAndHost)]
    public void NotifyClientsOfFlipRpc(ulong sender)
    {
        Debug.Log($"{sender.ToString()} flipped card {cardName.Value}");
        // Each peer toggles from the replicated value, and only the host writes the new value back
        // through SetHidden.
        SetHidden(!isHidden.Value);
    }

    private void Update()
    {
        // A flip needs flipping enabled in the game, a local drag in progress and a right click in
        // this frame.
        if (!_gameHandler.allowFlipping.Value || !Input.GetMouseButtonDown(1) || !_isDragging) return;
        
        NotifyServerOfFlipRpc(NetworkManager.Singleton.LocalClientId);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The drag is refused only when another client holds the card and no local drag is in
        // progress.
        if (!IsAllowedToTouchCard() && !_isDragging)
            return;
        _isDragging = true;
        transform.SetAsLastSibling();
        NotifyServerOfDragRpc(NetworkManager.Singleton.LocalClientId);
        // Keeps the point where the card was grabbed under the cursor for the rest of the drag.
        _offset = transform.position - Input.mousePosition;
        _startPosition = transform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isSelectedByClient.Value != NetworkManager.Singleton.LocalClientId && !_isDragging)
            return;
        transform.position = Input.mousePosition + _offset;
        if (wasLastOnBoard != _gameHandler.areaPlayer.isMouseInsideArea)
        {
            wasLastOnBoard = _gameHandler.areaPlayer.isMouseInsideArea;
            // The card shows its face locally while inside the player area and hides it outside,
            // without replicating. The zero point makes the other peers move the card to this
            // player's board placement.
            SetHidden(!wasLastOnBoard, true);
            NotifyServerOfDropRpc(NetworkManager.Singleton.LocalClientId, Vector2.zero);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isSelectedByClient.Value != NetworkManager.Singleton.LocalClientId && !_isDragging)
            return;
        RectTransform parentTr = transform.parent as RectTransform;
        RectTransform tr = transform as RectTransform;
        // The anchored position becomes a fraction of the parent, e.g. (200, -60) in an 800x600
        // rect gives (0.25, -0.1).
        Vector2 pos = new Vector2(tr.anchoredPosition.x / parentTr.rect.width, tr.anchoredPosition.y / parentTr.rect.height);
        if (_gameHandler.areaPlayer.isMouseInsideArea)
        {
            if (isHidden.Value)
                SetHidden(false, true);
            NotifyServerOfDropRpc(NetworkManager.Singleton.LocalClientId, Vector2.zero);
        }
        else if (_gameHandler.areaBoard.isMouseInsideAreaWithOffset(transform.position))
        {
            SetHidden(isHidden.Value, true);
            NotifyServerOfDropRpc(NetworkManager.Singleton.LocalClientId, pos);
        }
        else
        {
            NotifyServerOfDropRpc(NetworkManager.Singleton.LocalClientId, new Vector2(-1337, -1337));
            transform.position = _startPosition;
        }

        _isDragging = false;
    }

    private void SetHidden(bool hidden, bool localFlip = false)
    {
        // Only the host writes the replicated flag, and localFlip changes the visuals on this peer
        // only.
        if (!localFlip && IsHost)
            isHidden.Value = hidden;
        textLeftTop.gameObject.SetActive(!hidden);
        textRightBottom.gameObject.SetActive(!hidden);
        string name = cardName.Value.ToString();
        // Index 4 is the back. Indexes 0 to 3 follow the first suit letter matched, in the order
        // H, S, C, D. A name with none of these letters keeps the previous sprite.
        if (hidden)
            imageCard.sprite = cardSprites[4];
        else if (name.Contains("H"))
            imageCard.sprite = cardSprites[0];
        else if (name.Contains("S"))
            imageCard.sprite = cardSprites[1];
        else if (name.Contains("C"))
            imageCard.sprite = cardSprites[2];
        else if (name.Contains("D"))
            imageCard.sprite = cardSprites[3];
    }

    private bool IsAllowedToTouchCard()
    {
        return isSelectedByClient.Value == NetworkManager.Singleton.LocalClientId
               || isSelectedByClient.Value == 999;
    }

    private bool IsHidden()
    {
        return !textLeftTop.gameObject.activeSelf;
    }
    private bool IsHiddenLocal()
    {
        // Returns true when the local text visibility disagrees with the replicated isHidden
        // value.
        return textLeftTop.gameObject.activeSelf == isHidden.Value;
    }
}
