using System;
using System.Collections.Generic;
using GameHostProgram;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;
using static Game.Tests.TestHost;
namespace Game.Tests {
public class Scratch {
	readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
	[Fact] public void Probe() {
		GameHost host = TestHost.Start("MapEditor");
		Run(host, "mouse move 400 300", "key down LeftControl", "key tap T", "key up LeftControl");
		var t = MapEditor.MapEditorManager.Instance.triggers[0];
		o.WriteLine("trigger " + t.transform.position + " col " + t.GetComponent<BoxCollider2D>().size + " layer " + t.gameObject.layer);
		PointerEventData p = new PointerEventData(EventSystem.current) { position = new Vector2(400, 300) };
		List<RaycastResult> r = new List<RaycastResult>();
		EventSystem.current.RaycastAll(p, r);
		foreach (var x in r) o.WriteLine(GameHost.Path(x.gameObject) + " " + x.module);
		o.WriteLine("over " + PointerOverCanvas.over + " cam " + Camera.main.transform.position + " world " + Camera.main.ScreenToWorldPoint(new Vector3(400,300,0)));
	}
}}
