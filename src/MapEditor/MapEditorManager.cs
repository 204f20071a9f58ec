/*
 * Runs the map editor scene as a single MonoBehaviour. Start wires up the region, background,
 * layer-visibility tables, the save window and a quit hook. Update then polls keyboard and mouse
 * every frame and routes block placement, rectangle selection, tool switching and view toggles to
 * mapTools, Region and the inspector. Start positions, exit marks, triggers, checkpoints and
 * camera colliders are instantiated from prefabs and tracked in lists, and New and Load destroy
 * all of them before the map is replaced. New, Load and quit go through Confirmation popups
 * whenever region.map.Saved is false. As an IInspectable, the class also draws the map's
 * preference fields.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using RiseUtils;
using Light2D;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using U3D.Threading;
using Newtonsoft.Json;

namespace MapEditor
{
    /// <summary>
    /// This main script controls almost all functionalities of the map editor, including:
    /// - General things that can be controlled in scene: map tools, map blocks placing, map loading/saving, Starting points, exit marks, triggers...
    /// - Internal functionality: block selection, block move, blocks layers, block visibility.
    /// </summary>
    public class MapEditorManager : MonoBehaviour, IInspectable
    {
        /// <summary>
        /// Optional: SetSelectedItem records into it only when it is assigned.
        /// </summary>
        [HideInInspector]
        public LastUsedItems lastUsedItems;
        /// <summary>
        /// Optional: it is refreshed after each selection change only when assigned.
        /// </summary>
        [HideInInspector]
        public SelectedItemView selectedItemView;
        /// <summary>
        /// Start calls Init only when this is set, but most methods read region.map without a null
        /// check, so it is required in practice.
        /// </summary>
        public Region region;
        public Background background;
        /// <summary>
        /// Read only in Start, to colour the light toggle button.
        /// </summary>
        public bool calculateLighting;
        public PlaceMark placemark;
        public BackgroundPopup backgroundPopup;
        public MapTypePopup mapTypePopup;
        /// <summary>
        /// SetMapType shows this only when the map type is Internal.
        /// </summary>
        public Transform blackBackground;
        public MapTools mapTools;

        public GetTool getTool;
        /// <summary>
        /// Start places it at the map origin converted to world units (map cells times 0.5).
        /// ToogleRoot shows or hides it.
        /// </summary>
        public Transform mapOriginMark;
        public EditorCamera cam;
        /// <summary>
        /// ToogleLight keeps this and maxAmbientLight in opposite enabled states.
        /// </summary>
        public MeshRenderer sunlight;
        public MeshRenderer maxAmbientLight;
        public StartPositionViewer startPositionPrefab;
        /// <summary>
        /// Every start marker is tracked here. SetStartPositions, New and Load destroy the listed
        /// objects and clear the list.
        /// </summary>
        public List<StartPositionViewer> startPositions = new List<StartPositionViewer>();
        public CheckpointViewer checkpointPrefab;
        public ExitMark exitMarkPrefab;
        /// <summary>
        /// Exit markers, maintained in the same way as startPositions.
        /// </summary>
        public List<ExitMark> exitMarks = new List<ExitMark>();
        public TriggerViewer triggerPrefab;
        /// <summary>
        /// Trigger viewers. New and Load destroy them; the Add and Remove methods keep this list in
        /// step with the scene.
        /// </summary>
        public List<TriggerViewer> triggers = new List<TriggerViewer>();
        /// <summary>
        /// Checkpoint viewers, maintained in the same way as triggers.
        /// </summary>
        public List<CheckpointViewer> checkpoints = new List<CheckpointViewer>();
        public CamColliderViewer camColliderPrefab;
        /// <summary>
        /// Camera collider viewers, maintained in the same way as triggers.
        /// </summary>
        public List<CamColliderViewer> camColliders = new List<CamColliderViewer>();

        /// <summary>
        /// Overlay camera used to render overlay structures like blocks and structures on top of guis and fx cams.
        /// It is important to have that elements here to avoid lighting rendering issues when background is updated.
        /// </summary>
        public Camera overlayCamera;
        /// <summary>
        /// Main camera used to the final render.
        /// </summary>
        public Camera masterCamera;
        public Confirmation confirmation;
        public SaveWindow saveWindow;
        public Hour hourViewer;
        public Minute minuteViewer;

        /// <summary>
        /// Toggle button settable from inspector to toggle light of the map in the editor.
        /// </summary>
        public Button toogleLight;
        /// <summary>
        /// Toggle button settable from inspector to toggle triggers visibility.
        /// </summary>
        public Button toogleTrigger;
        /// <summary>
        /// Toggle button settable from inspector to toggle grid visibility.
        /// </summary>
        public Button toogleGrid;
        /// <summary>
        /// Toggle button settable from inspector to toggle Root mark visibility.
        /// </summary>
        public Button toogleRoot;
        public RectTransform selectAmbientWindow;
        /// <summary>
        /// Bounds of the entities placed on the map.
        /// </summary>
        public List<CharacterBounds> entities;
        public Dictionary<int, MapBlockData> toPlace = new Dictionary<int, MapBlockData>();
        /// <summary>
        /// Keyed by Utils.ConvertToKeySigned(x, y). UpdateSelection fills it with one entry per
        /// cell in the dragged rectangle. It is cleared when left ctrl goes down and after a
        /// selection is placed.
        /// </summary>
        public Dictionary<int, MapBlockData> selection = new Dictionary<int, MapBlockData>();
        /// <summary>
        /// New and Load clear it together with the marker lists.
        /// </summary>
        public Dictionary<int, StartPos> itemExitPositions = new Dictionary<int, StartPos>();
        /// <summary>
        /// Start creates one empty renderer list per SortingLayer value. SetLayerVisibility walks
        /// the list for its layer, so renderers missing from it are not affected.
        /// </summary>
        public Dictionary<ChunkRenderer.SortingLayer, List<ChunkRenderer>> blockLayers = new Dictionary<ChunkRenderer.SortingLayer, List<ChunkRenderer>>();
        /// <summary>
        /// Start fills this with one entry per SortingLayer. GetLayerVisibility indexes it
        /// directly, so it can only be used after Start.
        /// </summary>
        public Dictionary<ChunkRenderer.SortingLayer, bool> layersVisibility = new Dictionary<ChunkRenderer.SortingLayer, bool>();
        /// <summary>
        /// While holding left ctrl, enter in selection mode, which selects a square area of blocks to be moved from one place to another.
        /// </summary>
        public bool Selecting
        {
            // True from the frame a ctrl+click starts a rectangle until the button is released or
            // ctrl is let go.
            get { return selecting != SelectingButton.None; }
        }
        public SelectingButton SelectButton { get { return selecting; } }
        /// <summary>
        /// Update sets this on ctrl plus a mouse button press. Update resets it when ctrl is
        /// released, and PlaceSelection resets it too.
        /// </summary>
        SelectingButton selecting = SelectingButton.None;
        /// <summary>
        /// Stores the origin selection position from which is going to be moved.
        /// </summary>
        public Vector2i SelectionOrigin { get; private set; }
        /// <summary>
        /// Used to detect if the mouse did move from the last place it placed a block when clicking and dragging on a place.
        /// This allows to avoid user clicking 6 frames on the same block, adding 6 dialogue events, for example.
        /// </summary>
        public Vector2i LastPoint { get; private set; }
        /// <summary>
        /// Update copies the size read in the previous frame into this. The end-of-frame coroutine
        /// then overwrites it with the current size, so the old value is visible only between
        /// Update and the end of the frame.
        /// </summary>
        public float LastCamOrthographicSize { get; private set; }
        /// <summary>
        /// The orthographic size read at the start of this frame's Update.
        /// </summary>
        float CamOrthographicSize { get; set; }
        /// <summary>
        /// Whether left ctrl was held last frame, so that Update reacts only to the press and
        /// release edges.
        /// </summary>
        bool lastFrameControl;
        /// <summary>
        /// Updates the hour and minute viewers.
        /// </summary>
        public void UpdateTimeViewers()
        {
            hourViewer.UpdateTime();
            minuteViewer.UpdateTime();
        }
        /// <summary>
        /// Set by ForceQuit so that the next WantsToQuit call allows the quit without asking again.
        /// </summary>
        bool forceQuitting;
        [HideInInspector]
        public TypeSelected selectedType = TypeSelected.Block;
        
        public TypeSelected SelectedType
        {
            get { return selectedType; }
        }
        Item selectedItem;
        public Item SelectedItem
        {
            get { return selectedItem; }
        }
        LiquidData selectedLiquid;
        public LiquidData SelectedLiquid
        {
            get { return selectedLiquid; }
        }
        EntityManager.EntityData selectedEntity;
        public EntityManager.EntityData SelectedEntity
        {
            get { return selectedEntity; }
        }
        /// <summary>
        /// If false, zooming is blocked; it is cleared while the C or V key is held.
        /// </summary>
        public bool AllowZoom { get; set; }
        /// <summary>
        /// Called from the context menu built by OpenMenu.
        /// </summary>
        public void OpenSelectWindow()
        {
            selectAmbientWindow.gameObject.SetActive(true);
        }
        /// <summary>
        /// Makes the inspector show this object, which in turn calls DrawInspector to list the map
        /// preferences.
        /// </summary>
        public void OpenPreferences()
        {
            Inspector.Instance.CurrentObject = this;
            Inspector.Instance.ForceFocus();
        }
        [HideInInspector]
        public AmbientBackground currentAmbient;
        /// <summary>
        /// Replaces any current ambient with a new instance at the map's world origin. Passing null
        /// only removes it. Either way the map is marked unsaved.
        /// </summary>
        public void SetAmbientBackground(AmbientBackground ambientPrefab)
        {
            if (currentAmbient != null)
                Destroy(currentAmbient.gameObject);

            currentAmbient = ambientPrefab == null ? null : Instantiate(ambientPrefab, region.map.worldOrigin, Quaternion.identity);
            region.map.Saved = false;
        }
        /// <summary>
        /// Marks the map unsaved even when no ambient was present.
        /// </summary>
        public void RemoveAmbientBackground()
        {
            if (currentAmbient != null)
            {
                Destroy(currentAmbient.gameObject);
                currentAmbient = null;
            }
            region.map.Saved = false;
        }
        /// <summary>
        /// Sets selectedType from the item's runtime class (a Misc item becomes Decoration) and
        /// stores the item. It optionally adds the item to the last-used list, then refreshes the
        /// item view and the placement preview. Pass false for updateLastUsed to leave the
        /// last-used list unchanged.
        /// </summary>
        public void SetSelectedItem(Item item, bool updateLastUsed = true)
        {
            if (item is Block)
                selectedType = TypeSelected.Block;
            else if (item is Coverage)
                selectedType = TypeSelected.Coverage;
            else if (item is Ore)
                selectedType = TypeSelected.Ore;
            else if (item is Misc)
                selectedType = TypeSelected.Decoration;

            selectedItem = item;

            if (updateLastUsed && lastUsedItems)
                lastUsedItems.AddLastUsed(item);

            if (selectedItemView)
                selectedItemView.UpdateSelectedItem();

            UpdatePlaceItem();
        }
        /// <summary>
        /// Switches placement to liquids. The selected item and entity fields keep their old
        /// values.
        /// </summary>
        public void SetSelectedLiquid(LiquidData liquid)
        {
            selectedType = TypeSelected.Liquid;
            selectedLiquid = liquid;

            if (selectedItemView)
                selectedItemView.UpdateSelectedItem();

            UpdatePlaceItem();
        }
        /// <summary>
        /// Switches placement to entities. It refreshes the view and the preview the same way
        /// SetSelectedLiquid does.
        /// </summary>
        public void SetSelectedEntity(EntityManager.EntityData entity)
        {
            selectedType = TypeSelected.Entity;
            selectedEntity = entity;

            if (selectedItemView)
                selectedItemView.UpdateSelectedItem();

            UpdatePlaceItem();
        }
        /// <summary>
        /// Startup order matters. The camera-size coroutine, region and background must be ready
        /// before the camera is moved to the map origin, and the layer tables must exist before any
        /// layer visibility is queried.
        /// </summary>
        private void Start()
        {
            // Dispatcher.Initialize is called before anything else in Start.
            U3D.Threading.Dispatcher.Initialize();
            // A point far from any normal cursor cell. The first map-coordinate comparison made
            // during a selection drag then differs from it and triggers UpdateSelection.
            LastPoint = new Vector2i(10000, 10000);
            // UpdateCamSize runs for the lifetime of the editor and is stopped only by
            // StopAllCoroutines in WantsToQuit.
            StartCoroutine(UpdateCamSize());

            if (region)
                region.Init();
            if (background)
                background.Init();

            // DoNew sets the same sun time, so a fresh map and the editor start agree.
            TimeManager.Instance.SetSunTime(960);
            // Map cells are half a world unit. An origin of (10, 4) puts the mark at (5, 2).
            mapOriginMark.position = new Vector3(region.map.origin.x * 0.5f, region.map.origin.y * 0.5f);
            // Centres the camera on the origin mark plus the camera's own offset, and keeps its z
            // so the rendering depth does not change.
            cam.transform.position = new Vector3(mapOriginMark.position.x + cam.offset.x, mapOriginMark.position.y + cam.offset.y, cam.transform.position.z);

            if (toogleLight)
                mapTools.SetButtonColor(toogleLight, calculateLighting);
            if (toogleTrigger)
                mapTools.SetButtonColor(toogleTrigger, (overlayCamera.cullingMask & (1 << LayerMask.NameToLayer("Trigger"))) != 0);
            if (toogleGrid)
                mapTools.SetButtonColor(toogleGrid, Region.Instance.GridVisible);
            if (toogleRoot)
                mapTools.SetButtonColor(toogleRoot, mapOriginMark.gameObject.activeInHierarchy);

            // The save window calls MapSaveAndLoad(saveName, loadPath), which loads only when the
            // save succeeds.
            SaveWindow.Instance.SetSaveLoadAction(MapSaveAndLoad);
            // Every sorting layer starts visible except six marker-style layers (Blocked,
            // BuildingMark, MapLightMark, MusicMark, ShowName and NotSpawn). Each layer also gets
            // an empty renderer list. Running this twice would throw, because Add rejects
            // duplicate keys.
            foreach (ChunkRenderer.SortingLayer layer in (ChunkRenderer.SortingLayer[])Enum.GetValues(typeof(ChunkRenderer.SortingLayer)))
            {
                layersVisibility.Add(layer, layer != ChunkRenderer.SortingLayer.Blocked && layer != ChunkRenderer.SortingLayer.BuildingMark && layer != ChunkRenderer.SortingLayer.MapLightMark && layer != ChunkRenderer.SortingLayer.MusicMark && layer != ChunkRenderer.SortingLayer.ShowName && layer != ChunkRenderer.SortingLayer.NotSpawn);
                blockLayers.Add(layer, new List<ChunkRenderer>());
            }
            // Creates an InputManager only when the scene has none, so that one is available.
            if (FindObjectOfType<InputManager>() == null)
            {
                var go = new GameObject("InputManager");
                go.AddComponent<InputManager>();
            }
            // Lets WantsToQuit cancel the application quit while the map is unsaved.
            Application.wantsToQuit += WantsToQuit;
        }
        public delegate void LayerVisibilityDelegate();
        /// <summary>
        /// Raised by SetLayerVisibility unless its riseEvent argument is false.
        /// </summary>
        public event LayerVisibilityDelegate OnLayerVisibilityChanged;
        /// <summary>
        /// Throws KeyNotFoundException for a layer that Start did not register.
        /// </summary>
        public bool GetLayerVisibility(ChunkRenderer.SortingLayer layer)
        {
            return layersVisibility[layer];
        }
        /// <summary>
        /// Applies the state to every renderer registered for the layer, stores it, and then
        /// notifies listeners. Pass false for riseEvent to change several layers without firing the
        /// event each time.
        /// </summary>
        public void SetLayerVisibility(ChunkRenderer.SortingLayer layer, bool visible, bool riseEvent = true)
        {
            foreach (ChunkRenderer renderer in blockLayers[layer])
                renderer.SetVisibility(visible);

            layersVisibility[layer] = visible;

            if(riseEvent && OnLayerVisibilityChanged != null)
                OnLayerVisibilityChanged();
        }
        /// <summary>
        /// pos must be a boxed Vector3 in world coordinates, or the cast throws. The new marker's
        /// ID is left at its default.
        /// </summary>
        public void AddStartPosition(object pos)
        {
            StartPositionViewer startPosition = Instantiate(startPositionPrefab, (Vector3)pos, Quaternion.identity);
            startPositions.Add(startPosition);
        }
        public void RemoveStartPosition(StartPositionViewer startPosition)
        {
            startPositions.Remove(startPosition);
            Destroy(startPosition.gameObject);
        }
        /// <summary>
        /// Rebuilds all start markers from map-relative cell positions. For example, x = 4 with
        /// origin.x = 10 gives world x (4 + 10) * 0.5 = 7. All markers sit at z -5.
        /// </summary>
        public void SetStartPositions(StartPos[] positions)
        {
            for (int i = startPositions.Count - 1; i >= 0; i--)
                Destroy(startPositions[i].gameObject);
            startPositions.Clear();

            for (int i = 0; i < positions.Length; i++)
            {
                StartPositionViewer startPosition = Instantiate(startPositionPrefab, new Vector3((positions[i].x + region.map.origin.x) * 0.5f, (positions[i].y + region.map.origin.y) * 0.5f, -5), Quaternion.identity);
                startPosition.ID = positions[i].ID;
                startPositions.Add(startPosition);
            }
        }
        /// <summary>
        /// Same contract as AddStartPosition: pos must be a boxed world-space Vector3.
        /// </summary>
        public void AddExitMark(object pos)
        {
            ExitMark exitMark = Instantiate(exitMarkPrefab, (Vector3)pos, Quaternion.identity);
            exitMarks.Add(exitMark);
        }
        public void RemoveExitMark(ExitMark exitMark)
        {
            exitMarks.Remove(exitMark);
            Destroy(exitMark.gameObject);
        }
        /// <summary>
        /// Rebuilds the exit markers the way SetStartPositions does, but at z -4. It also copies
        /// each entry's target scene, start ID and open condition.
        /// </summary>
        public void SetExitMarks(ExitPos[] positions)
        {
            for (int i = exitMarks.Count - 1; i >= 0; i--)
                Destroy(exitMarks[i].gameObject);
            exitMarks.Clear();

            for (int i = 0; i < positions.Length; i++)
            {
                ExitMark exitMark = Instantiate(exitMarkPrefab, new Vector3((positions[i].x + region.map.origin.x) * 0.5f, (positions[i].y + region.map.origin.y) * 0.5f, -4), Quaternion.identity);
                exitMark.ID = positions[i].ID;
                exitMark.scene = positions[i].scene;
                exitMark.startID = positions[i].startID;
                exitMark.openCondition = positions[i].openCondition;
                exitMarks.Add(exitMark);
            }
        }
        /// <summary>
        /// pos must be a boxed world-space Vector3. The trigger keeps the prefab's defaults.
        /// </summary>
        public void AddTrigger(object pos)
        {
            TriggerViewer trigger = Instantiate(triggerPrefab, (Vector3)pos, Quaternion.identity);
            triggers.Add(trigger);
        }
        /// <summary>
        /// Instantiates at pos and then copies the settings of copyTrigger. This is used by ctrl+T
        /// when the inspector is showing a trigger.
        /// </summary>
        public void AddTrigger(object pos, TriggerViewer copyTrigger)
        {
            TriggerViewer trigger = Instantiate(triggerPrefab, (Vector3)pos, Quaternion.identity);
            triggers.Add(trigger);
            trigger.CopyFrom(copyTrigger);
        }
        /// <summary>
        /// pos is used as world coordinates directly, with no map origin added. The trigger is
        /// placed at z -5.
        /// </summary>
        public void AddTrigger(bool onlyPlayer, bool constant, Vector2 pos, Vector2 size, ConditionGroup activationCondition, EventActionGroup actions)
        {
            TriggerViewer trigger = Instantiate(triggerPrefab, new Vector3(pos.x, pos.y, -5), Quaternion.identity);
            trigger.Size = size;
            trigger.Constant = constant;
            trigger.onlyPlayer = onlyPlayer;
            trigger.activationCondition = activationCondition;
            trigger.actions = actions;
            triggers.Add(trigger);
        }
        public void RemoveTrigger(TriggerViewer trigger)
        {
            triggers.Remove(trigger);
            Destroy(trigger.gameObject);
        }
        public void AddCheckpoint(object pos)
        {
            CheckpointViewer checkpoint = Instantiate(checkpointPrefab, (Vector3)pos, Quaternion.identity);
            checkpoints.Add(checkpoint);
        }
        /// <summary>
        /// pos is in map cells and is only halved, with no origin added. For example, (6, 3)
        /// becomes world (3, 1.5) at z -6.
        /// </summary>
        public void AddCheckpoint(string ID, Vector2i pos, bool reset, EventActionGroup actions)
        {
            Vector2 position = new Vector2(pos.x * 0.5f, pos.y * 0.5f);
            var checkpoint = Instantiate(checkpointPrefab, new Vector3(position.x, position.y, -6), Quaternion.identity);
            checkpoint.ID = ID;
            checkpoint.reset = reset;
            checkpoint.actions = actions;
            checkpoints.Add(checkpoint);
        }
        public void RemoveCheckpoint(CheckpointViewer checkpoint)
        {
            checkpoints.Remove(checkpoint);
            Destroy(checkpoint.gameObject);

        }
        /// <summary>
        /// pos must be a boxed world-space Vector3.
        /// </summary>
        public void AddCamCollider(object pos)
        {
            CamColliderViewer camCollider = Instantiate(camColliderPrefab, (Vector3)pos, Quaternion.identity);
            camColliders.Add(camCollider);
        }
        /// <summary>
        /// Instantiates at pos and then copies the settings of copyCamCollider.
        /// </summary>
        public void AddCamCollider(object pos, CamColliderViewer copyCamCollider)
        {
            CamColliderViewer camCollider = Instantiate(camColliderPrefab, (Vector3)pos, Quaternion.identity);
            camColliders.Add(camCollider);
            camCollider.CopyFrom(copyCamCollider);
        }
        /// <summary>
        /// pos is taken as world coordinates and the collider is placed at z -4.
        /// </summary>
        public void AddCamCollider(Vector2 pos, Vector2 size)
        {
            CamColliderViewer camCollider = Instantiate(camColliderPrefab, new Vector3(pos.x, pos.y, -4), Quaternion.identity);
            camCollider.Size = size;
            camColliders.Add(camCollider);
        }
        public void RemoveCamCollider(CamColliderViewer camCollider)
        {
            camColliders.Remove(camCollider);
            Destroy(camCollider.gameObject);
        }
        /// <summary>
        /// The black backdrop is shown only for Internal maps. Pass false for updateChunks to defer
        /// the chunk reload to the caller.
        /// </summary>
        public void SetMapType(string type, bool updateChunks = true)
        {
            region.map.SetType(type);
            blackBackground.gameObject.SetActive(region.map.Type == Map.MapType.Internal);
            if (updateChunks)
                Region.Instance.ReloadAllChunks();
        }
        /// <summary>
        /// Samples the camera size after rendering each frame, overwriting the value Update stored
        /// earlier in the same frame.
        /// </summary>
        IEnumerator UpdateCamSize()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                LastCamOrthographicSize = Utils.CamMain.orthographicSize;
            }
        }
        /// <summary>
        /// Shows a two-entry context menu (ctrl+Esc). The first entry opens the ambient selection
        /// window and the second opens the map preferences in the inspector.
        /// </summary>
        public void OpenMenu()
        {
            RiseUtils.ContextMenu context = RiseUtils.ContextMenu.Instance;
            context.Clear();
            context.AddItem("Selecionar Ambiente", OpenSelectWindow);
            context.AddItem("Preferências", OpenPreferences);
            context.Show();
        }
        /// <summary>
        /// Frame loop. Housekeeping runs first, then nothing else happens while a modal window is
        /// open. Shortcuts are skipped while a text field has focus. The selection-release check
        /// and the place-mark update run afterwards in every other case.
        /// </summary>
        void Update()
        {
            LastCamOrthographicSize = CamOrthographicSize;
            CamOrthographicSize = Utils.CamMain.orthographicSize;
            // Reset every frame. It stays true unless C or V is held further down this method.
            AllowZoom = true;
            // Clears the UI selection unless an input field has focus.
            RemoveUISelection();

            // The background and region refresh even when a popup blocks input below.
            if (background)
                background.Refresh();
            if (region)
                region.Refresh();

            // While the save window or the confirmation popup is open, all editing input and the
            // place-mark update are skipped.
            if (saveWindow.gameObject.activeInHierarchy || confirmation.gameObject.activeInHierarchy)
                return;

            if (!IsInputFieldSelected())
            {
                // On releasing ctrl, any rectangle in progress is abandoned and LastPoint is
                // reset, so the next drag starts with a fresh comparison.
                if (!Input.GetKey(KeyCode.LeftControl) && lastFrameControl)
                {
                    lastFrameControl = false;
                    selecting = SelectingButton.None;
                    LastPoint = new Vector2i(10000, 10000);
                    UpdatePlaceMark();
                }
                else if (Input.GetKey(KeyCode.LeftControl) && !lastFrameControl)
                {
                    // On pressing ctrl, the last selection is cleared so the preview starts empty.
                    lastFrameControl = true;
                    selection.Clear();
                    UpdatePlaceMark();
                }

                // Shortcuts and painting are handled only while no rectangle selection is in
                // progress.
                if (selecting == SelectingButton.None)
                {
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        // The button that starts the selection also decides, on its release,
                        // whether the selection is placed on the front or the back layer.
                        if (Input.GetMouseButtonDown(0))
                        {
                            selecting = SelectingButton.Left;
                            SelectionOrigin = region.map.GetMapCoordinates();
                        }
                        else if (Input.GetMouseButtonDown(1))
                        {
                            selecting = SelectingButton.Right;
                            SelectionOrigin = region.map.GetMapCoordinates();
                        }
                        // With ctrl held, T creates a trigger at the grid-snapped cursor position.
                        if (Input.GetKeyDown(KeyCode.T))
                        {
                            Vector2 worldCoord = BlockRaycast.GetWorldCoordinates();
                            // Snaps to the half-unit grid and then shifts x by half a unit. For
                            // example, world (3.7, 1.2) gives x = floor(7.4) * 0.5 + 0.5 = 4.0 and
                            // y = floor(2.4) * 0.5 = 1.0.
                            Vector3 pos = new Vector3(Mathf.Floor(worldCoord.x / .5f) * .5f + .5f, Mathf.Floor(worldCoord.y / .5f) * .5f, -5);
                            // When the inspector holds a trigger, the new trigger copies its
                            // settings.
                            if (Inspector.Instance.CurrentObject is TriggerViewer)
                                instance.AddTrigger(pos, Inspector.Instance.CurrentObject as TriggerViewer);
                            else
                                Instance.AddTrigger(pos);
                        }

                        // With ctrl held, R or End reloads every chunk, while R alone selects tool
                        // 3 further down.
                        if (Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.End))
                            Region.Instance.ReloadAllChunks();

                        if (Input.GetKeyDown(KeyCode.S))
                            Save();
                        if (Input.GetKeyDown(KeyCode.N))
                            New();
                        if (Input.GetKeyDown(KeyCode.O))
                            Load();
                        if (Input.GetKeyDown(KeyCode.Escape))
                            OpenMenu();
                    }
                    else
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        // Shift with 1 to 8 toggles sorting-layer visibility. MusicMark, ShowName
                        // and NotSpawn have no key here.
                        if (Input.GetKeyDown(KeyCode.Alpha1))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.Terrain, !GetLayerVisibility(ChunkRenderer.SortingLayer.Terrain));
                        if (Input.GetKeyDown(KeyCode.Alpha2))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.TerrainBackground, !GetLayerVisibility(ChunkRenderer.SortingLayer.TerrainBackground));
                        if (Input.GetKeyDown(KeyCode.Alpha3))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.Coverage, !GetLayerVisibility(ChunkRenderer.SortingLayer.Coverage));
                        if (Input.GetKeyDown(KeyCode.Alpha4))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.Ore, !GetLayerVisibility(ChunkRenderer.SortingLayer.Ore));
                        if (Input.GetKeyDown(KeyCode.Alpha5))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.Blocked, !GetLayerVisibility(ChunkRenderer.SortingLayer.Blocked));
                        if (Input.GetKeyDown(KeyCode.Alpha6))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.BuildingMark, !GetLayerVisibility(ChunkRenderer.SortingLayer.BuildingMark));
                        if (Input.GetKeyDown(KeyCode.Alpha7))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.MapLightMark, !GetLayerVisibility(ChunkRenderer.SortingLayer.MapLightMark));
                        if (Input.GetKeyDown(KeyCode.Alpha8))
                            SetLayerVisibility(ChunkRenderer.SortingLayer.AirBlock, !GetLayerVisibility(ChunkRenderer.SortingLayer.AirBlock));
                    }
                    else
                    {

                        // Holding a button places every frame: left places on the front layer and
                        // right on the back layer.
                        if (Input.GetMouseButton(0))
                            PlaceItem(false);
                        if (Input.GetMouseButton(1))
                        {
                            // With tool 1 and a Misc item selected, right-click flips the
                            // placement side once per press, and only when the item allows it.
                            // Nothing is placed in this case.
                            if (mapTools.selectedTool == 1 && SelectedItem is Misc)
                            {
                                if (Input.GetMouseButtonDown(1) && (SelectedItem as Misc).allowChangeSide)
                                    placemark.ToogleSide();
                            }
                            else
                                PlaceItem(true);
                        }

                        // X picks up the front block under the cursor, or the back block if the
                        // front one is 0. Nothing changes when the cell is not in the map.
                        if (Input.GetKeyDown(KeyCode.X) && region.map.map.TryGetValue(region.map.PlanetCoordToMapKey(Region.Instance.GetPlanetPosition()), out MapBlockData data))
                        {
                            if (data.block > 0)
                                SetSelectedItem(ItemDatabase.Instance.GetItem(data.block));
                            else if (data.backBlock > 0)
                                SetSelectedItem(ItemDatabase.Instance.GetItem(data.backBlock));
                        }
                        // D picks up the misc item registered at the cursor, if there is one.
                        if (Input.GetKeyDown(KeyCode.D))
                        {
                            BlockItemMarked item = Region.Instance.GetRegisteredBlock(Region.Instance.GetPlanetPosition());
                            if (item.worldItem != null)
                                SetSelectedItem(item.worldItem.misc);
                        }
                        // Z calls Interact on the item registered in the cursor's chunk cell,
                        // unless its type is None.
                        if (Input.GetKeyDown(KeyCode.Z))
                        {
                            ChunkBlock chunkBlock = region.GetChunkBlock();
                            BlockItemMarked registeredBlock = chunkBlock.chunk.registeredBlocks[chunkBlock.x, chunkBlock.y];
                            if (registeredBlock.type != MarkedType.None)
                                registeredBlock.worldItem.Interact();

                        }
                        // Tool shortcuts: Q, W, E, R and T select tools 0 to 4, Y selects tool 6
                        // and U selects tool 7. No key here selects tool 5.
                        if (Input.GetKeyDown(KeyCode.Q))
                            mapTools.SelectTool(0);
                        if (Input.GetKeyDown(KeyCode.W))
                            mapTools.SelectTool(1);
                        if (Input.GetKeyDown(KeyCode.E))
                            mapTools.SelectTool(2);
                        if (Input.GetKeyDown(KeyCode.R) && !Input.GetKey(KeyCode.LeftControl))
                            mapTools.SelectTool(3);
                        if (Input.GetKeyDown(KeyCode.T))
                            mapTools.SelectTool(4);
                        if (Input.GetKeyDown(KeyCode.Y))
                            mapTools.SelectTool(6);
                        if (Input.GetKeyDown(KeyCode.U))
                            mapTools.SelectTool(7);

                        if (Input.GetKeyDown(KeyCode.L))
                            ToogleLight();
                        if (Input.GetKeyDown(KeyCode.G))
                            ToogleGrid();
                        if (Input.GetKeyDown(KeyCode.H))
                            ToogleRoot();
                        if (Input.GetKeyDown(KeyCode.F))
                            FocusRoot();
                        if (Input.GetKeyDown(KeyCode.A))
                            mapTools.SelectFill();
                        if (Input.GetKeyDown(KeyCode.S) && !Input.GetKey(KeyCode.LeftControl))
                            mapTools.SelectOverlap();
                        if (Input.GetKeyDown(KeyCode.B))
                            mapTools.ToogleBothLayers();
                        // Without shift, the digits toggle mapTools' placement layers instead of
                        // visibility.
                        if (Input.GetKeyDown(KeyCode.Alpha1))
                            mapTools.ToogleFront();
                        if (Input.GetKeyDown(KeyCode.Alpha2))
                            mapTools.ToogleBack();
                        if (Input.GetKeyDown(KeyCode.Alpha3))
                            mapTools.ToogleItem();
                        if (Input.GetKeyDown(KeyCode.Alpha4))
                            mapTools.ToogleCoverage();
                        if (Input.GetKeyDown(KeyCode.Alpha5))
                            mapTools.ToogleOre();
                        if (Input.GetKeyDown(KeyCode.Alpha6))
                            mapTools.ToogleLiquid();
                        if (Input.GetKeyDown(KeyCode.Alpha7))
                            mapTools.ToogleEntity();
                        
                        // C plus the mouse wheel changes the width. With the select tool on a
                        // trigger or camera collider, it edits the inspector's Size x text by 0.2,
                        // so "1.4" becomes "1.6" and an empty field counts as 0. Otherwise it asks
                        // mapTools to change its x size. Zoom is blocked meanwhile.
                        if (Input.GetKey(KeyCode.C))
                        {
                            AllowZoom = false;
                            if (cInput.GetKey("WheelUp"))
                            {
                                if (mapTools.tools[mapTools.selectedTool] is SelectTool && (Inspector.Instance.CurrentObject is TriggerViewer || Inspector.Instance.CurrentObject is CamColliderViewer))
                                {
                                    var drawer = Inspector.Instance.GetActiveDrawer<Vector2Inspector>("Size");
                                    float currentValue = string.IsNullOrEmpty(drawer.xInputField.text) ? 0 : float.Parse(drawer.xInputField.text);
                                    currentValue += 0.2f;
                                    drawer.xInputField.text = currentValue.ToString();
                                }
                                else
                                    mapTools.IncreaseX();
                            }
                            else if (cInput.GetKey("WheelDown"))
                            {
                                if (mapTools.tools[mapTools.selectedTool] is SelectTool && (Inspector.Instance.CurrentObject is TriggerViewer || Inspector.Instance.CurrentObject is CamColliderViewer))
                                {
                                    var drawer = Inspector.Instance.GetActiveDrawer<Vector2Inspector>("Size");
                                    float currentValue = string.IsNullOrEmpty(drawer.xInputField.text) ? 0 : float.Parse(drawer.xInputField.text);
                                    currentValue -= 0.2f;
                                    drawer.xInputField.text = currentValue.ToString();
                                }
                                else
                                    mapTools.DecreaseX();
                            }
                        }


                        // V plus the mouse wheel does the same for height, using the Size y field
                        // or mapTools' y size.
                        if (Input.GetKey(KeyCode.V))
                        {
                            AllowZoom = false;
                            if (cInput.GetKey("WheelUp"))
                            {
                                if (mapTools.tools[mapTools.selectedTool] is SelectTool && (Inspector.Instance.CurrentObject is TriggerViewer || Inspector.Instance.CurrentObject is CamColliderViewer))
                                {
                                    var drawer = Inspector.Instance.GetActiveDrawer<Vector2Inspector>("Size");
                                    float currentValue = string.IsNullOrEmpty(drawer.yInputField.text) ? 0 : float.Parse(drawer.yInputField.text);
                                    currentValue += 0.2f;
                                    drawer.yInputField.text = currentValue.ToString();
                                }
                                else
                                    mapTools.IncreaseY();
                            }
                            else if (cInput.GetKey("WheelDown"))
                            {
                                if (mapTools.tools[mapTools.selectedTool] is SelectTool && (Inspector.Instance.CurrentObject is TriggerViewer || Inspector.Instance.CurrentObject is CamColliderViewer))
                                {
                                    var drawer = Inspector.Instance.GetActiveDrawer<Vector2Inspector>("Size");
                                    float currentValue = string.IsNullOrEmpty(drawer.yInputField.text) ? 0 : float.Parse(drawer.yInputField.text);
                                    currentValue -= 0.2f;
                                    drawer.yInputField.text = currentValue.ToString();
                                }
                                else
                                    mapTools.DecreaseY();
                            }
                        }
                    }
                }
                else if (LastPoint != region.map.GetMapCoordinates())
                {
                    // During a drag, the rectangle is rebuilt only when the cursor enters a new
                    // map cell.
                    LastPoint = region.map.GetMapCoordinates();
                    UpdateSelection();
                }
            }

            // Releasing the button that started the selection places it, on the back layer for the
            // right button. This check runs even while a text field has focus.
            if (selecting == SelectingButton.Left && Input.GetMouseButtonUp(0))
                PlaceSelection(false);
            else if (selecting == SelectingButton.Right && Input.GetMouseButtonUp(1))
                PlaceSelection(true);

            // The place mark follows the cursor only when the current tool wants it and the
            // pointer is not over the UI. Liquids are always drawn white, and other items are
            // drawn as allowed or disallowed.
            if (mapTools.ShouldShowPlaceMark && !PointerOverCanvas.over)
            {
                if(SelectedType == TypeSelected.Liquid)
                    placemark.SetPlace(Color.white);
                else
                    placemark.SetPlace(mapTools.IsPlaceMarkAllowed);
            }
            else
                placemark.Hide();
        }
        /// <summary>
        /// When the pointer is over the UI, it returns before the reset steps, so the selection
        /// state is left as it was.
        /// </summary>
        public void PlaceSelection(bool isBack)
        {
            if (PointerOverCanvas.over)
                return;

            mapTools.PlaceSelection(isBack);

            // Resets the drag state so that the next selection starts clean.
            LastPoint = new Vector2i(10000, 10000);
            selecting = SelectingButton.None;
            selection.Clear();
            UpdatePlaceMark();
        }
        public void PlaceItem(bool isBack)
        {
            if (PointerOverCanvas.over)
                return;

            mapTools.PlaceItem(isBack);
        }
        /// <summary>
        /// Refreshes mapTools' placement data first and then the place mark that depends on it.
        /// </summary>
        public void UpdatePlaceItem()
        {
            mapTools.UpdatePlaceItem();
            UpdatePlaceMark();
        }
        /// <summary>
        /// Fills the selection with the block positions between origin position and current position of mouse.
        /// </summary>
        public void UpdateSelection()
        {
            // Every selected cell maps to this same value. The entries mark which cells are
            // selected and are not block data read from the map.
            MapBlockData block = new MapBlockData(2900, 0, 0, 0, LiquidID.None, 0, null, null, 0, 0);

            selection.Clear();

            Vector2i from, to;
            SelectionFromTo(out from, out to);
            for (int x = from.x; x <= to.x; x++)
                for (int y = from.y; y <= to.y; y++)
                    selection.Add(Utils.ConvertToKeySigned(x, y), block);

            UpdatePlaceMark();
        }
        /// <summary>
        /// Returns the rectangle's per-axis minimum and maximum from SelectionOrigin and the
        /// clamped cursor, whichever way the drag went.
        /// </summary>
        public void SelectionFromTo(out Vector2i from, out Vector2i to)
        {
            Vector2i current = GetMapCurrentPosition();
            from.x = current.x < SelectionOrigin.x ? current.x : SelectionOrigin.x;
            to.x = current.x < SelectionOrigin.x ? SelectionOrigin.x : current.x;
            from.y = current.y < SelectionOrigin.y ? current.y : SelectionOrigin.y;
            to.y = current.y < SelectionOrigin.y ? SelectionOrigin.y : current.y;
        }
        /// <summary>
        /// Keeps the cursor within 155 cells horizontally and 100 cells vertically of the origin,
        /// so a selection spans at most 311 by 201 cells. For example, origin x 0 with the cursor
        /// at 400 gives 155.
        /// </summary>
        public Vector2i GetMapCurrentPosition()
        {
            Vector2i pos = region.map.GetMapCoordinates();
            pos.x = Mathf.Clamp(pos.x, SelectionOrigin.x - 155, SelectionOrigin.x + 155);
            pos.y = Mathf.Clamp(pos.y, SelectionOrigin.y - 100, SelectionOrigin.y + 100);
            return pos;
        }
        void UpdatePlaceMark()
        {
            mapTools.UpdatePlaceMark();
        }
        /// <summary>
        /// Toggles the region grid and recolours its button to the new state.
        /// </summary>
        public void ToogleGrid()
        {
            Region.Instance.ToogleGrid();
            if (toogleGrid)
                mapTools.SetButtonColor(toogleGrid, Region.Instance.GridVisible);

        }
        public void ToogleRoot()
        {
            mapOriginMark.gameObject.SetActive(!mapOriginMark.gameObject.activeInHierarchy);
            if (toogleRoot)
                mapTools.SetButtonColor(toogleRoot, mapOriginMark.gameObject.activeInHierarchy);
        }
        /// <summary>
        /// Flips obstacle rendering in the lighting system. On, the sunlight is enabled; off, the
        /// max ambient light is used instead.
        /// </summary>
        public void ToogleLight()
        {
            LightingSystem.Instance.renderObstacles = !LightingSystem.Instance.renderObstacles;
            bool status = LightingSystem.Instance.renderObstacles;
            sunlight.enabled = status;
            maxAmbientLight.enabled = !status;
            if (toogleLight)
                mapTools.SetButtonColor(toogleLight, status);
        }
        /// <summary>
        /// Flips the Trigger and Effect bits together with XOR, so calling it twice restores both
        /// masks.
        /// </summary>
        public void ToogleTriggers()
        {
            overlayCamera.cullingMask ^= 1 << LayerMask.NameToLayer("Trigger");
            overlayCamera.cullingMask ^= 1 << LayerMask.NameToLayer("Effect");

            Raycaster2D raycaster = masterCamera.GetComponent<Raycaster2D>();
            // The master camera's Raycaster2D event mask gets the same two bits flipped, so it
            // stays in step with what the overlay camera draws.
            raycaster.eventMask ^= 1 << LayerMask.NameToLayer("Trigger");
            raycaster.eventMask ^= 1 << LayerMask.NameToLayer("Effect");

            if (toogleTrigger)
                mapTools.SetButtonColor(toogleTrigger, (overlayCamera.cullingMask & (1 << LayerMask.NameToLayer("Trigger"))) != 0);
        }
        public void FocusRoot()
        {
            // Converts the origin from map cells to world units, as Start does.
            cam.GoTo(region.map.origin * 0.5f);
        }
        /// <summary>
        /// Collects every entity whose bounds contain the world position of the given map cell. The
        /// list is empty when none match.
        /// </summary>
        public List<CharacterBounds> GetEntityBounds(Vector2i position)
        {
            List<CharacterBounds> bounds = new List<CharacterBounds>();
            foreach (CharacterBounds entityBound in entities)
                if (entityBound.IsInsideBounds(Region.Instance.GetWorldCoordinates(position)))
                    bounds.Add(entityBound);

            return bounds;
        }
        /// <summary>
        /// Same test as GetEntityBounds, but it stops at the first match.
        /// </summary>
        public bool CheckCollisionEntityBounds(Vector2i position)
        {
            foreach (CharacterBounds entityBound in entities)
                if (entityBound.IsInsideBounds(Region.Instance.GetWorldCoordinates(position)))
                    return true;

            return false;
        }

        public void RemoveUISelection()
        {
            if (IsInputFieldSelected())
                return;
            EventSystem.current.SetSelectedGameObject(null);
        }
        /// <summary>
        /// Counts both the legacy UI InputField and TextMeshPro input fields as text entry.
        /// </summary>
        public bool IsInputFieldSelected()
        {
            if (EventSystem.current.currentSelectedGameObject == null)
                return false;
            if (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
                return true;
            if (EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>() != null)
                return true;
            return false;
        }

        public void Save()
        {
            region.map.Save(null);
        }
        /// <summary>
        /// Opens the file dialog only if it is not already showing, with DoLoad as the callback for
        /// the chosen path.
        /// </summary>
        public void Load()
        {
            if (!saveWindow.gameObject.activeInHierarchy)
                saveWindow.Popup(SaveWindow.Type.Open, "roam", DoLoad, null);
        }
        /// <summary>
        /// Loads at once when the map is saved. Otherwise it asks first: yes saves and then loads,
        /// and no loads without saving.
        /// </summary>
        void DoLoad(string path)
        {
            if (region.map.Saved)
                MapLoad(path);
            else
                Confirmation.Instance.Popup("Open", "Do you want to save the current map before open a new one?", MapSaveAndLoad, MapLoad, path, path, Confirmation.ButtonType.YesNo);
        }
        void MapSaveAndLoad(string loadPath)
        {
            // Forwards with a null save name.
            MapSaveAndLoad(null, loadPath);
        }
        void MapSaveAndLoad(string saveName, string loadPath)
        {
            // The load happens only when Save reports success, so a failed save keeps the current
            // map.
            if (region.map.Save(saveName))
                MapLoad(loadPath);
        }
        /// <summary>
        /// The inspector is cleared first so it does not keep showing a marker that is about to be
        /// destroyed. Every marker list, the exit positions and the dialogue events are then
        /// cleared before the map is loaded and the time viewers refreshed.
        /// </summary>
        void MapLoad(string loadPath)
        {
            Inspector.Instance.CurrentObject = null;
            for (int i = 0; i < startPositions.Count; i++)
                Destroy(startPositions[i].gameObject);
            startPositions.Clear();
            for (int i = 0; i < exitMarks.Count; i++)
                Destroy(exitMarks[i].gameObject);
            exitMarks.Clear();
            for (int i = 0; i < triggers.Count; i++)
                Destroy(triggers[i].gameObject);
            triggers.Clear();
            for (int i = 0; i < checkpoints.Count; i++)
                Destroy(checkpoints[i].gameObject);
            checkpoints.Clear();
            for (int i = 0; i < camColliders.Count; i++)
                Destroy(camColliders[i].gameObject);
            camColliders.Clear();
            itemExitPositions.Clear();
            DialogueEventsManager.Instance.Clear();
            region.map.Load(loadPath);
            UpdateTimeViewers();
        }
        /// <summary>
        /// Replaces the map directly when it is saved. Otherwise it offers to save first.
        /// </summary>
        public void New()
        {
            if (region.map.Saved)
                DoNew();
            else
                confirmation.Popup("Save", "Do you want to save the current map before create a new one?", SaveAndNew, DoNew, Confirmation.ButtonType.YesNo);
        }
        /// <summary>
        /// Same teardown as MapLoad, but with a fresh Map, reloaded chunks and the sun time set
        /// back to the value Start uses.
        /// </summary>
        void DoNew()
        {
            Inspector.Instance.CurrentObject = null;
            for (int i = 0; i < startPositions.Count; i++)
                Destroy(startPositions[i].gameObject);
            startPositions.Clear();
            for (int i = 0; i < exitMarks.Count; i++)
                Destroy(exitMarks[i].gameObject);
            exitMarks.Clear();
            for (int i = 0; i < triggers.Count; i++)
                Destroy(triggers[i].gameObject);
            triggers.Clear();
            for (int i = 0; i < checkpoints.Count; i++)
                Destroy(checkpoints[i].gameObject);
            checkpoints.Clear();
            for (int i = 0; i < camColliders.Count; i++)
                Destroy(camColliders[i].gameObject);
            camColliders.Clear();
            itemExitPositions.Clear();
            DialogueEventsManager.Instance.Clear();
            region.map = new Map();
            region.ReloadAllChunks();
            TimeManager.Instance.SetSunTime(960);
            UpdateTimeViewers();
        }
        /// <summary>
        /// Runs StopAllCoroutines before deciding, so the camera-size coroutine stops even when the
        /// quit is then cancelled. It returns false to cancel while the map is unsaved and the quit
        /// is not forced, and shows the save prompt.
        /// </summary>
        public bool WantsToQuit()
        {
            StopAllCoroutines();
            if (region.map.Saved || forceQuitting)
                return true;
            confirmation.Popup("Quit", "Do you want to save the current map before quitting?", SaveAndQuit, ForceQuit, Confirmation.ButtonType.YesNo);
            return false;
        }
        public void ForceQuit()
        {
            // Set before quitting so that WantsToQuit lets this quit through.
            forceQuitting = true;
            Application.Quit();
        }
        void SaveAndNew()
        {
            // DoNew runs only when the save succeeds.
            if (region.map.Save(null))
                DoNew();
        }
        void SaveAndQuit()
        {
            region.map.SaveAndQuit(null);
        }
        public string Title { get { return "Preferences"; } }
        /// <summary>
        /// Lists editable map settings by field name. backgroundLightColor appears only for Custom
        /// light. The temperature section appears only for Instance and Internal maps: the type
        /// picker for Instance, and the value for Custom temperature or Internal maps.
        /// </summary>
        public void DrawInspector(Inspector inspector)
        {
            inspector.AddField(region.map, "showMapName");
            inspector.AddField(region.map, "allowExitToMap");
            inspector.AddHeader("Zoom");
            inspector.AddField(region.map, "zoomType");
            inspector.AddField(region.map, "zoom");
            inspector.AddHeader("Light");
            inspector.AddField(region.map, "lightType", true);
            if(region.map.lightType == Map.LightType.Custom)
                inspector.AddField(region.map, "backgroundLightColor");

            inspector.AddField(region.map, "lightColor1");
            inspector.AddField(region.map, "lightColor2");
            inspector.AddField(region.map, "lightColor3");
            inspector.AddField(region.map, "lightColor4");
            inspector.AddField(region.map, "lightColor5");
            if (region.map.Type == Map.MapType.Instance || region.map.Type == Map.MapType.Internal)
            {
                inspector.AddHeader("Temperature");
                if(region.map.Type == Map.MapType.Instance)
                    inspector.AddField(region.map, "temperatureType", true);
                if (region.map.temperatureType == Map.TemperatureType.Custom || region.map.Type == Map.MapType.Internal)
                    inspector.AddField(region.map, "temperature");
            }
            inspector.AddHeader("Rain");
            inspector.AddField(region.map, "rainType");
            inspector.AddHeader("Audio");
            inspector.AddField(region.map, "music");
            inspector.AddField(region.map, "ambient");
            inspector.AddField(region.map, "snapshot");
            inspector.AddHeader("Time");
            inspector.AddField(region.map, "setTimeAtStart");
            inspector.AddField(region.map, "fixedTime");
            inspector.AddVariables("Init Variables", region.map.initVariables, null);
            inspector.AddVariables("Overwrite Variables", region.map.overwriteVariables, null);
        }
        #region Instance
        /// <summary>
        /// Cached by the Instance getter or set by SetInstance.
        /// </summary>
        private static MapEditorManager instance;
        /// <summary>
        /// Looks the manager up on first use and caches it. If none exists, it logs an error and
        /// returns null.
        /// </summary>
        public static MapEditorManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(MapEditorManager)) as MapEditorManager;
                    if (instance == null)
                        Debug.LogError("The scene doesn't have a MapEditorManager object");
                }
                return instance;
            }
        }
        /// <summary>
        /// Overrides the cached instance that the Instance getter returns.
        /// </summary>
        public static void SetInstance(MapEditorManager gm)
        {
            instance = gm;
        }
        #endregion
        /// <summary>
        /// Which mouse button started the rectangle selection. Left places on the front layer and
        /// Right on the back layer.
        /// </summary>
        public enum SelectingButton
        {
            None,
            Left,
            Right
        }
        /// <summary>
        /// What the next placement will put down. SetSelectedItem, SetSelectedLiquid and
        /// SetSelectedEntity switch between these values.
        /// </summary>
        public enum TypeSelected
        {
            None,
            Block,
            Coverage,
            Ore,
            Decoration,
            Liquid,
            Entity
        }
    }
}
