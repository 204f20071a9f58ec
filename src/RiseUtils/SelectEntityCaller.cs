/*
 * Stores the entity chosen in the shared SelectEntity picker and raises EntityChanged each time
 * one is chosen.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RiseUtils
{
    public class SelectEntityCaller : MonoBehaviour, IEntitySelectCaller
    {
        public UnityEvent EntityChanged;

        private EntityManager.EntityData entity;

        public EntityManager.EntityData Entity => entity;


        /// <summary>
        /// Passes this object as the caller, so the picker's Select comes back to the Select method
        /// below.
        /// </summary>
        public void OpenSelectEntity()
        {
            SelectEntity.Instance.Open(this);
        }

        public void Select(EntityManager.EntityData entity)
        {
            this.entity = entity;

            EntityChanged.Invoke();
        }
    }
}
