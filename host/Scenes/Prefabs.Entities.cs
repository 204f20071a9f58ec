// The entity prefabs the game instantiates, registered under "Entities/<entity name>" (the path each entry of
// Database/EntityDatabase names as its prefab), and the player's body, which the Region scene adds with EntityPrefabs.Player.
// They are built apart from the scene's reference filling: as in the engine, a reference an entity does not set stays
// null (an entity's optional NPC, AI or chunk must not be made up), while its strings, lists, arrays and
// [Serializable] fields get their serializer defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameHostProgram
{
	public static class EntityPrefabs
	{
		/// <summary>
		/// Registers the prefabs (once), then points entity data loaded before they existed at them. Scenes that spawn
		/// or place entities (Region, RegionGenerator, MapEditor) call it.
		/// </summary>
		public static void Register(SceneBuilder b)
		{
			if (!Host.Prefabs.ContainsKey("Entities/Human"))
			{
				SceneBuilder prefabs = new SceneBuilder(b.SceneName, b.Game, b.DryRun);
				Human(prefabs);
				Bear(prefabs);
				Bison(prefabs);
				Arrow(prefabs);
				Defaults(prefabs, b);
			}
			if (b.DryRun) return;
			foreach (EntityManager.EntityData data in EntityManager.EntityDatabase.Instance.entities.Values)
			{
				GameObject prefab;
				if (data.prefab == null && Host.Prefabs.TryGetValue("Entities/" + data.entityName, out prefab))
					data.prefab = prefab.GetComponent<EntityManager.Entity>();
			}
			// The arrows a bow shoots: the ammo's prefab, which names the ammo back.
			Ammo arrow = ItemDatabase.Instance.GetItem("Arrow") as Ammo;
			if (arrow != null)
			{
				arrow.prefab = Host.Prefabs["Prefabs/Arrow"];
				arrow.prefab.GetComponent<Arrow>().ammo = arrow;
			}
		}

		/// <summary>
		/// The arrow the hands nock (Prefabs/Arrow): its hit box is the body the shot flies with, a small solid box that
		/// sticks in the terrain; off until fired. The grip point is its tail.
		/// </summary>
		static void Arrow(SceneBuilder b)
		{
			SceneObject arrow = b.Prefab("Prefabs/Arrow", "Arrow", "HitBox", "Rigidbody2D", "BoxCollider2D").Layer("Trigger");
			arrow.Set("Rigidbody2D", "isKinematic", true).Set("Rigidbody2D", "simulated", false)
				.Set("BoxCollider2D", "size", new Vector2(0.6f, 0.1f)).Set("HitBox", "deactivateOnHit", true)
				.Set("Arrow", "hitBox", arrow).Set("Arrow", "speed", 20f).Set("Arrow", "hitPower", "Weak").Set("Arrow", "maxTime", 10f)
				.Set("Arrow", "attachOnHit", true).Set("Arrow", "movementType", "Gravity")
				.Set("Arrow", "arrowSprite", arrow.Child("Sprite", "SpriteRenderer")).Set("Arrow", "trail", arrow.Child("Trail", "TrailRenderer"))
				.Set("Arrow", "handPosition", arrow.Child("HandPosition").At(-0.3f, 0f).Transform);
		}

		/// <summary>
		/// The player: a human body driven by EntityInput, tagged "Player", its data Database/Entities/Player (kept out
		/// of the spawnable entities); GameManager finds and initialises it. PlayerCharacter's own references are the
		/// scene's to set.
		/// </summary>
		public static SceneObject Player(SceneBuilder b)
		{
			Register(b);
			SceneBuilder own = new SceneBuilder(b.SceneName, b.Game, b.DryRun);
			SceneObject player = own.Root("Player", "PlayerCharacter").Tag("Player").Layer("Player");
			// Mobs' vision tells the player from other creatures by the tag of the collider it sees.
			HumanBody(player, "EntityInput", "SpineBridgePlayer").Tag("isPlayer");
			// The player's look follows what it wears (PlayerCharacter initialises it with the saved looks).
			new SceneObject(own, player.GameObject.transform.Find("Spine").gameObject).Set("SpineCharacter", "updateArmors", true);
			player.Add("FlyCheatController", "CameraModeController");
			// Hunger and thirst fall per second (100 food lasts about half an hour); stamina pays for sprints and strokes.
			player.Set("EntityInfo", "hungerSpeed", 0.05f).Set("EntityInfo", "thirstSpeed", 0.06f).Set("EntityInfo", "initialStamina", 100)
				.Set("EntityInfo", "initialStaminaRegen", 20).Set("EntityInfo", "staminaRegenCooldown", 1f).Set("EntityInfo", "staminaRegenCooldownZero", 2f)
				.Set("EntityInfo", "haveSwimController", true);
			// The depth probes up the 2-unit body: feet, chest, mouth and just above the head.
			player.Set("SwimController", "feetChecker", new Vector2(0f, 0.1f)).Set("SwimController", "chestChecker", new Vector2(0f, 1f))
				.Set("SwimController", "headChecker", new Vector2(0f, 1.7f)).Set("SwimController", "aboveHeadChecker", new Vector2(0f, 2.2f));
			// A bite or a sip takes effect part-way through its action.
			player.Set("Hands", "eatDuration", 1.5f).Set("Hands", "eatActionTime", 0.6f)
				.Set("Hands", "drinkDuration", 1.2f).Set("Hands", "drinkActionTime", 0.6f);
			if (!b.DryRun)
				player.Set("Entity", "entityData", Resources.Load("Database/Entities/Player", typeof(EntityManager.EntityData)));
			Defaults(own, b);
			return new SceneObject(b, player.GameObject);
		}

		/// <summary>A villager: the human body driven by HumanAI, with NPC data and a dialogue.</summary>
		static SceneObject Human(SceneBuilder b)
		{
			SceneObject human = b.Prefab("Entities/Human").Layer("NPC");
			HumanBody(human, "HumanAI", "SpineBridgeElder");
			human.Add("NPC");
			// A prefab carries its data's faction: entities made from it without a spawner (the /spawn command) keep it.
			human.Set("Entity", "faction", "Wildling");
			Placed(b, human, "Human");
			human.Set("NPC", "entity", human).Set("NPC", "ai", human).Set("NPC", "dlgController", human)
				.Set("HumanAI", "entity", human).Set("HumanAI", "npc", human).Set("HumanAI", "bedController", human)
				.Set("DialogueController", "npc", human)
				.Set("DeathController", "npc", human).Set("HurtBox", "npc", human)
				.Set("Hands", "ai", human).Set("DamageController", "ai", human);
			Vision(human, 6f);
			// What the pointer hovers to talk: a kinematic trigger over the body on layer NPC (the camera's Raycaster2D).
			SceneObject talk = human.Child("DialogueCollider", "DialogueCollider", "Rigidbody2D", "BoxCollider2D").Layer("NPC").At(0f, 1f);
			talk.Set("Rigidbody2D", "isKinematic", true).Set("BoxCollider2D", "isTrigger", true).Set("BoxCollider2D", "size", new Vector2(1f, 2f))
				.Set("DialogueCollider", "rb", talk).Set("DialogueCollider", "controller", human).Set("DialogueCollider", "entity", human)
				.Set("DialogueCollider", "ai", human).Set("DialogueCollider", "spineBridge", new SceneObject(b, human.Transform.Find("Spine").gameObject));
			// The talk prompt and the quest marks over the head, shown while the player's hurt box (tag isPlayer) is near.
			SceneObject near = human.Child("NearTag", "ShowNearTag", "Rigidbody2D", "CircleCollider2D").Layer("Trigger").At(0f, 1f);
			SceneObject marks = human.Child("QuestMarks").At(0f, 2.6f);
			near.Set("Rigidbody2D", "isKinematic", true).Set("CircleCollider2D", "isTrigger", true).Set("CircleCollider2D", "radius", 3f)
				.Set("ShowNearTag", "tagName", "isPlayer").Set("ShowNearTag", "objToShow", human.Child("TalkMark", "SpriteRenderer").At(0f, 2.4f))
				.Set("ShowNearTag", "entity", human).Set("ShowNearTag", "ai", human).Set("ShowNearTag", "dlgController", human)
				.Set("ShowNearTag", "spineBridge", new SceneObject(b, human.Transform.Find("Spine").gameObject)).Set("ShowNearTag", "rb", near)
				.Set("ShowNearTag", "newQuestIcon", marks.Child("NewQuest", "SpriteRenderer"))
				.Set("ShowNearTag", "ongoingQuestIcon", marks.Child("OngoingQuest", "SpriteRenderer"));
			return human;
		}

		static SceneObject Bear(SceneBuilder b)
		{
			SceneObject bear = b.Prefab("Entities/Bear").Layer("NPC");
			Body(bear, 4, 3, "BearAI", "GroundController", "AirController", "SwimController", "DamageController", "DeathController", "MobAttackController", "EntityDropper");
			bear.Set("Entity", "faction", "Wildlife");
			Placed(b, bear, "Bear");
			SceneObject spine = Spine(bear, "SpineBridgeBear");
			bear.Set("BearAI", "attackController", bear).Set("BearAI", "damageController", bear)
				.Set("DamageController", "ai", bear).Set("DeathController", "spineBridge", spine)
				.Set("BearAI", "canSwim", true);
			// Its paths climb as high as its data's jump (2 blocks): at 0 no step up of uneven ground is passable.
			bear.Set("BearAI", "maxJumpHeight", (short)2);
			spine.Set("SpineBridgeBear", "attackController", bear).Set("SpineBridgeBear", "ai", bear);
			// The stand-up attacks need ground behind the bear: the cell half a unit back, below its feet.
			bear.Set("BearAI", "standPosition", new Vector3(0.5f, -0.25f, 0f));
			// The paw's reach in front of the body, on while an attack's events say so; one attack per key its AI presses.
			SceneObject hit = MeleeHitBox(bear, "HitBox", 1.25f, 0.75f);
			Assembly game = bear.Get("BearAI").GetType().Assembly;
			bear.Set("MobAttackController", "attacks", new object[] {
				MobAttack(game, "Normal Attack", "attack", 1f, 15, "Medium", 0.4f, 0.6f, hit),
				MobAttack(game, "Stand Up Attack", "standup attack", 2.2f, 25, "Strong", 1.2f, 1.5f, hit),
				MobAttack(game, "Stand Up Roar Attack", "standup roar attack", 4f, 30, "Strong", 2.6f, 2.9f, hit) });
			HurtBox(bear, 4, 3);
			Vision(bear, 8f);
			return bear;
		}

		static SceneObject Bison(SceneBuilder b)
		{
			SceneObject bison = b.Prefab("Entities/Bison").Layer("NPC");
			Body(bison, 4, 3, "BisonAI", "GroundController", "AirController", "DamageController", "DeathController", "GrazingController", "EntityDropper");
			bison.Set("Entity", "faction", "Wildlife");
			Placed(b, bison, "Bison");
			SceneObject spine = Spine(bison, "SpineBridgeBison");
			// The horns' reach, on through a charge.
			SceneObject hit = MeleeHitBox(bison, "HitBox", 1f, 0.75f);
			bison.Set("BisonAI", "hitbox", hit).Set("BisonAI", "damage", 20).Set("BisonAI", "hitPower", "Strong").Set("BisonAI", "damageController", bison)
				.Set("DamageController", "ai", bison).Set("DeathController", "spineBridge", spine);
			HurtBox(bison, 4, 3);
			Vision(bison, 8f);
			return bison;
		}

		/// <summary>
		/// A prefab the map editor places: it holds its entity data (Database/Entities/name), as the player's does, which
		/// what is made straight from it (the editor's preview) reads; and it faces left, as that preview shows it.
		/// </summary>
		static void Placed(SceneBuilder b, SceneObject prefab, string name)
		{
			prefab.Set("Entity", "initialSide", "Left");
			if (!b.DryRun)
				prefab.Set("Entity", "entityData", Resources.Load("Database/Entities/" + name, typeof(EntityManager.EntityData)));
		}

		/// <summary>
		/// The human body shared by the player and villagers: 2 blocks wide, 4 high, with hands, Spine character and
		/// the walk, jump, swim, crouch, hurt, death, back-step, sleep and sit controllers. Returns its hurt box.
		/// </summary>
		static SceneObject HumanBody(SceneObject root, string input, string bridge)
		{
			Body(root, 2, 4, input, "GroundController", "AirController", "SwimController", "CrouchController", "DamageController",
				"DeathController", "Hands", "BackStepController", "FallImpact", "BedController", "SitController", "DialogueController");
			SceneObject spine = Spine(root, bridge, "SpineCharacter");
			root.Set("Hands", "skeletonAnim", spine).Set("Hands", "spineCharacter", spine)
				.Set("Hands", "arrowHold", spine.Child("ArrowHold", "BoneFollowerPlus").At(0.4f, 1.2f))
				.Set("DeathController", "spineBridge", spine).Set("BedController", "spineBridge", spine)
				.Set("SitController", "spineBridge", spine)
				.Set("DialogueController", "nameLabel", root.Child("NameLabel", "TextMeshPro").At(0f, 2.3f));
			spine.Set(bridge, "hands", root).Set(bridge, "backstep", root)
				.Set(bridge, "water", spine.Child("Water", "Particle").Set("Particle", "type", "GameObject").Active(false))
				.Set(bridge, "torchFlame", spine.Child("TorchFlame", "ObjectParticleActivator"));
			Look(spine);
			SceneObject hand = spine.Child("MainHand", "SpriteRenderer").At(0.3f, 1f);
			root.Set("Hands", "mainHandSprite", hand).Set("Hands", "mainHandObject", hand.Transform);
			SceneObject hurt = HurtBox(root, 2, 4);

			// The swing's reach: a trigger in front of the body, on while an attack's events say so.
			SceneObject melee = MeleeHitBox(root, "MeleeHitBox", 0.75f, 1f);
			root.Set("Hands", "hitboxes", new object[] { melee });
			Assembly game = root.Get("Hands").GetType().Assembly;
			foreach (string weapon in new[] { "sword", "hammer", "spear", "greatSword", "greatHammer" })
			{
				bool great = weapon.StartsWith("great");
				root.Set("Hands", weapon, Action(game, "ActionInfo", great ? 0.8f : 0.5f, "attack",
					Event(game, great ? 0.3f : 0.15f, "ActivateHitbox", melee), Event(game, great ? 0.5f : 0.3f, "DeactivateHitbox", melee)));
			}
			object bow = Action(game, "ActionInfo", 0.5f, "bow");
			SceneObject.SetMember(bow, "prepTime", 0.3f);
			root.Set("Hands", "bow", bow);
			foreach (string tool in new[] { "pickaxe", "axe", "hoe", "wateringCan" })
			{
				object info = Action(game, "ToolInfo", 0.5f, tool == "wateringCan" ? "watering" : tool == "hoe" ? "plowing" : "mining");
				SceneObject.SetMember(info, "particlesTime", 0.1f);
				SceneObject.SetMember(info, "actionTime", 0.3f);
				root.Set("Hands", tool, info);
			}
			return hurt;
		}

		/// <summary>
		/// The character's looks as SpineCharacter indexes them: two faces, one skin per SkinColor, and per HairColor two
		/// hair styles and a facial hair choice (none or a beard). The hairs are the man's; a woman's rig takes the same
		/// names under "/Woman" (changeManForWoman).
		/// </summary>
		internal static void Look(SceneObject spine)
		{
			Assembly game = spine.Get("SpineCharacter").GetType().Assembly;
			string[] colors = Enum.GetNames(game.GetType("SpineCharacter+HairColor"));
			string[] skinColors = Enum.GetNames(game.GetType("SpineCharacter+SkinColor"));
			List<object> hairs = new List<object>(), facialHairs = new List<object>(), skins = new List<object>();
			foreach (string color in colors)
			{
				object list = System.Activator.CreateInstance(game.GetType("HairList"));
				object[] styles = new object[2];
				for (int i = 0; i < styles.Length; i++)
				{
					object style = System.Activator.CreateInstance(game.GetType("HairAttachment"));
					SceneObject.SetMember(style, "frontHair", "Hair/Man/" + color + " " + (i + 1) + " Front");
					SceneObject.SetMember(style, "backHair", "Hair/Man/" + color + " " + (i + 1) + " Back");
					styles[i] = style;
				}
				SceneObject.SetMember(list, "hairs", styles);
				hairs.Add(list);
				object facial = System.Activator.CreateInstance(game.GetType("FacialHairList"));
				SceneObject.SetMember(facial, "facialHairs", new object[] { "", "Beard/" + color + " 1" });
				facialHairs.Add(facial);
			}
			foreach (string color in skinColors)
			{
				object skin = System.Activator.CreateInstance(game.GetType("SkinColorList"));
				SceneObject.SetMember(skin, "color", color);
				SceneObject.SetMember(skin, "skinName", "Skin " + color);
				skins.Add(skin);
			}
			spine.Set("SpineCharacter", "faceSlot", "face").Set("SpineCharacter", "faces", new object[] { "Face/Man 1", "Face/Man 2" })
				.Set("SpineCharacter", "frontHairSlot", "front hair").Set("SpineCharacter", "backHairSlot", "back hair")
				.Set("SpineCharacter", "facialHairSlot", "facial hair").Set("SpineCharacter", "headEquipFront", "helmet")
				.Set("SpineCharacter", "headEquipBack", "helmet back").Set("SpineCharacter", "headEquipBack2", "helmet back 2")
				.Set("SpineCharacter", "hairs", hairs).Set("SpineCharacter", "facialHairs", facialHairs).Set("SpineCharacter", "skins", skins)
				.Set("SpineCharacter", "changeManForWoman", true);
		}

		/// <summary>An ActionInfo (or ToolInfo) lasting time seconds with the given events.</summary>
		static object Action(Assembly game, string type, float time, string animation, params object[] events)
		{
			object info = System.Activator.CreateInstance(game.GetType(type));
			SceneObject.SetMember(info, "time", time);
			SceneObject.SetMember(info, "animationName", animation);
			SceneObject.SetMember(info, "actionEvents", events);
			return info;
		}

		/// <summary>A MobAttack: its key name, animation, length, damage and the span its hit box is on.</summary>
		static object MobAttack(Assembly game, string name, string animation, float time, int damage, string power, float on, float off, SceneObject hitbox)
		{
			object attack = System.Activator.CreateInstance(game.GetType("EntityManager.MobAttack"));
			SceneObject.SetMember(attack, "name", name);
			SceneObject.SetMember(attack, "animationName", animation);
			SceneObject.SetMember(attack, "time", time);
			SceneObject.SetMember(attack, "maxDamage", damage);
			SceneObject.SetMember(attack, "hitpower", power);
			SceneObject.SetMember(attack, "actionEvents", new object[] {
				Event(game, on, "ActivateHitbox", hitbox, "MobActionEvent"), Event(game, off, "DeactivateHitbox", hitbox, "MobActionEvent") });
			return attack;
		}

		/// <summary>
		/// A hit box of a unit square at (x, y) in front of the body: a kinematic trigger body, off (not simulated) until
		/// an attack switches it on.
		/// </summary>
		static SceneObject MeleeHitBox(SceneObject root, string name, float x, float y)
		{
			SceneObject hit = root.Child(name, "HitBox", "Rigidbody2D", "BoxCollider2D").Layer("Trigger").At(x, y);
			return hit.Set("HitBox", "entity", root).Set("Rigidbody2D", "isKinematic", true).Set("Rigidbody2D", "simulated", false)
				.Set("BoxCollider2D", "isTrigger", true).Set("BoxCollider2D", "size", new Vector2(1f, 1f));
		}

		static object Event(Assembly game, float time, string type, SceneObject hitbox, string eventType = "ActionEvent")
		{
			object e = System.Activator.CreateInstance(game.GetType(eventType));
			SceneObject.SetMember(e, "time", time);
			SceneObject.SetMember(e, "type", type);
			SceneObject.SetMember(e, "hitbox", hitbox);
			return e;
		}

		/// <summary>
		/// Components every entity has: Entity, Gravity from the region, ray collision against terrain for a body of
		/// width x height blocks (half a unit each) standing on its transform, info, saving, bounds, and the given ones.
		/// </summary>
		static void Body(SceneObject root, int width, int height, params string[] components)
		{
			root.Add("Entity", "Gravity", "Collision", "EntityInfo", "EntitySerializer", "CharacterBounds").Add(components);
			root.Set("Gravity", "gravityType", "FromPlanet");
			// Walking and jumping speeds (units a second; gravity -9.81): a jump of 5 clears about 2.5 blocks.
			root.Set("GroundController", "acceleration", 30f).Set("GroundController", "walkMaxSpeed", 3f)
				.Set("GroundController", "walkMaxSpeedBoosted", 4f).Set("GroundController", "runMaxSpeed", 5f)
				.Set("GroundController", "sprintMaxSpeed", 7f).Set("GroundController", "friction", 10f)
				.Set("GroundController", "ignoreSpeed", 0.1f);
			root.Set("AirController", "jumpVelocity", 5f).Set("AirController", "consecutiveJumpVelocity", 4f)
				.Set("AirController", "maxJumps", 1).Set("AirController", "acceleration", 20f)
				.Set("AirController", "maxSpeed", 3f).Set("AirController", "drag", 2f);

			float halfWidth = width * 0.25f, top = height * 0.5f;
			Type rayType = root.Get("Collision").GetType().Assembly.GetType("EntityManager.EntityRaycast");
			Func<string, float, float, object> ray = (direction, x, y) =>
			{
				object r = System.Activator.CreateInstance(rayType);
				SceneObject.SetMember(r, "direction", direction);
				SceneObject.SetMember(r, "end", new Vector2(x, y));
				SceneObject.SetMember(r, "transform", root.Transform);
				return r;
			};
			float inner = halfWidth - 0.05f;
			root.Set("Collision", "feetColliders", new object[] { ray("Down", -inner, 0f), ray("Down", 0f, 0f), ray("Down", inner, 0f) })
				.Set("Collision", "headColliders", new object[] { ray("Up", -inner, top), ray("Up", inner, top) })
				// Index 0 of each side is the step ray, at ankle height.
				.Set("Collision", "rightColliders", new object[] { ray("Right", halfWidth, 0.1f), ray("Right", halfWidth, 0.5f), ray("Right", halfWidth, top - 0.1f) })
				.Set("Collision", "leftColliders", new object[] { ray("Left", -halfWidth, 0.1f), ray("Left", -halfWidth, 0.5f), ray("Left", -halfWidth, top - 0.1f) })
				.Set("Collision", "collisionLayers", (LayerMask)LayerMask.GetMask("Terrain"))
				.Set("Collision", "downPassthroughLayers", (LayerMask)LayerMask.GetMask("Down Passthrough"));

			Type boundType = root.Get("CharacterBounds").GetType().Assembly.GetType("BoundRect");
			object bound = System.Activator.CreateInstance(boundType);
			boundType.GetField("origin").SetValue(bound, new Vector2(-halfWidth, 0f));
			boundType.GetField("width").SetValue(bound, width * 0.5f);
			boundType.GetField("height").SetValue(bound, top);
			root.Set("CharacterBounds", "bounds", new object[] { bound });
		}

		/// <summary>The Spine child carrying the skeleton, its renderer and the bridge; it is set as the bridge's entity.</summary>
		static SceneObject Spine(SceneObject root, string bridge, params string[] more)
		{
			SceneObject spine = root.Child("Spine", "MeshRenderer", "SkeletonAnimation", bridge).Add(more);
			spine.Set(bridge, "entity", root).Set(bridge, "renderers", new object[] { spine });
			return spine;
		}

		/// <summary>The child other entities' hit boxes hit: a kinematic trigger body covering the bounds, on layer Hurt.</summary>
		static SceneObject HurtBox(SceneObject root, int width, int height)
		{
			SceneObject hurt = root.Child("HurtBox", "HurtBox", "Rigidbody2D", "BoxCollider2D").Layer("Hurt").At(0f, height * 0.25f);
			hurt.Set("Rigidbody2D", "isKinematic", true).Set("BoxCollider2D", "isTrigger", true)
				.Set("BoxCollider2D", "size", new Vector2(width * 0.5f, height * 0.5f))
				.Set("HurtBox", "entity", root).Set("HurtBox", "standing", hurt).Set("HurtBox", "rb", hurt);
			return hurt;
		}

		/// <summary>The AI's sight: a trigger circle reporting what enters it.</summary>
		static void Vision(SceneObject root, float radius)
		{
			SceneObject vision = root.Child("Vision", "Vision", "Rigidbody2D", "CircleCollider2D").Layer("Trigger");
			vision.Set("Vision", "entity", root).Set("Rigidbody2D", "isKinematic", true)
				.Set("CircleCollider2D", "isTrigger", true).Set("CircleCollider2D", "radius", radius);
			foreach (string ai in new[] { "HumanAI", "BearAI", "BisonAI" })
				root.Set(ai, "vision", vision);
		}

		/// <summary>
		/// The serializer's defaults for what the builder made: strings empty, arrays and lists empty, [Serializable]
		/// fields new (filled the same way); references left unset stay null, except sounds: each sound an entity
		/// plays is a prefab with a blank clip (the audio is not there). Missing names go to the scene's report.
		/// </summary>
		static void Defaults(SceneBuilder own, SceneBuilder scene)
		{
			List<Component> components = new List<Component>();
			foreach (GameObject root in own.Created.ToArray())
				foreach (Component c in root.GetComponentsInChildren<Component>(true))
					if (c.GetType().Assembly == own.Game)
						components.Add(c);
			foreach (Component c in components)
			{
				FillFields(c, 0);
				if (c.GetType().Name == "SFX") continue;
				foreach (FieldInfo f in SceneBuilder.SerializedFields(c.GetType()))
					if (f.FieldType.Name == "SFX" && (Object)f.GetValue(c) == null)
						f.SetValue(c, Sound(own, f.Name).Get("SFX"));
			}
			foreach (string missing in own.Missing) scene.Missing.Add(missing);
		}

		static readonly Dictionary<string, SceneObject> sounds = new Dictionary<string, SceneObject>();

		/// <summary>A sound prefab (SFX with its source), one per name, its clip Audio/SFX/name.</summary>
		static SceneObject Sound(SceneBuilder own, string name)
		{
			SceneObject sound;
			if (sounds.TryGetValue(name, out sound) && sound.GameObject != null) return sound;
			sound = own.Template("Sound " + name, "AudioSource", "SFX");
			sound.Set("SFX", "source", sound).Set("SFX", "clips", new object[] { Resources.Load("Audio/SFX/" + name, typeof(AudioClip)) });
			FillFields(sound.Get("SFX"), 0);
			return sounds[name] = sound;
		}

		static void FillFields(object target, int depth)
		{
			foreach (FieldInfo f in SceneBuilder.SerializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				if (typeof(Object).IsAssignableFrom(t)) continue;
				object v = f.GetValue(target);
				if (v == null) f.SetValue(target, Default(t, depth));
				else if (!t.IsValueType && !(v is string) && !(v is IEnumerable) && t.IsDefined(typeof(SerializableAttribute), false) && depth < 8)
					FillFields(v, depth + 1);
			}
		}

		static object Default(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return System.Activator.CreateInstance(t);
			if (t.IsValueType || t.IsAbstract || depth >= 8 || !t.IsDefined(typeof(SerializableAttribute), false)) return null;
			object o;
			try { o = System.Activator.CreateInstance(t, true); } catch (MissingMethodException) { return null; }
			FillFields(o, depth + 1);
			return o;
		}
	}
}
