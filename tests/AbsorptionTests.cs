/*
 * These tests drive the game scene with simulated key and mouse presses and check how the player
 * absorbs prey. PlacePrey and Absorb are the shared setup. PlacePrey starts play, hides the
 * world's own children and drops one prefab beside the player with the pointer over it. Absorb
 * then opens the range with e, checks the prey's tint and clicks it. Each test advances time with
 * EngineHost.Run and reads the outcome from Scenes.Player, its InnominateAbsorption and
 * PreyData.Hovered.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class AbsorptionTests
{
    private static InnominateAbsorption Absorption => Scenes.Player.GetComponent<InnominateAbsorption>();

    /// <summary>Plays, clears the world's own objects and puts one from the world's layer beside the player, under the pointer.</summary>
    public static GameObject PlacePrey(int layer, Vector3 offset)
    {
        GameSceneTests.Play();
        // Only direct children of the world are hidden. The new prey is created with a null
        // parent, so this loop never reaches it.
        foreach (var go in EngineHost.SceneObjects()) if (go.transform.parent == Scenes.World.transform) go.SetActive(false);
        GameObject prey = Object.Instantiate(Scenes.World.forestLayers[layer].prefabs[0], Scenes.Player.transform.position + offset, Quaternion.identity, null);
        // The pointer is put on the prey's screen pixel so that later clicks and hover checks land
        // on it.
        Vector3 pixel = Scenes.MainCamera.WorldToScreenPoint(prey.transform.position);
        Mouse.current.position.Set(new Vector2(pixel.x, pixel.y));
        return prey;
    }

    /// <summary>Opens the range, clicks the prey and waits for the absorption to end.</summary>
    public static void Absorb(GameObject prey)
    {
        GameSceneTests.Press("e");
        EngineHost.Run(0.5f);
        // Half a second after the range opens, prey within reach carries this tint. The
        // beyond-radius test expects white instead.
        Assert.Equal((Color)new Color32(130, 108, 153, 255), prey.GetComponent<SpriteRenderer>().color);
        GameSceneTests.Press("left");
        EngineHost.Run(1f);
    }

    [Fact]
    public void AbsorbingAPlantFeedsThePlayerAndMovesItThere()
    {
        GameObject flower = PlacePrey(2, new Vector3(0.5f, 0f, 0f));
        Vector3 place = flower.transform.position;
        Absorb(flower);
        Assert.True(flower == null);
        Assert.Equal(9f, Scenes.Player.CurrentEnergy);
        Assert.True(Vector3.Distance(place, Scenes.Player.transform.position) < 0.001f);
        Assert.True(Scenes.Player.GetComponent<SpriteRenderer>().color.a >= 1f);
        // Pressing e straight after an absorption leaves the range hidden, and the same press 2.5
        // seconds later shows it.
        GameSceneTests.Press("e");
        EngineHost.Run(0.5f);
        Assert.False(Absorption.RangeRenderer.enabled);
        EngineHost.Run(2.5f);
        GameSceneTests.Press("e");
        EngineHost.Run(0.5f);
        Assert.True(Absorption.RangeRenderer.enabled);
        // The range is expected as a 90-point line whose first point sits 0.1 above the player,
        // compared to three decimals.
        Assert.Equal(90, Absorption.RangeRenderer.positionCount);
        Assert.Equal(0.1f, Absorption.RangeRenderer.GetPosition(0).y - Scenes.Player.transform.position.y, 3);
    }

    [Fact]
    public void PreyBeyondTheRadiusStaysAndRightClickCancels()
    {
        // At 1.2 units the prey stays white, ignores the click and gives no energy, while the
        // range remains open until the right click.
        GameObject flower = PlacePrey(2, new Vector3(1.2f, 0f, 0f));
        GameSceneTests.Press("e");
        EngineHost.Run(1f);
        Assert.Equal(Color.white, flower.GetComponent<SpriteRenderer>().color);
        GameSceneTests.Press("left");
        EngineHost.Run(1f);
        Assert.True(flower != null);
        Assert.Equal(0f, Scenes.Player.CurrentEnergy);
        Assert.True(Absorption.RangeRenderer.enabled);
        GameSceneTests.Press("right");
        EngineHost.Run(0.5f);
        Assert.False(Absorption.RangeRenderer.enabled);
    }

    [Fact]
    public void MimickingAPlantShowsItsSpriteAndHoldsThePlayerStill()
    {
        GameObject flower = PlacePrey(2, new Vector3(0.5f, 0f, 0f));
        Absorb(flower);
        SpriteRenderer sprite = Scenes.Player.GetComponent<SpriteRenderer>();
        GameSceneTests.Press("r");
        Assert.Equal("Flower", sprite.sprite.name);
        Vector3 still = Scenes.Player.transform.position;
        // With this pointer spot, the right click leaves the player in place while the Flower
        // sprite is shown and moves it after r restores the player sprite.
        Mouse.current.position.Set(new Vector2(900, 500));
        GameSceneTests.Press("right");
        EngineHost.Run(0.5f);
        Assert.Equal(still, Scenes.Player.transform.position);
        GameSceneTests.Press("r");
        Assert.Equal("player", sprite.sprite.name);
        GameSceneTests.Press("right");
        EngineHost.Run(0.5f);
        Assert.NotEqual(still, Scenes.Player.transform.position);
    }

    [Fact]
    public void HoveredFollowsThePointerOntoPreyAndClears()
    {
        GameObject flower = PlacePrey(2, new Vector3(0.5f, 0f, 0f));
        Vector2 onFlower = Mouse.current.position.ReadValue();
        EngineHost.Run(GameSceneTests.Frame);
        Assert.Same(flower, PreyData.Hovered);
        Mouse.current.position.Set(new Vector2(10, 10));
        EngineHost.Run(GameSceneTests.Frame);
        Assert.Null(PreyData.Hovered);
        Mouse.current.position.Set(onFlower);
        EngineHost.Run(GameSceneTests.Frame);
        Assert.Same(flower, PreyData.Hovered);
        // Destroying the hovered prey must clear Hovered by the next frame.
        Object.Destroy(flower);
        EngineHost.Run(GameSceneTests.Frame);
        Assert.Null(PreyData.Hovered);
    }
}
