/*
 * Links an NPC's saved data, its SpineCharacter visuals and its hand slots. Setting NpcData gives
 * the data a back-reference to this NPC. Setting City changes faction and AI state: joining a city
 * makes the NPC Player faction and sends it either to travel or to its job schedule, while leaving
 * turns a Player NPC Wildling and lets it wander. Start waits one frame, finds SpineCharacter and
 * Hands among the children, initializes the visuals, and applies appearance, armor and main hand
 * when data exists. The appearance and equip methods read npcData, spineChar and hands, so they
 * require both.
 */
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// A class for NPC characters. Belongs to an NPC prefab that contains visual data for the npc. That emcompasses etc. the animator that gets derived using a SpineCharacter instance.
    /// Contains a reference to Entity that controls its stat values and Hands that represent the hand slots that can hold weapons, tools etc.
    /// </summary>
    public class NPC : MonoBehaviour
    {
        private NPCData npcData;

        public NPCData NpcData
        {
            get
            {
                return npcData;
            }

            set
            {
                npcData = value;
                if(npcData != null)
                {
                    // The back-reference lets code holding the data reach this NPC.
                    npcData.npc = this;
                }
            }
        }

        private SpineCharacter spineChar;

        public DialogueController dlgController;

        public SpineCharacter SpineChar { get { return spineChar; } }

        private Hands hands;

        public HumanAI ai;

        public Entity entity;

        [Tooltip("Check this if the NPC should be saved with the world.")]
        public bool isPermanent;
        [Tooltip("Check this if the NPC when spawned should update the armor and appearance.")]
        public bool updateAtStart;

        [HideInInspector]
        public Vector3 speechBubblePosition;

        private City city;

        public City City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
                if(city != null)
                {
                    // Joining any city makes the NPC Player faction.
                    entity.faction = Faction.Player;

                    UpdateName();

                    // The NPC travels when the city is in another region, or when the planet-space
                    // X gap exceeds 100. For example, an NPC at 250 with the city at 120 has a gap
                    // of 130 and goes to the city; at 180 the gap is 60 and it starts its job
                    // schedule.
                    if (city.regionName != Region.Instance.regionName || Mathf.Abs(Region.Instance.GetPlanetPosition(transform.position).x - city.RegionPosition.x) > 100)
                    {
                        ai.CurrentState = HumanAI.State.GoToCity;
                    }
                    else
                    {
                        ai.CurrentState = HumanAI.State.JobSchedule;
                    }
                }
                else
                {
                    // Only Player-faction NPCs switch to Wildling; any other faction is kept.
                    if(entity.faction == Faction.Player)
                    {
                        entity.faction = Faction.Wildling;
                    }
                    ai.CurrentState = HumanAI.State.Wander;
                }
            }
        }

        /// <summary>
        /// Gets appearance data from npcData and renders it on the visual representation
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            // The child lookups are deferred by one frame. Unlike UpdateAllEquips, this skips the
            // secondary hand.
            yield return null;

            spineChar = GetComponentInChildren<SpineCharacter>();
            hands = GetComponentInChildren<Hands>();
            spineChar.Init();

            if (npcData != null)
            {
                SetAppearance();
                UpdateArmor();
                EquipMainHand();
            }
        }

        public void UpdateAllEquips()
        {
            SetAppearance();
            UpdateArmor();
            EquipMainHand();
            EquipSecondaryHand();
        }

        public void BecomeAgressive()
        {
            ai.BecomeAgressive();
        }

        public void UpdateArmor()
        {
            spineChar.UpdateArmor(npcData.headEquip, npcData.backEquip, npcData.chestEquip, npcData.pantsEquip);
        }

        /// <summary>
        /// Gets mainHand data from npcData and renders it on the hand slot location of the visual representation.
        /// </summary>
        public void EquipMainHand()
        {
            // Outside the Region scene, the hand is left as it was.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                if (npcData.mainHand != null)
                {
                    // Each call builds a new item stack from the stored data.
                    hands.MainHand = MenuManager.Instance.inventory.CreateItemStack(npcData.mainHand);
                }
                else
                {
                    hands.MainHand = null;
                }
            }
        }

        public void UnequipMainHand()
        {
            hands.MainHand = null;
        }

        public void EquipSecondaryHand()
        {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                if (npcData.secondHand != null)
                {
                    // Like EquipMainHand, this acts only in the Region scene, and a null entry
                    // empties the slot.
                    hands.SecondaryHand = MenuManager.Instance.inventory.CreateItemStack(npcData.secondHand);
                }
                else
                {
                    hands.SecondaryHand = null;
                }
            }
        }

        public void UnequipSecondaryHand()
        {
            hands.SecondaryHand = null;
        }


        public void SetAppearance()
        {
            // The skin colour is set before the default skin is built, and the face and hair are
            // applied after it.
            spineChar.SetSkinColor(npcData.skinColor);
            SpineChar.BuildDefaultSkin();
            spineChar.SetFace(npcData.face);
            spineChar.SetHair(npcData.hair, npcData.hairColor);
            // Facial hair is applied only to male characters.
            if(spineChar.gender == Gender.Male)
            {
                spineChar.SetFacialHair(npcData.facialHair, npcData.facialHairColor);
            }
        }

        public void UpdateName()
        {
            // The City setter calls this after changing the faction.
            dlgController.UpdateNameLabel();
        }
    }
}
