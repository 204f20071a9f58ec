/*
 * Keeps parallax background layers (ground fields, plain clouds and rainy clouds) endlessly tiled
 * around a background camera by storing each layer as a linked list of sprite copies and moving
 * the far-end copy to the near end as the camera moves. Init must run first: it clones every
 * inspector sprite to both sides, reads the starting weather and applies the starting biome
 * without fading. Refresh, which scales movement by frame delta time, then wraps tiles, drifts
 * clouds and starts a staggered fade to a new biome whenever the reference biome differs from the
 * current one. Weather events and biome changes start coroutines that fade rainy clouds in or out.
 * The flags raining, stoppingRain and biomeInTransition are shared between Refresh, the event
 * handler and these coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every LinkedList in the *Planes arrays holds one layer's tiles ordered left to right by x, with
/// neighbours one tile width apart; wrapping, re-layout and fades all rely on First being the
/// leftmost tile and Last the rightmost.
/// </summary>
public class Background : MonoBehaviour
{
    /// <summary>
    /// Alpha change per second used by LayerTransition for both the fade-out and the fade-in; with
    /// 2, each half of a layer's swap lasts half a second.
    /// </summary>
    [Tooltip("Check this if this are loaded in the mapEditor scene")]
    public float biomeTransitionSpeed;

    /// <summary>
    /// One template renderer per field layer; its array index is the index used for the biome
    /// data's layers and for tinting, and the last index is coloured only through
    /// LastBackgroundColor.
    /// </summary>
    public SpriteRenderer[] fieldLayers;
    public SpriteRenderer[] cloudLayers;
    public SpriteRenderer[] rainyCloudLayers;
    /// <summary>
    /// Indexed like rainyCloudLayers; start is put on a layer's leftmost tile when rain begins and
    /// is replaced by cloud once that tile is wrapped back to the left.
    /// </summary>
    public CloudSprite[] rainyCloudSprites;

    /// <summary>
    /// Horizontal drift of plain clouds in units per TimeManager.Instance.SunDeltaTime, chosen by
    /// the current wind force.
    /// </summary>
    public float cloudWeakSpeed = 0;
    public float cloudNormalSpeed = 0;
    public float cloudStrongSpeed = 0;
    /// <summary>
    /// Per rainy layer drift scaled by Time.deltaTime; needs at least as many entries as
    /// rainyCloudLayers and is applied only while raining.
    /// </summary>
    public float[] rainyCloudSpeed;

    /// <summary>
    /// Its x position decides when tiles wrap, and ReinitializeRainyClouds also reads a Camera
    /// component from it.
    /// </summary>
    public Transform backgroundCamera;

    /// <summary>
    /// Both materials get their _MainTex replaced whenever a biome is set or transitioned to.
    /// </summary>
    public Material undergroundMaterial;
    public Material undergroundTopMaterial;

    public SpriteRenderer sandstormBack;

    /// <summary>
    /// World width of one tile per field layer; changes when a biome swaps the sprite or scale.
    /// </summary>
    float[] fieldWidth;
    /// <summary>
    /// How close the camera may come to a layer's outermost tile before a tile is moved from the
    /// other end.
    /// </summary>
    float[] fieldDistance;
    LinkedList<SpriteRenderer>[] fieldPlanes;

    float[] cloudWidth;
    float[] cloudDistance;
    LinkedList<SpriteRenderer>[] cloudPlanes;

    float[] rainyCloudWidth;
    float[] rainyCloudDistance;
    LinkedList<SpriteRenderer>[] rainyCloudPlanes;

    /// <summary>
    /// True from the start of rain until StopRain finishes; gates rainy cloud drift and the
    /// re-showing of wrapped rainy tiles.
    /// </summary>
    bool raining = false;
    /// <summary>
    /// True only while StopRain is fading clouds out, so Refresh and BiomeTransition do not make
    /// rainy tiles visible again.
    /// </summary>
    bool stoppingRain = false;
    /// <summary>
    /// Set by BiomeTransition and cleared only by the last layer's LayerTransition, so Refresh
    /// starts no second transition while one is running.
    /// </summary>
    bool biomeInTransition = false;
    /// <summary>
    /// Used as the key for BiomeDatabase lookups on rain and biome changes; stays None until a
    /// biome is applied.
    /// </summary>
    BiomeID currentBiome = BiomeID.None;
    bool haveRainyClouds = false;

    Color backgroundColor;
    Color lastBackgroundColor;
    /// <summary>
    /// Original sandstorm tint captured once in Init, so repeated background colour changes
    /// multiply from the same base.
    /// </summary>
    Color sandstormColor;

    /// <summary>
    /// Needs Init to have run, because the setter walks fieldPlanes.
    /// </summary>
    public Color BackgroundColor{
        get{ return backgroundColor; }
        set{
            backgroundColor = value;
            // Stops one short of the last layer, which LastBackgroundColor owns; each earlier
            // layer is blended from the background colour toward white with a factor that
            // Utils.Normalize derives from its index counted from the back.
            for (int i = 0; i < fieldPlanes.Length-1; i++)
            {
                foreach (var plane in fieldPlanes[i])
                {
                    plane.color = Color.Lerp(backgroundColor, Color.white, Utils.Normalize(fieldPlanes.Length - i, 0, fieldPlanes.Length));
                }
            }

            // Componentwise product of the saved sandstorm tint and the background colour; the
            // alpha is then copied from the current renderer so only the hue changes.
            Color sandstormBackColor = sandstormColor * backgroundColor;
            if(sandstormBack != null){
                sandstormBackColor.a = sandstormBack.color.a;
                sandstormBack.color = sandstormBackColor;
            }
        }
    }

    /// <summary>
    /// Sets the last field layer's tiles to exactly this colour, with no blend toward white.
    /// </summary>
    public Color LastBackgroundColor{
        get{ return lastBackgroundColor; }
        set{
            lastBackgroundColor = value;
            foreach (var plane in fieldPlanes[fieldPlanes.Length-1])
            {
                plane.color = lastBackgroundColor;
            }
        }
    }

    /// <summary>
    /// Must be called before Refresh or any colour or biome setter, because it allocates every tile
    /// list and width array they use.
    /// </summary>
    public void Init()
    {
        if(sandstormBack != null){
            // Captured before any tinting so BackgroundColor always multiplies from the inspector
            // colour.
            sandstormColor = sandstormBack.color;
        }
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            // Weather events are handled only in the Region scene; other scenes keep whatever
            // weather is chosen further down.
            GameManager.Instance.WeatherChange += WeatherChanged;
        }
        fieldPlanes = new LinkedList<SpriteRenderer>[fieldLayers.Length];
        for (int i = 0; i < fieldPlanes.Length; i++)
        {
            fieldPlanes[i] = new LinkedList<SpriteRenderer>();
        }
        cloudPlanes = new LinkedList<SpriteRenderer>[cloudLayers.Length];
        for (int i = 0; i < cloudPlanes.Length; i++)
        {
            cloudPlanes[i] = new LinkedList<SpriteRenderer>();
        }
        rainyCloudPlanes = new LinkedList<SpriteRenderer>[rainyCloudLayers.Length];
        for (int i = 0; i < rainyCloudPlanes.Length; i++)
        {
            rainyCloudPlanes[i] = new LinkedList<SpriteRenderer>();
        }

        fieldDistance = new float[fieldLayers.Length];
        fieldWidth = new float[fieldLayers.Length];
        // Each field layer gets its template plus two clones on each side, or three for layers 0
        // and 1, giving 5 or 7 tiles; with width 10 and the template at x 0 a plain layer covers
        // -20 to 20 and layers 0 and 1 cover -30 to 30.
        for (int i = 0; i < fieldLayers.Length; i++)
        {
            Sprite loadedSprite = fieldLayers[i].GetComponent<SpriteRenderer>().sprite;
            // Sprite bounds width times the template's horizontal scale; bounds 5 with scale 2
            // gives a 10 unit tile.
            fieldWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x) * fieldLayers[i].transform.localScale.x;
            fieldPlanes[i].AddFirst(fieldLayers[i]);
            // Each clone starts at the current leftmost tile, is shifted one width left and pushed
            // to the front, so First stays the leftmost tile.
            GameObject extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
            fieldPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
            fieldPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());

            // Layers 0 and 1 get a third tile on each side.
            if(i <= 1){
                extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
                extra.transform.SetParent(transform);
                extra.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
                fieldPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());
            }

            // The right-hand clones mirror the left ones, placed one width to the right of the
            // current Last.
            extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
            fieldPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
            fieldPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());

            if(i <= 1){
                extra = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
                extra.transform.SetParent(transform);
                extra.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
                fieldPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());
            }

            // Layers 0 and 1 wrap when the camera is within 2.5 tile widths of an end (25 for
            // width 10); other layers wrap within one width.
            if (i <= 1)
            {
                fieldDistance[i] = (fieldWidth[i] * 2.5f);
            }else{
                fieldDistance[i] = fieldWidth[i];
            }
        }


        cloudDistance = new float[cloudLayers.Length];
        cloudWidth = new float[cloudLayers.Length];
        for (int i = 0; i < cloudLayers.Length; i++)
        {
            Sprite loadedSprite = cloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            // Width is trimmed by 0.05 before scaling, so tiles are placed slightly closer than
            // their sprite width and overlap; bounds 8 and scale 2 give a spacing of 15.9 for a 16
            // unit sprite.
            cloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x - 0.05f) * cloudLayers[i].transform.localScale.x;
            // Every cloud layer gets two clones per side, five tiles in all.
            cloudPlanes[i].AddFirst(cloudLayers[i]);
            GameObject extra = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
            cloudPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
            cloudPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());

            extra = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
            cloudPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
            cloudPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());

            cloudDistance[i] = cloudWidth[i];
        }

        rainyCloudDistance = new float[rainyCloudLayers.Length];
        rainyCloudWidth = new float[rainyCloudLayers.Length];
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            Sprite loadedSprite = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            rainyCloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
            rainyCloudPlanes[i].AddFirst(rainyCloudLayers[i]);
            // Rainy tiles step 0.001 in z per position, higher to the left and lower to the right;
            // a template at z 5 yields 5.002, 5.001, 5, 4.999, 4.998, and Refresh keeps this ramp
            // when it wraps tiles.
            GameObject extra = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], extra.transform.position.y, extra.transform.position.z + 0.001f);
            rainyCloudPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].First.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], extra.transform.position.y, extra.transform.position.z + 0.002f);
            rainyCloudPlanes[i].AddFirst(extra.GetComponent<SpriteRenderer>());

            extra = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], extra.transform.position.y, extra.transform.position.z - 0.001f);
            rainyCloudPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());
            extra = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
            extra.transform.SetParent(transform);
            extra.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], extra.transform.position.y, extra.transform.position.z - 0.002f);
            rainyCloudPlanes[i].AddLast(extra.GetComponent<SpriteRenderer>());

            rainyCloudDistance[i] = rainyCloudWidth[i];
        }

        // Sunny unless the Region scene reports other weather, or the map editor map is set to
        // always rain or to cloudy.
        Weather weather = Weather.Sunny;
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            weather = GameManager.Instance.Weather;
        }
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            if (Region.Instance.map.rainType == Map.RainType.AlwaysRain || Region.Instance.map.rainType == Map.RainType.Cloudy)
            {
                weather = Weather.Rainy;
            }
        }
        // In sunny weather every rainy tile is made fully transparent white; otherwise their
        // colours are left as authored.
        if (weather == Weather.Sunny)
        {
            raining = false;
            for (int i = 0; i < rainyCloudLayers.Length; i++)
            {
                foreach (var plane in rainyCloudPlanes[i])
                {
                    plane.color = new Color(1, 1, 1, 0);
                }
            }
        }
        else
        {
            raining = true;
        }

        // Resetting to None lets any real scene biome pass the check below; the region generator
        // scene keeps None, so no biome is applied there.
        currentBiome = BiomeID.None;
        BiomeID biome = BiomeID.None;
        switch (SceneDefinitions.Instance.scene)
        {
            case SceneDefinitions.Scene.RegionGenerator:
                break;
            case SceneDefinitions.Scene.MapEditor:
                biome = Region.Instance.map.ReferenceBiome;
                break;
            case SceneDefinitions.Scene.Region:
                biome = Region.Instance.ReferenceBiome;
                break;
            default:
                break;
        }
        if (biome != BiomeID.None && biome != currentBiome)
        {
            // Applies the biome with no fade and without touching biomeInTransition.
            InstantSetBiome(biome);
        }
    }

    /// <summary>
    /// Each call wraps field, cloud and rainy tiles around the camera, drifts the clouds and starts
    /// a biome transition when the scene's reference biome has changed.
    /// </summary>
    public void Refresh()
    {
        for(int i = 0; i < fieldLayers.Length; i++)
        {
            bool reScale;
            // Loops until neither end needs a tile, so one call can move several tiles after a
            // jump; with width 10, distance 25, tiles from -30 to 30 and the camera at 10, Last
            // gives 20 < 25 so the -30 tile moves to 40, then 30 and 30 both clear 25 and the loop
            // ends.
            do
            {
                reScale = false;
                if (fieldPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < fieldDistance[i])
                {
                    SpriteRenderer extra = fieldPlanes[i].First.Value;
                    extra.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
                    fieldPlanes[i].RemoveFirst();
                    fieldPlanes[i].AddLast(extra);

                    reScale = true;
                }
                else if (backgroundCamera.position.x - fieldPlanes[i].First.Value.transform.position.x < fieldDistance[i])
                {
                    SpriteRenderer extra = fieldPlanes[i].Last.Value;
                    extra.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], extra.transform.position.y, extra.transform.position.z);
                    fieldPlanes[i].RemoveLast();
                    fieldPlanes[i].AddFirst(extra);

                    reScale = true;
                }
            } while (reScale == true);
        }

        // Cloud layers move at most one tile per call, unlike the field loop above.
        for (int i = 0; i < cloudLayers.Length; i++)
        {
            if (cloudPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < cloudDistance[i])
            {
                SpriteRenderer extra = cloudPlanes[i].First.Value;
                extra.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
                cloudPlanes[i].RemoveFirst();
                cloudPlanes[i].AddLast(extra);
            }
            else if (backgroundCamera.position.x - cloudPlanes[i].First.Value.transform.position.x < cloudDistance[i])
            {
                SpriteRenderer extra = cloudPlanes[i].Last.Value;
                extra.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], extra.transform.position.y, extra.transform.position.z);
                cloudPlanes[i].RemoveLast();
                cloudPlanes[i].AddFirst(extra);
            }
        }

        for(int i = 0; i < rainyCloudLayers.Length; i++)
        {
            if (rainyCloudPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < rainyCloudDistance[i])
            {
                SpriteRenderer extra = rainyCloudPlanes[i].First.Value;
                // A tile moved to the right sits one width past Last and 0.001 lower in z than
                // Last, keeping the depth ramp.
                extra.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], extra.transform.position.y, rainyCloudPlanes[i].Last.Value.transform.position.z - 0.001f);
                rainyCloudPlanes[i].RemoveFirst();
                rainyCloudPlanes[i].AddLast(extra);
            }
            else if (backgroundCamera.position.x - rainyCloudPlanes[i].First.Value.transform.position.x < rainyCloudDistance[i])
            {
                SpriteRenderer extra = rainyCloudPlanes[i].Last.Value;
                // A tile moved to the left takes a z 0.001 above the First it now precedes.
                extra.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], extra.transform.position.y, rainyCloudPlanes[i].First.Value.transform.position.z + 0.001f);
                rainyCloudPlanes[i].RemoveLast();
                rainyCloudPlanes[i].AddFirst(extra);
                // During rain in a biome with rainy clouds, a tile wrapped to the left is made
                // opaque unless rain is stopping, and a start sprite becomes the plain cloud
                // sprite; the biome lookup runs only when raining is true.
                if (raining && BiomeDatabase.Instance.biomes[currentBiome].haveRainyClouds)
                {
                    if (extra.color.a < 1 && !stoppingRain)
                    {
                        extra.color = new Color(1, 1, 1, 1);
                    }
                    if (extra.sprite == rainyCloudSprites[i].start){
                        extra.sprite = rainyCloudSprites[i].cloud;
                    }
                }
            }
        }
        // Rainy clouds drift only while raining, on Time.deltaTime rather than the SunDeltaTime
        // used by plain clouds.
        if(raining){
            for(int i = 0; i < rainyCloudLayers.Length; i++){
                foreach (var plane in rainyCloudPlanes[i])
                {
                    plane.transform.Translate(rainyCloudSpeed[i] * Time.deltaTime, 0, 0);
                }
            }
        }

        for (int i = 0; i < cloudLayers.Length; i++)
        {
            // The map editor always uses normal wind; other scenes read the game's current wind,
            // and a value not listed below leaves the clouds still.
            WindForce windSpeed = (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                    ? WindForce.Normal
                    : GameManager.Instance.Wind;
            switch (windSpeed)
            {
                case WindForce.Weak:
                    foreach (var plane in cloudPlanes[i])
                    {
                        plane.transform.Translate(cloudWeakSpeed * TimeManager.Instance.SunDeltaTime, 0, 0);
                    }
                    break;
                case WindForce.Normal:
                    foreach (var plane in cloudPlanes[i])
                    {
                        plane.transform.Translate(cloudNormalSpeed * TimeManager.Instance.SunDeltaTime, 0, 0);
                    }
                    break;
                case WindForce.Strong:
                    foreach (var plane in cloudPlanes[i])
                    {
                        plane.transform.Translate(cloudStrongSpeed * TimeManager.Instance.SunDeltaTime, 0, 0);
                    }
                    break;
                default:
                    break;
            }
        }

        // The region generator never changes biome; any scene other than the map editor reads
        // Region.Instance.ReferenceBiome, since the default case shares the Region branch.
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.RegionGenerator)
        {
            BiomeID biome = BiomeID.None;
            switch (SceneDefinitions.Instance.scene)
            {
                case SceneDefinitions.Scene.MapEditor:
                    biome = Region.Instance.map.ReferenceBiome;
                    break;
                case SceneDefinitions.Scene.Region:
                default:
                    biome = Region.Instance.ReferenceBiome;
                    break;
            }
            if (biome != BiomeID.None && biome != currentBiome)
            {
                // A change arriving mid-transition is not lost: currentBiome already holds the
                // target, so the difference is seen again on a later call once the flag clears.
                if (!biomeInTransition)
                {
                    BiomeTransition(biome);
                }
            }
        }
    }

    /// <summary>
    /// Swaps the underground textures at once, fades rainy clouds if the old and new biomes differ
    /// in having them, then fades every field layer with a delay of 0.04 s times its index; with
    /// four layers they start at 0, 0.04, 0.08 and 0.12 s.
    /// </summary>
    public void BiomeTransition(BiomeID toBiome)
    {
        BiomeData newBiome = BiomeDatabase.Instance.biomes[toBiome];
        undergroundMaterial.SetTexture("_MainTex", newBiome.underground);
        undergroundTopMaterial.SetTexture("_MainTex", newBiome.undergroundTop);
        this.haveRainyClouds = newBiome.haveRainyClouds;
        biomeInTransition = true;
        if (raining && !stoppingRain)
        {
            // Read before currentBiome is overwritten further down, so this is the biome being
            // left.
            bool lastBiomeHasRainyClouds = BiomeDatabase.Instance.biomes[currentBiome].haveRainyClouds;
            if (lastBiomeHasRainyClouds && !newBiome.haveRainyClouds)
            {
                // StopAllCoroutines halts every coroutine on this component, so an earlier show or
                // hide fade does not fight the new one; the layer fades are started only
                // afterwards.
                StopAllCoroutines();
                StartCoroutine(HideRainyCloud());
            }
            else if (!lastBiomeHasRainyClouds && newBiome.haveRainyClouds)
            {
                StopAllCoroutines();
                StartCoroutine(ShowRainyCloud());
            }
        }
        currentBiome = toBiome;
        int extraDelay;
        for (int i = 0; i < fieldPlanes.Length-1; i++)
        {
            extraDelay = i;
            StartCoroutine(LayerTransition(toBiome, i, extraDelay*0.04f));
        }
        // last plane
        extraDelay = fieldPlanes.Length - 1;
        // Only the last layer's coroutine gets endTransition, and with the largest delay it is the
        // last to start.
        StartCoroutine(LayerTransition(toBiome, fieldPlanes.Length-1, extraDelay * 0.04f, true));
    }

    /// <summary>
    /// Applies a biome without fading: textures, every field layer through SetLayer, and plain
    /// clouds made transparent when the biome has none.
    /// </summary>
    public void InstantSetBiome(BiomeID biome)
    {
        currentBiome = biome;
        BiomeData newBiome = BiomeDatabase.Instance.biomes[biome];
        undergroundMaterial.SetTexture("_MainTex", newBiome.underground);
        undergroundTopMaterial.SetTexture("_MainTex", newBiome.undergroundTop);
        this.haveRainyClouds = newBiome.haveRainyClouds;

        for (int i = 0; i < fieldPlanes.Length; i++)
        {
            SetLayer(biome, i);
        }
        if(!BiomeDatabase.Instance.biomes[currentBiome].haveClouds) {
            for(int i = 0; i < cloudLayers.Length; i++){
                foreach(var plane in cloudPlanes[i]){
                    plane.color = new Color(1, 1, 1, 0);
                }
            }
        }
    }

    /// <summary>
    /// Re-skins one field layer for a biome; a layer with no sprite is disabled instead, and its
    /// tiles keep their old positions.
    /// </summary>
    void SetLayer(BiomeID toBiome, int index)
    {
        BiomeData newBiome = BiomeDatabase.Instance.biomes[toBiome];
        Sprite sprite = newBiome.layers[index].sprite;
        if (sprite == null)
        {
            foreach (var renderer in fieldPlanes[index])
            {
                renderer.enabled = false;
            }
            return;
        }

        #region SET INSTANT
        // The middle tile keeps its x and the others are re-spaced around it by the new width; 5
        // tiles give centerIndex 2, so with the center at 0 and width 12 the tiles land at -24,
        // -12, 0, 12, 24.
        int centerIndex = fieldPlanes[index].Count / 2;
        float posX = fieldPlanes[index].ElementAt(centerIndex).transform.position.x;
        var plane = fieldPlanes[index].First;
        for (int i = 0; plane != null; plane = plane.Next, i++)
        {
            if (plane.Value.enabled == false)
            {
                plane.Value.enabled = true;
            }
            plane.Value.sprite = sprite;

            Vector3 localPosition = plane.Value.transform.localPosition;
            localPosition.y = newBiome.layers[index].yPosition;
            localPosition.z = newBiome.layers[index].zPosition;

            // Scale is (ScaleFactor(index) - 0.0003 * z) * z, never below 1; a ScaleFactor of 0.1
            // with z 20 gives (0.1 - 0.006) * 20 = 1.88, while z 5 gives 0.49, raised to 1.
            float scaleFactor = (newBiome.ScaleFactor(index) - 0.0003f * newBiome.layers[index].zPosition) * newBiome.layers[index].zPosition;
            if (scaleFactor < 1)
            {
                scaleFactor = 1;
            }
            plane.Value.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);

            // First is rescaled on the first pass, so this width already uses the new scale; every
            // tile gets the same scale, so the value holds for all of them.
            fieldWidth[index] = (sprite.bounds.max.x - sprite.bounds.min.x) * fieldPlanes[index].First.Value.transform.localScale.x;
            if (i < centerIndex)
            {
                localPosition.x = posX - fieldWidth[index] * (centerIndex - i);
            }
            else if (i > centerIndex)
            {
                localPosition.x = posX + fieldWidth[index] * (i - centerIndex);
            }
            plane.Value.transform.localPosition = localPosition;
        }

        // Every layer, including layers 0 and 1, now wraps at one tile width instead of the 2.5
        // Init gave them.
        fieldDistance[index] = fieldWidth[index];
        #endregion
    }

    /// <summary>
    /// After the delay, fades the layer out, swaps and re-lays its tiles as SetLayer does, then
    /// fades it back in; the whole colour, tint included, is copied from First to every tile.
    /// </summary>
    IEnumerator LayerTransition(BiomeID toBiome, int index, float delay, bool endTransition = false)
    {
        yield return new WaitForSeconds(delay);

        SpriteRenderer firstPlane = fieldPlanes[index].First.Value;
        Color color = firstPlane.color;
        LinkedListNode<SpriteRenderer> plane;
        // Each frame lowers alpha by deltaTime times biomeTransitionSpeed, so speed 2 at 60 frames
        // per second takes 30 frames from 1 to 0; the loop can only finish when that speed is
        // positive.
        while (color.a > 0)
        {
            color.a = Mathf.Clamp01(color.a - Time.deltaTime * biomeTransitionSpeed);
            plane = fieldPlanes[index].First;
            for (; plane != null; plane = plane.Next)
            {
                plane.Value.color = color;
            }
            yield return null;
        }

        BiomeData newBiome = BiomeDatabase.Instance.biomes[toBiome];
        Sprite sprite = newBiome.layers[index].sprite;
        // With no sprite the layer stays transparent and disabled, but the last layer still clears
        // biomeInTransition so later transitions can start.
        if (sprite == null)
        {
            plane = fieldPlanes[index].First;
            for (; plane != null; plane = plane.Next)
            {
                plane.Value.enabled = false;
            }
            if (endTransition)
            {
                biomeInTransition = false;
            }
            yield break;
        }

        // Computed with the old scale; the loop below recomputes it once First has its new scale.
        fieldWidth[index] = (sprite.bounds.max.x - sprite.bounds.min.x) * fieldPlanes[index].First.Value.transform.localScale.x;
        int centerIndex = fieldPlanes[index].Count / 2;
        float posX = fieldPlanes[index].ElementAt(centerIndex).transform.position.x;
        plane = fieldPlanes[index].First;
        for (int i = 0; plane != null; plane = plane.Next, i++){
            if (plane.Value.enabled == false)
            {
                plane.Value.enabled = true;
            }
            plane.Value.sprite = sprite;

            Vector3 localPosition = plane.Value.transform.localPosition;
            localPosition.y = newBiome.layers[index].yPosition;
            localPosition.z = newBiome.layers[index].zPosition;

            float scaleFactor = (newBiome.ScaleFactor(index) - 0.0003f * newBiome.layers[index].zPosition) * newBiome.layers[index].zPosition;
            if(scaleFactor < 1){
                scaleFactor = 1;
            }
            plane.Value.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            fieldWidth[index] = (sprite.bounds.max.x - sprite.bounds.min.x) * fieldPlanes[index].First.Value.transform.localScale.x;
            if (i < centerIndex){
                localPosition.x = posX - fieldWidth[index] * (centerIndex - i);
            }
            else if (i > centerIndex){
                localPosition.x = posX + fieldWidth[index] * (i - centerIndex);
            }
            plane.Value.transform.localPosition = localPosition;
        }

        fieldDistance[index] = fieldWidth[index];

        // Fades back up at the same rate, again giving every tile First's colour.
        while (color.a < 1)
        {   
            color.a = Mathf.Clamp01(color.a + Time.deltaTime * biomeTransitionSpeed);
            plane = fieldPlanes[index].First;
            for (; plane != null; plane = plane.Next)
            {
                plane.Value.color = color;
            }
            yield return null;
        }
        if (endTransition)
        {
            biomeInTransition = false;
        }
    }

    /// <summary>
    /// Rainy or cloudy weather starts rain and recentres the rainy tiles on the camera; in a biome
    /// with rainy clouds each layer's leftmost tile becomes an opaque start sprite, and the rest
    /// turn opaque as Refresh wraps them left. Any other weather fades rain out.
    /// </summary>
    void WeatherChanged(object sender, WeatherEventArgs args)
    {
        if (args.CurrentWeather == Weather.Rainy || args.CurrentWeather == Weather.Cloudy)
        {
            raining = true;
            ReinitializeRainyClouds();
            if (BiomeDatabase.Instance.biomes[currentBiome].haveRainyClouds)
            {
                for (int i = 0; i < rainyCloudPlanes.Length; i++)
                {
                    rainyCloudPlanes[i].First.Value.sprite = rainyCloudSprites[i].start;
                    rainyCloudPlanes[i].First.Value.color = new Color(1, 1, 1, 1);
                }
            }
        }
        else
        {
            StartCoroutine(StopRain());
        }
    }

    /// <summary>
    /// Recomputes the trimmed rainy widths, then lines up the first five tiles of each rainy layer
    /// centred on the camera's view, keeping their y and z; with camera x 100 and width 10 they sit
    /// at 80, 90, 100, 110, 120.
    /// </summary>
    void ReinitializeRainyClouds()
    {
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            Sprite loadedSprite = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            rainyCloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
        }

        // World x of the camera's viewport centre, taken 95 units in front of the camera.
        float cameraPositionX = backgroundCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 95)).x;

        for (int i = 0; i < rainyCloudPlanes.Length; i++)
        {
            int j = 0;
            // maximalIndex is 2, so tile j lands at cameraX - width * (2 - j); the loop expects at
            // least five tiles per list, which Init always builds.
            int maximalIndex = 5 / 2;
            LinkedListNode<SpriteRenderer> plane = rainyCloudPlanes[i].First;
            while (j < 5)
            {
                Vector3 size = plane.Value.transform.position;
                plane.Value.transform.position = new Vector3(cameraPositionX - rainyCloudWidth[i] * (maximalIndex - j), size.y, size.z);
                j++;
                plane = plane.Next;
            }
        }
    }

    /// <summary>
    /// Keeps each rainy layer's first tile and places every following tile exactly one current
    /// rainyCloudWidth to the right of the one before, preserving y and z.
    /// </summary>
    void ReadjustRainyCloudsPosition()
    {
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            var plane = rainyCloudPlanes[i].GetEnumerator();

            float lastPositionX = 0;
            if (plane.MoveNext())
            {
                lastPositionX = plane.Current.transform.position.x;
            }

            while (plane.MoveNext())
            {
                plane.Current.transform.position = new Vector3(lastPositionX + rainyCloudWidth[i], plane.Current.transform.position.y, plane.Current.transform.position.z);
                lastPositionX = plane.Current.transform.position.x;
            }
        }
    }

    /// <summary>
    /// Uses untrimmed widths so tiles sit edge to edge while they fade; layer i loses 0.3 + 0.15 *
    /// i alpha per second, so layer 0 needs about 3.3 s from opaque and the loop waits on layer 0's
    /// first tile.
    /// </summary>
    IEnumerator StopRain()
    {
        stoppingRain = true;
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            Sprite loadedSprite = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            rainyCloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x) * rainyCloudLayers[i].transform.localScale.x;
        }
        ReadjustRainyCloudsPosition();

        while (rainyCloudPlanes[0].First.Value.color.a > 0)
        {
            for (int i = 0; i < rainyCloudPlanes.Length; i++)
            {
                float a = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a - Time.deltaTime * (i * 0.15f + 0.3f));
                var plane = rainyCloudPlanes[i].GetEnumerator();
                while (plane.MoveNext())
                {
                    // Min keeps tiles that are already more transparent, such as hidden ones, from
                    // brightening.
                    plane.Current.color = new Color(1, 1, 1, Mathf.Min(a, plane.Current.color.a));
                }
            }
            yield return null;
        }

        // Clearing raining here stops rainy cloud drift in Refresh only after the fade completes.
        stoppingRain = false;
        raining = false;
    }

    /// <summary>
    /// Same fade as StopRain, but the flags are left alone, so raining stays true and the clouds
    /// keep drifting while transparent.
    /// </summary>
    IEnumerator HideRainyCloud()
    {
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            Sprite loadedSprite = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            rainyCloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x) * rainyCloudLayers[i].transform.localScale.x;
        }
        ReadjustRainyCloudsPosition();

        while (rainyCloudPlanes[0].First.Value.color.a > 0)
        {
            for (int i = 0; i < rainyCloudPlanes.Length; i++)
            {
                float a = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a - Time.deltaTime * (i * 0.15f + 0.3f));
                var plane = rainyCloudPlanes[i].GetEnumerator();
                while (plane.MoveNext())
                {
                    plane.Current.color = new Color(1, 1, 1, Mathf.Min(a, plane.Current.color.a));
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Raises every tile of a layer to that layer's first-tile alpha plus 0.3 + 0.15 * i per
    /// second, so all tiles of a layer share one alpha; the loop ends when layer 0's first tile is
    /// opaque.
    /// </summary>
    IEnumerator ShowRainyCloud()
    {
        while (rainyCloudPlanes[0].First.Value.color.a < 1)
        {
            for (int i = 0; i < rainyCloudPlanes.Length; i++)
            {
                float a = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a + Time.deltaTime * (i * 0.15f + 0.3f));
                var plane = rainyCloudPlanes[i].GetEnumerator();
                while (plane.MoveNext())
                {
                    plane.Current.color = new Color(1, 1, 1, a);
                }
            }
            yield return null;
        }

        // Restores the trimmed widths that Init and ReinitializeRainyClouds use, then re-spaces
        // the tiles to match them.
        for (int i = 0; i < rainyCloudLayers.Length; i++)
        {
            Sprite loadedSprite = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
            rainyCloudWidth[i] = (loadedSprite.bounds.max.x - loadedSprite.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
        }
        ReadjustRainyCloudsPosition();
    }
}
