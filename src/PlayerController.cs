/*
 * Runs one networked player in a Mirror game. It turns Input System callbacks and key polling into
 * movement, jumping, crouching, climbing, flashlight use, opponent detection, damage, scoring and
 * power pickup. Only the copy with authority reads input in Update and LateUpdate and pushes its
 * state to the server through Commands, which write SyncVars and SyncLists. Other copies read
 * those synced values to mirror animation, visibility, spine angle and flashlight. Server-side
 * effects come back through Srv methods that call ClientRpc or TargetRpc methods. Awake must fetch
 * components before Start, which records the camera noise gains that the camera shake later
 * restores.
 */
using Cinemachine;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PlayerController : NetworkBehaviour
{
    #region Variables

    // The private serialized variables can be exposed to other game objects.
    // parameters specific to the PlayerController script
    bool readyToJump = false;
    [HideInInspector]
    public bool onGround = true;
    [HideInInspector]
    public float groundRayDistance = 2f;
    private Vector2 moveDirection;
    private float jumpDirection;
    private Vector2 lookDirection;
    /// <summary>
    /// Scales the raw look delta into degrees in HandleSpineRotation. For example, an 8-unit
    /// horizontal delta adds 2 degrees of yaw.
    /// </summary>
    private float sensitivityX = 0.25f;
    private float sensitivityY = 0.25f;
    /// <summary>
    /// Upper bound for desiredSpeed in Move; a full-length input gives exactly this value, with the
    /// sign taken from the vertical input.
    /// </summary>
    public float maxForwardSpeed = 25f;
    public float turnSpeed = 350f;
    private float jumpForce = 2750f;
    private float desiredSpeed;
    private float forwardSpeed;
    /// <summary>
    /// Used while move input is present, and groundDecel when it is not. From rest, reaching 25
    /// takes 1.25 s, while stopping from 25 takes about 0.36 s.
    /// </summary>
    private const float groundAccel = 20f;
    private const float groundDecel = 70f;
    /// <summary>
    /// Running pitch and yaw of the spine, kept across frames and clamped to plus or minus 70
    /// degrees on each axis.
    /// </summary>
    private Vector3 lastLookDirection;
    private Vector3 spineRotation;

    // Parts of the robot model
    public Transform spine;

    public GameObject flashLightObject;
    /// <summary>
    /// Written on the server from the owner's spine angles every frame, and applied to the spine of
    /// non-authority copies in LateUpdate.
    /// </summary>
    [SyncVar]
    [SerializeField]
    private Vector3 spineLocalAngleToPass;
    // Private components necessary for most actions the PlayerController script performs
    private Animator animator;
    private Rigidbody rb;
    private FlashLight flashLight;
    [HideInInspector]
    public CinemachineFreeLook cinemachineFreeLookCamera;

    [HideInInspector]
    public bool isUsingPower = false;

    [HideInInspector]
    public bool isCrouching = false;

    [SerializeField]
    public readonly SyncList<bool> isWinner = new SyncList<bool> { false };

    #region PowerRelated_Variables
    /// <summary>
    /// The opponent counts as seen when the angle between this body's forward and the line to the
    /// opponent's POV is under 60 degrees, a 120-degree cone.
    /// </summary>
    private const float FOUND_ANGLE = 60f;

    public GameObject POV;
    public int score = 0;

    [HideInInspector]
    public MyPlayerUI playerUI;
    /// <summary>
    /// Fraction removed from the 0 to 1 life fill per hit, so a full bar drains in about 20 hits.
    /// </summary>
    private const float DAMAGE_RATE = 0.05f;

    public Image overHeadLifeBar;

    public float lifeUI;
    private const int MAX_POWER_COUNT = 3;
    /// <summary>
    /// Both rates are passed with Time.deltaTime to the playerUI run-ability methods; draining is
    /// 20 times faster than recovery.
    /// </summary>
    private const float RUN_ABILITY_DROP_RATE = 0.75f;
    private const float RUN_ABILITY_RECOVERY_RATE = 0.0375f;
    private PlayerFootSteps playerFootSteps;

    #endregion

    #region SoundRelated_Variables

    /// <summary>
    /// Walking uses a random volume between the min and max and a 0.3 step distance. Running uses a
    /// fixed 0.3 volume and a shorter 0.125 step distance, so steps come more often.
    /// </summary>
    private float run_Volume = 0.3f;
    private float walk_Volume_Min = 0.1f;
    private float walk_Volume_Max = 0.2f;

    private float walk_Step_Distance = 0.3f;
    private float run_Step_Distance = 0.125f;

    #endregion

    #region UI_Related_Variables

    /// <summary>
    /// Saved in Awake and Start so that TargetShowInfo can restore the bar color and name after
    /// Update blanks them on remote copies.
    /// </summary>
    private Color initialOverHeadLifeBarColor;
    private string initialName;

    public GameObject discoveryText;

    private ScoreUI scoreUI;

    #endregion

    #region CameraShakingRelated_Variables

    [HideInInspector]
    public SkinnedMeshRenderer[] skinnedMeshRenderers;

    /// <summary>
    /// One slot per FreeLook rig, indexes 0 to 2, filled in Start and written back by
    /// CoolDownCamera after a shake.
    /// </summary>
    private float[] INITIAL_AMPLITUDE_SHAKE = new float[3];
    private float[] INITIAL_FREQUENCY_SHAKE = new float[3];

    /// <summary>
    /// Noise gains applied to all three rigs while shaking; CAMERA_COOLDOWN is the wait in seconds
    /// before the initial gains come back.
    /// </summary>
    private const float AMPLITUDE_SHAKE = 4;
    private const float FREQUENCY_SHAKE = 10;
    private const float CAMERA_COOLDOWN = 3;

    #endregion

    private UISound uiSound;

    
    #endregion

    #region Awake_Start
    /// <summary>
    /// FindObjectOfType returns a single scene object, so every player instance shares the one
    /// FreeLook camera and ScoreUI found here. flashLightObject and overHeadLifeBar must be
    /// assigned in the inspector before this runs.
    /// </summary>
    private void Awake()
    {
        //Get necessary components from the PlayerControlle game object
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        flashLight = flashLightObject.GetComponent<FlashLight>(); //flashLightObject voir inspector la list de checkbox (pour voir les droit d'accès) 

        cinemachineFreeLookCamera = FindObjectOfType<CinemachineFreeLook>();  //find the camera in the scene    

        //Get GameObjects Robot's meshes parts
        skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(); //get the mesh of the robot

        //Get audio component for footstep sounds
        playerFootSteps = GetComponentInChildren<PlayerFootSteps>();

        //Get the life bar color and the display name for hiding and showing
        initialOverHeadLifeBarColor = overHeadLifeBar.color;

        //Get the Score UI 
        scoreUI = FindObjectOfType<ScoreUI>();

        // UI Sound components
        uiSound = GetComponent<UISound>();
    }

    /// <summary>
    /// Only the local player binds the camera and looks up playerUI, so playerUI stays null on
    /// other copies. Every method that uses it runs only in the authority branch of Update. The
    /// noise gains are read on every copy because a shake can reach any client through
    /// TargetShakeCamera.
    /// </summary>
    private void Start()
    {
        //Set the camera to be the evolution one for the current client
        if (isLocalPlayer)
        {
            cinemachineFreeLookCamera.LookAt = transform; //set the camera to look at the player (the camera will be able to see the player)
            cinemachineFreeLookCamera.Follow = transform; //set the camera to follow the player

            playerUI = FindObjectOfType<MyPlayerUI>();
        }

        for (int i = 0; i < 3; i++)
        {
            INITIAL_AMPLITUDE_SHAKE[i] = cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain;
            INITIAL_FREQUENCY_SHAKE[i] = cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_FrequencyGain;
        }

        // Sends the walking footstep parameters to every client when the player starts.
        CmdSetPlayerFootstepRunning(false);

        //Keep track of the display name and life bar color initial value
        initialName = displayName;
    }

    #endregion

    #region DisplayName_Client_Server_Update 
    /// <summary>
    /// The hook runs on clients when the server changes the name and pushes the new text into the
    /// label.
    /// </summary>
    [SyncVar(hook = nameof(HandleDisplayNameUpdated))]
    [SerializeField]
    private string displayName = "Missing Name";

    [SerializeField]
    private TMP_Text displayNameText = null;

    private void HandleDisplayNameUpdated(string oldName, string newName)
    {
        displayNameText.text = newName;
    }

    [Server]
    public void SetDisplayName(string newDisplayName) {
        displayName = newDisplayName;
    }

    /// <summary>
    /// Writes the label directly without touching the SyncVar, so the change stays on this client.
    /// Update uses it to hide remote names and TargetShowInfo uses it to restore them.
    /// </summary>
    private void SetName(string name)
    {
        displayNameText.text = name;
    }

    #endregion

    #region Camera_Related_Client_Server_Update

    [Server]
    public void SetSpineLocalAngle(Vector3 newAngle)
    {
        spineLocalAngleToPass = newAngle;
    }

    /// <summary>
    /// Sent every frame from the authority branch of Update with the spine's current local angles.
    /// </summary>
    [Command]
    private void CmdSetSpineLocalAngle(Vector3 newAngle)
    {
        SetSpineLocalAngle(newAngle);
    }

    /// <summary>
    /// Adds the scaled look delta, with vertical input negated into pitch (x) and horizontal into
    /// yaw (y). For example, a delta of (4, -8) adds (2, 1) degrees. The result is clamped, and the
    /// spine's final local rotation comes from these clamped angles.
    /// </summary>
    private void HandleSpineRotation(Vector2 lookDirection)
    {
        lastLookDirection += new Vector3(-lookDirection.y * sensitivityY, lookDirection.x * sensitivityX);
        lastLookDirection.x = Mathf.Clamp(lastLookDirection.x, -70f, 70f);
        lastLookDirection.y = Mathf.Clamp(lastLookDirection.y, -70f, 70f);
        spine.transform.forward = (spine.transform.position - cinemachineFreeLookCamera.transform.forward).normalized;
        spine.localEulerAngles = lastLookDirection;
    }
    #endregion

    #region Flashlight_Related_Client_Server_Update

    /// <summary>
    /// Read by non-authority copies in LateUpdate to switch their flashlight on or off.
    /// </summary>
    [SyncVar][SerializeField]
    private bool flashlightPressed = false;

    [Server]
    public void SetFlashightState(bool newState)
    {
        flashlightPressed = newState;
    }

    [Command]
    private void CmdSetFlashLightState(bool newState)
    {
        SetFlashightState(newState);
    }

    /// <summary>
    /// Turns the local light on at once, then tells the server so that remote copies follow through
    /// flashlightPressed. LateUpdate calls it every frame while Shift is held.
    /// </summary>
    public void UseFlashlight()
    {
        flashLight.TurnOn();
        CmdSetFlashLightState(true);
    }

    public void DisableFlashlight()
    {
        flashLight.TurnOff();
        CmdSetFlashLightState(false);
    }

    #endregion

    #region GetOpponentTransform_Client_Server

    /// <summary>
    /// The server supplies the list of player transforms. GetOpponentTransform treats element 1 as
    /// the host's opponent and element 0 as the remote client's opponent.
    /// </summary>
    [Server]
    public void SetOpponentsTransform(List<Transform> newAllPlayersTransforms)
    {
        allPlayersTransforms = newAllPlayersTransforms;
    }

    // flag to check if the players are synced, after the first synchronisation allPlayersTransforms.Count becomes true (2)
    // and players are synchronised
    bool allPlayersAreReady => allPlayersTransforms.Count > 1 && allPlayersTransforms[1] != null;
    /// <summary>
    /// Until the list holds two entries with a non-null second one, it returns this player's own
    /// transform.
    /// </summary>
    public Transform GetOpponentTransform()
    {
        if (allPlayersAreReady)
        {
            return isServer ? allPlayersTransforms[1] : allPlayersTransforms[0];
        }
        else
        {
            return transform;
        }
    }

    #endregion

    #region LifeValue_Related_Client_Server_Update


    // SyncVar for accessing allPlayersTransforms when a client connects later than the host
    [SyncVar] [SerializeField]
    private List<Transform> allPlayersTransforms = new List<Transform>();

    // SyncVar to keep trace of life value
    [SyncVar] [SerializeField]
    public float lifeValueToPass = 1.0f;
    /// <summary>
    /// Element 0 false means the player is hidden and immune. Remote copies then hide skin and
    /// flashlight, and VisionCheck ignores that opponent.
    /// </summary>
    [SerializeField]
    public readonly SyncList<bool> skinnedMeshRendererState = new SyncList<bool> { true };

    private bool IsImmune => !skinnedMeshRendererState[0];
    
    /// <summary>
    /// requiresAuthority is false because TakeDamage calls this on the opponent's object from the
    /// attacker's client. The argument is the new fill amount, not a delta.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdSetLifeValue(float damage)
    {
        lifeValueToPass = damage;
    }


    #endregion

    #region TakeDamage_Client_Server
    /// <summary>
    /// Runs on the attacker's client against the opponent's copy. For example, a fill of 0.4
    /// becomes 0.35 and is sent to the server. The shake and alert commands then reach the
    /// opponent's owner through TargetRpc calls.
    /// </summary>
    public void TakeDamage()
    {
        overHeadLifeBar.fillAmount -= DAMAGE_RATE;
        CmdSetLifeValue(overHeadLifeBar.fillAmount);
        CmdShakeCamera();
        CmdAlertPlayer();
    }
    /// <summary>
    /// Relays to TargetShakeCamera. A TargetRpc with no connection argument goes to the owner of
    /// this object, so the victim's camera shakes.
    /// </summary>
    [Server]
    public void SrvShakeCamera()
    {
        TargetShakeCamera();
    }

    [Command(requiresAuthority = false)]
    public void CmdShakeCamera()
    {
        SrvShakeCamera();
    }

    /// <summary>
    /// Applies the shake gains to every rig and starts a coroutine that restores the saved gains 3
    /// seconds later.
    /// </summary>
    [TargetRpc]
    public void TargetShakeCamera() 
    {
        for (int i = 0; i < 3; i++)
        {
            cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = AMPLITUDE_SHAKE;
            cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_FrequencyGain = FREQUENCY_SHAKE;
        }

        StartCoroutine(CoolDownCamera());
    }
    /// <summary>
    /// Relays to TargetAlertPlayer so the alert sound plays only on the owning client.
    /// </summary>
    [Server]
    public void SrvAlertPlayer()
    {
        TargetAlertPlayer();
    }
    [Command(requiresAuthority = false)]
    public void CmdAlertPlayer()
    {
        SrvAlertPlayer();
    }

    [TargetRpc]
    public void TargetAlertPlayer() 
    {
        uiSound.PlayAlertSound();
    }

    private IEnumerator CoolDownCamera() 
    {
        yield return new WaitForSeconds(CAMERA_COOLDOWN);

        for (int i = 0; i < 3; i++)
        {
            cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = INITIAL_AMPLITUDE_SHAKE[i];
            cinemachineFreeLookCamera.GetRig(i).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>().m_FrequencyGain = INITIAL_FREQUENCY_SHAKE[i];
        }
    }

    #endregion

    #region ResetLife_Related_Client_Server

    /// <summary>
    /// The owner sends this when its life reaches zero. The server then makes every client refill
    /// this player's bar, and each client reports the full value back through CmdSetLifeValue.
    /// </summary>
    [Command]
    public void ResetLife()
    {
        CltResetLife();
    }

    [ClientRpc]
    public void CltResetLife() 
    {
        overHeadLifeBar.fillAmount = 1;
        CmdSetLifeValue(overHeadLifeBar.fillAmount);
    }

    #endregion

    #region FootStep_Footstep
    /// <summary>
    /// One-element flag that SetMoveState writes on the server. CmdUpdateFootstep reads it to
    /// decide whether steps advance.
    /// </summary>
    [SerializeField]
    public readonly SyncList<bool> IsMoving = new SyncList<bool> { false };

    [HideInInspector]
    public bool IsMoveInput => !Mathf.Approximately(moveDirection.sqrMagnitude, 0f);

    [Command(requiresAuthority = false)]
    public void SetMoveState(bool state) 
    {
        IsMoving[0] = state;
    }
    
    /// <summary>
    /// Synchronizes the move input of the player with the server.
    /// </summary>
    void SyncMoveInput() 
    {
        if (IsMoveInput)
        {
            SetMoveState(true);
        }
        else
        {
            SetMoveState(false);
        }
    }

    [Server]
    public void SrvUpdateFootStep()
    {
        TargetUpdateFootStep();
    }

    /// <summary>
    /// Runs on the server. While moving, every client advances this player's footsteps. Otherwise
    /// only the server's copy has its accumulated distance reset. Update calls it only when
    /// grounded, not climbing and not crouching.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdUpdateFootstep() 
    {
        if (IsMoving[0])
        {
            SrvUpdateFootStep();
        }
        else {
            playerFootSteps.accumulated_Distance = 0f;
        }    
    }

    [ClientRpc]
    public void TargetUpdateFootStep()
    {
        playerFootSteps.UpdateFootStep();
    }

    [Server]
    public void SrvChangeFootstepVarToRunning()
    {
        TargetChangeFootstepVarToRunning();
    }

    [Server]
    public void SrvChangeFootstepVarToNormal()
    {
        TargetChangeFootstepVarToNormal();
    }

    /// <summary>
    /// Move sends false every frame and then true while sprinting. Commands from one client on the
    /// reliable channel arrive in order, so the running settings win in sprint frames.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdSetPlayerFootstepRunning(bool isRunning)
    {
        if (isRunning)
            SrvChangeFootstepVarToRunning();
        else
            SrvChangeFootstepVarToNormal();
    }

    /// <summary>
    /// Despite the name, this is a ClientRpc, so every client applies the walking footstep settings
    /// to this player.
    /// </summary>
    [ClientRpc]
    public void TargetChangeFootstepVarToNormal() 
    {
        playerFootSteps.volume_Min = walk_Volume_Min;
        playerFootSteps.volume_Max = walk_Volume_Max;
        playerFootSteps.step_Distance = walk_Step_Distance;
    }

    [ClientRpc]
    public void TargetChangeFootstepVarToRunning()
    {
        playerFootSteps.step_Distance = run_Step_Distance;
        playerFootSteps.volume_Min = run_Volume;
        playerFootSteps.volume_Max = run_Volume;
    }
    #endregion

    #region Score_Related_Server_Client_Update

    /// <summary>
    /// Set on the server by SetScore. The owner copies it into score each frame, and the score RPCs
    /// display it.
    /// </summary>
    [SyncVar]
    [SerializeField]
    public int scoreToPass = 0;

    [Server]
    public void SetScore(int newScore)
    {
        scoreToPass = newScore;
    }

    /// <summary>
    /// The host's player calls CmdSetScore1 and the remote client's player calls CmdSetScore2, so
    /// each player's score goes into its own ScoreUI field on every client.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSetScore1() 
    {
        Clt1SetScore();
    }
    
    [Command(requiresAuthority = false)]
    public void CmdSetScore2() 
    {
        Clt2SetScore();
    }

    [ClientRpc]
    public void Clt1SetScore() 
    {
        scoreUI.p1_score.text = scoreToPass.ToString();
    }

    [ClientRpc]
    public void Clt2SetScore()
    {
        scoreUI.p2_score.text = scoreToPass.ToString();
    }

    [Server]
    public void SrvShowPopup(string message)
    {
        TargetShowPopup(message);
    }

    /// <summary>
    /// Tells the UI whether the receiving client is also the server, which separates the host's
    /// popup from the remote player's.
    /// </summary>
    [TargetRpc]
    public void TargetShowPopup(string message) 
    {
        bool isServerFlag = false;

        if (isServer) isServerFlag = true;
        playerUI.ShowPopUp(message, isServerFlag);
    }

    /// <summary>
    /// Freezes time on every client. The flashlight branch in LateUpdate also needs timeScale to be
    /// exactly 1.
    /// </summary>
    [ClientRpc]
    public void PauseGame() 
    {
        Time.timeScale = 0;
    } 

    [ClientRpc]
    public void UnPauseGame() 
    {
        Time.timeScale = 1;
    }

    public void OnWaitingForOpponent() 
    {
        scoreUI.OnLoadingScreen();
    }

    public void OnNotWaitingForOpponent() 
    {
        scoreUI.OnNotLoadingScreen();
    }

    #endregion

    #region Climb_Descend_Ready_Client_Server_Update

    // Flags for detecting the climbing mode.
    public bool isClimbing = false;
    public bool isDescending = false;

    // Dimensions of the climbing checker attached to each player.
    public GameObject ladderCheckerTop;
    public GameObject ladderCheckerBottomBack;

    /// <summary>
    /// The owner sets this true when the ground ray hits and false in the Land event; remote copies
    /// mirror it into the ReadyLand animator bool.
    /// </summary>
    [SerializeField]
    public readonly SyncList<bool> readyToLandStateToPass = new SyncList<bool> { false };

    [Command(requiresAuthority = false)]
    public void CmdReadyToLand(bool state)
    {
        readyToLandStateToPass[0] = state;
    }
    #endregion

    #region Trigger_Related_Client_Server

    [SerializeField]
    public readonly SyncList<Power> powerSyncList = new SyncList<Power>();

    /// <summary>
    /// A Command runs on the server, where isServer holds, so authority over the power goes to the
    /// connection that owns this player before the power joins the synced list.
    /// </summary>
    [Command]
    public void AssignAuhtorityAndAddToList(Power grabbedPower)
    {
        // Add the grab power to the list
        if (isServer)
        {
            grabbedPower.GetComponent<NetworkIdentity>().AssignClientAuthority(connectionToClient);
        }
        else {
            grabbedPower.GetComponent<NetworkIdentity>().AssignClientAuthority(connectionToServer);
        }
        
        powerSyncList.Add(grabbedPower);
    }
    /// <summary>
    /// Drops client authority first, then removes the power from the synced list.
    /// </summary>
    [Command]
    public void RemoveAuhtorityAndRemoveFromList(Power powerToRemove)
    {
        powerToRemove.GetComponent<NetworkIdentity>().RemoveClientAuthority();
        powerSyncList.Remove(powerToRemove);
    }

    [Command]
    public void RemoveFromList(Power powerToRemove) {
        powerSyncList.Remove(powerToRemove);
    }
    #endregion

    #region Update_Client_Server_PowerSelect_PowerThrow_PowerUse
    
    /// <summary>
    /// Non-authority copies only mirror synced state. The authority copy runs in a fixed order:
    /// move sync, spine angle, score, life and respawn, move and jump, ground check, footsteps,
    /// crouch, vision, then powers.
    /// </summary>
    [ClientCallback]
    private void Update()
    {
        if (!NetworkClient.active) return;

        // Animation relative to Ready To Jump and Land for non local player
        if (!hasAuthority)
        {
            // Mirrors the owner's landing state onto this copy's animator.
            if (readyToLandStateToPass[0]) animator.SetBool("ReadyLand", true);
            else if (!readyToLandStateToPass[0]) animator.SetBool("ReadyLand", false);

            // Hides the skin and flashlight of an immune remote player; otherwise shows them.
            if (IsImmune)
            {
                ShowSkin(false);
                flashLight.Show(false);
            }
            else if (!IsImmune) {
                ShowSkin(true);
                flashLight.Show(true);
            }
            // Enleve la barre de vie globale pour les joueurs non-locaux
            overHeadLifeBar.color = Color.clear;

            // Enleve le nom au dessus des joueurs non-locaux pour que le joueur ne
            // connaisse pas l'identité de son adversaire (1 ou 2)

            SetName("");
        }
        else
        {
            if (!NetworkClient.active) {
                return;
            }
            if (!NetworkClient.ready) {
                return;
            }
            //-----------Move-------------//
            // Sync the move state across the network
            SyncMoveInput();

            //-----------Camera_Rotate-----//
            CmdSetSpineLocalAngle(spine.localEulerAngles);


            //-----------Score-------------//
            // compare scores are done locally but set with a Command
            score = scoreToPass;
            // isServer is true only for the host's own player, which reports as player 1.
            if(isServer) CmdSetScore1();
            if (!isServer) CmdSetScore2();

            //-----------LifeValue----------//
            // One global lifebar displayed for each player
            // Get the LifeValue calculated on the server
            overHeadLifeBar.fillAmount = lifeValueToPass;
            // Global Life Bar for local player to monitor its life
            playerUI.LifeValue = overHeadLifeBar.fillAmount;
            // For example, a fill of 0.35 shows as "35/100"; the cast truncates rather than
            // rounds.
            playerUI.lifeBarText.text = ((int)(overHeadLifeBar.fillAmount * 100)).ToString() + "/100";
            lifeUI = playerUI.LifeValue;
            // Player is eliminated when life bar completely drained
            if (playerUI.LifeValue <= 0)
            {
                // Zero life moves the player to a start position chosen by the NetworkManager,
                // then refills the bar on every client.
                Transform startPos = NetworkManager.singleton.GetStartPosition();
                transform.position = startPos.position;
                ResetLife();
            }

            //-----------Move&&Jump--------//
            Move(moveDirection);
            Jump(jumpDirection);

            // The ray starts groundRayDistance above the pivot and points down the same distance.
            // With a pivot at y 0, only hits between y 2 and y 0 count as ground.
            Ray ray1 = new Ray(transform.position + ((Vector3.up) * groundRayDistance), (-Vector3.up));
            RaycastHit hit;

            if (Physics.Raycast(ray1, out hit, groundRayDistance))
            {
                onGround = true;
                animator.SetBool("ReadyLand", true);
                CmdReadyToLand(true);
            }
            else onGround = false;

            // Footsteps advance only on the ground, and never while climbing or crouching.
            if (onGround && !isClimbing && !isCrouching) CmdUpdateFootstep();

            //-----------Crouch------------//  
            Crouch();

            //-----------Vision-------------//
            VisionCheck();

            //-----------PowerRelated-------//
            SelectPower();
            ThrowPower();
            UsePower();
        }
    }

    #endregion

    #region DisplayInfo_Server_Client
    /// <summary>
    /// Despite its name, this is a plain local method that blanks another player's bar and name on
    /// this client.
    /// </summary>
    private void CmdDoNotShowInfo(PlayerController opponent) {
        opponent.overHeadLifeBar.color = Color.clear;
        opponent.SetName("");
    }
    
    [Server]
    private void SrvShowInfo(PlayerController opponent)
    {
        TargetShowInfo(opponent);
    }

    /// <summary>
    /// The owner asks the server to restore the opponent's bar and name, and the server sends that
    /// back to the owner alone.
    /// </summary>
    [Command]
    private void CmdShowInfo(PlayerController opponent)
    {
        SrvShowInfo(opponent);
    }

    [TargetRpc]
    private void TargetShowInfo(PlayerController opponent)
    {
        opponent.overHeadLifeBar.color = opponent.initialOverHeadLifeBarColor;
        opponent.SetName(opponent.initialName);
    }

    #endregion

    #region LateUpdate_Client_Server_Camera

    /// <summary>
    /// Runs after animation, so the synced spine angle written here overrides the animated pose on
    /// remote copies for that frame.
    /// </summary>
    [ClientCallback]
    private void LateUpdate()
    {
        if (!NetworkClient.active) return;

        if (!hasAuthority)
        {

            //Sync the camera rotation
            spine.localEulerAngles = spineLocalAngleToPass;

            // Sync UseFlashlight
            if (flashlightPressed) flashLight.TurnOn();
            if (!flashlightPressed) flashLight.TurnOff();
        }

        else
        {

            //Turn lights on and off when key is pressed
            if (!NetworkClient.ready)
            {
                return;
            }
            // While Shift is held and the game is not paused, the player takes the lamp pose,
            // keeps the flashlight on and steers the spine with look input. Otherwise the light
            // goes off every frame.
            if (Input.GetKey(KeyCode.LeftShift) && Time.timeScale == 1)
            {
                animator.SetBool("LampIdle", true);
                UseFlashlight();
                HandleSpineRotation(lookDirection);
            }
            else
            {
                cinemachineFreeLookCamera.enabled = true;
                animator.SetBool("LampIdle", false);
                DisableFlashlight();
            }
        }
    }
    #endregion

    #region Triggers_Related_To_Maze_Update_Client_Server
    /// <summary>
    /// Climbing stops once the top checker is outside the ladder bounds as the player leaves its
    /// trigger.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {

        if (!hasAuthority) return;

        if (other.CompareTag("Climbable"))
        {
            if (!other.bounds.Contains(ladderCheckerTop.transform.position))
            {
                animator.SetBool("Climbing", false);
            }
        }
    }

    /// <summary>
    /// Contact with any Ground-tagged collider ends climbing and descending. This is not gated on
    /// authority, so it runs on every copy.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground"))
        {
            animator.SetBool("Descending", false);
            isClimbing = false;
            isDescending = false;
        }
    }

    [ClientCallback]
    private void OnTriggerStay(Collider other)
    {
        if (!NetworkClient.active) return;

        if (!hasAuthority) return;
        if (other.CompareTag("Power") && Input.GetKey(KeyCode.I))
        {
            Power p = other.gameObject.GetComponent<Power>();
            GrabPower(p);
        }
        else if (other.CompareTag("Climbable") == true)
        {
            // While descending, a bottom checker inside the ladder turns the body to face along
            // the ladder's up axis and marks it as climbing.
            if (other.bounds.Contains(ladderCheckerBottomBack.transform.position))
            {
                if (isDescending)
                {
                    transform.forward = other.gameObject.transform.up;
                    isClimbing = true;
                }
            }
            // A top checker inside the ladder starts the climb animation, unless the player is
            // coming down from the back.
            if (other.bounds.Contains(ladderCheckerTop.transform.position))
            {
                if (!isDescending)
                {
                    animator.SetBool("Climbing", true);
                    isClimbing = true;
                }
            }
        }
        else if (other.CompareTag("LadderBack") == true)
        {
            if (other.bounds.Contains(ladderCheckerBottomBack.transform.position))
            {
                // Starts a new coroutine on every frame the bottom checker stays inside the
                // ladder-back trigger.
                StartCoroutine(WaitBeforeDescendingFromBack(0, other));
            }
        }
    }

    /// <summary>
    /// Distance from the ladder-back object below which the descent starts; it is set in the
    /// inspector.
    /// </summary>
    public float goDownThreshold;

    public bool flReachOpponent = false;

    /// <summary>
    /// After the delay, the distance is checked again, so a player who has moved away by then does
    /// not start descending.
    /// </summary>
    IEnumerator WaitBeforeDescendingFromBack(float sec, Collider other)
    {
        yield return new WaitForSeconds(sec);
        if (Vector3.Distance(transform.position, other.gameObject.transform.position) < goDownThreshold)
        {
            animator.SetBool("Descending", true);
            isDescending = true;
        }
    }
    #endregion

    #region Move_Jump_Crouch_Client_Update

    /// <summary>
    /// The horizontal input turns the body and the sign of the vertical input picks forward or
    /// back. For example, (0.6, 0.8) gives speed 25 and a turn of 210 degrees per second. Input (1,
    /// 1) is normalized to speed 25 but still turns at 350, because moveInput is read first. Pure
    /// sideways input gives speed 0 through Math.Sign(0), so the player only turns. forwardSpeed is
    /// used here only as an animator parameter.
    /// </summary>
    private void Move(Vector2 moveDirection)
    {
        float moveInput = moveDirection.x;

        //Test for staying withing the length of the joystick
        float inputMagnitude = moveDirection.y;
        if (moveDirection.sqrMagnitude > 1f)
            //Normalize for pressing a diagonal and being sure we got 45%
            moveDirection.Normalize();
        //Determine the desired speed
        desiredSpeed = moveDirection.magnitude * maxForwardSpeed * Math.Sign(inputMagnitude);
        //Set the wanted acceleration
        float acceleration = IsMoveInput ? groundAccel : groundDecel;
        //Move the character
        forwardSpeed = Mathf.MoveTowards(forwardSpeed, desiredSpeed, acceleration * Time.deltaTime);
        //Turn GameObject on it axis
        transform.Rotate(0, moveInput * turnSpeed * Time.deltaTime, 0);
        //Send the needed values to the animator
        animator.SetFloat("ForwardSpeed", forwardSpeed);

        CmdSetPlayerFootstepRunning(false);

        //When Key <a>is pressed <- Fast-Run
        if (Input.GetKey(KeyCode.A) && playerUI.RunAbilityValue > 0)
        {
            playerUI.DecreaseRunAbilityValue(RUN_ABILITY_DROP_RATE, Time.deltaTime);
            playerUI.runAbilityBarText.text = ((int)(playerUI.RunAbilityValue * 100)).ToString() + "/100";
            animator.SetBool("FastRun", true);
            CmdSetPlayerFootstepRunning(true);
        }
        else
        {
            playerUI.IncreaseRunAbilityValue(RUN_ABILITY_RECOVERY_RATE, Time.deltaTime);
            playerUI.runAbilityBarText.text = ((int)(playerUI.RunAbilityValue * 100)).ToString() + "/100";
            animator.SetBool("FastRun", false);
        }
    }

    /// <summary>
    /// Jumping takes two steps. Holding the button on the ground arms ReadyJump. On the first later
    /// frame without that condition, JumpBody starts and the player is marked airborne. The force
    /// itself comes from the JumpBody animation event.
    /// </summary>
    private void Jump(float jumpDirection)
    {
        //Test jump action
        if (jumpDirection > 0 && onGround)
        {
            animator.SetBool("ReadyJump", true);
            readyToJump = true;
        }
        else if (readyToJump)
        {
            //Play jumping animation and effect it
            animator.SetBool("JumpBody", true);
            readyToJump = false;
            animator.SetBool("ReadyJump", false);
            onGround = false;
        }
    }

    /// <summary>
    /// GetKeyDown fires once per press, so each press of C toggles crouching.
    /// </summary>
    private void Crouch()
    {
        //Crawl
        if (!isCrouching && Input.GetKeyDown(KeyCode.C))
        {
            isCrouching = true;
            animator.SetBool("Crouching", true);
        }
        else if (isCrouching && Input.GetKeyDown(KeyCode.C))
        {
            isCrouching = false;
            animator.SetBool("Crouching", false);
        }
    }

    #endregion

    #region Hide_and_Seek_Client_Server

    /// <summary>
    /// Writes enabled only when it differs, and runs every frame for remote copies.
    /// </summary>
    private void ShowSkin(bool state)
    {
        //Find the mesh skin parts for selection colorin eg
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
        {
            if (skinnedMeshRenderer.enabled != state)
            {
                skinnedMeshRenderer.enabled = state;
            }
        }
    }

    #endregion

    #region SelectTrow_Use_Client_Server_Update

    private void SelectPower()
    {
        if (Input.GetMouseButtonDown(1))
        {
            playerUI.ChangeSelection();
        }
    }

    //HideNSeek:
    //Raycasting to see if there's an obstacle on top of the line of sight
    //If no hit and the player is within boundaries, update the display info of the opponent
    private void VisionCheck()
    {
        // Does nothing until both players are known. Otherwise the discovery text starts hidden
        // each frame and is shown only when the opponent is in view.
        if (allPlayersAreReady)
        {
            bool wallHit = false;

            discoveryText.SetActive(false);
            Transform targetTransform = GetOpponentTransform();
            PlayerController pc = targetTransform.GetComponent<PlayerController>(); //Retrieve the player game object of the player current opponent
            // Skips an opponent that is missing or currently hidden.
            if (pc == null || !pc.skinnedMeshRendererState[0])
            {
                return;
            }

            Debug.DrawRay(POV.transform.position, pc.POV.transform.position - POV.transform.position, Color.red);
            Vector3 targetDirection = pc.POV.transform.position - POV.transform.position; // raycast doit respecter l'origine (Origine == POV) pour l'axe de la direction
            // The angle is measured against the body's forward, not the spine or the camera.
            float angleToTarget = Vector3.Angle(targetDirection, transform.forward);
            // Every collider between the two POV points is collected, and any Wall-tagged hit
            // blocks the line of sight.
            RaycastHit[] myRayCast = Physics.RaycastAll(POV.transform.position, targetDirection.normalized, targetDirection.magnitude); //raycast (direction, extent)

            foreach (RaycastHit target in myRayCast) //the raycast testing
            {
                if (target.collider.gameObject.CompareTag("Wall"))
                {
                    wallHit = true;
                    discoveryText.SetActive(false);
                }
            }
            //Detection
            if (angleToTarget < FOUND_ANGLE && !wallHit)
            {
                discoveryText.SetActive(true);

                // A left click while the opponent is in view damages a non-immune opponent, then
                // asks the server whether the hit counted for score.
                if (Input.GetMouseButtonDown(0) && !pc.IsImmune)
                {
                    uiSound.PlayValidationSound();
                    pc.TakeDamage();
                    IncrementScore(pc);
                }
            }
            else
            {
                discoveryText.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Runs on the server after the opponent's life command from the same client. It scores only
    /// when that synced life has reached zero. For example, a hit at 0.05 leaves 0, so score goes
    /// up by one and the score and respawn sounds play.
    /// </summary>
    [Command]
    public void CmdIncrementScore(PlayerController opponent)
    {
        if (opponent.lifeValueToPass <= 0)
        {
            Debug.Log("----------SCORE ++-------------");
            score++;
            SetScore(score);
            TargetPlayScoreSound();
            CmdPlayRespawnSound();
        }
    }

    public void IncrementScore(PlayerController opponent) // local client
    {
        CmdIncrementScore(opponent);
    }

    /// <summary>
    /// Relays to an RPC that plays the respawn sound on every client.
    /// </summary>
    [Server]
    public void SrvPlayRespawnSound()
    {
        TargetPlayRespawnSound();
    }

    [Command(requiresAuthority = false)]
    public void CmdPlayRespawnSound()
    {
        SrvPlayRespawnSound();
    }

    [ClientRpc]
    public void TargetPlayRespawnSound() 
    {
        uiSound.PlayRespawnSound();
    }

    /// <summary>
    /// The win and lose sounds go only to this object's owner through TargetRpc.
    /// </summary>
    [Server]
    public void SrvPlayWinSound()
    {
        TargetPlayWinSound();
    }

    [TargetRpc]
    public void TargetPlayWinSound() 
    {
        uiSound.PlayWinSound();
    }

    [Server]
    public void SrvPlayLoseSound()
    {
        TargetPlayLoseSound();
    }

    [TargetRpc]
    public void TargetPlayLoseSound() 
    {
        uiSound.PlayLoseSound();
    }

    [TargetRpc]
    public void TargetPlayScoreSound()
    {
        uiSound.PlayScoreSound();
    }

    // THROW POWER :

    // we check if isUsingPower flag is false
    private void ThrowPower()
    {
        // Throwing needs T, no active power, at least one held power and a highlighted selection
        // in the UI.
        if (!isUsingPower && Input.GetKeyDown(KeyCode.T) && powerSyncList.Count > 0)
        {
            Power p = playerUI.GetHighlighted();
            if (p != null)
            {
                // Triggers "Grab" on every client, then lets the power run its own throw command
                // before the UI and the synced list drop it.
                CmdGrabAnim();
                p.CmdThrow(netIdentity);
                playerUI.OnThrowPower(p);
                // we remove the authority and remove it from the list
                RemoveAuhtorityAndRemoveFromList(p);
            }
        }
    }

    [Command]
    public void CmdGrabAnim()
    {
        RpcGrabAnim();
    }

    [ClientRpc]
    public void RpcGrabAnim()
    {
        animator.SetTrigger("Grab");
    }

    /// <summary>
    /// Triggers "Throw" on every client; GrabPower calls it when a power is picked up.
    /// </summary>
    [Command]
    public void CmdThrowbAnim()
    {
        RpcThrowAnim();
    }

    [ClientRpc]
    public void RpcThrowAnim()
    {
        animator.SetTrigger("Throw");
    }


    // USE POWER :
    private void UsePower()
    {
        // Using a power marks isUsingPower, which blocks further throws and uses while it stays
        // set.
        if (!isUsingPower && Input.GetKeyDown(KeyCode.U) && powerSyncList.Count > 0)
        {
            Power p = playerUI.GetHighlighted();
            if (p != null)
            {
                p.CmdUsePower(netIdentity);
                isUsingPower = true;
            }
        }
    }

    /// <summary>
    /// Picks up only a free, active power that is not already held, and only while fewer than 3 are
    /// held. The power is then reparented under this player.
    /// </summary>
    private void GrabPower(Power grabbedPower) 
    {
        //If the power is not grabbed and powerList not full we can verify if it is a power that we need to pick up
        if (!grabbedPower.isGrabbed && grabbedPower.gameObject.activeSelf && !powerSyncList.Contains(grabbedPower) && powerSyncList.Count < MAX_POWER_COUNT)
        {
            CmdThrowbAnim();
            grabbedPower.CmdGrab(netIdentity); //The server now knows that power has been catched by this player. This player has clientAuthority on this power object, not the server. 
            AssignAuhtorityAndAddToList(grabbedPower); // the client give authority to a client
            playerUI.OnGrabPower(grabbedPower);

            grabbedPower.transform.SetParent(gameObject.transform);
        }
    }

    #endregion

    #region InputSystem_OnMove_OnJump_OnLook
    /// <summary>
    /// The Input System callbacks only store values; Update consumes them, and each value lasts
    /// until the next callback.
    /// </summary>
    public void OnMove(InputAction.CallbackContext context)
    {
        moveDirection = context.ReadValue<Vector2>();
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        jumpDirection = context.ReadValue<float>();
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        lookDirection = context.ReadValue<Vector2>();
    }

    #endregion

    #region OnAnimationEvents_JumpBody_Land
    /// <summary>
    /// Animation event that applies a single 2750-unit upward force and turns root motion off, so
    /// physics moves the body in the air.
    /// </summary>
    public void JumpBody()
    {
        //Add force to the object once
        rb.AddForce(0f, jumpForce, 0f);
        animator.SetBool("JumpBody", false);
        //Stop animation
        animator.applyRootMotion = false;
    }

    /// <summary>
    /// Animation event that ends the jump locally and for remote copies, then gives movement back
    /// to root motion.
    /// </summary>
    public void Land()
    {
        animator.SetBool("ReadyLand", false);
        CmdReadyToLand(false);
        animator.SetBool("JumpBody", false);
        animator.applyRootMotion = true;
    }
    #endregion
}
