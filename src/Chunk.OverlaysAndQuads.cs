/*
 * Builds quad geometry for a chunk mesh. Each helper appends four vertices, then four colour or UV
 * entries, then a triangle set to a ChunkRenderer's lists, so every quad must add matching counts
 * in the same order. DrawOverlayBlock builds a block's overlay from a neighbour bitmask in a fixed
 * sequence: edge strips, external corners, internal corners, half edges, notch squares and a
 * centre fill. A ushort of already-drawn pieces carries each step's result into the later ones.
 * GetBorderRenderer finds or creates a pooled border renderer in the shared chunkRenderers
 * dictionary under a lock.
 */
using UnityEngine;

public partial class Chunk : MonoBehaviour
{
	/// <summary>
	/// Draws one full 0.5-unit tile quad tinted by the light level in mapLight[x, y]. Vertices go
	/// bottom-left, bottom-right, top-left, top-right, and the four UVs map the unit square in that
	/// same order. Example: x=3, y=2 gives corners (1.5, 1.0) to (2.0, 1.5).
	/// </summary>
	private void DrawMapLight(int x, int y, ChunkRenderer renderer)
	{
		var xx = x * 0.5f;
		var yy = y * 0.5f;
		AddVertice(renderer, new Vector3(xx, yy));
		AddVertice(renderer, new Vector3(xx + 0.5f, yy));
		AddVertice(renderer, new Vector3(xx, yy + 0.5f));
		AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.5f));
		// Because || binds tighter than ?:, the whole disjunction is the condition: region.map's
		// colour is used in the menu scene or whenever a map exists, and the chunk's own
		// GetLightColor otherwise.
		AddColors(renderer, SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu || region.map != null ? region.map.GetLightColor(mapLight[x, y]) : GetLightColor(mapLight[x, y]));
		// The z and w components are zero here, unlike AddUVs, so no block texture index or slide
		// speed goes with these vertices.
		renderer.uvs.Add(new Vector4(0, 0, 0, 0));
		renderer.uvs.Add(new Vector4(1, 0, 0, 0));
		renderer.uvs.Add(new Vector4(0, 1, 0, 0));
		renderer.uvs.Add(new Vector4(1, 1, 0, 0));
		AddTriangles(renderer);
	}

	/// <summary>
	/// Draws a 0.75-unit quad centred on the tile, overhanging each side by 0.125, textured with
	/// the block's first border tile. Its tint comes from region.map at the same light level.
	/// Intensity is fixed at 1.
	/// </summary>
	private void DrawMapLightMark(int x, int y, ChunkRenderer renderer, Block block)
	{
		var xx = x * 0.5f;
		var yy = y * 0.5f;
		var uv = block.border.tNSWE[0];
		AddVertice(renderer, new Vector3(xx - 0.125f, yy - 0.125f));
		AddVertice(renderer, new Vector3(xx + 0.625f, yy - 0.125f));
		AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.625f));
		AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.625f));
		AddColors(renderer, region.map.GetLightColor(mapLight[x, y]));
		AddUVs(renderer, uv, block, 1f);
		AddTriangles(renderer);
	}

	/// <summary>
	/// drawnSides records every piece drawn so later steps can avoid overlapping it. Bits 0-3 are the N,
	/// S, W and E edges, 4-7 the forbidden corners NW, NE, SW and SE, 8-11 the internal corners NW,
	/// NE, SW and SE, 12-13 the half N and S edges, and 14-15 the half W and E edges. Steps must
	/// run in this order because each step reads bits set by the earlier ones.
	/// </summary>
	private void DrawOverlayBlock(int x, int y, ChunkRenderer renderer, Block block, byte bitmask, float intensity)
	{
		// Grid cells are 0.5 units, so cell (4, 6) starts at (2.0, 3.0) before AddVertice adds the
		// chunk position.
		var xx = x * 0.5f;
		var yy = y * 0.5f;
		// cx, cy, cxSize and cySize hold the centre fill rectangle. It starts as the whole tile
		// and is moved or shrunk at the end, depending on which pieces were drawn.
		float cx = xx;
		float cy = yy;
		float cxSize = 0.5f;
		float cySize = 0.5f;
		ushort drawnSides = 0;
		UV uv = default;

		// The north strip spans the full width from y+0.453125 to y+0.625. It covers the top
		// 0.046875 of the tile and overhangs it by 0.125, and the other three strips mirror this.
		if (Bitmask.CheckN(bitmask))
		{
			drawnSides |= 1<<0;
			uv = block.mask.tN[0];
			AddVertice(renderer, new Vector3(xx, yy + 0.453125f));
			AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.453125f));
			AddVertice(renderer, new Vector3(xx, yy + 0.625f));
			AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.625f));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		// The south strip runs from y-0.125 to y+0.046875, so it is the north strip reflected
		// about the tile's horizontal middle.
		if (Bitmask.CheckS(bitmask))
		{
			drawnSides |= 1<<1;
			uv = block.mask.tS[0];
			AddVertice(renderer, new Vector3(xx, yy - 0.125f));
			AddVertice(renderer, new Vector3(xx + 0.5f, yy - 0.125f));
			AddVertice(renderer, new Vector3(xx, yy + 0.046875f));
			AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.046875f));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		// The west strip runs from x-0.125 to x+0.046875 over the full tile height.
		if (Bitmask.CheckW(bitmask))
		{
			drawnSides |= 1<<2;
			uv = block.mask.tW[0];
			AddVertice(renderer, new Vector3(xx - 0.125f, yy));
			AddVertice(renderer, new Vector3(xx + 0.046875f, yy));
			AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.5f));
			AddVertice(renderer, new Vector3(xx + 0.046875f, yy + 0.5f));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		if (Bitmask.CheckE(bitmask))
		{
			drawnSides |= 1<<3;
			uv = block.mask.tE[0];
			AddVertice(renderer, new Vector3(xx + 0.453125f, yy));
			AddVertice(renderer, new Vector3(xx + 0.625f, yy));
			AddVertice(renderer, new Vector3(xx + 0.453125f, yy + 0.5f));
			AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.5f));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		// Forbidden corners are checked only when the side bits in drawnSides pass CheckNotNormalSides.
		if (BitmaskSides.CheckNotNormalSides(drawnSides))
		{
			// Each external corner is a 0.375 square. It covers one tile quarter plus the 0.125
			// overhang on its two outer sides; for NW that is x-0.125..x+0.25 by y+0.25..y+0.625.
			if (Bitmask.CheckForbiddenNW(bitmask))
			{
				drawnSides |= 1<<4;
				uv = block.mask.ceNW[0];
				AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.625f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.625f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}

			if (Bitmask.CheckForbiddenNE(bitmask))
			{
				drawnSides |= 1<<5;
				uv = block.mask.ceNE[0];
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.625f));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.625f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}

			if (Bitmask.CheckForbiddenSW(bitmask))
			{
				drawnSides |= 1<<6;
				uv = block.mask.ceSW[0];
				AddVertice(renderer, new Vector3(xx - 0.125f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.25f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}

			if (Bitmask.CheckForbiddenSE(bitmask))
			{
				drawnSides |= 1<<7;
				uv = block.mask.ceSE[0];
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.25f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}
		}

		// Internal corners NW (bit 8) and SE (bit 11) are tried only when the SW external corner
		// (bit 6) was not drawn. The checks read drawnSides, so this block must follow the corner
		// block above.
		if ((drawnSides & 1<<6) != 1<<6)
		{
			if (Bitmask.CheckInternalCornerNW(bitmask))
			{
				drawnSides |= 1<<8;
				uv = block.mask.ciNW[0];
				// This piece is a 0.296875 square at the tile's lower-left. It reaches 0.25 left
				// of the tile and 0.046875 below it.
				AddVertice(renderer, new Vector3(xx - 0.25f, yy - 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.046875f, yy - 0.046875f));
				AddVertice(renderer, new Vector3(xx - 0.25f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.046875f, yy + 0.25f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}

			if (Bitmask.CheckInternalCornerSE(bitmask))
			{
				drawnSides |= 1<<11;
				uv = block.mask.ciSE[0];
				AddVertice(renderer, new Vector3(xx - 0.046875f, yy - 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.25f));
				AddVertice(renderer, new Vector3(xx - 0.046875f, yy + 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.046875f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}
		}

		// Internal corners NE (bit 9) and SW (bit 10) are likewise skipped when the SE external
		// corner (bit 7) was drawn.
		if ((drawnSides & 1<<7) != 1<<7)
		{
			if (Bitmask.CheckInternalCornerNE(bitmask))
			{
				drawnSides |= 1<<9;
				uv = block.mask.ciNE[0];
				AddVertice(renderer, new Vector3(xx + 0.453125f, yy - 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.75f, yy - 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.453125f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.75f, yy + 0.25f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}

			if (Bitmask.CheckInternalCornerSW(bitmask))
			{
				drawnSides |= 1<<10;
				uv = block.mask.ciSW[0];
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.546875f, yy - 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.546875f, yy + 0.046875f));
				AddUVs(renderer, uv, block, intensity);
				AddTriangles(renderer);
			}
		}

		// Half edges on the north side are considered only when the full north strip (bit 0) was
		// not drawn.
		if ((drawnSides & 1<<0) != 1<<0)
		{
			// The upper half of the west strip needs three things: no NW external corner, and
			// bitmask bits 2 and 4 both clear. It is then drawn only if the SW external corner or
			// the NW internal corner was drawn.
			if ((drawnSides & 1<<4) != 1<<4 && (bitmask & 1<<2) != 1<<2 && (bitmask & 1<<4) != 1<<4)
			{
				//if north Forbidden Corner not present on NW or SW
				if ((drawnSides & 1<<6) == 1<<6 || (drawnSides & 1<<8) == 1<<8)
				{
					drawnSides |= 1<<14;
					uv = block.mask.tW[0];
					AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.25f));
					AddVertice(renderer, new Vector3(xx + 0.046875f, yy + 0.25f));
					AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.5f));
					AddVertice(renderer, new Vector3(xx + 0.046875f, yy + 0.5f));
					// centers is the midpoint of the V range. With y1=0.2 and y3=0.4 it is 0.3, so
					// the bottom vertices sample mid-texture and the quad at y+0.25..y+0.5 shows
					// only the texture's y3 half.
					float centers = uv.y1 + ((uv.y3 - uv.y1) / 2f);
					AddSingleUV(renderer, new Vector4(uv.x1, centers, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x2, centers, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddTriangles(renderer);
				}
			}
			
			// The east mirror of the step above gates on the NE external corner and bitmask bits 3
			// and 5. It needs the SE external corner or the NE internal corner to have been drawn,
			// and it sets bit 15.
			if ((drawnSides & 1<<5) != 1<<5 && (bitmask & 1<<3) != 1<<3 && (bitmask & 1<<5) != 1<<5)
			{
				//if north Forbidden Corner not present on NE or SE
				if ((drawnSides & 1<<7) == 1<<7 || (drawnSides & 1<<9) == 1<<9)
				{
					drawnSides |= 1<<15;
					uv = block.mask.tE[0];
					AddVertice(renderer, new Vector3(xx + 0.453125f, yy + 0.25f));
					AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.25f));
					AddVertice(renderer, new Vector3(xx + 0.453125f, yy + 0.5f));
					AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.5f));
					float centers = uv.y1 + ((uv.y3 - uv.y1) / 2f);
					AddSingleUV(renderer, new Vector4(uv.x1, centers, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x2, centers, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddSingleUV(renderer, new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
					AddTriangles(renderer);
				}
			}
			
			// The left half of the north strip (x..x+0.25) is skipped when the NW external corner
			// already covers that quarter.
			if ((drawnSides & 1<<4) != 1<<4 && Bitmask.CheckLeftHalfN(bitmask))
			{
				//if north Forbidden Corner not present on left 
				drawnSides |= 1<<12;
				uv = block.mask.tN[0];
				AddVertice(renderer, new Vector3(xx, yy + 0.453125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.453125f));
				AddVertice(renderer, new Vector3(xx, yy + 0.625f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.625f));
				// centerH is the U midpoint: x1=0.1 and x2=0.3 give 0.2. The right-hand vertices
				// use it, so only the x1 half of the texture is shown.
				float centerH = uv.x2 - ((uv.x2 - uv.x1) / 2f);
				AddSingleUV(renderer, new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
			
			// The right half also sets bit 12, so bit 12 only records that at least one north half
			// was drawn. Here the left-hand vertices use the U midpoint, so only the x2 half is
			// shown.
			if ((drawnSides & 1<<5) != 1<<5 && Bitmask.CheckRightHalfN(bitmask))
			{
				//if north Forbidden Corner not present on right 
				drawnSides |= 1<<12;
				uv = block.mask.tN[0];
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.453125f));
				AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.453125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.625f));
				AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.625f));
				float centerH = uv.x1 + ((uv.x2 - uv.x1) / 2f);
				AddSingleUV(renderer, new Vector4(centerH, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
		}
		
		// South-side half edges run only when the full south strip (bit 1) is absent. They come
		// after the north block, so they also see its bits 12, 14 and 15.
		if ((drawnSides & 1<<1) != 1<<1)
		{
			// The lower half of the west strip needs all of these to be missing: the full west
			// strip, the NW internal corner, the SW external corner and bitmask bit 2. It may OR
			// bit 14 in a second time, which changes nothing.
			if ((drawnSides & 1<<2) != 1<<2 && (drawnSides & 1<<8) != 1<<8 && (drawnSides & 1<<6) != 1<<6 && (bitmask & 1<<2) != 1<<2)
			{
				//if south Forbidden Corner not present on NW,SW nor W bitmask
				drawnSides |= 1<<14;
				uv = block.mask.tW[0];
				AddVertice(renderer, new Vector3(xx - 0.125f, yy));
				AddVertice(renderer, new Vector3(xx + 0.046875f, yy));
				AddVertice(renderer, new Vector3(xx - 0.125f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.046875f, yy + 0.25f));
				// centerV is the V midpoint. The top vertices use it, so the quad at y..y+0.25
				// shows the y1 half of the west texture.
				float centerV = uv.y3 - ((uv.y3 - uv.y1) / 2f);
				AddSingleUV(renderer, new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x3, centerV, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x4, centerV, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
			
			// The east mirror gates on the full east strip, the NE internal corner, the SE
			// external corner and bitmask bit 3.
			if ((drawnSides & 1<<3) != 1<<3 && (drawnSides & 1<<9) != 1<<9 && (drawnSides & 1<<7) != 1<<7 && (bitmask & 1<<3) != 1<<3)
			{
				//if south Forbidden Corner not present on NE,SE nor E bitmask
				drawnSides |= 1<<15;
				uv = block.mask.tE[0];
				AddVertice(renderer, new Vector3(xx + 0.453125f, yy));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy));
				AddVertice(renderer, new Vector3(xx + 0.453125f, yy + 0.25f));
				AddVertice(renderer, new Vector3(xx + 0.625f, yy + 0.25f));
				float centerV = uv.y3 - ((uv.y3 - uv.y1) / 2f);
				AddSingleUV(renderer, new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x3, centerV, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x4, centerV, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
			
			// Both conditions read only drawnSides, so the result depends on every bit set by the
			// steps above. Reordering those steps would change which south halves appear.
			if (BitmaskSides.CheckLeftS(drawnSides) && BitmaskSides.CheckLeftS2(drawnSides))
			{
				//if south Forbidden Corner not present on left
				drawnSides |= 1<<13;
				uv = block.mask.tS[0];
				AddVertice(renderer, new Vector3(xx, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx, yy + 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.046875f));
				float centerH = uv.x2 - ((uv.x2 - uv.x1) / 2f);
				AddSingleUV(renderer, new Vector4(uv.x1, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x3, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
			
			// The right half of the south strip also sets bit 13, so bit 13 only records that some
			// south half was drawn.
			if (BitmaskSides.CheckRightS(drawnSides) && BitmaskSides.CheckRightS2(drawnSides))
			{
				//if south Forbidden Corner not present on right
				drawnSides |= 1<<13;
				uv = block.mask.tS[0];
				AddVertice(renderer, new Vector3(xx + 0.25f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.5f, yy - 0.125f));
				AddVertice(renderer, new Vector3(xx + 0.25f, yy + 0.046875f));
				AddVertice(renderer, new Vector3(xx + 0.5f, yy + 0.046875f));
				float centerH = uv.x1 + ((uv.x2 - uv.x1) / 2f);
				AddSingleUV(renderer, new Vector4(centerH, uv.y1, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x2, uv.y2, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(centerH, uv.y3, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddSingleUV(renderer, new Vector4(uv.x4, uv.y4, block.texIndex, uv.texIndex), block.slideSpeed, intensity);
				AddTriangles(renderer);
			}
		}

		// Everything from here on uses the centre texture tC rather than an indexed edge tile.
		uv = block.mask.tC;

		// When the SW internal corner was drawn without the NE one, two 0.046875 squares are added
		// on a diagonal. The first sits at (x+0.453125, y) and the second at (x+0.5, y-0.046875),
		// just right of and below the tile's lower-right corner.
		if ((drawnSides & 1<<10) == 1<<10 && (drawnSides & 1<<9) != 1<<9)
		{
			float squareX = cx;
			float squareY = cy;
			float squareW;
			float squareH;
			squareX += 0.453125f;
			squareW = 0.046875f;
			squareH = 0.046875f;
			AddVertice(renderer, new Vector3(squareX, squareY));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY));
			AddVertice(renderer, new Vector3(squareX, squareY + squareH));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY + squareH));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
			squareX += 0.046875f;
			squareY -= 0.046875f;
			AddVertice(renderer, new Vector3(squareX, squareY));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY));
			AddVertice(renderer, new Vector3(squareX, squareY + squareH));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY + squareH));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		// When the SE internal corner was drawn without the NW one, the squares sit at (x, y) and
		// (x-0.046875, y-0.046875), stepping down-left from the tile's lower-left corner.
		if ((drawnSides & 1<<11) == 1<<11 && (drawnSides & 1<<8) != 1<<8)
		{
			float squareX = cx;
			float squareY = cy;
			float squareW;
			float squareH;
			squareW = 0.046875f;
			squareH = 0.046875f;
			AddVertice(renderer, new Vector3(squareX, squareY));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY));
			AddVertice(renderer, new Vector3(squareX, squareY + squareH));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY + squareH));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
			squareX -= 0.046875f;
			squareY -= 0.046875f;
			AddVertice(renderer, new Vector3(squareX, squareY));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY));
			AddVertice(renderer, new Vector3(squareX, squareY + squareH));
			AddVertice(renderer, new Vector3(squareX + squareW, squareY + squareH));
			AddUVs(renderer, uv, block, intensity);
			AddTriangles(renderer);
		}

		// For this case, the tile is inset by 0.046875 on each side whose bitmask bit 0 to 3 is
		// clear. Example: bits 0 and 2 clear, 1 and 3 set gives cx=x+0.046875, cy=y and a 0.453125
		// by 0.453125 fill.
		if (BitmaskSides.CheckNotExternalCorners(drawnSides))
		{
			if ((bitmask & 1<<0) != 1<<0)
			{
				cySize -= 0.046875f;
			}

			if ((bitmask & 1<<1) != 1<<1)
			{
				cy += 0.046875f;
				cySize -= 0.046875f;
			}

			if ((bitmask & 1<<2) != 1<<2)
			{
				cx += 0.046875f;
				cxSize -= 0.046875f;
			}

			if ((bitmask & 1<<3) != 1<<3)
			{
				cxSize -= 0.046875f;
			}

			AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
		}
		else if (!BitmaskSides.CheckAllExternalCorners(drawnSides))
		{
			// With three corners drawn, only the free quarter is filled, as a 0.203125 square
			// (0.25 minus the 0.046875 margin). With NW free, that square is at (x+0.046875,
			// y+0.25).
			if ((drawnSides & 224) == 224)
			{
				cx += 0.046875f;
				cy += 0.25f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 208) == 208)
			{
				cx += 0.25f;
				cy += 0.25f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 176) == 176)
			{
				cx += 0.046875f;
				cy += 0.046875f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 112) == 112)
			{
				cx += 0.25f;
				cy += 0.046875f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 48) == 48)
			{
				cx += 0.046875f;
				cxSize = 0.40625f;
				cySize = 0.25f;
				if ((bitmask & 1<<1) != 1<<1)
				{
					cy += 0.046875f;
					cySize -= 0.046875f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 192) == 192)
			{
				cx += 0.046875f;
				cy += 0.25f;
				cxSize = 0.40625f;
				cySize = 0.25f;
				if ((bitmask & 1<<0) != 1<<0)
				{
					cySize -= 0.046875f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 80) == 80)
			{
				cx += 0.25f;
				cy += 0.046875f;
				cxSize = 0.25f;
				cySize = 0.40625f;
				if ((bitmask & 1<<3) != 1<<3)
				{
					cxSize -= 0.046875f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 160) == 160)
			{
				cy += 0.046875f;
				cxSize = 0.25f;
				cySize = 0.40625f;
				if ((bitmask & 1<<2) != 1<<2)
				{
					cx += 0.046875f;
					cxSize -= 0.046875f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 144) == 144)
			{
				cx += 0.046875f;
				cy += 0.046875f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
				cx += cxSize;
				cy += cySize;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 96) == 96)
			{
				cx += 0.046875f;
				cy += 0.25f;
				cxSize = 0.203125f;
				cySize = 0.203125f;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
				cx += cxSize;
				cy -= cySize;
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 1<<4) == 1<<4)
			{
				bool NE = (bitmask & 1<<3) == 1<<3;
				bool NW = (bitmask & 1<<1) == 1<<1;

				cx += 0.046875f;
				cxSize = 0.203125f;
				if (NW)
				{
					cySize = 0.25f;
				}
				else
				{
					cy += 0.046875f;
					cySize = 0.203125f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);

				//small corners
				cx += 0.203125f;
				if (NE)
				{
					cxSize = 0.25f;
				}
				else
				{
					cxSize = 0.203125f;
				}
				if (NW)
				{
					cySize = 0.453125f;
				}
				else
				{
					cySize = 0.40625f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 1<<5) == 1<<5)
			{
				// These local names read bitmask bits 2 and 1. The first rectangle is the left
				// column. The second always ends at x+0.25 with width 0.203125, because both
				// branches add up to the same position: x+0.25 with 0.25-0.046875, or
				// x+0.046875+0.203125.
				bool NW = (bitmask & 1<<2) == 1<<2;
				bool NE = (bitmask & 1<<1) == 1<<1;

				if (NW)
				{
					cxSize = 0.25f;
				}
				else
				{
					cx += 0.046875f;
					cxSize = 0.203125f;
				}
				if (NE)
				{
					cySize = 0.453125f;
				}
				else
				{
					cy += 0.046875f;
					cySize = 0.40625f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);

				//small corners
				if (NW)
				{
					cx += 0.25f;
					cxSize -= 0.046875f;
				}
				else
				{
					cx += 0.203125f;
				}
				if (NE)
				{
					cySize = 0.25f;
				}
				else
				{
					cySize = 0.203125f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 1<<7) == 1<<7)
			{
				// SE reads bitmask bit 2 and NE reads bit 0. The first column starts at
				// y+0.046875, and the second rectangle moves to x+0.25, y+0.25 with height 0.25 or
				// 0.203125.
				bool SE = (bitmask & 1<<2) == 1<<2;
				bool NE = (bitmask & 1<<0) == 1<<0;

				if (SE)
				{
					cxSize = 0.25f;
				}
				else
				{
					cx += 0.046875f;
					cxSize = 0.203125f;
				}
				cy += 0.046875f;
				if (NE)
				{
					cySize = 0.453125f;
				}
				else
				{
					cySize = 0.40625f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);

				//small corners
				if (SE)
				{
					cx += 0.25f;
					cxSize -= 0.046875f;
				}
				else
				{
					cx += 0.203125f;
				}
				cy += 0.203125f;
				if (NE)
				{
					cySize = 0.25f;
				}
				else
				{
					cySize = 0.203125f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
			else if ((drawnSides & 1<<6) == 1<<6)
			{
				// SW reads bitmask bit 0 and SE reads bit 3. The first rectangle is at
				// (x+0.046875, y+0.25). The second drops to y+0.046875 at x+0.25 with height
				// 0.453125 or 0.40625.
				bool SW = (bitmask & 1<<0) == 1<<0;
				bool SE = (bitmask & 1<<3) == 1<<3;

				cx += 0.046875f;
				cy += 0.25f;
				cxSize = 0.203125f;
				if (SW)
				{
					cySize = 0.25f;
				}
				else
				{
					cySize = 0.203125f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);

				//small corners
				cx += 0.203125f;
				if (SE)
				{
					cxSize = 0.25f;
				}
				else
				{
					cxSize = 0.203125f;
				}
				cy -= 0.203125f;
				if (SW)
				{
					cySize = 0.453125f;
				}
				else
				{
					cySize = 0.40625f;
				}
				AddCenter(renderer, uv, block, cx, cy, cxSize, cySize, intensity);
			}
		}
	}

	/// <summary>
	/// Emits one axis-aligned quad from corner (cx, cy) with the given size. It maps the whole uv
	/// rectangle onto it in the same four-vertex order as every other quad.
	/// </summary>
	private void AddCenter(ChunkRenderer renderer, UV uv, Block block, float cx, float cy, float cxSize, float cySize, float intensity)
	{
		AddVertice(renderer, new Vector3(cx, cy));
		AddVertice(renderer, new Vector3(cx + cxSize, cy));
		AddVertice(renderer, new Vector3(cx, cy + cySize));
		AddVertice(renderer, new Vector3(cx + cxSize, cy + cySize));
		AddUVs(renderer, uv, block, intensity);
		AddTriangles(renderer);
	}

	/// <summary>
	/// Fills borderRenderer only while it is null, so a caller can pass the same reference for many
	/// blocks and pay for the lookup once. The key is block.id plus 262144 (front) or 327680
	/// (back), plus 131072 for buildings. Example: id 5, back, building gives 458757. The four base
	/// offsets are 65536 apart, so ids below 65536 never share a key across the flag combinations.
	/// </summary>
	private void GetBorderRenderer(Block block, ref ChunkRenderer borderRenderer, bool isBuilding, bool isBack)
	{
		if (borderRenderer == null)
		{
			var idInRenderers = block.id + (isBack ? 327680 : 262144);
			if (isBuilding)
			{
				idInRenderers += 131072;
			}

			lock (chunkRenderers)
			{
			if (!chunkRenderers.TryGetValue(idInRenderers, out borderRenderer))
			{
				// Block id 2801 always goes to the AirBlock layer, whatever the back or building
				// flags are. Every branch orders within its layer by orderId*3+1.
				if (block.id == 2801)
				{
					borderRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.AirBlock, block.orderId * 3 + 1, region.TerrainLayer, ChunkId);
				}
				else if (isBuilding)
				{
					borderRenderer = RendererPool.Instance.GetRenderer(isBack ? ChunkRenderer.SortingLayer.BuildingBackgroundBorder : ChunkRenderer.SortingLayer.BuildingBorder, block.orderId * 3 + 1, region.TerrainLayer, ChunkId);
				}
				else if (block.platform)
				{
					// Front platforms use region.DownPassthroughLayer, while back platforms stay
					// on TerrainLayer with the background border layer.
					borderRenderer = RendererPool.Instance.GetRenderer(isBack ? ChunkRenderer.SortingLayer.TerrainBackgroundBorder : ChunkRenderer.SortingLayer.Platform, block.orderId * 3 + 1, isBack ? region.TerrainLayer : region.DownPassthroughLayer, ChunkId);
				}
				else
				{
					borderRenderer = RendererPool.Instance.GetRenderer(isBack ? ChunkRenderer.SortingLayer.TerrainBackgroundBorder : ChunkRenderer.SortingLayer.TerrainBorder, block.orderId * 3 + 1, region.TerrainLayer, ChunkId);
				}
				// The TryGetValue above and this insert run under the same lock, so concurrent
				// callers for the same key share one renderer.
				lock (chunkRenderers)
				{
					chunkRenderers.Add(idInRenderers, borderRenderer);
				}
			}
			}
		}
	}

	/// <summary>
	/// Adds the chunk transform's position, so stored vertices are in world space rather than
	/// chunk-local.
	/// </summary>
	private void AddVertice(ChunkRenderer renderer, Vector3 pos)
	{
		renderer.vertices.Add(transform.position + pos);
	}

	/// <summary>
	/// Writes plain UVs with z zero and the tile's texIndex in w, and a second UV channel carrying
	/// coverage.windScale. The first two vertices get windScale in y and the last two get it in x.
	/// Only windScale is read from the coverage.
	/// </summary>
	private void AddCoverageUVs(ChunkRenderer renderer, UV uv, Coverage coverage)
	{
		renderer.uvs.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
		renderer.uvs.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
		renderer.uvs.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
		renderer.uvs.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));
		renderer.uvs2.Add(new Vector4(0, coverage.windScale, 0, 0));
		renderer.uvs2.Add(new Vector4(0, coverage.windScale, 0, 0));
		renderer.uvs2.Add(new Vector4(coverage.windScale, 0, 0, 0));
		renderer.uvs2.Add(new Vector4(coverage.windScale, 0, 0, 0));
	}
}
