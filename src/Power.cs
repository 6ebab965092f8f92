using UnityEngine;
using Mirror;

/// <summary>
/// Base for powers that sit in the level, get grabbed by a player and can be thrown back out.
/// Subclasses supply Start.
/// </summary>
public abstract class Power : NetworkBehaviour
{
    [HideInInspector] public float LIFE_TIME; //time to live in the level
    /// <summary>
    /// Counts down only while not grabbed. The spawner deletes the power once this reaches zero or
    /// below.
    /// </summary>
    [HideInInspector] public float remaining_life_time; //effective live in level
    [HideInInspector] public float POWER_DURATION;
    [HideInInspector] public float remaining_power_duration;
    public GameObject powerEffect = null;
    public GameObject grabThrowEffect = null;
    public GameObject tooltipUI = null;
    private Slot associatedSlot = null;
    [HideInInspector] public bool isGrabbed = false;

    [HideInInspector] public AudioSource powerSound;
    public AudioClip onGrabPower_clip;
    public AudioClip onUsePower_clip;
    public AudioClip onConsumedPower_clip;

    public abstract void Start();
    public PowerType PowerType { get; internal set; }

    public virtual void Awake()
    {
        powerSound = GetComponent<AudioSource>();
    }

    #region Usage , Used , Teleport to vector3, destructions, 
    //Commands are issues from the client to be executed on the server (the player emit a command, the server actauly execute it)
    [Command(requiresAuthority = false)]
    public virtual void CmdUsePower(NetworkIdentity identity)
    {
        CltOnUsePower();
    }

    //The usePower will be displayed for the player who issued the CmdUsePower on its own screen and all the other players on their own screen
    [ClientRpc]
    public virtual void CltOnUsePower()
    {
        powerSound.clip = onUsePower_clip;
        powerSound.Play();
    }

    [Command(requiresAuthority = false)]
    public virtual void CmdGrab(NetworkIdentity identity)
    {
        CheckOwner(identity);
        // Every client reparents the power to the grabbing player, so it moves with that player
        // until thrown.
        CltFollowCommander(identity);
        CltDisable(); //Hides the Power icon in the Level so clients see it merging with the player
        CltOnGrabPower(); //sound
        InstantiateInteractionEffect(0.75f);
    }

    [Server]
    public void InstantiateInteractionEffect(float duration)
    {
        //instantiate power particle
        GameObject interactionEffect = Instantiate(grabThrowEffect,this.transform.position, Quaternion.identity);
        //security so that the instance too disappears on each client
        NetworkServer.Spawn(interactionEffect);
        // The effect object is removed after duration seconds. Grab and throw both pass 0.75.
        Destroy(interactionEffect, duration);
    }

    [Command(requiresAuthority = false)]
    public void CheckOwner(NetworkIdentity identity)
    {
        //when power is inside the level, it has not owner,
        //so if a client connection is attached, the power has an owner
        if (this.netIdentity.connectionToClient != null)
        {
            Debug.Log($"has owner");
        }
    }

    [ClientRpc]
    public virtual void CltDisable()
    {
        // The power is hidden rather than destroyed, so the same object can be shown again where
        // it is thrown.
        GetComponent<MeshRenderer>().enabled = false;
        var emission = powerEffect.GetComponent<ParticleSystem>().emission;
        emission.enabled = false;
        powerEffect.GetComponent<Light>().enabled = false;
    }

    //Since we parent this object to the player (local), only commands and RPC calls will work 
    [ClientRpc]
    public virtual void CltFollowCommander(NetworkIdentity identity)
    {
        transform.SetParent(identity.transform);
    }
    [ClientRpc]
    public void CltOnGrabPower()
    {
        isGrabbed = true;
        powerSound.clip = onGrabPower_clip;
        powerSound.Play();
        // The tooltip is hidden only if it is currently showing.
        if(tooltipUI.activeSelf) tooltipUI.SetActive(false);
    }

    //when throwing power
    [Command(requiresAuthority = false)]
    public virtual void CmdThrow(NetworkIdentity identity)
    {
        // The power reappears 0.5 above the thrower. For example, a thrower at (3, 0, 4) gives (3,
        // 0.5, 4).
        CltTEnableAt(identity.transform.position + new Vector3(0,.5f, 0));
        // SetParent(null) keeps the world position, so the spot set just before survives
        // unparenting.
        TellClientsThatThisUnFollowCommander();
        InstantiateInteractionEffect(0.75f);
    }

    //render visible teleporting to a certain position when "throwed"
    [ClientRpc]
    public virtual void CltTEnableAt(Vector3 position)
    {
        GetComponent<MeshRenderer>().enabled = true;
        var emission = powerEffect.GetComponent<ParticleSystem>().emission;
        emission.enabled = true;
        powerEffect.GetComponent<Light>().enabled = true;

        this.gameObject.transform.position = position;
    }

    [ClientRpc]
    public virtual void TellClientsThatThisUnFollowCommander()
    {
        transform.SetParent(null);
        isGrabbed = false;
    }

    [Command]
    public virtual void CmdAutoDestroy()
    {
        SrvDestroy();
    }

    [Server]
    public virtual void SrvDestroy()
    {
        // Goes through the spawner so the power also leaves powersInventory before it is
        // destroyed.
        PowerSpawner.Instance.RemoveFromListAndDelete(this);
    }
    #endregion

    #region UpdateLifes
    public virtual void UpdateLife()
    {
        // A grabbed power does not age, so holding it keeps it alive.
        if(!isGrabbed) remaining_life_time -= Time.deltaTime;
    }
    private void OnTriggerEnter(Collider other)
    {
        // No tooltip while held. Any collider entering the trigger shows it, not only players.
        if (isGrabbed) return;
        tooltipUI.SetActive(true);
    }

    private void OnTriggerExit(Collider other)
    {
        tooltipUI.SetActive(false);
    }
    #endregion

    public void SetAssociatedSlot(Slot powerSlot)
    {
        associatedSlot = powerSlot;
    }
    public Slot GetAssociatedSlot()
    {
        // Returns null when no slot has been set.
        if (associatedSlot != null)
            return associatedSlot;
        return null;
    }
}
