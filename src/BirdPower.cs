/*
 * When used, the power raises all three Cinemachine free-look orbit heights to one fixed value. It
 * updates the player's UI slot every frame while the effect counts down, then restores the saved
 * heights. It then frees its inventory slot, plays the consumed clip and destroys itself. Timers,
 * sound and slot link come from the base Power class, and Awake fills the timers before any use.
 */
using Cinemachine;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BirdPower : Power
{

    /// <summary>
    /// These orbit heights are saved in CmdUsePower and written back when the countdown ends. They
    /// live on this instance, so each power restores the heights it saw when it started.
    /// </summary>
    float topCameraRigInitialHeight;
    float midCameraRigInitialHeight;
    float bottomCameraRigInitialHeight;
    private const float BIRD_HEIGHT = 35f;


    public override void Awake()
    {
        base.Awake();

        // The times are in seconds. They are set after base.Awake so they replace the base values,
        // and the remaining counters start full.
        LIFE_TIME = 10f;
        POWER_DURATION = 5f;
        remaining_life_time = LIFE_TIME;
        remaining_power_duration = POWER_DURATION;
    }

    public override void Start()
    {
        this.PowerType = PowerType.Bird;
    }
    public override void CmdUsePower(NetworkIdentity identity)
    {
        base.CmdUsePower(identity);
        CinemachineFreeLook cinemachineFreeLookCamera = identity.GetComponent<PlayerController>().cinemachineFreeLookCamera;
        topCameraRigInitialHeight = cinemachineFreeLookCamera.m_Orbits[0].m_Height;
        midCameraRigInitialHeight = cinemachineFreeLookCamera.m_Orbits[1].m_Height;
        bottomCameraRigInitialHeight = cinemachineFreeLookCamera.m_Orbits[2].m_Height;
        // All three rigs get the same height, so the orbit no longer varies in height between the
        // top and bottom rigs.
        cinemachineFreeLookCamera.m_Orbits[0].m_Height = BIRD_HEIGHT;
        cinemachineFreeLookCamera.m_Orbits[1].m_Height = BIRD_HEIGHT;
        cinemachineFreeLookCamera.m_Orbits[2].m_Height = BIRD_HEIGHT;

        MyPlayerUI playerUI = identity.GetComponent<PlayerController>().playerUI;
        PlayerController playercontroller = identity.GetComponent<PlayerController>();
        // The coroutine runs on this power's GameObject, so destroying that object before the
        // countdown ends stops it before the camera is restored.
        StartCoroutine(RevertCameraToNormal(cinemachineFreeLookCamera,playerUI, playercontroller));
    }


    IEnumerator RevertCameraToNormal(CinemachineFreeLook camera, MyPlayerUI playerUI, PlayerController playerController)
    {
        while (remaining_power_duration > 0)
        {
            // The remaining time is reduced inside the call, and its ratio to the full duration
            // goes to the UI. With 5 s and a 0.02 s frame the first value is 4.98 / 5 = 0.996. The
            // last value can be slightly below zero.
            playerUI.OnUsePower(this, (remaining_power_duration -= Time.deltaTime) / POWER_DURATION);
            yield return null;
        }
        camera.m_Orbits[0].m_Height = topCameraRigInitialHeight;
        camera.m_Orbits[1].m_Height = midCameraRigInitialHeight;
        camera.m_Orbits[2].m_Height = bottomCameraRigInitialHeight;

        Debug.Log(PowerType.ToString() + " consumed");
        // The slot link must still be set here: the slot is told to drop its owner first, then the
        // link is cleared.
        GetAssociatedSlot().ClearOwner();
        SetAssociatedSlot(null);
        playerController.isUsingPower = false;
        playerController.RemoveFromList(this);

        powerSound.clip = onConsumedPower_clip;
        powerSound.Play();

        // The object is destroyed only after the clip finishes, so the consumed sound is not cut
        // off.
        while (powerSound.isPlaying)
        {
            yield return null;
        }
        CmdAutoDestroy();
    }
}
