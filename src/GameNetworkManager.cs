/*
 * A Mirror network manager that keeps the server's list of joined players. It holds the first
 * player paused until an opponent arrives and spawns the power spawner whenever the server scene
 * changes. Each frame it hands player transforms to every player and checks scores. When a score
 * reaches the maximum, that player is marked winner and popups and sounds are sent. After three
 * seconds the first player's PauseGame is called.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameNetworkManager : NetworkManager
{
    [SerializeField]
    private GameObject powerSpawnerGo = null;

    [SerializeField]
    List<PlayerController> players = new List<PlayerController>();
    /// <summary>
    /// Awake fills this with two nulls so Update can write to it by index, in step with the players
    /// list.
    /// </summary>
    List<Transform> playersTransforms = new List<Transform>();

    private const int MAX_SCORE = 5;

    /// <summary>
    /// The popup flags are set after the first win and lose popups and are never cleared here, so
    /// each popup is sent at most once.
    /// </summary>
    bool aPlayerWin = false;

    bool dontPlayWinnerSound = false;

    bool dontPlayerLoserSound = false;

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
    }

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        base.OnServerAddPlayer(conn);

        PlayerController playerController = conn.identity.GetComponent<PlayerController>();
        // numPlayers already counts the new connection after the base call, so the first joiner is
        // named "Player 1".
        playerController.SetDisplayName($"Player {numPlayers}");

        players.Add(playerController);

        // A lone player is paused and shown the waiting state. When the second player joins,
        // player 0 is unpaused.
        if (NetworkServer.active && players.Count == 1)
        {
            players[0].OnWaitingForOpponent();
            players[0].PauseGame();
        }

        if (NetworkServer.active && players.Count > 1)
        {
            players[0].UnPauseGame();
            players[0].OnNotWaitingForOpponent();
        }
    }

    public override void Awake()
    {
        base.Awake();
        playersTransforms.Add(null);
        playersTransforms.Add(null);
    }

    public override void OnServerSceneChanged(string sceneName)
    {
        // The spawner is placed at the prefab's position with no rotation. NetworkServer.Spawn
        // then creates it on the clients.
        GameObject powerSpawnerGoInstance = Instantiate(powerSpawnerGo, powerSpawnerGo.transform.position, Quaternion.identity);
        NetworkServer.Spawn(powerSpawnerGoInstance);
    }

    private void Update()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
                playersTransforms[i] = players[i].transform;
        }

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null && NetworkServer.active)
                players[i].SetOpponentsTransform(playersTransforms);
        }

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                // The score must equal MAX_SCORE exactly, and the player must not already be a
                // winner. The break marks at most one new winner per frame.
                if (players[i].score == MAX_SCORE && !players[i].isWinner[0])
                {
                    SetWinner(players[i]);
                    aPlayerWin = true;

                    break;
                }
            }
        }

        if (aPlayerWin)
        {
            for (int i = 0; i < players.Count; i++)
            {
                // Only the first winner found gets the win popup, and only the first non-winner
                // found gets the lose popup.
                if (!dontPlayWinnerSound && players[i].isWinner[0] && NetworkServer.active)
                {
                    players[i].SrvShowPopup("You win!");
                    players[i].SrvPlayWinSound();
                    dontPlayWinnerSound = true;
                }

                if (!dontPlayerLoserSound && (!players[i].isWinner[0]) && NetworkServer.active)
                {
                    players[i].SrvShowPopup("You lose!");
                    players[i].SrvPlayLoseSound();
                    dontPlayerLoserSound = true;
                }
            }

            // A new coroutine starts on every frame while aPlayerWin stays true. The flag is
            // cleared by the first coroutine to finish three seconds later.
            StartCoroutine(WaitTillAllSoundsArePlayed());
        }
    }

    IEnumerator WaitTillAllSoundsArePlayed()
    {
        yield return new WaitForSeconds(3);
        if (NetworkServer.active)
        {
            // Only player 0's PauseGame is called once the win or lose sounds have had their time.
            players[0].PauseGame();
        }
        aPlayerWin = false;
    }

    public void SetWinner(PlayerController player)
    {
        // The winner flag sits in element 0 of the player's isWinner container.
        player.isWinner[0] = true;
    }
}
