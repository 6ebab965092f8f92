using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// Periodically places a random power and removes each one when its life runs out.
/// </summary>
public class PowerSpawner : NetworkBehaviour
{
    private static PowerSpawner instance = null;

    [SerializeField] private GameObject birdPowerPrefab = null;
    [SerializeField] private GameObject teleportationPowerPrefab = null;
    /// <summary>
    /// Synced to clients. It holds every live power so that Update can age and expire them.
    /// </summary>
    [SerializeField] public readonly SyncList<GameObject> powersInventory = new SyncList<GameObject>();

    private float timer = 0;
    private float timeToSpawn;

    public static PowerSpawner Instance
    {
        get
        {
            if (instance == null)
            {
                // Falls back to a scene search if accessed before Awake has set the instance.
                instance = FindObjectOfType<PowerSpawner>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
        // The int overload excludes the upper bound, so the delay is 1 or 2 seconds.
        timeToSpawn = Random.Range(1, 3);
    }

    //Called server side
    [Command(requiresAuthority = false)]//Client send a CMD to server to perform stuff (the client dont request any authority on it to perform actions on other users, server consider it as a message!)
    private void RandomSpawnPower()
    {
        // Returns unless a local client is also active and ready in this process.
        if (!NetworkClient.active)
        {
            return;
        }
        if (!NetworkClient.ready)
        {
            return;
        }
        // The int overload gives whole-number x and z from -20 to 19.
        Vector3 position = new Vector3(Random.Range(-20, 20), transform.position.y + 1.3f, Random.Range(-20, 20));
        // Values run from 0 to 99, so 25 of the 100 values fall below 25.
        int randomValue = Random.Range(0, 100);
        GameObject powerObject = null;

        //25% chances to spawn a Teleport Power
        //75% Chances to spawn a BIRD
        if (randomValue < 25)
        {
            powerObject = Instantiate(teleportationPowerPrefab, position, Quaternion.identity);
        }
        else if (randomValue >= 25)
        {
            powerObject = Instantiate(birdPowerPrefab, position, Quaternion.identity);
        }
        powersInventory.Add(powerObject);
        NetworkServer.Spawn(powerObject);
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        timer += Time.deltaTime;
        if (timer > timeToSpawn)
        {
            // Reset to zero, so any time past timeToSpawn is dropped.
            timer = 0;
            RandomSpawnPower();
            timeToSpawn = Random.Range(1, 3);
        }

        // Iterates a copy because RemoveFromListAndDelete removes entries from powersInventory
        // during the loop.
        foreach ( GameObject o in new List<GameObject>(powersInventory))
        {
            Power power = o.GetComponent<Power>();
            power.UpdateLife();
            //a method tested on server update call cannot be called inside the oject it is scanning
            //otherwise you wou have to go inside each power object update function
            if (power.remaining_life_time <= 0)
            {
                RemoveFromListAndDelete(power);
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void RemoveFromListAndDelete(Power power)
    {
        powersInventory.Remove(power.gameObject);
        SrvDeletePower(power);
    }

    [Server]
    public void SrvDeletePower(Power power)
    {
        //each element in powerInventory will be destroy server side
        NetworkServer.Destroy(power.gameObject);
    }
}
