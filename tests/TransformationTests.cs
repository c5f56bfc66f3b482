/*
 * Checks form-taking. After the player absorbs prey from a world layer, W swaps in that prey's
 * sprite, colour and animator, and pressing W again swaps them back. Layer 2 gives a plant form
 * that locks movement and allows the Q tree jump, which has a cooldown. Layer 3 gives a monster
 * form that takes over the monster's animator controller. Setup comes from
 * AbsorptionTests.PlacePrey, AbsorptionTests.Absorb and GameSceneTests.Press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class TransformationTests
{
    private static SpriteRenderer Sprite => Scenes.Player.GetComponent<SpriteRenderer>();
    private static Animator Animator => Scenes.Player.GetComponent<Animator>();

    /// <summary>Absorbs prey of that world layer and presses W to take its form.</summary>
    private static GameObject TakeForm(int layer)
    {
        GameObject prey = AbsorptionTests.PlacePrey(layer, new Vector3(0.5f, 0f, 0f));
        // The prey's walker AI is turned off so it stays at the 0.5 unit offset until Absorb
        // reaches it.
        if (prey.TryGetComponent(out MonsterAI walker)) walker.enabled = false;
        AbsorptionTests.Absorb(prey);
        GameSceneTests.Press("w");
        return prey;
    }

    private static bool Moves()
    {
        Vector3 before = Scenes.Player.transform.position;
        Mouse.current.position.Set(new Vector2(900, 500));
        GameSceneTests.Press("right");
        EngineHost.Run(0.5f);
        // Counts any change of position at all after the right click and 0.5 s as movement.
        return !before.Equals(Scenes.Player.transform.position);
    }

    [Fact]
    public void PlantFormLocksMovementUntilWTurnsBack()
    {
        TakeForm(2);
        Assert.Equal("Flower", Sprite.sprite.name);
        Assert.Equal((Color)new Color32(131, 108, 153, 255), Sprite.color);
        Assert.False(Animator.enabled);
        Assert.False(Moves());
        GameSceneTests.Press("w");
        Assert.Equal("player", Sprite.sprite.name);
        Assert.Equal(Color.white, Sprite.color);
        Assert.True(Animator.enabled);
        Assert.True(Moves());
        // A second W after turning back should leave the player look unchanged, so the form is not
        // taken again.
        GameSceneTests.Press("w");
        Assert.Equal("player", Sprite.sprite.name);
        Assert.Equal(Color.white, Sprite.color);
    }

    [Fact]
    public void MonsterFormTakesTheMonstersController()
    {
        GameObject monster = TakeForm(3);
        Assert.Same(monster.GetComponent<PreyData>().MonsterAnimator, Animator.runtimeAnimatorController);
        Assert.True(Animator.enabled);
        GameSceneTests.Press("w");
        Assert.Equal("Player", Animator.runtimeAnimatorController.name);
    }

    /// <summary>
    /// The test expects two line renderers at rest, and one more per hinted object plus three while
    /// the jump view is open.
    /// </summary>
    private static List<LineRenderer> Lines() => new List<LineRenderer>(Scenes.Player.GetComponentsInChildren<LineRenderer>());

    [Fact]
    public void TreeJumpTakesTheChosenTreesPlaceAndCoolsDown()
    {
        TakeForm(2);
        GameObject treePrefab = Scenes.World.forestLayers[0].prefabs[0];
        Vector3 from = Scenes.Player.transform.position;
        GameObject tree = Object.Instantiate(treePrefab, from + new Vector3(1.5f, 0f, 0f), Quaternion.identity, null);
        GameObject other = Object.Instantiate(treePrefab, from - new Vector3(1.5f, 0f, 0f), Quaternion.identity, null);
        InnominateVision vision = Scenes.Player.GetComponent<InnominateVision>();
        // Q in plant form opens the ability view. Both trees are 1.5 units away, and the test
        // expects the one at +x to show the hint colour.
        GameSceneTests.Press("q");
        EngineHost.Run(2f);
        Assert.True(vision.IsAbilityOverride);
        Color hint = new Color32(130, 107, 153, 255);
        Assert.Equal(hint, tree.GetComponent<SpriteRenderer>().color);
        // Counts every scene object in the hint colour, so the expected line count is three plus
        // one per hinted object.
        int hinted = EngineHost.SceneObjects().FindAll(go => go.TryGetComponent(out SpriteRenderer sr) && sr.color.Equals(hint)).Count;
        Assert.Equal(3 + hinted, Lines().Count);
        // Puts the pointer on the tree's screen position so that the left click picks that tree.
        Vector3 pixel = Scenes.MainCamera.WorldToScreenPoint(tree.transform.position);
        Mouse.current.position.Set(new Vector2(pixel.x, pixel.y));
        Vector3 place = tree.transform.position;
        GameSceneTests.Press("left");
        EngineHost.Run(0.5f);
        // Unity's overloaded == makes a destroyed object equal null, so this checks that the
        // picked tree is gone. The player should then be in its place and show the Tree sprite.
        Assert.True(tree == null);
        Assert.True(Vector3.Distance(place, Scenes.Player.transform.position) < 0.001f);
        Assert.Equal("Tree", Sprite.sprite.name);
        Assert.Equal(2, Lines().Count);
        // Q straight after a jump should not reopen the view, which is the cooldown; after 30 s
        // more it opens again.
        GameSceneTests.Press("q");
        EngineHost.Run(0.5f);
        Assert.False(vision.IsAbilityOverride);

        EngineHost.Run(30f);
        GameSceneTests.Press("q");
        EngineHost.Run(0.5f);
        Assert.True(vision.IsAbilityOverride);
        // Leaving the form while the view is open should leave the other tree in place, set every
        // tree back to white, and return the camera to about 2.7 distance and 60 degrees pitch.
        GameSceneTests.Press("w");
        EngineHost.Run(3f);
        Assert.Equal(from - new Vector3(1.5f, 0f, 0f), other.transform.position);
        Assert.All(EngineHost.SceneObjects().FindAll(go => go.name == "Tree(Clone)"), go => Assert.Equal(Color.white, go.GetComponent<SpriteRenderer>().color));
        Assert.Equal(2, Lines().Count);
        Assert.InRange(Scenes.MainCamera.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>().CameraDistance, 2.6f, 2.8f);
        Assert.InRange(Scenes.MainCamera.transform.eulerAngles.x, 59f, 61f);
    }
}
