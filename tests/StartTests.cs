/*
 * Tests drive a live game scene through the base class's Do command strings ("host", "join", "wait
 * N", "menu"), which run in the given order. They then check the Mirror server and client state,
 * which players and powers got spawned, the HUD and loading screens, time scale, and the ground
 * layout. A "wait" after "host" lets the host's player spawn before the next command.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

public class StartTests : Play
{
    [Fact]
    public void HostSpawnsPlayerOneWhoWaitsPaused()
    {
        Do("host", "wait 1");

        Assert.True(NetworkServer.active);
        Assert.True(NetworkClient.active && NetworkClient.ready);
        Assert.NotNull(GameObject.Find("PowerSpawner(Clone)"));
        Assert.Equal("Player 1", GameScene.Get<TMP_Text>(Host, "displayNameText").text);
        Assert.Equal(scene.startPositions[0].position, Host.transform.position);
        Assert.Same(Host.transform, scene.freeLook.Follow);
        Assert.Same(Host.transform, scene.freeLook.LookAt);
        Assert.True(scene.scoreUI.loadingScreen.activeSelf);
        // With only the host connected, time is frozen at zero until a second player arrives.
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void JoinSpawnsPlayerTwoAndStartsTheGame()
    {
        Do("host", "wait 1", "join");

        Assert.Equal("Player 2", GameScene.Get<string>(Opponent, "displayName"));
        Assert.Equal(scene.startPositions[1].position, Opponent.transform.position);
        Assert.Equal(2, scene.manager.numPlayers);
        // The join alone restores normal time, but the loading screen only hides after one more
        // wait.
        Assert.Equal(1f, Time.timeScale);
        Do("wait 1");
        Assert.False(scene.scoreUI.loadingScreen.activeSelf);
    }

    [Fact]
    public void JoinWithNoHostConnectsNothing()
    {
        Do("join", "wait 1");

        Assert.False(NetworkClient.active);
        Assert.Null(GameScene.LocalPlayer);
        Assert.Empty(NetworkServer.connections);
        // Printed counts how often a message was logged, so the failed join must report exactly
        // once.
        Assert.Equal(1, Printed("Client: no server answered on this machine"));
        // A failed join must leave nothing behind that blocks hosting afterwards.
        Do("host", "wait 1");
        Assert.NotNull(Host);
    }

    [Fact]
    public void MainMenuButtonStopsTheHost()
    {
        HostAndJoin();
        Do("wait 120");
        // First throws on an empty list, so the long wait must have let a power spawn; it is kept
        // to check its removal later.
        GameObject power = Powers.First();
        Host.SrvShowPopup("You win!");
        Assert.True(scene.hud.mainMenuButton.interactable);

        Do("menu", "wait 1");

        Assert.False(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.True(Host == null && GameScene.LocalPlayer == null);
        // Unity's overloaded == reports destroyed objects as null, so this checks that stopping
        // the host destroyed the power.
        Assert.True(power == null);
    }

    [Fact]
    public void MainMenuButtonOfAClientDoesNothing()
    {
        HostAndJoin();
        scene.hud.ShowPopUp("You lose!", false);

        Do("menu", "wait 1");

        Assert.True(NetworkServer.active);
    }

    [Fact]
    public void EveryPlayerObservesWhatIsSpawned()
    {
        HostAndJoin();
        NetworkIdentity spawner = PowerSpawner.Instance.netIdentity;
        WaitFor(() => Powers.Count > 0);
        NetworkIdentity power = Powers[0].GetComponent<NetworkIdentity>();

        NetworkConnection[] connections = NetworkServer.connections.Values.ToArray();
        Assert.Equal(2, connections.Length);
        Assert.All(connections, c => Assert.Contains(c, spawner.observers));
        Assert.All(connections, c => Assert.Contains(c, power.observers));
    }

    [Fact]
    public void LauncherShowsItsLoadingScreen()
    {
        Assert.Same(scene.launcher, GameLauncher.instance);
        Assert.True(scene.launcher.loadingScreen.activeSelf);
        Assert.Equal("Connecting to network...", scene.launcher.loadingText.text);
    }

    [Fact]
    public void LevelIsASquareOfGroundTiles()
    {
        for (int h = 0; h < 3; h++)
        {
            for (int i = 0; i < 3; i++)
            {
                // Rays start 5 units up at x and z of 0, 20 and 40 and reach 10 units down, so
                // only the 2 by 2 tiles at 0 and 20 are hit; (40, 5, 0) misses.
                bool hit = Physics.Raycast(new Ray(new Vector3(i * 20f, 5f, h * 20f), -Vector3.up), out RaycastHit ground, 10f);
                Assert.Equal(h < 2 && i < 2, hit);
                if (hit)
                {
                    Assert.True(ground.collider.CompareTag("Ground"));
                    Assert.Equal(new Vector3(i * 20f, 0f, h * 20f), ground.collider.transform.position);
                }
            }
        }
    }
}
