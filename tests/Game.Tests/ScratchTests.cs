using System;
using System.Linq;
using EntityManager;
using GameHostProgram;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Game.Tests.TestHost;
namespace Game.Tests
{
	public class ScratchTests
	{
		ITestOutputHelper o; public ScratchTests(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Scratch()
		{
			GameHost host = PlayFlat(BlockID.Stone);
			Entity Player = GameManager.Instance.player.Entity;
			Vector3 at = Player.transform.position + new Vector3(1.5f, 0.5f, 0f);
			Vector3 screen = Camera.main.WorldToScreenPoint(at);
			Run(host, "mouse move " + screen.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + screen.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
			Command(host, "/admin on"); Command(host, "/spawn Bison");
			Entity e = UnityEngine.Object.FindObjectsOfType<Entity>().Single(x => x.entityData != null && x.entityData.entityName == "Bison");
			host.Frames(10);
			HitBox hitBox = Player.transform.Find("MeleeHitBox").GetComponent<HitBox>();
			hitBox.Activate(DamageInfoFactory.Create(5, DamageType.Physical, Player, HitPower.Weak));
			host.Frames(5); hitBox.Deactivate(); host.Frames(30);
			var ai = e.GetComponent<BisonAI>();
			o.WriteLine("player faction " + Player.faction + " prot " + Player.protection + " state " + Player.CurrentState);
			var hbx = e.transform.Find("HitBox").GetComponent<HitBox>();
			hbx.Hit += (c, h) => o.WriteLine("HIT " + h.entity);
			int on = 0;
			for (int i = 0; i < 300; i++) { host.Frames(1); if (hbx.IsActive()) on++; }
			o.WriteLine("active frames " + on);
			for (int i = 0; i < 3; i++) {
				host.Seconds(0.5f);
				var hb = e.transform.Find("HitBox");
				o.WriteLine($"{i} hp {Player.EntityInfo.CurrentHp}/{Player.EntityInfo.MaxHp} e {e.EntityInfo.CurrentHp} pos {e.transform.position} player {Player.transform.position} tgt {ai.Target} state {typeof(BisonAI).GetField("currentState", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(ai)} hb {hb.GetComponent<Rigidbody2D>().simulated} {hb.position} ctl {e.ActiveController}");
			}
		}
	}
}
