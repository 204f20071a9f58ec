/*
 * Picking an item on the map makes it the editor's selected item, passing the negation of
 * lastUsedFlag as the second argument.
 */
using RiseUtils;

namespace MapEditor
{
    public class ItemPickMap : ItemPick
    {
        public override void PickItem()
        {
            MapEditorManager.Instance.SetSelectedItem(this.Item, !this.lastUsedFlag);
        }
    }
}
