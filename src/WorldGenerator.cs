/*
 * Streams a world of tiles and props around the player in square chunks of chunkSize cells. Every
 * 0.2 seconds UpdateLoop checks the player's chunk. On a change, RefreshWorld builds each missing
 * chunk in the view square, reseeding from its coordinate, and unloads distant chunks. Props are
 * recycled through per-prefab stacks, with prefabOf mapping each instance back to its prefab.
 * LateUpdate gives nearby props the camera's rotation.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

/// <summary>
/// Builds tiles and objects per chunk in one pass. Objects are kept per chunk, switched off when
/// far away, and pushed to a pool. A chunk whose objects were pooled is built again on return.
/// </summary>
public class WorldGenerator : MonoBehaviour
{
    public Tilemap tilemap;
    public TileLayer[] tileLayers;
    public ForestLayer[] forestLayers;
    public ForestLayer houseLayer;

    public Transform player;
    public int chunkSize = 27;
    public float noiseScaleMap = 18f;
    public int seed = 9;
    public float minHouseDistance = 9f; 
    public int treeStep = 9;
    public Camera mainCamera;

    public int viewDistance = 3;
    public float spawnRadius = 0.9f;
    public float thresholdForest = 0.9f;
    public float noiseScaleForest = 0.3f;
    public float loneTreeChance = 0.3f;
    public float tileSize = 0.09f;
    public float houseChance = 0.18f;

    private Vector2Int lastChunk = new Vector2Int(-99999, -99999);
    
    // Memory Managers
    private Dictionary<Vector2Int, List<GameObject>> forestMemory = new Dictionary<Vector2Int, List<GameObject>>();
    private HashSet<Vector2Int> generatedChunks = new HashSet<Vector2Int>();
    /// <summary>
    /// This list grows across chunks and is cleared only on teleport, so house spacing is checked
    /// across chunk borders.
    /// </summary>
    private List<Vector3> housePositions = new List<Vector3>();
    // One stack per prefab, so a reused object is always of the prefab that was drawn.
    private Dictionary<GameObject, Stack<GameObject>> pool = new Dictionary<GameObject, Stack<GameObject>>();
    private Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();
    private float offsetX, offsetY;

    [System.Serializable] public class TileLayer { public string name; public TileBase[] tiles; }
    [System.Serializable]
    public class ForestLayer { public string name; public GameObject[] prefabs; public GameObject[] shadowPrefabs; public Vector3 shadowOffset; }

    void Start()
    {
        if (mainCamera == null) mainCamera = Camera.main;
        Random.InitState(seed);
        offsetX = Random.Range(-9999f, 9999f);
        offsetY = Random.Range(-9999f, 9999f);
        // This must be ready before the first poll, which divides the player position by it. Layer
        // lookups are cached here so the per-cell code skips the name search.
        worldChunkSize = chunkSize * tileSize;
        groundL = GetTileLayer("Ground"); grassL = GetTileLayer("Grass"); flowerTL = GetTileLayer("Flowers");
        treeL = GetLayer("Trees"); bushL = GetLayer("Bushes"); flowerFL = GetLayer("Flowers");
        StartCoroutine(UpdateLoop());
    }

    private float worldChunkSize;
    private TileLayer groundL, grassL, flowerTL;
    private ForestLayer treeL, bushL, flowerFL;

    void LateUpdate()
    {
        // Unlike the poll, this recomputes the player's chunk every frame, and only chunks within
        // viewDistance of it are turned.
        if (!mainCamera || !player) return;
        int cx = Mathf.FloorToInt(player.position.x / worldChunkSize);
        int cz = Mathf.FloorToInt(player.position.z / worldChunkSize);
        Quaternion r = mainCamera.transform.rotation;
        for (int x = cx - viewDistance; x <= cx + viewDistance; x++)
        {
            for (int z = cz - viewDistance; z <= cz + viewDistance; z++)
            {
                if (forestMemory.TryGetValue(new Vector2Int(x, z), out var list))
                {
                    int count = list.Count;
                    for (int i = 0; i < count; i++) if (list[i] && list[i].activeInHierarchy) list[i].transform.rotation = r;
                }
            }
        }
    }

    System.Collections.IEnumerator UpdateLoop()
    {
        WaitForSeconds wait = new WaitForSeconds(0.2f);
        while (true)
        {
            if (player != null)
            {
                int cx = Mathf.FloorToInt(player.position.x / worldChunkSize);
                int cz = Mathf.FloorToInt(player.position.z / worldChunkSize);
                if (cx != lastChunk.x || cz != lastChunk.y) { RefreshWorld(cx, cz); lastChunk = new Vector2Int(cx, cz); }
            }
            yield return wait;
        }
    }

    void RefreshWorld(int cx, int cz)
    {
        for (int x = cx - viewDistance; x <= cx + viewDistance; x++)
            for (int z = cz - viewDistance; z <= cz + viewDistance; z++)
            {
                Vector2Int c = new Vector2Int(x, z);
                if (!generatedChunks.Contains(c)) GenerateChunk(c);
                SetChunkState(c, true);
            }

        // Keys are gathered first because removing entries from forestMemory while enumerating its
        // keys would throw.
        List<Vector2Int> toUnload = new List<Vector2Int>();
        foreach (var key in forestMemory.Keys)
        {
            // Chunks more than viewDistance + 1 away on either axis are switched off and forgotten.
            if (Mathf.Abs(key.x - cx) > viewDistance + 1 || Mathf.Abs(key.y - cz) > viewDistance + 1) toUnload.Add(key);
        }
        // With viewDistance 3 and the player in chunk (0, 0), chunk (4, 0) stays loaded and chunk
        // (5, 0) is unloaded, then rebuilt from its seed if the player comes back.
        foreach (var k in toUnload) { SetChunkState(k, false); forestMemory.Remove(k); generatedChunks.Remove(k); }
    }

    void GenerateChunk(Vector2Int coord)
    {
        List<GameObject> spawned = new List<GameObject>();
        // For seed 9 and chunk (2, -1) the seed is 9 + 1998 - 333 = 1674.
        Random.InitState(seed + coord.x * 999 + coord.y * 333);

        // Squared distances avoid a square root per cell. 4.5 tiles of 0.09 give a radius of 0.405
        // units, and cells inside it get bare ground and no props.
        float sqrSafeZone = (tileSize * 4.5f) * (tileSize * 4.5f);
        float sqrHouse = minHouseDistance * minHouseDistance;
        
        ForestLayer monL = GetLayer("Monsters");

        for (int x = 0; x < chunkSize; x++)
        {
            for (int z = 0; z < chunkSize; z++)
            {
                int gx = (coord.x * chunkSize) + x;
                int gz = (coord.y * chunkSize) + z;
                Vector3 worldPos = new Vector3(gx * tileSize, 0, gz * tileSize);

                if (worldPos.sqrMagnitude < sqrSafeZone) { tilemap.SetTile(new Vector3Int(gx, gz, 0), GetRandomTile(groundL)); continue; }

                float noise = Mathf.PerlinNoise((gx + offsetX) / noiseScaleMap, (gz + offsetY) / noiseScaleMap);
                bool hasTile = false;
                // Cells with noise above 0.63 get grass, or flowers on about 9% of them. hasTile
                // records this so that flower props go only on ground cells.
                if (noise > 0.63f)
                {
                    tilemap.SetTile(new Vector3Int(gx, gz, 0), GetRandomTile(Random.value < 0.09f ? flowerTL : grassL));
                    hasTile = true;
                }
                else tilemap.SetTile(new Vector3Int(gx, gz, 0), GetRandomTile(groundL));

                // C# remainder keeps the sign, but multiples of treeStep still give 0, so -9 and
                // -18 also qualify. With the defaults each chunk has nine spawn points.
                if (gx % treeStep == 0 && gz % treeStep == 0 && worldPos.sqrMagnitude >= (spawnRadius * spawnRadius))
                {
                    // The point is jittered by up to 0.3 of the step, which is ±0.243 units with
                    // the defaults, before the forest noise is sampled there.
                    float spawnX = worldPos.x + (Random.Range(-0.3f, 0.3f) * tileSize * treeStep);
                    float spawnZ = worldPos.z + (Random.Range(-0.3f, 0.3f) * tileSize * treeStep);
                    float forestNoise = Mathf.PerlinNoise((spawnX + seed) * noiseScaleForest, (spawnZ + seed) * noiseScaleForest);

                    bool spawnedOverall = false;
                    // Each draw in this chain is taken only when the earlier tests fail, so a
                    // rebuilt chunk repeats its props only while the house checks come out as
                    // before.
                    if (forestNoise > thresholdForest || Random.value < loneTreeChance) { CreateObj(treeL, spawnX, spawnZ, spawned); spawnedOverall = true; }
                    else if (Random.value < 0.2f) { CreateObj(bushL, spawnX, spawnZ, spawned); spawnedOverall = true; }
                    else if (Random.value < houseChance)
                    {
                        Vector3 hp = new Vector3(spawnX, 0, spawnZ);
                        // Spacing is checked only against the last 20 houses placed. A chunk built
                        // again finds its own houses there and keeps them.
                        bool ok = true; int start = Mathf.Max(0, housePositions.Count - 20);
                        // Exact Vector3 equality lets a house match its own stored entry. With
                        // minHouseDistance 9, any other house closer than 9 units (81 squared)
                        // refuses the spot.
                        for (int i = start; i < housePositions.Count; i++) if (!hp.Equals(housePositions[i]) && (hp - housePositions[i]).sqrMagnitude < sqrHouse) { ok = false; break; }
                        if (ok) { CreateObj(houseLayer, spawnX, spawnZ, spawned); if (!housePositions.Contains(hp)) housePositions.Add(hp); spawnedOverall = true; }
                    }

                    // A refused house also lands here, so the point may still get a flower or a
                    // monster. Monsters come at half the house chance, 0.09 with the defaults.
                    if (!spawnedOverall) {
                        if (!hasTile && Random.value < 0.4f) CreateObj(flowerFL, spawnX, spawnZ, spawned);
                        else if (Random.value < houseChance * 0.5f) CreateObj(monL, spawnX, spawnZ, spawned);
                    }
                }
            }
        }
        // Both records are added only after every cell is done. forestMemory.Add would throw on a
        // duplicate, which RefreshWorld avoids by building only chunks absent from
        // generatedChunks.
        generatedChunks.Add(coord);
        forestMemory.Add(coord, spawned);
    }

    void CreateObj(ForestLayer l, float x, float z, List<GameObject> list)
    {
        if (l == null || l.prefabs.Length == 0) return;
        int i = Random.Range(0, l.prefabs.Length);
        
        // Reduced jitter for cleaner look
        Vector3 p = new Vector3(x + Random.Range(-0.05f, 0.05f), 0, z + Random.Range(-0.05f, 0.05f));
        GameObject obj;
        // Stacks are keyed by prefab and created on first use. Popped objects keep their old
        // rotation until LateUpdate turns them.
        if (!pool.TryGetValue(l.prefabs[i], out var free)) pool.Add(l.prefabs[i], free = new Stack<GameObject>());
        if (free.Count > 0) { obj = free.Pop(); obj.transform.position = p; obj.SetActive(true); }
        else
        {
            obj = Instantiate(l.prefabs[i], p, mainCamera.transform.rotation, transform);
            prefabOf.Add(obj, l.prefabs[i]);
            // The shadow is parented to the prop, so it moves, switches and is reused with it, and
            // it is made only once per instance.
            if (l.shadowPrefabs != null && i < l.shadowPrefabs.Length && l.shadowPrefabs[i]) Instantiate(l.shadowPrefabs[i], p + l.shadowOffset, mainCamera.transform.rotation, obj.transform);
        }
        list.Add(obj);
    }

    TileBase GetRandomTile(TileLayer l) => (l != null && l.tiles.Length > 0) ? l.tiles[Random.Range(0, l.tiles.Length)] : null;
    TileLayer GetTileLayer(string n) { foreach (var l in tileLayers) if (l.name == n) return l; return null; }
    ForestLayer GetLayer(string n) { foreach (var l in forestLayers) if (l.name == n) return l; return null; }

    void SetChunkState(Vector2Int c, bool s)
    {
        if (forestMemory.TryGetValue(c, out var objs))
        {
            int count = objs.Count;
            // Switching off also pushes each object onto its prefab's stack, so a chunk passed
            // false must then be dropped from forestMemory, as RefreshWorld does.
            for (int i = 0; i < count; i++) if (objs[i]) { objs[i].SetActive(s); if (!s) pool[prefabOf[objs[i]]].Push(objs[i]); }
        }
    }

    public void ResetWorldForTeleport(Vector3 newPos)
    {
        // Every live prop goes back to its stack instead of being destroyed, so the instances are
        // reused in the new area.
        foreach (var pair in forestMemory) foreach (var obj in pair.Value) if (obj) { obj.SetActive(false); pool[prefabOf[obj]].Push(obj); }
        forestMemory.Clear();
        generatedChunks.Clear(); // Clear chunks too
        tilemap.ClearAllTiles();
        housePositions.Clear();
        player.position = newPos;
        lastChunk = new Vector2Int(-99999, -99999);
    }
}
