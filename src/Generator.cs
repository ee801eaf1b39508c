/*
 * Builds a playable level scene from a serialized level file, selected by the static level ID or
 * by the editor's work-in-progress path. It applies the level's theme, soundtrack and jumping
 * setting, then spawns the floor, the finish line and the fireworks. Tiles are then split in two.
 * Mergeable tiles are combined per block type into chunk meshes along z, and that list goes to
 * ChunkUpdater. Unmergeable tiles each become their own GameObject with behaviour components. Gems
 * are scattered only for logged-in players outside preview. Reset destroys the per-tile objects
 * and reruns generation, and hasBeenLoaded limits that rerun to the unmergeable pass. Chunk holds
 * one chunk's block, number, positions and object.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using TalbeNix.GlassUI;
using UnityEngine.Events;

public class Generator : MonoBehaviour
{
    /* STATICS AND BASIC DATA ASSIGNED UPON LOADING IN/WIP PREVIEW */
    public static int CurrentLevelID = -1;
    /// <summary>
    /// These statics are read during generation. The ID builds the downloaded file path, the name
    /// and author fill the load popup, and IsEditorPreview switches to the WIP file and suppresses
    /// gem spawning.
    /// </summary>
    public static string CurrentLevelName = "Level Name";
    public static string CurrentLevelAuthor = "Level Author";
    /// <summary>
    /// GenerateLevel2 raises this to the largest tile y it sees, and this class only ever increases
    /// it.
    /// </summary>
    public static int HighestPoint = 0;
    public static bool IsEditorPreview = false;
    public static System.Action OnExit;

    /* BASIC COMPONENTS (CAMERA ONLY CURRENTLY USED FOR BACKGROUND COLOR)*/
    public static LevelSerializationEngine Engine;
    /// <summary>
    /// Gets its clear flags and background colour from the matched theme in
    /// SpawnLevelCharacteristics.
    /// </summary>
    public Camera camera;
    public Transform player;
    /// <summary>
    /// Applied to every chunk mesh collider and to every unmergeable block's box collider in
    /// GenerateLevel2.
    /// </summary>
    public PhysicMaterial physicMaterial;
    /// <summary>
    /// SpawnLevelCharacteristics picks one of these four prefabs by level length and stretches it
    /// along z.
    /// </summary>
    public GameObject floorSlice100;
    public GameObject floorSlice500;
    public GameObject floorSlice1000;
    public GameObject floorSlice5000;

    public GameObject gem;
    /// <summary>
    /// Spawned gems are parented here rather than under this generator.
    /// </summary>
    public Transform gemParent;
    public GameObject finishLine;
    public GameObject fireworksPrefab;

    /* LOAD POPUP COMPONENTS */
    public TextMeshProUGUI loadPopupTitle;
    public TextMeshProUGUI loadPopupAuthor;
    /// <summary>
    /// Set to 1 when jumping is enabled and 0 when it is disabled.
    /// </summary>
    public ToggleButton jumpingToggle;
    public Tooltip jumpingToggleTooltip;

    /* LEVEL DATA */
    byte theme;
    public byte soundtrack;
    public short length;
    public bool jumpingIsEnabled;
    /// <summary>
    /// These hold the smallest and largest tile z found in the first pass, and they bound the z
    /// range for gems.
    /// </summary>
    int closestPoint;
    int furthestPoint;

    /* LEVEL GENERATION VARIABLES */
    List<GameObject> tileEntities = new List<GameObject>(); // contains a list of all tile entities to destroy before a reset
    /// <summary>
    /// Kept across resets so that a later call can rebuild only these tiles, skipping the merged
    /// chunks and metadata.
    /// </summary>
    List<LevelTile> unmergeables = new List<LevelTile>(); // contains a list of all tiles that can't be merged

    /// <summary>
    /// Depth in z of one chunk, so with 10, tiles at z 1 to 10 share chunk 1.
    /// </summary>
    public int chunkSize = 10;
    /// <summary>
    /// Holds every tile position, mergeable or not, and is used to lift gems out of occupied cells.
    /// </summary>
    List<Vector3Int> usedPositions = new List<Vector3Int>();
    List<Vector2Int> gemPositions = new List<Vector2Int>(); // slightly more efficent way of checking if at least 1 block has already spawned on a gem

    public UnityEvent onLoadMetadata;
    Level loadedLevel; // downloaded level, converted from .level/1.0 serializer
    /// <summary>
    /// Set only after a full run. When true, GenerateLevel2 skips straight to rebuilding the
    /// unmergeable tiles.
    /// </summary>
    bool hasBeenLoaded; // contains if this level has been loaded before, or has been reset, determening if all blocks need instantiating from scratch or not

    /// <summary>
    /// Receives the finished chunk list, and Reset clears it through its own Reset.
    /// </summary>
    ChunkUpdater chunkUpdater;

    private void Awake()
    {
        // Fetched in Awake so it is available before Start or Reset run GenerateLevel2.
        chunkUpdater = GetComponent<ChunkUpdater>();
    }

    void Start()
    {
        // The coroutine has no yield before its end, so the whole level is built within this first
        // step rather than spread over frames.
        StartCoroutine(GenerateLevel2());
    }

    void OnDisable()
    {
        // RemoveAllListeners drops only listeners added at runtime, while persistent ones set in
        // the inspector remain.
        onLoadMetadata.RemoveAllListeners();
    }

    /// <summary>
    /// Older path that merges all tiles of a block type into one mesh for the whole level. It uses
    /// the block type's own mesh and a material chosen by block id, and it applies no physic
    /// material and spawns no gems.
    /// </summary>
    [System.Obsolete("Replaced with chunk-based GenerateLevel2()")]
    IEnumerator GenerateLevel() // caching means between contruction levels there will be no freezes
    {
        string currLevel = IsEditorPreview ? GlobalManager.CurrentWIPLevel : Path.Combine(GlobalManager.DownloadedLevelsPath, CurrentLevelID + ".level");
        if (!File.Exists(currLevel))
            yield break;
        int nonStationaryLayer = LayerMask.NameToLayer("NonStationary");
        if (!hasBeenLoaded)
        {
            if (loadedLevel == null)
            {
                // Deserialized only once, and later calls reuse loadedLevel.
                loadedLevel = DataStructures.DeserializeLevel(currLevel, Engine);
            }
            this.unmergeables.Clear();
            theme = loadedLevel.theme;
            soundtrack = loadedLevel.audioStyle;
            length = loadedLevel.length;
            jumpingIsEnabled = loadedLevel.jumping;

            GlobalManager.CurrentThemeID = theme;
            GlobalManager.CurrentSoundtrackID = soundtrack;

            onLoadMetadata.Invoke();

            loadPopupTitle.text = CurrentLevelName;
            loadPopupAuthor.text = "by " + CurrentLevelAuthor;

            SpawnLevelCharacteristics();
            // starting

            Dictionary<BlockType, List<Vector3Int>> mergeables = new Dictionary<BlockType, List<Vector3Int>>(); // stores the blocks who could be merged into single entites

            ResourceManager.BlockTypes.ForEach(b => mergeables.Add(b, new List<Vector3Int>()));

            for (int i = 0; i < loadedLevel.tiles.Length; i++)
            {
                LevelTile tile = loadedLevel.tiles[i];

                BlockType block = ResourceManager.BlockTypes.Where(b => b.id == tile.id).FirstOrDefault();
                Vector3Int pos = new Vector3Int(tile.x, tile.y, tile.z);

                // The block comes from FirstOrDefault, so each tile id is expected to match a
                // known block type.
                if (block.canBeMerged)
                {
                    mergeables[block].Add(pos);
                }
                else
                {
                    unmergeables.Add(tile);
                }
            }

            foreach (var item in mergeables)
            {
                if (item.Value.Count == 0)
                    continue;
                GameObject container = new GameObject(string.Format("Container Mesh [{0}#{1}]", item.Key.name, item.Key.id));
                container.transform.parent = this.transform;
                CombineInstance[] combineInstances = new CombineInstance[item.Value.Count];

                for (int i = 0; i < item.Value.Count; i++)
                {
                    combineInstances[i].mesh = item.Key.mesh;
                    combineInstances[i].transform = Matrix4x4.TRS(item.Value[i], Quaternion.identity, Vector3.one);
                }

                Mesh combineResult = new Mesh();
                combineResult.CombineMeshes(combineInstances);
                container.AddComponent<MeshFilter>().mesh = combineResult;
                container.AddComponent<MeshRenderer>().material = GlobalManager.GetMaterial(item.Key.id, item.Key.isTransparent);
                container.isStatic = true;
                MeshCollider meshCollider = container.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = combineResult;
                meshCollider.convex = false;

                if (item.Key.killOnContact)
                {
                    container.AddComponent<KillOnContact>();
                }

                if (item.Key.ghostBlock)
                {
                    // The collider is added and then destroyed, so ghost blocks are drawn but
                    // cannot be collided with.
                    Destroy(meshCollider);
                }

                if (!string.IsNullOrEmpty(item.Key.tag))
                {
                    container.tag = item.Key.tag;
                }
            }
        }
        // continuing

        for (int i = 0; i < unmergeables.Count; i++)
        {
            // This loop runs on every call, including after Reset has destroyed the previous tile
            // objects.
            LevelTile tile = unmergeables[i];
            BlockType block = ResourceManager.BlockTypes.Where(b => b.id == tile.id).FirstOrDefault();
            Vector3Int pos = new Vector3Int(tile.x, tile.y, tile.z);
            Mesh blockMesh = GlobalManager.GetObjectMesh(tile.id);
            Material blockMaterial = GlobalManager.GetMaterial(tile.id, block.isTransparent);
            GameObject obj = new GameObject(string.Format("Block [{0}#{1}]", block.name, tile.id));
            obj.transform.parent = this.transform;
            obj.transform.position = pos;
            obj.AddComponent<MeshFilter>().mesh = blockMesh;
            obj.AddComponent<MeshRenderer>().material = blockMaterial;
            BoxCollider collider = obj.AddComponent<BoxCollider>();

            if (block.killOnContact)
            {
                obj.AddComponent<KillOnContact>();
            }

            if (!string.IsNullOrEmpty(block.tag))
            {
                obj.tag = block.tag;
            }

            if (block.moving)
            {
                obj.AddComponent<Moving>().player = player;
                Rigidbody rb = obj.AddComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
                rb.useGravity = false;
                collider.size = Vector3.one * 0.95f;
                obj.layer = nonStationaryLayer;
            }

            if (block.crushing)
            {
                obj.AddComponent<Crushing>().player = player;
                Rigidbody rb = obj.AddComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
                rb.useGravity = false;
                collider.size = Vector3.one * 0.95f;
                obj.layer = nonStationaryLayer;
            }

            if (block.gravitySwitcher)
            {
                obj.AddComponent<GravitySwitcher>();
                collider.isTrigger = true;
            }

            if (block.teleporter)
            {
                Teleporter t = obj.AddComponent<Teleporter>();
                collider.isTrigger = true;

                t.teleporterID = tile.data["TPid"];
                t.teleporterType = (Teleporter.TeleporterType)tile.data["TPtype"];
            }

            if (block.speedChanger)
            {
                SpeedChanger s = obj.AddComponent<SpeedChanger>();
                collider.isTrigger = true;

                if (tile.data.ContainsKey("SPspeed"))
                {
                    s.speed = (Speed)tile.data["SPspeed"];
                }

                if (tile.data.ContainsKey("SPmusic"))
                {
                    s.changeMusicSpeed = tile.data["SPmusic"] == 1;
                }
            }

            if (block.lightController)
            {
                LightController l = obj.AddComponent<LightController>();
                collider.isTrigger = true;

                if (tile.data.ContainsKey("LClevel"))
                {
                    l.lightLevel = (LightLevel)tile.data["LClevel"];
                }
            }

            tileEntities.Add(obj);
        }
        hasBeenLoaded = true;
        yield break;
    }

    IEnumerator GenerateLevel2()
    {
        string currLevel = IsEditorPreview ? GlobalManager.CurrentWIPLevel : Path.Combine(GlobalManager.DownloadedLevelsPath, CurrentLevelID + ".level");
        // A missing file ends the coroutine before anything is built, and hasBeenLoaded stays
        // false.
        if (!File.Exists(currLevel))
            yield break;
        int nonStationaryLayer = LayerMask.NameToLayer("NonStationary");
        // This first pass reads metadata, builds chunks and spawns gems. Later calls skip it and
        // keep those objects.
        if (!hasBeenLoaded)
        {
            if (loadedLevel == null)
            {
                loadedLevel = DataStructures.DeserializeLevel(currLevel, Engine);
            }
            this.unmergeables.Clear();
            // Fresh lists keep positions from any earlier load out of the gem placement.
            this.usedPositions = new List<Vector3Int>();
            this.gemPositions = new List<Vector2Int>();
            theme = loadedLevel.theme;
            soundtrack = loadedLevel.audioStyle;
            length = loadedLevel.length;
            jumpingIsEnabled = loadedLevel.jumping;

            GlobalManager.CurrentThemeID = theme;
            GlobalManager.CurrentSoundtrackID = soundtrack;

            string boolToString = jumpingIsEnabled ? "enabled" : "disabled";
            jumpingToggle.State = jumpingIsEnabled ? 1 : 0;
            jumpingToggleTooltip.title = "Jumping " + boolToString;
            jumpingToggleTooltip.text = "Jumping is " + boolToString + " in this level.";

            // Seeded inverted so the first tile replaces both bounds. With no tiles they stay at
            // length and 0.
            furthestPoint = 0;
            closestPoint = length;

            // Invoked after the metadata fields and the GlobalManager theme and soundtrack IDs are
            // set, so listeners can read them.
            onLoadMetadata.Invoke();

            loadPopupTitle.text = CurrentLevelName;
            loadPopupAuthor.text = "by " + CurrentLevelAuthor;

            // Runs before tiles are processed, and it reads theme and length, which are set just
            // above.
            SpawnLevelCharacteristics();
            // starting

            List<Chunk> chunks = new List<Chunk>();
            // Indexed by block id, so each id must be below the number of block types.
            GameObject[] blockCanvases = new GameObject[ResourceManager.BlockTypes.Count];
            Dictionary<BlockType, List<Vector3Int>> mergeables = new Dictionary<BlockType, List<Vector3Int>>(); // stores the blocks who could be merged into single entites
            ResourceManager.BlockTypes.ForEach(b => mergeables.Add(b, new List<Vector3Int>()));

            for (int i = 0; i < loadedLevel.tiles.Length; i++)
            {
                LevelTile tile = loadedLevel.tiles[i];

                BlockType block = ResourceManager.BlockTypes.Where(b => b.id == tile.id).FirstOrDefault();
                Vector3Int pos = new Vector3Int(tile.x, tile.y, tile.z);
                // All tiles are recorded here, including unmergeable ones, so gems also avoid
                // moving and trigger blocks.
                usedPositions.Add(pos);

                if (pos.z > furthestPoint)
                    furthestPoint = pos.z;

                if (pos.z < closestPoint)
                    closestPoint = pos.z;

                // Compares against the static directly, so a value left from a higher earlier
                // level is kept.
                if (pos.y > HighestPoint)
                    HighestPoint = tile.y;

                // Mergeable tiles only contribute positions to a per-type list, while unmergeable
                // tiles keep their whole LevelTile, including its data.
                if (block.canBeMerged)
                {
                    mergeables[block].Add(pos);
                }
                else
                {
                    unmergeables.Add(tile);
                }
            }

            for (int j = 0; j < ResourceManager.BlockTypes.Count; j++)
            {
                // allocate chunks to blocks
                for (int i = 0; i < Mathf.CeilToInt((float)length / chunkSize + 1f); i++)
                {
                    // Each block type gets CeilToInt(length / chunkSize + 1) chunks, numbered from
                    // 0. For length 95 and chunkSize 10 that is ceil(10.5) = 11 chunks, numbered 0
                    // to 10.
                    chunks.Add(new Chunk()
                    {
                        blockID = (byte)j,
                        chunkNumber = i,
                        positions = new List<Vector3>()
                    });
                }

                // This is one parent object per block type, and each of that type's chunk objects
                // is placed beneath it.
                GameObject canvas = new GameObject(string.Format("Chunks for {0}#{1}", ResourceManager.BlockTypes[j].name, ResourceManager.BlockTypes[j].id));
                canvas.transform.SetParent(this.transform);

                // Chunks are tagged with the list index j, while later lookups match them by block
                // id. This pairing relies on each block type's id equalling its index in
                // ResourceManager.BlockTypes.
                blockCanvases[ResourceManager.BlockTypes[j].id] = canvas;
            }

            foreach (var item in mergeables)
            {
                // Selects this block type's chunks, and it runs for every block type, even those
                // with no mergeable tiles.
                List<Chunk> blockChunks = chunks
                    .Where(c => c.blockID == item.Key.id) // determines all chunks available for that block
                    .ToList();

                for (int t = 0; t < blockChunks.Count; t++)
                {
                    // A GameObject is made for every allocated chunk, and the empty ones are
                    // destroyed just below.
                    GameObject chunkCanvas = new GameObject(string.Format("Chunk [{0}]", blockChunks[t].chunkNumber));
                    chunkCanvas.transform.SetParent(blockCanvases[blockChunks[t].blockID].transform);

                    blockChunks[t].gameObject = chunkCanvas;
                }

                foreach (var pos in item.Value)
                {
                    // The chunk number is ceil(z / chunkSize). For example, z 0 goes to chunk 0, z
                    // 10 to chunk 1 and z 11 to chunk 2, and z 95 with length 95 goes to chunk 10,
                    // the last one allocated.
                    int chunkNumber = Mathf.CeilToInt((float)pos.z / chunkSize);
                    blockChunks
                        .Where(c => c.chunkNumber == chunkNumber)
                        .FirstOrDefault()
                        .positions
                        .Add(pos);
                }
            }

            // remove empty chunks
            chunks
                .Where(c => c.positions.Count == 0)
                .ToList() // list type needed for foreach
                .ForEach(discard =>
                {
                    // ToList iterates a copy, so removing from chunks during the loop is allowed.
                    // Each empty chunk's object is destroyed and the chunk is dropped from the
                    // list.
                    Destroy(discard.gameObject);
                    chunks.Remove(discard);
                });

            foreach (var chunk in chunks)
            {
                BlockType blockType = ResourceManager.BlockTypes.Where(b => b.id == chunk.blockID).FirstOrDefault();

                CombineInstance[] combineInstances = new CombineInstance[chunk.positions.Count];

                for (int i = 0; i < chunk.positions.Count; i++)
                {
                    // Every position adds a full copy of the block's render mesh, translated into
                    // place.
                    combineInstances[i].mesh = GlobalManager.GetObjectMesh(chunk.blockID);
                    combineInstances[i].transform = Matrix4x4.TRS(chunk.positions[i], Quaternion.identity, Vector3.one);
                }

                Mesh combineResult = new Mesh();
                combineResult.CombineMeshes(combineInstances);

                CombineInstance[] collisionCombineInstances = new CombineInstance[chunk.positions.Count];

                for (int i = 0; i < chunk.positions.Count; i++)
                {
                    // A parallel combine uses the block's collision mesh, so physics uses a
                    // different mesh from the one that is drawn.
                    collisionCombineInstances[i].mesh = GlobalManager.GetObjectCollisionMesh(chunk.blockID);
                    collisionCombineInstances[i].transform = Matrix4x4.TRS(chunk.positions[i], Quaternion.identity, Vector3.one);
                }

                Mesh collisionMesh = new Mesh();
                collisionMesh.CombineMeshes(collisionCombineInstances);

                chunk.gameObject.AddComponent<MeshFilter>().mesh = combineResult;
                // The material is chosen by the current theme ID, not by the block id as in the
                // older method, and only transparency varies per block type.
                chunk.gameObject.AddComponent<MeshRenderer>().material = GlobalManager.GetMaterial(GlobalManager.CurrentThemeID, blockType.isTransparent);

                MeshCollider meshCollider = chunk.gameObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = collisionMesh; // reduced vertex count
                meshCollider.material = physicMaterial;

                if (blockType.killOnContact)
                {
                    chunk.gameObject.AddComponent<KillOnContact>();
                }

                if (blockType.ghostBlock)
                {
                    // The collider is removed after its setup, so ghost chunks render but do not
                    // collide.
                    Destroy(meshCollider);
                }

                if (!string.IsNullOrEmpty(blockType.tag))
                {
                    chunk.gameObject.tag = blockType.tag;
                }
            }

            // Only non-empty chunks are passed on, each with its mesh, renderer and any collider
            // already attached.
            chunkUpdater.chunks = chunks;

            if (GlobalManager.IsLoggedIn && !IsEditorPreview)
            {
                int levelSpan = furthestPoint - closestPoint;
                // For length 1000 and span 1000 the result is 179. Span equal to length leaves the
                // linear value unscaled, and a smaller span scales it down.
                int maxGemCount = CalculateMaxGems(50, 750, length, levelSpan);
                // Random.Range with int arguments excludes the upper bound, so the count ranges
                // from 1 to maxGemCount - 1.
                int currGemCount = UnityEngine.Random.Range(1, maxGemCount);

                for (int j = 0; j < currGemCount; j++)
                {
                    // x is drawn from -10 to 10, and z is drawn from closestPoint up to
                    // furthestPoint - 1.
                    int rndX = UnityEngine.Random.Range(-10, 11);
                    int rndZ = UnityEngine.Random.Range(closestPoint, furthestPoint);
                    Vector3Int rndPos = new Vector3Int(rndX, 0, rndZ);

                    // Redraws until the x and z column has no gem yet, so each column holds at
                    // most one gem.
                    while (gemPositions.Contains(new Vector2Int(rndX, rndZ)))
                    {
                        rndX = UnityEngine.Random.Range(-10, 11);
                        rndZ = UnityEngine.Random.Range(closestPoint, furthestPoint);
                        rndPos = new Vector3Int(rndX, 0, rndZ);
                    }

                    // Steps y up from 0 to the first cell without a tile, so the gem may sit under
                    // higher blocks in the same column.
                    while (usedPositions.Contains(rndPos))
                    {
                        rndPos.y++;
                    }

                    // The column is recorded only after its final position is chosen, and the next
                    // gem's check reads it.
                    gemPositions.Add(new Vector2Int(rndX, rndZ));

                    Instantiate(gem, rndPos, Quaternion.identity, this.gemParent);
                }
            }
        }
        // continuing

        for (int i = 0; i < unmergeables.Count; i++)
        {
            // Each unmergeable tile gets its own object, which is tracked in tileEntities so Reset
            // can destroy it.
            LevelTile tile = unmergeables[i];
            BlockType block = ResourceManager.BlockTypes.Where(b => b.id == tile.id).FirstOrDefault();
            Vector3Int pos = new Vector3Int(tile.x, tile.y, tile.z);
            Mesh blockMesh = GlobalManager.GetObjectMesh(tile.id);
            Material blockMaterial = GlobalManager.GetMaterial(GlobalManager.CurrentThemeID, block.isTransparent);
            GameObject obj = new GameObject(string.Format("Block [{0}#{1}]", block.name, tile.id));
            obj.transform.parent = this.transform;
            obj.transform.position = pos;
            obj.AddComponent<MeshFilter>().mesh = blockMesh;
            obj.AddComponent<MeshRenderer>().material = blockMaterial;
            // Starts as a solid unit box. Moving and crushing blocks shrink it, and trigger blocks
            // turn it into a trigger.
            BoxCollider collider = obj.AddComponent<BoxCollider>();
            collider.material = physicMaterial;
            collider.size = Vector3.one;

            if (block.killOnContact)
            {
                obj.AddComponent<KillOnContact>();
            }

            if (!string.IsNullOrEmpty(block.tag))
            {
                obj.tag = block.tag;
            }

            // Freezing Y, Z and rotation leaves only x motion. The 0.95 box keeps moving blocks
            // from touching neighbours, and the NonStationary layer marks them.
            if (block.moving)
            {
                obj.AddComponent<Moving>().player = player;
                Rigidbody rb = obj.AddComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
                rb.useGravity = false;
                collider.size = Vector3.one * 0.95f;
                obj.layer = nonStationaryLayer;
            }

            // Crushing blocks are the same as moving ones except that Y is left free instead of X.
            if (block.crushing)
            {
                obj.AddComponent<Crushing>().player = player;
                Rigidbody rb = obj.AddComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
                rb.useGravity = false;
                collider.size = Vector3.one * 0.95f;
                obj.layer = nonStationaryLayer;
            }

            // The gravity switcher, teleporter, speed changer and light controller are triggers,
            // so the player passes through them.
            if (block.gravitySwitcher)
            {
                obj.AddComponent<GravitySwitcher>();
                collider.isTrigger = true;
            }

            if (block.teleporter)
            {
                Teleporter t = obj.AddComponent<Teleporter>();
                collider.isTrigger = true;

                // Read without a ContainsKey check, unlike the speed and light keys, so teleporter
                // tiles are expected to carry both TPid and TPtype.
                t.teleporterID = tile.data["TPid"];
                t.teleporterType = (Teleporter.TeleporterType)tile.data["TPtype"];
            }

            if (block.speedChanger)
            {
                SpeedChanger s = obj.AddComponent<SpeedChanger>();
                collider.isTrigger = true;

                if (tile.data.ContainsKey("SPspeed"))
                {
                    s.speed = (Speed)tile.data["SPspeed"];
                }

                if (tile.data.ContainsKey("SPmusic"))
                {
                    // Only a stored value of 1 turns music speed change on, and any other value
                    // turns it off.
                    s.changeMusicSpeed = tile.data["SPmusic"] == 1;
                }
            }

            if (block.lightController)
            {
                LightController l = obj.AddComponent<LightController>();
                collider.isTrigger = true;

                if (tile.data.ContainsKey("LClevel"))
                {
                    l.lightLevel = (LightLevel)tile.data["LClevel"];
                }
            }

            tileEntities.Add(obj);
        }
        // Set after both passes finish, so the next call rebuilds only the unmergeable tiles.
        hasBeenLoaded = true;
        yield break;
    }

    /// <summary>
    /// Spawns the floor, applies theme visuals, and then adds the finish line and fireworks. It
    /// returns false early, skipping the last two, when no theme matches this.theme.
    /// </summary>
    bool SpawnLevelCharacteristics()
    {
        GameObject toSpawn = floorSlice100;

        // Picks the smallest slice prefab above the length. For example, length 600 picks
        // floorSlice1000, and length 100 or less keeps floorSlice100.
        if (length > 1000)
            toSpawn = floorSlice5000;

        else if (length > 500)
            toSpawn = floorSlice1000;

        else if (length > 100)
            toSpawn = floorSlice500;

        GameObject floor = Instantiate(toSpawn, Vector3.zero, Quaternion.identity, transform);
        // The floor is 21 units wide and length + 100 long, starting at z -70 one unit below the
        // tiles.
        floor.transform.localScale = new Vector3(21, 1, length + 100);
        floor.transform.position = new Vector3(0, -1, -70);

        int themeID = -1;
        foreach (ThemeScrObj theme in ResourceManager.Themes)
        {
            if (theme.id == this.theme)
            {
                // Solid colour is used when the theme has no skybox, and otherwise the theme's
                // skybox is shown.
                camera.clearFlags = theme.skybox == null ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
                camera.backgroundColor = theme.skyColour;
                RenderSettings.skybox = theme.skybox;
                RenderSettings.fogColor = theme.fogColour;

                themeID = this.theme;

                floor.GetComponent<MeshRenderer>().material = GlobalManager.GetMaterial(GlobalManager.CurrentThemeID, false);
                // Reading .material gives this renderer its own material instance, so disabling
                // the keyword affects only the floor.
                floor.GetComponent<MeshRenderer>().material.DisableKeyword("CLOSE_FADE_ON");

                break;
            }
        }

        if (themeID == -1)
            return false;

        // The finish line sits 5 units past length on the floor's y.
        GameObject finishLine = Instantiate(this.finishLine, new Vector3(0, -1, length + 5), Quaternion.identity, transform);
        finishLine.GetComponentInChildren<MeshRenderer>().material = GlobalManager.GetMaterial(GlobalManager.CurrentThemeID, false);

        // Fireworks are skipped when reduced graphics is on.
        if (!GlobalManager.ReducedGraphics)
            Instantiate(fireworksPrefab, new Vector3(0f, -5f, length + 40f), Quaternion.identity, transform);

        return true;
    }

    /// <summary>
    /// Merged chunks and gems are not destroyed here. Because hasBeenLoaded is true, GenerateLevel2
    /// only recreates the unmergeable tiles.
    /// </summary>
    public void Reset() // bypasses static editor cache and sends character back to start, used when playing a level
    {
        foreach (GameObject tile in tileEntities)
        {
            Destroy(tile);
        }
        tileEntities.Clear();

        // Called before GenerateLevel2, which in a rerun does not hand chunkUpdater a new list.
        chunkUpdater.Reset();
        StartCoroutine(GenerateLevel2());
        // Gravity is restored to the standard downward 9.81 after the rebuild.
        Physics.gravity = new Vector3(0, -9.81f, 0);
    }

    /// <summary>
    /// Calculates the optimal number of gems to spawn using a linear function which fits between 2 different levels
    /// </summary>
    /// <param name="minMax">The minimum gems that can spawn if the level were 100 blocks long</param>
    /// <param name="maxMax">The maximum gems that can spawn if the level were 5000 blocks long</param>
    /// <param name="levelLength">The level length award gems will be calculated for</param>
    int CalculateMaxGems(int minMax, int maxMax, int levelLength, int levelSpan)
    {
        // Interpolates linearly from minMax at length 100 to maxMax at length 5000, rounds up,
        // then multiplies by levelSpan / levelLength and rounds up again. For example, length 5000
        // with span 2500 gives 750 / 2 = 375. The product (levelLength - 100) * (maxMax - minMax)
        // is computed in int before the float division.
        return Mathf.CeilToInt((Mathf.CeilToInt((levelLength - 100) * (maxMax - minMax) / 4900f + minMax) / ((float)levelLength / levelSpan)));
    }
}

/// <summary>
/// Holds one chunk's block id, its chunk number along z, its tile positions and the GameObject
/// carrying the combined mesh. It can also look up the renderer and collider on that object.
/// </summary>
public class Chunk
{
    public int chunkNumber;
    public byte blockID;
    public List<Vector3> positions;
    public GameObject gameObject;
    public GameObject parent;

    private Renderer renderer;
    private Collider collider;

    /// <summary>
    /// Returns the private renderer field when it is set. Otherwise it calls TryGetComponent on
    /// gameObject, which returns false and null when no Renderer is attached.
    /// </summary>
    public bool TryGetRenderer(out Renderer rend)
    {
        if (renderer == null)
        {
            return gameObject.TryGetComponent(out rend);
        } else
        {
            rend = renderer;
            return true;
        }
    }

    /// <summary>
    /// Works like TryGetRenderer. A ghost chunk, whose collider was destroyed, is expected to
    /// return false.
    /// </summary>
    public bool TryGetCollider(out Collider col)
    {
        if (collider == null)
        {
            return gameObject.TryGetComponent(out col);
        } else
        {
            col = collider;
            return true;
        }
    }
}
