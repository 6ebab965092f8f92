/*
 * Holds the lobby's UI panels and exposes a static instance, set in Awake. On start it shows the
 * loading screen with a connecting message. Its helpers either hide every panel or toggle only the
 * main menu.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLauncher : MonoBehaviour
{
    public GameObject loadingScreen;
    public GameObject menuScreen;
    public GameObject roomScreen;
    public GameObject errorScreen;
    public GameObject roomBrowserScreen;
    public TMP_Text loadingText;
    public TMP_Text errorText;
    public InputField createRoomInput;
    public InputField joinRoomInput;

    public Text roomNameText;
    public Text playerNameLabel;

    private List<Text> allPlayerNames = new List<Text>();


    public GameObject nameInputScreen;
    public Text nameInput;
    private bool hasSetNickname;

    public string levelToPlay;
    public GameObject startButton;

    public GameObject roomTestButton;

    /// <summary>
    /// This static player count starts at one and is shared by every instance.
    /// </summary>
    public static int NumOfPlayers = 1;

    public static GameLauncher instance;

    void Awake()
    {
        // The last GameLauncher to wake overwrites the instance.
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        loadingScreen.SetActive(true);
        loadingText.text = "Connecting to network...";
    }

    /// <summary>
    /// Hides all six panels; callers are expected to enable the one they need afterwards.
    /// </summary>
    void CloseAllMenu()
    {
        menuScreen.SetActive(false);
        errorScreen.SetActive(false);
        loadingScreen.SetActive(false);
        roomScreen.SetActive(false);
        roomBrowserScreen.SetActive(false);
        nameInputScreen.SetActive(false);
    }

    void EnableMainMenu()
    {
        menuScreen.SetActive(true);
    }

    void DisableMainMenu()
    {
        menuScreen.SetActive(false);

    }
}
