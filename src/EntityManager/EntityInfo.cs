/*
 * Tracks one entity's vital stats and status effects: hp, stamina, hunger, thirst, oxygen, body
 * temperature, defense and heat and cold resistance. It raises an event after most changes so bars
 * and other listeners can redraw. Init reads base values from the entity's data, and Start works
 * out defense and resistances from equipment: the player's inventory, or the NPC's gear for a mob.
 * Refresh runs regeneration, healing and oxygen on every call, scaled by Time.deltaTime. For the
 * player it also runs a once-per-second pass for wetness, food poison, hunger, thirst and
 * temperature. Init must run before Refresh, Damage or any event helper, because Entity and the
 * shared event args are set there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    public class EntityInfo : MonoBehaviour
    {
        /// <summary>
        /// AddStatusEffect keeps at most one entry per id: adding an id that is already present
        /// replaces that entry with a fresh start time instead of appending a second one.
        /// </summary>
        [HideInInspector]
        public List <StatusActive> statusEffects = new List<StatusActive>();

        // Override all stats, putting the values in the mob prefab
        public float damageMultiplier = 1;

        // attributes
        protected int hp;
        /// <summary>
        /// Kept as a float so regeneration and healing can build up across frames in fractions.
        /// CurrentHp rounds it up, so 0.1 left shows as 1.
        /// </summary>
        protected float currentHp;
        public float hpRegen;
        [Range(0, 1)]
        public float healSpeed;

        /// <summary>
        /// Capped at 100 by AddFood, SetFood and MaxHunger; thirst below is capped at 80 the same
        /// way, so the two bars have different maxima.
        /// </summary>
        private float hunger = 100;
        private float thirst = 80;


        protected int stamina;
        protected float currentStamina;
        protected float staminaRegen;

        protected int defense;

        public float temperature;
        protected TemperatureState temperatureState;

        protected int heatResistance;
        protected int coldResistance;

        /// <summary>
        /// Copied into oxygen by CalculateOxygen. While the head is under liquid, air drains one
        /// unit per second of Time.deltaTime, so 6 gives about six seconds before suffocation
        /// starts.
        /// </summary>
        public float initialOxygen = 6;
        protected float oxygen;
        protected float currentOxygen;
        public float oxygenRegenSpeed = 2;
        /// <summary>
        /// A fraction of MaxHp; half of it is dealt as damage every 0.5 s once air runs out. With
        /// MaxHp 100 and 0.1, that is CeilToInt(5) = 5 damage per half second.
        /// </summary>
        public float noOxygenDamage = 0.1f;

        // invulnerability when taking damage
        public float invulnerableTime;
        /// <summary>
        /// Holds the Time.time until which Damage ignores hits; every accepted hit pushes it
        /// forward by invulnerableTime.
        /// </summary>
        private float invulnerableTimer;

        // used when recalculating stamina
        public int initialStamina;
        public int initialStaminaRegen;
        public int initialDefense;

        // after stamina is used, the cooldown for the next time stamina will increase
        public float staminaRegenCooldown;
        /// <summary>
        /// Used instead of staminaRegenCooldown when a spend drains stamina to zero or below, so an
        /// empty bar can be given a longer wait before it refills.
        /// </summary>
        public float staminaRegenCooldownZero;
        /// <summary>
        /// Holds the Time.time after which Refresh may regenerate stamina again; each spend moves
        /// it forward.
        /// </summary>
        private float staminaRegenCooldownTimer;

        // healing
        private float healingAmount;

        // thirst and hunger speed
        public float hungerSpeed;
        /// <summary>
        /// Thirst lost per once-per-second player tick, before the Hot and Hyperthermia
        /// multipliers; hungerSpeed works the same way for hunger.
        /// </summary>
        public float thirstSpeed;

        // flood and temperature
        private float nextOxygenDamageTime;
        /// <summary>
        /// Set true before each temperature pass; Flood sets it false when it reaches a cell open
        /// to the air from the player's cell.
        /// </summary>
        private bool housed;
        /// <summary>
        /// Cells Flood has already visited in the current pass, keyed by Utils.ConvertToKey. It is
        /// created once and cleared by StartFillCheck before each pass.
        /// </summary>
        private HashSet<int> fillCheck;
        /// <summary>
        /// The player's cell in planet coordinates. It is both the centre of Flood's 12-cell search
        /// limit and the depth that picks the underground temperature band. It keeps its previous
        /// value when no chunk is found under the player.
        /// </summary>
        private Vector2i origin;

        // status attributes event args
        private AttributeEventArgs attributeEventArgs;

        // used to save position of damage popup
        [HideInInspector]
        public Vector3 damagePopupPos;

        // used to save position of floating health bar
        [HideInInspector]
        public Vector3 floatHpPos;

        /// <summary>
        /// Holds the Time.time when the next once-per-second player pass may run.
        /// </summary>
        private float tempTimer;
        /// <summary>
        /// Counts once-per-second passes; the temperature damage switch reads it modulo 2 and 3 to
        /// space out damage ticks.
        /// </summary>
        private int tempCounter;
        /// <summary>
        /// Refreshed every second while the player is at chest depth or deeper, so Wet is removed
        /// only after three seconds fully out of liquid.
        /// </summary>
        private float lastTimeWet;
        /// <summary>
        /// Damage dealt by the last Freezing or Burning tick. It grows with each tick and goes back
        /// to zero whenever TemperatureState changes.
        /// </summary>
        private int lastTempDamage;

        // float bar
        private bool overrideDefense;
        /// <summary>
        /// Guards every Entity.SwimController call in Refresh. When it is false, oxygen never
        /// drains and the entity is never treated as wet or underwater.
        /// </summary>
        public bool haveSwimController;
        /// <summary>
        /// When true, the first accepted hit in Damage takes a float bar from GameManager's pool;
        /// Kill releases it again.
        /// </summary>
        public bool showFloatBar;
        
        private FloatBar floatBar;

        /// <summary>
        /// Resets the visited set before a flood fill, creating it on first use. Refresh ignores
        /// the return value and relies on the field.
        /// </summary>
        private HashSet<int> StartFillCheck()
        {
            if (fillCheck == null)
                fillCheck = new HashSet<int>();
            else
                fillCheck.Clear();
            return fillCheck;
        }

        public Entity Entity { get; protected set; }

        /// <summary>
        /// The setter does not clamp. It raises OnHpChange, which also refreshes the healed preview
        /// through OnHeal.
        /// </summary>
        public virtual int CurrentHp
        {
            get => Mathf.CeilToInt(currentHp);
            set
            {
                currentHp = value;
                OnHpChange();
            }
        }

        /// <summary>
        /// Hp the entity will have once pending healing lands, capped at max. Example: currentHp
        /// 40.2, healingAmount 30, hp 100 gives CeilToInt(70.2) = 71.
        /// </summary>
        public virtual int HealedHp => Mathf.CeilToInt(Mathf.Clamp(currentHp + healingAmount, 0, hp));

        public virtual int MaxHp => hp;

        public virtual float HpPercentage => Mathf.Clamp01(currentHp / hp);

        public virtual float HealedHpPercentage => Mathf.Clamp01((currentHp + healingAmount) / hp);


        public virtual int CurrentStamina
        {
            get => Mathf.CeilToInt(currentStamina);
            set
            {
                currentStamina = value;
                OnStaminaChange();
            }
        }

        public virtual int MaxStamina => stamina;

        /// <summary>
        /// Stamina equivalent of HpPercentage, clamped to 0..1 for bar display.
        /// </summary>
        public virtual float StaminaPercentage => Mathf.Clamp01(currentStamina / stamina);

        public virtual float StaminaRegen => staminaRegen;
        
        public virtual int CurrentHunger
        {
            get => Mathf.CeilToInt(hunger);
            set
            {
                hunger = value;
                OnHungerChange();
            }
        }

        /// <summary>
        /// Divides by the same 100 as MaxHunger; ThirstPercentage below divides by 80 to match
        /// MaxThirst.
        /// </summary>
        public virtual float HungerPercentage => Mathf.Clamp01(hunger / 100);

        public virtual int MaxHunger => 100;
        
        public virtual int CurrentThirst
        {
            get => Mathf.CeilToInt(thirst);
            set
            {
                thirst = value;
                OnThirstChange();
            }
        }

        public virtual float ThirstPercentage => Mathf.Clamp01(thirst / 80);

        public virtual int MaxThirst => 80;

        public virtual int Defense => defense;

        /// <summary>
        /// Acts only on a real change. It removes the old state's status effect before adding the
        /// new one, then resets lastTempDamage so Freezing or Burning damage starts small again.
        /// Assigning the field directly skips all of this.
        /// </summary>
        public virtual TemperatureState TemperatureState
        {
            get => temperatureState;
            set
            {
                if (value != temperatureState)
                {
                    RemoveTemperatureStatusEffect(temperatureState);
                    AddTemperatureStatusEffect(value);
                    temperatureState = value;
                    lastTempDamage = 0;
                }
            }
        }

        public virtual int HeatResistance => heatResistance;

        public virtual int ColdResistance => coldResistance;

        public virtual float MaxOxygen => oxygen;

        public virtual float CurrentOxygen => currentOxygen;

        /// <summary>
        /// Takes hp and base defense from the entity's data and stamina, regen and oxygen from the
        /// inspector values, then fills hp, stamina and oxygen. The temperature of -301 is a
        /// sentinel: the first temperature pass in Refresh sees a value below -300 and snaps body
        /// temperature straight to the ambient value.
        /// </summary>
        public virtual void Init(Entity entity)
        {
            // One args object is reused by every attribute event through UpdateArgs, so a handler
            // that keeps it will see it change on the next event.
            attributeEventArgs = new AttributeEventArgs(0, 0);
            
            Entity = entity;

            // setting values
            hp = entity.entityData.hp;
            initialDefense = entity.entityData.defense;

            // calculating
            CalculateStamina();
            CalculateStaminaRegen();
            CalculateOxygen();

            // initializing
            currentHp = MaxHp;
            currentStamina = MaxStamina;
            invulnerableTimer = 0;

            temperature = -301;

            currentOxygen = MaxOxygen;
        }

        /// <summary>
        /// Replaces prefab values. overrideDefense makes CalculateStatsMob keep initialDefense
        /// instead of summing the NPC's gear. Hp is refilled to the new maximum.
        /// </summary>
        public void SetValues(bool overrideHp, int hp, bool overrideDefense, int defense, float damageMultiplier)
        {
            if (overrideHp) this.hp = hp;
            if (overrideDefense) initialDefense = defense;
            this.overrideDefense = overrideDefense;

            this.damageMultiplier = damageMultiplier;

            currentHp = MaxHp;
        }

        /// <summary>
        /// The player's defense and resistances come from the inventory and are recalculated on
        /// every inventory change. Temperature status effects left over from a loaded save that no
        /// longer match the loaded temperatureState are dropped. Mobs only compute defense once
        /// here.
        /// </summary>
        void Start()
        {
            if (gameObject.CompareTag("Player"))
            {
                CalculateStatsPlayer();
                ValidateStatusEffects();
                MenuManager.Instance.inventory.InventoryChanged += OnInventoryChange;
            }
            else
            {
                CalculateStatsMob();
            }
        }

        public virtual void Refresh()
        {
            // The sleeping bonus goes into a local copy, so it never builds up in hpRegen.
            float tempHpRegen = hpRegen;

            // Sleeping adds 30 hp per second while TimeManager reports the sleep state, and
            // otherwise 3 per second.
            if (Entity.IsSleeping())
            {
                if (TimeManager.Instance.Sleeping)
                    tempHpRegen += 30;
                else
                    tempHpRegen += 3;
            }

            // stop heal if all life is full
            if (healingAmount > 0 && currentHp == hp)
            {
                healingAmount = 0;
                OnStopHeal();
            }

            // Regeneration and healing apply only below max hp. Both may add in the same frame,
            // and the sum is clamped afterwards.
            if (tempHpRegen > 0 || healingAmount > 0)
            {
                if (currentHp < hp)
                {
                    if (tempHpRegen > 0)
                        currentHp += tempHpRegen * Time.deltaTime;

                    if (healingAmount > 0)
                    {
                        // Healing runs at healSpeed as a fraction of max hp per second. Example:
                        // hp 100, healSpeed 0.2 and a 0.02 s frame give 0.4 per frame, so 30
                        // pending hp lands in 75 frames, or 1.5 s.
                        float healAmount = hp * healSpeed * Time.deltaTime;

                        // stop healing if finished healing the amount designated        
                        if (healingAmount < healAmount)
                        {
                            // The last step takes only what remains, so the total healed equals
                            // the amount queued by Heal.
                            healAmount = healingAmount;
                            healingAmount = 0;

                            OnStopHeal();
                        }
                        else
                        {
                            healingAmount -= healAmount;
                        } 

                        currentHp += healAmount;
                    }

                    // Clamp after both regen and heal, since either could overshoot max.
                    if (currentHp > hp) currentHp = hp;

                    OnHpChange();
                }
            }

            // oxygen
            if (haveSwimController && Entity.SwimController.GetDeepness() >= LiquidDeepness.Head)
            {
                // Air drains by Time.deltaTime per frame and cannot go below zero. Each draining
                // frame pushes the first suffocation hit 1.5 s away, so running out grants that
                // grace before damage starts.
                if (currentOxygen > 0)
                {   
                    currentOxygen = Mathf.Max(0f, currentOxygen - Time.deltaTime);
                    OnOxygenChange();

                    // in case getting out of thee water it should wait before taking damage
                    nextOxygenDamageTime = Time.time + 1.5f;
                }
                else if (Time.time > nextOxygenDamageTime)
                {
                    // After air is gone, Suffocation is applied and damage that ignores defense
                    // repeats every 0.5 s for as long as the head stays under.
                    AddStatusEffect(StatusEffectID.Suffocation);
                    
                    Entity.Damage(Mathf.CeilToInt((noOxygenDamage*MaxHp)*0.5f), true);

                    nextOxygenDamageTime = Time.time + 0.5f;
                }
            }
            else 
            {
                // Stamina regenerates only when the head is not submerged, the spend cooldown has
                // passed, the bar is below max and the regen rate is positive.
                if (currentStamina < stamina && staminaRegenCooldownTimer < Time.time && StaminaRegen > 0)
                {
                    float currentStaminaRegen = StaminaRegen;

                    // Starving or dehydrated cuts regen to 5%. The <= comparison depends on
                    // TemperatureState's declaration order, so every state declared at or before
                    // Hypothermia gets 40%. Cold gets 70%. Example: regen 10 per second becomes
                    // 0.5, 4 or 7.
                    if (hunger <= 0 || thirst <= 0)
                    {
                        currentStaminaRegen *= 0.05f;
                    }
                    else if (temperatureState <= TemperatureState.Hypothermia)
                    {
                        currentStaminaRegen *= 0.4f;
                    }
                    else if (temperatureState == TemperatureState.Cold)
                    {
                        currentStaminaRegen *= 0.7f;
                    }

                    currentStamina = Mathf.Min(stamina, currentStamina + (currentStaminaRegen * Time.deltaTime));
                    OnStaminaChange();
                }

                // Air refills at oxygenRegenSpeed per second. Suffocation is cleared as soon as
                // refilling starts and again each frame while air is full.
                if (currentOxygen < oxygen)
                {
                    currentOxygen = Mathf.Min(oxygen, currentOxygen + (Time.deltaTime * oxygenRegenSpeed));
                    
                    RemoveStatusEffect(StatusEffectID.Suffocation);

                    OnOxygenChange();
                }
                else if (currentOxygen == oxygen)
                {
                    RemoveStatusEffect(StatusEffectID.Suffocation);
                }
            }

            // Re-applied every frame so the bar follows the entity's facing.
            if (floatBar != null)
                SetFloatBarPosition();

            // Everything below runs for the player at most once per second of Time.time.
            // tempCounter numbers these passes for the temperature damage cadence.
            if (gameObject.CompareTag("Player") && Time.time > tempTimer)
            {
                tempTimer = Time.time + 1;
                tempCounter++;

                // Chest depth or deeper makes the player Wet. Wet ignores cold resistance in the
                // temperature thresholds further down.
                if (haveSwimController && Entity.SwimController.GetDeepness() >= LiquidDeepness.Chest)
                {
                    AddStatusEffect(StatusEffectID.Wet);
                    lastTimeWet = Time.time;
                }
                else if (haveSwimController && Entity.SwimController.GetDeepness() == LiquidDeepness.None && Time.time > lastTimeWet + 3)
                {
                    RemoveStatusEffect(StatusEffectID.Wet);
                }

                // Food poison, hunger and thirst pause during dialogue and cutscenes, while
                // wetness and temperature keep running.
                if (GameManager.Instance.State != GameState.Dialogue && GameManager.Instance.State != GameState.Cutscene)
                {
                    // food poison
                    StatusActive statusActive;
                    // Food poison deals 5 damage per pass, ignoring defense, until TimeManager's
                    // CurrentTime is more than 5 past its start. Reapplying it through
                    // AddStatusEffect resets the start time.
                    if (TryGetStatusEffect(StatusEffectID.FoodPoison, out statusActive))
                    {
                        if (TimeManager.Instance.CurrentTime > statusActive.timeStarted + 5)
                            RemoveStatusEffect(StatusEffectID.FoodPoison);
                        else
                            Entity.Damage(5, true);
                    }

                    // hunger, thirst, temperature

                    // checking if die by hunger or thirst
                    if (hunger <= 0)
                    {
                        // At zero hunger each pass deals 3% of max hp, ignoring defense; with
                        // MaxHp 100 that is 3 per second.
                        AddStatusEffect(StatusEffectID.Starvation);
                        Entity.Damage(Mathf.CeilToInt(MaxHp * 0.03f), true);
                    }
                    else if (hunger > 0)
                    {
                        // calculating hunger consumption with state
                        float hungerMod = 1;
                        // Hypothermia burns hunger at 2.5 times and Cold at 2 times; every other
                        // state, Freezing included, uses 1.
                        switch (temperatureState)
                        {
                            case TemperatureState.Hypothermia:
                                hungerMod = 2.5f;
                                break;
                            case TemperatureState.Cold:
                                hungerMod = 2;
                                break;
                        }

                        // Example: hungerSpeed 0.05 while Cold removes 0.1 per second, so a full
                        // 100 lasts 1000 seconds.
                        hunger -= 1 * hungerSpeed * hungerMod;

                        if (hunger < 0)
                            hunger = 0;
                        else
                            RemoveStatusEffect(StatusEffectID.Starvation);

                        OnHungerChange();
                    }

                    // checking if the player is dehydrating inside water
                    if (haveSwimController && Entity.SwimController.GetDeepness() >= LiquidDeepness.Head)
                    {
                        // With the head in water, each pass adds 10 thirst up to the cap. This
                        // runs before the dehydration check, so it can lift thirst off zero in the
                        // same pass.
                        if (Entity.SwimController.GetMouthLiquid() == LiquidID.Water)
                            thirst = Mathf.Min(thirst + 10, MaxThirst);
                    }

                    // checking if die by dehydration
                    if (thirst <= 0)
                    {
                        AddStatusEffect(StatusEffectID.Dehydration);
                        Entity.Damage(Mathf.CeilToInt(MaxHp * 0.03f), true);
                    }
                    else if (thirst > 0)
                    {
                        // calculating thirst consumption with state
                        float thirstMod = 1;
                        // Hyperthermia drains thirst at 2.5 times and Hot at 2 times; the other
                        // states use 1.
                        switch (temperatureState) 
                        {
                            case TemperatureState.Hyperthermia:
                                thirstMod = 2.5f;
                                break;
                            case TemperatureState.Hot:
                                thirstMod = 2;
                                break;
                        }

                        thirst -= 1 * thirstSpeed * thirstMod;

                        if (thirst < 0)
                            thirst = 0;
                        else
                            RemoveStatusEffect(StatusEffectID.Dehydration);

                        OnThirstChange();
                    }
                }

                // temperature
                BiomeID biome = Region.Instance.GetPlayerBiome();
                BiomeData biomeData;

                // With no biome under the player, the Grasslands temperatures are used.
                if (biome == BiomeID.None)
                    biomeData = BiomeDatabase.Instance.biomes[BiomeID.Grasslands];
                else
                    biomeData = BiomeDatabase.Instance.biomes[biome];

                float hour = TimeManager.Instance.Hour;
                float setTemp = 0;
                bool rain = GameManager.Instance.Weather == Weather.Rainy;
                float fireHeat = 0;

                // housed starts true and only Flood can clear it, so the cases that skip Flood
                // count as indoors.
                housed = true;
                StartFillCheck();

                // getting fire heat
                if (Entity.Hands.SecondaryHand && Entity.Hands.SecondaryHand.Item is Misc misc && misc.emitHeat)
                {
                    // A heat-emitting item in the secondary hand sets the starting fire heat;
                    // nearby placed heat sources below can only raise it.
                    fireHeat = misc.heat;
                }

                // checking if the player is inside a house
                ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x, transform.position.y + 0.25f));
                // The chunk lookup samples a point 0.25 units above the transform's position.
                Map.MapType regionMap = Region.Instance.MapType;

                // Without a chunk under the player, the fire search and the flood are skipped, and
                // origin keeps its last value for the depth bands.
                if (chunkBlock.chunk)
                {
                    // The bounds run from id-2 to id+1, so a 4x4 block of chunks is scanned. Only
                    // the hottest active source within its own heatDistance counts; sources do not
                    // add up.
                    for (int y = chunkBlock.chunk.ChunkId.y - 2; y < chunkBlock.chunk.ChunkId.y + 2; y++)
                    {
                        for (int x = chunkBlock.chunk.ChunkId.x - 2; x < chunkBlock.chunk.ChunkId.x + 2; x++)
                        {
                            Chunk chunk = Region.Instance.GetChunk(x, y);
                            if (chunk == null) continue;

                            for (int i = 0; i < chunk.items.Count; i++)
                            {
                                if (chunk.items[i].active && chunk.items[i].misc.emitHeat)
                                {
                                    if (Vector2.Distance(transform.position, chunk.items[i].transform.position) < chunk.items[i].misc.heatDistance)
                                    {
                                        if (chunk.items[i].misc.heat > fireHeat)
                                            fireHeat = chunk.items[i].misc.heat;
                                    }
                                }
                            }
                        }
                    }

                    origin = Region.Instance.GetPlanetPosition(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
                    // Internal maps, and any cell more than 10 below surfaceLevel, count as housed
                    // without a flood fill.
                    if (regionMap == Map.MapType.Internal || origin.y < Region.Instance.surfaceLevel - 10)
                    {
                        housed = true;
                    }
                    else
                    {
                        Flood(origin.x, origin.y);
                    }
                }

                // && binds tighter than ||, so this reads: Internal map, or Instance map with
                // Custom temperature. Both use the map's fixed temperature.
                if (regionMap == Map.MapType.Internal || regionMap == Map.MapType.Instance && Region.Instance.map.temperatureType == Map.TemperatureType.Custom)
                {
                    setTemp = Region.Instance.map.temperature;
                }
                else
                {
                    // Within 500 cells of the surface, or on an instance map, biome temperatures
                    // apply by hour: day over (6, 18), night below 5 or above 20, and blends
                    // between 18-20 and 5-6, with Utils.Normalize giving the blend factor. Deeper
                    // down, fixed bands get hotter with depth: 31 for the first band, rising to
                    // 113 below 1600. Example: origin.y at surfaceLevel - 1100 gives 55.
                    if (origin.y >= Region.Instance.surfaceLevel - 500 || (Region.Instance.map != null && Region.Instance.map.Type == Map.MapType.Instance))
                    {
                        if (hour > 6 && hour < 18)
                        {
                            setTemp = rain ? biomeData.dayRainingTemperature : biomeData.dayTemperature;
                        }
                        else if (hour < 5 || hour > 20)
                        {
                            setTemp = rain ? biomeData.nightRainingTemperature : biomeData.nightTemperature;
                        }
                        else if (hour >= 18 && hour <= 20)
                        {
                            if (rain)
                                setTemp = Mathf.Lerp(biomeData.dayRainingTemperature, biomeData.nightRainingTemperature, Utils.Normalize(hour, 18, 20));
                            else
                                setTemp = Mathf.Lerp(biomeData.dayTemperature, biomeData.nightTemperature, Utils.Normalize(hour, 18, 20));
                        }
                        else if (hour >= 5 && hour <= 6)
                        {
                            if (rain)
                                setTemp = Mathf.Lerp(biomeData.nightRainingTemperature, biomeData.dayRainingTemperature, Utils.Normalize(hour, 5, 6));
                            else
                                setTemp = Mathf.Lerp(biomeData.nightTemperature, biomeData.dayTemperature, Utils.Normalize(hour, 5, 6));
                        }
                    }
                    else if (origin.y < Region.Instance.surfaceLevel - 1600)
                        setTemp = 113;
                    else if (origin.y < Region.Instance.surfaceLevel - 1400)
                        setTemp = 82;
                    else if (origin.y < Region.Instance.surfaceLevel - 1200)
                        setTemp = 64;
                    else if (origin.y < Region.Instance.surfaceLevel - 1000)
                        setTemp = 55;
                    else if (origin.y < Region.Instance.surfaceLevel - 700)
                        setTemp = 46;
                    else
                        setTemp = 31;
                }

                // Cold thresholds: below coldHighTemp is Hypothermia, below coldLowTemp is Cold,
                // and below coldDamageTemp is Freezing. Cold resistance lowers them, but not while
                // Wet. Example: coldResistance 8 when dry gives 5, 14 and -4; when wet it gives 7,
                // 16 and -2.
                float coldHighTemp = 7f - ((HaveStatusEffect(StatusEffectID.Wet) ? 0 : coldResistance) * 0.25f);
                float coldLowTemp = coldHighTemp + 9;
                float coldDamageTemp = coldHighTemp - 9;

                // Hot thresholds: above hotHighTemp is Hot, above hotLowTemp is Hyperthermia, and
                // above hotDamageTemp is Burning. With heatResistance 0 they are 27, 40 and 53;
                // each point of resistance raises all three by 0.25.
                float hotLowTemp = 40 + (heatResistance * 0.25f);
                float hotHighTemp = hotLowTemp - 13;
                float hotDamageTemp = hotLowTemp + 13;

                // fire heat
                float diff = 24 - setTemp;

                // diff is taken before the +4, so it reflects the raw ambient. Indoors, cold
                // ambient gets +4, and fire heat is multiplied by diff*0.15 once ambient is more
                // than 6.7 below 24. Outdoors it is multiplied by diff*0.05 only past a gap of 20.
                // Example: ambient 4 with fire 5 gives 4+4+15 = 23 housed and 4+5 = 9 outside.
                if (housed)
                {
                    if (setTemp < 16)
                        setTemp += 4;

                    if (diff > 6.7f)
                        fireHeat *= diff * 0.15f;
                }
                else
                {
                    if (diff > 20)
                        fireHeat *= diff * 0.05f;
                }

                setTemp += fireHeat;


                // initializes temperature
                if (temperature < -300)
                    temperature = setTemp;

                // Body temperature moves toward the target by 40% of the gap, at least 1, when the
                // target is past the burning line or the body is climbing out of freezing.
                // Otherwise it moves 0.2 per pass, or 0.5 below 24 near a fire of at least 2.
                // Example: body 10, target 60, hotDamageTemp 53 gives a step of 20. The clamp
                // keeps the step from overshooting the target.
                if (setTemp > temperature)
                {
                    if (setTemp > hotDamageTemp || (temperature < coldDamageTemp && setTemp >= coldDamageTemp)) // leaving freezing damage or entering hotdamage
                    {
                        temperature += Mathf.Max((setTemp - temperature) * 0.4f, 1);
                    }
                    else
                    {
                        if (temperature < 24 && fireHeat >= 2) // normalizing faster when have fire
                            temperature += 0.5f;
                        else
                            temperature += 0.2f;
                    }
                    
                    if (temperature > setTemp)
                        temperature = setTemp;
                }
                else if (setTemp < temperature)
                {
                    // Mirror of the warming branch: a fast 40% step when the target is below
                    // freezing or the body is leaving the burning range, otherwise 0.2 per pass,
                    // and never below the target.
                    if (setTemp < coldDamageTemp || (temperature > hotDamageTemp && setTemp <= hotDamageTemp)) // leaving hot damage or enter freezing
                    {
                        temperature -= Mathf.Max((temperature - setTemp) * 0.4f, 1);
                    }
                    else
                    {
                        temperature -= 0.2f;
                    }
                    
                    if (temperature < setTemp)
                        temperature = setTemp;
                }

                // Listeners receive the ambient target and the body temperature. The state below
                // is chosen with the cold thresholds checked first.
                OnTemperatureChange(setTemp, temperature);

                // setting state
                if (temperature < coldDamageTemp)
                    TemperatureState = TemperatureState.Freezing;
                else if (temperature < coldHighTemp)
                    TemperatureState = TemperatureState.Hypothermia;
                else if (temperature < coldLowTemp)
                    TemperatureState = TemperatureState.Cold;
                else if (temperature > hotDamageTemp)
                    TemperatureState = TemperatureState.Burning;
                else if (temperature > hotLowTemp)
                    TemperatureState = TemperatureState.Hyperthermia;
                else if (temperature > hotHighTemp)
                    TemperatureState = TemperatureState.Hot;
                else
                    TemperatureState = TemperatureState.Normal;

                // Hypothermia and Hyperthermia deal 1% of max hp every third pass. Freezing and
                // Burning add 2% to lastTempDamage every second pass, so hits escalate (2, 4, 6...
                // with MaxHp 100) until the state changes and the setter resets it.
                switch (TemperatureState)
                {
                    case TemperatureState.Normal:
                    case TemperatureState.Cold:
                    case TemperatureState.Hot:
                        break;
                    case TemperatureState.Hypothermia:
                    case TemperatureState.Hyperthermia:
                        if (tempCounter % 3 == 0)
                        {
                            Entity.Damage(Mathf.CeilToInt(MaxHp * 0.01f), true);
                        }
                        break;
                    case TemperatureState.Freezing:
                    case TemperatureState.Burning:
                        if (tempCounter % 2 == 0)
                        {
                            lastTempDamage += Mathf.CeilToInt(MaxHp * 0.02f);
                            Entity.Damage(lastTempDamage, true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Recursive flood fill from the player's cell. It looks for a path to open air, meaning no
        /// back wall and either no front block or a platform front block. It starts with housed true
        /// and sets it false once such a cell is reached. After that, all pending calls return at
        /// once.
        /// </summary>
        private void Flood(int x, int y)
        {
            if (!housed) return;

            // Visited cells are skipped, so each cell is tested at most once per pass.
            int key = Utils.ConvertToKey(x, y);
            
            if (fillCheck.Contains(key)) return;

            fillCheck.Add(key);

            // The bool argument picks the layer: true reads the back wall, false the front block.
            BlockID back = Region.Instance.GetBlock(x, y, true);
            BlockID front = Region.Instance.GetBlock(x, y, false);

            bool isPlatform = false;
            // Only real front blocks are looked up in the item database to see whether they are
            // platforms.
            if (front > BlockID.None)
                isPlatform = ItemDatabase.Instance.GetItem<Block>((int) front).platform;

            if (back <= 0 && (front <= 0 || isPlatform))
            {
                housed = false;
                return;
            }
            else if ((front > 0 && !isPlatform) || Mathf.Abs(x - origin.x) > 12 || Mathf.Abs(y - origin.y) > 12)
            {
                // Solid front blocks stop the search, and so does moving more than 12 cells from
                // origin on either axis. An opening farther away than that is never found, so such
                // a space counts as housed.
                return;
            }
            
            // Up is tried first, then left, right and down; once housed is false, the remaining
            // calls return at their first check.
            Flood(x, y + 1);
            Flood(x - 1, y);
            Flood(x + 1, y);
            Flood(x, y - 1);
        }

        /// <summary>
        /// Writes the field directly, so no status effects change and lastTempDamage is kept. Start
        /// later removes temperature effects that do not match this state.
        /// </summary>
        public void LoadTemperatureState(TemperatureState state)
        {
            temperatureState = state;
        }

        /// <summary>
        /// Walks backwards because RemoveStatusEffect shrinks the list, and a forward loop would
        /// skip the element after each removal.
        /// </summary>
        private void ValidateStatusEffects()
        {
            for (int i = statusEffects.Count -1; i >= 0; i--)
            {
                if (statusEffects[i].id == StatusEffectID.Cold && temperatureState != TemperatureState.Cold)
                {
                    RemoveStatusEffect(StatusEffectID.Cold);
                }
                else if (statusEffects[i].id == StatusEffectID.Hypothermia && temperatureState != TemperatureState.Hypothermia)
                {
                    RemoveStatusEffect(StatusEffectID.Hypothermia);
                }
                else if (statusEffects[i].id == StatusEffectID.Freezing && temperatureState != TemperatureState.Freezing)
                {
                    RemoveStatusEffect(StatusEffectID.Freezing);
                }
                else if (statusEffects[i].id == StatusEffectID.Hot && temperatureState != TemperatureState.Hot) 
                {
                    RemoveStatusEffect(StatusEffectID.Hot);
                }
                else if (statusEffects[i].id == StatusEffectID.Hyperthermia && temperatureState != TemperatureState.Hyperthermia)
                {
                    RemoveStatusEffect(StatusEffectID.Hyperthermia);
                }
                else if (statusEffects[i].id == StatusEffectID.Burning && temperatureState != TemperatureState.Burning) 
                {
                    RemoveStatusEffect(StatusEffectID.Burning);
                }
            }
        }

        /// <summary>
        /// A repeat add only refreshes the start time and raises no event. StatusEffectAdded fires
        /// only for an id not already present.
        /// </summary>
        public void AddStatusEffect(StatusEffectID id)
        {
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].id == id)
                {
                    statusEffects[i] = new StatusActive(id, TimeManager.Instance.CurrentTime);
                    return;
                }
            }

            statusEffects.Add(new StatusActive(id, TimeManager.Instance.CurrentTime));
            StatusEffectAdded?.Invoke(id);
        }

        /// <summary>
        /// Removes the first entry with this id and raises StatusEffectRemoved; an absent id does
        /// nothing and raises nothing.
        /// </summary>
        public void RemoveStatusEffect(StatusEffectID id)
        {
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].id == id)
                {
                    statusEffects.RemoveAt(i);
                    StatusEffectRemoved?.Invoke(id);
                    return;
                }
            }
        }

        /// <summary>
        /// When the id is absent, the out value is a default StatusActive and the result is false.
        /// </summary>
        public bool TryGetStatusEffect(StatusEffectID id, out StatusActive statusActive)
        {
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].id == id)
                {
                    statusActive = statusEffects[i];
                    return true;
                }
            }

            statusActive = new StatusActive();
            return false;
        }

        public bool HaveStatusEffect(StatusEffectID id)
        {
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].id == id)
                    return true;
            }

            return false;
        }

        public void SetFloatBarPosition()
        {
            // The x offset follows the last faced direction, with its sign flipped when
            // invertedDirection is set; y is kept and z is zero. floatBar must be non-null here:
            // Refresh checks it and Damage assigns it first.
            floatBar.transform.localPosition = new Vector3(Entity.invertedDirection ? floatHpPos.x * Entity.LastFacedDirection * -1 : floatHpPos.x * Entity.LastFacedDirection, floatHpPos.y);
        }

        /// <summary>
        /// The int overload acts only on the player and does nothing for other entities, while the
        /// float overload below spends stamina on any entity. Dropping to zero or below clamps to
        /// zero and uses the longer staminaRegenCooldownZero.
        /// </summary>
        public virtual void SpendStamina(int amount)
        {
            if (gameObject.CompareTag("Player"))
            {
                currentStamina -= amount;

                if (currentStamina <= 0)
                {
                    currentStamina = 0;
                    staminaRegenCooldownTimer = Time.time + staminaRegenCooldownZero;
                }
                else
                {
                    staminaRegenCooldownTimer = Time.time + staminaRegenCooldown;
                }

                OnStaminaChange();
            }
        }

        public virtual void SpendStamina(float amount)
        {
            currentStamina -= amount;

            if (currentStamina <= 0)
            {
                currentStamina = 0;
                staminaRegenCooldownTimer = Time.time + staminaRegenCooldownZero;
            }
            else
            {
                staminaRegenCooldownTimer = Time.time + staminaRegenCooldown;
            }

            OnStaminaChange();
        }

        /// <summary>
        /// Clamps at max and leaves the regen cooldown alone.
        /// </summary>
        public virtual void AddStamina(int amount)
        {
            currentStamina += amount;

            if (currentStamina > stamina)
                currentStamina = stamina;

            OnStaminaChange();
        }

        // heal method
        public virtual void Heal(int amount)
        {
            // dont heal if already at full life
            if (currentHp == hp)
                return;

            // Pending healing builds up across calls and is capped at the missing hp. Example:
            // currentHp 70, hp 100, Heal(50) leaves healingAmount 30. Refresh then applies it over
            // time.
            healingAmount += amount;
            
            // normalize 
            if (currentHp + healingAmount > hp)
                healingAmount = hp - currentHp;

            OnHeal();
        }

        public virtual void AddFood(int amount)
        {
            hunger += amount;
            // A negative amount lowers hunger; the clamp keeps it within 0..100.
            hunger = Mathf.Clamp(hunger, 0, 100);

            OnHungerChange();
        }

        public virtual void AddWater(int amount)
        {
            thirst += amount;
            // Same as AddFood but capped at 80, the thirst maximum.
            thirst = Mathf.Clamp(thirst, 0, 80);

            OnThirstChange();
        }

        public virtual void SetFood(int amount)
        {
            hunger = amount;
            hunger = Mathf.Clamp(hunger, 0, 100);

            OnHungerChange();
        }

        public virtual void SetWater(int amount)
        {
            thirst = amount;
            thirst = Mathf.Clamp(thirst, 0, 80);

            OnThirstChange();
        }

        // damage method    
        public virtual bool Damage(DamageInfo info, bool ignoreDefense = false)
        {
            // A dead entity takes no further damage, and the call returns false.
            if (currentHp <= 0) 
                return false;

            // Hits during the invulnerability window are ignored and return false.
            if (Time.time > invulnerableTimer)
            {
                // activate floatbar when the entity has been damaged for the first time
                if (floatBar == null && showFloatBar)
                {
                    // The float bar is taken from the pool only on the first accepted hit, and
                    // only when showFloatBar is set.
                    floatBar = GameManager.Instance.FloatBarPool;
                    floatBar.Register(this);

                    floatBar.transform.SetParent(transform);
                    SetFloatBarPosition();
                }

                invulnerableTimer = Time.time + invulnerableTime;

                int damage;

                if (ignoreDefense)
                {
                    damage = info.Damage;
                }
                else
                {
                    // Damage is divided by 1 + Defense/50 and rounded up. Example: 20 damage
                    // against defense 50 gives 10; against defense 25 it gives 13.33, rounded to
                    // 14.
                    damage = Mathf.CeilToInt((float) info.Damage / ((50 + Defense) / 50f));
                }

                // In admin mode the player loses no hp, but the popup and hp event still fire.
                if (!GameManager.Instance.AdminMode || !Entity.gameObject.CompareTag("Player"))
                    currentHp -= damage;

                GameManager.Instance.DamagePopupPool.Init(info.ContactPoint, damage, gameObject.CompareTag("Player") ? HitNumberType.PlayerHit : HitNumberType.MobHit);
				
                OnHpChange();

                // A lethal hit clamps hp to zero, hands off to Entity.Kill and returns false, so
                // true means the target survived the hit.
                if (currentHp <= 0)
                {
                    currentHp = 0;

                    Entity.Kill(info);
                    return false;
                }
                else
                {
                    // Refreshes the healed preview, since the gap between current and healed hp
                    // just changed.
                    if (healingAmount > 0)
                        OnHeal();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual void Kill(DamageInfo info)
        {
            // Also cancels pending healing and returns the float bar to its pool.
            currentHp = 0;
            healingAmount = 0;

            if (floatBar)
            {
                floatBar.Release();
                floatBar = null;
            }

            OnHpChange();
        }

        public void FillBars()
        {
            currentHp = MaxHp;
            currentStamina = MaxStamina;
            hunger = MaxHunger;
            thirst = MaxThirst;

            // Refilling also grants a fresh invulnerability window.
            invulnerableTimer = Time.time + invulnerableTime;

            OnHpChange();
            OnStaminaChange();
            OnHungerChange();
        }

        // reset stats and update ui
        public void StatsAfterDeath()
        {
            // After death hp and stamina refill, and hunger and thirst drop to half by integer
            // division (50 and 40). Body temperature is set to 24 and Normal, bypassing the
            // setter, and status effects are cleared without raising StatusEffectRemoved.
            currentHp = MaxHp;
            CurrentStamina = MaxStamina;
            hunger = MaxHunger / 2;
            thirst = MaxThirst / 2;
            temperature = 24;
            temperatureState = TemperatureState.Normal;

            statusEffects.Clear();
        }

        // calculates all stats
        public void CalculateStamina()
        {
            // Copies the inspector value; Init calls this before filling stamina.
            stamina = initialStamina;
        }

        public void CalculateStaminaRegen()
        {
            staminaRegen = initialStaminaRegen;
        }

        public void CalculateOxygen()
        {
            oxygen = initialOxygen;
        }

        public void CalculateStatsMob()
        {
            NPC npc = GetComponent<NPC>();

            // With NPC data and no override, the gear sum replaces initialDefense instead of
            // adding to it. Otherwise initialDefense from data or SetValues is used.
            if (npc != null && npc.NpcData != null && !overrideDefense)
            {
                // recalculate defense
                defense = (npc.NpcData.headEquip ? npc.NpcData.headEquip.defense : 0) +
                            (npc.NpcData.backEquip ? npc.NpcData.backEquip.defense : 0) +
                            (npc.NpcData.chestEquip ? npc.NpcData.chestEquip.defense : 0) +
                            (npc.NpcData.pantsEquip ? npc.NpcData.pantsEquip.defense : 0);
            }
            else
            {
                defense = initialDefense;
            }
        }

        public void CalculateStatsPlayer()
        {
            // recalculate defense
            Armor headEquip = MenuManager.Instance.inventory.GetHeadEquip();
            Armor backEquip = MenuManager.Instance.inventory.GetBackEquip();
            Armor chestEquip = MenuManager.Instance.inventory.GetChestEquip();
            Armor pantsEquip = MenuManager.Instance.inventory.GetPantsEquip();

            // The player's defense is base defense plus equipped armour, and resistances come only
            // from armour. Each event fires only when its value actually changes.
            int newDefense = initialDefense + (headEquip ? headEquip.defense : 0) +
                            (backEquip ? backEquip.defense : 0) +
                            (chestEquip ? chestEquip.defense : 0) +
                            (pantsEquip ? pantsEquip.defense : 0);

            if (newDefense != defense)
            {
                defense = newDefense;
                OnDefenseChange();
            }

            // recalculate temperature resistance
            int newHeatRes = (headEquip ? headEquip.heatRes : 0) +
                              (backEquip ? backEquip.heatRes : 0) +
                              (chestEquip ? chestEquip.heatRes : 0) +
                              (pantsEquip ? pantsEquip.heatRes : 0);

            if (newHeatRes != heatResistance)
            {
                heatResistance = newHeatRes;
                OnHeatResChange();
            }

            // recalculate temperature resistance
            int newColdRes = (headEquip ? headEquip.coldRes : 0) +
                              (backEquip ? backEquip.coldRes : 0) +
                              (chestEquip ? chestEquip.coldRes : 0) +
                              (pantsEquip ? pantsEquip.coldRes : 0);

            if (newColdRes != coldResistance)
            {
                coldResistance = newColdRes;
                OnColdResChange();
            }
        }

        /// <summary>
        /// Maps each non-normal state to its status effect; Normal adds nothing.
        /// </summary>
        private void AddTemperatureStatusEffect(TemperatureState state)
        {
            switch (state)
            {
                case TemperatureState.Cold:
                    AddStatusEffect(StatusEffectID.Cold);
                    break;

                case TemperatureState.Hot:
                    AddStatusEffect(StatusEffectID.Hot);
                    break;

                case TemperatureState.Hypothermia:
                    AddStatusEffect(StatusEffectID.Hypothermia);
                    break;

                case TemperatureState.Hyperthermia:
                    AddStatusEffect(StatusEffectID.Hyperthermia);
                    break;

                case TemperatureState.Freezing:
                    AddStatusEffect(StatusEffectID.Freezing);
                    break;

                case TemperatureState.Burning:
                    AddStatusEffect(StatusEffectID.Burning);
                    break;
            }
        }

        /// <summary>
        /// Undoes AddTemperatureStatusEffect for the outgoing state; Normal removes nothing.
        /// </summary>
        private void RemoveTemperatureStatusEffect(TemperatureState state)
        {
            switch (state)
            {
                case TemperatureState.Cold:
                    RemoveStatusEffect(StatusEffectID.Cold);
                    break;

                case TemperatureState.Hot:
                    RemoveStatusEffect(StatusEffectID.Hot);
                    break;

                case TemperatureState.Hypothermia:
                    RemoveStatusEffect(StatusEffectID.Hypothermia);
                    break;

                case TemperatureState.Hyperthermia:
                    RemoveStatusEffect(StatusEffectID.Hyperthermia);
                    break;

                case TemperatureState.Freezing:
                    RemoveStatusEffect(StatusEffectID.Freezing);
                    break;

                case TemperatureState.Burning:
                    RemoveStatusEffect(StatusEffectID.Burning);
                    break;
            }
        }

        private void OnInventoryChange()
        {
            // Subscribed in Start for the player only, so armour changes update defense and
            // resistances at once.
            CalculateStatsPlayer();
        }

        // events
        #region Events

        public delegate void OxygenDelegate(float current, float total);
        public delegate void StatusEffectDelegate(StatusEffectID status);
        public delegate void TemperatureDelegate(float ambTemperature, float currentTemperature);

        public event EventHandler<AttributeEventArgs> HpChanged;
        public event EventHandler<AttributeEventArgs> Healed;
        public event EventHandler<AttributeEventArgs> StaminaChanged;
        public event EventHandler<AttributeEventArgs> HungerChanged;
        public event EventHandler<AttributeEventArgs> ThirstChanged;
        public event EventHandler<AttributeEventArgs> DefenseChanged;
        public event EventHandler<AttributeEventArgs> HeatResChanged;
        public event EventHandler<AttributeEventArgs> ColdResChanged;
        public event TemperatureDelegate TemperatureChanged;
        public event OxygenDelegate OxygenChanged;
        public event StatusEffectDelegate StatusEffectAdded;
        public event StatusEffectDelegate StatusEffectRemoved;


        /// <summary>
        /// Also calls OnHeal, so the healed preview tracks every hp change.
        /// </summary>
        private void OnHpChange()
        {
            if (HpChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentHp, MaxHp, HpPercentage);
                HpChanged(this, attributeEventArgs);
            }

            // if is healing update heal also
            OnHeal();
        }

        // invoked on hp change or when start healing
        private void OnHeal()
        {
            if (Healed != null)
            {
                attributeEventArgs.UpdateArgs(HealedHp, MaxHp, HealedHpPercentage);
                Healed(this, attributeEventArgs);
            }
        }

        // invoked when stop healing
        private void OnStopHeal()
        {
            if (Healed != null)
            {
                // Zeros in the shared args tell Healed listeners that healing has ended.
                attributeEventArgs.UpdateArgs(0, 0);
                Healed(this, attributeEventArgs);
            }
        }

        private void OnStaminaChange()
        {
            if (StaminaChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentStamina, MaxStamina, StaminaPercentage);
                StaminaChanged(this, attributeEventArgs);
            }
        }

        private void OnHungerChange()
        {
            if (HungerChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentHunger, MaxHunger, HungerPercentage);
                HungerChanged(this, attributeEventArgs);
            }
        }

        private void OnThirstChange()
        {
            if (ThirstChanged != null)
            {
                attributeEventArgs.UpdateArgs(CurrentThirst, MaxThirst, ThirstPercentage);
                ThirstChanged(this, attributeEventArgs);
            }
        }

        private void OnOxygenChange()
        {
            // Passes raw float values rather than the shared args.
            OxygenChanged?.Invoke(currentOxygen, oxygen);
        }

        private void OnDefenseChange()
        {
            if (DefenseChanged != null)
            {
                // Defense has no maximum, so the value fills both slots and the percentage is 0;
                // the resistance events below do the same.
                attributeEventArgs.UpdateArgs(Defense, Defense, 0);
                DefenseChanged(this, attributeEventArgs);
            }
        }

        private void OnHeatResChange()
        {
            if (HeatResChanged != null)
            {
                attributeEventArgs.UpdateArgs(HeatResistance, HeatResistance, 0);
                HeatResChanged(this, attributeEventArgs);
            }
        }

        private void OnColdResChange()
        {
            if (ColdResChanged != null)
            {
                attributeEventArgs.UpdateArgs(ColdResistance, ColdResistance, 0);
                ColdResChanged(this, attributeEventArgs);
            }
        }

        private void OnTemperatureChange(float ambTemp, float currentTemp)
        {
            TemperatureChanged?.Invoke(ambTemp, currentTemp);
        }
        #endregion
    }
}
