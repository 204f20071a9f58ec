/*
 * Records a surface biome's span from startPos to endPos and the biome before it, and writes or
 * reads it as 10 bytes: two one-byte biome IDs, then two little-endian 32-bit integers.
 */
using System;
using System.IO;

[Serializable]
public class SurfaceBiome
{
	public BiomeID biomeId;

	public BiomeID previousBiomeId;

	public int startPos;

	public int endPos;

	public SurfaceBiome()
	{
	}

	public SurfaceBiome(BiomeID biomeId, BiomeID previousBiomeId, int startPos, int endPos)
	{
		this.biomeId = biomeId;
		this.previousBiomeId = previousBiomeId;
		this.startPos = startPos;
		this.endPos = endPos;
	}

	public void SaveToStream(BinaryWriter writer)
	{
		// The byte cast keeps only IDs 0 to 255 intact, and LoadFromStream must read fields in
		// this same order.
		writer.Write((byte)biomeId);
		writer.Write((byte)previousBiomeId);
		writer.Write(startPos);
		writer.Write(endPos);
	}

	public void LoadFromStream(BinaryReader reader)
	{
		biomeId = (BiomeID)reader.ReadByte();
		previousBiomeId = (BiomeID)reader.ReadByte();
		startPos = reader.ReadInt32();
		endPos = reader.ReadInt32();
	}
}
