/*
 * Foldable panel inside a Section. Expand, Contract and the toggle change its state, then ask the
 * section to resize every panel. SetSize keeps the width and sets the height to the pick list's
 * height plus a 24-unit header, or to just the header when folded.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
public class Panel : MonoBehaviour {

    /// <summary>
    /// Must be set through Init before Expand, Contract or ToogleExpanded is called.
    /// </summary>
    private Section section;
    public RectTransform pickList;
    private bool expanded = true;
    public Image foldArrow;

    public void Init(Section section){
        this.section = section;
    }

    public void Expand(){
        expanded = true;
        section.UpdatePanels();
    }

    public void Contract(){
        expanded = false;
        section.UpdatePanels();
    }

    public void ToogleExpanded(){
        expanded = !expanded;
        section.UpdatePanels();
    }

    public void SetSize(){  
        (transform as RectTransform).sizeDelta = new Vector2((transform as RectTransform).sizeDelta.x, expanded? pickList.sizeDelta.y + 24 : 24);
        if(foldArrow){
            foldArrow.transform.localEulerAngles = new Vector3(0, 0, expanded? 180 : 0);
        }
        pickList.gameObject.SetActive(expanded);
    }
}

}
