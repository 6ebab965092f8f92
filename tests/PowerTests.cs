using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using Xunit;

public class PowerTests : Play
{
    /// <summary>
    /// The text of a slot is read from the TMP_Text on its Label child; it shows the power's name
    /// or its remaining time, and it is empty on a free slot.
    /// </summary>
    static string Label(Slot slot) => slot.GetComponentInChildren<Label>().GetComponent<TMP_Text>().text;

    Slot SlotOf(int i) => scene.hud.powerSlots[i];

    [Fact]
    public void PowersAppearWithTheirParticleAndExpire()
    {
        HostAndJoin();
        WaitFor(() => Powers.Count > 0);
        GameObject power = Powers[0];
        // Powers spawn with x and z between -20 and 19.
        Assert.InRange(power.transform.position.x, -20f, 19f);
        Assert.InRange(power.transform.position.z, -20f, 19f);

        Do("wait 1");
        Assert.NotNull(GameObject.Find("PowerParticle(Clone)"));
        // 600 frames end a power's life: its object is destroyed, which Unity's == null detects,
        // and it leaves the synced inventory.
        Do("wait 600");

        Assert.True(power == null);
        Assert.DoesNotContain(power, Powers);

        // Two powers whose lives end in the same frame both go.
        WaitFor(() => Powers.Count > 1);
        GameObject first = Powers[0], second = Powers[1];
        // Both lives are set to 0.01, less than one frame, so both run out on the next step.
        first.GetComponent<Power>().remaining_life_time = second.GetComponent<Power>().remaining_life_time = 0.01f;
        Do("wait 1");
        Assert.DoesNotContain(first, Powers);
        Assert.DoesNotContain(second, Powers);
    }

    [Fact]
    public void AQuarterOfThePowersAreTeleportation()
    {
        HostAndJoin();
        // RandomSpawnPower is private, so it is called by reflection. The random seed of 7 set in
        // Play keeps the 400 spawns the same on every run.
        MethodInfo spawn = typeof(PowerSpawner).GetMethod("RandomSpawnPower", BindingFlags.Instance | BindingFlags.NonPublic);
        for (int i = 0; i < 400; i++)
        {
            spawn.Invoke(PowerSpawner.Instance, null);
        }

        int ghosts = Powers.Count(p => p.GetComponent<GhostPower>() != null);
        // Ghosts make up 20 to 30 percent of the powers, and every other power is a bird.
        Assert.InRange(ghosts / (float)Powers.Count, 0.2f, 0.3f);
        Assert.All(Powers, p => Assert.True(p.GetComponent<GhostPower>() != null || p.GetComponent<BirdPower>() != null));
    }

    [Fact]
    public void TooltipShowsInsideTheTriggerUntilGrabbed()
    {
        HostAndJoin();
        WaitFor(() => Powers.Count > 0);
        Power power = Powers[0].GetComponent<Power>();
        Do("wait 1");
        Assert.True(power.tooltipUI.activeSelf);

        Vector3 spawnedAt = power.transform.position;
        // The tooltip shows while the power's trigger overlaps a player. Moving the power away
        // ends the overlap and hides the tooltip.
        power.transform.position = new Vector3(200f, 0f, 0f);
        Do("wait 1");
        Assert.False(power.tooltipUI.activeSelf);

        power.transform.position = spawnedAt;
        Assert.Same(power, Grab<Power>());
        Assert.False(power.tooltipUI.activeSelf);
        // The opponent leaves and comes back, so a fresh OnTriggerEnter reaches the grabbed power,
        // which must keep its tooltip hidden.
        Opponent.transform.position = new Vector3(-200f, 0f, 0f);
        Do("wait 1");
        Opponent.transform.position = new Vector3(0f, 0f, 2f);
        Do("wait 1");
        Assert.False(power.tooltipUI.activeSelf);
    }

    [Fact]
    public void HoldingIGrabsAPowerIntoTheFirstFreeSlot()
    {
        HostAndJoin();
        Printed("");

        BirdPower bird = Grab<BirdPower>();

        // A grabbed power is parented to the host, hidden, and has its particle emission off. It
        // is owned by the host's connection and sits in the host's synced list, with slot 0 full.
        Assert.Same(Host.transform, bird.transform.parent);
        Assert.False(bird.GetComponent<MeshRenderer>().enabled);
        Assert.False(bird.powerEffect.GetComponent<ParticleSystem>().emission.enabled);
        Assert.Same(Host.connectionToClient, bird.connectionToClient);
        Assert.Contains(bird, Host.powerSyncList);
        Assert.Equal("Bird", Label(SlotOf(0)));
        Assert.Equal(1f, SlotOf(0).FillAmount);
        Assert.Equal(1, Printed("(sound) grab power"));
        Assert.NotNull(GameObject.Find("GrabThrowEffect(Clone)"));

        Grab<GhostPower>();
        Assert.Equal("Ghost", Label(SlotOf(1)));
    }

    [Fact]
    public void NoGrabWithThreeHeld()
    {
        HostAndJoin();
        WaitFor(() => Powers.Count >= 4);

        Do("hold I", "wait 3", "release I");

        Assert.Equal(3, Host.powerSyncList.Count);
        Assert.Equal(3, Powers.Count(p => p.GetComponent<Power>().isGrabbed));
    }

    [Fact]
    public void RightClickMovesTheHighlightAndWraps()
    {
        HostAndJoin();
        Printed("");

        // Click 1 is the right button. Three presses walk the highlight from slot 0 to 1, to 2 and
        // back to 0.
        Do("click 1", "wait 1");
        Assert.True(SlotOf(1).IsHighlighted);
        Assert.False(SlotOf(0).IsHighlighted);
        Assert.Equal(1, Printed("(sound) selection"));

        Do("click 1", "wait 1", "click 1", "wait 1");
        Assert.True(SlotOf(0).IsHighlighted);
        Assert.False(SlotOf(2).IsHighlighted);
    }

