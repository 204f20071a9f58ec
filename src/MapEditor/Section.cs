/*
 * Groups panels and refits the layout whenever one changes. Start hands itself to each panel and
 * waits one frame, then sizes every panel before the fitter recalculates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor {

public class Section : MonoBehaviour
{
	public SizeFitter sizeFitter;
	public List<Panel> panels;

	private IEnumerator Start(){
		foreach(Panel panel in panels){
			panel.Init(this);
		}
		yield return null;
		UpdatePanels();
	}

	public void UpdatePanels(){
		foreach(Panel panel in panels){
			panel.SetSize();
		}
		sizeFitter.Recalculate();
	}
}

}
