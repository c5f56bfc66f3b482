/*
 * Checks the energy-paid vision run: a zoomed-out, near top-down view phase, then a phase where
 * the predator speed multiplier is 0.6, then a return to 0.3. While the view is open the test
 * expects camera distance about 4.5, pitch about 90, vignette about 0.455, sorting order 8 and a
 * visual radius of about 1.78. Afterwards it expects distance about 2.7, pitch about 60 and
 * sorting order 9. It also covers running out of energy, too little energy, a run while disguised,
 * and the menu camera following the pointer.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class VisionTests
{
    private static InnominateVision Vision => Scenes.Player.GetComponent<InnominateVision>();
    private static CinemachinePositionComposer Composer => Scenes.MainCamera.GetComponent<CinemachinePositionComposer>();
    private static float Pitch => Scenes.MainCamera.transform.eulerAngles.x;

    [Fact]
    public void FullRunZoomsOutThenBoostsThenEnds()
    {
        GameSceneTests.Play();
        // Starts with 30 energy; 2.8 to 3.1 is left at the end, so a full run costs about 27.
        Scenes.Player.CurrentEnergy = 30f;
        GameSceneTests.Press("e");
        GameSceneTests.Press("q");
        EngineHost.Run(2.9f);
        Assert.True(Vision.IsViewActive);
        Assert.InRange(Composer.CameraDistance, 4.45f, 4.5f);
        Assert.InRange(Pitch, 89f, 90f);
        Assert.InRange(Scenes.Vignette.intensity.value, 0.45f, 0.46f);
        Assert.Equal(8, Scenes.Player.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.InRange(Scenes.Player.GetComponent<InnominateAbsorption>().CurrentVisualRadius, 1.75f, 1.8f);
        // By about 5.9 s the view has ended and the 0.6 multiplier applies; by about 9.4 s it is
        // back to 0.3.
        EngineHost.Run(3f);
        Assert.False(Vision.IsViewActive);
        Assert.Equal(0.6f, Scenes.Player.PredatorSpeedMultiplier);
        Assert.InRange(Composer.CameraDistance, 2.7f, 2.75f);
        Assert.InRange(Pitch, 60f, 61f);
        Assert.Equal(9, Scenes.Player.GetComponent<SpriteRenderer>().sortingOrder);
        EngineHost.Run(3.5f);
        Assert.Equal(0.3f, Scenes.Player.PredatorSpeedMultiplier);
        Assert.InRange(Scenes.Player.CurrentEnergy, 2.8f, 3.1f);
    }

    [Fact]
    public void RunningOutOfEnergyEndsBothPhasesAndTooLittleStartsNothing()
    {
        GameSceneTests.Play();
        // Five energy starts the view but runs out before 2 s, which ends both phases and leaves
        // energy at exactly 0.
        Scenes.Player.CurrentEnergy = 5f;
        GameSceneTests.Press("middle");
        EngineHost.Run(1f);
        Assert.True(Vision.IsViewActive);
        EngineHost.Run(1f);
        Assert.False(Vision.IsViewActive);
        Assert.Equal(0f, Scenes.Player.CurrentEnergy);
        Assert.Equal(0.3f, Scenes.Player.PredatorSpeedMultiplier);
        // 2.9 energy is not enough to start: Q leaves the view off and the energy untouched.
        Scenes.Player.CurrentEnergy = 2.9f;
        GameSceneTests.Press("q");
        EngineHost.Run(0.5f);
        Assert.False(Vision.IsViewActive);
        Assert.Equal(2.9f, Scenes.Player.CurrentEnergy);
    }

    [Fact]
    public void VisionRunsOutWhileDisguised()
    {
        // The run should still finish on time while the player stays transformed into the monster.
        GameObject monster = AbsorptionTests.PlacePrey(3, new Vector3(0.5f, 0f, 0f));
        monster.GetComponent<MonsterAI>().enabled = false;
        AbsorptionTests.Absorb(monster);
        Scenes.Player.CurrentEnergy = 30f;
        GameSceneTests.Press("q");
        EngineHost.Run(2f);
        GameSceneTests.Press("w");
        EngineHost.Run(7.5f);
        Assert.True(Scenes.Player.GetComponent<InnominateTransformation>().IsTransformed);
        Assert.False(Vision.IsViewActive);
        Assert.Equal(0.3f, Scenes.Player.PredatorSpeedMultiplier);
        Assert.InRange(Scenes.Player.CurrentEnergy, 2.8f, 3.1f);
    }

    [Fact]
    public void MenuCameraFollowsThePointerAndPlayCentresIt()
    {
        GameSceneTests.LoadGame();
        // With the pointer at (1280, 360), the menu camera should sit about 12 units away at about
        // 44 degrees, with a horizontal offset of 0.5 and none vertically. Space then recentres
        // the offset to 0.
        Mouse.current.position.Set(new Vector2(1280, 360));
        EngineHost.Run(3f);
        Assert.InRange(Composer.CameraDistance, 11.9f, 12f);
        Assert.InRange(Pitch, 43f, 45f);
        Assert.InRange(Composer.TargetOffset.x, 0.49f, 0.5f);
        Assert.Equal(0f, Composer.TargetOffset.y, 3);
        GameSceneTests.Press("space");
        EngineHost.Run(3f);
        Assert.InRange(Composer.TargetOffset.x, 0f, 0.01f);
    }
}
