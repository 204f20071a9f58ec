/*
 * Plays short scenes on a flat test world and checks what entities do. It covers the player's
 * walking, jumping, sprinting and swimming, fights with a bear and a bison, the bow, hunger and
 * thirst, an entity saved with a map, and the path finder. Each test builds its world through
 * Play, which passes extra Stone cells to PlayFlat, drives keys and mouse through Run, and reads
 * the live Entity and EntityInfo of the player or spawned animals. The rule tests pin down faction
 * hostility, wall climbing, approximate paths and the byte layout of entity records. Dispose
 * clears GAME_ASSETS after every test, since xUnit disposes each test's own class instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityManager;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
	public class EntitiesTests : IDisposable
	{
		public void Dispose() { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }



		static GameHost Play(params Vector2i[] blocks) { return PlayFlat(BlockID.Stone, blocks); }

		/// <summary>
		/// Read through GameManager on every use, so it follows the current player after a scene
		/// load.
		/// </summary>
		static Entity Player { get { return GameManager.Instance.player.Entity; } }

		// ---- Jobs ----

		[Fact]
		public void PlayerWalksAndJumpsOnTheGroundWithTheKeys()
		{
			GameHost host = Play();
			Vector3 start = Player.transform.position;

			Run(host, "key down D", "wait 0.5", "key up D", "wait 0.5");
			Vector3 right = Player.transform.position;
			// Half a second of holding D must carry the player 1 to 3 units right, at the same
			// height to two decimals.
			Assert.InRange(right.x - start.x, 1f, 3f);
			Assert.Equal(start.y, right.y, 2);
			Assert.True(Player.Grounded);

			Run(host, "key down A", "wait 0.5", "key up A", "wait 0.5");
			// Walking left for as long must bring the player more than one unit left of where it
			// stopped.
			Assert.True(Player.transform.position.x < right.x - 1f);

			float top = start.y;
			host.Execute("key down Space");
			// The height is sampled every frame for 60 frames while Space is held, keeping the
			// highest value.
			for (int i = 0; i < 60; i++) { host.Frames(1); top = Mathf.Max(top, Player.transform.position.y); }
			Run(host, "key up Space", "wait 1");
			// Higher than a block (0.5 units), then back on the floor.
			Assert.True(top > start.y + 0.5f, "jump top " + top);
			Assert.Equal(start.y, Player.transform.position.y, 2);
			Assert.True(Player.Grounded);
		}

		[Fact]
		public void BearHitByThePlayersHitBoxLosesHpAndDiesDroppingItsMeat()
		{
			GameHost host = Play();
			Entity bear = Spawn(host, "Bear", Player.transform.position + new Vector3(1.5f, 0.5f, 0f));
			// A fresh bear has 150 hp; one swing must hurt it without killing it.
			Assert.Equal(150, bear.EntityInfo.CurrentHp);

			Swing(host, 60);
			Assert.InRange(bear.EntityInfo.CurrentHp, 1, 149);
			Assert.Equal(Entity.State.Normal, bear.CurrentState);

			for (int i = 0; i < 5 && bear.CurrentState != Entity.State.Dead; i++)
				Swing(host, 60);
			Assert.Equal(Entity.State.Dead, bear.CurrentState);
			Assert.Equal(0, bear.EntityInfo.CurrentHp);
			// Its data drops 2 to 4 raw meat: pickups on the ground, or already caught by the player standing by.
			Item meat = ItemDatabase.Instance.GetItem("RawMeat");
			// Meat is counted both on the ground and in the inventory, so it does not matter
			// whether the pickups have been collected yet.
			int dropped = UnityEngine.Object.FindObjectsOfType<Pickup>().Where(p => p.Item == meat).Sum(p => p.Quantity)
				+ MenuManager.Instance.inventory.GetItemQuantity(meat);
			Assert.InRange(dropped, 2, 4);
		}

		/// <summary>
		/// Leaves admin mode (which keeps the player's health), then runs half seconds until the player has lost health,
		/// for at most the given seconds.
		/// </summary>
		static bool PlayerHurtWithin(GameHost host, float seconds)
		{
			Command(host, "/admin off");
			// For example, 15 seconds allow at most 30 half-second steps, stopping after the first
			// step that leaves hp below the maximum.
			for (float t = 0; t < seconds && Player.EntityInfo.CurrentHp == Player.EntityInfo.MaxHp; t += 0.5f)
				host.Seconds(0.5f);
			return Player.EntityInfo.CurrentHp < Player.EntityInfo.MaxHp;
		}

		[Fact]
		public void BearHitByThePlayerHitsBack()
		{
			GameHost host = Play();
			Spawn(host, "Bear", Player.transform.position + new Vector3(1.5f, 0.5f, 0f));
			Swing(host, 5);
			Assert.True(PlayerHurtWithin(host, 15), "the bear never hurt the player");
			// Meanwhile the biome's combat ambient plays.
			host.Seconds(2f);
			// The Combat ambient is looked for among AudioManager's children and must be playing.
			Assert.Contains(AudioManager.Instance.GetComponentsInChildren<Ambient>(), a => a.prefab.name == "Combat" && a.IsPlaying);
		}

		[Fact]
		public void BisonHitByThePlayerChargesAndHurtsIt()
		{
			GameHost host = Play();
			Entity bison = Spawn(host, "Bison", Player.transform.position + new Vector3(1.5f, 0.5f, 0f));
			Swing(host, 5);
			// The swing must hurt the bison first; then the bison must hurt the player within 15
			// seconds.
			Assert.True(bison.EntityInfo.CurrentHp < bison.EntityInfo.MaxHp);
			Assert.True(PlayerHurtWithin(host, 15), "the bison never hurt the player");
		}

		[Fact]
		public void BowShootsAnArrowThatHitsABear()
		{
			GameHost host = Play();
			Entity bear = Spawn(host, "Bear", Player.transform.position + new Vector3(4f, 0.5f, 0f));
			Command(host, "/addallweapons");
			// The arrows go from the hotbar into the bow's secondary slot; its number key takes the bow.
			Inventory inventory = MenuManager.Instance.inventory;
			// Slot indices are found by item name, so the test does not depend on the order in
			// which /addallweapons fills the hotbar.
			int arrows = Array.FindIndex(inventory.hotbarSlots, s => s.ItemStack && s.ItemStack.Item.itemName == "Arrow");
			int bow = Array.FindIndex(inventory.hotbarSlots, s => s.ItemStack && s.ItemStack.Item.itemName == "Bow");
			// Clicking the arrows and then the bow's secondary slot moves them there. The number
			// key is Alpha plus the index plus one, so index 0 is Alpha1. The mouse is held for
			// half a second before release.
			Run(host, "click " + GameHost.Path(inventory.hotbarSlots[arrows].gameObject), "click " + GameHost.Path(inventory.secondaryHotbarSlots[bow].gameObject),
				"key tap Alpha" + (bow + 1), "wait 0.5", "mouse down 0", "wait 0.5", "mouse up 0", "wait 0.5");
			// One arrow has left the stack, leaving 299.
			Assert.Equal(299, inventory.secondaryHotbarSlots[bow].ItemStack.Quantity);
			// Exactly one Arrow exists: the one that was fired.
			Arrow arrow = UnityEngine.Object.FindObjectsOfType<Arrow>().Single();
			Assert.True(arrow.Fired);
			Assert.True(bear.EntityInfo.CurrentHp < bear.EntityInfo.MaxHp, "the arrow missed");
			// It sticks in the bear.
			Assert.Same(bear.transform, arrow.transform.parent.parent);
		}

		[Fact]
		public void EntityPlacedInAMapIsSavedAndLoadsBackWithItsState()
		{
			GameHost host = Play();
			Map map = Region.Instance.map;
			// The fields set below reach the map's record only through the ResaveEntity call that
			// follows them.
			map.SetEntity(EntityDatabase.Instance.Get("Bear"), P(8, 1), true);
			Entity bear = UnityEngine.Object.FindObjectsOfType<Entity>().Single(e => e.entityData != null && e.entityData.entityName == "Bear");
			EntitySerializer serializer = bear.GetComponent<EntitySerializer>();
			bear.id = "Bruno";
			bear.faction = Faction.Faction5;
			bear.protection = true;
			// overrideHp makes the stored hp count, and it comes back as the loaded bear's MaxHp
			// of 77.
			serializer.overrideHp = true;
			serializer.hp = 77;
			map.ResaveEntity(serializer);
			Assert.True(map.Save(Path.Combine(Application.streamingAssetsPath, "Maps", "Den.roam")));

			// The region setting names the saved map, so loading the Region scene opens Den.
			PlayerPrefs.SetString("region", "Den");
			SceneManager.LoadScene("Region");
			// Taken on its first frame, before it wanders off.
			Entity loaded = null;
			// Polls for up to 20 frames for a bear other than the old instance.
			Assert.True(WorldTests.FramesUntil(host, () => (loaded = UnityEngine.Object.FindObjectsOfType<Entity>()
				.FirstOrDefault(e => e != bear && e.entityData != null && e.entityData.entityName == "Bear")) != null, 20));
			Assert.Equal("Bruno", loaded.id);
			// The guid is kept across save and load.
			Assert.Equal(bear.guid, loaded.guid);
			Assert.Equal(Faction.Faction5, loaded.faction);
			Assert.True(loaded.protection);
			Assert.Equal(77, loaded.EntityInfo.MaxHp);
			Assert.Equal(P(8, 1), loaded.GetComponent<EntitySerializer>().planetPosition);
			// The world x equals the cell's x times 0.5, the block size used throughout these
			// tests.
			Assert.Equal(P(8, 1).x * 0.5f, loaded.transform.position.x, 2);
		}

		[Fact]
		public void PathFinderFindsARouteOverAStepAndNoneIntoAClosedBox()
		{
			// A step one block high at x 5..6; a closed stone box around x 12..15, y 1..6 (inside 13..14, 2..5).
			var blocks = new System.Collections.Generic.List<Vector2i> { new Vector2i(5, 1), new Vector2i(6, 1) };
			for (int x = 12; x <= 15; x++) { blocks.Add(new Vector2i(x, 1)); blocks.Add(new Vector2i(x, 6)); }
			for (int y = 2; y <= 5; y++) { blocks.Add(new Vector2i(12, y)); blocks.Add(new Vector2i(15, y)); }
			Play(blocks.ToArray());

			PathFinderRequest request = new PathFinderRequest();
			request.DoRequest(P(0, 1), P(5, 2), 2, 4, 2);
			// The request is answered at once: isDone is already true right after DoRequest.
			Assert.True(request.isDone);
			Assert.NotNull(request.path);
			Assert.Equal(P(0, 1), request.path[0]);
			Assert.Equal(P(5, 2), request.path[request.path.Count - 1]);
			// No step of the path moves more than one block sideways.
			for (int i = 1; i < request.path.Count; i++)
				Assert.True(Math.Abs(request.path[i].x - request.path[i - 1].x) <= 1, "a step of more than one block sideways");

			request.DoRequest(P(0, 1), P(13, 2), 2, 4, 2);
			Assert.True(request.isDone);
			// A goal inside the closed box gives no path, yet the request still counts as done.
			Assert.Null(request.path);
		}

		[Fact]
		public void HungerAndThirstFallWithTimeAndTheHudBarsShowIt()
		{
			GameHost host = Play();
			EntityInfo info = Player.EntityInfo;
			Run(host, "wait 3");
			// After 3 seconds both needs are below full but above 90 %.
			Assert.InRange(info.HungerPercentage, 0.9f, 0.999f);
			Assert.InRange(info.ThirstPercentage, 0.9f, 0.999f);
			AttributeBar[] bars = UnityEngine.Object.FindObjectsOfType<AttributeBar>();
			// Each HUD bar shows exactly the value of its own attribute.
			Assert.Equal(info.HungerPercentage, bars.Single(b => b.attribute == CharAttribute.Food).Percentage);
			Assert.Equal(info.ThirstPercentage, bars.Single(b => b.attribute == CharAttribute.Water).Percentage);
		}

		[Fact]
		public void PlayerSprintsFasterThanHeRunsAndSpendsStamina()
		{
			GameHost host = Play();
			Vector3 ahead = Camera.main.WorldToScreenPoint(Player.transform.position + new Vector3(8f, 1f, 0f));
			// Coordinates are formatted with the invariant culture, so the command always gets a
			// dot as the decimal separator.
			Run(host, "mouse move " + ahead.x.ToString(CultureInfo.InvariantCulture) + " " + ahead.y.ToString(CultureInfo.InvariantCulture),
				"key down Z", "key down LeftShift", "key down D", "frame");
			// The special move key counts as held after 0.3 s of real time.
			System.Threading.Thread.Sleep(400);
			Run(host, "wait 1");
			// After a second of sprinting, the speed must be above 6 units a second.
			Assert.True(Player.Velocity.x > 6f, "speed " + Player.Velocity.x + " at " + Player.transform.position);
			Run(host, "key up D", "key up LeftShift", "key up Z");
			// Sprinting has spent some stamina but left between 80 and 95 %.
			Assert.InRange(Player.EntityInfo.StaminaPercentage, 0.8f, 0.95f);
		}

		[Fact]
		public void PlayerInDeepWaterSinksLosesOxygenDrinksAndSwimsUpWithStrokes()
		{
			GameHost host = Play();
			// A basin of water 10 blocks wide and 10 deep (with a back wall, so it stays) right of the start.
			Region region = Region.Instance;
			for (int y = 1; y <= 10; y++)
			{
				region.SetBlock(P(4, y).x, P(4, y).y, BlockID.Stone, false, true);
				region.SetBlock(P(15, y).x, P(15, y).y, BlockID.Stone, false, true);
				for (int x = 5; x <= 14; x++)
				{
					region.SetBlock(P(x, y).x, P(x, y).y, BlockID.Stone, true, true);
					region.SetLiquid(P(x, y).x, P(x, y).y, LiquidID.Water, 100);
				}
			}
			Run(host, "wait 1");
			// Thirst is lowered to 40 so that drinking in the water shows up as a rise.
			Player.EntityInfo.CurrentThirst = 40;
			// Placed at the basin's cell (10, 6), halfway down its ten rows.
			Player.SetPosition(new Vector3(P(10, 6).x * 0.5f, P(10, 6).y * 0.5f, 0f));
			float top = Player.transform.position.y;
			Run(host, "wait 3");
			Assert.Equal(LiquidDeepness.AboveHead, Player.SwimController.GetDeepness());
			Assert.True(Player.transform.position.y < top - 0.5f, "sank to " + Player.transform.position.y);
			Assert.True(Player.EntityInfo.CurrentOxygen < Player.EntityInfo.MaxOxygen);
			Assert.True(Player.EntityInfo.CurrentThirst > 40);

			float bottom = Player.transform.position.y;
			// Four Space strokes, half a second apart, must lift the player more than one unit.
			for (int i = 0; i < 4; i++) Run(host, "key tap Space", "wait 0.5");
			Assert.True(Player.transform.position.y > bottom + 1f, "swam to " + Player.transform.position.y);
		}

		// ---- Rules the jobs rest on ----

		/// <summary>The faction matrix: the player's hit box hurts wildlife (a bear), not wildlings (a villager), nor the player.</summary>
		[Theory]
		[InlineData("Bear", true)]
		[InlineData("Human", false)]
		public void PlayersHitBoxHurtsOnlyWhomTheFactionMatrixMakesHostile(string name, bool hurt)
		{
			GameHost host = Play();
			Entity entity = Spawn(host, name, Player.transform.position + new Vector3(1.5f, 0.5f, 0f));
			int hp = entity.EntityInfo.CurrentHp;
			// Whether hp drops must match whether the faction matrix makes the target hostile:
			// true for the Bear, false for the Human.
			Swing(host, 20);
			Assert.Equal(hurt, entity.EntityInfo.CurrentHp < hp);
			// The hit box overlaps the player's own hurt box too.
			Assert.Equal(Player.EntityInfo.MaxHp, Player.EntityInfo.CurrentHp);
		}

		/// <summary>A wall is climbed when it is no higher than the jump height.</summary>
		[Theory]
		[InlineData(2, 2, true)]
		[InlineData(3, 2, false)]
		[InlineData(3, 3, true)]
		public void PathFinderClimbsWallsUpToItsJumpHeight(int wall, int jumpHeight, bool found)
		{
			var blocks = new System.Collections.Generic.List<Vector2i>();
			// A column of wall blocks at x 5, with the goal on top of it.
			for (int y = 1; y <= wall; y++) blocks.Add(new Vector2i(5, y));
			Play(blocks.ToArray());
			PathFinderRequest request = new PathFinderRequest();
			// The last argument is the jump height; for example, a wall of 3 with a jump height of
			// 2 yields no path.
			request.DoRequest(P(0, 1), P(5, wall + 1), 1, 2, jumpHeight);
			Assert.Equal(found, request.path != null);
		}

		[Fact]
		public void ApproximateRequestIntoAClosedBoxEndsAtTheNearestReachableCell()
		{
			var blocks = new System.Collections.Generic.List<Vector2i>();
			for (int x = 12; x <= 15; x++) { blocks.Add(new Vector2i(x, 1)); blocks.Add(new Vector2i(x, 6)); }
			for (int y = 2; y <= 5; y++) { blocks.Add(new Vector2i(12, y)); blocks.Add(new Vector2i(15, y)); }
			Play(blocks.ToArray());
			PathFinderRequest request = new PathFinderRequest();
			// The extra true asks for an approximate path, which ends short of an unreachable goal
			// instead of being null.
			request.DoRequest(P(0, 1), P(13, 2), 1, 2, 2, true);
			Assert.NotNull(request.path);
			Assert.Equal(P(0, 1), request.path[0]);
			// Beside the box's wall, at the goal's height: two blocks from it.
			Assert.Equal(P(11, 2), request.path[request.path.Count - 1]);
		}

		/// <summary>
		/// A chunk keeps entity records it does not spawn as bytes (LoadToBytes) or skips them (DiscardStream): both must
		/// stop exactly where the record SaveToStream wrote ends, or every following record is read wrong.
		/// </summary>
		[Fact]
		public void SkippedEntityRecordsEndWhereTheNextRecordStarts()
		{
			Play();
			Region.Instance.map.SetEntity(EntityDatabase.Instance.Get("Human"), P(4, 1), true);
			Region.Instance.map.SetEntity(EntityDatabase.Instance.Get("Bear"), P(8, 1), true);
			// Ordered by x so the written and read orders agree (Human at 4, then Bear at 8); only
			// serializers whose entity has data are used.
			EntitySerializer[] serializers = UnityEngine.Object.FindObjectsOfType<EntitySerializer>().Where(s => s.Entity.entityData != null).OrderBy(s => s.planetPosition.x).ToArray();
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// Every record is written twice, followed by the string end as a sentinel.
			foreach (EntitySerializer s in serializers) s.SaveToStream(writer);
			foreach (EntitySerializer s in serializers) s.SaveToStream(writer);
			writer.Write("end");
			writer.Flush();
			stream.Position = 0;

			BinaryReader reader = new BinaryReader(stream);
			for (int pass = 0; pass < 2; pass++)
				foreach (EntitySerializer s in serializers)
				{
					// Each record starts with the entity data id, a version, the 16-byte guid and
					// the conditions; the rest is left to the method under test.
					Assert.Equal(s.Entity.entityData.id, reader.ReadUInt16());
					ushort version = reader.ReadUInt16();
					Assert.Equal(s.Entity.guid, new Guid(reader.ReadBytes(16)));
					ConditionGroup.LoadFromStream(reader);
					// The first pass keeps the rest as bytes and the second discards it; both must
					// stop exactly at the next record.
					if (pass == 0) EntitySerializer.LoadToBytes(reader, version);
					else EntitySerializer.DiscardStream(reader, version);
				}
			// Reading end here shows both methods stayed in step through all four records.
			Assert.Equal("end", reader.ReadString());
		}
	}
}
