// Unity's part of the game and no more: builds the scene and its prefabs with the fields that the
// scripts read (as the inspector would), loads it, turns typed lines into input, runs frames and
// prints what the screen shows. The tests load the same scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GameScene
{
    /// <summary>
    /// Build sets these as it makes the scene; Command and Screen read them, so they hold nothing
    /// until Load has run Build.
    /// </summary>
    public GameNetworkManager manager;
    public Button hostButton;
    public Button joinLocalButton;
    public GameLauncher launcher;
    public GameManager gameManager;
    public InputManager inputManager;
    public MyPlayerUI hud;
    public ScoreUI scoreUI;
    public CinemachineFreeLook freeLook;
    public Transform[] startPositions;

    /// <summary>
    /// Builds and loads the scene, then runs its first frame, as Unity shows it before any input.
    /// </summary>
    public static GameScene Load()
    {
        GameScene scene = new GameScene();
        // LoadScene first clears the last scene and the static state of Time, Input, Physics and
        // NetworkServer, so each Load starts from zero, and only then calls Build.
        Engine.LoadScene("Game", scene.Build);
        // Start is sent only from Step, so this frame starts every behaviour and runs its first
        // Update before the first typed line; Time.time is then 1/60 s, printed as t=0.02.
        Engine.Step();
        return scene;
    }

    /// <summary>
    /// The player of a connection (0: the host's, 1: the one who joined), or null.
    /// </summary>
    public static PlayerController Player(int connectionId)
    {
        // Null while the id is unknown or the connection has no identity yet; otherwise the
        // PlayerController on that identity's object, which may itself be null.
        return NetworkServer.connections.TryGetValue(connectionId, out NetworkConnectionToClient conn) && conn.identity != null
            ? conn.identity.GetComponent<PlayerController>()
            : null;
    }

    /// <summary>
    /// Command's move, look and jump lines call through this with ?., so they do nothing while
    /// there is no local player.
    /// </summary>
    public static PlayerController LocalPlayer => NetworkClient.localPlayer == null ? null : NetworkClient.localPlayer.GetComponent<PlayerController>();

    /// <summary>
    /// Runs inside Engine.LoadScene before the scene counts as loaded, so components added here get
    /// no Awake until Build is done and every field is set first, as the inspector would have it;
    /// order matters only where one step reads what another made.
    /// </summary>
    void Build()
    {
        // Must come before PlayerPrefab, which reads this name back to put the player on layer 8.
        LayerMask.SetLayerName(8, "Player");

        // Prefab marks these roots, so LoadScene leaves them and all their children out of the
        // scene: they never wake and live on only through Instantiate, which remaps references
        // inside the copied hierarchy and leaves others, such as particle, pointing at the prefab.
        GameObject particle = Prefab("PowerParticle");
        particle.AddComponent<ParticleSystem>();
        GameObject grabThrowEffect = Prefab("GrabThrowEffect");
        grabThrowEffect.AddComponent<NetworkIdentity>();
        grabThrowEffect.AddComponent<ParticleSystem>();
        GameObject powerSpawner = Prefab("PowerSpawner");
        powerSpawner.AddComponent<NetworkIdentity>();
        PowerSpawner spawner = powerSpawner.AddComponent<PowerSpawner>();
        // Set writes private serialized fields; both power prefabs share the one particle prefab
        // and the one grab-throw effect prefab.
        Set(spawner, "birdPowerPrefab", PowerPrefab<BirdPower>("BirdPower", particle, grabThrowEffect));
        Set(spawner, "teleportationPowerPrefab", PowerPrefab<GhostPower>("TeleportationPower", particle, grabThrowEffect));

        GameObject network = new GameObject("NetworkManager");
        manager = network.AddComponent<GameNetworkManager>();
        manager.playerPrefab = PlayerPrefab();
        Set(manager, "powerSpawnerGo", powerSpawner);
        network.AddComponent<UiInterestManagement>();

        // Both at y 0 on the ground's top face, 4 units apart on z; yaw 0 faces +z and yaw 180
        // faces -z, so the two starts face each other.
        startPositions = new[] { StartPosition("Start 1", -2f, 0f), StartPosition("Start 2", 2f, 180f) };

        AutoConnect autoConnect = new GameObject("ConnectButtons").AddComponent<AutoConnect>();
        // The chained assignment gives AutoConnect and this class the same Button, so Command's
        // host and join lines click exactly what AutoConnect holds.
        hostButton = autoConnect.hostButton = Child(autoConnect.gameObject, "Host").AddComponent<Button>();
        joinLocalButton = autoConnect.joinLocalButton = Child(autoConnect.gameObject, "JoinLocal").AddComponent<Button>();

        launcher = new GameObject("GameLauncher").AddComponent<GameLauncher>();
        // Hidden at first; Screen prints loadingText's text while there is no local player,
        // whether or not this screen is shown.
        launcher.loadingScreen = Child(launcher.gameObject, "LoadingScreen");
        launcher.loadingScreen.SetActive(false);
        launcher.loadingText = Child(launcher.loadingScreen, "LoadingText").AddComponent<TMP_Text>();

        gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        inputManager = new GameObject("InputManager").AddComponent<InputManager>();

        ProceduralScene level = new GameObject("ProceduralScene").AddComponent<ProceduralScene>();
        level.grids = new[] { GroundTile("Ground A"), GroundTile("Ground B") };
        level.levelSize = 2;

        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 4f, -10f);
        camera.AddComponent<Camera>();
        freeLook = camera.AddComponent<CinemachineFreeLook>();
        // Orbits are height and radius from top to bottom: 6 and 2, 3 and 4, 0.5 and 2; Screen
        // prints the first one's height, 6 at the start, as orbit.
        freeLook.m_Orbits = new[] { new CinemachineFreeLook.Orbit(6f, 2f), new CinemachineFreeLook.Orbit(3f, 4f), new CinemachineFreeLook.Orbit(0.5f, 2f) };

        BuildHud();

        scoreUI = new GameObject("ScoreUI").AddComponent<ScoreUI>();
        scoreUI.p1_score = Text(scoreUI.gameObject, "P1", "0");
        scoreUI.p2_score = Text(scoreUI.gameObject, "P2", "0");
        scoreUI.loadingScreen = Child(scoreUI.gameObject, "WaitingForOpponent");
        scoreUI.loadingScreen.SetActive(false);
    }

    void BuildHud()
    {
        GameObject ui = new GameObject("HUD");
        ui.AddComponent<AudioSource>();
        hud = ui.AddComponent<MyPlayerUI>();
        hud.onChangeSelection_clip = Clip("selection");
        hud.powerSlots = new List<Slot>();
        for (int i = 1; i <= 3; i++)
        {
            GameObject slot = Child(ui, "Slot " + i);
            hud.powerSlots.Add(slot.AddComponent<Slot>());
            GameObject highlight = Child(slot, "Highlight");
            highlight.AddComponent<Image>().color = new Color(1f, 0.85f, 0f, 1f);
            highlight.AddComponent<Highlight>();
            GameObject fill = Child(slot, "Fill");
            fill.AddComponent<Image>().fillAmount = 0f;
            fill.AddComponent<Fill>();
            // Label sits on the text's own object, so Screen's GetComponentInChildren<Label> finds
            // it there while the label is active.
            Text(slot, "Label", "").gameObject.AddComponent<Label>();
        }
        hud.lifeBar = Child(ui, "LifeBar").AddComponent<Image>();
        Text(hud.lifeBar.gameObject, "LifeText", "");
        hud.runAbilityBar = Child(ui, "RunBar").AddComponent<Image>();
        Text(hud.runAbilityBar.gameObject, "RunText", "");
        hud.popUpPanel = Child(ui, "PopUp");
        hud.popUpMessage = Text(hud.popUpPanel, "Message", "");
        hud.mainMenuButton = Child(hud.popUpPanel, "MainMenu").AddComponent<Button>();
        // Hidden only after its children are made; Command's menu line and Screen's popup part
        // both depend on whether this panel itself is active.
        hud.popUpPanel.SetActive(false);
    }

    GameObject PlayerPrefab()
    {
        GameObject player = Prefab("Player");
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<Animator>();
        player.AddComponent<Rigidbody>();
        BoxCollider body = player.AddComponent<BoxCollider>();
        // Centred 1 up with height 2, the box spans y 0 to 2 from the player's origin at its feet.
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(1f, 2f, 1f);
        player.AddComponent<AudioSource>();
        UISound sound = player.AddComponent<UISound>();
        sound.validationSoundClip = Clip("validation");
        sound.alertSoundClip = Clip("alert");
        sound.respawnSoundClip = Clip("respawn");
        sound.winSoundClip = Clip("win");
        sound.loseSoundClip = Clip("lose");
        sound.scoreSoundClip = Clip("score");
        PlayerController controller = player.AddComponent<PlayerController>();

        controller.spine = Child(player, "Spine", new Vector3(0f, 1.2f, 0f)).transform;
        controller.flashLightObject = Child(controller.spine.gameObject, "FlashLight");
        controller.flashLightObject.AddComponent<AudioSource>();
        controller.flashLightObject.AddComponent<MeshRenderer>();
        controller.flashLightObject.AddComponent<FlashLight>().switchSound = Clip("switch", 0.1f);
        // The beam starts just in front of the body, so the body itself does not stop it.
        Light beam = Child(controller.flashLightObject, "Beam", new Vector3(0f, 0f, 0.6f)).AddComponent<Light>();
        // The beam starts dark; Screen reports the FlashLight's isActivated, not this intensity.
        beam.intensity = 0f;
        beam.range = 30f;
        controller.POV = Child(player, "POV", new Vector3(0f, 1.6f, 0f));

        GameObject canvas = Child(player, "OverheadCanvas", new Vector3(0f, 2.5f, 0f));
        canvas.AddComponent<UILookAt>();
        controller.overHeadLifeBar = Child(canvas, "LifeBar").AddComponent<Image>();
        controller.overHeadLifeBar.color = new Color(0f, 1f, 0f, 1f);
        // displayNameText is private, so Set writes it here and Screen reads it back with Get.
        Set(controller, "displayNameText", Text(canvas, "Name", ""));
        controller.discoveryText = Text(player, "DiscoveryText", "Opponent in sight!").gameObject;
        controller.discoveryText.SetActive(false);

        // The top checker sits 0.1 above the body's top and 0.4 ahead; the bottom one 0.1 above
        // the feet and 0.4 behind.
        controller.ladderCheckerTop = Child(player, "LadderCheckerTop", new Vector3(0f, 2.1f, 0.4f));
        controller.ladderCheckerBottomBack = Child(player, "LadderCheckerBottomBack", new Vector3(0f, 0.1f, -0.4f));
        controller.goDownThreshold = 1.5f;
        Child(player, "Body").AddComponent<SkinnedMeshRenderer>();

        GameObject footsteps = Child(player, "FootSteps");
        footsteps.AddComponent<AudioSource>();
        // footstep_Clip is private; PlayerFootSteps picks Random.Range(0, 2), so either of these
        // two 0.2 s clips.
        Set(footsteps.AddComponent<PlayerFootSteps>(), "footstep_Clip", new[] { Clip("footstep 1", 0.2f), Clip("footstep 2", 0.2f) });
        return player;
    }

    /// <summary>
    /// Every field set below belongs to Power, since T is only known to derive from it, so the same
    /// wiring serves BirdPower and GhostPower.
    /// </summary>
    GameObject PowerPrefab<T>(string name, GameObject particle, GameObject grabThrowEffect) where T : Power
    {
        GameObject prefab = Prefab(name);
        prefab.tag = "Power";
        prefab.AddComponent<NetworkIdentity>();
        // Nothing here walks a player forward, so the pickup trigger covers the whole square where
        // powers appear (x and z in [-20, 20)): a player at a start position is inside it.
        BoxCollider trigger = prefab.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        // Half-width 42: from a power at x -20, z 20 the farther start, at z -2, is 20 and 22
        // units off, well inside; the 4-high box reaches 2 above and below the power.
        trigger.size = new Vector3(84f, 4f, 84f);
        prefab.AddComponent<MeshRenderer>();
        prefab.AddComponent<AudioSource>();
        T power = prefab.AddComponent<T>();
        power.onGrabPower_clip = Clip("grab power");
        power.onUsePower_clip = Clip("use power");
        power.onConsumedPower_clip = Clip("power consumed");
        power.grabThrowEffect = grabThrowEffect;
        power.powerEffect = Child(prefab, "PowerEffect");
        power.powerEffect.AddComponent<ParticleSystem>();
        power.powerEffect.AddComponent<Light>();
        power.powerEffect.AddComponent<PowerEffect>().powerParticle = particle;
        power.tooltipUI = Text(prefab, "Tooltip", "Hold I to grab").gameObject;
        power.tooltipUI.SetActive(false);
        return prefab;
    }

    static GameObject GroundTile(string name)
    {
        GameObject tile = Prefab(name);
        tile.tag = "Ground";
        tile.AddComponent<MeshRenderer>();
        BoxCollider box = tile.AddComponent<BoxCollider>();
        // Centre 0.5 down with height 1 puts the top face at y 0, where the start positions stand,
        // over a 20 by 20 square.
        box.center = new Vector3(0f, -0.5f, 0f);
        box.size = new Vector3(20f, 1f, 20f);
        return tile;
    }

    static Transform StartPosition(string name, float z, float yaw)
    {
        GameObject start = new GameObject(name);
        start.transform.position = new Vector3(0f, 0f, z);
        start.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        start.AddComponent<NetworkStartPosition>();
        return start.transform;
    }

    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        // Only the root is marked: LoadScene checks each object's root once Build ends, so
        // children that Child adds later are left out as well.
        Engine.Prefab(prefab);
        return prefab;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        GameObject child = new GameObject(name);
        // Parent first, then the local position, so the offset counts from the parent's origin,
        // which it equals by default.
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        return child;
    }

    static TMP_Text Text(GameObject parent, string name, string text)
    {
        TMP_Text label = Child(parent, name).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    static AudioClip Clip(string name, float length = 0.5f)
    {
        // The length is how long AudioSource.isPlaying stays true after Play: 0.5 s unless given,
        // as with the 0.1 s switch or the 0.2 s footsteps.
        return new AudioClip(name, length);
    }

    // A private [SerializeField] field, as the inspector sets it.
    public static void Set(object target, string field, object value)
    {
        // Only non-public instance fields the runtime type itself can see are found, so not a
        // public one or a private one of a base class; an unknown name makes GetField return null
        // and the call throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static T Get<T>(object target, string field)
    {
        // Same lookup as Set; a value that is not a T throws InvalidCastException.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Runs one typed line; an unknown or malformed one is said so and skipped.
    /// </summary>
    public void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Runs of spaces count as one; a blank line returns without any message.
        if (words.Length == 0)
        {
            return;
        }
        string verb = words[0];
        KeyCode key = KeyCode.None;
        // A key needs exactly two words and a case-sensitive KeyCode name that is defined and not
        // None: hold LeftShift works, hold leftshift and hold None do not.
        bool hasKey = words.Length == 2 && Enum.TryParse(words[1], out key) && Enum.IsDefined(key) && key != KeyCode.None;
        // Each word after the verb becomes a float, or NaN if it does not parse, with a dot as
        // decimal point in any culture.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // Also true with nothing after the verb, as All holds on an empty array.
        bool numeric = numbers.All(n => !float.IsNaN(n));
        // The single number truncated toward zero, else -1: wait 30 gives 30, wait 2.7 gives 2 and
        // then fails count == numbers[0] below, a bare wait gives -1.
        int count = (int)(numeric && numbers.Length == 1 ? numbers[0] : -1);

        if (words.Length == 1 && verb == "host")
        {
            hostButton.Click();
        }
        else if (words.Length == 1 && verb == "join")
        {
            joinLocalButton.Click();
        }
        else if (words.Length == 1 && verb == "menu")
        {
            if (hud.popUpPanel.activeSelf)
            {
                hud.mainMenuButton.Click();
            }
            else
            {
                Console.WriteLine("menu: no popup is shown");
            }
        }
        else if (hasKey && verb == "hold")
        {
            // Key and click lines only change Input's state; nothing reacts until a wait runs
            // Step, and a press lasts one frame.
            Input.Hold(key);
        }
        else if (hasKey && verb == "release")
        {
            Input.Release(key);
        }
        else if (hasKey && verb == "press")
        {
            Input.Press(key);
        }
        else if (verb == "click" && count >= 0 && count <= 2 && count == numbers[0])
        {
            Input.Click(count);
        }
        else if (numeric && numbers.Length == 2 && (verb == "move" || verb == "look"))
        {
            // Unlike key lines these call the handlers at once, between frames; look reaches both
            // the InputManager and the local player, move only the player.
            InputAction.CallbackContext context = new InputAction.CallbackContext(new Vector2(numbers[0], numbers[1]));
            if (verb == "look")
            {
                inputManager.OnLook(context);
                LocalPlayer?.OnLook(context);
            }
            else
            {
                LocalPlayer?.OnMove(context);
            }
        }
        else if (numeric && numbers.Length == 1 && verb == "jump")
        {
            LocalPlayer?.OnJump(new InputAction.CallbackContext(numbers[0]));
        }
        else if (verb == "wait" && count >= 0 && count == numbers[0])
        {
            // Only wait prints the screen; wait 0 runs no frame and just prints it.
            Engine.Step(count);
            Console.WriteLine(Screen());
        }
        else
        {
            Console.WriteLine("unknown or malformed line, skipped: " + line);
        }
    }

    /// <summary>
    /// One line of what the screen shows.
    /// </summary>
    public string Screen()
    {
        // Game time with two decimals: after Load's single frame, 1/60 s shows as t=0.02.
        string time = string.Format(CultureInfo.InvariantCulture, "t={0:0.00}", Time.time);
        PlayerController player = LocalPlayer;
        if (player == null)
        {
            return time + " | " + launcher.loadingText.text;
        }
        // With an empty label, a FillAmount of 0 and no highlight a slot prints as [ 0.00]; a
        // highlighted one ends in *.
        string slots = string.Join(" ", hud.powerSlots.Select(slot => string.Format(CultureInfo.InvariantCulture, "[{0} {1:0.00}{2}]",
            slot.GetComponentInChildren<Label>().GetComponent<TMP_Text>().text, slot.FillAmount, slot.IsHighlighted ? " *" : "")));
        List<string> parts = new List<string>
        {
            time,
            Get<TMP_Text>(player, "displayNameText").text,
            "life " + hud.lifeBarText.text,
            "run " + hud.runAbilityBarText.text,
            "slots " + slots,
            "score " + scoreUI.p1_score.text + ":" + scoreUI.p2_score.text,
            "seen " + (player.discoveryText.activeSelf ? "yes" : "no"),
            "light " + (player.flashLightObject.GetComponent<FlashLight>().isActivated ? "on" : "off"),
            "orbit " + freeLook.m_Orbits[0].m_Height.ToString(CultureInfo.InvariantCulture),
        };
        if (scoreUI.loadingScreen.activeSelf)
        {
            parts.Add("waiting for an opponent");
        }
        if (hud.popUpPanel.activeSelf)
        {
            parts.Add("popup: " + hud.popUpMessage.text);
        }
        return string.Join(" | ", parts);
    }
}
