/*
 * Checks the splash scene. Escape jumps straight to the game and stops the splash audio; without
 * escape the game loads at about nine seconds. The test also checks that the logo's shadow spins
 * the other way at twice the speed, and that a TMP dropdown sample formats its selections. The
 * assembly attribute turns off xUnit's parallel runs, because every test drives the same static
 * EngineHost and Scenes state.
 */
using TMPro;
using TMPro.Examples;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SplashTests
{
    private static void LoadSplash()
    {
        Scenes.Register();
        EngineHost.Start("Splash");
    }

    [Fact]
    public void EscapeLoadsTheGameAndStopsTheAudio()
    {
        LoadSplash();
        EngineHost.Run(1f);
        var audio = Scenes.Splash.GetComponent<AudioSource>();
        Assert.True(audio.isPlaying);
        Program.Button("escape").PressOnce();
        EngineHost.Run(1f / 60f);
        Assert.Equal("Innominate", EngineHost.SceneName);
        Assert.False(audio.isPlaying);
    }

    [Fact]
    public void WithoutEscapeTheGameLoadsAfterNineSeconds()
    {
        LoadSplash();
        // At 8.9 s the splash is still showing and at 9.1 s the game has loaded, so the switch
        // must fall between the two.
        EngineHost.Run(8.9f);
        Assert.Equal("Splash", EngineHost.SceneName);
        EngineHost.Run(0.2f);
        Assert.Equal("Innominate", EngineHost.SceneName);
    }

    [Fact]
    public void ShadowTurnsTheOtherWayAtTwiceTheLogoSpeed()
    {
        LoadSplash();
        EngineHost.Run(0.5f);
        // The logo's z angle goes down, so 360 minus the angle, mod 360, gives its turn as a
        // positive number. The bound allows at most 27 degrees per second over 0.5 s.
        float logo = (360f - Scenes.Logo.transform.eulerAngles.z) % 360f;
        float shadow = Scenes.Logo.shadowTransform.localRotation.eulerAngles.z;
        Assert.InRange(logo, 0f, 27f * 0.5f);
        Assert.Equal(2f * logo, shadow, 2);
    }

    [Fact]
    public void DropdownButtonShowsTheSelectionOrAsksForOne()
    {
        var go = new GameObject("Dropdowns");
        var sample = go.AddComponent<DropdownSample>();
        var text = go.AddComponent<TextMeshProUGUI>();
        var plain = go.AddComponent<TMP_Dropdown>();
        var withPlaceholder = new GameObject("Placeholder").AddComponent<TMP_Dropdown>();
        Scenes.Set(sample, "text", text);
        Scenes.Set(sample, "dropdownWithoutPlaceholder", plain);
        Scenes.Set(sample, "dropdownWithPlaceholder", withPlaceholder);
        // The values 1 and 2 should show as "1 - 2"; a value of -1 on the placeholder dropdown
        // counts as no selection.
        plain.value = 1;
        withPlaceholder.value = 2;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n1 - 2", text.text);
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
