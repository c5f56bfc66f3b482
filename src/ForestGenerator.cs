/*
 * Scatters trees, bushes and flowers around the player in square chunks and keeps them for reuse.
 * A coroutine polls the player's chunk every 0.3 seconds. When the chunk changes, RefreshWorld
 * builds any missing chunk in the view square, switches that square on, and switches off chunks
 * farther than hideDistance + 2. Chunk contents stay in worldMemory and are never destroyed here,
 * so a revisited chunk is switched back on rather than rebuilt. Every prop except shadows also
 * goes into allTrees, which LateUpdate sets to the camera's rotation each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ForestGenerator : MonoBehaviour
{
    [Header("Forest Layers")]
    public ForestLayer[] forestLayers;

    [Header("References")]
    public Transform player;
    public Camera mainCamera;

    public int chunkSizeInTiles = 27;
    public int seed = 9;
    public float tileSize = 0.09f;
    public int treeStep = 9; 
    
    public int hideDistance = 3; 
    public int viewDistance = 3; 
    
    public float threshold = 0.9f;       
    public float noiseScale = 0.3f;     
    public float safeZoneRadius = 1.8f;  
    public float loneTreeChance = 0.3f;  

    private Vector2Int lastPlayerChunk = new Vector2Int(-999, -999);
    private Dictionary<Vector2Int, List<GameObject>> worldMemory = new Dictionary<Vector2Int, List<GameObject>>();
    private List<GameObject> allTrees = new List<GameObject>();
    private float chunkSize;

    [System.Serializable]
    public class ForestLayer
    {
        public string name;
        public GameObject[] prefabs;
        public GameObject[] shadowPrefabs;
        public Vector3 shadowOffset = new Vector3(0, 0, 0); 
        public int weight = 10;
    }

    void Start()
    {
        if (mainCamera == null) mainCamera = Camera.main;
        // This must be set before the coroutine starts, because chunk lookups divide by it. With
        // the defaults one chunk is 27 × 0.09 = 2.43 world units.
        chunkSize = tileSize * chunkSizeInTiles;
        Random.InitState(seed);
        StartCoroutine(UpdateForestLoop());
    }
    void LateUpdate()
    {
        if (mainCamera == null) return;
        Quaternion camRotation = mainCamera.transform.rotation;
        for (int i = 0; i < allTrees.Count; i++)
        {
            if (allTrees[i] != null && allTrees[i].activeInHierarchy)
            {
                allTrees[i].transform.rotation = camRotation;
            }
        }
    }

    IEnumerator UpdateForestLoop()
    {
        while (true)
        {
            if (player != null)
            {
                // Flooring keeps negative positions in the right chunk: x = -0.5 gives -0.5 / 2.43
                // ≈ -0.21, which floors to chunk -1 rather than 0.
                int currentChunkX = Mathf.FloorToInt(player.position.x / chunkSize);
                int currentChunkZ = Mathf.FloorToInt(player.position.z / chunkSize);
                Vector2Int currentPlayerChunk = new Vector2Int(currentChunkX, currentChunkZ);
                
                if (currentPlayerChunk != lastPlayerChunk)
                {
                    RefreshWorld(currentChunkX, currentChunkZ);
                    lastPlayerChunk = currentPlayerChunk;
                }
            }
            yield return new WaitForSeconds(0.3f); 
        }
    }

    void RefreshWorld(int px, int pz)
    {
        for (int x = px - viewDistance; x <= px + viewDistance; x++)
        {
            for (int z = pz - viewDistance; z <= pz + viewDistance; z++)
            {
                Vector2Int coord = new Vector2Int(x, z);
                if (!worldMemory.ContainsKey(coord)) SpawnNaturalChunk(coord);
                SetChunkState(coord, true); 
            }
        }
        
        // Chunks between viewDistance and this limit keep whatever state they had. With both
        // distances at 3, chunks 4 or 5 away stay on if they were shown, and chunks 6 or more away
        // are switched off.
        float hideDist = hideDistance + 2;
        List<Vector2Int> allKeys = new List<Vector2Int>(worldMemory.Keys);
        foreach (Vector2Int key in allKeys)
        {
            if (Mathf.Abs(key.x - px) > hideDist || Mathf.Abs(key.y - pz) > hideDist)
            {
                SetChunkState(key, false);
            }
        }
    }

    void SpawnNaturalChunk(Vector2Int coord)
    {
        List<GameObject> spawnedInThisChunk = new List<GameObject>();
        // Reseeds the shared random state from the chunk coordinate, so a chunk gets the same
        // draws whenever it is built. For seed 9 and chunk (1, 2) the seed is 9 + 999 + 666 =
        // 1674.
        Random.InitState(seed + coord.x * 999 + coord.y * 333);

        // With 27 tiles and a step of 9, the sample offsets are 0, 9 and 18, which gives nine
        // spawn points per chunk.
        for (int x = 0; x < chunkSizeInTiles; x += treeStep)
        {
            for (int z = 0; z < chunkSizeInTiles; z += treeStep)
            {
                float baseX = (coord.x * chunkSize) + (x * tileSize);
                float baseZ = (coord.y * chunkSize) + (z * tileSize);

                if (Vector2.Distance(new Vector2(baseX, baseZ), Vector2.zero) < safeZoneRadius) continue;

                // The lone-tree draw is taken only when the noise test fails, so the number of
                // random values a point uses depends on the noise.
                if (Mathf.PerlinNoise((baseX + seed) * noiseScale, (baseZ + seed) * noiseScale) > threshold || Random.value < loneTreeChance)
                {
                    CreateObj(GetLayer("Trees"), baseX, baseZ, spawnedInThisChunk);
                }
                if (Random.value < 0.2f) CreateObj(GetLayer("Bushes"), baseX, baseZ, spawnedInThisChunk);
                if (Random.value < 0.4f) CreateObj(GetLayer("Flowers"), baseX, baseZ, spawnedInThisChunk);
            }
        }
        worldMemory.Add(coord, spawnedInThisChunk);
    }

    void CreateObj(ForestLayer layer, float x, float z, List<GameObject> list)
    {
        if (layer == null || layer.prefabs.Length == 0) return;
        int i = Random.Range(0, layer.prefabs.Length);
        Vector3 pos = new Vector3(x + Random.Range(-0.4f, 0.4f), 0, z + Random.Range(-0.4f, 0.4f));

        GameObject obj = Instantiate(layer.prefabs[i], pos, mainCamera.transform.rotation, transform);

        // A shadow is matched to its prop by prefab index. It is kept in the chunk list but not in
        // allTrees, so it switches with the chunk but is not given the camera's rotation.
        if (layer.shadowPrefabs != null && i < layer.shadowPrefabs.Length && layer.shadowPrefabs[i] != null)
        {
            GameObject shadow = Instantiate(layer.shadowPrefabs[i], pos + layer.shadowOffset, Quaternion.identity, transform);
            list.Add(shadow);
        }

        list.Add(obj);
        allTrees.Add(obj);
    }

    ForestLayer GetLayer(string layerName)
    {
        if (forestLayers == null) return null;
        foreach (var l in forestLayers) if (l.name == layerName) return l;
        return null;
    }

    void SetChunkState(Vector2Int coord, bool state)
    {
        if (worldMemory.ContainsKey(coord))
        {
            foreach (GameObject obj in worldMemory[coord])
            {
                if (obj) obj.SetActive(state);
            }
        }
    }
}
