/*
 * Serializable UnityEvent carrying a Power, so listeners can be wired in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class PowerEvent : UnityEvent <Power>
{
}
