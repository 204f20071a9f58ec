/*
 * Shows the icon of whatever MapEditorManager reports as selected, and hides it when nothing is.
 * Start registers the view with the manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
public class SelectedItemView : MonoBehaviour
{
	public Image icon;

	private void Start() {
		MapEditorManager.Instance.selectedItemView = this;
	}

	public void UpdateSelectedItem(){
		if(MapEditorManager.Instance.SelectedType != MapEditorManager.TypeSelected.None){
			if(MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid){
				icon.sprite = (MapEditorManager.Instance.SelectedLiquid).icon;
			}
			else if(MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Entity){
				icon.sprite = (MapEditorManager.Instance.SelectedEntity).icon;
			}
			else{
				// Any selected type other than None, Liquid or Entity is read through
				// SelectedItem's inventory icon.
				icon.sprite = MapEditorManager.Instance.SelectedItem.inventoryIcon;
			}
			icon.gameObject.SetActive(true);
		}
		else{
			icon.gameObject.SetActive(false);
		}
	}
}

}
