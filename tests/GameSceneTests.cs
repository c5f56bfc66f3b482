/*
 * Drives the game scene through the engine host in fixed 60 Hz steps and checks the intro fade,
 * the hand-off from menu to play, right-click walking and where the rain sits. LoadGame, Press and
 * Play are shared setup helpers that the other test classes also call. Press always runs one frame
 * after the button so the input is handled before the caller asserts. Play takes a fresh scene
 * past the black screen and the menu and waits for the camera to settle.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class GameSceneTests
{
    /// <summary>
    /// One 60 Hz frame, about 0.0167 s; Press and the frame-by-frame loops step by this amount.
    /// </summary>
    public const float Frame = 1f / 60f;

    /// <summary>Loads the game scene and runs its first frame.</summary>
    public static void LoadGame()
    {
        Scenes.Register();
        EngineHost.Start("Innominate");
        EngineHost.Run(Frame);
    }

    public static void Press(string key)
    {
        Program.Button(key).PressOnce();
        EngineHost.Run(Frame);
    }

    /// <summary>Loads the game, presses space once the black screen has gone and lets the camera settle.</summary>
    public static void Play()
    {
        LoadGame();
        // The first test shows the black screen is fully clear by about 3.3 s, so 3.5 s is safely
        // past the fade.
        EngineHost.Run(3.5f);
        Press("space");
        EngineHost.Run(5f);
    }

    [Fact]
    public void MenuHandsControlOverOnceAfterSpace()
    {
        LoadGame();
        CanvasGroup black = Scenes.Manager.blackScreenCG;
        GameObject menu = Scenes.Manager.menuUI;
        Vector3 spawn = Scenes.Player.transform.position;
        Assert.InRange(spawn.x, -36f, 36f);
        Assert.InRange(spawn.z, -36f, 36f);
        Assert.Equal(1f, black.alpha);
        // The fade timeline this test expects is fully black at about 1.9 s, part faded at about
        // 2.3 s, and fully clear by about 3.3 s.
        EngineHost.Run(1.9f);
        Assert.Equal(1f, black.alpha);
        EngineHost.Run(0.4f);
        Assert.InRange(black.alpha, 0.01f, 0.9f);
        EngineHost.Run(1f);
        Assert.Equal(0f, black.alpha);

        // With the right button held and E pressed while the menu is still up, the player must
        // stay at spawn and the range renderer must stay off.
        Mouse.current.position.Set(new Vector2(900, 500));
        Program.Button("right").Press();
        Press("e");
        EngineHost.Run(0.5f);
        Assert.Equal(spawn, Scenes.Player.transform.position);
        Assert.False(Scenes.Player.GetComponent<InnominateAbsorption>().RangeRenderer.enabled);

        // Space starts the menu fade, which is partway after 0.3 s and finished by 0.7 s. The
        // player stays put until then, and after that the still-held right button makes it move.
        Press("space");
        EngineHost.Run(0.3f);
        Assert.InRange(menu.GetComponent<CanvasGroup>().alpha, 0.01f, 0.99f);
        EngineHost.Run(0.4f);
        Assert.False(menu.activeSelf);
        Assert.Equal(spawn, Scenes.Player.transform.position);
        EngineHost.Run(0.2f);
        Assert.NotEqual(spawn, Scenes.Player.transform.position);
        Program.Button("right").Release();

        // A second space press must neither bring the menu back nor undo the start.
        Press("space");
        EngineHost.Run(1f);
        Assert.False(menu.activeSelf);
        Assert.True(Scenes.Manager.IsStarted);
    }

    [Fact]
    public void RightClickWalksToTheGroundPointUnderThePointer()
    {
        Play();
        Transform player = Scenes.Player.transform;
        Animator animator = Scenes.Player.GetComponent<Animator>();
        Vector3 start = player.position;
        // The target is where the pointer's ray meets the horizontal plane through the player's
        // start point.
        Ray ray = Scenes.MainCamera.ScreenPointToRay(new Vector3(900, 500, 0));
        new Plane(Vector3.up, start).Raycast(ray, out float distance);
        Vector3 target = ray.GetPoint(distance);
        Mouse.current.position.Set(new Vector2(900, 500));
        Press("right");
        EngineHost.Run(0.5f);
        Assert.True(animator.GetBool("IsWalking"));
        // Walking covers about 0.9 units per second, so 0.5 s gives roughly 0.45 units, with some
        // slack for frame timing.
        Assert.InRange(Vector3.Distance(start, player.position), 0.42f, 0.48f);
        // Waits distance / 0.9 seconds more, the full travel time at that speed, after which the
        // player should have stopped on the target.
        EngineHost.Run(Vector3.Distance(start, target) / 0.9f);
        Assert.True(Vector3.Distance(target, player.position) < 0.06f);
        Assert.False(animator.GetBool("IsWalking"));
    }

    [Fact]
    public void RainFollowsThePlayerAtItsOwnHeight()
    {
        LoadGame();
        Vector3 player = Scenes.Player.transform.position, rain = Scenes.Rain.transform.position;
        Assert.Equal(player.x, rain.x, 3);
        Assert.Equal(player.z, rain.z, 3);
        Assert.Equal(3f, rain.y);
        Assert.Equal((Color)new Color32(14, 5, 24, 150), Scenes.Rain.GetComponent<ParticleSystem>().main.startColor);
    }
}
