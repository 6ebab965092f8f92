/*
 * A scene-wide singleton set in Awake. Its Start coroutine waits one frame at a time until the
 * Mirror server is active, and nothing further runs after the wait.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    private void Awake()
    {
        Instance = this;
    }
    IEnumerator Start()
    {
        while (!NetworkServer.active)
        {
            yield return null;
        }
    }


    // Update is called once per frame
    void Update()
    {

    }


}
