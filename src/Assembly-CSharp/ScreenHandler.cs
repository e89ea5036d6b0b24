/*
 * Runs the start menu. The name field drives gradient styling and picture animations through
 * LeanTween. The host and client buttons start the NetworkManager and hide the menu. The host can
 * toggle a settings panel whose sliders update their labels. GetUsernameGradient is also called
 * from PlayerData, so both the menu field and the board names share the same colorGradients table.
 */
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

public class ScreenHandler : MonoBehaviour
{
    public GameHandler gameHandler;
    public NetworkManager networkManager;
    public UnityTransport networkTransport;
    [Header("Menu")]
    public GameObject menuView;
    public TMP_Text textTitle, inputNameTextField, textVersion;
    public TMP_InputField inputName, inputIP;
    /// <summary>
    /// Must hold at least four entries, because GetUsernameGradient reads indices 0 to 3 and
    /// OnNameValueChanged reads index 1 directly.
    /// </summary>
    public TMP_ColorGradient[] colorGradients;
    [Space]
    public RectTransform rectTim, rectSimon;
    [Header("Host settings")]
    public Canvas canvasHost;
    public CanvasGroup canvasHostGroup;
    public TMP_Text textDecks, textGiveCards;
    public Slider sliderDecks, sliderGiveCards;
    public Toggle toggleAllowFlip;

    private void Awake()
    {
        // Awake runs before Start, so any tweens still around are cleared before Start creates the
        // title tweens.
        LeanTween.reset();
    }

    void Start()
    {
        // Grows the title to 1.4× over 1 second and back again, forever; the rotation below loops
        // the same way.
        LeanTween.scale(textTitle.gameObject, new Vector3(1.4f, 1.4f, 1.4f), 1).setLoopPingPong();
        LeanTween.rotateAround(textTitle.gameObject, Vector3.forward, 14, 1).setLoopPingPong();

        // The slider value is ignored here; only a key is passed, and HostSliderValueChanged reads
        // the slider itself.
        sliderDecks.onValueChanged.AddListener((float value) => { HostSliderValueChanged("decks"); });
        sliderGiveCards.onValueChanged.AddListener((float value) => { HostSliderValueChanged("dela"); });
        textVersion.text = "Version: " + Application.version;
    }

