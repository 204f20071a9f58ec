/*
 * Writes one entity's placement record in a versioned binary layout, and reads it back, copies it
 * or skips it without creating an entity. SaveToStream always writes the current layout.
 * LoadFromStream, LoadToBytes and DiscardStream branch on a version passed in by the caller, and
 * all three must take the same fields, in the same order and under the same conditions, or every
 * later read in the stream is misaligned. SaveToStream starts with the entity data id, the
 * version, the guid bytes and the spawn condition. The three readers begin after that head, at the
 * entity id string, and get the version and spawn condition as arguments. Init caches sibling
 * components and runs before any load.
 */
using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EntityManager
{
    public class EntitySerializer : MonoBehaviour
    {
        /// <summary>
        /// Current layout number, written by SaveToStream. The readers test the passed version
        /// against thresholds up to 14, so a new field needs this bumped and a matching branch in
        /// LoadFromStream, LoadToBytes and DiscardStream.
        /// </summary>
        public const UInt16 version = 14;

        private Entity entity;

        [HideInInspector]
        public Vector2i planetPosition;

        [HideInInspector]
        public bool initialized;

        private DialogueController dialogue;
        [HideInInspector]
        public NPC npc;
        [HideInInspector]
        public SpecialNPCSpineBridge specialBridge;
        /// <summary>
        /// When true and the NPC has data, the full NPCData is saved. Otherwise a false flag is
        /// saved and the loader builds default NPCData from the entity data.
        /// </summary>
        [HideInInspector]
        public bool customData;
        /// <summary>
        /// The override flags with hp, defense and damageMultiplier are handed to
        /// EntityInfo.SetValues after a load of version 9 or later.
        /// </summary>
        [HideInInspector]
        public bool overrideHp;
        [HideInInspector]
        public int hp;
        [HideInInspector]
        public bool overrideDefense;
        [HideInInspector]
        public int defense;
        public float damageMultiplier = 1;

        public Entity Entity
        {
            get { return entity; }
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// The initialized guard makes this run once, so the calls from Start and LoadFromStream do
        /// not reset anything. It gives an NPC without data a default NPCData built from the entity
        /// data. It also copies the base hp and defense, which a later load overwrites.
        /// </summary>
        public void Init()
        {
            if (!initialized)
            {
                initialized = true;
                entity = GetComponent<Entity>();
                dialogue = GetComponent<DialogueController>();
                npc = GetComponent<NPC>();
                if (npc != null && npc.NpcData == null)
                {
                    npc.NpcData = new NPCData(Entity.entityData);
                }
                specialBridge = GetComponentInChildren<SpecialNPCSpineBridge>();
                hp = entity.entityData.hp;
                defense = entity.entityData.defense;
            }
        }
        
        /// <summary>
        /// Dereferences npc, so it is only usable on objects that carry an NPC component.
        /// </summary>
        public void UpdateAndResaveInMap()
        {
            npc.UpdateAllEquips();
            entity.ResaveInMap();
        }
        

        public virtual void SaveToStream(BinaryWriter writer)
        {
            writer.Write((ushort)entity.entityData.id);
            writer.Write(version);
            writer.Write(entity.guid.ToByteArray());
            entity.spawnCondition.SaveToStream(writer);
            writer.Write(entity.id);
            writer.Write(entity.startActive);
            
            writer.Write((Byte)entity.InitialSide);
            
            writer.Write(planetPosition.x);
            writer.Write(planetPosition.y);
            
            // A zero root on either action group is replaced by Map.defaultOrigin before writing.
            // The saved groups therefore never carry a zero root, and the live entity is changed
            // as well.
            if (entity.actionsOnSpawn.root == Vector2i.zero)
            {
                entity.actionsOnSpawn.root = Map.defaultOrigin;
            }
            if (entity.actionsOnDeath.root == Vector2i.zero)
            {
                entity.actionsOnDeath.root = Map.defaultOrigin;
            }
            
            entity.actionsOnSpawn.SaveToStream(writer);
            entity.actionsOnDeath.SaveToStream(writer);
            
            // Same order as the reader: protection and aggressive (version 5), behaviour (8),
            // faction (14), then the hp and defense overrides with the damage multiplier (9), then
            // customData (7).
            writer.Write(entity.protection);
            writer.Write(entity.aggressive);
            writer.Write((byte)entity.Behavior);
            writer.Write((byte) entity.faction);
            
            writer.Write(overrideHp);
            writer.Write(hp);
            
            writer.Write(overrideDefense);
            writer.Write(defense);
            
            
            writer.Write(damageMultiplier);
            
            writer.Write(customData);
            // Tag byte: 1 marks a normal NPC and is followed by a flag and optional NPCData. 2
            // marks a special NPC and is followed by a skin byte, which is 0 when there is no
            // bridge. 0 marks anything else and is followed by nothing.
            if (Entity.entityData.type == TypeNPC.NormalNPC)
            {
                writer.Write((byte)1);
                if (npc.NpcData == null || !customData)
                {
                    writer.Write(false);
                }
                else
                {
                    writer.Write(true);
                    npc.NpcData.SaveToStream(writer);
                }
            }
            else if (Entity.entityData.type == TypeNPC.SpecialNPC)
            {
                writer.Write((byte)2);
                if (specialBridge != null)
                {
                    writer.Write((byte)specialBridge.Skin);
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
            else
            {
                writer.Write((byte)0);
            }

            // The dialogue block is a presence flag, then allowConversation, actor name, dialogue
            // name and showName. The loader reads the first and last of these only from versions
            // 11 and 12.
            if (dialogue != null)
            {
                writer.Write(true);
                writer.Write(dialogue.allowConversation);
                writer.Write(dialogue.actorName);
                writer.Write(dialogue.dialogueName);
                writer.Write(dialogue.showName);
            }
            else
            {
                writer.Write(false);
            }
        }

        /// <summary>
        /// Applies the record field by field, each gated on the version that introduced it. Fields
        /// an older version lacks keep their current values. Example for version 8: side, position,
        /// spawn and death actions, protection, aggressive, behaviour and customData are read. Then
        /// the pre-10 boolean NPC block is read, without its behaviour byte because 8 is above 7.
        /// Dialogue is read with allowConversation forced true and showName left unchanged, and
        /// SetValues is skipped.
        /// </summary>
        public virtual void LoadFromStream(BinaryReader reader, ConditionGroup spawnCondition, ushort version)
        {
            Init();
            
            entity.CurrentState = Entity.State.Waiting;
            entity.spawnCondition = spawnCondition;
            entity.id = reader.ReadString();
            entity.startActive = reader.ReadBoolean();
            // Records before version 2 have no side byte, and initialSide stays as it is.
            if (version >= 2)
            {
                entity.initialSide = (SideDirection)reader.ReadByte();
            }
			planetPosition.x = reader.ReadInt32();
			planetPosition.y = reader.ReadInt32();
            if(version >= 4)
            {
                if (version >= 6)
                {
                    entity.actionsOnSpawn = EventActionGroup.LoadFromStream(reader);
                }
                entity.actionsOnDeath = EventActionGroup.LoadFromStream(reader);
                if (version >= 5)
                {
                    entity.protection = reader.ReadBoolean();
                    entity.aggressive = reader.ReadBoolean();
                }
                if (version >= 7)
                {
                    if (version >= 8)
                    {
                        entity.Behavior = (AIBehavior)reader.ReadByte();
                        if (version >= 9)
                        {
                            if (version >= 14)
                            {
                                entity.faction = (Faction)reader.ReadByte();
                            }
                            else if (entity.entityData.id != 5 && entity.entityData.id != 8)
                            {
                                entity.faction = entity.entityData.faction;
                            }
                            overrideHp = reader.ReadBoolean();
                            hp = reader.ReadInt32();
                            overrideDefense = reader.ReadBoolean();
                            defense = reader.ReadInt32();
                            damageMultiplier = reader.ReadSingle();
                        }
                    }
                    
                    customData = reader.ReadBoolean();
                }
            }
            /*
             * byte of 0 = no npc data
             * byte of 1 = has npc data
             * byte of 2 = special npc
             */
            if (version >= 10)
            {
                // From version 10 this is the tag byte written by SaveToStream. Earlier records
                // used a boolean here instead, and up to version 7 that block also held the
                // behaviour byte.
                byte hasNpcData = reader.ReadByte();
                if (hasNpcData == 1)
                {
                    if (reader.ReadBoolean())
                    {
                        // Tag 1 dereferences npc, so the object must carry an NPC component.
                        npc.NpcData = new NPCData(reader);
                    }
                    else
                    {
                        npc.NpcData = new NPCData(Entity.entityData);
                    }
                }
                else if (hasNpcData == 2)
                {
                    // The skin byte is always consumed, even without a bridge, so the reads after
                    // it stay aligned.
                    SpecialNPCSpineBridge.SkinType skin = (SpecialNPCSpineBridge.SkinType)reader.ReadByte();
                    if (specialBridge != null)
                    {
                        specialBridge.Skin = skin;
                    }
                }
            }
            else 
            {
                if (reader.ReadBoolean())
                {
                    if (version <= 7)
                    {
                        entity.Behavior = (AIBehavior)reader.ReadByte();
                    }
                    if (reader.ReadBoolean())
                    {
                        npc.NpcData = new NPCData(reader);
                    }
                    else
                    {
                        npc.NpcData = new NPCData(Entity.entityData);
                    }
                }
            }
            // A set flag dereferences dialogue, which requires a DialogueController on the object.
            if(reader.ReadBoolean())
            {
                if (version >= 11)
                {
                    dialogue.allowConversation = reader.ReadBoolean();
                }
                else
                {
                    dialogue.allowConversation = true;
                }
                dialogue.actorName = reader.ReadString();
                dialogue.dialogueName = reader.ReadString();
                if (version >= 12)
                {
                    dialogue.showName = reader.ReadBoolean();
                }

                dialogue.UpdateNameLabel();
            }

            // Only version 9 and later carry the override values. The entity's own Init runs first
            // if it has not yet.
            if (version >= 9)
            {
                if (!entity.Initialized)
                {
                    entity.Init();
                }
                entity.EntityInfo.SetValues(overrideHp, hp, overrideDefense, defense, damageMultiplier);
            }
        }
            
            
        /// <summary>
        /// Reads one record in the given version and re-emits it into a byte array in that same
        /// version's layout, without touching any entity. Event action groups are parsed and
        /// re-saved, and NPC data goes through NPCData.PassToStream. The head written by
        /// SaveToStream is neither read nor written here.
        /// </summary>
        public static byte[] LoadToBytes(BinaryReader reader, ushort version)
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    writer.Write(reader.ReadString());
                    writer.Write(reader.ReadBoolean());
		            if (version >= 2)
		            {
			            writer.Write(reader.ReadByte());
		            }
					writer.Write(reader.ReadInt32());
					writer.Write(reader.ReadInt32());
					if(version >= 4)
					{
						if (version >= 6)
						{
							EventActionGroup.LoadFromStream(reader).SaveToStream(writer);
						}
						EventActionGroup.LoadFromStream(reader).SaveToStream(writer);
						if (version >= 5)
						{
							writer.Write(reader.ReadBoolean());
							writer.Write(reader.ReadBoolean());
						}
						if(version >= 7)
						{
							if (version >= 8)
							{
								writer.Write(reader.ReadByte());
								if(version >= 9)
								{
									if(version >= 14)
									{
										writer.Write(reader.ReadByte());
									}
									writer.Write(reader.ReadBoolean());
									writer.Write(reader.ReadInt32());
									writer.Write(reader.ReadBoolean());
									writer.Write(reader.ReadInt32());
									writer.Write(reader.ReadSingle());
								}
							}
							writer.Write(reader.ReadBoolean());
						}

                    }
                    if (version >= 10)
                    {
                        byte hasNPCData = reader.ReadByte();
                        writer.Write(hasNPCData);
                        // Only tag 1 carries a complex-name flag, and NPC data follows only when
                        // that flag is true. Tag 2 carries one skin byte, and tag 0 carries
                        // nothing.
                        if (hasNPCData == 1)
                        {
                            bool hasComplexName = reader.ReadBoolean();
                            writer.Write(hasComplexName);
                            if (hasComplexName)
                            {
                                NPCData.PassToStream(reader, writer);
                            }
                        }
                        else if (hasNPCData == 2)
                        {
                            writer.Write(reader.ReadByte());
                        }
                    }
                    else
                    {
                        bool hasNPCData = reader.ReadBoolean();
                        writer.Write(hasNPCData);
                        if (hasNPCData)
                        {
                            if (version <= 7)
                            {
                                writer.Write(reader.ReadByte());
                            }
                            bool hasComplexName = reader.ReadBoolean();
                            writer.Write(hasComplexName);
                            if (hasComplexName)
                            {
                                NPCData.PassToStream(reader, writer);
                            }
                        }
                    }
                    
                    bool hasDialogue = reader.ReadBoolean();
                    writer.Write(hasDialogue);
                    if (hasDialogue)
                    {
                        if (version >= 11)
                        {
                            writer.Write(reader.ReadBoolean());
                        }
                        writer.Write(reader.ReadString());
                        writer.Write(reader.ReadString());
                        if (version >= 12)
                        {
                            writer.Write(reader.ReadBoolean());
                        }
                    }


                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Moves the reader past one record of the given version and keeps nothing. It follows
        /// LoadFromStream branch for branch. Event action groups and NPC data are parsed in full
        /// and dropped, since the record has no length to skip by.
        /// </summary>
        public static void DiscardStream(BinaryReader reader, ushort version)
        {
            reader.ReadString();
            reader.ReadBoolean();
            if (version >= 2)
            {
                reader.ReadByte();
            }
            reader.ReadInt32();
            reader.ReadInt32();
            if(version >= 4)
            {
                if (version >= 6)
                {
                    EventActionGroup.LoadFromStream(reader);
                }
                EventActionGroup.LoadFromStream(reader);
                if (version >= 5)
                {
                    reader.ReadBoolean();
                    reader.ReadBoolean();
                }
                if(version >= 7)
                {
                    if (version >= 8)
                    {
                        reader.ReadByte();
                        if(version >= 9)
                        {
                            if(version >= 14)
                            {
                                reader.ReadByte();
                            }
                            reader.ReadBoolean();
                            reader.ReadInt32();
                            reader.ReadBoolean();
                            reader.ReadInt32();
                            reader.ReadSingle(); 
                        }
                    
                    }
						
                    reader.ReadBoolean();
                }
                
            }
            if (version >= 10)
            {
                byte hasNPCData = reader.ReadByte();
                if (hasNPCData == 1)
                {
                    bool hasComplexName = reader.ReadBoolean();
                    if (hasComplexName)
                    {
                        NPCData.DiscardFromStream(reader);
                    }
                }
                else if (hasNPCData == 2)
                {
                    reader.ReadByte();
                }
            }
            else
            {
                bool hasNPCData = reader.ReadBoolean();
                if (hasNPCData)
                {
                    if (version <= 7)
                    {
                        reader.ReadByte();
                    }
                    bool hasComplexName = reader.ReadBoolean();
                    if (hasComplexName)
                    {
                        NPCData.DiscardFromStream(reader);
                    }
                }
            }
            bool hasDialogue = reader.ReadBoolean();
            if (hasDialogue)
            {
                if (version >= 11)
                {
                    reader.ReadBoolean();
                }
                reader.ReadString();
                reader.ReadString();

                if (version >= 12)
                {
                    reader.ReadBoolean();
                }
            }
        }
    }
}
