// Stands in for UnityEngine.LayerMask (with the project's layer table: engine built-ins plus the game's layers).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		internal static readonly string[] layerNames = Build();
		/// <summary>
		/// The layer names are fixed in this table, whereas Unity reads them from the project's
		/// Tags and Layers settings; slots without a name stay null.
		/// </summary>
		static string[] Build()
		{
			string[] n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Terrain"; n[9] = "Down Passthrough"; n[10] = "Trigger"; n[11] = "Hurt"; n[12] = "Pickup";
			n[13] = "Effect"; n[14] = "ProjectileDefense"; n[15] = "Overlay"; n[16] = "AmbientLight"; n[17] = "TerrainBackground";
			n[18] = "Player"; n[19] = "NPC"; n[20] = "CameraCollider";
			return n;
		}

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? (layerNames[layer] ?? "") : ""; }
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++) if (layerNames[i] == layerName) return i;
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
			return mask;
		}
	}
}
