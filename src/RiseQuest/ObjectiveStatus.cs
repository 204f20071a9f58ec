/*
 * Tracks the live progress of one quest objective. The public constructor takes an initial reading
 * of the inventory count, player bool or player int, then calls Track to subscribe to the one game
 * event that matters for the objective's type. Each handler updates `completed` and
 * `currentQuantity`, then raises `Updated` and, when appropriate, `Completed`. `LoadFromStream`
 * restores the saved fields and subscribes again only in a Region scene, while `StopTrack` undoes
 * `Track`. `SaveToStream`, `LoadFromStream` and `DiscardFromStream` must all handle the same four
 * fields in the same order.
 */
using System;
using System.IO;
using UnityEngine;
using RiseTalk;

namespace RiseQuest
{
    public class ObjectiveStatus
    {
        /// <summary>
        /// Raised with the objective, the new completed flag and the current quantity whenever a
        /// relevant change happens. It is also raised when completion is lost, as after removing
        /// items or setting a bool back.
        /// </summary>
        public delegate void ObjectiveDelegate(RQ_Objective objective, bool completed, int currentQuantity);
        public delegate void ObjectiveCompletedDelegate(RQ_Objective objective);

        /// <summary>
        /// Written first by SaveToStream. The readers consume the byte but do not branch on its
        /// value.
        /// </summary>
        private const byte version = 1;

        /// <summary>
        /// Both fields are persisted. For Collect, Deliver, Kill and Int objectives,
        /// currentQuantity is compared against objective.quantity.
        /// </summary>
        public bool completed;
        public int currentQuantity;

        public string objectiveID;

        public event ObjectiveCompletedDelegate Completed;
        public event ObjectiveDelegate Updated;

        private RQ_Objective objective;
        public RQ_Objective Objective
        {
            get
            {
                return objective;
            }
        }

        /// <summary>
        /// Makes Track and StopTrack idempotent, so each handler is subscribed at most once and
        /// removed only if it was added.
        /// </summary>
        bool tracking = false;

        /// <summary>
        /// Used only by LoadFromStream, which fills the fields itself. Because RQ_Objective is a
        /// struct, objective keeps its default value until the stage lookup succeeds.
        /// </summary>
        private ObjectiveStatus() { }

        public ObjectiveStatus(RQ_Objective objective)
        {
            this.objectiveID = objective.objectiveID;
            this.objective = objective;
            this.completed = false;
            this.currentQuantity = 0;

            // FirstCheck runs inside the constructor, before any caller can attach to Completed.
            // An objective that is already satisfied is therefore only marked through the
            // completed field here. Track follows, so later changes are observed.
            FirstCheck();
            Track();
        }

