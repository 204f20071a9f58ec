/*
 * Tool that uses the left mouse button to pick objects for the inspector and the right button to
 * open a menu for adding markers. A left click cycles through the entities under the cursor, then
 * tries a world item, and otherwise clears the inspector. Which of these are checked depends on
 * the layer toggles, which the item and entity shortcuts flip.
 */
using System.Collections.Generic;
using UnityEngine;
using RiseUtils;

namespace MapEditor {
public class SelectTool : MapTool
{	
	public LayerSelection layers;

	public override void Init(MapTools mapTools){
		base.Init(mapTools);
		
		layers.Init(mapTools);
    }

	public override void PlaceItem(bool isBack){
		if(Input.GetMouseButtonDown(0)){
			Vector2i pos = Region.Instance.GetPlanetPosition();
			if(layers.entity){
				List<CharacterBounds> bounds = MapEditorManager.Instance.GetEntityBounds(pos);
				bool ok = false;
				// The first entity that is not the inspected one becomes current. If every entity
				// here is already current, the inspector is focused instead. With no entities, ok
				// stays false and the search moves on to items.
				for(int i = 0; i < bounds.Count; i++){
					if(Inspector.Instance.CurrentObject != bounds[i].Entity){
						Inspector.Instance.CurrentObject = bounds[i].Entity;
						return;
					}
					ok = true;
				}
				if(ok){
					Inspector.Instance.ForceFocus();
					return;
				}
			}
			if(layers.item){
				WorldItem w = Region.Instance.map.GetItem(pos);
				if(w){
					Inspector.Instance.CurrentObject = w;
					return;
				}
			}
			Inspector.Instance.ClearObject();
			Inspector.Instance.Clear();
		}
		else if(Input.GetMouseButtonDown(1)){
			RiseUtils.ContextMenu menu = RiseUtils.ContextMenu.Instance;
			menu.Clear();
			Vector2 pos = BlockRaycast.GetWorldCoordinates();
			// Snaps to the half-unit grid and shifts right by 0.5, e.g. x = 1.3 gives 1.0 + 0.5 =
			// 1.5; z is -5.
			Vector3 position = new Vector3(Mathf.Floor(pos.x / 0.5f) * 0.5f + 0.5f, Mathf.Floor(pos.y/ 0.5f) * 0.5f, -5);
			menu.AddItem("Add Start Position", MapEditorManager.Instance.AddStartPosition, position);
			menu.AddItem("Add Exit Mark", MapEditorManager.Instance.AddExitMark, position);
			menu.AddItem("Add Trigger", MapEditorManager.Instance.AddTrigger, position);
			menu.AddItem("Add Cam Collider", MapEditorManager.Instance.AddCamCollider, position);
			menu.AddItem("Add Checkpoint", MapEditorManager.Instance.AddCheckpoint, position);
			menu.Show();
		}
    }

	public override void ToogleItem(){
		layers.ToogleItem();
	}

	public override void ToogleEntity(){
		layers.ToogleEntity();
	}
}

}
