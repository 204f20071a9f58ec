/*
 * Drives a placement preview that follows the cursor. It can show a disabled copy of an entity
 * prefab, a single sprite, or block geometry built from one block id or from a dictionary of map
 * cells keyed by packed coordinates. Start caches six meshes (block, back, coverage, ore, front
 * border, back border) and creates a vertex, triangle and UV list for each; SetBlock and
 * SetBlockDictionary clear those lists, call RenderBlock once per cell and layer, then upload
 * every list to its mesh. RenderBlock chooses textured quads from neighbour bitmasks and the
 * IsDiagonal helpers, and appends them through the Add helpers so each layer's vertices, UVs and
 * triangles stay aligned. SetPlace tints the mark and snaps it to the cursor cell or the map
 * origin, SetSide and ToogleSide mirror the sprite, and Hide parks it far away until SetPlace or
 * FlagAsVisible clears the hidden flag.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The renderer, animator, transform and material references are dereferenced with no null checks:
/// renderers in Start and the Set methods, materials in SetPlace(bool). Each one has to be assigned
/// before the method that uses it runs.
/// </summary>
public class PlaceMark : MonoBehaviour
{
    /// <summary>
    /// SetPlace(bool) writes the color of these Material objects themselves, so the tint reaches
    /// every renderer that shares one of them, not only this mark.
    /// </summary>
    public Material frontMaterial;
    public Material backMaterial;
    public Material frontBorderMaterial;
    public Material backBorderMaterial;
    public Material oreMaterial;

    /// <summary>
    /// Each layer owns a vertex, triangle and UV list that RenderBlock appends to. Every quad adds
    /// four vertices and four UVs, so index i in both lists describes the same corner.
    /// NonSerialized keeps Unity from saving them. Start creates them, and SetBlock and
    /// SetBlockDictionary clear them, so those methods need Start to have run first.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesBlock;
    [System.NonSerialized]
    public List<int> trianglesBlock;
    [System.NonSerialized]
    public List<Vector4> uvsBlock;

    /// <summary>
    /// The back lists receive every main quad that RenderBlock emits with isBack true, which
    /// happens for the backBlock pass in SetBlockDictionary.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesBack;
    [System.NonSerialized]
    public List<int> trianglesBack;
    [System.NonSerialized]
    public List<Vector4> uvsBack;

    /// <summary>
    /// Coverage quads are emitted only for the front layer and only when the cell's coverage value
    /// is above zero; there is no back variant of these lists.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesCoverage;
    [System.NonSerialized]
    public List<int> trianglesCoverage;
    [System.NonSerialized]
    public List<Vector4> uvsCoverage;

    [System.NonSerialized]
    public List<Vector3> verticesOre;
    [System.NonSerialized]
    public List<int> trianglesOre;
    [System.NonSerialized]
    public List<Vector4> uvsOre;

    /// <summary>
    /// Border quads from the AddBorder helpers go to the front or back border lists according to
    /// isBack. They are kept apart from the main block lists, so they end up in their own mesh and
    /// renderer.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesFrontBorder;
    [System.NonSerialized]
    public List<int> trianglesFrontBorder;
    [System.NonSerialized]
    public List<Vector4> uvsFrontBorder;

    [System.NonSerialized]
    public List<Vector3> verticesBackBorder;
    [System.NonSerialized]
    public List<int> trianglesBackBorder;
    [System.NonSerialized]
    public List<Vector4> uvsBackBorder;

    /// <summary>
    /// Fetched in Start from each renderer's MeshFilter. SetBlock and SetBlockDictionary replace
    /// their whole contents on every call.
    /// </summary>
    private Mesh meshBlock;
    private Mesh meshBack;
    private Mesh meshCoverage;
    private Mesh meshOre;
    private Mesh meshFrontBorder;
    private Mesh meshBackBorder;

    /// <summary>
    /// These are switched as a group: SetBlock and SetBlockDictionary enable all six, while
    /// SetEntity and SetSprite disable all six.
    /// </summary>
    public MeshRenderer meshRendererBlock;
    public MeshRenderer meshRendererBack;
    public MeshRenderer meshRendererCoverage;
    public MeshRenderer meshRendererOre;
    public MeshRenderer meshRendererFrontBorder;
    public MeshRenderer meshRendererBackBorder;
    
    /// <summary>
    /// These are used for the sprite mode. SetSprite enables the renderer, and enables the animator
    /// only when animate is true; SetEntity, SetBlock and SetBlockDictionary disable the renderer.
    /// </summary>
    public SpriteRenderer spriteRenderer;
    public Animator spriteAnimator;

    /// <summary>
    /// Cached in Start. SetSide and ToogleSide mirror the sprite by writing 1 or -1 into this
    /// transform's localScale x.
    /// </summary>
    private Transform spriteTransform;

    /// <summary>
    /// The current preview entity, if any. Every Set method destroys it before switching mode, and
    /// only SetEntity assigns a new one.
    /// </summary>
    private EntityManager.Entity childEntity;

    // Verification for Map Editor
    private bool allowed; // true = allowed, false = not allowed
    /// <summary>
    /// Returns the last value passed to SetPlace(bool). SetPlace(Color) leaves it unchanged, and it
    /// reads false until SetPlace(bool) is first called.
    /// </summary>
    public bool Allowed
    {
        get { return allowed; }
    }

    /// <summary>
    /// SetPlace(bool) chooses between each pair. Item colors go to the sprite renderer, block
    /// colors to the front, front border and ore materials, and back colors to the back and back
    /// border materials.
    /// </summary>
    public Color allowedItemColor = Color.white;
    public Color unallowedItemColor = Color.white;
    public Color allowedBlockColor = Color.white;
    public Color unallowedBlockColor = Color.white;
    public Color allowedBackColor = Color.white;
    public Color unallowedBackColor = Color.white;

    //Mark Type
    private SideDirection defaultSide;
    /// <summary>
    /// side is the current facing, and defaultSide is the facing passed to the last SetSprite. For
    /// Left and Right, when the two are equal the sprite's x scale is 1, and when they differ it is
    /// -1.
    /// </summary>
    private SideDirection side;
    public SideDirection Side
    {
        get { return side; }
    }

    //Block
    private float blockSize;

    //Place Marks
    public Color foregroundMarkColor = Color.white;
    public Color backgroundMarkColor = Color.white;

    //Stuffs
    private bool hided;

    /// <summary>
    /// Has to run before SetBlock or SetBlockDictionary, because it creates the lists those methods
    /// clear and fetches the meshes they upload to.
    /// </summary>
    private void Start()
    {
        // World size of one cell. RenderBlock multiplies cell coordinates by it (cell 3 starts at
        // x 1.5) and uses it for coverage widths. Most other quad extents in RenderBlock are
        // written as literal 0.5 values, so the two have to agree.
        blockSize = 0.5f;

        spriteTransform = spriteRenderer.transform;

        // Reading MeshFilter.mesh makes this object its own mesh instance the first time, so the
        // later Clear and Set calls do not alter a shared mesh asset.
        meshBlock = meshRendererBlock.GetComponent<MeshFilter>().mesh;
        verticesBlock = new List<Vector3>();
        trianglesBlock = new List<int>();
        uvsBlock = new List<Vector4>();

        meshBack = meshRendererBack.GetComponent<MeshFilter>().mesh;
        verticesBack = new List<Vector3>();
        trianglesBack = new List<int>();
        uvsBack = new List<Vector4>();

        meshCoverage = meshRendererCoverage.GetComponent<MeshFilter>().mesh;
        verticesCoverage = new List<Vector3>();
        trianglesCoverage = new List<int>();
        uvsCoverage = new List<Vector4>();

        meshOre = meshRendererOre.GetComponent<MeshFilter>().mesh;
        verticesOre = new List<Vector3>();
        trianglesOre = new List<int>();
        uvsOre = new List<Vector4>();

        meshFrontBorder = meshRendererFrontBorder.GetComponent<MeshFilter>().mesh;
        verticesFrontBorder = new List<Vector3>();
        trianglesFrontBorder = new List<int>();
        uvsFrontBorder = new List<Vector4>();

        meshBackBorder = meshRendererBackBorder.GetComponent<MeshFilter>().mesh;
        verticesBackBorder = new List<Vector3>();
        trianglesBackBorder = new List<int>();
        uvsBackBorder = new List<Vector4>();
    }

    /// <summary>
    /// Switches the mark to an entity preview. The sprite and all six meshes are hidden, and a copy
    /// of entity.prefab becomes a child placed at the mark's origin.
    /// </summary>
    public void SetEntity(EntityManager.EntityData entity)
    {
        // Removes the previous preview first, so the mark does not keep an old entity copy below
        // it. Destroy takes effect at the end of the frame.
        if(childEntity)
        {
            Destroy(childEntity.gameObject);
        }

        spriteRenderer.enabled = false;
        // Disabling the animator as well stops it updating the hidden sprite renderer.
        spriteAnimator.enabled = false;

        meshRendererBlock.enabled = false;
        meshRendererBack.enabled = false;
        meshRendererCoverage.enabled = false;
        meshRendererOre.enabled = false;
        meshRendererFrontBorder.enabled = false;
        meshRendererBackBorder.enabled = false;

        childEntity = Instantiate(entity.prefab);

        // SetParent keeps the copy's world pose, which is why localPosition is reset to zero right
        // after it, pinning the copy to the mark.
        childEntity.transform.SetParent(transform);
        childEntity.transform.localPosition = Vector3.zero;

        // The copy is made to face left and its Entity component is disabled, so Unity stops
        // calling that component's update callbacks while it is only a preview.
        EntityManager.Entity ce = childEntity.GetComponent<EntityManager.Entity>();
        ce.InitialSide = SideDirection.Left;
        ce.enabled = false;

        // Only some prefabs carry a BaseMobAI. When one is present it is disabled as well, so its
        // callbacks stop too.
        EntityManager.BaseMobAI ai = childEntity.GetComponent<EntityManager.BaseMobAI>();
        if (ai)
        {
            ai.enabled = false;
        }
    }

    /// <summary>
    /// Shows a sprite at a local position and records which way it natively faces. With animate
    /// false the animator stays off even if an earlier call turned it on.
    /// </summary>
    public void SetSprite(Sprite sprite, Vector2 position, SideDirection side, bool animate)
    {
        if (childEntity)
        {
            Destroy(childEntity.gameObject);
        }

        spriteRenderer.enabled = true;
        spriteAnimator.enabled = animate;

        meshRendererBlock.enabled = false;
        meshRendererBack.enabled = false;
        meshRendererCoverage.enabled = false;
        meshRendererOre.enabled = false;
        meshRendererFrontBorder.enabled = false;
        meshRendererBackBorder.enabled = false;

        spriteRenderer.sprite = sprite;

        // A sprite with a non-zero border is drawn in Sliced mode, which keeps its nine-slice
        // borders at their size. A null sprite, or one with no border, uses Simple mode. Testing
        // for null first avoids reading border from a missing sprite.
        if (sprite != null && sprite.border != Vector4.zero)
        {
            spriteRenderer.drawMode = SpriteDrawMode.Sliced;
        }
        else
        {
            spriteRenderer.drawMode = SpriteDrawMode.Simple;
        }

        //Position
        spriteTransform.localPosition = position;

        // Scale is reset to 1, and both side fields are set to the given side. The sprite is then
        // drawn unmirrored, and later SetSide calls flip it relative to this facing.
        spriteTransform.localScale = Vector3.one;

        //Side Render
        defaultSide = side;
        this.side = side;
    }

    /// <summary>
    /// Previews one block with no neighbours. toPlace is passed as null, so every bitmask helper
    /// returns 0 and RenderBlock draws the tiles of an unconnected cell at local (0,0). The lists
    /// are cleared, filled once, then uploaded to all six meshes.
    /// </summary>
    public void SetBlock(BlockID block)
    {
        if (childEntity)
        {
            Destroy(childEntity.gameObject);
        }

        // The sprite renderer is hidden while the six mesh renderers are turned back on. The
        // sprite keeps whatever it last showed.
        spriteRenderer.enabled = false;

        meshRendererBlock.enabled = true;
        // Clearing instead of reallocating keeps each list's capacity for the next preview.
        verticesBlock.Clear();
        trianglesBlock.Clear();
        uvsBlock.Clear();

        meshRendererBack.enabled = true;
        verticesBack.Clear();
        trianglesBack.Clear();
        uvsBack.Clear();

        meshRendererCoverage.enabled = true;
        verticesCoverage.Clear();
        trianglesCoverage.Clear();
        uvsCoverage.Clear();

        meshRendererOre.enabled = true;
        verticesOre.Clear();
        trianglesOre.Clear();
        uvsOre.Clear();

        meshRendererFrontBorder.enabled = true;
        verticesFrontBorder.Clear();
        trianglesFrontBorder.Clear();
        uvsFrontBorder.Clear();

        meshRendererBackBorder.enabled = true;
        verticesBackBorder.Clear();
        trianglesBackBorder.Clear();
        uvsBackBorder.Clear();

        // Only front-layer quads are produced, because isBack defaults to false. cellData stays at
        // its default, so no coverage strip is drawn.
        RenderBlock(0, 0, (ushort)block, null);

        // Mesh.Clear drops the old triangles first. Assigning fewer vertices while old indices
        // still pointed past them would make Unity reject the data. SetTriangles follows
        // SetVertices because indices are checked against the new vertex count. The Vector4
        // overload of SetUVs stores all four components in channel 0.
        meshBlock.Clear();
        meshBlock.SetVertices(verticesBlock);
        meshBlock.SetTriangles(trianglesBlock, 0);
        meshBlock.SetUVs(0, uvsBlock);

        meshBack.Clear();
        meshBack.SetVertices(verticesBack);
        meshBack.SetTriangles(trianglesBack, 0);
        meshBack.SetUVs(0, uvsBack);

        meshCoverage.Clear();
        meshCoverage.SetVertices(verticesCoverage);
        meshCoverage.SetTriangles(trianglesCoverage, 0);
        meshCoverage.SetUVs(0, uvsCoverage);

        meshOre.Clear();
        meshOre.SetVertices(verticesOre);
        meshOre.SetTriangles(trianglesOre, 0);
        meshOre.SetUVs(0, uvsOre);

        meshFrontBorder.Clear();
        meshFrontBorder.SetVertices(verticesFrontBorder);
        meshFrontBorder.SetTriangles(trianglesFrontBorder, 0);
        meshFrontBorder.SetUVs(0, uvsFrontBorder);

        meshBackBorder.Clear();
        meshBackBorder.SetVertices(verticesBackBorder);
        meshBackBorder.SetTriangles(trianglesBackBorder, 0);
        meshBackBorder.SetUVs(0, uvsBackBorder);
    }

    /// <summary>
    /// Previews a set of cells whose keys are packed coordinates. The same dictionary is passed to
    /// RenderBlock, so neighbours are looked up only inside this set, and cells outside it count as
    /// empty. The outer rim of the set is therefore treated as open.
    /// </summary>
    public void SetBlockDictionary(Dictionary<int, MapBlockData> toPlace)
    {
        if (childEntity)
        {
            Destroy(childEntity.gameObject);
        }

        spriteRenderer.enabled = false;

        meshRendererBlock.enabled = true;
        verticesBlock.Clear();
        trianglesBlock.Clear();
        uvsBlock.Clear();

        meshRendererBack.enabled = true;
        verticesBack.Clear();
        trianglesBack.Clear();
        uvsBack.Clear();

        meshRendererCoverage.enabled = true;
        verticesCoverage.Clear();
        trianglesCoverage.Clear();
        uvsCoverage.Clear();

        meshRendererOre.enabled = true;
        verticesOre.Clear();
        trianglesOre.Clear();
        uvsOre.Clear();

        meshRendererFrontBorder.enabled = true;
        verticesFrontBorder.Clear();
        trianglesFrontBorder.Clear();
        uvsFrontBorder.Clear();

        meshRendererBackBorder.enabled = true;
        verticesBackBorder.Clear();
        trianglesBackBorder.Clear();
        uvsBackBorder.Clear();

        // Enumeration order does not matter. Each quad is self-contained, and RenderBlock reads
        // neighbours from toPlace rather than from anything already drawn.
        foreach (KeyValuePair<int, MapBlockData> pair in toPlace)
        {
            // The key is turned into the cell coordinates handed to RenderBlock. RenderBlock
            // rebuilds neighbour keys with Utils.ConvertToKeySigned, so both conversions have to
            // agree on the packing.
            Vector2i pos = Utils.ConvertToCoordSigned(pair.Key);
            MapBlockData data = pair.Value;

            // A cell that has coverage but no front block still gets a front pass, with data.block
            // possibly 0. RenderBlock then takes its branch for a block id with no Block
            // definition.
            if (data.block > 0 || data.coverage > 0)
            {
                RenderBlock(pos.x, pos.y, data.block, toPlace);
            }

            // The back block is drawn in a second pass for the same cell and goes into the back
            // and back border lists.
            if (data.backBlock > 0)
            {
                RenderBlock(pos.x, pos.y, data.backBlock, toPlace, true);
            }
        }
        
        // Each layer's lists become that layer's mesh, even when the layer received no quads in
        // this call, which leaves that mesh empty.
        meshBlock.Clear();
        meshBlock.SetVertices(verticesBlock);
        meshBlock.SetTriangles(trianglesBlock, 0);
        meshBlock.SetUVs(0, uvsBlock);

        meshBack.Clear();
        meshBack.SetVertices(verticesBack);
        meshBack.SetTriangles(trianglesBack, 0);
        meshBack.SetUVs(0, uvsBack);

        meshCoverage.Clear();
        meshCoverage.SetVertices(verticesCoverage);
        meshCoverage.SetTriangles(trianglesCoverage, 0);
        meshCoverage.SetUVs(0, uvsCoverage);

        meshOre.Clear();
        meshOre.SetVertices(verticesOre);
        meshOre.SetTriangles(trianglesOre, 0);
        meshOre.SetUVs(0, uvsOre);
        
        meshFrontBorder.Clear();
        meshFrontBorder.SetVertices(verticesFrontBorder);
        meshFrontBorder.SetTriangles(trianglesFrontBorder, 0);
        meshFrontBorder.SetUVs(0, uvsFrontBorder);

        meshBackBorder.Clear();
        meshBackBorder.SetVertices(verticesBackBorder);
        meshBackBorder.SetTriangles(trianglesBackBorder, 0);
        meshBackBorder.SetUVs(0, uvsBackBorder);
    }

    /// <summary>
    /// Mirrors the sprite only when the facing changes. Example: with defaultSide Right,
    /// SetSide(Left) gives x scale -1, and a second SetSide(Left) does nothing.
    /// </summary>
    public void SetSide(SideDirection side)
    {
        if (this.side != side)
        {
            this.side = side;
            if (defaultSide == SideDirection.Left)
            {
                spriteTransform.localScale = new Vector3(side == SideDirection.Left ? 1 : -1, 1, 1);
            }
            else
            {
                spriteTransform.localScale = new Vector3(side == SideDirection.Left ? -1 : 1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Flips side every time: Left becomes Right, and anything else becomes Left. The scale is then
    /// recomputed with the same rule as SetSide.
    /// </summary>
    public void ToogleSide()
    {
        if(side == SideDirection.Left)
        {
            side = SideDirection.Right;
        }
        else
        {
            side = SideDirection.Left;
        }

        if (defaultSide == SideDirection.Left)
        {
            spriteTransform.localScale = new Vector3(side == SideDirection.Left ? 1 : -1, 1, 1);
        }
        else
        {
            spriteTransform.localScale = new Vector3(side == SideDirection.Left ? -1 : 1, 1, 1);
        }
    }

    // Use this to shows only the ghost sprite
    public void SetPlace(Color color)
    {
        // This variant only sets the color. It tints the sprite renderer but not the block
        // materials, leaves Allowed untouched, then positions the mark the same way SetPlace(bool)
        // does. Clearing hided lets the next Hide move the mark away again.
        hided = false;
        spriteRenderer.color = color;

        // In the Map Editor while selecting, the mark is pinned to the map origin instead of
        // following the mouse.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor && MapEditor.MapEditorManager.Instance.Selecting)
        {
            Vector2i realOrigin = Region.Instance.map.origin;
            // The map origin is in cells, so multiplying by 0.5 gives world units. Both branches
            // set z to -50.
            transform.position = new Vector3(realOrigin.x * 0.5f, realOrigin.y * 0.5f, -50f);
        }
        else
        {
            Vector2 mousePosition = BlockRaycast.GetWorldCoordinates();
            // Dividing by 0.5, flooring and multiplying back gives the lower-left corner of the
            // cell under the cursor. Example: x 1.3 gives floor(2.6) = 2, so 1.0. x -0.2 gives
            // floor(-0.4) = -1, so -0.5; a cast to int would truncate toward zero and give 0
            // instead.
            transform.position = new Vector3(Mathf.Floor(mousePosition.x / 0.5f) * 0.5f, Mathf.Floor(mousePosition.y / 0.5f) * 0.5f, -50); // Block
        }
    }

    // Use this to shows only the ghost sprite
    //Item place = green spriteRenderer
    //Block place = green spriteRenderer + red backgroundRenderer
    //Back place = red backgroundRenderer
    public void SetPlace(bool allowed)
    {
        // Stores the verdict that Allowed reports and clears hided, so a later Hide works again.
        this.allowed = allowed;
        hided = false;

        if (allowed)
        {
            // Both branches set the same six targets from either the allowed or the unallowed
            // color set. The front border and the ore material take the block color, and the back
            // border takes the back color, matching the layer each belongs to.
            spriteRenderer.color = allowedItemColor;

            //Block
            frontMaterial.color = allowedBlockColor;
            backMaterial.color = allowedBackColor;

            //Border
            frontBorderMaterial.color = allowedBlockColor;
            backBorderMaterial.color = allowedBackColor;

            //Ore
            oreMaterial.color = allowedBlockColor;
        }
        else
        {
            spriteRenderer.color = unallowedItemColor;

            //Block
            frontMaterial.color = unallowedBlockColor;
            backMaterial.color = unallowedBackColor;

            //Border
            frontBorderMaterial.color = unallowedBlockColor;
            backBorderMaterial.color = unallowedBackColor;

            //Ore
            oreMaterial.color = unallowedBlockColor;
        }

        // Positioning matches SetPlace(Color): while selecting in the Map Editor the mark is
        // pinned to the map origin, otherwise it snaps to the cell under the cursor.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor && MapEditor.MapEditorManager.Instance.Selecting) //Selecting Mode (clicking enters here)
        {
            Vector2i realOrigin = Region.Instance.map.origin;
            transform.position = new Vector3(realOrigin.x * 0.5f, realOrigin.y * 0.5f, -50f); //selection markers are for sure blocks
        }
        else
        {
            Vector2 mousePosition = BlockRaycast.GetWorldCoordinates();
            transform.position = new Vector3(Mathf.Floor(mousePosition.x / 0.5f) * 0.5f, Mathf.Floor(mousePosition.y / 0.5f) * 0.5f, -50); //Floor, to the block in left bottom corner
        }
    }

    /// <summary>
    /// Moves the mark to x -20000 instead of disabling it, so its renderers and child stay
    /// configured for the next SetPlace. The hided flag turns repeat calls into no-ops, so the
    /// cursor reset happens only on the first call.
    /// </summary>
    public void Hide()
    {
        if (!hided)
        {
            hided = true;
            // Assigning a Vector2 sets z to 0, dropping the -50 depth that SetPlace applies, until
            // the next SetPlace.
            transform.position = new Vector2(-20000, 0);

            // The cursor is reset to the default type only in the Region scene.
            if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                GameManager.Instance.SetCursor(GameManager.CursorType.Default);
            }
        }
    }

    /// <summary>
    /// Disables 'hide bool'. Use this when enabling mark after an update when it was not visible. Mark will stay invisible, disabling bool fixes this.
    /// </summary>
    public void FlagAsVisible()
    {
        // Clearing the flag means the next Hide call runs its body again instead of returning
        // early.
        hided = false;
    }

    #region Render Functions
    //Render One Block
    private void RenderBlock(int x, int y, ushort blockID, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        // cellData carries the cell's own coverage and ore data. With null toPlace it stays default,
        // so coverage and ore are 0.
        MapBlockData cellData = new MapBlockData();
        // With a dictionary, the cell's own entry supplies coverage and ore. If the cell is
        // missing, TryGetValue leaves the default value, and only the block id is filled in.
        if (toPlace != null)
        {
            if (!toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out cellData))
            {
                cellData.block = blockID;
            }
        }

        // World position of the cell's lower-left corner. Example: cell (3, -2) starts at (1.5,
        // -1.0).
        float posX = x * blockSize;
        float posY = y * blockSize;

        // Each branch below assigns uv before using it.
        UV uv = new UV();

        // The Block definition chooses the branch below. No definition combined with coverage
        // gives the coverage-only path; otherwise renderType, then the platform flag, then the
        // regular bitmask path.
        Block block = ItemDatabase.Instance.GetItem<Block>(blockID);

        // mask has one bit for each of the eight neighbours that holds the same block id in this
        // layer. It is 0 when toPlace is null.
        byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);

        // Every Random_ call for this cell gets the same seed, which Utils.GetSeed derives from x
        // and y.
        int seed = Utils.GetSeed(x, y);

        // Draws a coverage strip for a cell that has coverage but no Block definition, for example
        // a coverage-only entry whose block id is 0. The branch reads neighbours from toPlace. It
        // is reached only when coverage is non-zero, and with a null toPlace cellData stays at its
        // default, so coverage is zero there.
        if (block == null && cellData.coverage > 0)
        {
            if (!isBack && !isBack && cellData.coverage > 0)
            {
                CoverageID currentCoverage = (CoverageID)cellData.coverage;
                // c supplies the border tiles and northOffset. The strip is blockSize wide and
                // uv.heightCalculated tall, and starts northOffset above the cell's bottom edge.
                Coverage c = ItemDatabase.Instance.GetItem<Coverage>((int)cellData.coverage);

                // *T*
                // L**
                // ***
                MapBlockData leftCoverageData;
                // The left neighbour is the cell directly west or, if that cell has no coverage,
                // the cell one row up on the west. A missing key leaves the default value, which
                // the existing comment above treats as zero coverage.
                toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out leftCoverageData);

                if(leftCoverageData.coverage == 0)
                {
                    toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out leftCoverageData);
                }

                CoverageID leftCoverage = (CoverageID)leftCoverageData.coverage;

                // *T*
                // LR*
                // ***
                MapBlockData rightCoverageData;
                // The right neighbour uses the same rule: east first, then north-east when east
                // has no coverage.
                toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out rightCoverageData);

                if (rightCoverageData.coverage == 0)
                {
                    toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out rightCoverageData);
                }

                CoverageID rightCoverage = (CoverageID)rightCoverageData.coverage;

                // The four tests cover every combination, so uv is always set. Both sides matching
                // gives tN, only the left gives rcN, only the right gives lcN, and neither gives
                // lrcN. Example: coverage continues west but stops east, so rcN is used.
                if (leftCoverage == currentCoverage && rightCoverage == currentCoverage)
                {
                    uv = c.border.Random_tN(seed);
                }
                else if (leftCoverage == currentCoverage && rightCoverage != currentCoverage)
                {
                    uv = c.border.Random_rcN(seed);
                }
                else if (leftCoverage != currentCoverage && rightCoverage == currentCoverage)
                {
                    uv = c.border.Random_lcN(seed);
                }
                else if (leftCoverage != currentCoverage && rightCoverage != currentCoverage)
                {
                    uv = c.border.Random_lrcN(seed);
                }

                //0 Bottom Left
                AddCoverageVertice(new Vector3(posX, posY + c.border.northOffset, 0f));
                //1 Bottom Right
                AddCoverageVertice(new Vector3(posX + blockSize, posY + c.border.northOffset, 0f));
                //2 Top Left
                AddCoverageVertice(new Vector3(posX, posY + uv.heightCalculated + c.border.northOffset, 0f));
                //3 Top Right
                AddCoverageVertice(new Vector3(posX + blockSize, posY + uv.heightCalculated + c.border.northOffset, 0f));

                //4 Triangles
                AddCoverageTriangles();

                //5 UVs
                AddCoverageUVs(uv);
            }
        }
        else if ((block.renderType == Block.RenderType.OnlyFullBorder))
        {
            // OnlyFullBorder blocks ignore their neighbours. One border quad from (-0.125, -0.125)
            // to (0.625, 0.625) relative to the cell, 0.125 past every edge, goes into the border
            // list.
            uv = block.border.Random_tNSWE(seed);

            //0 Bottom Left
            AddBorderVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
            //1 Bottom Right
            AddBorderVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
            //2 Top Left
            AddBorderVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
            //3 Top Right
            AddBorderVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

            //4 Triangles
            AddBorderTriangles(isBack);

            //5 UVs
            AddBorderUVs(uv, isBack);
        }
        else if (block.renderType == Block.RenderType.BlockTip)
        {
            // For BlockTip blocks the tile depends on which neighbour holds one of the block's tip
            // ids, tipID or tipID2. The neighbour's backBlock or block is compared according to
            // isBack. Neighbours are checked north, west, then east; the first match wins, and no
            // match falls back to the north tile.
            MapBlockData n;
            // tipFound stops the later checks once one direction has added its four vertices.
            // Every path adds exactly one set of four, which matches the single triangle and UV
            // call after the checks.
            bool tipFound = false;

            // This branch reads toPlace directly. Without a dictionary the default north tile is used.
            if (toPlace != null && toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out n))// 2. Look at north (y+1) block
            {
                if (block.tipID == (isBack ? n.backBlock : n.block) || block.tipID2 == (isBack ? n.backBlock : n.block))
                {
                    // A matching north neighbour gives the tS tile, shifted down by southOffset.
                    uv = block.border.Random_tS(seed);

                    //0 Bottom Left
                    AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                    //1 Bottom Right
                    AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);
                    //2 Top Left
                    AddBorderVertice(new Vector3(posX, posY + 0.5f - block.border.southOffset), isBack);
                    //3 Top Right
                    AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f - block.border.southOffset), isBack);
                    tipFound = true;
                }
            }

            if (!tipFound && toPlace != null && toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out n)) // 1. Check if west (x-1) and east (x+1) blocks is a tip type
            {
                if (block.tipID == (isBack ? n.backBlock : n.block) || block.tipID2 == (isBack ? n.backBlock : n.block))
                {
                    // A matching west neighbour gives the tE tile, shifted right by eastOffset.
                    uv = block.border.Random_tE(seed);

                    //0 Bottom Left
                    AddBorderVertice(new Vector3(posX + block.border.eastOffset, posY), isBack);
                    //1 Bottom Right
                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                    //2 Top Left
                    AddBorderVertice(new Vector3(posX + block.border.eastOffset, posY + 0.5f), isBack);
                    //3 Top Right
                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                    tipFound = true;
                }
            }

            if (!tipFound && toPlace != null && toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out n))
            {
                if (block.tipID == (isBack ? n.backBlock : n.block) || block.tipID2 == (isBack ? n.backBlock : n.block))
                {
                    // A matching east neighbour gives the tW tile, shifted left by westOffset.
                    uv = block.border.Random_tW(seed);

                    //0 Bottom Left
                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                    //1 Bottom Right
                    AddBorderVertice(new Vector3(posX + 0.5f - block.border.westOffset, posY), isBack);
                    //2 Top Left
                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);
                    //3 Top Right
                    AddBorderVertice(new Vector3(posX + 0.5f - block.border.westOffset, posY + 0.5f), isBack);
                    tipFound = true;
                }
            }

            // When no tip neighbour is found, including whenever toPlace is null, the tN tile is
            // drawn raised by northOffset.
            if (!tipFound)
            {
                //Render North (Default)
                uv = block.border.Random_tN(seed);

                //0 Bottom Left
                AddBorderVertice(new Vector3(posX, posY + block.border.northOffset), isBack);
                //1 Bottom Right
                AddBorderVertice(new Vector3(posX + 0.5f, posY + block.border.northOffset), isBack);
                //2 Top Left
                AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                //3 Top Right
                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
            }

            //4 Triangles
            AddBorderTriangles(isBack);

            //5 UVs
            AddBorderUVs(uv, isBack);
        }
        else if (block.platform)
        {
            // A platform draws a single strip from its border data, starting northOffset above the
            // cell's bottom edge. A platform Block without border data logs an error and adds
            // nothing.
            if (block.border != null)
            {
                // isNW is the result of IsDiagonalBorderNW for the cell at (x+1, y+1), and isNE is
                // the result of IsDiagonalBorderNE for (x-1, y+1). Each is computed from that
                // cell's own same-block mask.
                bool isNW = IsDiagonalBorderNW(x + 1, y + 1, block, toPlace, isBack);
                bool isNE = IsDiagonalBorderNE(x - 1, y + 1, block, toPlace, isBack);
                // located records that a diagonal tile was chosen, so the straight tile selection
                // below is skipped.
                bool located = false;

                //isDiagonalNW
                if (block.border.hasNorthDiagonals && mask != (mask | Bitmask.S) && mask != (mask | Bitmask.W) && mask != (mask | Bitmask.NW))
                {
                    // The NW case requires no same block to the south, west or north-west. The
                    // diagonal then applies when south-west matches and south-east does not, or
                    // when isNW holds and neither east nor north matches.
                    if (mask == (mask | Bitmask.SW) && mask != (mask | Bitmask.SE) || isNW && mask != (mask | Bitmask.E) && mask != (mask | Bitmask.N))
                    {
                        bool left = false, right = false;

                        // Variant choice: with no SW match the lc tile is used. With a SW match,
                        // isNW false and east open, the rc tile is used. Otherwise the plain dNW
                        // is used. Example: SW matches, isNW is false and east is open, giving
                        // drcNW.
                        if (mask != (mask | Bitmask.SW))
                        {
                            left = true;
                        }
                        else if (!isNW && mask != (mask | Bitmask.E))
                        {
                            right = true;
                        }

                        if (left)
                        {
                            uv = block.border.Random_dlcNW(seed);
                        }
                        else if (right)
                        {
                            uv = block.border.Random_drcNW(seed);
                        }
                        else
                        {
                            uv = block.border.Random_dNW(seed);
                        }
                        located = true;
                    }
                }

                //isDiagonalNE
                if (!located && block.border.hasNorthDiagonals && mask != (mask | Bitmask.S) && mask != (mask | Bitmask.E) && mask != (mask | Bitmask.NE))
                {
                    // The NE case mirrors NW. South, east and north-east must not match; then
                    // either south-east matches without south-west, or isNE holds with west and
                    // north open.
                    if (mask == (mask | Bitmask.SE) && mask != (mask | Bitmask.SW) || isNE && mask != (mask | Bitmask.W) && mask != (mask | Bitmask.N))
                    {
                        bool left = false, right = false;

                        // Mirrored variants: with no SE match the rc tile is used. Otherwise, isNE
                        // false with west open gives the lc tile, and any remaining case gives the
                        // plain dNE.
                        if (mask != (mask | Bitmask.SE))
                        {
                            right = true;
                        }
                        else if (!isNE && mask != (mask | Bitmask.W))
                        {
                            left = true;
                        }

                        if (left)
                        {
                            uv = block.border.Random_dlcNE(seed);
                        }
                        else if (right)
                        {
                            uv = block.border.Random_drcNE(seed);
                        }
                        else
                        {
                            uv = block.border.Random_dNE(seed);
                        }
                        located = true;
                    }
                }

                //Middle
                if (!located)
                {
                    // Straight tiles: tN when the run continues on both sides, where isNW can
                    // stand in for the east side and isNE for the west. lcN when only the east
                    // continues, rcN when only the west does, lrcN when neither. Every combination
                    // reaches one of the four branches.
                    if (mask == (mask | Bitmask.W) && mask == (mask | Bitmask.E)
                        || (mask == (mask | Bitmask.W) && mask == (mask | Bitmask.NE)) && isNW
                        || (mask == (mask | Bitmask.E) && mask == (mask | Bitmask.NW)) && isNE
                        || isNE && isNW)
                    {
                        uv = block.border.Random_tN(seed);
                    }
                    else if (mask != (mask | Bitmask.W) && (mask == (mask | Bitmask.E) || isNW))
                    {
                        uv = block.border.Random_lcN(seed);
                    }
                    else if (mask != (mask | Bitmask.E) && (mask == (mask | Bitmask.W) || isNE))
                    {
                        uv = block.border.Random_rcN(seed);
                    }
                    else if (mask != (mask | Bitmask.W) && mask != (mask | Bitmask.E))
                    {
                        uv = block.border.Random_lrcN(seed);
                    }
                }

                //0 Bottom Left
                AddBorderVertice(new Vector3(posX, posY + block.border.northOffset), isBack);
                //1 Bottom Right
                AddBorderVertice(new Vector3(posX + 0.5f, posY + block.border.northOffset), isBack);
                //2 Top Left
                AddBorderVertice(new Vector3(posX, posY + uv.heightCalculated + block.border.northOffset), isBack);
                //3 Top Right
                AddBorderVertice(new Vector3(posX + 0.5f, posY + uv.heightCalculated + block.border.northOffset), isBack);

                //4 Triangles
                AddBorderTriangles(isBack);

                //5 UVs
                AddBorderUVs(uv, isBack);
            }
            else
            {
                Debug.LogError("Platform block without Border reference");
            }
        }
        else
        {
            //Regular Blocks (Optimization Step 1): if 4 middle blocks connected then dont check for sides/bitmask
            if (Bitmask.CheckMiddle(mask))
            {
                // Step 1: when Bitmask.CheckMiddle accepts the mask, one tC quad covering exactly
                // the cell is drawn. No borders or coverage are added on this path.
                uv = block.mask.tC;

                //0 Bottom Left
                AddVertice(new Vector3(posX, posY), isBack);
                //1 Bottom Right
                AddVertice(new Vector3(posX + 0.5f, posY), isBack);
                //2 Top Left
                AddVertice(new Vector3(posX, posY + 0.5f), isBack);
                //3 Top Right
                AddVertice(new Vector3(posX + 0.5f, posY + 0.5f), isBack);

                //5 UVs
                AddUVs(uv, block.texIndex, isBack);

                //4 Triangles
                AddTriangles(isBack);
            }
            else
            {
                //Optimization Step 2: Sides

                bool renderedSides = false;

                // renderedSides and renderedCorners record whether a whole-cell three-side tile or
                // diagonal tile was drawn. Either one skips the piece-by-piece build of step 3.
                bool renderedCorners = false;

                // mask2 sets a bit for any filled neighbour in this layer except InvisibleBlock,
                // whatever its type. The three-side and diagonal checks compare it with mask,
                // which counts only the same block.
                byte mask2 = isBack ? GetBackAnyBitmask(x, y, toPlace) : GetFrontAnyBitmask(x, y, toPlace);

                //Blocks that support 3 side block ends
                if (block.mask.hasThreeSideEnds)
                {
                    // NWE end: one quad 0.75 wide and 0.625 tall, reaching 0.125 past the west,
                    // east and north edges. Border strips follow for each open side that the
                    // border supports; there is no south strip on this path.
                    if (Bitmask.CheckNWE(mask, mask2))
                    {
                        renderedSides = true;

                        uv = block.mask.Random_tNWE(seed);

                        //0 Bottom Left
                        AddVertice(new Vector3(posX - 0.125f, posY), isBack);
                        //1 Bottom Right
                        AddVertice(new Vector3(posX + 0.625f, posY), isBack);
                        //2 Top Left
                        AddVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
                        //3 Top Right
                        AddVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

                        //5 UVs
                        AddUVs(uv, block.texIndex, isBack);

                        //4 Triangles
                        AddTriangles(isBack);

                        //Borders Large
                        if (block.border != null)
                        {
                            //North
                            if (block.border.hasNorth && mask != (mask | Bitmask.N))
                            {
                                // The north strip sits northOffset above the cell's top edge and
                                // is uv.heightCalculated tall. It is drawn only when the north
                                // neighbour is not the same block.
                                uv = block.border.Random_tN(seed);

                                AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasSides)
                            {
                                //Sides
                                if (mask != (mask | Bitmask.W))
                                {
                                    // The west strip is uv.widthCalculated wide and ends
                                    // westOffset to the left of the cell's west edge.
                                    uv = block.border.Random_tW(seed);

                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                                if (mask != (mask | Bitmask.E))
                                {
                                    // The east strip starts eastOffset to the right of the cell's
                                    // east edge and is uv.widthCalculated wide.
                                    uv = block.border.Random_tE(seed);

                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                            }
                        }
                    }
                    else if (Bitmask.CheckSWE(mask, mask2))
                    {
                        // SWE end: the quad reaches 0.125 below the cell and past both sides but
                        // stops at the top edge. Its south strip hangs below the bottom edge,
                        // lowered by southOffset, and is enabled by the same hasNorth flag as the
                        // north strips.
                        renderedSides = true;

                        uv = block.mask.Random_tSWE(seed);

                        //0 Bottom Left
                        AddVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
                        //1 Bottom Right
                        AddVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
                        //2 Top Left
                        AddVertice(new Vector3(posX - 0.125f, posY + 0.5f), isBack);
                        //3 Top Right
                        AddVertice(new Vector3(posX + 0.625f, posY + 0.5f), isBack);

                        //5 UVs
                        AddUVs(uv, block.texIndex, isBack);

                        //4 Triangles
                        AddTriangles(isBack);

                        //Borders Large
                        if (block.border != null)
                        {
                            //South
                            if (block.border.hasNorth && mask != (mask | Bitmask.S))
                            {
                                uv = block.border.Random_tS(seed);

                                AddBorderVertice(new Vector3(posX, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasSides)
                            {
                                //Sides
                                if (mask != (mask | Bitmask.W))
                                {
                                    uv = block.border.Random_tW(seed);

                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                                if (mask != (mask | Bitmask.E))
                                {
                                    uv = block.border.Random_tE(seed);

                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                            }
                        }
                    }
                    else if (Bitmask.CheckNSW(mask, mask2))
                    {
                        // NSW end: the quad reaches 0.125 past the north, south and west edges but
                        // stops at the east edge, so only north, south and west borders are added.
                        renderedSides = true;

                        uv = block.mask.Random_tNSW(seed);

                        //0 Bottom Left
                        AddVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
                        //1 Bottom Right
                        AddVertice(new Vector3(posX + 0.5f, posY - 0.125f), isBack);
                        //2 Top Left
                        AddVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
                        //3 Top Right
                        AddVertice(new Vector3(posX + 0.5f, posY + 0.625f), isBack);

                        //5 UVs
                        AddUVs(uv, block.texIndex, isBack);

                        //4 Triangles
                        AddTriangles(isBack);

                        //Borders Large
                        if (block.border != null)
                        {
                            //North
                            if (block.border.hasNorth && mask != (mask | Bitmask.N))
                            {
                                uv = block.border.Random_tN(seed);

                                AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasNorth && mask != (mask | Bitmask.S))
                            {
                                uv = block.border.Random_tS(seed);

                                AddBorderVertice(new Vector3(posX, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasSides && mask != (mask | Bitmask.W))
                            {
                                //West
                                uv = block.border.Random_tW(seed);

                                AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY), isBack);
                                AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                                AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY + 0.5f), isBack);
                                AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                        }
                    }
                    else if (Bitmask.CheckNSE(mask, mask2))
                    {
                        // NSE end mirrors NSW. The quad reaches past north, south and east, and
                        // the east border replaces the west one.
                        renderedSides = true;

                        uv = block.mask.Random_tNSE(seed);

                        //0 Bottom Left
                        AddVertice(new Vector3(posX, posY - 0.125f), isBack);
                        //1 Bottom Right
                        AddVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
                        //2 Top Left
                        AddVertice(new Vector3(posX, posY + 0.625f), isBack);
                        //3 Top Right
                        AddVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

                        //5 UVs
                        AddUVs(uv, block.texIndex, isBack);

                        //4 Triangles
                        AddTriangles(isBack);

                        //Borders Large
                        if (block.border != null)
                        {
                            //North
                            if (block.border.hasNorth && mask != (mask | Bitmask.N))
                            {
                                uv = block.border.Random_tN(seed);

                                AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasNorth && mask != (mask | Bitmask.S))
                            {
                                uv = block.border.Random_tS(seed);

                                AddBorderVertice(new Vector3(posX, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasSides && mask != (mask | Bitmask.E))
                            {
                                //East
                                uv = block.border.Random_tE(seed);

                                AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY + 0.5f), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                        }
                    }
                }

                // Whole-cell diagonal tiles are considered only when no three-side tile was drawn,
                // only for blocks with diagonal or connected-diagonal tiles, and only for cells
                // without ore.
                if (!renderedSides)
                {
                    //Bitmask Diagonals
                    if (block.mask.hasDiagonals || block.mask.hasConnectedDiagonals)
                    {
                        if (cellData.ore == 0)
                        {
                            // The diagonal directions are tried in the order NW, NE, SW, SE. The
                            // first whose forbidden check accepts mask2 is the only one examined,
                            // even if its diagonal check on mask then fails; in that case
                            // renderedCorners stays false and step 3 runs.
                            if (Bitmask.CheckForbiddenNW(mask2))
                            {
                                if (block.mask.hasDiagonals && Bitmask.CheckDiagonalNW(mask))
                                {
                                    renderedCorners = true;

                                    // The NW diagonal tile is one cell wide and 0.625 tall,
                                    // reaching 0.125 above the top edge.
                                    uv = block.mask.Random_dNW(seed);

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.625f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.625f), isBack);

                                    //5 UVs
                                    AddUVs(uv, block.texIndex, isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);

                                    //Front Coverage Depth
                                    if (!isBack && cellData.coverage > 0)
                                    {
                                        // On the front layer the diagonal also gets a coverage
                                        // strip. Its left neighbour comes from the south-west
                                        // cell. Its right neighbour comes from the east cell, or
                                        // from the north-east cell when east has no coverage and
                                        // that cell passes IsDiagonalNW.
                                        CoverageID currentCoverage = (CoverageID)cellData.coverage;
                                        Coverage c = ItemDatabase.Instance.GetItem<Coverage>((int)cellData.coverage);

                                        // T.
                                        // .*
                                        // L.
                                        MapBlockData southWestCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out southWestCoverage);

                                        CoverageID leftCoverage = (CoverageID)southWestCoverage.coverage;

                                        // T.
                                        // .*R
                                        MapBlockData eastCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out eastCoverage);

                                        CoverageID rightCoverage = (CoverageID)eastCoverage.coverage;

                                        // The north-east entry is read up front but used only when
                                        // the east cell has no coverage.
                                        MapBlockData northEastCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out northEastCoverage);

                                        // IsDiagonalNW checks the north-east cell on the front
                                        // layer, and it uses this cell's Block flags, not the
                                        // neighbour's.
                                        if (rightCoverage == 0 && IsDiagonalNW(x + 1, y + 1, block, toPlace, false))
                                        {
                                            rightCoverage = (CoverageID)northEastCoverage.coverage;
                                        }

                                        // Same four-way choice as the straight strip, but with
                                        // diagonal tiles: both sides match gives dNW, left only
                                        // gives drcNW, right only gives dlcNW, neither gives
                                        // dlrcNW.
                                        if (leftCoverage == currentCoverage && rightCoverage == currentCoverage)
                                        {
                                            uv = c.border.Random_dNW(seed);
                                        }
                                        else if (leftCoverage == currentCoverage && rightCoverage != currentCoverage)
                                        {
                                            uv = c.border.Random_drcNW(seed);
                                        }
                                        else if (leftCoverage != currentCoverage && rightCoverage == currentCoverage)
                                        {
                                            uv = c.border.Random_dlcNW(seed);
                                        }
                                        else if (leftCoverage != currentCoverage && rightCoverage != currentCoverage)
                                        {
                                            uv = c.border.Random_dlrcNW(seed);
                                        }

                                        //0 Bottom Left
                                        AddCoverageVertice(new Vector3(posX, posY + c.border.northOffset));
                                        //1 Bottom Right
                                        AddCoverageVertice(new Vector3(posX + 0.5f, posY + c.border.northOffset));
                                        //2 Top Left
                                        AddCoverageVertice(new Vector3(posX, posY + uv.heightCalculated + c.border.northOffset));
                                        //3 Top Right
                                        AddCoverageVertice(new Vector3(posX + 0.5f, posY + uv.heightCalculated + c.border.northOffset));

                                        //4 Triangles
                                        AddCoverageTriangles();

                                        //5 UVs
                                        AddCoverageUVs(uv);
                                    }
                                }
                            }
                            else if (Bitmask.CheckForbiddenNE(mask2))
                            {
                                if (block.mask.hasDiagonals && Bitmask.CheckDiagonalNE(mask))
                                {
                                    renderedCorners = true;

                                    // The NE diagonal uses the same quad size as NW.
                                    uv = block.mask.Random_dNE(seed);

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.625f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.625f), isBack);

                                    //5 UVs
                                    AddUVs(uv, block.texIndex, isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);

                                    //Front Coverage Depth
                                    if (!isBack && cellData.coverage > 0)
                                    {
                                        // Mirrored coverage rule for NE. The left neighbour is the
                                        // west cell, or the north-west cell when west has no
                                        // coverage and that cell passes IsDiagonalNE. The right
                                        // neighbour is the south-east cell.
                                        CoverageID currentCoverage = (CoverageID)cellData.coverage;
                                        Coverage c = ItemDatabase.Instance.GetItem<Coverage>((int)cellData.coverage);

                                        // .T
                                        // L*.
                                        MapBlockData westCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out westCoverage);

                                        CoverageID leftCoverage = (CoverageID)westCoverage.coverage;

                                        // .T
                                        // L*.
                                        //   R
                                        MapBlockData southEastCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out southEastCoverage);

                                        CoverageID rightCoverage = (CoverageID)southEastCoverage.coverage;

                                        MapBlockData northWestCoverage;
                                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out northWestCoverage);

                                        if (leftCoverage == 0 && IsDiagonalNE(x - 1, y + 1, block, toPlace, false))
                                        {
                                            leftCoverage = (CoverageID)northWestCoverage.coverage;
                                        }

                                        // Same four-way choice as NW, using the NE tile variants.
                                        if (leftCoverage == currentCoverage && rightCoverage == currentCoverage)
                                        {
                                            uv = c.border.Random_dNE(seed);
                                        }
                                        else if (leftCoverage == currentCoverage && rightCoverage != currentCoverage)
                                        {
                                            uv = c.border.Random_drcNE(seed);
                                        }
                                        else if (leftCoverage != currentCoverage && rightCoverage == currentCoverage)
                                        {
                                            uv = c.border.Random_dlcNE(seed);
                                        }
                                        else if (leftCoverage != currentCoverage && rightCoverage != currentCoverage)
                                        {
                                            uv = c.border.Random_dlrcNE(seed);
                                        }

                                        //0 Bottom Left
                                        AddCoverageVertice(new Vector3(posX, posY + c.border.northOffset));
                                        //1 Bottom Right
                                        AddCoverageVertice(new Vector3(posX + 0.5f, posY + c.border.northOffset));
                                        //2 Top Left
                                        AddCoverageVertice(new Vector3(posX, posY + uv.heightCalculated + c.border.northOffset));
                                        //3 Top Right
                                        AddCoverageVertice(new Vector3(posX + 0.5f, posY + uv.heightCalculated + c.border.northOffset));

                                        //4 Triangles
                                        AddCoverageTriangles();

                                        //5 UVs
                                        AddCoverageUVs(uv);
                                    }
                                }
                            }
                            else if (Bitmask.CheckForbiddenSW(mask2))
                            {
                                if (block.mask.hasDiagonals && Bitmask.CheckDiagonalSW(mask))
                                {
                                    renderedCorners = true;

                                    // The SW diagonal reaches 0.125 below the cell instead of
                                    // above it, and spans up to the top edge.
                                    uv = block.mask.Random_dSW(seed);

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY - 0.125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY - 0.125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.5f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.5f), isBack);

                                    //5 UVs
                                    AddUVs(uv, block.texIndex, isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);

                                    //Front Coverage Depth : Ignored for now
                                }
                            }
                            else if (Bitmask.CheckForbiddenSE(mask2))
                            {
                                if (block.mask.hasDiagonals && Bitmask.CheckDiagonalSE(mask))
                                {
                                    renderedCorners = true;

                                    // The SE diagonal uses the same quad as SW with its own tile.
                                    uv = block.mask.Random_dSE(seed);

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY - 0.125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY - 0.125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.5f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.5f), isBack);

                                    //5 UVs
                                    AddUVs(uv, block.texIndex, isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);

                                    //Front Coverage Depth : Ignored for now
                                }
                            }
                        }
                    }
                }

                // The isolated tile and step 3 run only when neither a three-side tile nor a
                // diagonal tile was drawn.
                if(!renderedSides && !renderedCorners)
                {
                    // Isolated block: when the block defines an isolated tile and
                    // Bitmask.CheckNSWE accepts the mask, one 0.75 by 0.75 quad covers the cell
                    // plus 0.125 on every side.
                    if (block.mask.hasIsolatedBlock && Bitmask.CheckNSWE(mask))
                    {
                        // Standalone Block
                        // *T*
                        // TTT
                        // *T*

                        uv = block.mask.Random_tNSWE(seed);

                        //0 Bottom Left
                        AddVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
                        //1 Bottom Right
                        AddVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
                        //2 Top Left
                        AddVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
                        //3 Top Right
                        AddVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

                        //5 UVs
                        AddUVs(uv, block.texIndex, isBack);

                        //4 Triangles
                        AddTriangles(isBack);

                        //Borders Large
                        if (block.border != null)
                        {
                            // A border with its own isolated tile adds one border quad the same
                            // size as the block tile. Otherwise the separate north, south, west
                            // and east strips are used, with the same rules as the other paths.
                            if (block.border.hasIsolatedBlock)
                            {
                                uv = block.border.Random_tNSWE(seed);

                                //0 Bottom Left
                                AddBorderVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
                                //1 Bottom Right
                                AddBorderVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
                                //2 Top Left
                                AddBorderVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
                                //3 Top Right
                                AddBorderVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

                                //4 Triangles
                                AddBorderTriangles(isBack);

                                //5 UVs
                                AddBorderUVs(uv, isBack);
                            }
                            else
                            {
                                //North
                                if(block.border.hasNorth && mask != (mask | Bitmask.N))
                                {
                                    uv = block.border.Random_tN(seed);

                                    AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
                                    AddBorderVertice(new Vector3(posX, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                                if (block.border.hasNorth && mask != (mask | Bitmask.S))
                                {
                                    uv = block.border.Random_tS(seed);

                                    AddBorderVertice(new Vector3(posX, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                    AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                                if (block.border.hasSides)
                                {
                                    //Sides
                                    if (mask != (mask | Bitmask.W))
                                    {
                                        uv = block.border.Random_tW(seed);

                                        AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY), isBack);
                                        AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                                        AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY + 0.5f), isBack);
                                        AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);

                                        AddBorderTriangles(isBack);

                                        AddBorderUVs(uv, isBack);
                                    }
                                    if (mask != (mask | Bitmask.E))
                                    {
                                        uv = block.border.Random_tE(seed);

                                        AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                                        AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY), isBack);
                                        AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                                        AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY + 0.5f), isBack);

                                        AddBorderTriangles(isBack);

                                        AddBorderUVs(uv, isBack);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Optimization Step 3: Sides and corners

                        float cx = posX;
                        // cx, cy, cxSize and cySize describe the centre fill rectangle. They start
                        // as the whole cell and are shrunk or replaced in the middle-part section,
                        // once all edge pieces are known.
                        float cy = posY;
                        float cxSize = 0.5f, cySize = 0.5f;

                        // b collects which pieces were drawn: the BitmaskSides side and
                        // external-corner flags, plus bits 256, 512, 1024 and 2048 for internal
                        // corners and 4096, 8192, 16384 and 32768 for half sides. Later sections
                        // read it to avoid overlapping pieces and to size the centre.
                        ushort b = 0;

                        //------------------Start Checking Sides---------------------

                        //North
                        if (Bitmask.CheckN(mask))
                        {
                            // The north strip runs from 0.453125 (0.5 minus 0.046875) up to 0.625,
                            // overlapping the cell by 0.046875 and sticking out by 0.125.
                            b |= BitmaskSides.N;

                            uv = block.mask.Random_tN(seed);

                            //0 Bottom Left
                            AddVertice(new Vector3(posX, posY + 0.453125f), isBack);
                            //1 Bottom Right
                            AddVertice(new Vector3(posX + 0.5f, posY + 0.453125f), isBack);
                            //2 Top Left
                            AddVertice(new Vector3(posX, posY + 0.625f), isBack);
                            //3 Top Right
                            AddVertice(new Vector3(posX + 0.5f, posY + 0.625f), isBack);

                            //5 UVs
                            AddUVs(uv, block.texIndex, isBack);

                            //4 Triangles
                            AddTriangles(isBack);
                        }
                        //South
                        if (Bitmask.CheckS(mask))
                        {
                            // The south strip mirrors north, running from -0.125 up to 0.046875.
                            b |= BitmaskSides.S;

                            uv = block.mask.Random_tS(seed);

                            //0 Bottom Left
                            AddVertice(new Vector3(posX, posY - 0.125f), isBack);
                            //1 Bottom Right
                            AddVertice(new Vector3(posX + 0.5f, posY - 0.125f), isBack);
                            //2 Top Left
                            AddVertice(new Vector3(posX, posY + 0.046875f), isBack);
                            //3 Top Right
                            AddVertice(new Vector3(posX + 0.5f, posY + 0.046875f), isBack);

                            //5 UVs
                            AddUVs(uv, block.texIndex, isBack);

                            //4 Triangles
                            AddTriangles(isBack);
                        }
                        //West
                        if (Bitmask.CheckW(mask))
                        {
                            // The west strip spans x from -0.125 to 0.046875 over the full cell
                            // height.
                            b |= BitmaskSides.W;

                            uv = block.mask.Random_tW(seed);

                            //0 Bottom Left
                            AddVertice(new Vector3(posX - 0.125f, posY), isBack);
                            //1 Bottom Right
                            AddVertice(new Vector3(posX + 0.046875f, posY), isBack);
                            //2 Top Left
                            AddVertice(new Vector3(posX - 0.125f, posY + 0.5f), isBack);
                            //3 Top Right
                            AddVertice(new Vector3(posX + 0.046875f, posY + 0.5f), isBack);

                            //5 UVs
                            AddUVs(uv, block.texIndex, isBack);

                            //4 Triangles
                            AddTriangles(isBack);
                        }
                        //East
                        if (Bitmask.CheckE(mask))
                        {
                            // The east strip spans x from 0.453125 to 0.625 over the full cell
                            // height.
                            b |= BitmaskSides.E;

                            uv = block.mask.Random_tE(seed);

                            //0 Bottom Left
                            AddVertice(new Vector3(posX + 0.453125f, posY), isBack);
                            //1 Bottom Right
                            AddVertice(new Vector3(posX + 0.625f, posY), isBack);
                            //2 Top Left
                            AddVertice(new Vector3(posX + 0.453125f, posY + 0.5f), isBack);
                            //3 Top Right
                            AddVertice(new Vector3(posX + 0.625f, posY + 0.5f), isBack);

                            //5 UVs
                            AddUVs(uv, block.texIndex, isBack);

                            //4 Triangles
                            AddTriangles(isBack);
                        }

                        //------------------End Checking Sides---------------------


                        //----------Start Checking External Corners-----------

                        if (BitmaskSides.CheckNotNormalSides(b))
                        {
                            // External corners are tried only when
                            // BitmaskSides.CheckNotNormalSides accepts the flags gathered so far.
                            // Each corner is a 0.375 square; NW spans x -0.125..0.25 and y
                            // 0.25..0.625. These forbidden checks use mask, the same-block mask,
                            // while the diagonal checks above used mask2.
                            if (Bitmask.CheckForbiddenNW(mask))
                            {
                                b |= BitmaskSides.ceNW;

                                uv = block.mask.Random_ceNW(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX - 0.125f, posY + 0.25f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.25f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX - 0.125f, posY + 0.625f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.625f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                            // NE corner: x 0.25..0.625, y 0.25..0.625.
                            if (Bitmask.CheckForbiddenNE(mask))
                            {
                                b |= BitmaskSides.ceNE;

                                uv = block.mask.Random_ceNE(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.25f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.625f, posY + 0.25f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.625f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.625f, posY + 0.625f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                            // SW corner: x -0.125..0.25, y -0.125..0.25.
                            if (Bitmask.CheckForbiddenSW(mask))
                            {
                                b |= BitmaskSides.ceSW;

                                uv = block.mask.Random_ceSW(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX - 0.125f, posY - 0.125f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.25f, posY - 0.125f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX - 0.125f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.25f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                            // SE corner: x 0.25..0.625, y -0.125..0.25.
                            if (Bitmask.CheckForbiddenSE(mask))
                            {
                                b |= BitmaskSides.ceSE;

                                uv = block.mask.Random_ceSE(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX + 0.25f, posY - 0.125f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.625f, posY - 0.125f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.625f, posY + 0.25f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                        }

                        //------------End Checking External Corners-------------

                        //------------Start Checking Internal Corners-------------

                        if (b != (b | BitmaskSides.ceSW))
                        {
                            // The NW and SE internal corners are skipped when a SW external corner
                            // was drawn. Each is also skipped when the cell at (x-1, y-1) forms
                            // the matching diagonal. The NW piece spans x -0.25..0.046875 and y
                            // -0.046875..0.25, reaching into neighbouring cells.
                            if (Bitmask.CheckInternalCornerNW(mask) && !IsDiagonalNW(x - 1, y - 1, block, toPlace, isBack))
                            {
                                b |= 256; // internal corner NW

                                uv = block.mask.Random_ciNW(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX - 0.25f, posY - 0.046875f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.046875f, posY - 0.046875f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX - 0.25f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.046875f, posY + 0.25f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                            // The SE internal piece spans x -0.046875..0.25 and y -0.25..0.046875.
                            if (Bitmask.CheckInternalCornerSE(mask) && !IsDiagonalSE(x - 1, y - 1, block, toPlace, isBack))
                            {
                                b |= 2048; // internal corner SE

                                uv = block.mask.Random_ciSE(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX - 0.046875f, posY - 0.25f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.25f, posY - 0.25f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX - 0.046875f, posY + 0.046875f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.046875f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                        }
                        // The NE and SW internal corners follow the same rule, gated by the SE
                        // external corner and by the diagonal test at (x+1, y-1).
                        if (b != (b | BitmaskSides.ceSE))
                        {
                            if (Bitmask.CheckInternalCornerNE(mask) && !IsDiagonalNE(x + 1, y - 1, block, toPlace, isBack))
                            {
                                // The NE internal piece spans x 0.453125..0.75 and y
                                // -0.046875..0.25.
                                b |= 512; // internal corner NE

                                uv = block.mask.Random_ciNE(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX + 0.453125f, posY - 0.046875f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.75f, posY - 0.046875f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX + 0.453125f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.75f, posY + 0.25f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                            if (Bitmask.CheckInternalCornerSW(mask) && !IsDiagonalSW(x + 1, y - 1, block, toPlace, isBack))
                            {
                                // The SW internal piece spans x 0.25..0.546875 and y
                                // -0.25..0.046875.
                                b |= 1024; // internal corner SW

                                uv = block.mask.Random_ciSW(seed);

                                //0 Bottom Left
                                AddVertice(new Vector3(posX + 0.25f, posY - 0.25f), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.546875f, posY - 0.25f), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX + 0.25f, posY + 0.046875f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.546875f, posY + 0.046875f), isBack);

                                //5 UVs
                                AddUVs(uv, block.texIndex, isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }
                        }

                        //-----------End Checking Internal Corners--------------

                        //-----------Start Checking Half Sides--------------

                        if (b != (b | BitmaskSides.N))
                        {
                            //Upper half of west side
                            bool diagonalSW = IsDiagonalSW(x - 1, y + 1, block, toPlace, isBack);
                            // Upper halves run only when no full north strip was drawn. The west
                            // one also needs no NW external corner, a differing west neighbour,
                            // and either a differing north-west or a SW diagonal at (x-1, y+1). It
                            // is then drawn if that diagonal, a SW external corner, the NW
                            // internal corner (256) or a NW diagonal at (x-1, y-1) is present.
                            if (b != (b | BitmaskSides.ceNW) && mask != (mask | Bitmask.W) && (mask != (mask | Bitmask.NW) || diagonalSW))
                            {
                                if (diagonalSW || b == (b | BitmaskSides.ceSW) || b == (b | 256) || IsDiagonalNW(x - 1, y - 1, block, toPlace, isBack))
                                {
                                    b |= 16384; // half west

                                    // Half pieces reuse the first tile of the side's array instead
                                    // of a seeded variant, and cut its UVs to fit the half quad.
                                    uv = block.mask.tW[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX - 0.125f, posY + 0.25f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.046875f, posY + 0.25f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX - 0.125f, posY + 0.5f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.046875f, posY + 0.5f), isBack);

                                    //5 UVs (upper half)
                                    float halfY = uv.y1 + (uv.y3 - uv.y1) / 2f;
                                    // halfY is the midpoint of the tile's vertical UV range; for
                                    // example, y1 0.2 and y3 0.4 give 0.3. The bottom corners
                                    // sample from 0.3 and the top corners keep y3 and y4, giving
                                    // the upper half of the tile.
                                    AddSingleUV(new Vector4(uv.x1, halfY, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x2, halfY, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }

                            //Upper half of east side
                            bool diagonalSE = IsDiagonalSE(x + 1, y + 1, block, toPlace, isBack);
                            // The upper half of east mirrors west. It needs no NE external corner,
                            // a differing east neighbour, and a differing north-east or a SE
                            // diagonal at (x+1, y+1). It is then drawn if that diagonal, a SE
                            // external corner, the NE internal corner (512) or a NE diagonal at
                            // (x+1, y-1) is present.
                            if (b != (b | BitmaskSides.ceNE) && mask != (mask | Bitmask.E) && (mask != (mask | Bitmask.NE) || diagonalSE))
                            {
                                if (diagonalSE || b == (b | BitmaskSides.ceSE) || b == (b | 512) || IsDiagonalNE(x + 1, y - 1, block, toPlace, isBack))
                                {
                                    b |= 32768; // half east

                                    uv = block.mask.tE[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX + 0.453125f, posY + 0.25f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.625f, posY + 0.25f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX + 0.453125f, posY + 0.5f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.625f, posY + 0.5f), isBack);

                                    //5 UVs (upper half)
                                    float halfY = uv.y1 + (uv.y3 - uv.y1) / 2f;
                                    AddSingleUV(new Vector4(uv.x1, halfY, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x2, halfY, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }

                            //Left half of north side
                            if (b != (b | BitmaskSides.ceNW))
                            {
                                // The left half of north is skipped under a NW external corner.
                                // Which Bitmask test applies depends on whether (x-1, y+1) is a NE
                                // diagonal. Both north halves set bit 4096.
                                if (IsDiagonalNE(x - 1, y + 1, block, toPlace, isBack) ? Bitmask.CheckLeftHalfN_diagonal(mask) : Bitmask.CheckLeftHalfN(mask))
                                {
                                    b |= 4096; // half north

                                    uv = block.mask.tN[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY + 0.453125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.453125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.625f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.625f), isBack);

                                    //5 UVs (left half)
                                    float halfX = uv.x2 - (uv.x2 - uv.x1) / 2f;
                                    // halfX is the horizontal midpoint; for example, x1 0.1 and x2
                                    // 0.3 give 0.2. The left corners keep x1 and x3, and the right
                                    // corners use 0.2. The four AddSingleUV calls follow the
                                    // vertex order bottom-left, bottom-right, top-left, top-right.
                                    AddSingleUV(new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y2, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }

                            //Right half of north side
                            if (b != (b | BitmaskSides.ceNE))
                            {
                                // The right half of north mirrors the left, switching its test on
                                // whether (x+1, y+1) is a NW diagonal.
                                if (IsDiagonalNW(x + 1, y + 1, block, toPlace, isBack) ? Bitmask.CheckRightHalfN_diagonal(mask) : Bitmask.CheckRightHalfN(mask))
                                {
                                    b |= 4096; // half north

                                    uv = block.mask.tN[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.453125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.453125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.625f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.625f), isBack);

                                    //5 UVs (right half)
                                    float halfX = uv.x1 + (uv.x2 - uv.x1) / 2f;
                                    // For the right half the left corners start at the midpoint,
                                    // and the right corners keep x2 and x4.
                                    AddSingleUV(new Vector4(halfX, uv.y1, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }
                        }

                        // Lower halves run only when no full south strip was drawn. The lower half
                        // of west also needs no full west strip, no NW internal corner (256), no
                        // SW external corner, and a differing west neighbour.
                        if (b != (b | BitmaskSides.S))
                        {
                            //Lower half of west side
                            if (b != (b | BitmaskSides.W) && b != (b | 256) && b != (b | BitmaskSides.ceSW) && mask != (mask | Bitmask.W))
                            {
                                b |= 16384; // half west

                                uv = block.mask.tW[0];

                                //0 Bottom Left
                                AddVertice(new Vector3(posX - 0.125f, posY), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.046875f, posY), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX - 0.125f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.046875f, posY + 0.25f), isBack);

                                //5 UVs (lower half)
                                float halfY = uv.y3 - (uv.y3 - uv.y1) / 2f;
                                // This computes the same midpoint as before, but applies it to the
                                // top corners, so the quad samples the lower half of the tile.
                                AddSingleUV(new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x3, halfY, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x4, halfY, block.texIndex, uv.texIndex), isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }

                            //Lower half of east side
                            if (b != (b | BitmaskSides.E) && b != (b | 512) && b != (b | BitmaskSides.ceSE) && mask != (mask | Bitmask.E))
                            {
                                // The lower half of east mirrors west, using the full east strip,
                                // the NE internal corner (512) and the SE external corner.
                                b |= 32768; // half east

                                uv = block.mask.tE[0];

                                //0 Bottom Left
                                AddVertice(new Vector3(posX + 0.453125f, posY), isBack);
                                //1 Bottom Right
                                AddVertice(new Vector3(posX + 0.625f, posY), isBack);
                                //2 Top Left
                                AddVertice(new Vector3(posX + 0.453125f, posY + 0.25f), isBack);
                                //3 Top Right
                                AddVertice(new Vector3(posX + 0.625f, posY + 0.25f), isBack);

                                //5 UVs (lower half)
                                float halfY = uv.y3 - (uv.y3 - uv.y1) / 2f;
                                AddSingleUV(new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x3, halfY, block.texIndex, uv.texIndex), isBack);
                                AddSingleUV(new Vector4(uv.x4, halfY, block.texIndex, uv.texIndex), isBack);

                                //4 Triangles
                                AddTriangles(isBack);
                            }

                            //Left half of south side
                            if (BitmaskSides.CheckLeftS(b))
                            {
                                // BitmaskSides.CheckLeftS gates the left half of south on b. It is
                                // drawn when CheckLeftS2 accepts b, or when a SW diagonal sits at
                                // (x+1, y-1) or a SE diagonal at (x-1, y-1).
                                if (BitmaskSides.CheckLeftS2(b) || IsDiagonalSW(x + 1, y - 1, block, toPlace, isBack) || IsDiagonalSE(x - 1, y - 1, block, toPlace, isBack))
                                {
                                    b |= 8192; // half south

                                    uv = block.mask.tS[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX, posY - 0.125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.25f, posY - 0.125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX, posY + 0.046875f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.046875f), isBack);

                                    //5 UVs (left half)
                                    float halfX = uv.x2 - (uv.x2 - uv.x1) / 2f;
                                    AddSingleUV(new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y2, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }

                            //Right half of south side
                            if (BitmaskSides.CheckRightS(b))
                            {
                                // The right half of south uses CheckRightS and CheckRightS2 with
                                // the same two diagonal tests.
                                if (BitmaskSides.CheckRightS2(b) || IsDiagonalSW(x + 1, y - 1, block, toPlace, isBack) || IsDiagonalSE(x - 1, y - 1, block, toPlace, isBack))
                                {
                                    b |= 8192; // half south

                                    uv = block.mask.tS[0];

                                    //0 Bottom Left
                                    AddVertice(new Vector3(posX + 0.25f, posY - 0.125f), isBack);
                                    //1 Bottom Right
                                    AddVertice(new Vector3(posX + 0.5f, posY - 0.125f), isBack);
                                    //2 Top Left
                                    AddVertice(new Vector3(posX + 0.25f, posY + 0.046875f), isBack);
                                    //3 Top Right
                                    AddVertice(new Vector3(posX + 0.5f, posY + 0.046875f), isBack);

                                    //5 UVs (right half)
                                    float halfX = uv.x1 + (uv.x2 - uv.x1) / 2f;
                                    AddSingleUV(new Vector4(halfX, uv.y1, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(halfX, uv.y3, block.texIndex, uv.texIndex), isBack);
                                    AddSingleUV(new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), isBack);

                                    //4 Triangles
                                    AddTriangles(isBack);
                                }
                            }
                        }

                        //-----------End Checking Half Sides--------------

                        //-----------Middle Part--------------

                        uv = block.mask.tC;

                        //Small fillers next to internal corners
                        if (b == (b | 1024) && b != (b | 512))
                        {
                            // Filler squares 0.046875 wide: with the SW internal corner (1024) but
                            // not NE (512), one sits at (0.453125, 0) and one at (0.5, -0.046875),
                            // next to the internal corner piece.
                            AddCenter(uv, block.texIndex, cx + 0.453125f, cy, 0.046875f, 0.046875f, isBack);
                            AddCenter(uv, block.texIndex, cx + 0.5f, cy - 0.046875f, 0.046875f, 0.046875f, isBack);
                        }
                        if (b == (b | 2048) && b != (b | 256))
                        {
                            // Mirror case for the SE internal corner (2048) without NW (256):
                            // squares at (0, 0) and (-0.046875, -0.046875).
                            AddCenter(uv, block.texIndex, cx, cy, 0.046875f, 0.046875f, isBack);
                            AddCenter(uv, block.texIndex, cx - 0.046875f, cy - 0.046875f, 0.046875f, 0.046875f, isBack);
                        }

                        // When BitmaskSides.CheckNotExternalCorners accepts b, the centre is the
                        // cell inset by 0.046875 on each side whose neighbour differs, meeting the
                        // inner edges of the side strips. Example: north and west open gives cx
                        // 0.046875, cy 0, width 0.453125 and height 0.453125.
                        if (BitmaskSides.CheckNotExternalCorners(b))
                        {
                            if (mask != (mask | Bitmask.N))
                            {
                                cySize -= 0.046875f;
                            }
                            if (mask != (mask | Bitmask.S))
                            {
                                cy += 0.046875f;
                                cySize -= 0.046875f;
                            }
                            if (mask != (mask | Bitmask.W))
                            {
                                cx += 0.046875f;
                                cxSize -= 0.046875f;
                            }
                            if (mask != (mask | Bitmask.E))
                            {
                                cxSize -= 0.046875f;
                            }

                            AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                        }
                        else if (!BitmaskSides.CheckAllExternalCorners(b))
                        {
                            //Three external corners (northeast, southwest, southeast)
                            if (b == (b | BitmaskSides.ceNE | BitmaskSides.ceSW | BitmaskSides.ceSE))
                            {
                                // With three corners drawn, one quadrant is left. It is filled by
                                // a 0.203125 square that starts at 0.046875 or 0.25 (0.046875 +
                                // 0.203125 = 0.25). Here the free quadrant is north-west, starting
                                // at (0.046875, 0.25).
                                cx += 0.046875f;
                                cy += 0.25f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Three external corners (northwest, southwest, southeast)
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceSW | BitmaskSides.ceSE))
                            {
                                // With NW, SW and SE drawn, the free quadrant is north-east,
                                // starting at (0.25, 0.25).
                                cx += 0.25f;
                                cy += 0.25f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Three external corners (northwest, northeast, southeast)
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceNE | BitmaskSides.ceSE))
                            {
                                // With NW, NE and SE drawn, the free quadrant is south-west,
                                // starting at (0.046875, 0.046875).
                                cx += 0.046875f;
                                cy += 0.046875f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Three external corners (northwest, northeast, southwest)
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceNE | BitmaskSides.ceSW))
                            {
                                // With NW, NE and SW drawn, the free quadrant is south-east,
                                // starting at (0.25, 0.046875).
                                cx += 0.25f;
                                cy += 0.046875f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northwest and northeast corners
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceNE))
                            {
                                // Both north corners: a strip 0.40625 wide (x 0.046875..0.453125)
                                // covering y 0..0.25. When the south neighbour differs it starts
                                // at 0.046875 instead, still ending at 0.25.
                                cx += 0.046875f;
                                cxSize = 0.40625f;
                                cySize = 0.25f;

                                if (mask != (mask | Bitmask.S))
                                {
                                    cy += 0.046875f;
                                    cySize -= 0.046875f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Southwest and southeast corners
                            else if (b == (b | BitmaskSides.ceSW | BitmaskSides.ceSE))
                            {
                                // Both south corners: the upper half, y 0.25..0.5, trimmed to end
                                // at 0.453125 when the north neighbour differs.
                                cx += 0.046875f;
                                cy += 0.25f;
                                cxSize = 0.40625f;
                                cySize = 0.25f;

                                if (mask != (mask | Bitmask.N))
                                {
                                    cySize -= 0.046875f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northwest and southwest corners
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceSW))
                            {
                                // Both west corners: the right half, x 0.25..0.5, trimmed to end
                                // at 0.453125 when east differs, over y 0.046875..0.453125.
                                cx += 0.25f;
                                cy += 0.046875f;
                                cxSize = 0.25f;
                                cySize = 0.40625f;

                                if (mask != (mask | Bitmask.E))
                                {
                                    cxSize -= 0.046875f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northeast and southeast corners
                            else if (b == (b | BitmaskSides.ceNE | BitmaskSides.ceSE))
                            {
                                // Both east corners: the left half, x 0..0.25, or 0.046875..0.25
                                // when west differs, over y 0.046875..0.453125.
                                cy += 0.046875f;
                                cxSize = 0.25f;
                                cySize = 0.40625f;

                                if (mask != (mask | Bitmask.W))
                                {
                                    cx += 0.046875f;
                                    cxSize -= 0.046875f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northwest and southeast corners
                            else if (b == (b | BitmaskSides.ceNW | BitmaskSides.ceSE))
                            {
                                // Opposite corners NW and SE: two 0.203125 squares. The south-west
                                // one sits at (0.046875, 0.046875), then the rectangle is shifted
                                // by its own size to (0.25, 0.25) for the north-east one.
                                cx += 0.046875f;
                                cy += 0.046875f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                cx += cxSize;
                                cy += cySize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northeast and southwest corners
                            else if (b == (b | BitmaskSides.ceNE | BitmaskSides.ceSW))
                            {
                                // Corners NE and SW: a north-west square at (0.046875, 0.25), then
                                // the rectangle moves right and down to (0.25, 0.046875) for the
                                // south-east square.
                                cx += 0.046875f;
                                cy += 0.25f;
                                cxSize = 0.203125f;
                                cySize = cxSize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                cx += cxSize;
                                cy -= cySize;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northwest corner only
                            else if (b == (b | BitmaskSides.ceNW))
                            {
                                // Single NW corner, filled with two rectangles. With south and
                                // east joined, the left piece is x 0.046875..0.25, y 0..0.25 and
                                // the right piece is x 0.25..0.5, y 0..0.453125. When south
                                // differs both pieces start at y 0.046875, and the right one still
                                // tops out at 0.453125.
                                bool joinedEast = mask == (mask | Bitmask.E);
                                bool joinedSouth = mask == (mask | Bitmask.S);

                                //Left
                                cx += 0.046875f;
                                cxSize = 0.203125f;
                                if (joinedSouth)
                                {
                                    cySize = 0.25f;
                                }
                                else
                                {
                                    cy += 0.046875f;
                                    cySize = 0.203125f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                //Right
                                cx += 0.203125f;
                                cxSize = joinedEast ? 0.25f : 0.203125f;
                                cySize = joinedSouth ? 0.453125f : 0.40625f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Northeast corner only
                            else if (b == (b | BitmaskSides.ceNE))
                            {
                                // Single NE corner: the tall piece is on the left, from x 0 (or
                                // 0.046875 when west differs) to 0.25 and up to 0.453125. The
                                // short piece to its right spans x 0.25..0.453125 and ends at y
                                // 0.25.
                                bool joinedWest = mask == (mask | Bitmask.W);
                                bool joinedSouth = mask == (mask | Bitmask.S);

                                //Left
                                if (joinedWest)
                                {
                                    cxSize = 0.25f;
                                }
                                else
                                {
                                    cx += 0.046875f;
                                    cxSize = 0.203125f;
                                }
                                if (joinedSouth)
                                {
                                    cySize = 0.453125f;
                                }
                                else
                                {
                                    cy += 0.046875f;
                                    cySize = 0.40625f;
                                }

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                //Right
                                if (joinedWest)
                                {
                                    cx += 0.25f;
                                    cxSize -= 0.046875f;
                                }
                                else
                                {
                                    cx += 0.203125f;
                                }
                                cySize = joinedSouth ? 0.25f : 0.203125f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Southwest corner only
                            else if (b == (b | BitmaskSides.ceSW))
                            {
                                // Single SW corner: the short piece is top-left (x 0.046875..0.25,
                                // from y 0.25 up to 0.5, or 0.453125 when north differs). The tall
                                // piece to its right is moved down by 0.203125 to start at y
                                // 0.046875.
                                bool joinedEast = mask == (mask | Bitmask.E);
                                bool joinedNorth = mask == (mask | Bitmask.N);

                                //Left
                                cx += 0.046875f;
                                cy += 0.25f;
                                cxSize = 0.203125f;
                                cySize = joinedNorth ? 0.25f : 0.203125f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                //Right
                                cx += 0.203125f;
                                cxSize = joinedEast ? 0.25f : 0.203125f;
                                cy -= 0.203125f;
                                cySize = joinedNorth ? 0.453125f : 0.40625f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                            //Southeast corner only
                            else if (b == (b | BitmaskSides.ceSE))
                            {
                                // Single SE corner: the tall piece is on the left, starting at y
                                // 0.046875. The short piece to its right is moved up by 0.203125
                                // to start at y 0.25.
                                bool joinedWest = mask == (mask | Bitmask.W);
                                bool joinedNorth = mask == (mask | Bitmask.N);

                                //Left
                                if (joinedWest)
                                {
                                    cxSize = 0.25f;
                                }
                                else
                                {
                                    cx += 0.046875f;
                                    cxSize = 0.203125f;
                                }
                                cy += 0.046875f;
                                cySize = joinedNorth ? 0.453125f : 0.40625f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);

                                //Right
                                if (joinedWest)
                                {
                                    cx += 0.25f;
                                    cxSize -= 0.046875f;
                                }
                                else
                                {
                                    cx += 0.203125f;
                                }
                                cy += 0.203125f;
                                cySize = joinedNorth ? 0.25f : 0.203125f;

                                AddCenter(uv, block.texIndex, cx, cy, cxSize, cySize, isBack);
                            }
                        }

                        //Borders

                        if (block.border != null)
                        {
                            //North
                            if (block.border.hasNorth && mask != (mask | Bitmask.N))
                            {
                                // The step-3 border strips use the same placement as in the
                                // three-side paths: north above the top edge, south below the
                                // bottom edge, west and east outside the side edges. Each is drawn
                                // only where the same block does not continue.
                                uv = block.border.Random_tN(seed);

                                AddBorderVertice(new Vector3(posX, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY + 0.5f + uv.heightCalculated + block.border.northOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasNorth && mask != (mask | Bitmask.S))
                            {
                                uv = block.border.Random_tS(seed);

                                AddBorderVertice(new Vector3(posX, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - uv.heightCalculated - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX, posY - block.border.southOffset), isBack);
                                AddBorderVertice(new Vector3(posX + 0.5f, posY - block.border.southOffset), isBack);

                                AddBorderTriangles(isBack);

                                AddBorderUVs(uv, isBack);
                            }
                            if (block.border.hasSides)
                            {
                                //Sides
                                if (mask != (mask | Bitmask.W))
                                {
                                    uv = block.border.Random_tW(seed);

                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX - uv.widthCalculated - block.border.westOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX - block.border.westOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                                if (mask != (mask | Bitmask.E))
                                {
                                    uv = block.border.Random_tE(seed);

                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + block.border.eastOffset, posY + 0.5f), isBack);
                                    AddBorderVertice(new Vector3(posX + 0.5f + uv.widthCalculated + block.border.eastOffset, posY + 0.5f), isBack);

                                    AddBorderTriangles(isBack);

                                    AddBorderUVs(uv, isBack);
                                }
                            }
                        }
                    }

                    //Coverage
                    if (!isBack && !isBack && cellData.coverage > 0)
                    {
                        // Front coverage after the isolated tile or step 3. Left and right come
                        // from the west and east cells. Each falls back to the cell one row up
                        // when it has no coverage and that cell passes IsDiagonalNE (left) or
                        // IsDiagonalNW (right). The same four-way tile choice as the coverage-only
                        // branch follows.
                        CoverageID currentCoverage = (CoverageID)cellData.coverage;
                        Coverage c = ItemDatabase.Instance.GetItem<Coverage>((int)cellData.coverage);

                        // *T*
                        // L**
                        // ***
                        MapBlockData sideCoverageData;
                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out sideCoverageData);

                        CoverageID leftCoverage = (CoverageID)sideCoverageData.coverage;

                        if (leftCoverage == 0 && IsDiagonalNE(x - 1, y + 1, block, toPlace, false))
                        {
                            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out sideCoverageData);
                            leftCoverage = (CoverageID)sideCoverageData.coverage;
                        }

                        // *T*
                        // L*R
                        // ***
                        toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out sideCoverageData);

                        CoverageID rightCoverage = (CoverageID)sideCoverageData.coverage;

                        if (rightCoverage == 0 && IsDiagonalNW(x + 1, y + 1, block, toPlace, false))
                        {
                            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out sideCoverageData);
                            rightCoverage = (CoverageID)sideCoverageData.coverage;
                        }

                        if (leftCoverage == currentCoverage && rightCoverage == currentCoverage)
                        {
                            uv = c.border.Random_tN(seed);
                        }
                        else if (leftCoverage == currentCoverage && rightCoverage != currentCoverage)
                        {
                            uv = c.border.Random_rcN(seed);
                        }
                        else if (leftCoverage != currentCoverage && rightCoverage == currentCoverage)
                        {
                            uv = c.border.Random_lcN(seed);
                        }
                        else if (leftCoverage != currentCoverage && rightCoverage != currentCoverage)
                        {
                            uv = c.border.Random_lrcN(seed);
                        }

                        //0 Bottom Left
                        AddCoverageVertice(new Vector3(posX, posY + c.border.northOffset, 0f));
                        //1 Bottom Right
                        AddCoverageVertice(new Vector3(posX + blockSize, posY + c.border.northOffset, 0f));
                        //2 Top Left
                        AddCoverageVertice(new Vector3(posX, posY + uv.heightCalculated + c.border.northOffset, 0f));
                        //3 Top Right
                        AddCoverageVertice(new Vector3(posX + blockSize, posY + uv.heightCalculated + c.border.northOffset, 0f));

                        //4 Triangles
                        AddCoverageTriangles();

                        //5 UVs
                        AddCoverageUVs(uv);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one axis-aligned quad with its lower-left corner at (cx, cy) and the given size. The
    /// full uv rectangle is mapped onto the quad whatever its size.
    /// </summary>
    private void AddCenter(UV uv, int texIndex, float cx, float cy, float cxSize, float cySize, bool isBack)
    {
        //0 Bottom Left
        AddVertice(new Vector3(cx, cy), isBack);
        //1 Bottom Right
        AddVertice(new Vector3(cx + cxSize, cy), isBack);
        //2 Top Left
        AddVertice(new Vector3(cx, cy + cySize), isBack);
        //3 Top Right
        AddVertice(new Vector3(cx + cxSize, cy + cySize), isBack);

        //5 UVs
        AddUVs(uv, texIndex, isBack);

        //4 Triangles
        AddTriangles(isBack);
    }

    #endregion Render Functions

    #region Add Meshes

    /// <summary>
    /// Sends a main-layer vertex to the back or front list. Callers add four per quad in the order
    /// bottom-left, bottom-right, top-left, top-right, which AddTriangles relies on.
    /// </summary>
    private void AddVertice(Vector3 pos, bool isBack)
    {
        if (isBack)
        {
            verticesBack.Add(pos);
        }
        else
        {
            verticesBlock.Add(pos);
        }
    }

    /// <summary>
    /// Same routing for border vertices, into the back or front border list.
    /// </summary>
    private void AddBorderVertice(Vector3 pos, bool isBack)
    {
        if (isBack)
        {
            verticesBackBorder.Add(pos);
        }
        else
        {
            verticesFrontBorder.Add(pos);
        }
    }

    /// <summary>
    /// Coverage has a single list because coverage is only drawn for the front layer.
    /// </summary>
    private void AddCoverageVertice(Vector3 pos)
    {
        verticesCoverage.Add(pos);
    }
    
    /// <summary>
    /// Each of the four UVs holds the tile's x and y in the first two components, the block's
    /// texIndex in z and the tile's own texIndex in w. Passing this Vector4 list to SetUVs channel
    /// 0 stores all four components in the mesh.
    /// </summary>
    private void AddUVs(UV uv, int blockTexIndex, bool isBack)
    {
        if (isBack)
        {
            uvsBack.Add(new Vector4(uv.x1, uv.y1, blockTexIndex, uv.texIndex));
            uvsBack.Add(new Vector4(uv.x2, uv.y2, blockTexIndex, uv.texIndex));
            uvsBack.Add(new Vector4(uv.x3, uv.y3, blockTexIndex, uv.texIndex));
            uvsBack.Add(new Vector4(uv.x4, uv.y4, blockTexIndex, uv.texIndex));
        }
        else
        {
            uvsBlock.Add(new Vector4(uv.x1, uv.y1, blockTexIndex, uv.texIndex));
            uvsBlock.Add(new Vector4(uv.x2, uv.y2, blockTexIndex, uv.texIndex));
            uvsBlock.Add(new Vector4(uv.x3, uv.y3, blockTexIndex, uv.texIndex));
            uvsBlock.Add(new Vector4(uv.x4, uv.y4, blockTexIndex, uv.texIndex));
        }
    }

    /// <summary>
    /// Variant without texture indices: only x and y are set, and z and w are 0.
    /// </summary>
    private void AddUVs(UV uv, bool isBack)
    {
        //4 UVs
        if (isBack)
        {
            uvsBack.Add(new Vector4(uv.x1, uv.y1));
            uvsBack.Add(new Vector4(uv.x2, uv.y2));
            uvsBack.Add(new Vector4(uv.x3, uv.y3));
            uvsBack.Add(new Vector4(uv.x4, uv.y4));
        }
        else
        {
            uvsBlock.Add(new Vector4(uv.x1, uv.y1));
            uvsBlock.Add(new Vector4(uv.x2, uv.y2));
            uvsBlock.Add(new Vector4(uv.x3, uv.y3));
            uvsBlock.Add(new Vector4(uv.x4, uv.y4));
        }
    }

    /// <summary>
    /// Adds one prepared UV. The half-side code calls it four times per quad, once per vertex,
    /// which keeps the UV list aligned with the vertex list.
    /// </summary>
    private void AddSingleUV(Vector4 pos, bool isBack)
    {
        if (isBack)
        {
            uvsBack.Add(pos);
        }
        else
        {
            uvsBlock.Add(pos);
        }
    }

    /// <summary>
    /// Border UVs set z to 0 and put the tile's texIndex in w.
    /// </summary>
    private void AddBorderUVs(UV uv, bool isBack)
    {
        //4 UVs
        if (isBack)
        {
            uvsBackBorder.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
            uvsBackBorder.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
            uvsBackBorder.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
            uvsBackBorder.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));
        }
        else
        {
            uvsFrontBorder.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
            uvsFrontBorder.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
            uvsFrontBorder.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
            uvsFrontBorder.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));
        }
    }

    /// <summary>
    /// Coverage UVs follow the border layout: z is 0 and w holds the tile's texIndex.
    /// </summary>
    private void AddCoverageUVs(UV uv)
    {
        //4 UVs
        uvsCoverage.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
        uvsCoverage.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
        uvsCoverage.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
        uvsCoverage.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));
    }
    
    /// <summary>
    /// Indices come from the current vertex count, so this has to run after the quad's four
    /// vertices are added. After the first quad Count is 4, giving triangles 0,2,1 and 2,3,1; after
    /// the second, 4,6,5 and 6,7,5. Each triangle is wound clockwise, which Unity treats as
    /// front-facing.
    /// </summary>
    private void AddTriangles(bool isBack)
    {
        if (isBack)
        {
            trianglesBack.Add(verticesBack.Count - 4);
            trianglesBack.Add(verticesBack.Count - 2);
            trianglesBack.Add(verticesBack.Count - 3);

            trianglesBack.Add(verticesBack.Count - 2);
            trianglesBack.Add(verticesBack.Count - 1);
            trianglesBack.Add(verticesBack.Count - 3);
        }
        else
        {
            trianglesBlock.Add(verticesBlock.Count - 4);
            trianglesBlock.Add(verticesBlock.Count - 2);
            trianglesBlock.Add(verticesBlock.Count - 3);

            trianglesBlock.Add(verticesBlock.Count - 2);
            trianglesBlock.Add(verticesBlock.Count - 1);
            trianglesBlock.Add(verticesBlock.Count - 3);
        }
    }

    /// <summary>
    /// Same index pattern as AddTriangles, taken from the chosen border vertex list.
    /// </summary>
    private void AddBorderTriangles(bool isBack)
    {
        if (isBack)
        {
            trianglesBackBorder.Add(verticesBackBorder.Count - 4);
            trianglesBackBorder.Add(verticesBackBorder.Count - 2);
            trianglesBackBorder.Add(verticesBackBorder.Count - 3);

            trianglesBackBorder.Add(verticesBackBorder.Count - 2);
            trianglesBackBorder.Add(verticesBackBorder.Count - 1);
            trianglesBackBorder.Add(verticesBackBorder.Count - 3);
        }
        else
        {
            trianglesFrontBorder.Add(verticesFrontBorder.Count - 4);
            trianglesFrontBorder.Add(verticesFrontBorder.Count - 2);
            trianglesFrontBorder.Add(verticesFrontBorder.Count - 3);

            trianglesFrontBorder.Add(verticesFrontBorder.Count - 2);
            trianglesFrontBorder.Add(verticesFrontBorder.Count - 1);
            trianglesFrontBorder.Add(verticesFrontBorder.Count - 3);
        }
    }

    /// <summary>
    /// Same index pattern, using the coverage vertex list.
    /// </summary>
    private void AddCoverageTriangles()
    {
        trianglesCoverage.Add(verticesCoverage.Count - 4);
        trianglesCoverage.Add(verticesCoverage.Count - 2);
        trianglesCoverage.Add(verticesCoverage.Count - 3);

        trianglesCoverage.Add(verticesCoverage.Count - 2);
        trianglesCoverage.Add(verticesCoverage.Count - 1);
        trianglesCoverage.Add(verticesCoverage.Count - 3);
    }

    /// <summary>
    /// Same index pattern, using the ore vertex list.
    /// </summary>
    private void AddOreTriangles()
    {
        trianglesOre.Add(verticesOre.Count - 4);
        trianglesOre.Add(verticesOre.Count - 2);
        trianglesOre.Add(verticesOre.Count - 3);

        trianglesOre.Add(verticesOre.Count - 2);
        trianglesOre.Add(verticesOre.Count - 1);
        trianglesOre.Add(verticesOre.Count - 3);
    }

    #endregion Add Meshes

    #region Bitmask Stuffs

    /// <summary>
    /// Decides whether the cell at (x, y) in the given layer sits at one of four corner shapes,
    /// using the presence and sameness of its eight neighbours.
    /// </summary>
    private bool IsDiagonalBlock(int x, int y, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        MapBlockData check;
        // A cell missing from toPlace is never a diagonal, and the method falls through to false.
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out check))
        {
            // An empty layer, a front cell with ore, or a front cell with OceanHole coverage
            // returns false before any neighbour is read.
            if(isBack && check.backBlock == 0)
            {
                return false;
            }
            else if(!isBack && check.block == 0)
            {
                return false;
            }
            else if (!isBack && check.ore > 0)
            {
                return false;
            }
            else if (!isBack && check.coverage == (ushort)CoverageID.OceanHole)
            {
                return false;
            }

            // The Block found here supplies only the allowDiagonalOnTopCorner and
            // allowDiagonalOnBottomCorner flags used in the final test.
            Block block = ItemDatabase.Instance.GetItem<Block>(isBack ? check.backBlock : check.block);

            // For each neighbour two facts are gathered. The first is whether toPlace has an entry
            // there at all (n, s, w, e, nw, ne, sw, se), even one whose block is 0. The second is
            // whether that entry's id in this layer equals the cell's (the Diag flags).
            bool n = false, e = false, s = false, w = false, nw = false, se = false, sw = false, ne = false;
            bool northDiag = false, southDiag = false, eastDiag = false, westDiag = false;
            bool northNWDiag = false, northNEDiag = false, southWDiag = false,southEDiag = false;

            MapBlockData northerCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out northerCheck)) // 2. Look at north (y+1) block
            {
                n = true;

                if (isBack)
                {
                    if (check.backBlock == northerCheck.backBlock)
                    {
                        northDiag = true;
                    }
                }
                else if (check.block == northerCheck.block)
                {
                    northDiag = true;
                }
            }
            MapBlockData southerCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out southerCheck)) // 5. Look at south (y-1)block
            {
                s = true;

                if (isBack)
                {
                    if (check.backBlock == southerCheck.backBlock)
                    {
                        southDiag = true;
                    }
                }
                else if (check.block == southerCheck.block)
                {
                    southDiag = true;
                }
            }
            MapBlockData westerCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out westerCheck)) // 1. Look at west (x-1) block
            {
                w = true;

                if (isBack)
                {
                    if (check.backBlock == westerCheck.backBlock)
                    {
                        westDiag = true;
                    }
                }
                else if (check.block == westerCheck.block)
                {
                    westDiag = true;
                }
            }
            MapBlockData easterCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out easterCheck))
            {
                e = true;

                if (isBack)
                {
                    if (check.backBlock == easterCheck.backBlock)
                    {
                        eastDiag = true;
                    }
                }
                else if (check.block == easterCheck.block)
                {
                    eastDiag = true;
                }
            }
            MapBlockData northWestCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out northWestCheck))
            {
                nw = true;

                if (isBack)
                {
                    if (check.backBlock == northWestCheck.backBlock)
                    {
                        northNWDiag = true;
                    }
                }
                else if (check.block == northWestCheck.block)
                {
                    northNWDiag = true;
                }
            }
            MapBlockData northEastCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out northEastCheck))
            {
                ne = true;

                if (isBack)
                {
                    if (check.backBlock == northEastCheck.backBlock)
                    {
                        northNEDiag = true;
                    }
                }
                else if (check.block == northEastCheck.block)
                {
                    northNEDiag = true;
                }
            }
            MapBlockData southWestCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out southWestCheck))
            {
                sw = true;

                if (isBack)
                {
                    if (check.backBlock == southWestCheck.backBlock)
                    {
                        southWDiag = true;
                    }
                }
                else if (check.block == southWestCheck.block)
                {
                    southWDiag = true;
                }
            }
            MapBlockData southEastCheck;
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out southEastCheck))
            {
                se = true;

                if (isBack)
                {
                    if (check.backBlock == southEastCheck.backBlock)
                    {
                        southEDiag = true;
                    }
                }
                else if (check.block == southEastCheck.block)
                {
                    southEDiag = true;
                }
            }

            // Four shapes qualify. First: no entry north or west, the same block south and east,
            // the same block south-west unless allowDiagonalOnTopCorner is set, and no entry
            // north-west. The other three apply the same pattern to the other corners, each with
            // its own diagonal-neighbour test; the two open-south shapes use
            // allowDiagonalOnBottomCorner.
            if (!n && !w && southDiag && eastDiag && (block.allowDiagonalOnTopCorner ? true : southWDiag) && !nw ||
                !n && !e && southDiag && westDiag && (block.allowDiagonalOnTopCorner ? true : southEDiag) && !ne ||
                !s && !w && northDiag && eastDiag && (block.allowDiagonalOnBottomCorner ? true : northNWDiag) && !sw ||
                !s && !e && northDiag && westDiag && (block.allowDiagonalOnBottomCorner ? true : northNEDiag) && !se)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds an eight-bit mask for the front layer, setting a bit for each neighbour whose block
    /// equals this cell's. Returns 0 when toPlace is null or the cell is empty. Example: dirt at
    /// (0,0), dirt at (0,1) and stone at (1,0) give only Bitmask.N.
    /// </summary>
    public byte GetFrontEqualBitmask(int x, int y, Dictionary<int, MapBlockData> toPlace)
    {
        byte mask = 0;

        if (toPlace == null)
        {
            return mask;
        }

        MapBlockData cellData;
        // A missing cell leaves the default value, so type is not above 0 and no neighbours are
        // examined.
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out cellData);
        ushort type = cellData.block;
        if (type > 0)
        {
            // 2. Look at north (y+1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out cellData);
            // Missing neighbours also come back as the default value, and they do not match
            // because type is above 0 at this point.
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.N);
            }

            // 5. Look at south (y-1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.S);
            }

            // 1. Look at west (x-1) and east (x+1) blocks
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.W);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.E);
            }

            //Diagonals
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.NW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.NE);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.SW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out cellData);
            if (cellData.block == type)
            {
                mask = (byte)(mask | Bitmask.SE);
            }
        }

        return mask;
    }

    /// <summary>
    /// Covers the same eight neighbours, but sets a bit for any non-empty block except
    /// InvisibleBlock, whatever its type; the centre cell only has to be non-empty. Example: dirt
    /// at (0,0), stone to the north and InvisibleBlock to the east give only N.
    /// </summary>
    public byte GetFrontAnyBitmask(int x, int y, Dictionary<int, MapBlockData> toPlace)
    {
        byte mask = 0;

        if (toPlace == null)
        {
            return mask;
        }

        MapBlockData cellData;
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out cellData);
        if (cellData.block > 0)
        {
            // 2. Look at north (y+1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.N);
            }

            // 5. Look at south (y-1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.S);
            }

            // 1. Look at west (x-1) and east (x+1) blocks
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.W);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.E);
            }

            //Diagonals
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.NW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.NE);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.SW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out cellData);
            if (cellData.block > 0 && cellData.block != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.SE);
            }
        }

        return mask;
    }

    /// <summary>
    /// Back-layer version of GetFrontEqualBitmask, comparing backBlock values.
    /// </summary>
    public byte GetBackEqualBitmask(int x, int y, Dictionary<int, MapBlockData> toPlace)
    {
        byte mask = 0;

        if (toPlace == null)
        {
            return mask;
        }

        MapBlockData cellData;
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out cellData);
        ushort type = cellData.backBlock;
        if (type > 0)
        {
            // 2. Look at north (y+1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.N);
            }

            // 5. Look at south (y-1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.S);
            }

            // 1. Look at west (x-1) and east (x+1) blocks
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.W);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.E);
            }

            //Diagonals
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.NW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.NE);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.SW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out cellData);
            if (cellData.backBlock == type)
            {
                mask = (byte)(mask | Bitmask.SE);
            }
        }

        return mask;
    }

    /// <summary>
    /// Back-layer version of GetFrontAnyBitmask, counting any non-empty backBlock except
    /// InvisibleBlock.
    /// </summary>
    public byte GetBackAnyBitmask(int x, int y, Dictionary<int, MapBlockData> toPlace)
    {
        byte mask = 0;

        if (toPlace == null)
        {
            return mask;
        }

        MapBlockData cellData;
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out cellData);
        if (cellData.backBlock > 0)
        {
            // 2. Look at north (y+1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.N);
            }

            // 5. Look at south (y-1) block
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.S);
            }

            // 1. Look at west (x-1) and east (x+1) blocks
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.W);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.E);
            }

            //Diagonals
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.NW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.NE);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.SW);
            }
            toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out cellData);
            if (cellData.backBlock > 0 && cellData.backBlock != (ushort)BlockID.InvisibleBlock)
            {
                mask = (byte)(mask | Bitmask.SE);
            }
        }

        return mask;
    }

    /// <summary>
    /// Tests whether the cell at (x, y) forms a NW diagonal. Both masks are computed there, and
    /// Bitmask.CheckForbiddenNW must accept the any-block mask. The same-block mask then has to
    /// pass the plain check when block.mask.hasDiagonals is set, or the connected check when
    /// hasConnectedDiagonals is set. The flags come from the block argument, which RenderBlock
    /// passes as the cell being rendered.
    /// </summary>
    public bool IsDiagonalNW(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);
        // With a null toPlace both masks are 0, so the result depends only on how the Bitmask
        // checks treat an empty mask.
        byte mask2 = isBack ? GetBackAnyBitmask(x, y, toPlace) : GetFrontAnyBitmask(x, y, toPlace);

        if (Bitmask.CheckForbiddenNW(mask2))
        {
            if(block.mask.hasDiagonals && Bitmask.CheckDiagonalNW(mask) || block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedNW(mask))
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as IsDiagonalNW for the NE direction.
    /// </summary>
    public bool IsDiagonalNE(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);
        byte mask2 = isBack ? GetBackAnyBitmask(x, y, toPlace) : GetFrontAnyBitmask(x, y, toPlace);

        if (Bitmask.CheckForbiddenNE(mask2))
        {
            if (block.mask.hasDiagonals && Bitmask.CheckDiagonalNE(mask) || block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedNE(mask))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as IsDiagonalNW for the SW direction.
    /// </summary>
    public bool IsDiagonalSW(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);
        byte mask2 = isBack ? GetBackAnyBitmask(x, y, toPlace) : GetFrontAnyBitmask(x, y, toPlace);

        if (Bitmask.CheckForbiddenSW(mask2))
        {
            if (block.mask.hasDiagonals && Bitmask.CheckDiagonalSW(mask) || block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedSW(mask))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as IsDiagonalNW for the SE direction.
    /// </summary>
    public bool IsDiagonalSE(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);
        byte mask2 = isBack ? GetBackAnyBitmask(x, y, toPlace) : GetFrontAnyBitmask(x, y, toPlace);

        if (Bitmask.CheckForbiddenSE(mask2))
        {
            if (block.mask.hasDiagonals && Bitmask.CheckDiagonalSE(mask) || block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedSE(mask))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the border has north diagonals and the same-block mask at (x, y) has no S,
    /// W or NW bit, plus either SW without SE, or NE without E and N. It uses only the equal mask.
    /// block.border has to be non-null; RenderBlock calls this only inside its border check.
    /// </summary>
    public bool IsDiagonalBorderNW(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        if (block.border.hasNorthDiagonals)
        {
            byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);

            //isDiagonalNW
            if (mask != (mask | Bitmask.S) && mask != (mask | Bitmask.W) && mask != (mask | Bitmask.NW))
            {
                if (mask == (mask | Bitmask.SW) && mask != (mask | Bitmask.SE) || mask == (mask | Bitmask.NE) && mask != (mask | Bitmask.E) && mask != (mask | Bitmask.N))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Mirror of IsDiagonalBorderNW. It needs no S, E or NE bit, then either SE without SW, or NW
    /// without W and N.
    /// </summary>
    public bool IsDiagonalBorderNE(int x, int y, Block block, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        if (block.border.hasNorthDiagonals)
        {
            byte mask = isBack ? GetBackEqualBitmask(x, y, toPlace) : GetFrontEqualBitmask(x, y, toPlace);

            //isDiagonalNE
            if (mask != (mask | Bitmask.S) && mask != (mask | Bitmask.E) && mask != (mask | Bitmask.NE))
            {
                if (mask == (mask | Bitmask.SE) && mask != (mask | Bitmask.SW) || mask == (mask | Bitmask.NW) && mask != (mask | Bitmask.W) && mask != (mask | Bitmask.N))
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion Bitmask Stuffs
}