    [Fact]
    public void TThrowsTheHighlightedPowerOutOfItsSlot()
    {
        HostAndJoin();
        // Slot 0 is highlighted at the start, so T throws the first power that was grabbed.
        Power thrown = Grab<Power>();
        Power kept = Grab<Power>();

        Do("press T", "wait 1");

        Assert.Null(thrown.transform.parent);
        // A thrown power lands half a unit above the host. It is unparented, visible, free and
        // without an owner, and its slot is cleared.
        Assert.Equal(Host.transform.position + new Vector3(0f, 0.5f, 0f), thrown.transform.position);
        Assert.True(thrown.GetComponent<MeshRenderer>().enabled);
        Assert.False(thrown.isGrabbed);
        Assert.Null(thrown.connectionToClient);
        Assert.DoesNotContain(thrown, Host.powerSyncList);
        Assert.Equal(0f, SlotOf(0).FillAmount);
        Assert.Equal("", Label(SlotOf(0)));
        Assert.False(SlotOf(0).HasOwner);

        // The emptied slot stays highlighted: T and U there find nothing, the other power stays.
        Do("press T", "wait 1", "press U", "wait 1");
        Assert.Null(thrown.transform.parent);
        Assert.False(Host.isUsingPower);
        Assert.True(kept.isGrabbed);
    }

    [Fact]
    public void NoThrowOrOtherUseWhileAPowerIsInUse()
    {
        HostAndJoin();
        Grab<BirdPower>();
        Power other = Grab<Power>();
        // U uses the bird in slot 0, then the highlight moves to slot 1. While the bird is active,
        // T keeps the other power and U leaves its slot full.
        Do("press U", "wait 1", "click 1", "wait 1");

        Do("press T", "wait 1");
        Assert.True(other.isGrabbed);
        Do("press U", "wait 1");
        Assert.Equal(1f, SlotOf(1).FillAmount);
    }

    [Fact]
    public void BirdRaisesTheCameraForFiveSeconds()
    {
        HostAndJoin();
        BirdPower bird = Grab<BirdPower>();
        CinemachineFreeLook.Orbit[] before = scene.freeLook.m_Orbits.ToArray();
        Printed("");

        // After 150 frames, half of the five seconds, the orbits sit at height 35 and the slot
        // shows 49/100 left. 152 more frames end the effect and restore the orbit heights.
        Do("press U", "wait 150");
        Assert.All(scene.freeLook.m_Orbits, orbit => Assert.Equal(35f, orbit.m_Height));
        Assert.Equal("49/100", Label(SlotOf(0)));
        Assert.True(Host.isUsingPower);
        Assert.Equal(1, Printed("(sound) use power"));

        Do("wait 152");
        Assert.Equal(before.Select(o => o.m_Height), scene.freeLook.m_Orbits.Select(o => o.m_Height));
        Assert.False(Host.isUsingPower);
        Assert.DoesNotContain(bird, Host.powerSyncList);
        Assert.Equal(1, Printed("(sound) power consumed"));
        // The consumed bird object is destroyed within 31 more frames.
        Do("wait 31");
        Assert.True(bird == null);
    }

    [Fact]
    public void GhostHidesThePlayersSkinForFiveSeconds()
    {
        HostAndJoin();
        GhostPower ghost = Grab<GhostPower>();

        Do("press U", "wait 150");
        // skinnedMeshRendererState[0] is the synced skin flag that the ghost turns off; it is on
        // again after the five seconds.
        Assert.False(Host.skinnedMeshRendererState[0]);

        Do("wait 152");
        Assert.True(Host.skinnedMeshRendererState[0]);
        Assert.False(Host.isUsingPower);
        Do("wait 31");
        Assert.True(ghost == null);
    }

    [Fact]
    public void AConsumedPowerLeavesItsSlotAndAnotherCanBeUsed()
    {
        HostAndJoin();
        GhostPower ghost = Grab<GhostPower>();
        Grab<BirdPower>();
        // 302 frames run the ghost's full use, which frees slot 0 while slot 1 keeps the bird.
        Do("press U", "wait 302");
        Assert.False(SlotOf(0).HasOwner);
        Printed("");

        // The consumed ghost lives on until its consumed sound ends: U on its emptied slot uses nothing.
        Do("press U", "wait 1");
        Assert.True(ghost != null);
        Assert.Equal(0, Printed("(sound) use power"));
        Assert.False(Host.isUsingPower);

        // Moving the highlight to slot 1 lets U start the bird, which is consumed after its own
        // 302 frames.
        Do("click 1", "wait 1", "press U", "wait 302");
        Assert.Equal(1, Printed("Bird consumed"));
        Assert.False(SlotOf(1).HasOwner);
        Assert.False(Host.isUsingPower);
    }

    [Fact]
    public void AGhostOpponentIsHiddenOnThisScreen()
    {
        HostAndJoin();
        SkinnedMeshRenderer skin = Opponent.GetComponentInChildren<SkinnedMeshRenderer>();

        // The opponent's own client used a ghost power: the server turned its skin state off.
        Opponent.skinnedMeshRendererState[0] = false;
        // One frame lets the opponent's copy apply the synced flag to its SkinnedMeshRenderer.
        // Turning the flag back on shows the skin again.
        Do("wait 1");
        Assert.False(skin.enabled);

        Opponent.skinnedMeshRendererState[0] = true;
        Do("wait 1");
        Assert.True(skin.enabled);
    }
}
