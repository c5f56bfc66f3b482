/*
 * Paints an endless tilemap around the player, chunk by chunk, choosing ground, grass or flower
 * tiles from Perlin noise. A coroutine polls the player's chunk every 0.2 seconds and fills any
 * chunk in the surrounding square that generatedChunks has not yet recorded. Painted tiles stay in
 * place when the player moves away.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

public class MapGenerator : MonoBehaviour
{
    public Tilemap tilemap;
    public TileBase groundTile;
    public TileBase grassTile;
    public TileBase flowerTile;

    public Transform player;
    public int chunkSize = 27; 
    public float tileSize = 0.09f;

    public float noiseScale = 18f;
    private float offsetX, offsetY;

    public int viewDistanceChunks = 3; 
    private Vector2Int lastChunk = new Vector2Int(-999, -999);
    
    private HashSet<Vector2Int> generatedChunks = new HashSet<Vector2Int>();

    void Start()
    {
        // A fixed seed gives the same noise offsets, and so the same map, on every run.
        Random.InitState(9); 
        offsetX = Random.Range(-9999f, 9999f);
        offsetY = Random.Range(-9999f, 9999f);
        StartCoroutine(MapUpdateLoop());
    }

    System.Collections.IEnumerator MapUpdateLoop()
    {
        while (true)
        {
            if (player != null)
            {
                float currentGridSize = chunkSize * tileSize;
                int currentX = Mathf.FloorToInt(player.position.x / currentGridSize);
                int currentZ = Mathf.FloorToInt(player.position.z / currentGridSize);
                Vector2Int currentChunk = new Vector2Int(currentX, currentZ);

                if (currentChunk != lastChunk)
                {
                    GenerateChunksAround(currentChunk);
                    lastChunk = currentChunk;
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    void GenerateChunksAround(Vector2Int center)
    {
        for (int x = center.x - viewDistanceChunks; x <= center.x + viewDistanceChunks; x++)
        {
            for (int z = center.y - viewDistanceChunks; z <= center.y + viewDistanceChunks; z++)
            {
                Vector2Int chunkCoord = new Vector2Int(x, z);
                if (!generatedChunks.Contains(chunkCoord))
                {
                    GenerateSingleChunk(chunkCoord);
                    // we only store the coordinate if needed, but we don't store the sprites or tiles
                    generatedChunks.Add(chunkCoord);
                }
            }
        }
    }

    void GenerateSingleChunk(Vector2Int coord)
    {
        float threshold = 0.63f;
        int flowerChance = 9;

        for (int x = 0; x < chunkSize; x++)
        {
            for (int z = 0; z < chunkSize; z++)
            {
                int globalX = (coord.x * chunkSize) + x;
                int globalZ = (coord.y * chunkSize) + z;
                // The global z index goes into the cell's y, matching the player's world z that
                // MapUpdateLoop uses to pick the chunk.
                Vector3Int pos = new Vector3Int(globalX, globalZ, 0);

                // Dividing by noiseScale spreads one noise unit over 18 cells, so neighbouring
                // cells get close noise values.
                float sampleX = (globalX + offsetX) / noiseScale;
                float sampleZ = (globalZ + offsetY) / noiseScale;

                if (Mathf.PerlinNoise(sampleX, sampleZ) > threshold)
                {
                    // Reseeding from the cell alone makes the flower choice repeat for that cell
                    // whatever order chunks are built in. For example, cell (2, 5) always uses
                    // seed 2 × 31 + 5 = 67.
                    Random.InitState(globalX * 31 + globalZ);
                    // A draw below 9 out of 100 picks a flower, so about 9% of grass cells get
                    // one.
                    TileBase tileToUse = (Random.Range(0, 100) < flowerChance) ? flowerTile : grassTile;
                    tilemap.SetTile(pos, tileToUse);
                }
                else
                {
                    tilemap.SetTile(pos, groundTile);
                }
            }
        }
    }
}
