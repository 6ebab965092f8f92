using UnityEngine;

/// <summary>
/// Plays a footstep clip each time the accumulated walking time passes step_Distance; the player
/// sets the volumes and the step distance for walking or running.
/// </summary>
public class PlayerFootSteps : MonoBehaviour
{
    private AudioSource footstep_Sound;

    [SerializeField]
    private AudioClip[] footstep_Clip = null;

    [HideInInspector]
    public float volume_Min, volume_Max;

    [HideInInspector]
    public float step_Distance;

    public float accumulated_Distance;

    private void Awake()
    {
        footstep_Sound = GetComponent<AudioSource>();
    }

    public void UpdateFootStep()
    {
        accumulated_Distance += Time.deltaTime;

        if (accumulated_Distance > step_Distance)
        {
            footstep_Sound.volume = Random.Range(volume_Min, volume_Max);
            footstep_Sound.clip = footstep_Clip[Random.Range(0, footstep_Clip.Length)];
            footstep_Sound.Play();

            accumulated_Distance = 0f;
        }
    }
}
