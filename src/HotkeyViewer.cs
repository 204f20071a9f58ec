/*
 * Shows an on-screen key prompt for the world item on the block that Region picks, and hides it
 * whenever the game is not in the Playing state. ForceEnable sets a fixed prompt name that takes
 * precedence over the world lookup until ForceDisable is called. The key names are read one frame
 * after Start, and visibility is driven through the CanvasGroup alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HotkeyViewer : MonoBehaviour {

    private static HotkeyViewer instance;
    public static HotkeyViewer Instance => instance;

    public CanvasGroup group;
    public TMPro.TextMeshProUGUI text;

    string interactKey;
    string assignKey;

    string forceName;
    bool forceEnable;
    public bool IsForceEnabled => forceEnable;

    WorldItem lastWorldItem;

    public void ForceEnable(string forceName){
        this.forceName = forceName;
        forceEnable = true;
    }
    public void ForceDisable() {
        forceEnable = false;
    }

    IEnumerator Start() {
        group.alpha = 0;

        // waint some frame to let the cInput done it's job
        yield return null;

        interactKey = cInput.GetText("Interact");
        assignKey = cInput.GetText("Assign");

        text.text = interactKey;
    }

    private void Awake() {
        instance = this;
    }

    private void Update(){
        if(GameManager.Instance.State != GameState.Playing) {
            group.alpha = 0;
            return;
        }
        if(forceEnable) {
            // The text is written only on the frame the prompt appears, so a ForceEnable call made
            // while the prompt is already visible leaves the old text in place.
            if(group.alpha != 1) {
                text.text = interactKey + ": " + forceName;
                group.alpha = 1;
            }
            return;
        }

        ChunkBlock chunkBlock = Region.Instance.GetChunkBlock();
        BlockItemMarked blockItem = new BlockItemMarked();
        if(chunkBlock.chunk) {
            blockItem = chunkBlock.chunk.registeredBlocks[chunkBlock.x, chunkBlock.y];
        }

        bool have = false;
        if(
            chunkBlock.chunk &&
            !PointerOverCanvas.over &&
            GameManager.Instance.player.Entity.CheckAllowedDistance(6) &&
            blockItem.type != MarkedType.None
        ) {
            // The prompt is rebuilt only when it was hidden or the item differs from the one last
            // shown, so an unchanged prompt is not rewritten every frame.
            bool changed = group.alpha != 1 || blockItem.worldItem != lastWorldItem;
            if(blockItem.worldItem.IsInteractable && blockItem.worldItem.interactable.HaveInteraction){
                if(changed) {
                    lastWorldItem = blockItem.worldItem;
                    text.text =  interactKey + ": " + blockItem.worldItem.interactable.InteractName;
                }
                have = true;
            }
            if(blockItem.worldItem.IsAssignable && blockItem.worldItem.assignable.CanAssign){
                if(changed) {
                    lastWorldItem = blockItem.worldItem;
                    // For an item that is both interactable and assignable, the assign line goes
                    // under the interact line; otherwise it replaces the text.
                    if(have) {
                        text.text += "\n" + assignKey + ": " + blockItem.worldItem.assignable.AssignName;
                    }
                    else {
                        text.text = assignKey + ": " + blockItem.worldItem.assignable.AssignName;
                    }
                }
                have = true;
            }
        }
        if(have) {
            group.alpha = 1;
        }else {
            group.alpha = 0;
        }
    }
}