        /// <summary>
        /// Only Deliver, Collect, Boolean and Int objectives get an initial reading. Kill and Event
        /// objectives start at zero and not completed.
        /// </summary>
        private void FirstCheck()
        {
            switch (objective.type)
            {
                case ObjectiveType.Deliver:
                case ObjectiveType.Collect:
                    Item item = ItemDatabase.Instance.GetItem(objective.itemID);
                    if (item != null)
                    {
                        // Example: if the objective needs 5 and the inventory already holds 7,
                        // currentQuantity becomes 7 and the objective is completed.
                        currentQuantity = MenuManager.Instance.inventory.GetItemQuantity(item);
                        if (currentQuantity >= objective.quantity)
                        {
                            completed = true;
                            if (Completed != null)
                                Completed(objective);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Item not found. ID: " + objective.itemID);
                    }
                    break;
                case ObjectiveType.Boolean:
                    // A missing key reads as false, so an objective whose boolValue is false
                    // counts as met from the start.
                    if (GameManager.Instance.player.GetBool(objective.eventName, false) == objective.boolValue)
                    {
                        completed = true;
                        if (Completed != null)
                            Completed(objective);
                    }
                    break;
                case ObjectiveType.Int:
                    currentQuantity = GameManager.Instance.player.GetInt(objective.eventName, 0);
                    if (currentQuantity >= objective.quantity)
                    {
                        completed = true;
                        if (Completed != null)
                            Completed(objective);
                    }
                    break;
            }
        }

        /// <summary>
        /// Record layout: version byte, objective ID string, completed bool, quantity as int32.
        /// </summary>
        public void SaveToStream(BinaryWriter writer)
        {
            writer.Write(version);

            writer.Write(objectiveID);

            writer.Write(completed);
            writer.Write(currentQuantity);
        }

        /// <summary>
        /// Resolves the definition by ID within the given stage. If the ID is not found, objective
        /// stays default and Track is not called.
        /// </summary>
        public static ObjectiveStatus LoadFromStream(BinaryReader reader, RQ_QuestStage stage)
        {
            byte v = reader.ReadByte();

            ObjectiveStatus os = new ObjectiveStatus();

            os.objectiveID = reader.ReadString();

            os.completed = reader.ReadBoolean();
            os.currentQuantity = reader.ReadInt32();

            if (stage.objectives.TryGetValue(os.objectiveID, out os.objective))
            {
                // Outside a Region scene the status is restored but listens to nothing until Track
                // is called.
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
                    os.Track();
            }

            return os;
        }

        /// <summary>
        /// Consumes one record in the same order as SaveToStream without building an object. This
        /// keeps the reader aligned when the owning stage cannot be resolved.
        /// </summary>
        public static void DiscardFromStream(BinaryReader reader)
        {
            byte v = reader.ReadByte();

            reader.ReadString();
            reader.ReadBoolean();
            reader.ReadInt32();
        }

        /// <summary>
        /// Deliver and Collect share the inventory add and remove events. Every other type listens
        /// to a single source.
        /// </summary>
        public void Track()
        {
            if (!tracking)
            {
                tracking = true;
                switch (objective.type)
                {
                    case ObjectiveType.Deliver:
                    case ObjectiveType.Collect:
                        MenuManager.Instance.InventoryItemAdded += OnItemAdded;
                        MenuManager.Instance.InventoryItemRemoved += OnItemRemoved;
                        break;
                    case ObjectiveType.Kill:
                        GameManager.Instance.EntityDeath += OnEntityDeath;
                        break;
                    case ObjectiveType.Event:
                        Dialogue.Instance.Event += OnEvent;
                        break;
                    case ObjectiveType.Boolean:
                        GameManager.Instance.player.OnSetBool += OnSetBool;
                        break;
                    case ObjectiveType.Int:
                        GameManager.Instance.player.OnSetInt += OnSetInt;
                        break;
                }
            }
        }

        /// <summary>
        /// An added item counts if it matches the objective's item ID exactly, or if the
        /// objective's item is a Placeholder whose list contains the ID. Example: the objective
        /// needs 3 of a placeholder listing IDs 10 and 11, and progress is 1; adding 2 of item 11
        /// gives 3, so completed turns true and Updated then Completed fire.
        /// </summary>
        public void OnItemAdded(int itemID, int quantity)
        {
            bool valid = false;
            if (itemID == objective.itemID)
            {
                valid = true;
            }
            else
            {
                Item item = ItemDatabase.Instance.GetItem(objective.itemID);
                if (item != null)
                {
                    if (item is Placeholder)
                    {
                        System.Collections.Generic.List<Item> items = ((Placeholder)item).items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].id == itemID)
                            {
                                valid = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Item not found. ID: " + objective.itemID);
                }
            }

            if (valid)
            {
                lock (this)
                {
                    currentQuantity += quantity;
                }
                // Remembering the previous state means Completed fires only on the false-to-true
                // transition, not on every further add once the objective is met.
                bool oldCompleted = completed;

                if (currentQuantity >= objective.quantity)
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                }

                if (Updated != null)
                    Updated(objective, completed, currentQuantity);

                if (completed && !oldCompleted)
                {
                    if (Completed != null)
                        Completed(objective);
                }
            }
        }

