/*
 * Owns the list of editor tools and the index of the active one, and forwards every editing action
 * to tools[selectedTool]. Start colors the buttons and shows only the active tool's options, then
 * passes itself to each tool's Init. Selecting by index goes through the tool's own Select. That
 * method hides the old tool's layer and calls back into SelectTool(MapTool), which stores the new
 * index, refreshes the buttons and has MapEditorManager rebuild the placement footprint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
public class MapTools : MonoBehaviour{
    /// <summary>
    /// Must stay within the range of tools, since every forwarding member indexes the list with it.
    /// </summary>
    public int selectedTool = 0;
    public List<MapTool> tools;
   
    public Color selected, unselected;
    public Color selectedHighlight, unselectedHightlight;

    /// <summary>
    /// MarkSelectedButton only touches buttons and option panels, so it can run before the tools
    /// receive this owner.
    /// </summary>
    private void Start() {
        MarkSelectedButton();
        
        foreach (MapTool tool in tools){
            tool.Init(this);
        }  
    }

    public void MarkSelectedButton(){
        for(int i = 0; i < tools.Count; i++){
            SetButtonColor(tools[i].button, i == selectedTool);
            if(i == selectedTool){
                tools[i].EnableOptions();
            }
            else{
                tools[i].DisableOptions();
            }
        }  
    }

    public void SetButtonColor(Button button, bool active){
        ColorBlock block = button.colors;
        block.normalColor = active? selected: unselected;
        block.highlightedColor = active? selectedHighlight : unselectedHightlight; 
        button.colors = block;
    }

    /// <summary>
    /// Goes through the tool's Select rather than setting the index directly, so the previous
    /// tool's layer gets hidden.
    /// </summary>
    public void SelectTool(int index){
        tools[index].Select();
    }

    public void SelectTool(MapTool tool){
        // A tool that is not in the list leaves selectedTool unchanged, but the footprint is still
        // rebuilt below.
        for(int i = 0; i < tools.Count; i++){
            if(tools[i] == tool){
                selectedTool = i;
                MarkSelectedButton();
            }
        }
        // Rebuilds the footprint for whichever tool is active now.
        MapEditorManager.Instance.UpdatePlaceItem();
    }

    public bool ShouldShowPlaceMark {
        get { return tools[selectedTool].ShouldShowPlaceMark; }
    }
    public bool IsPlaceMarkAllowed {
        get { return tools[selectedTool].IsPlaceMarkAllowed; }
    }

    public void PlaceItem(bool isBack){
        tools[selectedTool].PlaceItem(isBack);
    }

    public void PlaceSelection(bool isBack){
        tools[selectedTool].PlaceSelection(isBack);
    }
    public void UpdatePlaceItem(){
        tools[selectedTool].UpdatePlaceItem();
    }
    public void UpdatePlaceMark(){
        tools[selectedTool].UpdatePlaceMark();
    }

    public void SelectFill(){
        tools[selectedTool].SelectFill();
    }
    public void SelectOverlap(){
        tools[selectedTool].SelectOverlap();
    }

    public void ToogleFront(){
        tools[selectedTool].ToogleFront();
    }
    public void ToogleBack(){
        tools[selectedTool].ToogleBack();
    }
    public void ToogleItem(){
        tools[selectedTool].ToogleItem();
    }
    public void ToogleCoverage(){
        tools[selectedTool].ToogleCoverage();
    }
    public void ToogleOre(){
        tools[selectedTool].ToogleOre();
    }
    public void ToogleLiquid(){
        tools[selectedTool].ToogleLiquid();
    }
    public void ToogleEntity(){
        tools[selectedTool].ToogleEntity();
    }

    public void IncreaseX(){
        tools[selectedTool].IncreaseX();
    }
    public void DecreaseX(){
        tools[selectedTool].DecreaseX();
    }
    public void IncreaseY(){
        tools[selectedTool].IncreaseY();
    }
    public void DecreaseY(){
        tools[selectedTool].DecreaseY();
    }

    public void ToogleBothLayers(){
        tools[selectedTool].ToogleBothLayers();
    }
}

}
