using System;
using UnityEngine;

/// <summary>
/// Shared constants for world layout, block geometry and render limits; changing chunk or region
/// values alters the saved level format.
/// </summary>
public static class LevelPrefs
{
    public const string versionString = "0.14.1";
    /// <summary>Changes whenever the format of the levels changes (block positions), so the game can tell whether you're using the wrong version</summary>
    public const int version = 6;
    /// <summary>
    /// chunkShift must stay log2 of chunkSize, since shifting by it stands in for dividing by the
    /// size.
    /// </summary>
    public const int chunkSize = 32, chunkShift = 5;//32 = 1 << 5
    /// <summary>
    /// With chunkSize 32 this is 32*32*16 = 16384 bytes.
    /// </summary>
    public const int regionHeader = chunkSize * chunkSize * 16;//Number of bytes at the start that declares the chunk byte lengths
    /// <summary>
    /// 1.5 bytes per block: 32*32*3/2 = 1536 bytes per chunk.
    /// </summary>
    public const int chunkBytesSize = chunkSize * chunkSize * 3 / 2;
    /// <summary>
    /// 1536 - 12 = 1524, leaving 12 bytes of the chunk slot for other data.
    /// </summary>
    public const int chunkDataMaxSize = chunkBytesSize - 12;//Max length of compressed chunk data

    public const int blockSizePixels = 64;
    public const float blockSize = 0.5f, halfBlockSize = blockSize / 2, blockAndHalfSize = halfBlockSize * 3;//This way, the outer edge of a max size block is exactly 1.5
    public const float blockSideSize = blockSize / 4;
    public const float blockInternalSideSize = 3f / 64, blockExternalSideSize = blockSize / 4;
    public const float blockSizeWithoutSide = blockSize - blockInternalSideSize;
    public const float blockSizeWithoutBothSides = blockSizeWithoutSide - blockInternalSideSize;
    public const float blockSizeWithSide = blockSize + blockExternalSideSize;
    public const float blockSizeWithInternalSide = blockSize + blockInternalSideSize;

    public const float diagonalSize = blockSizeWithSide, diagonalDiff = diagonalSize - blockSize;


    public const float occlusionExternal = 0.28125f;
    public const float occlusionSizeWithExternal = occlusionExternal + blockSize;


    public const int xRenderChunks = 9, yRenderChunks = 5;//Number of chunks to render on each layer
    public const int xEntitiesMaxDistance = 64, yEntitiesMaxDistance = 40;
    public const int xItemsRender = 2, yItemsRender = 2;
    public const int chunkCache = 200, editorChunkCache = 300;

    public const float spreadGrassTime = 2 * 60;

    const string l_save = "/My Games/Rise of Ages/";
    public static string SavePath
    {
        get
        {
            // The path ends in a slash, so callers can append a file name directly.
            var s = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + l_save;
            // Creating the folder on every read means callers never have to check it exists; the
            // call does nothing if it already does.
            System.IO.Directory.CreateDirectory(s);
            return s;
        }
    }
}


public struct NearbyBiome
{
    public BiomeID leftBiome, rightBiome;
    public float percentage;

    public NearbyBiome(BiomeID leftBiome, BiomeID rightBiome, float percentage)
    {
        this.leftBiome = leftBiome;
        this.rightBiome = rightBiome;
        this.percentage = percentage;
    }
}
