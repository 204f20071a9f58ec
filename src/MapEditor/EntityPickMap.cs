/*
 * Picking an entity on the map makes it the map editor's selected entity.
 */
using RiseUtils;

namespace MapEditor
{
    public class EntityPickMap : EntityPick
    {
        public override void PickEntity()
        {
            MapEditorManager.Instance.SetSelectedEntity(this.Entity);
        }
    }
}
