/*
 * Serializable settings for placing map regions: x and y bounds, surface or underground type,
 * horizontal pivot, optional forced height, biome restriction, candidate map names, a chance and a
 * quantity range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RegionMap
{
	public enum Pivot
	{
		Left,
		Right,
		Center
	}

	public enum MapType
	{
		Surface,
		Underground
	}

	public int minX;

	public int maxX;

	public MapType type;

	public int minY;

	public int maxY;

	public Pivot pivotX;

	public bool ignoreIntersection;

	public bool forceHeight;

	public int height;

	public BiomeID biomeRestriction;

	public List<string> mapNames = new List<string>();

	public float chance = 1f;

	public int minQtd = 1;

	public int maxQtd = 1;
}