    private void Update()
    {
        // NetworkManager.Singleton is null until a NetworkManager exists, so it is checked before
        // reading IsHost; the panel therefore toggles only on the host.
        if (Input.GetKeyDown(KeyCode.Q) && NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost)
        {
            ShowOrHideHostSettings();
        }
    }
    /// <summary>
    /// Branch order matters, since the first match wins. For example, "orinzest" also contains
    /// "orin", but its own branch comes earlier and replaces the text. Any name matching none of
    /// the substrings resets both pictures.
    /// </summary>
    public void OnNameValueChanged()
    {
        var inputNameText = this.inputName.text;//Get original username
        //Thingys :D
        if (inputNameText.IndexOf("nova", System.StringComparison.OrdinalIgnoreCase) >= 0
            || inputNameText.IndexOf("quokka", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            this.inputNameTextField.enableVertexGradient = true;
            this.inputNameTextField.colorGradientPreset = this.GetUsernameGradient("nova");
            // This runs on every edit, so the activeSelf guard keeps the slide from restarting
            // while the name still matches.
            if (!this.rectSimon.gameObject.activeSelf)
            {
                this.rectSimon.gameObject.SetActive(true);
                // Slides the picture 300 units down from wherever it sits, over 2 seconds.
                LeanTween.value(this.rectSimon.gameObject, this.rectSimon.anchoredPosition, this.rectSimon.anchoredPosition + new Vector2(0, -300), 2).setOnUpdate((Vector2 val) => { this.rectSimon.anchoredPosition = val; });
            }
        }
        else if (inputNameText.IndexOf("rex", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            this.inputNameTextField.enableVertexGradient = true;
            this.inputNameTextField.colorGradientPreset = this.GetUsernameGradient("rex");
            if (!rectTim.gameObject.activeSelf)
            {
                this.rectTim.gameObject.SetActive(true);
                //Rotate the hammer TIME
                LeanTween.rotateAround(this.rectTim, Vector3.forward, 360, 2).setLoopClamp();
                // After a 1-second delay, moves to (775, 0) over 1 second with a bounce ease, then
                // ping-pongs back and forth.
                LeanTween.value(this.rectTim.gameObject, this.rectTim.anchoredPosition, new Vector2(775, 0), 1).setOnUpdate((Vector2 val) => { this.rectTim.anchoredPosition = val; }).setEaseInBounce().setDelay(1).setLoopPingPong();
            }
        }
        else if (inputNameText.IndexOf("orinzest", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            this.inputName.text = "mr.coder";
            this.inputNameTextField.enableVertexGradient = true;
            this.inputNameTextField.colorGradientPreset = this.GetUsernameGradient("orin");
        }
        else if (inputNameText.IndexOf("orin", System.StringComparison.OrdinalIgnoreCase) >= 0
            || inputNameText.IndexOf("dunewalker", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            this.inputNameTextField.enableVertexGradient = true;
            // Index 1 is the same gradient that GetUsernameGradient returns for its "orin" key.
            this.inputNameTextField.colorGradientPreset = this.colorGradients[1];
        }
        else
        {
            this.inputNameTextField.enableVertexGradient = false;

            //Cancel all animations relating to the pictures
            LeanTween.cancel(this.rectTim.gameObject);
            LeanTween.cancel(this.rectSimon.gameObject);

            this.rectSimon.gameObject.SetActive(false);
            this.rectTim.gameObject.SetActive(false);
            // These are the start positions the slides begin from on the next match; the Vector3
            // values are converted to Vector2 and z is dropped.
            this.rectSimon.anchoredPosition = new Vector3(-795, 776);
            this.rectTim.anchoredPosition = new Vector3(775, -830);
            this.rectTim.rotation = Quaternion.identity;
        }
    }

    public void BackToMenu()
    {
        this.menuView.SetActive(true);
    }

    public void ButtonStartHost()
    {
        // An empty name blocks starting; the host path and the client path apply the same check.
        if (this.inputName.text.Length <= 0) return;
        Debug.Log("Playing as host! Name: " + this.inputName.text);

        //Cancel all animations relating to the pictures
        LeanTween.cancel(this.rectTim.gameObject);
        LeanTween.cancel(this.rectSimon.gameObject);

        this.networkManager.StartHost();
        this.menuView.SetActive(false);
    }

    public void ButtonStartClient()
    {
        if (this.inputName.text.Length <= 0) return;
        Debug.Log("Playing as client! Name: " + this.inputName.text);

        //Cancel all animations relating to the pictures
        LeanTween.cancel(this.rectTim.gameObject);
        LeanTween.cancel(this.rectSimon.gameObject);

        // The address must be written to the transport before StartClient, which connects using
        // the current ConnectionData.
        this.networkTransport.ConnectionData.Address = this.inputIP.text;
        this.networkManager.StartClient();
        this.menuView.SetActive(false);
    }

    public void ShowOrHideHostSettings()
    {
        //If visible, hide
        if (canvasHostGroup.alpha == 1)
        {
            LeanTween.alphaCanvas(canvasHostGroup, 0, 0.2f);

            canvasHostGroup.interactable = false;
            canvasHostGroup.blocksRaycasts = false;
        }
        else
        {
            LeanTween.alphaCanvas(canvasHostGroup, 1, 0.2f);
            canvasHostGroup.interactable = true;
            canvasHostGroup.blocksRaycasts = true;
        }

    }

    public void HostSliderValueChanged(string whatToChange)
    {
        // Keys other than the two wired in Start fall through and change nothing.
        switch (whatToChange)
        {
            case "decks":
                textDecks.text = "Hur många kortlekar? - " + sliderDecks.value.ToString();
            break;
            case "dela":
                textGiveCards.text = "Hur många kort ska alla få? - " + sliderGiveCards.value.ToString();
            break;
            default:
            break;
        }
    }
    /// <summary>
    /// Maps four fixed keys to indices 0 to 3 and returns null for any other key; PlayerData
    /// assigns the result straight to the text.
    /// </summary>
    public TMP_ColorGradient GetUsernameGradient(string secret)
    {
        switch (secret)
        {
            case "dev":
                return this.colorGradients[0];
            case "orin":
                return this.colorGradients[1];
            case "nova":
                return this.colorGradients[2];
            case "rex":
                return this.colorGradients[3];
            default:
                return null;
        }
    }

    public void ButtonQuit()
    {
        // Has no effect inside the Unity editor; it closes only a built player.
        Application.Quit();
    }
}
