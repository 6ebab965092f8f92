/*
 * Drives the host player through typed input lines and checks how the game reacts: seeing the
 * opponent, hits and scoring, the flashlight, movement, running, jumping, crouching, footsteps,
 * ladders and the overhead UI. Most tests start with HostAndJoin so that two players exist. Calls
 * that the opponent's client or the animation system would make are made directly on the objects,
 * and a following wait lets the frame loop react to them. Printed counts lines only since its last
 * call, so Printed("") first throws away earlier output.
 */
using Cinemachine;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayerTests : Play
{
    static Animator Animator => Host.GetComponent<Animator>();

    /// <summary>
    /// The camera shake is read from the noise component under the FreeLook camera's first rig, and
    /// its amplitude gain stands for the shake strength.
    /// </summary>
    static CinemachineBasicMultiChannelPerlin Noise(CinemachineFreeLook camera) => camera.GetRig(0).GetComponentInChildren<CinemachineBasicMultiChannelPerlin>();

    [Fact]
    public void OpponentInFrontIsSeenUntilThePlayerTurnsAway()
    {
        HostAndJoin();
        // Just after joining, the opponent is in the host's view, so the discovery text shows.
        Assert.True(Host.discoveryText.activeSelf);

        // A sideways move input turns the player, and 20 frames of it turn the opponent out of
        // view.
        Do("move 1 0", "wait 20");

        Assert.False(Host.discoveryText.activeSelf);
    }

    /// <summary>
    /// 55 and 65 degrees lie on either side of the 60-degree limit in the name: the first yaw is
    /// seen and the second is not.
    /// </summary>
    [Theory]
    [InlineData(55f, true)]
    [InlineData(65f, false)]
    public void OpponentIsSeenWithinSixtyDegrees(float yaw, bool seen)
    {
        HostAndJoin();
        Host.transform.rotation = Quaternion.Euler(0f, yaw, 0f);

        Do("wait 1");

        Assert.Equal(seen, Host.discoveryText.activeSelf);
    }

    [Fact]
    public void WallOrGhostHidesTheOpponent()
    {
        HostAndJoin();
        // A solid box tagged Wall, 4 wide, 4 high and 0.5 deep, is placed where it blocks the
        // host's view, as the first assert shows.
        GameObject wall = new GameObject("Wall") { tag = "Wall" };
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.5f);
        wall.transform.position = new Vector3(0f, 1f, 0f);
        Do("wait 1");
        Assert.False(Host.discoveryText.activeSelf);

        // The wall goes far away, so only the ghost state can hide the opponent from here on.
        wall.transform.position = new Vector3(50f, 0f, 0f);
        // What the server does when the opponent's own client uses a ghost power.
        Opponent.skinnedMeshRendererState[0] = false;
        // Click 0 on the hidden opponent must not hit it, so its life stays at 1.
        Do("click 0", "wait 1");

        Assert.False(Host.discoveryText.activeSelf);
        Assert.Equal(1f, Opponent.lifeValueToPass);
    }

    [Fact]
    public void ClickOnASeenOpponentHitsIt()
    {
        HostAndJoin();
        Printed("");

        // Click 0 is the left button, and one hit takes 0.05 of life: 1 becomes 0.95, both in the
        // synced value and on the overhead bar.
        Do("click 0", "wait 1");

        Assert.Equal(0.95f, Opponent.lifeValueToPass, 4);
        Assert.Equal(0.95f, Opponent.overHeadLifeBar.fillAmount, 4);
        Assert.Equal(1, Printed("(sound) validation"));
        Assert.Equal(0, Host.score);
    }

    [Fact]
    public void HitsReachingThisPlayerAlertShakeAndRespawnIt()
    {
        HostAndJoin();
        // The host is moved off its start so that the later respawn shows as a jump back to
        // startPositions[0].
        Host.transform.position = new Vector3(5f, 0f, 5f);
        Printed("");

        // The opponent's own client would call this on its copy of our player for each hit.
        Host.TakeDamage();
        Do("wait 1");
        Assert.Equal(1, Printed("(sound) alert"));
        // A hit sets the shake gain to 4, and 185 frames later the gain is back at 0.
        Assert.Equal(4f, Noise(scene.freeLook).m_AmplitudeGain);
        Assert.Equal(0.95f, scene.hud.LifeValue, 4);
        Do("wait 185");
        Assert.Equal(0f, Noise(scene.freeLook).m_AmplitudeGain);

        // 19 more hits make 20 in all. At 0.05 each that drains the full life of 1, so the host
        // respawns at its start with life 1. The HUD shows this one frame later.
        for (int i = 0; i < 19; i++)
        {
            Host.TakeDamage();
        }
        Do("wait 1");

        Assert.Equal(scene.startPositions[0].position, Host.transform.position);
        Assert.Equal(1f, Host.lifeValueToPass);
        Do("wait 1");
        Assert.Equal(1f, scene.hud.LifeValue);
    }

    [Fact]
    public void HitOnADrainedOpponentScores()
    {
        HostAndJoin();
        // The opponent keeps exactly one hit's worth of life, so this click drains it to 0 and
        // scores a point.
        Opponent.overHeadLifeBar.fillAmount = 0.05f;
        Printed("");

        Do("click 0", "wait 2");

        Assert.Equal(1, Host.score);
        Assert.Equal("1", scene.scoreUI.p1_score.text);
        Assert.Equal(1, Printed("(sound) score"));
        // The opponent's own client sends its score from its Update.
        Opponent.SetScore(3);
        Opponent.CmdSetScore2();
        Assert.Equal("3", scene.scoreUI.p2_score.text);
    }

    [Fact]
    public void HitOnAnOpponentWithLifeLeftDoesNotScore()
    {
        HostAndJoin();
        // One hit leaves 0.45 of life here, so no point is scored.
        Opponent.overHeadLifeBar.fillAmount = 0.5f;

        Do("click 0", "wait 1");

        Assert.Equal(0, Host.score);
    }

    [Fact]
    public void FiveToWinThenTheGamePauses()
    {
        HostAndJoin();
        Printed("");
        Host.SetScore(5);

        Do("wait 2");

        Assert.Equal("You win!", scene.hud.popUpMessage.text);
        Assert.True(scene.hud.popUpPanel.activeSelf);
        Assert.Equal(1, Printed("(sound) win"));
        Assert.Equal(0, Printed("(sound) lose"));
        // At first time still runs; 185 frames later timeScale is 0, which pauses the game with
        // the result showing.
        Assert.Equal(1f, Time.timeScale);
        Do("wait 185");
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void OpponentReachingFiveMakesThisPlayerLose()
    {
        HostAndJoin();
        // The host's life is already 0, and the five increments bring the opponent to the winning
        // score of five.
        Host.lifeValueToPass = 0f;
        Printed("");

        // The opponent's own client sends these as its hits on our drained player arrive.
        for (int i = 0; i < 5; i++)
        {
            Opponent.CmdIncrementScore(Host);
        }
        Do("wait 2");

        Assert.Equal("You lose!", scene.hud.popUpMessage.text);
        Assert.Equal(1, Printed("(sound) lose"));
    }

    [Fact]
    public void FlashlightShinesWhileShiftIsHeld()
    {
        HostAndJoin();
        FlashLight lamp = Host.flashLightObject.GetComponent<FlashLight>();
        Printed("");

        // A look input of 40 turns the spine only to 30 degrees. flashlightPressed is a private
        // field, read through GameScene.Get.
        Do("look 40 0", "hold LeftShift", "wait 3");

        Assert.True(lamp.isActivated);
        Assert.True(Animator.GetBool("LampIdle"));
        Assert.True(GameScene.Get<bool>(Host, "flashlightPressed"));
        Assert.Equal(30f, Host.spine.localEulerAngles.y, 3);
        // Switching on plays one switch sound, and switching off after the release plays one more.
        Assert.Equal(1, Printed("(sound) switch"));

        Do("release LeftShift", "wait 5");

        Assert.False(lamp.isActivated);
        Assert.False(GameScene.Get<bool>(Host, "flashlightPressed"));
        Assert.Equal(1, Printed("(sound) switch"));
    }

    [Fact]
    public void OpponentsLightFollowsItsSyncedState()
    {
        HostAndJoin();
        // The opponent's own client holds LeftShift and sends its flashlight state.
        Opponent.SetFlashightState(true);

        Do("wait 1");

        Assert.True(Opponent.flashLightObject.GetComponent<FlashLight>().isActivated);
    }

    [Fact]
    public void FlashlightStaysOffWhilePaused()
    {
        // Only the host is present and no opponent has joined, so the game stays paused and three
        // frames of LeftShift light nothing.
        Do("host", "hold LeftShift", "wait 3");

        Assert.False(Host.flashLightObject.GetComponent<FlashLight>().isActivated);
    }

    [Fact]
    public void MoveTurnsAndDrivesForwardSpeed()
    {
        HostAndJoin();

        // Thirty frames of forward input bring ForwardSpeed to 10. onGround and ReadyLand show
        // that the player stands on the ground.
        Do("move 0 1", "wait 30");
        Assert.Equal(10f, Animator.GetFloat("ForwardSpeed"), 1);
        Assert.True(Host.IsMoving[0]);
        Assert.True(Host.onGround);
        Assert.True(Animator.GetBool("ReadyLand"));

        // The input "move 1 0" turns the player: after 30 frames its yaw reads 175 degrees.
        Do("move 1 0", "wait 30");
        Assert.Equal(175f, Host.transform.localEulerAngles.y, 1);

        Do("move 0 0", "wait 1");
        Assert.False(Host.IsMoving[0]);
    }

    [Fact]
    public void FastRunDrainsTheRunBarThenItRecovers()
    {
        HostAndJoin();

        // Holding A with forward input runs fast. Over 60 frames the run bar drains from 1 to
        // 0.25, a loss of 0.75, and step_Distance falls to 0.125.
        Do("hold A", "move 0 1", "wait 60");
        Assert.Equal(0.25f, scene.hud.RunAbilityValue, 2);
        Assert.Equal("25/100", scene.hud.runAbilityBarText.text);
        Assert.True(Animator.GetBool("FastRun"));
        Assert.Equal(0.125f, Host.GetComponentInChildren<PlayerFootSteps>().step_Distance);

        // The bar recovers 0.0375 per 60 frames, so 0.25 + 0.0375 = 0.2875.
        Do("release A", "wait 60");
        Assert.Equal(0.2875f, scene.hud.RunAbilityValue, 2);
        Assert.False(Animator.GetBool("FastRun"));
    }

    [Fact]
    public void NoFastRunWithAnEmptyRunBar()
    {
        HostAndJoin();
        // An empty bar refuses fast running. The single frame recovers 0.0375/60 of the bar, the
        // same rate as after a run.
        scene.hud.runAbilityBar.fillAmount = 0f;

        Do("hold A", "move 0 1", "wait 1");

        Assert.False(Animator.GetBool("FastRun"));
        Assert.Equal(0.0375f / 60f, scene.hud.RunAbilityValue, 5);
    }

    [Fact]
    public void JumpThenTheAnimationEventsLaunchAndLand()
    {
        HostAndJoin();

        // jump 1 sets ReadyJump while it is held, and jump 0 on release moves on to JumpBody.
        Do("jump 1", "wait 1");
        Assert.True(Animator.GetBool("ReadyJump"));
        Do("jump 0", "wait 1");
        Assert.True(Animator.GetBool("JumpBody"));
        Assert.False(Animator.GetBool("ReadyJump"));

        // The animation's events, as the animation system would send them.
        Host.JumpBody();
        // force is the running sum of the AddForce calls on this Rigidbody, so 2750 is the upward
        // push that JumpBody added. Root motion is off during the jump and back on after Land.
        Assert.Equal(2750f, Host.GetComponent<Rigidbody>().force.y);
        Assert.False(Animator.GetBool("JumpBody"));
        Assert.False(Animator.applyRootMotion);
        Host.Land();
        Assert.False(Animator.GetBool("ReadyLand"));
        Assert.False(Host.readyToLandStateToPass[0]);
        Assert.True(Animator.applyRootMotion);
    }

    [Fact]
    public void CTogglesCrouching()
    {
        HostAndJoin();

        Do("press C", "wait 1");
        Assert.True(Host.isCrouching);
        Assert.True(Animator.GetBool("Crouching"));

        Do("press C", "wait 1");
        Assert.False(Host.isCrouching);
    }

    [Fact]
    public void FootstepsSoundWhileMovingOnTheGround()
    {
        HostAndJoin();
        AudioSource steps = Host.GetComponentInChildren<PlayerFootSteps>().GetComponent<AudioSource>();
        Printed("");

        // 62 walking frames give 3 footsteps at a volume between 0.1 and 0.2; 60 frames of fast
        // running give 8 footsteps at volume 0.3.
        Do("move 0 1", "wait 62");
        Assert.Equal(3, Printed("(sound) footstep"));
        Assert.InRange(steps.volume, 0.1f, 0.2f);

        Do("hold A", "wait 60");
        Assert.Equal(0.3f, steps.volume);
        Assert.Equal(8, Printed("(sound) footstep"));

        // While crouching, 60 frames of walking play no footstep.
        Do("release A", "press C", "wait 60");
        Assert.Equal(0, Printed("(sound) footstep"));
    }

    [Fact]
    public void LaddersSetAndClearTheClimbingFlags()
    {
        HostAndJoin();
        // A trigger box tagged Climbable, 1 by 4 by 1, is placed so that it overlaps the host. The
        // host's Rigidbody is what lets trigger messages flow.
        GameObject ladder = new GameObject("Ladder") { tag = "Climbable" };
        BoxCollider box = ladder.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(1f, 4f, 1f);
        ladder.transform.position = new Vector3(0f, 2f, -1.6f);

        Do("wait 2");
        Assert.True(Animator.GetBool("Climbing"));
        Assert.True(Host.isClimbing);

        ladder.transform.position = new Vector3(30f, 0f, 0f);
        Do("wait 1");
        Assert.False(Animator.GetBool("Climbing"));

        // The same trigger tagged LadderBack starts descending instead of climbing.
        ladder.tag = "LadderBack";
        ladder.transform.position = new Vector3(0f, 0f, -2.4f);
        Do("wait 3");
        Assert.True(Animator.GetBool("Descending"));
        Assert.True(Host.isDescending);

        // Touching the ground again clears both.
        ladder.transform.position = new Vector3(30f, 0f, 0f);
        // The host is lifted first so that its return to the ground is a new overlap: the physics
        // here sends OnCollisionEnter only on the first frame that two boxes touch.
        Host.transform.position = new Vector3(0f, 5f, -2f);
        Do("wait 1");
        Host.transform.position = new Vector3(0f, 0f, -2f);
        Do("wait 1");
        Assert.False(Host.isClimbing || Host.isDescending || Animator.GetBool("Descending"));
    }

    [Fact]
    public void ClimbAndDescendStatesSwitchGravityAndNudgeTheBody()
    {
        HostAndJoin();
        Rigidbody body = Host.GetComponent<Rigidbody>();

        // As the animator would call them on entering and leaving its states.
        new EndClimb().OnStateEnter(Animator, default, 0);
        Assert.False(body.useGravity);
        Assert.True(Host.isClimbing);
        new EndClimb().OnStateExit(Animator, default, 0);
        Assert.True(body.useGravity && !Host.isClimbing);
        // The climb state's exit leaves the body at x -0.5, and the descend state's entry puts it
        // at -0.3, 0.2 further along x.
        Assert.Equal(-0.5f, body.position.x, 4);

        // isDescending is set by hand, as a LadderBack trigger would set it, before the descend
        // state runs.
        Host.isDescending = true;
        new EndDescend().OnStateEnter(Animator, default, 0);
        Assert.Equal(-0.3f, body.position.x, 4);
        new EndDescend().OnStateExit(Animator, default, 0);
        Assert.True(body.useGravity && !Host.isDescending);
    }

    [Fact]
    public void NameShowsOnOwnPlayerOnlyAndOpponentsBarIsHidden()
    {
        HostAndJoin();

        // Only the host's own player shows a name. The opponent's overhead bar is hidden by a
        // clear color.
        Assert.Equal("Player 1", GameScene.Get<TMP_Text>(Host, "displayNameText").text);
        Assert.Equal("", GameScene.Get<TMP_Text>(Opponent, "displayNameText").text);
        Assert.Equal(Color.clear, Opponent.overHeadLifeBar.color);
        Assert.NotEqual(Color.clear, Host.overHeadLifeBar.color);
    }

    [Fact]
    public void OverheadCanvasFacesTheCamera()
    {
        HostAndJoin();
        // Each frame the overhead bar's parent canvas turns to the camera; its forward must point
        // at the main camera within 0.1 degree.
        Transform canvas = Host.overHeadLifeBar.transform.parent;

        Do("wait 1");

        Vector3 toCamera = (Camera.main.transform.position - canvas.position).normalized;
        Assert.True(Vector3.Angle(toCamera, canvas.forward) < 0.1f);
    }

    [Fact]
    public void InputManagerHoldsThisFramesLookAndShift()
    {
        // No one hosts here: InputManager fills slot 0 from this frame's look and LeftShift input
        // without a game running.
        Do("look 3 4", "hold LeftShift", "wait 1");

        InputPkg input = InputManager.Instance.GetInput(0);
        Assert.Equal(3f, input.lookDirection.x);
        Assert.Equal(4f, input.lookDirection.y);
        Assert.True(input.flashLightPressed);
    }

    [Fact]
    public void BeamReachesOnlyAnotherPlayer()
    {
        HostAndJoin();
        FlashLight lamp = Host.flashLightObject.GetComponent<FlashLight>();
        // Pointing forward, the beam reaches the opponent. Turned backward or sideways, it reaches
        // no opponent.
        Assert.True(lamp.ReachOpponent(Host.netIdentity));

        Transform beam = Host.flashLightObject.GetComponentInChildren<Light>().transform;
        beam.localRotation = Quaternion.Euler(0f, 180f, 0f);
        Assert.False(lamp.ReachOpponent(Host.netIdentity));

        beam.localRotation = Quaternion.Euler(0f, 90f, 0f);
        Assert.False(lamp.ReachOpponent(Host.netIdentity));
    }
}
