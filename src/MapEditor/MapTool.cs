/*
 * Base for the map editor tools. Each tool holds its button and an optional options panel, and
 * receives its MapTools owner in Init, which must run before Select. Select hides the marker layer
 * tied to the previously active tool when switching to a tool of a different type, then calls
 * MapTools.SelectTool to record the new index. Every editing hook is an empty virtual method, and
 * both placemark properties return false unless a subclass overrides them.
 */
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;

namespace MapEditor {
public class MapTool : MonoBehaviour {
    
    public Button button;
    public RectTransform toolOptions;

    protected MapTools mapTools;

    public virtual void Init(MapTools mapTools){
        this.mapTools = mapTools;
    }

    public virtual void Select(){
        // Reads the index that is still current, so this must happen before mapTools.SelectTool
        // replaces it.
        MapTool previous = mapTools.tools[mapTools.selectedTool];
        // A layer is hidden only when moving from its tool to a tool of another type; reselecting
        // the same type keeps it shown. Subclasses that show a layer do so after calling
        // base.Select.
        if (previous is EditBlockedTool && !(this is EditBlockedTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.Blocked, false, true);
        }
        if (previous is EditBuildingTool && !(this is EditBuildingTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.BuildingMark, false, true);
        }
        if (previous is MapLightTool && !(this is MapLightTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.MapLightMark, false, true);
        }
        if (previous is EditMusicMarkTool && !(this is EditMusicMarkTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.MusicMark, false, true);
        }
        if (previous is EditShowNameTool && !(this is EditShowNameTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.ShowName, false, true);
        }
        if (previous is EditNotSpawnTool && !(this is EditNotSpawnTool)){
             MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.NotSpawn, false, true);
        }

        mapTools.SelectTool(this);   
    }

    public void EnableOptions(){
        // Tools without an options panel leave toolOptions unassigned, and Unity's bool conversion
        // skips them.
        if(toolOptions){
            toolOptions.gameObject.SetActive(true);
        }
    }

    public void DisableOptions(){
        if(toolOptions){
            toolOptions.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Because both properties default to false, a tool shows no placemark unless it overrides
    /// them.
    /// </summary>
    public virtual bool ShouldShowPlaceMark {
        get { return false; }
    }
    public virtual bool IsPlaceMarkAllowed {
        get { return false; }
    }
    public virtual void PlaceItem(bool isBack){

    }
    public virtual void PlaceSelection(bool isBack){

    }
    public virtual void UpdatePlaceItem(){

    }
    public virtual void UpdatePlaceMark(){

    }

    public virtual void SelectFill(){

    }
    public virtual void SelectOverlap(){

    }

    public virtual void ToogleFront(){

    }
    public virtual void ToogleBack(){

    }
    public virtual void ToogleItem(){

    }
    public virtual void ToogleCoverage(){
        
    }
    public virtual void ToogleOre(){
        
    }
    public virtual void ToogleLiquid(){
        
    }
    public virtual void ToogleEntity(){
        
    }

    public virtual void IncreaseX(){

    }
    public virtual void DecreaseX(){

    }
    public virtual void IncreaseY(){

    }
    public virtual void DecreaseY(){

    }

    public virtual void ToogleBothLayers(){
        
    }

    public virtual void ToogleAutoBlocked(){
        
    }
}

}
