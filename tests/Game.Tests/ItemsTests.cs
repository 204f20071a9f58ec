/*
 * Exercises items end to end in a running game host. Each test starts a flat dirt map and drives
 * it with console commands, key and mouse scripts, or direct calls on placed components. It then
 * checks the state of the inventory, chests, cookers and UI. The static helpers read the
 * singletons ItemDatabase, MenuManager and Region, so they only work once Play or another start
 * has loaded a scene. Place puts a building at floor height in a column and returns its component.
 * Aim turns a cell into a screen point for mouse-driven use, and Recipes reads what the open craft
 * window lists.
 */
using System;
using System.IO;
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
	public class ItemsTests : IDisposable
	{
		/// <summary>
		/// Removes GAME_ASSETS from the process environment after every test, so the next test
		/// starts without it.
		/// </summary>
		public void Dispose() { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }


		/// <summary>
		/// Shorthand for a database lookup by item name, used both to set up quantities and to
		/// assert on them.
		/// </summary>
		static Item I(string name) { return ItemDatabase.Instance.GetItem(name); }

		/// <summary>
		/// Read through MenuManager on every access rather than cached, so it always follows the
		/// current scene's MenuManager.
		/// </summary>
		static Inventory Inventory { get { return MenuManager.Instance.inventory; } }


		/// <summary>
		/// Every item test that calls this starts on the same flat map with a dirt floor.
		/// </summary>
		static GameHost Play() { return PlayFlat(BlockID.Dirt); }


		/// <summary>Puts a building down on the floor as the player's placing does in a map, and returns its component.</summary>
		static T Place<T>(string item, int x) where T : Component
		{
			// GetChunkBlock splits the point into a chunk plus cell coordinates inside it, the
			// form that map.SetItem takes.
			ChunkBlock cb = Region.Instance.GetChunkBlock(P(x, 1));
			// Asserting the result makes a blocked cell fail here, rather than as a null reference
			// further on; the building always faces right.
			Assert.True(Region.Instance.map.SetItem(ItemDatabase.Instance.GetItem<Misc>(item), cb.chunk, cb.x, cb.y, SideDirection.Right));
			// Reads the world item back from the same point, so the returned component is the live
			// one in the map.
			WorldItem placed = Region.Instance.map.GetItem(P(x, 1));
			Assert.NotNull(placed);
			return placed.GetComponent<T>();
		}

		static string Slot(ItemSlot slot)
		{
			// An empty slot renders as an empty string, and a filled one as name and quantity, for
			// example "Wood 6", so a row of slots compares as a string array.
			return slot.ItemStack == null ? "" : slot.ItemStack.Item.itemName + " " + slot.ItemStack.Quantity;
		}

		/// <summary>Moves the mouse onto the centre of a map cell (the camera has settled on the player).</summary>
		static void Aim(GameHost host, int x, int y)
		{
			// Scales the coordinates by 0.5 and offsets them by 0.25 before projecting to screen
			// pixels. For example, a point (4, 2) becomes world (2.25, 1.25).
			Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(P(x, y).x * 0.5f + 0.25f, P(x, y).y * 0.5f + 0.25f, 0f));
			// The host's mouse command takes integer pixels, so the screen point is truncated.
			Run(host, "mouse move " + (int)s.x + " " + (int)s.y);
		}

		/// <summary>The recipes the open craft window lists, by item name.</summary>
		static Recipe[] Recipes()
		{
			// Collects every CraftSlot in the scene and skips the slots that hold no recipe.
			return UnityEngine.Object.FindObjectsOfType<CraftSlot>().Where(s => s.Recipe != null).Select(s => s.Recipe).ToArray();
		}

		// ---- Jobs ----

		[Fact]
		public void ItemsAddedWithTheConsoleStackIntoTheInventorySlots()
		{
			GameHost host = Play();
			Command(host, "/admin on");
			Command(host, "/additem Wood 1000");
			// The first 1000 fill one stack to 999 and start a second stack with 1. These 5 join
			// that second stack, which makes 6.
			Command(host, "/additem Wood 5");
			Command(host, "/additem StoneAxe 3");
			// Wood stacks to 999; a tool does not stack, and the console gives one.
			Assert.Equal(new[] { "Wood 999", "Wood 6", "StoneAxe 1", "" }, Inventory.hotbarSlots.Take(4).Select(Slot).ToArray());
			// The total counts every stack: 999 + 6 = 1005.
			Assert.Equal(1005, Inventory.GetItemQuantity(I("Wood")));
			Assert.True(Inventory.HasItem(I("StoneAxe"), 1));
		}

		[Fact]
		public void CraftingAStoneAxeFromItsRecipeConsumesTheIngredients()
		{
			GameHost host = Play();
			Inventory.AddItem(I("Wood"), 5);
			Inventory.AddItem(I("Stone"), 3);
			Run(host, "key tap C");
			// The axe's slot is found by the item its recipe makes, because the host clicks by
			// object path.
			CraftSlot slot = UnityEngine.Object.FindObjectsOfType<CraftSlot>().Single(s => s.Recipe != null && s.Recipe.Item.itemName == "StoneAxe");
			// One craft finishes within 1.5 s. The asserts below show it cost 2 wood and 1 stone:
			// 5 − 2 = 3 wood and 3 − 1 = 2 stone.
			Run(host, "click " + GameHost.Path(slot.gameObject), "click CraftButton", "wait 1.5");
			Assert.Equal(1, Inventory.GetItemQuantity(I("StoneAxe")));
			Assert.Equal(3, Inventory.GetItemQuantity(I("Wood")));
			Assert.Equal(2, Inventory.GetItemQuantity(I("Stone")));

			// Two more are asked for, and the stones leave the inventory during the first: none is made.
			Run(host, "click Plus", "click CraftButton", "wait 0.5");
			// Taking the last 2 stones half a second in leaves nothing to pay for the queued axes.
			// After 2.5 s more there is still one axe and 3 wood.
			Inventory.RemoveItem(I("Stone"), 2);
			Run(host, "wait 2.5");
			Assert.Equal(1, Inventory.GetItemQuantity(I("StoneAxe")));
			Assert.Equal(3, Inventory.GetItemQuantity(I("Wood")));
		}

		[Fact]
		public void CampfireCooksRawMeatIntoCookedMeatOverTime()
		{
			GameHost host = Play();
			Cooker campfire = Place<Cooker>("Campfire", 3);
			// Fuel and food are set straight on the cooker's fields, bypassing its window.
			campfire.fuel = new ItemQuantity(I("Wood"), 1);
			campfire.toCook = new ItemQuantity(I("RawMeat"), 2);
			// Lighting reports success, and the check below shows it consumes the single wood at
			// once.
			Assert.True(campfire.ToggleActive());
			Assert.True(campfire.Active);
			Assert.Null(campfire.fuel.item);

			// One of the two meats is cooked within 6 s, and the second within 11 s in total.
			host.Seconds(6f);
			Assert.Equal(I("CookedMeat"), campfire.cooked.item);
			Assert.Equal(1, campfire.cooked.quantity);
			Assert.Equal(1, campfire.toCook.quantity);
			host.Seconds(5f);
			Assert.Equal(2, campfire.cooked.quantity);
			// After the last meat is cooked, toCook is emptied rather than left at quantity 0.
			Assert.Null(campfire.toCook.item);
		}

		[Fact]
		public void ChestContentsSurviveLeavingAndReenteringTheRegion()
		{
			GameHost host = Play();
			Chest chest = Place<Chest>("WoodenChest", 3);
			Inventory.AddItem(I("Wood"), 5);
			Inventory.AddItem(I("Stone"), 3);
			// Opens the chest window directly, without aiming and pressing a key.
			chest.InteractAction();
			Assert.True(MenuManager.Instance.chest.isOpen);
			// Shift-clicks move the two stacks from the hotbar into the chest; Escape closes it.
			Run(host, "key down LeftShift", "click " + GameHost.Path(Inventory.hotbarSlots[0].gameObject),
				"click " + GameHost.Path(Inventory.hotbarSlots[1].gameObject), "key up LeftShift", "key tap Escape");
			Assert.False(MenuManager.Instance.chest.isOpen);
			// All 5 wood have left the inventory for the chest.
			Assert.Equal(0, Inventory.GetItemQuantity(I("Wood")));

			// Escape opens the pause menu, and ExitToMap leaves the region for the world map.
			Run(host, "key tap Escape", "click Quit/ExitToMap", "wait 1");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			// Re-entering the Flat map at Start builds the region again from its save.
			WorldMapManager.Instance.LoadRegion("Flat", "Start");
			host.Seconds(1);
			Chest loaded = Region.Instance.map.GetItem(P(3, 1)).GetComponent<Chest>();
			// Proves the check reads a reloaded chest and not the object from before.
			Assert.NotSame(chest, loaded);
			// Empty and null slots are skipped; the stacks come back in the order they were
			// shift-clicked.
			Assert.Equal(new[] { "Wood 5", "Stone 3" }, loaded.slots.Where(s => s != null && s.item != null).Select(s => s.item.itemName + " " + s.quantity).ToArray());
		}

		[Fact]
		public void PickupLogsAndTheTechnologyMessageNameItemsInEnglishAndInPortugueseAfterTheLanguageChange()
		{
			GameHost host = Play();
			Command(host, "/admin on");
			Command(host, "/additem CookedMeat 2");
			Command(host, "/addtechnology Agriculture");
			// A short wait lets the pickup log and the technology message appear.
			Run(host, "wait 0.2");
			Assert.Contains("\"Cooked meat (2)\"", host.Screen("PickupLogs"));
			Assert.Contains("TechnologyMessage(Clone)/Text: \"Agriculture", host.Texts());

			// The pause menu's options choose Portuguese; it is used from the next start.
			Run(host, "key tap Escape", "click Quit/Options", "click Language/Field");
			// The option is renamed to pt so that the click below can address it by path.
			GameHost.FindObject("Language/Options/Container").GetComponentsInChildren<PopupOption>().Single(o => o.text.text == "Português-Brasil").name = "pt";
			Run(host, "click Language/Options/Container/pt", "key tap Escape", "key tap Escape", "click Quit/ExitToMap", "wait 1");
			// Keeps the save's name so that its row can be found after the restart.
			string save = PlayerPrefs.GetString("saveName");
			host.Start("Menu");
			Run(host, "wait 1", "click Play", "wait 1");
			// Save rows share one template name, so this row is renamed to be clickable.
			UnityEngine.Object.FindObjectsOfType<SaveViewer>().Single(v => v.saveName == save).name = "TheSave";
			Run(host, "click TheSave", "wait 1");
			WorldMapManager.Instance.LoadRegion("Flat", "Start");
			host.Seconds(2);
			Command(host, "/admin on");
			Command(host, "/additem CookedMeat 2");
			Run(host, "wait 0.2");
			// The same item is now logged under its Portuguese name.
			Assert.Contains("\"Carne cozida (2)\"", host.Screen("PickupLogs"));
		}

		[Fact]
		public void PlayerEatsCookedMeatAndDrinksWaterFromTheHotbar()
		{
			GameHost host = Play();
			Command(host, "/admin on");
			// Hunger and thirst start at 10, so a gain of 20 is easy to see.
			Command(host, "/setfood 10");
			Command(host, "/setwater 10");
			Command(host, "/additem CookedMeat 2");
			Command(host, "/additem WaterSkin");
			EntityManager.EntityInfo info = GameManager.Instance.player.entityInfo;
			Aim(host, 2, 2);
			// Alpha1 selects the meat's hotbar slot and a left click uses it. After 0.3 s hunger
			// has not yet risen; the ranges allow it to fall by one while waiting.
			Run(host, "key tap Alpha1", "mouse click 0", "wait 0.3");
			Assert.InRange(info.CurrentHunger, 9, 10);
			Run(host, "wait 1.5");
			// Eating one cooked meat took hunger from 10 to between 29 and 30.
			Assert.InRange(info.CurrentHunger, 29, 30);
			Assert.Equal(1, Inventory.GetItemQuantity(I("CookedMeat")));
			// Alpha2 selects the water skin. One drink gives 20 thirst and uses the skin up.
			Run(host, "key tap Alpha2", "mouse click 0", "wait 1.5");
			Assert.InRange(info.CurrentThirst, 29, 30);
			Assert.Equal(0, Inventory.GetItemQuantity(I("WaterSkin")));
		}

		[Fact]
		public void WorkbenchRecipesShowOnlyAtTheWorkbenchAndTheGatedRecipeCraftsAfterItsTechnology()
		{
			GameHost host = Play();
			Inventory.AddItem(I("Wood"), 20);
			Run(host, "key tap C");
			// Without a workbench, the hand list lacks the spear and lists the drying rack as not
			// yet craftable.
			Recipe[] hand = Recipes();
			Assert.DoesNotContain(hand, r => r.Item.itemName == "StoneSpear");
			Assert.False(hand.Single(r => r.Item.itemName == "DryingRack").Craftable);
			// Closes the window so that the next open reads the list again after Agriculture is
			// learnt.
			Run(host, "key tap C");
			Command(host, "/admin on");
			Command(host, "/addtechnology Agriculture");
			Run(host, "key tap C");
			Assert.True(Recipes().Single(r => r.Item.itemName == "DryingRack").Craftable);
			Run(host, "key tap C");

			Place<CraftingTable>("Workbench", 3);
			// The workbench is used by aiming at its cell and pressing R, which opens its own
			// recipe list.
			Aim(host, 3, 1);
			Run(host, "key tap R");
			// The workbench list replaces the hand list: the spear and bed appear, but the stone
			// axe does not.
			string[] table = Recipes().Select(r => r.Item.itemName).ToArray();
			Assert.Contains("StoneSpear", table);
			Assert.Contains("Bed", table);
			Assert.DoesNotContain("StoneAxe", table);
		}

		[Fact]
		public void ChairSeatsClockTellsTheTimeBedSleepsToTheMorningAndHeaterBurnsFuel()
		{
			GameHost host = Play();
			// The chair, clock and bed sit in separate columns (−2, 4 and 2) so that each can be
			// aimed at on its own.
			Place<Chair>("Chair", -2);
			Place<Clock>("Clock", 4);
			Place<Bed>("Bed", 2);
			// Two seconds let the camera settle on the player, which Aim relies on.
			Run(host, "wait 2");
			Aim(host, -2, 1);
			Run(host, "key tap R", "wait 0.5");
			Assert.True(GameManager.Instance.player.Entity.IsSitting());
			// Walking right with D for 0.2 s stands the player up.
			Run(host, "key down D", "wait 0.2", "key up D", "wait 2");
			Assert.False(GameManager.Instance.player.Entity.IsSitting());

			Aim(host, 4, 1);
			Run(host, "key tap R", "wait 0.2");
			// The clock's message quotes TimeManager's current time string.
			Assert.Contains("It is " + TimeManager.Instance.GetTimeString(), host.Texts());

			// Asleep at ten at night, the player wakes into the morning.
			TimeManager.Instance.SetSunTime(22, 0);
			Aim(host, 2, 1);
			Run(host, "key tap R", "wait 1");
			Assert.True(GameManager.Instance.player.Entity.IsSleeping());
			// Six seconds of sleep carry the clock from 22:00 to between 6 and 7 in the morning.
			Run(host, "wait 6");
			Assert.InRange(TimeManager.Instance.Hour, 6f, 7f);
			// Walking again wakes the player.
			Run(host, "key down D", "wait 0.2", "key up D", "wait 0.5");
			Assert.False(GameManager.Instance.player.Entity.IsSleeping());

			Heater heater = Place<Heater>("Heater", -6);
			heater.fuel = new ItemQuantity(I("Wood"), 1);
			Assert.True(heater.ToggleActive());
			Assert.Null(heater.fuel.item);
			// One wood's burn time plus 2 s of slack leaves the heater without fuel and out.
			host.Seconds(((IFuel)I("Wood")).FuelTime + 2f);
			Assert.False(heater.Active);
		}

		[Fact]
		public void QuestEditorPicksAnItemForACollectObjective()
		{
			// Starts at the quest editor scene rather than at a map.
			GameHost host = Start("RiseQuest");
			// Adds a quest, a stage and an objective, opens the objective's item picker, searches
			// for Cooked and clicks the listed result.
			Run(host, "click AddQuest", "click AddStage", "click AddObjective", "click ObjectiveViewer(Clone)/Item",
				"type SelectItem/Search Cooked", "click SelectItem/Content/ItemPickSelect(Clone)");
			Assert.Contains("\"Cooked meat\"", host.Screen("ObjectiveViewer(Clone)/Item"));
			RiseQuestEditor.QuestObjective objective = UnityEngine.Object.FindObjectOfType<RiseQuestEditor.ObjectiveViewer>().Objective;
			// The objective holds the Collect type and the chosen item.
			Assert.Equal(RiseQuest.ObjectiveType.Collect, objective.type);
			Assert.Equal(I("CookedMeat"), objective.item);
		}

		/// <summary>The drop's roll: min and max both come up, a failed chance drops none, a max under min gives min.</summary>
		[Theory]
		[InlineData(2, 4, 1f, 2, 4)]
		[InlineData(2, 4, 0f, 0, 0)]
		[InlineData(3, 1, 1f, 3, 3)]
		public void DropRollsItsQuantityWithinItsRangeByItsChance(int min, int max, float chance, int low, int high)
		{
			// A bare Misc instance is enough here: the roll only needs an item reference.
			Drop drop = new Drop { item = ScriptableObject.CreateInstance<Misc>(), min = min, max = max, chance = chance };
			// Runs 300 rolls, and each must return the drop's own item along with its quantity.
			int[] rolls = Enumerable.Range(0, 300).Select(i => drop.GenerateDrop()).Select(q => { Assert.Same(drop.item, q.item); return q.quantity; }).ToArray();
			// For example, with min 3 and max 1 every roll gives 3, and with chance 0 every roll
			// gives 0.
			Assert.Equal(low, rolls.Min());
			Assert.Equal(high, rolls.Max());
		}

		[Fact]
		public void ArmourGoesOnlyIntoItsSlotAndTheTrashSlotDestroysAnItem()
		{
			GameHost host = Play();
			Inventory.AddItem(I("Wood"), 3);
			Inventory.AddItem(I("Stone"), 2);
			Run(host, "key tap I");
			string wood = GameHost.Path(Inventory.hotbarSlots[0].gameObject), stone = GameHost.Path(Inventory.hotbarSlots[1].gameObject);
			string chest = GameHost.Path(Inventory.chestEquip.gameObject), pants = GameHost.Path(Inventory.pantsEquip.gameObject);
			// The new character wears a ragged tunic and pants: neither wood nor the tunic go into the pants slot.
			Run(host, "click " + wood, "click " + pants, "click " + wood, "click " + chest, "click " + pants, "click " + chest);
			// The pants slot still holds the starting pants and all 3 wood are back, so neither
			// drop onto it was taken.
			Assert.Equal(I("RaggedPants"), Inventory.GetPantsEquip());
			Assert.Equal(3, Inventory.GetItemQuantity(I("Wood")));
			Assert.Equal(I("RaggedTunic"), Inventory.GetChestEquip());

			// Wood goes into the trash first, then stone replaces it.
			Run(host, "click " + wood, "click Inventory/Trash", "click " + stone, "click Inventory/Trash", "wait 0.1");
			Assert.Equal(I("Stone"), GameObject.Find("Trash").GetComponent<TrashSlot>().ItemStack.Item);
			// No wood ItemStack remains anywhere in the scene, so the replaced item was destroyed,
			// not returned.
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<ItemStack>(), s => s.Item == I("Wood"));
		}

		[Fact]
		public void TechnologiesWindowListsAgricultureAndMarksItOnceLearnt()
		{
			GameHost host = Play();
			Run(host, "key tap T");
			// The window has exactly one viewer, which is Agriculture's.
			TechnologyViewer viewer = ((TechnologyWindow)MenuManager.Instance.technologies).viewers.Single();
			Assert.Contains("Technologies/List/Agriculture/Name: \"Agriculture\"", host.Texts());
			Assert.Same(viewer.inactiveFrame, viewer.frame.sprite);
			Run(host, "key tap T");
			Command(host, "/admin on");
			Command(host, "/addtechnology Agriculture");
			// Reopening after the console teaches Agriculture shows the frame with the active
			// sprite.
			Run(host, "key tap T");
			Assert.Same(viewer.activeFrame, viewer.frame.sprite);
			// Guards against both frame sprites being the same object, which would make the check
			// above pass trivially.
			Assert.NotSame(viewer.activeFrame, viewer.inactiveFrame);
		}

		[Fact]
		public void FlagsCreateCityWindowFoundsACityWithTheTypedNamesAndAStockpileMayThenBePlaced()
		{
			// Cities stand in generated regions (not in a map's).
			GameHost host = TestHost.Start();
			// Creates a new character through the menu.
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
			// Generates the grasslands and takes the reg-left start, near which everything is
			// placed.
			StartPos left = WorldTests.GenerateGrasslands(host).startPositions.Find(s => s.ID == "reg-left");
			Region region = WorldTests.EnterRegion(host);
			// Waits up to 20 frames for the player to land before anything is placed.
			Assert.True(WorldTests.FramesUntil(host, () => GameManager.Instance.player.Entity.Grounded, 20));
			// Finds the floor at column x: it scans down from 10 cells above the start to the
			// first solid block and returns the empty cell above it.
			Func<int, ChunkBlock> ground = x =>
			{
				int y = left.y + 10;
				while (region.GetBlock(x, y) == BlockID.None) y--;
				return region.GetChunkBlock(new Vector2i(x, y + 1));
			};
			ChunkBlock stockpileAt = ground(left.x + 8);
			Misc stockpile = ItemDatabase.Instance.GetItem<Misc>("Stockpile");
			// Before any city exists, the stockpile cannot be placed, so SetItem returns null.
			Assert.Null(stockpileAt.chunk.SetItem(stockpileAt.x, stockpileAt.y, stockpile));

			ChunkBlock flagAt = ground(left.x + 4);
			CityFlag flag = flagAt.chunk.SetItem(flagAt.x, flagAt.y, ItemDatabase.Instance.GetItem<Misc>("CityFlag")).GetComponent<CityFlag>();
			// Two frames pass before the flag is interacted with.
			host.Frames(2);
			flag.InteractAction();
			Assert.True(MenuManager.Instance.createCity.isOpen);
			Run(host, "type CreateCity/CityName Alba", "type CreateCity/NationName Westmark", "click CreateCity/Create", "wait 0.5");
			Assert.False(MenuManager.Instance.createCity.isOpen);
			Assert.Equal("Alba", flag.City.cityName);
			Assert.Equal("Westmark", GameManager.Instance.player.nationName);
			Assert.Contains(flag.City, CityManager.Instance.Cities);
			// Once the city is founded, the same stockpile placement succeeds.
			Assert.NotNull(stockpileAt.chunk.SetItem(stockpileAt.x, stockpileAt.y, stockpile));
		}

		[Fact]
		public void HeatersAndDryingRacksButtonsLightAndPutThemOut()
		{
			GameHost host = Play();
			Heater heater = Place<Heater>("Heater", 3);
			Inventory.AddItem(I("Wood"), 2);
			heater.InteractAction();
			Assert.True(MenuManager.Instance.heater.isOpen);
			// A newly placed heater is not burning.
			Assert.False(heater.worldItem.active);
			// Wood into the fuel slot, then the light button.
			Run(host, "click " + GameHost.Path(Inventory.hotbarSlots[0].gameObject), "click Heater/FuelSlot", "click Heater/LightButton");
			Assert.True(heater.worldItem.active);
			Assert.Contains("Heater/LightButton/Text: \"Put out fire\"", host.Texts());
			// The time label shows "00:" followed by more digits and colons.
			Assert.Matches("Heater/Time: \"00:[0-9:]+\"", host.Texts());
			// The same button puts the fire out.
			Run(host, "click Heater/LightButton");
			Assert.False(heater.worldItem.active);
			Run(host, "key tap Escape");

			// A rack is placed running: its button stops it and starts it again.
			Dryer rack = Place<Dryer>("DryingRack", 6);
			rack.InteractAction();
			Assert.True(MenuManager.Instance.dryer.isOpen);
			Assert.True(rack.worldItem.active);
			Run(host, "click Dryer/DryButton");
			Assert.False(rack.worldItem.active);
			Run(host, "click Dryer/DryButton");
			Assert.True(rack.worldItem.active);
		}

		// ---- Rules the jobs rest on ----

		[Fact]
		public void RemovingMoreThanOneStackHoldsTakesFromTheNextStacks()
		{
			Play();
			// The 1000 wood sit as 999 + 1, and 10 more make the second stack 11. Removing 1005
			// empties the first stack and takes 6 from the second, which leaves 5.
			Inventory.AddItem(I("Wood"), 1000);
			Inventory.AddItem(I("Wood"), 10);
			Inventory.RemoveItem(I("Wood"), 1005);
			Assert.Equal(5, Inventory.GetItemQuantity(I("Wood")));
			Assert.False(Inventory.HasItem(I("Wood"), 6));
		}

		[Fact]
		public void WhatAFullInventoryCannotHoldFallsToTheGroundAsOnePickup()
		{
			GameHost host = Play();
			Item axe = I("StoneAxe");
			// Counts the empty hotbar and backpack slots. Axes do not stack, so adding that many
			// fills every one.
			int free = Inventory.hotbarSlots.Concat(Inventory.slots).Count(s => s.ItemStack == null);
			Inventory.AddItem(axe, free);
			// With no room left, the 7 stones fall to the ground.
			Inventory.AddItem(I("Stone"), 7);
			Assert.Equal(free, Inventory.GetItemQuantity(axe));
			Assert.Equal(0, Inventory.GetItemQuantity(I("Stone")));
			// Single shows the stones form one pickup, not seven.
			Pickup pickup = UnityEngine.Object.FindObjectsOfType<Pickup>().Single();
			Assert.Equal(I("Stone"), pickup.Item);
			Assert.Equal(7, pickup.Quantity);
		}

		[Fact]
		public void ChestFillsItsStacksThenEmptySlotsAndSaysWhenItRunsOutOfRoom()
		{
			Play();
			Chest chest = Place<Chest>("WoodenChest", 3);
			// The 990 wood fill one slot. The 20 more top it up to 999 and put the remaining 11
			// into the next slot.
			Assert.True(chest.AddItem(I("Wood"), 990));
			Assert.True(chest.AddItem(I("Wood"), 20));
			Assert.Equal(new[] { 999, 11 }, chest.slots.Where(s => s != null).Select(s => s.quantity).ToArray());
			// Asking for more stone than all the slots could hold returns false, yet every free
			// slot is filled.
			Assert.False(chest.AddItem(I("Stone"), 999 * chest.size));
			Assert.All(chest.slots, s => Assert.NotNull(s));
			// Removing 1000 wood takes 999 from the first stack and 1 from the stack of 11, which
			// leaves 10.
			Assert.True(chest.RemoveItem(I("Wood"), 1000));
			Assert.Equal(10, chest.slots.Where(s => s != null && s.item == I("Wood")).Sum(s => s.quantity));
		}

		[Fact]
		public void CampfireWithoutFuelDoesNotLightAndGoesOutWhenItsFuelIsBurnt()
		{
			GameHost host = Play();
			Cooker campfire = Place<Cooker>("Campfire", 3);
			campfire.toCook = new ItemQuantity(I("RawMeat"), 1);
			// Without fuel the fire refuses to light, even with meat to cook.
			Assert.False(campfire.ToggleActive());
			Assert.False(campfire.Active);

			campfire.fuel = new ItemQuantity(I("Wood"), 1);
			Assert.True(campfire.ToggleActive());
			// After one wood's burn time plus 2 s, the fire goes out on its own.
			host.Seconds(((IFuel)I("Wood")).FuelTime + 2f);
			Assert.False(campfire.Active);
		}
	}
}
