/*
 * Writes a light value into the map's light layer. Init selects value 1, and the five buttons
 * choose values 1 to 5. The inherited front, back, item, coverage and ore shortcuts are reused to
 * pick those same values. UpdatePlaceItem fills the shared toPlace dictionary with a single cell
 * at offset 0,0, and PlaceItem stamps that cell at the cursor's planet position. PlaceSelection
 * instead writes over every cell in the shared selection, offset from the map origin. A back
 * placement writes 0 rather than the selected value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
public class MapLightTool : MapTool {
    
    /// <summary>
    /// Value written by PlaceItem and PlaceSelection; the buttons only offer 1 to 5.
    /// </summary>
    public int selectedLight = 0;
    public Button button1, button2, button3, button4, button5;

    public override void Init(MapTools mapTools){
        base.Init(mapTools);
        SelectLight(1);
    }

    public void SelectLight(int value){
        selectedLight = value;

        // A value outside 1 to 5 still sets selectedLight but leaves every button color unchanged.
        switch(value){
            case 1:
            ButtonSelected(button1, true);
            ButtonSelected(button2, false);
            ButtonSelected(button3, false);
            ButtonSelected(button4, false);
            ButtonSelected(button5, false);
            break;
            case 2:
            ButtonSelected(button1, false);
            ButtonSelected(button2, true);
            ButtonSelected(button3, false);
            ButtonSelected(button4, false);
            ButtonSelected(button5, false);
            break;
            case 3:
            ButtonSelected(button1, false);
            ButtonSelected(button2, false);
            ButtonSelected(button3, true);
            ButtonSelected(button4, false);
            ButtonSelected(button5, false);
            break;
            case 4:
            ButtonSelected(button1, false);
            ButtonSelected(button2, false);
            ButtonSelected(button3, false);
            ButtonSelected(button4, true);
            ButtonSelected(button5, false);
            break;
            case 5:
            ButtonSelected(button1, false);
            ButtonSelected(button2, false);
            ButtonSelected(button3, false);
            ButtonSelected(button4, false);
            ButtonSelected(button5, true);
            break;
        }
    }

    private void ButtonSelected(Button button, bool value){
        ColorBlock block = button.colors;
        // Colors come from the owning MapTools, so Init must have stored it before the first call.
        block.normalColor = value? mapTools.selected : mapTools.unselected;
        block.highlightedColor = value? mapTools.selectedHighlight : mapTools.unselectedHightlight;
        button.colors = block;
    }

    public override void Select(){
        base.Select();

        // Shows the light marks while this tool is active; MapTool.Select hides them again when a
        // tool of another type takes over.
        MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.MapLightMark, true, true);
    }

    public override void PlaceItem(bool isBack){
        Vector2i pos = Region.Instance.GetPlanetPosition();
        foreach(KeyValuePair<int, MapBlockData> entry in MapEditorManager.Instance.toPlace){
			// Only the keys of toPlace are used; each is turned into a signed cell offset from the
			// cursor position.
			Region.Instance.map.SetMapLight((byte)(isBack? 0 : selectedLight), pos + Utils.ConvertToCoordSigned(entry.Key));			
        }
    }

    public override void PlaceSelection(bool isBack){
        // Selection keys are offsets from the map origin, not from the cursor.
        Vector2i start = Region.Instance.map.origin;
        foreach(KeyValuePair<int, MapBlockData> entry in MapEditorManager.Instance.selection){
			Region.Instance.map.SetMapLight((byte)(isBack? 0 : selectedLight), start + Utils.ConvertToCoordSigned(entry.Key));			
        }
    }

    public override void UpdatePlaceItem(){
        MapEditorManager.Instance.toPlace.Clear();

        // With width 1, left = -(1/2) = 0 and right = 1, so the loop visits only x = 0. The height
        // works the same way for y, giving one entry at offset (0,0).
        int width = 1;
        int left = -(width/2);
        int right = left + width;

        int heigth = 1;
        int bottom = -(heigth/2);
        int top = bottom + heigth;

        // The value stored with each key is never read by PlaceItem or PlaceSelection, which use
        // only the keys.
        MapBlockData blockData =  new MapBlockData(2900, 0, 0, 0, LiquidID.None, 0);
        for (int x = left; x < right; x++){
		    for (int y = bottom; y < top; y++){
                MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(x, y), blockData);
            }
        }
    }

    public override void UpdatePlaceMark(){
        // While a selection is being made or left Control is held, the preview shows the selection
        // instead of the single-cell footprint.
        if(MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl)){
            MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
        }
        else{
            MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
        }     
    }

    public override bool IsPlaceMarkAllowed {
        get {
            // The placemark is disallowed only while a selection is being made with the right
            // button.
            if (MapEditorManager.Instance.Selecting && MapEditorManager.Instance.SelectButton == MapEditorManager.SelectingButton.Right){
                return false;
            }
            return true;
        }
    }

    public override bool ShouldShowPlaceMark {
        get { return true; }
    }

    /// <summary>
    /// These toggle shortcuts are mapped to light values 1 to 5.
    /// </summary>
    public override void ToogleFront(){
        SelectLight(1);
    }

    public override void ToogleBack(){
        SelectLight(2);
    }

    public override void ToogleItem(){
        SelectLight(3);
    }

    public override void ToogleCoverage(){
        SelectLight(4);
    }

    public override void ToogleOre(){
        SelectLight(5);
    }
}

}
