/*
 * Every frame, rotates this object to face the main camera, upright.
 */
using UnityEngine;

public class UILookAt : MonoBehaviour
{
    void Update()
    {
        transform.LookAt(Camera.main.transform, Vector3.up);
    }
}
