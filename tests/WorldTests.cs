/*
 * Checks the procedural world. In the game scene, WorldGenerator builds tiles and objects around
 * the player, hides them and builds more when the player teleports, gives the same layout on
 * return, and can be reset. ForestGenerator and MapGenerator run in small scenes made with
 * RegisterScene, so they are tested on their own: forest chunks must depend only on place, and map
 * tiles must follow a Perlin threshold. The last tests cover a wandering monster and a house roof
 * that fades.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// A chunk is 27 cells of 0.09 units, which is 2.43 world units.
    /// </summary>
    private const float Chunk = 27 * 0.09f;

    /// <summary>
    /// Keeps only direct children of the world object whose active state matches the flag.
    /// </summary>
    private static List<GameObject> WorldObjects(Transform world, bool active) =>
        EngineHost.SceneObjects().FindAll(go => go.transform.parent == world && go.activeInHierarchy == active);

    [Fact]
    public void WorldBuildsAroundThePlayerAndMovesWithIt()
    {
        GameSceneTests.LoadGame();
        EngineHost.Run(0.3f);
        WorldGenerator world = Scenes.World;
        Vector3 spawn = Scenes.Player.transform.position;
        // 49 chunks form a 7 by 7 grid of 27 by 27 cells, which is 35,721 cells.
        Assert.Equal(49 * 27 * 27, world.tilemap.cellCount);
        // Gives the cell index where the player's chunk starts; for example, spawn.x of 5 gives
        // floor(5 / 2.43) = 2, so cx = 54.
        int cx = Mathf.FloorToInt(spawn.x / Chunk) * 27, cz = Mathf.FloorToInt(spawn.z / Chunk) * 27;
        // Cell -81 is three chunks back and cell +107 is the last cell three chunks ahead, so 81 +
        // 107 + 1 = 189 = 7 × 27 spans the grid.
        Assert.NotNull(world.tilemap.GetTile(new Vector3Int(cx - 81, cz - 81, 0)));
        Assert.NotNull(world.tilemap.GetTile(new Vector3Int(cx + 107, cz + 107, 0)));
        List<GameObject> near = WorldObjects(world.transform, true);
        // Leaves out monsters because they wander. Names and positions are sorted so the snapshots
        // can be compared without regard to order.
        List<string> Scene()
        {
            var seen = WorldObjects(world.transform, true).FindAll(go => go.GetComponent<MonsterAI>() == null).ConvertAll(go => go.name + go.transform.position);
            seen.Sort();
            return seen;
        }
        List<string> home = Scene();
        Assert.NotEmpty(near);
        foreach (var go in near.FindAll(go => go.GetComponent<MonsterAI>() == null))
        {
            Vector3 p = go.transform.position;
            // Each object must lie within 0.3 units of a multiple of 0.81. For example, x = 1.7
            // gives 1.7 / 0.81 ≈ 2.099, off by 0.099 × 0.81 ≈ 0.08.
            Assert.True(Mathf.Abs(p.x / 0.81f - Mathf.FloorToInt(p.x / 0.81f + 0.5f)) * 0.81f < 0.3f, go.name + p + spawn);
            Assert.True(Mathf.Abs(p.z / 0.81f - Mathf.FloorToInt(p.z / 0.81f + 0.5f)) * 0.81f < 0.3f);
        }

        // 20 units is about 8.2 chunks, more than the 7-chunk grid, so the old objects go inactive
        // and the new grid adds a second full set of cells.
        Scenes.Player.TeleportTo(spawn + new Vector3(20f, 0f, 0f));
        EngineHost.Run(0.3f);
        Assert.All(near, go => Assert.False(go.activeInHierarchy));
        Assert.Equal(2 * 49 * 27 * 27, world.tilemap.cellCount);
        Assert.Contains(WorldObjects(world.transform, true), go => Vector3.Distance(go.transform.position, Scenes.Player.transform.position) < 3f);

        // After moving out to 60 and back to 0, the same non-monster objects must be back at the
        // same places.
        foreach (float x in new[] { 40f, 60f, 0f })
        {
            Scenes.Player.TeleportTo(spawn + new Vector3(x, 0f, 0f));
            EngineHost.Run(0.3f);
        }
        Assert.Equal(home, Scene());

        // The reset should clear all cells and leave no active children; one run then rebuilds a
        // single grid.
        world.ResetWorldForTeleport(spawn);
        Assert.Equal(0, world.tilemap.cellCount);
        Assert.Empty(WorldObjects(world.transform, true));
        EngineHost.Run(0.3f);
        Assert.Equal(49 * 27 * 27, world.tilemap.cellCount);
    }

    /// <summary>A scene with only a camera, a player and a ForestGenerator; returns every object it spawned after the visits.</summary>
    private static List<string> VisitForest(params float[] xs)
    {
        ForestGenerator forest = null;
        GameObject player = null;
        // A minimal scene with a camera tagged MainCamera, a bare player and a forest with three
        // layers, only the first of which has shadows.
        EngineHost.RegisterScene("Forest", () =>
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            player = new GameObject("Player");
            forest = new GameObject("Forest").AddComponent<ForestGenerator>();
            forest.player = player.transform;
            forest.forestLayers = new[]
            {
                new ForestGenerator.ForestLayer { name = "Trees", prefabs = new[] { Scenes.Prey("Tree", true, null) }, shadowPrefabs = new[] { EngineHost.Prefab(Scenes.Sprite("TreeShadow")) } },
                new ForestGenerator.ForestLayer { name = "Bushes", prefabs = new[] { Scenes.Prey("Bush", true, null) } },
                new ForestGenerator.ForestLayer { name = "Flowers", prefabs = new[] { Scenes.Prey("Flower", true, null) } },
            };
        });
        EngineHost.Start("Forest");
        var seen = new List<string>();
        foreach (float x in xs)
        {
            player.transform.position = new Vector3(x, 0f, 0f);
            EngineHost.Run(0.35f);
            foreach (var go in EngineHost.SceneObjects())
            {
                if (go.transform.parent != forest.transform) continue;
                Vector3 p = go.transform.position;
                // Nothing may spawn within 1.2 units (1.8 minus 0.6) of the origin in the xz
                // plane.
                Assert.True(new Vector2(p.x, p.z).magnitude > 1.8f - 0.6f);
                // Each object must be active exactly when it is within 4 chunks, 9.72 units, of
                // the player in x.
                Assert.Equal(Mathf.Abs(p.x - x) < 4f * Chunk, go.activeInHierarchy);
            }
        }
        foreach (var go in EngineHost.SceneObjects())
            if (go.transform.parent == forest.transform) seen.Add($"{go.name} {go.transform.position}");
        seen.Sort();
        return seen;
    }

    [Fact]
    public void ForestChunksDependOnPlaceNotOnOrderAndFarOnesSwitchOff()
    {
        // Visiting in opposite orders must give the same sorted list, so what spawns depends on
        // place alone.
        List<string> there = VisitForest(0f, 10f * Chunk);
        List<string> back = VisitForest(10f * Chunk, 0f);
        Assert.NotEmpty(there);
        Assert.Equal(there, back);
    }

    private static Tilemap Map(out MapGenerator map)
    {
        MapGenerator created = null;
        EngineHost.RegisterScene("Map", () =>
        {
            created = new GameObject("Map").AddComponent<MapGenerator>();
            created.tilemap = new GameObject("Tilemap").AddComponent<Tilemap>();
            created.groundTile = new TileBase("Ground");
            created.grassTile = new TileBase("Grass");
            created.flowerTile = new TileBase("Flowers");
            created.player = new GameObject("Player").transform;
        });
        EngineHost.Start("Map");
        EngineHost.Run(0.1f);
        map = created;
        return created.tilemap;
    }

    [Fact]
    public void MapTilesRepeatAndFlowersGrowOnlyOnGrass()
    {
        Tilemap first = Map(out _), second = Map(out MapGenerator map);
        // The generator's noise offsets are read so the test can recompute the grass noise itself.
        float ox = (float)Scenes.Get(map, "offsetX"), oy = (float)Scenes.Get(map, "offsetY");
        int flowers = 0;
        // Covers cells -81 to 107 on each axis, the same 189-cell span as the world grid.
        for (int x = -81; x < 108; x++)
            for (int z = -81; z < 108; z++)
            {
                var cell = new Vector3Int(x, z, 0);
                Assert.Equal(first.GetTile(cell).name, second.GetTile(cell).name);
                // A cell is grass when Perlin noise at scale 1/18, shifted by the offsets, exceeds
                // 0.63. Any cell that is not Ground must be grass, and flowers may only grow
                // there.
                bool grassNoise = Mathf.PerlinNoise((x + ox) / 18f, (z + oy) / 18f) > 0.63f;
                if (second.GetTile(cell).name == "Flowers") { flowers++; Assert.True(grassNoise); }
                Assert.Equal(grassNoise, second.GetTile(cell).name != "Ground");
            }
        Assert.True(flowers > 0);
    }

    [Fact]
    public void MonsterWalksOneToThreeUnitsAndStops()
    {
        GameSceneTests.LoadGame();
        // Spawns a layer 3 monster at (100, 0, 100), away from the spawn area.
        GameObject monster = Object.Instantiate(Scenes.World.forestLayers[3].prefabs[0], new Vector3(100f, 0f, 100f), Quaternion.identity, null);
        Animator animator = monster.GetComponent<Animator>();
        // The instance's AI must use its own animator, not the prefab's.
        Assert.NotSame(Scenes.World.forestLayers[3].prefabs[0].GetComponent<Animator>(), monster.GetComponent<MonsterAI>().anim);
        Vector3 from = Vector3.zero;
        bool walked = false;
        // Runs up to 30 s of frames. from is updated only while the monster is not walking, so it
        // holds the walk's start point; the loop stops on the frame walking ends.
        for (int frame = 0; frame < 60 * 30 && !walked; frame++)
        {
            bool was = animator.GetBool("IsWalking");
            if (!was) from = monster.transform.position;
            EngineHost.Run(GameSceneTests.Frame);
            walked = was && !animator.GetBool("IsWalking");
        }
        Assert.True(walked);
        // The walk must be one to three units long and stay at ground height 0.
        Assert.InRange(Vector3.Distance(from, monster.transform.position), 0.99f, 3.01f);
        Assert.Equal(0f, monster.transform.position.y);
    }

    [Fact]
    public void HouseFadesWhileThePlayerIsInside()
    {
        GameSceneTests.LoadGame();
        Vector3 spawn = Scenes.Player.transform.position;
        GameObject house = Object.Instantiate(Scenes.World.houseLayer.prefabs[0], spawn + new Vector3(0f, 0f, 5f), Quaternion.identity, null);
        // Takes the house's second SpriteRenderer as the roof.
        SpriteRenderer roof = house.transform.GetComponentsInChildren<SpriteRenderer>()[1];
        Scenes.Player.TeleportTo(house.transform.position);
        EngineHost.Run(0.3f);
        // The roof alpha should be 0.4 while the player is inside and 1 again after the player
        // leaves.
        Assert.Equal(0.4f, roof.color.a, 3);
        Scenes.Player.TeleportTo(spawn);
        EngineHost.Run(0.3f);
        Assert.Equal(1f, roof.color.a, 3);
    }
}
