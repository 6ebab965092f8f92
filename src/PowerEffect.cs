/*
 * On start, spawns one copy of the particle prefab at this object's position.
 */
using UnityEngine;
using Mirror;

public class PowerEffect : MonoBehaviour
{
    public GameObject powerParticle = null;

    private void Start()
    {
        GameObject particle = Instantiate(powerParticle, this.transform.position, Quaternion.identity); 
    }
}
