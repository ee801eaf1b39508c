/*
 * Builds a playable scene from a serialized level file and keeps the progress bars in step with
 * the player. Start publishes the placeholder prefab, makes a "Gems" parent and calls SetupScene,
 * which runs GenerateLevel. On the first successful run it deserializes the level, lays the themed
 * floor and finish, merges each mergeable block type into one combined mesh and keeps the
 * non-mergeable tiles in a field. Each run that reaches the spawning stage builds those tiles as
 * separate objects and, for logged-in play outside preview, scatters gems. Reset destroys only
 * those per-tile objects and gems before regenerating, so merged geometry and floor persist;
 * static fields carry the level choice in and its jumping and audio settings out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

[Obsolete("LevelGenerator has been replaced with Generator.")]
public class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Overwritten from the loaded level on the first successful load, so its initial value only
    /// holds before then.
    /// </summary>
    public static bool IsJumpingEnabled = false;

    /// <summary>
    /// Passed to DataStructures.DeserializeLevel, so it has to be assigned before this component's
    /// Start runs.
    /// </summary>
    public static LevelSerializationEngine Engine;

    public static int HighestPoint = 10;

    public static string CurrentLevelName = "";

    public static string CurrentLevelAuthor = "";
    /// <summary>
    /// Selects "&lt;id&gt;.level" under GlobalManager.DownloadedLevelsPath when IsEditorPreview is
    /// false.
    /// </summary>
    public static int CurrentLevelID = -1;

    public static bool IsEditorPreview = false;

    /// <summary>
    /// Static mirror of the instance audioStyle, copied from the level on load.
    /// </summary>
    public static byte AudioStyle = 0x00;

    private byte theme;
    private byte audioStyle = 0x00;
    public short length;
    public GameObject placeholderBlock;
    /// <summary>
    /// Static copy of placeholderBlock, assigned in Start.
    /// </summary>
    public static GameObject PlaceholderBlock;

    public GameObject floorSlice100;
    public GameObject floorSlice500;
    public GameObject floorSlice1000;
    public GameObject floorSlice5000;
    public GameObject finishLine;
    public GameObject fireworksPrefab;

    public List<Image> progressBars;
    public float progressBarSmoothTime;

    public Transform player;

    public GameObject gem;

    public TextMeshProUGUI titleLevelTitleText;
    public TextMeshProUGUI titleLevelAuthorText;

    public CanvasGroup titleCanvasGroup;
    public Camera cam;

    // Save all block types with their positions.
    // Key: ID | Value: Positions
    private Dictionary<byte, (BlockType, List<Vector3Int>)> unmergablesToSpawn = new Dictionary<byte, (BlockType, List<Vector3Int>)>();

    // Save all block entities that are spawned to make them unspawnable later on.
    private List<GameObject> tileEntities = new List<GameObject>();

    // Save all used positions to spawn in game object like gems or enemies
    private List<Vector3Int> usedPositions = new List<Vector3Int>();

    /// <summary>
    /// Holds the (x, z) columns already given a gem, so no two gems share a column.
    /// </summary>
    private List<Vector2Int> gemPositions = new List<Vector2Int>();
    /// <summary>
    /// Set when a tile references an unknown block ID or the level's theme ID matches no theme.
    /// </summary>
    public bool hasError = false;

    /// <summary>
    /// Cached deserialized level; a retry after a failed generation reuses it instead of reading
    /// the file again.
    /// </summary>
    private Level loadedLevel = null;
    /// <summary>
    /// Becomes true only at the end of a full GenerateLevel run; once set, later runs skip parsing,
    /// floor and merged meshes.
    /// </summary>
    private bool hasBeenLoaded = false;

    /// <summary>
    /// Lowest and highest tile z values, reset to length and 0 before the tiles are scanned.
    /// </summary>
    private int closestPoint;
    private int furthestPoint;
	private Transform gemParent;

	public float rocketSpawnRate;
    public GameObject rocketPrefab;

    // Start is called before the first frame update
    private void Start()
    {
        if (GlobalManager.IsConnectedToGooglePlay)
        {
            // Reports full (100) progress on the achievement as soon as the scene starts; the
            // empty callback discards the result.
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID", 100.0f, b => { });
            print("Achievement reported!");
        }

        // Runs before SetupScene so the static reference and the gem parent exist when generation
        // starts.
        PlaceholderBlock = placeholderBlock;
        gemParent = new GameObject("Gems").transform;
        gemParent.parent = transform;

        SetupScene();
        titleLevelTitleText.text = CurrentLevelName;
        titleLevelAuthorText.text = "by " + CurrentLevelAuthor;
    }

    private void Update()
    {
        // length comes from the loaded level, so until generation finishes the bar uses the
        // serialized field value.
        float z = Mathf.Clamp(player.position.z, -70, length);

        // For length 1000 and player z 450 this gives 500 / 1050 ≈ 0.48; z = length gives 1, and z
        // = -70 gives a small negative value.
        float progressValue = (z + 50) / (length + 50);

        // Eases each bar toward the target by a fraction of deltaTime times progressBarSmoothTime;
        // Mathf.SmoothStep clamps that fraction to 0..1.
        progressBars.ForEach(p => p.fillAmount = Mathf.SmoothStep(
            p.fillAmount,
            progressValue,
            Time.deltaTime * progressBarSmoothTime));
    }

    private void SetupScene()
    {
        GenerateLevel();

        // Resets gravity to normal downward each time, so a previous gravity switch does not carry
        // into a regenerated run.
        Physics.gravity = new Vector3(0f, -9.81f, 0f);
    }

    public void Reset()
    {
        // tileEntities holds both the per-type collections and their children, so every
        // non-mergeable object is removed here.
        foreach (GameObject obj in tileEntities)
        {
            Destroy(obj);
        }
        tileEntities.Clear();
        foreach (Transform gem in gemParent)
        {
            Destroy(gem.gameObject);
        }
        gemPositions.Clear();
        // Because hasBeenLoaded is already true, this respawns only the non-mergeable tiles and
        // gems from the stored data.
        SetupScene();
    }

    private void GenerateLevel()
    {
        DateTime start = DateTime.Now;

        string levelPath = IsEditorPreview
            ? GlobalManager.CurrentWIPLevel
            : Path.Combine(GlobalManager.DownloadedLevelsPath, CurrentLevelID + ".level");

        // Checking some errors before generating
        if (!File.Exists(levelPath))
        {
            // A missing file ends generation silently, leaving hasBeenLoaded false and nothing
            // spawned.
            return;
        }

        if (!hasBeenLoaded)
        {
            if (loadedLevel == null)
            {
                loadedLevel = DataStructures.DeserializeLevel(levelPath, Engine);
            }

            theme = loadedLevel.theme;
            this.audioStyle = loadedLevel.audioStyle;
            AudioStyle = this.audioStyle;
            length = loadedLevel.length;
            IsJumpingEnabled = loadedLevel.jumping;

            GlobalManager.CurrentThemeID = theme;

            print($"This level contains {loadedLevel.tiles.Length} blocks");

            // Floor and finish need length and theme, which the lines above copy from the level
            // first.
            if (!SpawnLevelCharacteristics(loadedLevel))
            {
                // On a theme failure generation stops before blocks are built, and hasBeenLoaded
                // stays false.
                return;
            }

            furthestPoint = 0;
            closestPoint = length;

            // Key: ID | Value: (Type, Positions)
            Dictionary<byte, (BlockType, List<Vector3Int>)> mergablesToSpawn = new Dictionary<byte, (BlockType, List<Vector3Int>)>();

            // Key: ID | Value: Combine instances
            Dictionary<byte, CombineInstance[]> blocksCombine = new Dictionary<byte, CombineInstance[]>();

            // Key: ID | Value: (Type, Positions)
            unmergablesToSpawn = new Dictionary<byte, (BlockType, List<Vector3Int>)>();

            // Pre-registers an empty entry for every known block type, so the tile loop below can
            // index by ID without a missing-key check.
            foreach (BlockType blockType in ResourceManager.BlockTypes)
            {
                if (blockType.canBeMerged)
                {
                    mergablesToSpawn.Add(blockType.id, (blockType, new List<Vector3Int>()));
                    blocksCombine.Add(blockType.id, new CombineInstance[0]);
                }
                else
                {
                    unmergablesToSpawn.Add(blockType.id, (blockType, new List<Vector3Int>()));
                }
            }

            foreach (LevelTile tile in loadedLevel.tiles)
            {
                byte blockID = tile.id;
                BlockType block = ResourceManager.BlockTypes
                        .Where(b => b.id == blockID)
                        .FirstOrDefault();
                
                // An unknown ID aborts the whole load mid-scan; tiles already sorted are kept only
                // in the local dictionaries and never spawned.
                if (block == null)
                {
                    hasError = true;
                    return;
                }

                Vector3Int position = new Vector3Int(tile.x, tile.y, tile.z);
                
                usedPositions.Add(position);

                // Tracks the tile z range later used for gem placement; tiles at z 20..300 give
                // closestPoint 20 and furthestPoint 300.
                if (position.z > furthestPoint)
                {
                    furthestPoint = position.z;
                }


                if (position.z < closestPoint)
                {
                    closestPoint = position.z;
                }

                
                if (block.canBeMerged)
                {
                    // Rewrites the entry with the looked-up type but the same list, then appends
                    // this tile's cell.
                    mergablesToSpawn[blockID] = (block, mergablesToSpawn[blockID].Item2);
                    mergablesToSpawn[blockID].Item2.Add(position);
                }
                else
                {
                    unmergablesToSpawn[blockID] = (block, unmergablesToSpawn[blockID].Item2);
                    unmergablesToSpawn[blockID].Item2.Add(position);
                }
            }

            GameObject ghostMeshParent = new GameObject();
            ghostMeshParent.transform.parent = transform;

            foreach (KeyValuePair<byte, (BlockType, List<Vector3Int>)> block in mergablesToSpawn)
            {
                if (block.Value.Item2.Count == 0)
                    continue;

                byte blockID = block.Key;

                // One CombineInstance per tile: the type's mesh translated to that tile's integer
                // cell with no rotation or scale.
                blocksCombine[blockID] = new CombineInstance[block.Value.Item2.Count];

                // Create a parent object in scene for the current block
                GameObject blockGroup = new GameObject();
                blockGroup.name = $"Mesh [{blockID}]";

                // Prepare the merging creation
                for (int i = 0; i < block.Value.Item2.Count; i++)
                {
                    blocksCombine[blockID][i].mesh = block.Value.Item1.mesh;

                    blocksCombine[blockID][i].transform =
                        Matrix4x4.TRS(block.Value.Item2[i], Quaternion.identity, Vector3.one);
                }

                if (ResourceManager.BlockTypes
                        .Where(b => b.id == blockID)
                        .FirstOrDefault()
                        .canBeMerged)
                {
                    blockGroup.transform.parent = ghostMeshParent.transform;
                }
                else
                {
                    blockGroup.transform.parent = transform;
                }

                // Create mesh
                Mesh mesh = new Mesh();
                // 32-bit indices let the combined mesh exceed 65,535 vertices; 3,000 tiles of a
                // 24-vertex cube would need 72,000.
                mesh.indexFormat = IndexFormat.UInt32;
                mesh.CombineMeshes(blocksCombine[blockID]);

                // Add necessary components

                // Mesh themselves
                blockGroup.AddComponent<MeshFilter>().mesh = mesh;

                // Mesh renderer
                blockGroup.AddComponent<MeshRenderer>().material = GlobalManager.GetObjectMaterial(blockID);

                // And collision
                MeshCollider meshCollider = blockGroup.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = mesh;
                // A non-convex collider keeps the exact shape of the combined geometry rather than
                // a convex hull around it.
                meshCollider.convex = false;

                // Kill on contact block
                if (block.Value.Item1.killOnContact)
                {
                    blockGroup.AddComponent<KillOnContact>();
                }

                // Ghost block
                if (block.Value.Item1.ghostBlock)
                {
                    // Ghost blocks still render and keep any KillOnContact component, but without
                    // their collider the player passes through.
                    Destroy(meshCollider);
                }

                // Block with slope (used for eg. sound source forwarding)
                if (block.Key == 4)
                {
                    // Block ID 4 gets the "Slope" tag; a non-empty type tag assigned just below
                    // replaces it.
                    blockGroup.tag = "Slope";
                }

                // Block with tag
                if (block.Value.Item1.tag != "")
                {
                    blockGroup.tag = block.Value.Item1.tag;
                }
            }

            // Statically batches all merged groups under ghostMeshParent for rendering.
            StaticBatchingUtility.Combine(ghostMeshParent);

            // End of merging
        }

        // Runs on every pass that reaches here, including after Reset, using the field filled
        // during the first load.
        SpawnUnmergeables(unmergablesToSpawn);

        // Spawn gems
        {
            // Gems appear only for logged-in players outside editor preview.
            if (GlobalManager.IsLoggedIn && !IsEditorPreview)
            {
                int levelSpan = furthestPoint - closestPoint;
                int maxGems = CalculateMaxGems(15, 750, length, levelSpan);
                
                // Random.Range with ints excludes the upper bound, so the count runs from 1 to
                // maxGems - 1.
                for (int i = 0, max = UnityEngine.Random.Range(1, maxGems); i < max; i++)
                {
                    // Random x
                    int x = UnityEngine.Random.Range(-10, 11);
                    int z = UnityEngine.Random.Range(closestPoint, furthestPoint);
                    Vector3Int position = new Vector3Int(x, 0, z);

                    // Redraws until the (x, z) column holds no gem yet.
                    while (gemPositions.Contains(new Vector2Int(x, z)))
                    {
                        // Random x
                        x = UnityEngine.Random.Range(-10, 11);
                        z = UnityEngine.Random.Range(closestPoint, furthestPoint);
                        position = new Vector3Int(x, 0, z);
                    }

                    // Raises the gem to the lowest cell at or above y = 0 that no tile occupies.
                    while (usedPositions.Contains(position))
                    {
                        position.y++;
                    }

                    gemPositions.Add(new Vector2Int(x, z));

                    // instantiate a gem at selected position
                    Instantiate(gem, position, Quaternion.identity, gemParent);
                }
            }
        }

        if (IsEditorPreview)
        {
            // Updates the Discord activity text; preview shows no level name.
            DiscordController.Instance.UpdateActivity("Testing a level", "");
        }
        else
        {
            DiscordController.Instance.UpdateActivity("Playing a level", CurrentLevelName);
        }

        DateTime end = DateTime.Now;

        // Elapsed ticks divided by ticks per millisecond give whole milliseconds.
        print($"Level generation took {(end - start).Ticks / TimeSpan.TicksPerMillisecond}ms");

        hasBeenLoaded = true;
    }

    private void SpawnUnmergeables(Dictionary<byte, (BlockType, List<Vector3Int>)> unmergablesToSpawn)
    {
        // Moving and crushing tiles go on this layer.
        int layer = LayerMask.NameToLayer("NonStationary");

        // Spawn all of the prefabs
        foreach (KeyValuePair<byte, (BlockType, List<Vector3Int>)> block in unmergablesToSpawn)
        {
            // Create collection
            GameObject collection = new GameObject();
            // A collection is created for every registered type, even one with no tiles, and
            // tracked so Reset can destroy it.
            collection.name = $"Collection [{block.Key}]";
            collection.transform.parent = transform;
            tileEntities.Add(collection);
            foreach (Vector3Int position in block.Value.Item2)
            {
                // Create the object itself
                GameObject unmergable = new GameObject();
                unmergable.name = $"Unmergable [{block.Key}]";
                tileEntities.Add(unmergable);
                unmergable.transform.parent = collection.transform;
                // Each tile is its own object sharing the type's mesh, unlike mergeable types, so
                // its components can act per block.
                unmergable.transform.position = position;

                // Add some necessary components
                unmergable.AddComponent<MeshFilter>().mesh = block.Value.Item1.mesh;

                MeshRenderer meshRenderer = unmergable.AddComponent<MeshRenderer>();
                meshRenderer.material = GlobalManager.GetObjectMaterial(block.Key);
                // Shadows are off for every non-mergeable tile.
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;

                var collider = unmergable.AddComponent<BoxCollider>();


                // If killOnContact from game object use kill on contact behaviour
                if (block.Value.Item1.killOnContact)
                {
                    unmergable.AddComponent<KillOnContact>();
                }

                // If moving from game object use moving behaviour
                // also, set the rigidbody parametres
                if (block.Value.Item1.moving)
                {
                    // Moving tiles get a gravity-free rigidbody free only along x, and a collider
                    // shrunk to 0.95 per side, just under one cell.
                    unmergable.AddComponent<Moving>().player = player;
                    Rigidbody rigidbody = unmergable.AddComponent<Rigidbody>();
                    rigidbody.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionX;
                    rigidbody.useGravity = false;
                    collider.size = Vector3.one * 0.95f;
                    unmergable.layer = layer;
                }

                if (block.Value.Item1.crushing)
                {
                    // Crushing tiles get the same setup but are free only along y.
                    unmergable.AddComponent<Crushing>().player = player;
                    Rigidbody rigidbody = unmergable.AddComponent<Rigidbody>();
                    rigidbody.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionY;
                    rigidbody.useGravity = false;
                    collider.size = Vector3.one * 0.95f;
                    unmergable.layer = layer;
                }

                if (block.Value.Item1.gravitySwitcher)
                {
                    unmergable.AddComponent<GravitySwitcher>();
                    // Gravity switchers and teleporters act through triggers, so the player enters
                    // them instead of colliding.
                    collider.isTrigger = true;
                    unmergable.tag = "GravitySwitcher";
                }

                if (!string.IsNullOrEmpty(block.Value.Item1.tag))
                {
                    // The type tag goes on the collection, not on the individual tile.
                    collection.tag = block.Value.Item1.tag;
                }

                if (block.Value.Item1.teleporter)
                {
                    unmergable.AddComponent<Teleporter>();
                    collider.isTrigger = true;
                }
            }
        }
    }

    private bool SpawnLevelCharacteristics(Level level)
    {
        // Chooses the floor prefab by level length: above 1000 uses the 5000 slice, above 500 the
        // 1000, above 100 the 500, else the 100; length 750 picks floorSlice1000.
        GameObject floorSlice = floorSlice100;
        if (level.length > 1000)
        {
            floorSlice = floorSlice5000;
        }
        else if (level.length > 500)
        {
            floorSlice = floorSlice1000;
        }
        else if (level.length > 100)
        {
            floorSlice = floorSlice500;
        }

        GameObject floor = Instantiate(floorSlice, Vector3.zero, Quaternion.identity, transform);

        // Uses the length field, which GenerateLevel sets from the level before calling this
        // method.
        floor.transform.localScale = new Vector3(21, 1, length + 100);
        floor.transform.position = new Vector3(0, -1, -70);

        var themeID = -1;
        foreach (ThemeScrObj theme in ResourceManager.Themes)
        {
            if (theme.id == this.theme)
            {
                // A theme without a skybox makes the camera clear to its sky colour.
                cam.clearFlags = theme.skybox == null ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
                cam.backgroundColor = theme.skyColour;
                RenderSettings.skybox = theme.skybox;
                RenderSettings.fogColor = theme.fogColour;

                themeID = theme.id;

                var meshRenderer = floor.GetComponent<MeshRenderer>();

                meshRenderer.material = GlobalManager.GetThemeMaterial(level.theme);

                break;
            }
        }

        // No theme matched; the floor already spawned stays, and the caller stops generating.
        if (themeID == -1)
        {
            hasError = true;
            return false;
        }

        // Finish line sits 5 units past the level length and fireworks 40 units past it.
        Instantiate(finishLine, new Vector3(0, -1, length + 5), Quaternion.identity, transform);
        Instantiate(fireworksPrefab, new Vector3(0, -5, length + 40), Quaternion.identity, transform);

        return true;
    }

    private int CalculateMaxGems(int minMax, int maxMax, int levelLength, int levelSpan)
    {
        // Scales the gem cap linearly from minMax at length 100 to maxMax at length 5000, then
        // divides by length / span; length 1000 and span 500 give ceil(735·900/4900 + 15) = 150,
        // then 150 / 2 = 75. A span of 0 gives 0.
        return (int)Mathf.Ceil((int)Mathf.Ceil(((levelLength - 100) * (maxMax - minMax)) / (5000f - 100) + minMax) / ((float)levelLength / levelSpan));
    }
}
