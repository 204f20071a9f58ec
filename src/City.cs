/*
 * Holds one city's state: its name, region position, nation, type, level, NPCs, owned chunks and
 * two item stores. Food items go in foodStock, everything else goes in stock, and the two share
 * one slot limit. Item changes raise StockChanged with the new total. SaveToStream and
 * LoadFromStream write and read the fields in the same fixed order, and the constructors must
 * create the collections before loading fills them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityManager;
using Random = System.Random;

[Serializable]
public class City
{
    public enum CityType
    {
        Normal,
        Factory
    }
    public const ushort version = 1;
    public Vector2i RegionPosition { get; set; }
    public string cityName;
    
    
    public string regionName;
    public List<NPCData> npcDatas;

    
    public string nationName;
    public CityType type;
    /// <summary>
    /// cityLevel drives MaxPopulation; levels above 6 and level 0 both fall to the default of 20.
    /// </summary>
    public byte cityLevel = 1;
    /// <summary>
    /// These chunk IDs are persisted as x and y pairs.
    /// </summary>
    public HashSet<ChunkID> chunks;

    public Dictionary<int,int> stock;
    public Dictionary<int,int> foodStock;

    /// <summary>
    /// Population counts the NPC list directly, so it is not checked against MaxPopulation here.
    /// </summary>
    public int Population => npcDatas.Count;
    public int MaxPopulation => cityLevel switch
    {
        1 => 6,
        2 => 10,
        3 => 14,
        4 => 16,
        5 => 18,
        6 => 20,
        _ => 20
    };

    /// <summary>
    /// Neither MaxStack nor MaxSlots depends on the level yet: every level gives 999 per item and
    /// 24 slots.
    /// </summary>
    public int MaxStack => cityLevel switch
    {
        _ => 999
    };

    
    public int MaxSlots => cityLevel switch
    {
        _ => 24
    };
    
    /// <summary>
    /// SetStockpile only ever raises this value, and it is saved as a single byte.
    /// </summary>
    int stockLevel = 1;

    public bool haveStockAccess;

    
    


    /// <summary>
    /// This counter is saved and restored, so IDs keep increasing across reloads and are not reused
    /// after an NPC is removed.
    /// </summary>
    private int lastNPCID;


    public City()
    {
        npcDatas = new List<NPCData>();
        chunks = new HashSet<ChunkID>();
        stock = new Dictionary<int, int>();
        foodStock = new Dictionary<int,int>();
    }

    public City(BinaryReader reader)
    {
        npcDatas = new List<NPCData>();
        chunks = new HashSet<ChunkID>();
        stock = new Dictionary<int, int>();
        foodStock = new Dictionary<int, int>();
        LoadFromStream(reader);
    }

    public void SetStockpile(Stockpile stockpile)
    {
        if (stockpile.stockLevel > stockLevel)
        {
            stockLevel = stockpile.stockLevel;
        }
    }

    public void AddNPC(NPCData data)
    {
        // The ID is assigned before the NPC is added, and the WP values are calculated after it
        // joins the list.
        data.CityID = GenerateNPCID();
        npcDatas.Add(data);
        data.CalculateMaxWP();
        data.CalculateCurrentWP();
    }

    public delegate void ItemDelegate(int id, int quantity);

    /// <summary>
    /// Raised with the item ID and its new stored quantity, which is 0 when the entry was removed.
    /// </summary>
    public event ItemDelegate StockChanged;
    
    public List<NPCPlace> NPCInChunk(Chunk chunk)
    {
        // Returns null, not an empty list, unless the chunk is the one at the city's region
        // position.
        if (Region.Instance.GetChunkBlock(RegionPosition.x,RegionPosition.y).chunk.ChunkId == chunk.ChunkId)
        {
            List<NPCPlace> npcDatas = new List<NPCPlace>();
            for (int i = 0; i < this.npcDatas.Count; i++)
            {
                npcDatas.Add(new NPCPlace(this.npcDatas[i], RegionPosition));
            }

            return npcDatas;
        }

        return null;
    }

    public List<NPCData> GetNPCByJob(Job job)
    {
        List<NPCData> npcs = new List<NPCData>();
        for (int i = 0; i < npcDatas.Count; i++)
        {
            if (npcDatas[i].CurrentJob.job == job)
            {
                npcs.Add(npcDatas[i]);
            }
        }

        return npcs;
    }
    
    public NPCData GetNPCByID(int id)
    {
        for (int i = 0; i < npcDatas.Count; i++)
        {
            if (npcDatas[i].CityID == id)
            {
                return npcDatas[i];
            }
        }

        return null;
    }
    
    public int AddToStock(ItemQuantity itemQuantity)
    {
        return AddToStock(itemQuantity.item, itemQuantity.quantity);
    }
    
    public int AddToStock(Item item, int quantity = 1)
    {
        return AddToStock(item.id,quantity,item is Consumable consItem && consItem.type == Consumable.ConsumableType.RealFood);
    }
    
    public int AddToStock(ItemStack stack)
    {
        return AddToStock(stack.Item.id,stack.Quantity,stack.Item is Consumable consItem && consItem.type == Consumable.ConsumableType.RealFood);
    }

    public int AddToStock(int id, int quantity = 1, bool isFood = false)
    {
        int maxStack = MaxStack;
        if (isFood)
        {
            if (foodStock.TryGetValue(id, out int storedQuantity))
            {
                // Example: 990 stored plus 20 makes 1010. The store is capped at 999, and 11 is
                // returned to the caller.
                int resultQuantity = storedQuantity + quantity;
                if (resultQuantity > maxStack)
                {
                    foodStock[id] = maxStack;
                    StockChanged?.Invoke(id,maxStack);
                    return resultQuantity - maxStack;
                }
                
                foodStock[id] = resultQuantity;
                StockChanged?.Invoke(id,resultQuantity);
                return 0;
            }
            else
            {
                // A new item ID needs a free slot counted across both dictionaries. Example: 20
                // stock entries plus 4 food entries fill all 24 slots.
                if (stock.Count + foodStock.Count < MaxSlots)
                {
                    if (quantity > maxStack)
                    {
                        foodStock.Add(id, maxStack);
                        StockChanged?.Invoke(id,maxStack);
                        return quantity - maxStack;
                    }
                    foodStock.Add(id, quantity);
                    StockChanged?.Invoke(id,quantity);
                    return 0;
                }
                else
                {
                    // With no free slot, nothing is stored, no event is raised, and the whole
                    // quantity comes back.
                    return quantity;
                }
            }
        }
        else
        {
            if (stock.TryGetValue(id, out int storedQuantity))
            {
                int resultQuantity = storedQuantity + quantity;
                if (resultQuantity > maxStack)
                {
                    stock[id] = maxStack;
                    StockChanged?.Invoke(id,maxStack);
                    return resultQuantity - maxStack;
                }
                
                stock[id] = resultQuantity;
                StockChanged?.Invoke(id,resultQuantity);
                return 0;
            }
            else
            {
                if (stock.Count + foodStock.Count < MaxSlots)
                {
                    if (quantity > maxStack)
                    {
                        stock.Add(id, maxStack);
                        StockChanged?.Invoke(id,maxStack);
                        return quantity - maxStack;
                    }
                    stock.Add(id, quantity);
                    StockChanged?.Invoke(id,quantity);
                    return 0;
                }
                else
                {
                    return quantity;
                }
            }
        }
    }
    
    public ItemIdQuantity GetFromStock(Item item, int quantity = 1)
    {
        return GetFromStock(item.id, quantity, item is Consumable consItem && consItem.type == Consumable.ConsumableType.RealFood);
    }
    public ItemIdQuantity GetFromStock(int id,int quantity = 1, bool isFood = false)
    {
        if (isFood)
        {
            if (foodStock.TryGetValue(id, out int storedQuantity))
            {
                // Example: 5 stored and 3 requested leaves 2 and returns 3. Requesting 8 removes
                // the entry and returns 5.
                if (storedQuantity > quantity)
                {
                    foodStock[id] = storedQuantity - quantity;
                    StockChanged?.Invoke(id, foodStock[id]);
                    return new ItemIdQuantity(id, quantity);
                }
                else if (storedQuantity == quantity)
                {
                    foodStock.Remove(id);
                    StockChanged?.Invoke(id, 0);
                    return new ItemIdQuantity(id, quantity);
                }
                else
                {
                    foodStock.Remove(id);
                    StockChanged?.Invoke(id, 0);
                    return new ItemIdQuantity(id, storedQuantity);
                }
            }
            else
            {
                return new ItemIdQuantity(id, 0);
            }
        }
        else
        {
            if (stock.TryGetValue(id, out int storedQuantity))
            {
                if (storedQuantity > quantity)
                {
                    stock[id] = storedQuantity - quantity;
                    StockChanged?.Invoke(id, stock[id]);
                    return new ItemIdQuantity(id, quantity);
                }
                else if (storedQuantity == quantity)
                {
                    stock.Remove(id);
                    StockChanged?.Invoke(id, 0);
                    return new ItemIdQuantity(id, quantity);
                }
                else
                {
                    stock.Remove(id);
                    StockChanged?.Invoke(id, 0);
                    return new ItemIdQuantity(id, storedQuantity);
                }
            }
            else
            {
                return new ItemIdQuantity(id, 0);
            }
        }
    }

    public ItemIdQuantity GetFood()
    {
        if (foodStock.Count > 0)
        {
            // Takes one unit of whichever food key the dictionary enumerates first; Dictionary
            // does not promise any particular order.
            int firstId = foodStock.Keys.First(); 
            return GetFromStock(firstId, 1, true);
        }

        // An empty food store returns ID 0 with quantity 0, so callers should check the quantity.
        return new ItemIdQuantity(0, 0);
    }
    

    
    public int GenerateNPCID()
    {
        // Pre-increment makes the first ID 1, so 0 is never handed out.
        return ++lastNPCID;
    }


    public void SaveToStream(BinaryWriter writer)
    {
        // The field order here must match LoadFromStream exactly; changing one means changing the
        // other.
        writer.Write(version);
        writer.Write(cityName);
        writer.Write(cityLevel);
        writer.Write(regionName);
        writer.Write(RegionPosition.x);
        writer.Write(RegionPosition.y);
        writer.Write(nationName);
        // type and stockLevel are written as single bytes, so their values must fit in 0..255.
        writer.Write((byte) type);
        
        writer.Write(lastNPCID);
        
        writer.Write(npcDatas.Count);
        for (int i = 0; i < npcDatas.Count; i++)
        {
            npcDatas[i].SaveToStream(writer);
        }
        
        writer.Write(chunks.Count);

        foreach (ChunkID chunk in chunks)
        {
            writer.Write(chunk.x);
            writer.Write(chunk.y);
        }
        
        writer.Write((byte) stockLevel);
        writer.Write(haveStockAccess);
        
        writer.Write(stock.Count);

        foreach (var pair in stock)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        
        writer.Write(foodStock.Count);

        foreach (var pair in foodStock)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
    }
    
    public void LoadFromStream(BinaryReader reader)
    {
        //version
        reader.ReadUInt16();
        // The version number read just before this line is discarded and does not change how the
        // rest is parsed.
        cityName = reader.ReadString();
        cityLevel = reader.ReadByte();
        regionName = reader.ReadString();
        RegionPosition = new Vector2i(reader.ReadInt32(),reader.ReadInt32());
        nationName = reader.ReadString();
        type = (CityType)reader.ReadByte();

        lastNPCID = reader.ReadInt32();
        
        int npcDatasSize = reader.ReadInt32();
        for (int i = 0; i < npcDatasSize; i++)
        {
            // The loaded NPCs and chunks are appended to the collections the constructor created,
            // so loading into a City that already holds data adds to it.
            npcDatas.Add(new NPCData(reader));
        }
        
        //chunks
        int chunksSize = reader.ReadInt32();
        for (int i = 0; i < chunksSize; i++)
        {
            chunks.Add(new ChunkID(reader.ReadInt32(),reader.ReadInt32()));
        }
        
        stockLevel = reader.ReadByte();
        haveStockAccess = reader.ReadBoolean();
        
        int stockSize = reader.ReadInt32();
        // The stock dictionaries are replaced rather than appended to. Loading does not raise
        // StockChanged, and a duplicate key in the stream would throw.
        stock = new Dictionary<int,int>(stockSize);
        for (int i = 0; i < stockSize; i++)
        {
            stock.Add(reader.ReadInt32(),reader.ReadInt32());
        }
        
        int foodStockSize = reader.ReadInt32();
        foodStock = new Dictionary<int,int>(foodStockSize);

        for (int i = 0; i < foodStockSize; i++)
        {
            foodStock.Add(reader.ReadInt32(),reader.ReadInt32());
        }
    }
}
