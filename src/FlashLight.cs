/*
 * Drives a flashlight. TurnOn and TurnOff set the light to full or zero intensity and click once
 * per change of state. Show toggles the torch meshes, and ReachOpponent casts a ray along the beam
 * to see whether it hits another player.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class FlashLight : MonoBehaviour
{
    Light f_light;

    MeshRenderer[] meshRenderers;

    /// <summary>
    /// The on state is read back from intensity, so any other code that changes the light's
    /// intensity also changes this result.
    /// </summary>
    public bool isActivated => f_light.intensity == maxIntensity;

    int maxIntensity = 4;

    float flashlightRange;

    AudioSource ac;

    public AudioClip switchSound;

    public float detectionRadius = 30;
    private void Awake()
    {
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        ac = GetComponent<AudioSource>();
    }
    void Start()
    {
        f_light = GetComponentInChildren<Light>();
        flashlightRange = f_light.range;
    }
    /// <summary>
    /// These flags alternate, so the click plays only on the first TurnOn after an off and the
    /// first TurnOff after an on, even when called every frame. If the source is still playing, the
    /// flags stay as they are and the click is tried again on the next call.
    /// </summary>
    bool canPlayTurnOnSound = true;
    bool canPlayTurnOffSound = false;
    public void TurnOn()
    {
        if (canPlayTurnOnSound)
        {
            ac.clip = switchSound;
            if (!ac.isPlaying)
            {
                ac.Play();
                canPlayTurnOnSound = false;
                canPlayTurnOffSound = true;
            }
        }
        f_light.intensity = maxIntensity;
    }

    public void TurnOff()
    {
        if (canPlayTurnOffSound)
        {
            ac.clip = switchSound;
            if (!ac.isPlaying)
            {
                ac.Play();
                canPlayTurnOffSound = false;
                canPlayTurnOnSound = true;
            }
        }
        f_light.intensity = 0;

    }

    public void Show(bool state)
    {
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            meshRenderer.enabled = state;
        }
    }

    public bool ReachOpponent(NetworkIdentity ourIdentity)
    {

        // The debug ray is drawn 100 units long, while the actual cast below has no range limit.
        Debug.DrawRay(f_light.transform.position, f_light.transform.forward * 100f, Color.red);

        // Only colliders on the Player layer are hit. The hit counts as an opponent when its
        // GameObject's instance ID differs from our own identity's GameObject.
        if (Physics.Raycast(f_light.transform.position, f_light.transform.forward,out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("Player")))
        {
            if (hit.collider.gameObject.GetInstanceID() != ourIdentity.gameObject.GetInstanceID())
            {
                return true;
            }
            else return false;
        }
        else
        {
            return false;
        }

    }
}
