/*
 * When used, the power asks the server to hide the holder's skinned mesh. It updates the UI slot
 * each frame while the effect counts down, then asks the server to show the mesh again. Finally it
 * frees its slot, removes itself from the player's list, plays the consumed clip and destroys
 * itself.
 */
using Cinemachine;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GhostPower : Power
{
    public override void Awake()
    {
        base.Awake();

        // Same timings as the bird power: 10 s of life and a 5 s effect, both counters starting
        // full.
        LIFE_TIME = 10f;
        POWER_DURATION = 5f;
        remaining_life_time = LIFE_TIME;
        remaining_power_duration = POWER_DURATION;
    }

    public override void Start()
    {
        this.PowerType = PowerType.Ghost;
    }
    public override void CmdUsePower(NetworkIdentity identity)
    {
        base.CmdUsePower(identity);


        MyPlayerUI playerUI = identity.GetComponent<PlayerController>().playerUI;
        PlayerController playerController = identity.GetComponent<PlayerController>();
        // Commands without authority: the server changes skinnedMeshRendererState only for the
        // player who holds this power.
        CmdDisableSkinnedMesh(playerController);
        StartCoroutine(ShowPlayer(playerUI, playerController));
    }
    IEnumerator ShowPlayer(MyPlayerUI playerUI, PlayerController playerController)
    {
        while (remaining_power_duration > 0)
        {
            // The remaining time is reduced inside the call. For example, 2.5 s left gives the
            // slot a fill of 0.5.
            playerUI.OnUsePower(this, (remaining_power_duration -= Time.deltaTime) / POWER_DURATION);
            yield return null;
        }

        // The mesh is shown again before the slot is released, so the holder reappears as soon as
        // the countdown ends.
        CmdEnableSkinnedMesh(playerController);

        Debug.Log(PowerType.ToString() + "consumed");
        GetAssociatedSlot().ClearOwner();
        SetAssociatedSlot(null);
        playerController.isUsingPower = false;
        playerController.RemoveFromList(this);

        powerSound.clip = onConsumedPower_clip;
        powerSound.Play();

        while (powerSound.isPlaying)
        {
            yield return null;
        }
        CmdAutoDestroy();

    }

    [Command(requiresAuthority = false)]
    public void CmdDisableSkinnedMesh(PlayerController playerController)
    {
        // The request is dropped when the player's owning connection is not the connection that
        // owns this power object.
        if (playerController.connectionToClient != connectionToClient) return;
        // Only element 0 of the player's state container is written; false hides the mesh and true
        // shows it.
        playerController.skinnedMeshRendererState[0] = false;
    }

    [Command(requiresAuthority = false)]
    public void CmdEnableSkinnedMesh(PlayerController playerController)
    {
        if (playerController.connectionToClient != connectionToClient) return;
        playerController.skinnedMeshRendererState[0] = true;
    }
}
