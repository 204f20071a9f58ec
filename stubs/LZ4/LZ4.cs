// Stand-in for the LZ4 wrapper class the game calls (compressBuffer/decompressBuffer); the work is done by K4os.Compression.LZ4.
using System;
using K4os.Compression.LZ4;

public static class LZ4
{
	// Compresses inBuffer into outBuffer, which is replaced by an array of exactly the compressed length.
	// With includeSize the original length is stored in the first four bytes. Returns the length written.
	public static int compressBuffer(byte[] inBuffer, ref byte[] outBuffer, int level, bool includeSize)
	{
		LZ4Level lz4Level = level < 3 ? LZ4Level.L00_FAST : (LZ4Level)Math.Min(level, 12);
		int header = includeSize ? 4 : 0;
		byte[] target = new byte[header + LZ4Codec.MaximumOutputSize(inBuffer.Length)];
		int written = LZ4Codec.Encode(inBuffer, 0, inBuffer.Length, target, header, target.Length - header, lz4Level);
		if (written < 0)
			return 0;
		if (includeSize)
			Buffer.BlockCopy(BitConverter.GetBytes(inBuffer.Length), 0, target, 0, 4);
		outBuffer = new byte[header + written];
		Buffer.BlockCopy(target, 0, outBuffer, 0, outBuffer.Length);
		return outBuffer.Length;
	}

	// Decompresses inBuffer. With useSizeHeader the original length is read from its first four bytes,
	// otherwise outputSize gives it. Returns null when the data is not valid.
	public static byte[] decompressBuffer(byte[] inBuffer, bool useSizeHeader, int outputSize)
	{
		int header = 0;
		if (useSizeHeader)
		{
			outputSize = BitConverter.ToInt32(inBuffer, 0);
			header = 4;
		}
		byte[] output = new byte[outputSize];
		int decoded = LZ4Codec.Decode(inBuffer, header, inBuffer.Length - header, output, 0, outputSize);
		if (decoded != outputSize)
			return null;
		return output;
	}
}
