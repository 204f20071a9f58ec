/*
 * Draws one chunk layer as a pooled mesh. Outside code fills the vertex, triangle, UV and colour
 * lists; SetLayer picks the sorting layer, material, depth and which optional channels to upload;
 * UpdateMesh then copies the lists into the mesh and shows the object. For the terrain, building
 * and water sorting names, UpdateMesh also calls Refresh, which clones the mesh into the shadow
 * renderer and paints it with one shadow colour. In the map editor scene each renderer is
 * registered with the editor manager under a layer key so its visibility can be toggled, and
 * ReturnToPool deregisters it, empties the lists and hands it back.
 */
using Light2D;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChunkRenderer : MonoBehaviour
{
    /// <summary>
    /// Vertex positions for the next UpdateMesh, filled by outside code and emptied by Clear; the
    /// starting capacity only avoids early regrowth and does not limit the count.
    /// </summary>
    [NonSerialized]
    public List<Vector3> vertices = new List<Vector3>(256);

    /// <summary>
    /// Triangle indices into vertices, three per triangle, all for submesh 0; every index must be
    /// below vertices.Count when UpdateMesh uploads them.
    /// </summary>
    [NonSerialized]
    public List<int> triangles = new List<int>(1024);

    /// <summary>
    /// Four-component UVs for channel 0, uploaded on every UpdateMesh; the list should hold one
    /// entry per vertex.
    /// </summary>
    [NonSerialized]
    public List<Vector4> uvs = new List<Vector4>(256);

    /// <summary>
    /// Four-component values for UV channel 1, uploaded only when the current layer set
    /// useExtraValues.
    /// </summary>
    [NonSerialized]
    public List<Vector4> uvs2 = new List<Vector4>(256);

    /// <summary>
    /// Per-vertex colours, uploaded only when the layer set useColors (Water, MapLightMark,
    /// MapLight); for other layers the list is ignored.
    /// </summary>
    [NonSerialized]
    public List<Color32> colors = new List<Color32>(256);

    [Header("Chunk")]
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;

    [Header("Shadow")]
    public MeshRenderer meshRendererShadow;
    public MeshFilter meshFilterShadow;

    /// <summary>
    /// Shadow alpha for non-water layers; Refresh scales it to a byte, so 0.5 gives 127 after
    /// truncation.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float intensity;

    /// <summary>
    /// Plays the same role as intensity, but is used when the sorting name is Water.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float waterIntensity;


    /// <summary>
    /// Refresh packs this into two floats and writes them to every vertex of the shadow mesh's
    /// second UV channel.
    /// </summary>
    public Color AdditiveColor;

    //===========

    [HideInInspector]
    public RendererPool pool;

    /// <summary>
    /// Key of the shadow material obtained from CustomSprite in the last Refresh; it is released
    /// before the next one is requested.
    /// </summary>
    private CustomSprite.MaterialKey _materialKey;
    /// <summary>
    /// The main mesh the shadow copy was last cloned from; Refresh compares against it to decide
    /// whether a new copy is needed.
    /// </summary>
    private Mesh oldMesh;
    /// <summary>
    /// Set by UpdateMesh and cleared by Refresh after it re-clones the shadow mesh, so rebuilt
    /// geometry always gets a fresh shadow copy.
    /// </summary>
    private bool updated;
    /// <summary>
    /// Set by SetLayer; UpdateMesh uploads colors only when this is true, so the list may stay
    /// empty for other layers.
    /// </summary>
    private bool useColors;
    /// <summary>
    /// Set by SetLayer; UpdateMesh uploads uvs2 to channel 1 only when this is true.
    /// </summary>
    private bool useExtraValues;

    /// <summary>
    /// Logical layers passed to SetLayer; several share one Unity sorting name and one editor key,
    /// for example Building and BuildingBorder both register under Terrain.
    /// </summary>
    public enum SortingLayer
    {
        Terrain,
        TerrainBackground,
        TerrainBorder,
        TerrainBackgroundBorder,
        Platform,
        Ore,
        Coverage,
        Water,
        Blocked,
        BuildingMark,
        Building,
        BuildingBackground,
        BuildingBorder,
        BuildingBackgroundBorder,
        OcclusionBackBuilding,
        Occlusion,
        MapLightMark,
        MapLight,
        MusicMark,
        ShowName,
        NotSpawn,
        AirBlock
    }

    /// <summary>
    /// Editor key from the last SetLayer, used by UpdateMesh for visibility and by ReturnToPool for
    /// removal; it can differ from the value passed to SetLayer.
    /// </summary>
    private SortingLayer currentLayer;

    //=============
    private const string l_terrain = "Terrain";
    /// <summary>
    /// Unity sorting layer names assigned to meshRenderer; UpdateMesh and Refresh also compare the
    /// renderer's current name against these to decide on shadows.
    /// </summary>
    private const string l_terrainBackground = "TerrainBackground";
    private const string l_platform = "Platform";
    private const string l_ore = "Ore";
    private const string l_coverage = "Coverage";
    private const string l_water = "Water";
    private const string l_blocked = "Blocked";
    private const string l_musicMark = "MusicMark";
    private const string l_ShowName = "ShowName";
    private const string l_NotSpawn = "NotSpawn";
    private const string l_buildingMark = "BuildingMark";
    private const string l_building = "Building";
    private const string l_buildingBackground = "BuildingBackground";
    private const string l_mapLightMark = "MapLightMark";
    /// <summary>
    /// MapLight uses this name, which UpdateMesh does not check, so map light chunks get no shadow.
    /// </summary>
    private const string l_lighting = "Lighting";

    private const string l_airBlock = "AirBlock";

    /// <summary>
    /// 返回到对象池中，即使用完
    /// </summary>
    public void ReturnToPool()
    {
        // Hides the chunk and its shadow first, then removes it from the editor using
        // currentLayer, which must still hold the key from SetLayer, before Clear empties the
        // buffers; the uploaded mesh stays until the next UpdateMesh.
        gameObject.SetActive(false);
        meshRendererShadow.enabled = false;
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Remove(this);
        }
        Clear();
        pool.ReturnToPool(this);
    }

    /// <summary>
    /// 设置实际物品层级，包括实体Sorting、阴影材质、物体位置、是否使用Color、是否使用额外UV等
    /// </summary>
    public void SetLayer(SortingLayer sortingLayer,ChunkID chunkID)
    {
        // Each case sets the sorting name, material, z depth, which optional channels to upload
        // and the editor key. Only Terrain, Water and Building assign a shadow material; other
        // layers keep whatever shadow material the renderer already had. A value outside the enum
        // reaches default and changes nothing.
        switch (sortingLayer)
        {
            case SortingLayer.Terrain:
                meshRenderer.sortingLayerName = l_terrain;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;
                meshRendererShadow.sharedMaterial = Region.Instance.blockShadowMat;

                // z decreases by 0.000001 per chunk column and 0.004096 per chunk row, so chunks
                // keep distinct depths; for chunk (3, 2), z = -0.000003 - 0.008192 = -0.008195.
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                useExtraValues = true;
                // Registration uses currentLayer rather than the argument; every case except
                // MapLight repeats this step.
                currentLayer = SortingLayer.Terrain;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.TerrainBackground:
                meshRenderer.sortingLayerName = l_terrainBackground;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;

                // Background tiles get 9.9 added to z; chunk (3, 2) lands at 9.891805.
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 9.9f);

                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.TerrainBorder:
                // Border variants reuse the base layer's sorting name and editor key, but swap in
                // borderMat and set no shadow material.
                meshRenderer.sortingLayerName = l_terrain;
                meshRenderer.sharedMaterial = Region.Instance.borderMat;

                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.Terrain;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.TerrainBackgroundBorder:
                meshRenderer.sortingLayerName = l_terrainBackground;
                meshRenderer.sharedMaterial = Region.Instance.borderMat;

                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 9.9f);

                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Platform:
                meshRenderer.sortingLayerName = l_platform;
                meshRenderer.sharedMaterial = Region.Instance.borderMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.Platform;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Ore:
                meshRenderer.sortingLayerName = l_ore;
                meshRenderer.sharedMaterial = Region.Instance.oreMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                // Ore uploads neither colours nor uvs2, only positions, triangles and channel 0
                // UVs.
                useExtraValues = false;
                currentLayer = SortingLayer.Ore;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Coverage:
                meshRenderer.sortingLayerName = l_coverage;
                meshRenderer.sharedMaterial = Region.Instance.coverageMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.Coverage;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Water:
                meshRenderer.sortingLayerName = l_water;
                meshRenderer.sharedMaterial = Region.Instance.waterMat;
                meshRendererShadow.sharedMaterial = Region.Instance.waterShadowMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                // Water uploads per-vertex colours to the main mesh, but Refresh overwrites the
                // colours in the shadow copy.
                useColors = true;
                useExtraValues = false;
                currentLayer = SortingLayer.Water;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Blocked:
                meshRenderer.sortingLayerName = l_blocked;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = false;
                useExtraValues = true;

                currentLayer = SortingLayer.Blocked;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.MusicMark:
                meshRenderer.sortingLayerName = l_musicMark;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;

                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.MusicMark;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.ShowName:
                meshRenderer.sortingLayerName = l_ShowName;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;

                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.ShowName;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.NotSpawn:
                meshRenderer.sortingLayerName = l_NotSpawn;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.NotSpawn;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.BuildingMark:
                meshRenderer.sortingLayerName = l_buildingMark;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.BuildingMark;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Building:
                meshRenderer.sortingLayerName = l_building;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;
                meshRendererShadow.sharedMaterial = Region.Instance.blockShadowMat;
                // Buildings get +3 on z for the same chunk, between terrain (offset 0) and
                // building backgrounds (offset 6).
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 3);
                useColors = false;
                useExtraValues = true;
                // Building chunks share the Terrain editor key, so toggling Terrain in the editor
                // also hides them.
                currentLayer = SortingLayer.Terrain;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.BuildingBackground:
                meshRenderer.sortingLayerName = l_buildingBackground;
                meshRenderer.sharedMaterial = Region.Instance.blockMat;

                // Offset 6 puts building backgrounds between buildings at 3 and terrain
                // backgrounds at 9.9 on the z axis.
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 6.0f);
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.BuildingBorder:
                meshRenderer.sortingLayerName = l_building;
                meshRenderer.sharedMaterial = Region.Instance.borderMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 3.0f);
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.Terrain;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.BuildingBackgroundBorder:
                meshRenderer.sortingLayerName = l_buildingBackground;
                meshRenderer.sharedMaterial = Region.Instance.borderMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096) + 6.0f);
                useColors = false;
                useExtraValues = true;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.OcclusionBackBuilding:
                meshRenderer.sortingLayerName = l_terrainBackground;
                meshRenderer.sharedMaterial = Region.Instance.occlusionMat;

                // Occlusion meshes use a fixed z that ignores the chunk, 0.001 past the building
                // background offset of 6.
                transform.position = new Vector3(0, 0, (6.001f));

                useColors = false;
                useExtraValues = false;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.Occlusion:
                meshRenderer.sortingLayerName = l_buildingBackground;
                meshRenderer.sharedMaterial = Region.Instance.occlusionMat;
                // Fixed z of 3.001, 0.001 past the building offset of 3, the same for every chunk.
                transform.position =
                    new Vector3(0, 0, (3.001f));

                useColors = false;
                useExtraValues = false;
                currentLayer = SortingLayer.TerrainBackground;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.MapLightMark:
                meshRenderer.sortingLayerName = l_mapLightMark;
                meshRenderer.sharedMaterial = Region.Instance.mapLightMarkMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = true;
                useExtraValues = false;

                currentLayer = SortingLayer.MapLightMark;
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                {
                    MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                }
                break;
            case SortingLayer.MapLight:
                // Uses the Lighting sorting name and, unlike every other case, is not registered
                // with the map editor.
                meshRenderer.sortingLayerName = l_lighting;
                meshRenderer.sharedMaterial = Region.Instance.mapLightMat;
                transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                useColors = true;
                useExtraValues = false;

                currentLayer = SortingLayer.MapLight;
                break;
            case SortingLayer.AirBlock:
                {
                    meshRenderer.sortingLayerName = l_airBlock;
                    meshRenderer.sharedMaterial = Region.Instance.borderMat;

                    transform.position =
                    new Vector3(0, 0, chunkID.x * (-0.000001f) + chunkID.y * (-0.000001f * 4096));

                    useColors = false;
                    useExtraValues = true;
                    currentLayer = SortingLayer.AirBlock;
                    if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                    {
                        MapEditor.MapEditorManager.Instance.blockLayers[currentLayer].Add(this);
                    }
                }
                break;

            default:
                return;
        }
    }

    /// <summary>
    /// 设置实体顺序
    /// </summary>
    public void SetOrder(int order)
    {
        // Orders this chunk against others on the same sorting layer; the shadow renderer's order
        // is not changed.
        meshRenderer.sortingOrder = order;
    }


    /// <summary>
    /// 用chunk中的顶点信息更新网格
    /// </summary>
    public void UpdateMesh()
    {
        // Clearing first drops the old triangles, so a shorter vertex list does not leave indices
        // past its end; reading meshFilter.mesh gives this renderer its own mesh instance rather
        // than editing a shared asset.
        meshFilter.mesh.Clear();

        meshFilter.mesh.SetVertices(vertices);
        meshFilter.mesh.SetTriangles(triangles, 0);

        // Channel 0 is always written; channel 1 and colours are written only when SetLayer
        // enabled them.
        meshFilter.mesh.SetUVs(0, uvs);
        if (useExtraValues)
            meshFilter.mesh.SetUVs(1, uvs2);
        if (useColors)
            meshFilter.mesh.SetColors(colors);

        // In the editor, visibility follows the toggle for currentLayer, and it is set before the
        // object is activated.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            meshRenderer.enabled = MapEditor.MapEditorManager.Instance.GetLayerVisibility(currentLayer);
        }
        gameObject.SetActive(true);
        // Marks the geometry as changed so the following Refresh re-clones the shadow mesh.
        updated = true;
        // Only the Terrain, Building and Water sorting names get shadows, which covers the
        // Terrain, TerrainBorder, Building, BuildingBorder and Water cases.
        if (meshRenderer.sortingLayerName == l_terrain || meshRenderer.sortingLayerName == l_building || meshRenderer.sortingLayerName == l_water)
            Refresh();
    }

    private  void Refresh()
    {
        // Refresh is called only from UpdateMesh after updated is set, so the copy branch below
        // runs each time; the mesh comparison also catches a swapped mesh.
        meshRendererShadow.enabled = true;
        if (updated || meshFilter.mesh != oldMesh)
        {
            // The previous copy is destroyed before cloning so each rebuild does not leave an
            // orphan mesh; the clone carries the main mesh's vertices, triangles and UVs.
            if (meshFilterShadow.mesh != null)
                Destroy(meshFilterShadow.mesh);
            meshFilterShadow.mesh = Instantiate(meshFilter.sharedMesh);
            meshFilterShadow.mesh.MarkDynamic();
            oldMesh = meshFilter.sharedMesh;
            updated = false;
        }

        // Gives back the shadow material taken on the previous Refresh before asking for a new one
        // keyed on the current texture.
        if(meshRenderer.sharedMaterial != null && _materialKey != null)
            CustomSprite.ReleaseMaterial(_materialKey);

        Texture t = null;
        // Water shadows use a dedicated texture; other layers reuse their main material's texture,
        // so the shadow samples the same image as the chunk.
        if (meshRenderer.sortingLayerName == l_water)
        {
            t = Region.Instance.waterShadowTex;
        }
        else
        {
            t = meshRenderer.sharedMaterial.mainTexture;
        }

        meshRendererShadow.sharedMaterial = CustomSprite.GetOrCreateMaterial(meshRendererShadow.sharedMaterial, t, out _materialKey);

        // Reuses the clone's colour array when its length matches the vertex count, else allocates
        // one. Every entry then gets the same black whose alpha comes from intensity or
        // waterIntensity; for example, 0.8 becomes (byte)204.0 = 204.
        Color32[] colors = meshFilterShadow.mesh.colors32;
        if (null == colors || colors.Length != meshFilterShadow.mesh.vertexCount)
        {
            colors = new Color32[meshFilterShadow.mesh.vertexCount];
        }
        Color32 shadowColor;
        if(meshRenderer.sortingLayerName == l_water)
            shadowColor = new Color32(0, 0, 0, (byte)(waterIntensity * 255));
        else
            shadowColor = new Color32(0, 0, 0, (byte)(meshRenderer.sortingLayerName == l_building? (intensity* 255) : (intensity*255)));
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = shadowColor;
        }
        meshFilterShadow.mesh.colors32 = colors;

        // AdditiveColor is squeezed into two floats, one from its full RGBA and one from its alpha
        // alone. Both are written as every vertex's uv2, replacing the uvs2 data the clone copied
        // into channel 1.
        float add0UV = Util.DecodeFloatRGBA((Vector4)AdditiveColor);
        float add1UV = Util.DecodeFloatRGBA(new Vector4(AdditiveColor.a, 0, 0));
        Vector2 additiveColor = new Vector2(add0UV, add1UV);
        Vector2[] uv2s = meshFilterShadow.mesh.uv2;

        // Sized to colors.Length, which equals the shadow mesh's vertex count.
        if (null == uv2s || uv2s.Length != colors.Length)
        {
            uv2s = new Vector2[colors.Length];
        }

        for (int i = 0; i < uv2s.Length; i++)
        {
            uv2s[i] = additiveColor;
        }
        meshFilterShadow.mesh.uv2 = uv2s;

    }
    private void Awake()
    {
        // Marks the main mesh as frequently updated, since UpdateMesh rewrites it whenever the
        // chunk changes.
        meshFilter.mesh.MarkDynamic();
    }
    /// <summary>
    /// 缓存设置清空
    /// </summary>
    public  void Clear()
    {
        // Only empties the CPU-side lists; List.Clear keeps capacity, so a pooled renderer refills
        // without reallocating, and the uploaded mesh is left as is.
        vertices.Clear();
        triangles.Clear();
        uvs.Clear();
        uvs2.Clear();
        colors.Clear();
    }

    public void SetVisibility(bool visible)
    {
        // Only the main renderer is toggled; the shadow renderer keeps its own enabled state.
        meshRenderer.enabled = visible;
    }
}
