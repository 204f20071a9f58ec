// Stands in for Light2D's CustomSprite material cache (shared materials per base material and texture, reference counted) and its Util helper.
using System.Collections.Generic;
using UnityEngine;

namespace Light2D
{
	public class CustomSprite : MonoBehaviour
	{
		// Identifies one shared material: the base material and the texture set on it.
		public class MaterialKey
		{
			public readonly Material material;
			public readonly Texture texture;

			public MaterialKey(Material material, Texture texture)
			{
				this.material = material;
				this.texture = texture;
			}

			public override bool Equals(object obj)
			{
				MaterialKey other = obj as MaterialKey;
				return other != null && ReferenceEquals(material, other.material) && ReferenceEquals(texture, other.texture);
			}

			public override int GetHashCode()
			{
				int hash = material != null ? material.GetHashCode() : 0;
				return hash * 397 ^ (texture != null ? texture.GetHashCode() : 0);
			}
		}

		class MaterialValue
		{
			public Material material;
			public int usageCount;
		}

		static readonly Dictionary<MaterialKey, MaterialValue> materials = new Dictionary<MaterialKey, MaterialValue>();

		// Returns the material shared by every caller with the same base material and texture,
		// creating it (a copy of baseMaterial with the texture as main texture) on first use.
		public static Material GetOrCreateMaterial(Material baseMaterial, Texture texture, out MaterialKey materialKey)
		{
			materialKey = new MaterialKey(baseMaterial, texture);
			lock (materials)
			{
				MaterialValue value;
				if (!materials.TryGetValue(materialKey, out value))
				{
					Material material = baseMaterial != null ? new Material(baseMaterial) : new Material();
					material.mainTexture = texture;
					value = new MaterialValue { material = material };
					materials.Add(materialKey, value);
				}
				value.usageCount++;
				return value.material;
			}
		}

		// Drops one use of the shared material; the last release destroys it.
		public static void ReleaseMaterial(MaterialKey materialKey)
		{
			lock (materials)
			{
				MaterialValue value;
				if (!materials.TryGetValue(materialKey, out value))
					return;
				value.usageCount--;
				if (value.usageCount <= 0)
				{
					materials.Remove(materialKey);
					Destroy(value.material);
				}
			}
		}
	}

	public static class Util
	{
		// Packs four 0..1 channels into one float, the inverse of the shaders' EncodeFloatRGBA.
		public static float DecodeFloatRGBA(Vector4 enc)
		{
			Vector4 kDecodeDot = new Vector4(1.0f, 1 / 255.0f, 1 / 65025.0f, 1 / 16581375.0f);
			return Vector4.Dot(enc, kDecodeDot);
		}
	}
}