        /// <summary>
        /// Uses the same matching rule as OnItemAdded, but logs nothing when the objective's item
        /// is missing from the database.
        /// </summary>
        public void OnItemRemoved(int itemID, int quantity)
        {
            bool valid = false;
            if (itemID == objective.itemID)
            {
                valid = true;
            }
            else
            {
                Item item = ItemDatabase.Instance.GetItem(objective.itemID);
                if (item is Placeholder)
                {
                    System.Collections.Generic.List<Item> items = ((Placeholder)item).items;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].id == itemID)
                        {
                            valid = true;
                            break;
                        }
                    }
                }
            }

            if (valid)
            {
                lock (this)
                {
                    // Clamped at zero. Example: removing 5 when the count is 3 gives 0 rather than
                    // -2.
                    currentQuantity = Mathf.Max(currentQuantity - quantity, 0);
                }
                bool oldCompleted = completed;

                if (currentQuantity >= objective.quantity)
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                }

                if (Updated != null)
                    Updated(objective, completed, currentQuantity);

                if (completed && !oldCompleted)
                {
                    if (Completed != null)
                        Completed(objective);
                }
            }
        }

        /// <summary>
        /// Adds one per death of the matching entity. Reaching the target unsubscribes, so later
        /// deaths are ignored and Completed fires once, on that final kill.
        /// </summary>
        private void OnEntityDeath(int entityID)
        {
            if (entityID == objective.entityID)
            {
                currentQuantity++;

                if (currentQuantity >= objective.quantity)
                {
                    completed = true;
                    StopTrack();
                }
                else
                {
                    completed = false;
                }

                if (Updated != null)
                    Updated(objective, completed, currentQuantity);

                if (completed)
                {
                    if (Completed != null)
                        Completed(objective);
                }
            }
        }

        /// <summary>
        /// One matching event completes the objective and unsubscribes. currentQuantity is left
        /// unchanged.
        /// </summary>
        private void OnEvent(string name)
        {
            if (name == objective.eventName)
            {
                completed = true;
                StopTrack();

                if (Updated != null)
                    Updated(objective, completed, currentQuantity);

                if (Completed != null)
                    Completed(objective);
            }
        }

        /// <summary>
        /// Acts only on a change of state. Setting the wanted value while incomplete completes the
        /// objective, and setting any other value while complete reverts it. Repeating the same
        /// value does nothing, and tracking continues after completion.
        /// </summary>
        private void OnSetBool(string key, bool value)
        {
            if (key == objective.eventName)
            {
                if ((!completed && value == objective.boolValue)
                || (completed && value != objective.boolValue))
                {
                    completed = value == objective.boolValue;

                    if (Updated != null)
                        Updated(objective, completed, currentQuantity);

                    if (completed)
                        if (Completed != null)
                            Completed(objective);
                }
            }
        }

        private void OnSetInt(string key, int value)
        {
            if (key == objective.eventName)
            {
                // currentQuantity mirrors the stored value. Completed is raised on every set at or
                // above the target, not only on the first crossing. Example: with a target of 3,
                // setting 4 fires Completed, and setting 5 fires it again.
                currentQuantity = value;

                if (currentQuantity >= objective.quantity)
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                }

                if (Updated != null)
                    Updated(objective, completed, currentQuantity);

                if (completed)
                {
                    if (Completed != null)
                        Completed(objective);
                }
            }
        }

        /// <summary>
        /// Mirrors Track type for type. Calling it again after it has already run does nothing.
        /// </summary>
        public void StopTrack()
        {
            if (tracking)
            {
                tracking = false;
                switch (objective.type)
                {
                    case ObjectiveType.Deliver:
                    case ObjectiveType.Collect:
                        MenuManager.Instance.InventoryItemAdded -= OnItemAdded;
                        MenuManager.Instance.InventoryItemRemoved -= OnItemRemoved;
                        break;
                    case ObjectiveType.Kill:
                        GameManager.Instance.EntityDeath -= OnEntityDeath;
                        break;
                    case ObjectiveType.Event:
                        Dialogue.Instance.Event -= OnEvent;
                        break;
                    case ObjectiveType.Boolean:
                        GameManager.Instance.player.OnSetBool -= OnSetBool;
                        break;
                    case ObjectiveType.Int:
                        GameManager.Instance.player.OnSetInt -= OnSetInt;
                        break;
                }
            }
        }
    }
}
