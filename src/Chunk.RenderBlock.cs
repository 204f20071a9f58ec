/*
 * Builds the mesh pieces for one cell of the chunk, on the front or back layer, by adding quads to
 * pooled ChunkRenderer objects. RenderBlock reads the cell's block, coverage, ore, light and flag
 * arrays. It asks region for neighbour bitmasks and neighbour ids, then picks texture variants
 * from the item's mask and border sets. Renderers are looked up in the shared chunkRenderers
 * dictionary by an integer key and made through RendererPool on first use, so later cells with the
 * same key write into the same mesh. Work runs in a fixed order: region-scene overlays and map
 * light, an early exit for blocks with nothing to draw, the block body with its borders and
 * coverage, then occlusion shadows and ore.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class Chunk : MonoBehaviour
{

	#region RenderingMethods
	/// <summary>
	/// Draws cell (x, y) of this chunk. isBack selects backBlocks and the back bitmasks; otherwise
	/// blocks and the front bitmasks are used. Overlays, map light, coverage and ore are drawn only
	/// on the front pass. Every quad in this method lists its corners as bottom-left, bottom-right,
	/// top-left, top-right, and the hand-built UV lists below follow that same order.
	/// </summary>
	private void RenderBlock(int x, int y, bool isBack)
	{
		// A cell spans 0.5 world units, so cell (3, 5) has its lower-left corner at (1.5, 2.5).
		// Every quad below is placed relative to this corner. Offsets such as 0.125, 0.25 or
		// 0.046875 are therefore fractions of that 0.5 span; 0.125 is a quarter cell of overhang.
		float drawX = x * 0.5f;
		float drawY = y * 0.5f;

		// uv is scratch space shared by every piece drawn below. Each piece assigns it just before
		// adding its vertices, so a value never carries over between pieces on purpose.
		UV uv = new UV();
		// The block id comes from backBlocks or blocks, depending on the layer. GetItem may give
		// null for an empty or unknown id; the intensity lookup below and the early return before
		// the block body both handle that case.
		Block item = ItemDatabase.Instance.GetItem<Block>((isBack) ? backBlocks[x, y] : blocks[x, y]);
		// equalBits and anyBits are neighbour bitmasks that region builds for the chosen layer.
		// Throughout the method, `bits != (bits | flag)` means the flag bit is clear and `bits ==
		// (bits | flag)` means it is set. Those two idioms decide which sides, corners and borders
		// get drawn.
		byte equalBits = (isBack) ? region.GetBackEqualBitmask(this, x, y) : region.GetFrontEqualBitmask(this, x, y);
		byte anyBits = (isBack) ? region.GetBackAnyBitmask(this, x, y) : region.GetFrontAnyBitmask(this, x, y);
		// targetRenderer is filled only for RenderType.Normal blocks. borderRenderer is filled on
		// demand by GetBorderRenderer and is later reused for ore. diagonalComplementRenderer
		// carries the coverage pieces, and occlusionRenderer carries the shadows. All four start
		// null for each call.
		ChunkRenderer targetRenderer = null;
		ChunkRenderer borderRenderer = null;
		ChunkRenderer diagonalComplementRenderer = null;
		ChunkRenderer occlusionRenderer = null;
		// The coverage value of this cell is cast to CoverageID. Coverage pieces are drawn on top
		// of the block only on the front pass, and only when this id is not None.
		CoverageID currentCoverageID = (CoverageID)coverages[x, y];
		// The seed is derived from region's planet position for this cell and passed to every
		// Random_ variant picker below. The picked texture variant therefore depends on that
		// position and not on how many times the cell is redrawn.
		int seed = Utils.GetSeed(region.GetPlanetPosition(this, x, y));

		// Shading stays 1 when the item is null. Otherwise it is one of four intensity fields
		// chosen by layer and building flag. For example, a back cell inside a building uses
		// backBuildingIntensity, while a front cell outside one uses frontIntensity. Only the
		// block body and its borders use this value; overlays pass 1f and shadows take none.
		float shading = 1f;

		if (item != null)
		{
			if (isBack)
			{
				if (GetBuilding(x, y))
					shading = item.backBuildingIntensity;
				else
					shading = item.backIntensity;
			}
			else
			{
				if (GetBuilding(x, y))
					shading = item.frontBuildingIntensity;
				else
					shading = item.frontIntensity;
			}
		}

		#region SceneIndependent

		#region BlockTypes

		//Block Blocked
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !isBack && GetBlocked(x, y))
		{
			// Blocked-flag overlay, drawn in the Region scene on the front pass only. A renderer
			// under the fixed key 500000 on region.OverlayLayer, with sorting order 10, is created
			// the first time and reused after that. The Add is made under a lock on
			// chunkRenderers. This runs before the early return, so the flag shows even on empty
			// cells.
			if (!chunkRenderers.TryGetValue(500000, out ChunkRenderer renderer))
			{
				renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Blocked, 10, region.OverlayLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(500000, renderer);
				}
			}

			// The overlay uses the item with id 2901. Region's blocked bitmask for this cell
			// selects the overlay's shape inside DrawOverlayBlock, which draws at full shading 1.
			Block blockedItem = ItemDatabase.Instance.GetItem<Block>(2901);
			byte blockedBits = region.GetBlockedBitmask(this, x, y);

			DrawOverlayBlock(x, y, renderer, blockedItem, blockedBits, 1f);
		}

		//Block MusicMark
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !isBack && GetMusicMark(x, y))
		{
			// Music-mark overlay, built the same way as the blocked one. Each overlay kind has its
			// own fixed key and sorting order, so it stays a separate mesh: 500000/10, 500010/11,
			// 500040/12, 500050/13 and 500060/14.
			if (!chunkRenderers.TryGetValue(500040, out ChunkRenderer renderer))
			{
				renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.MusicMark, 12, region.OverlayLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(500040, renderer);
				}
			}

			// The overlay uses item 2908, with the shape chosen by region's music-mark bitmask.
			Block musicMarkItem = ItemDatabase.Instance.GetItem<Block>(2908);
			byte musicMarkBits = region.GetMusicMarkBitmask(this, x, y);

			DrawOverlayBlock(x, y, renderer, musicMarkItem, musicMarkBits, 1f);
		}

		//Block ShowName
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !isBack && GetShowName(x, y))
		{
			// Show-name overlay under key 500050, sorting order 13, on the overlay layer.
			if (!chunkRenderers.TryGetValue(500050, out ChunkRenderer renderer))
			{
				renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.ShowName, 13, region.OverlayLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(500050, renderer);
				}
			}

			// The overlay uses item 2909, with the shape chosen by region's show-name bitmask.
			Block showNameItem = ItemDatabase.Instance.GetItem<Block>(2909);
			byte showNameBits = region.GetShowNameBitmask(this, x, y);

			DrawOverlayBlock(x, y, renderer, showNameItem, showNameBits, 1f);
		}

		//Block NotSpawn
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !isBack && GetNotSpawn(x, y))
		{
			// Not-spawn overlay under key 500060, sorting order 14, on the overlay layer.
			if (!chunkRenderers.TryGetValue(500060, out ChunkRenderer renderer))
			{
				renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.NotSpawn, 14, region.OverlayLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(500060, renderer);
				}
			}

			// The overlay uses item 2910, with the shape chosen by region's not-spawn bitmask.
			Block notSpawnItem = ItemDatabase.Instance.GetItem<Block>(2910);
			byte notSpawnBits = region.GetNotSpawnBitmask(this, x, y);

			DrawOverlayBlock(x, y, renderer, notSpawnItem, notSpawnBits, 1f);
		}

		//Block BuildingBlock
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !isBack && GetBuilding(x, y))
		{
			// Building overlay under key 500010, sorting order 11. The same GetBuilding flag also
			// changes shading, the body renderer key, the sorting layer and the shadow renderer
			// further down.
			if (!chunkRenderers.TryGetValue(500010, out ChunkRenderer renderer))
			{
				renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.BuildingMark, 11, region.OverlayLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(500010, renderer);
				}
			}

			// The building mark uses item 2902. Its bitmask comes from region's building bitmask,
			// which the occlusion pass reads again later.
			Block buildingItem = ItemDatabase.Instance.GetItem<Block>(2902);

			//Get the bitmask
			byte buildingBits = region.GetBuildingBitmask(this, x, y);

			DrawOverlayBlock(x, y, renderer, buildingItem, buildingBits, 1f);
		}

		#region LightUI
		
		// Map light is handled on every front pass whose light value is above zero, in any scene
		// and not only the Region scene.
		if (mapLight[x, y] > 0 && !isBack)
		{

			// The ambient light quad is drawn only where the block id is zero or below, where it
			// equals 2801, or where the cell is a building. Its renderer sits under key 500020 on
			// region.AmbientLightLayer, sorting order 0.
			if (blocks[x, y] <= 0 || blocks[x, y] == 2801 || GetBuilding(x, y))
			{
				if (!chunkRenderers.TryGetValue(500020, out ChunkRenderer renderer))
				{
					renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.MapLight, 0, region.AmbientLightLayer, ChunkId);
					lock (chunkRenderers)
					{
						chunkRenderers.Add(500020, renderer);
					}
				}

				DrawMapLight(x, y, renderer);
			}

			// The numeric light mark is added only in the Region scene, under key 500030 on the
			// overlay layer.
			if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
			{
				if (!chunkRenderers.TryGetValue(500030, out ChunkRenderer renderer))
				{
					renderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.MapLightMark, 0, region.OverlayLayer, ChunkId);
					lock (chunkRenderers)
					{
						chunkRenderers.Add(500030, renderer);
					}
				}

				// The mark item id is 2902 plus the light value, so a light value of 3 draws item
				// 2905. Because the value is above zero here, the lowest id reached is 2903.
				Block markItem = ItemDatabase.Instance.GetItem<Block>(2902 + mapLight[x, y]);
				DrawMapLightMark(x, y, renderer, markItem);
			}
		}

		#endregion

		#endregion

		#endregion

		// Early return when there is no item, or when a Normal block has no mask and is not a
		// platform. Returning here also skips the occlusion and ore passes. Cells that stop here
		// therefore get only the overlays and map light above.
		if (item == null || (item.mask == null && item.renderType == Block.RenderType.Normal && !item.platform))
		{
			return;
		}

		// In the Region scene, item 2802 draws nothing past this point: no body, border, coverage,
		// shadow or ore.
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && item.id == 2802)
			return;

		#region RenderingLayerManagement

		// Renderer key layout: the item id, plus 65536 on the back layer, plus 131072 inside a
		// building. For example, id 40 on the back layer inside a building gives 40 + 65536 +
		// 131072 = 196648, while the same id on the front outside a building gives 40. This
		// dictionary also holds the fixed overlay keys and the coverage and ore ids cast to int.
		int key = (isBack) ? item.id + 65536 : item.id;

		if (GetBuilding(x, y))
			key += 131072;

		// Only RenderType.Normal blocks get a body renderer. When the key is already cached,
		// TryGetValue fills targetRenderer and the creation block is skipped. Other render types
		// leave targetRenderer null and draw through borderRenderer.
		if (item.renderType == Block.RenderType.Normal && !chunkRenderers.TryGetValue(key, out targetRenderer))
		{
			// Back blocks go to BuildingBackground or TerrainBackground on region.TerrainLayer.
			// The sorting order is the item's orderId times 3, so orderId 4 gives order 12.
			if (isBack)
				targetRenderer = RendererPool.Instance.GetRenderer((GetBuilding(x, y)) ? ChunkRenderer.SortingLayer.BuildingBackground : ChunkRenderer.SortingLayer.TerrainBackground, (item.orderId) * 3, region.TerrainLayer, ChunkId);
			else
			{
				if (item.platform)
				{
					// Front platforms use the Platform sorting layer on
					// region.DownPassthroughLayer. Other front blocks use Building or Terrain on
					// region.TerrainLayer, chosen by the building flag.
					targetRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Platform, (item.orderId) * 3, region.DownPassthroughLayer, ChunkId);
				}
				else
				{
					targetRenderer = RendererPool.Instance.GetRenderer((GetBuilding(x, y)) ? ChunkRenderer.SortingLayer.Building : ChunkRenderer.SortingLayer.Terrain, (item.orderId) * 3, region.TerrainLayer, ChunkId);
				}
			}

			// The new renderer is cached under the key, so later cells of the same item, layer and
			// building state append to the same mesh.
			lock (chunkRenderers)
			{
				chunkRenderers.Add(key, targetRenderer);
			}
		}

		#endregion

		#region RenderingLogic

		// OnlyFullBorder draws one border sprite from the border's tNSWE set. It covers a 0.75
		// square that overhangs each edge by 0.125; with drawX 1.5 it spans 1.375 to 2.125
		// horizontally.
		if (item.renderType == Block.RenderType.OnlyFullBorder)
		{
			GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

			uv = item.border.Random_tNSWE(seed);

			AddVertice(borderRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f, 0));
			AddVertice(borderRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f, 0));
			AddVertice(borderRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f, 0));
			AddVertice(borderRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f, 0));

			AddTriangles(borderRenderer);
			AddUVs(borderRenderer, uv, null, shading);
		}
		else if (item.renderType == Block.RenderType.BlockTip)
		{
			// BlockTip picks a single tip sprite from the ids of the four neighbours on the same
			// layer. As the code stands, rightID is read at x - 1 and leftID at x + 1.
			GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

			int northID = (int)region.GetBlock(this, x, y + 1, isBack);
			int southID = (int)region.GetBlock(this, x, y - 1, isBack);
			int rightID = (int)region.GetBlock(this, x - 1, y, isBack);
			int leftID = (int)region.GetBlock(this, x + 1, y, isBack);

			// The tests run in a fixed priority and the first match wins: tipID below, tipID
			// above, tipID2 at x-1, tipID2 at x+1, tipID2 above, tipID2 below, tipID at x-1, tipID
			// at x+1. If nothing matches, the north tip is used. Each tip is a 0.5 square moved by
			// one of the border's four offsets.
			if (item.tipID == southID)
			{
				uv = item.border.Random_tN(seed);

				// The north tip is raised by northOffset. The other branches lower the south tip
				// by southOffset, push the east tip right by eastOffset and push the west tip left
				// by westOffset.
				AddVertice(borderRenderer, new Vector3(drawX, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
			}
			else if (item.tipID == northID)
			{
				uv = item.border.Random_tS(seed);

				AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f - item.border.southOffset, 0));
			}
			else if (item.tipID2 == rightID)
			{
				uv = item.border.Random_tE(seed);

				AddVertice(borderRenderer, new Vector3(drawX + item.border.eastOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + item.border.eastOffset, drawY + 0.5f, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
			}
			else if (item.tipID2 == leftID)
			{
				uv = item.border.Random_tW(seed);

				AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f - item.border.westOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f - item.border.westOffset, drawY + 0.5f, 0));
			}
			else if (item.tipID2 == northID)
			{
				uv = item.border.Random_tN(seed);

				AddVertice(borderRenderer, new Vector3(drawX, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
			}
			else if (item.tipID2 == southID)
			{
				uv = item.border.Random_tS(seed);

				AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f - item.border.southOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f - item.border.southOffset, 0));
			}
			else if (item.tipID == rightID)
			{
				uv = item.border.Random_tE(seed);

				AddVertice(borderRenderer, new Vector3(drawX + item.border.eastOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + item.border.eastOffset, drawY + 0.5f, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
			}
			else if (item.tipID == leftID)
			{
				uv = item.border.Random_tW(seed);

				AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f - item.border.westOffset, drawY, 0));
				AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f - item.border.westOffset, drawY + 0.5f, 0));
			}
			else
			{
				uv = item.border.Random_tN(seed);

				AddVertice(borderRenderer, new Vector3(drawX, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
				AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
			}

			AddTriangles(borderRenderer);
			AddUVs(borderRenderer, uv, null, shading);
		}
		else if (item.platform)
		{
			// A platform needs a border set for its top. Without one, an error is logged and the
			// body is not drawn, though shadows and ore below still run.
			if (item.border != null)
			{
				// These flags come from the diagonal-border checks on the upper neighbours: NW is
				// tested at (x+1, y+1) and NE at (x-1, y+1). Both feed the diagonal and the
				// flat-top choices below.
				bool halfU_NW = region.IsDiagonalBorderNW(this, x + 1, y + 1, item, isBack);
				bool halfU_NE = region.IsDiagonalBorderNE(this, x - 1, y + 1, item, isBack);
				bool diagonalSelected = false;

				// An NW diagonal is tried only when the border has north diagonals and equalBits
				// has S, W and bit 16 clear. It is then taken if bit 64 is set with bit 128 clear,
				// or if halfU_NW holds with E and N clear.
				if (item.border.hasNorthDiagonals)
				{
					if (equalBits != (equalBits | Bitmask.S) && equalBits != (equalBits | Bitmask.W) && equalBits != (equalBits | 16))
						if (equalBits == (equalBits | 64) && equalBits != (equalBits | 128) || (halfU_NW && equalBits != (equalBits | Bitmask.E) && equalBits != (equalBits | Bitmask.N)))
						{
							diagonalSelected = true;
							bool leftCornerNW = false, rightCornerNW = false;
							// Variant choice: bit 64 clear (reachable only through the halfU_NW
							// path) gives dlcNW. Otherwise, E clear without halfU_NW gives drcNW,
							// and everything else gives dNW.
							if (equalBits != (equalBits | 64))
								leftCornerNW = true;
							else if (!halfU_NW && equalBits != (equalBits | Bitmask.E))
								rightCornerNW = true;
							if (leftCornerNW)
								uv = item.border.Random_dlcNW(seed);
							else if (rightCornerNW)
								uv = item.border.Random_drcNW(seed);
							else
								uv = item.border.Random_dNW(seed);
						}
				}

				// The NE diagonal mirrors the NW test with E, bit 32, bit 128 and halfU_NE. It is
				// tried only when no NW diagonal was chosen, so NW wins when both would match.
				if (!diagonalSelected && item.border.hasNorthDiagonals)
				{
					if (equalBits != (equalBits | Bitmask.S) && equalBits != (equalBits | Bitmask.E) && equalBits != (equalBits | 32))
						if (equalBits == (equalBits | 128) && equalBits != (equalBits | 64) || (halfU_NE && equalBits != (equalBits | Bitmask.W) && equalBits != (equalBits | Bitmask.N)))
						{
							diagonalSelected = true;
							bool leftCornerNE = false, rightCornerNE = false;
							// Bit 128 clear (reachable only through halfU_NE) gives drcNE.
							// Otherwise, W clear without halfU_NE gives dlcNE, and everything else
							// gives dNE.
							if (equalBits != (equalBits | 128))
								rightCornerNE = true;
							else if (!halfU_NE && equalBits != (equalBits | Bitmask.W))
								leftCornerNE = true;
							if (leftCornerNE)
								uv = item.border.Random_dlcNE(seed);
							else if (rightCornerNE)
								uv = item.border.Random_drcNE(seed);
							else
								uv = item.border.Random_dNE(seed);
						}
				}

				// Flat-top choice when no diagonal was chosen. W and E both set, or one side set
				// with the matching halfU flag, or both halfU flags, gives tN. Otherwise, W clear
				// gives lcN if E is set or halfU_NW holds; E clear gives rcN if W is set or
				// halfU_NE holds; both clear gives lrcN. Tracing the four W/E combinations shows
				// each lands on one of these branches.
				if (!diagonalSelected)
				{
					if ((equalBits == (equalBits | Bitmask.W) && equalBits == (equalBits | Bitmask.E)) || ((equalBits == (equalBits | Bitmask.W) && equalBits == (equalBits | 32)) && halfU_NW) || ((equalBits == (equalBits | Bitmask.E) && equalBits == (equalBits | 16)) && halfU_NE) || (halfU_NW && halfU_NE))
					{
						uv = item.border.Random_tN(seed);
					}
					else if (equalBits != (equalBits | Bitmask.W) && (equalBits == (equalBits | Bitmask.E) || halfU_NW))
					{
						uv = item.border.Random_lcN(seed);
					}
					else if (equalBits != (equalBits | Bitmask.E) && (equalBits == (equalBits | Bitmask.W) || halfU_NE))
					{
						uv = item.border.Random_rcN(seed);
					}
					else if (equalBits != (equalBits | Bitmask.W) && equalBits != (equalBits | Bitmask.E))
					{
						uv = item.border.Random_lrcN(seed);
					}
				}

				// The platform top is a 0.5-wide quad whose height is the chosen sprite's
				// heightCalculated, lifted by northOffset. It goes on targetRenderer, and AddUVs
				// gets no item, so only shading is applied to the border UVs.
				AddVertice(targetRenderer, new Vector3(drawX, drawY + item.border.northOffset, 0));
				AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + item.border.northOffset, 0));
				AddVertice(targetRenderer, new Vector3(drawX, drawY + uv.heightCalculated + item.border.northOffset, 0));
				AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + uv.heightCalculated + item.border.northOffset, 0));

				AddTriangles(targetRenderer);
				AddUVs(targetRenderer, uv, null, shading);
			}
			else
			{
				Debug.LogError("Platform block without Border reference");
			}
		}
		else if (Bitmask.CheckMiddle(equalBits))
		{
			uv = item.mask.tC;

			AddVertice(targetRenderer, new Vector3(drawX, drawY));
			AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY));
			AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.5f));
			AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f));

			AddUVs(targetRenderer, uv, item, shading);
			AddTriangles(targetRenderer);
		}
		else
		{
			#region ExternalCorners

			// These two flags record which body path drew. Only ExternalCornersRendered suppresses
			// the flat coverage strip at the end. tempCoverage is looked up by the cell's coverage
			// value and is read only behind checks that the coverage is non-zero or non-None.
			bool ExternalCornersRendered = false;
			bool ThreeExternalCornersRendered = false;
			Coverage tempCoverage = ItemDatabase.Instance.GetItem<Coverage>(coverages[x, y]);

			// Three-sided ends are tried in else-if order: NWE, SWE, NSW, NSE. NWE, NSW and NSE
			// need the coverage value to be 0, while SWE does not test it. NWE also needs no world
			// item registered in the cell above, and SWE none in the cell below.
			if (item.mask.hasThreeSideEnds)
			{
				//NWE
				if (coverages[x, y] == 0 && Bitmask.CheckNWE(equalBits, anyBits) && region.GetRegisteredBlock(this, x, y + 1).worldItem == null)
				{
					ThreeExternalCornersRendered = true;

					uv = item.mask.Random_tNWE(seed);

					// The NWE end overhangs the north, west and east edges by 0.125 and sits flush
					// at the bottom. With drawX 1.5 and drawY 2, it spans x 1.375 to 2.125 and y 2
					// to 2.625.
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY));
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f));

					AddUVs(targetRenderer, uv, item, shading);
					AddTriangles(targetRenderer);

					if (item.border != null)
					{
						// For each open side of the three-sided end, a border strip is added. The
						// north strip starts at the cell top plus northOffset and is as tall as
						// the sprite's heightCalculated.
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.N))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tN(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasSides)
						{
							if (equalBits != (equalBits | Bitmask.W))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tW(seed);

								// The west strip is widthCalculated wide and ends westOffset to
								// the left of the cell's left edge, so it sits entirely outside
								// the cell.
								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY + 0.5f, 0));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}

							if (equalBits != (equalBits | Bitmask.E))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tE(seed);

								// The east strip starts at the cell's right edge plus eastOffset
								// and extends widthCalculated further right.
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY + 0.5f, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}
						}
					}
				}
				//SWE
				else if (Bitmask.CheckSWE(equalBits, anyBits) && region.GetRegisteredBlock(this, x, y - 1).worldItem == null)
				{
					ThreeExternalCornersRendered = true;

					uv = item.mask.Random_tSWE(seed);

					// The SWE end overhangs the south, west and east edges by 0.125 and stops at
					// the cell top.
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.5f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.5f));

					AddUVs(targetRenderer, uv, item, shading);
					AddTriangles(targetRenderer);

					if (item.border != null)
					{
						// The south border strip is gated by the border's hasNorth flag here, as
						// it is in every other south strip in this method.
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.S))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tS(seed);

							// The south strip hangs below the cell bottom: it runs from drawY -
							// southOffset down by heightCalculated.
							AddVertice(borderRenderer, new Vector3(drawX, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasSides)
						{
							if (equalBits != (equalBits | Bitmask.W))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tW(seed);

								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY + 0.5f, 0));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}

							if (equalBits != (equalBits | Bitmask.E))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tE(seed);

								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY + 0.5f, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}
						}
					}
				}
				//NSW
				else if (coverages[x, y] == 0 && Bitmask.CheckNSW(equalBits, anyBits))
				{
					ThreeExternalCornersRendered = true;

					uv = item.mask.Random_tNSW(seed);

					// The NSW end overhangs north, south and west and is flush on the east. Only a
					// west side strip is added, along with the north and south strips.
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.625f));

					AddUVs(targetRenderer, uv, item, shading);
					AddTriangles(targetRenderer);

					if (item.border != null)
					{
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.N))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tN(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.S))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tS(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasSides && equalBits != (equalBits | Bitmask.W))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tW(seed);

							AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY, 0));
							AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
							AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY + 0.5f, 0));
							AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}
					}
				}
				//NSE
				else if (coverages[x, y] == 0 && Bitmask.CheckNSE(equalBits, anyBits))
				{
					ThreeExternalCornersRendered = true;

					uv = item.mask.Random_tNSE(seed);

					// The NSE end overhangs north, south and east and is flush on the west. Only
					// an east side strip is added, along with the north and south strips.
					AddVertice(targetRenderer, new Vector3(drawX, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.625f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f));

					AddUVs(targetRenderer, uv, item, shading);
					AddTriangles(targetRenderer);

					if (item.border != null)
					{
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.N))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tN(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.S))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tS(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - uv.heightCalculated - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasSides && equalBits != (equalBits | Bitmask.E))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tE(seed);

							AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY + 0.5f, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}
					}
				}
			}

			#endregion

			// Diagonal corners are tried only when no three-sided end was drawn. They also need a
			// mask with diagonals or connected diagonals, no ore in the cell, and either coverage
			// 0 or a coverage border with north diagonals. The || stops before tempCoverage.border
			// is read when the coverage is 0.
			if (!ThreeExternalCornersRendered)
			{
				if (item.mask.hasDiagonals || item.mask.hasConnectedDiagonals)
				{
					if (ores[x, y] == 0)
						if (coverages[x, y] == 0 || tempCoverage.border.hasNorthDiagonals)
						{
							// The four Forbidden tests on anyBits form one else-if chain, so at
							// most one diagonal is drawn. If a Forbidden test passes but the later
							// hasDiagonals, CheckDiagonal or world-item check fails, no other
							// corner is tried and ExternalCornersRendered stays false.
							if (Bitmask.CheckForbiddenNW(anyBits))
							{
								if (item.mask.hasDiagonals && Bitmask.CheckDiagonalNW(equalBits) && region.GetRegisteredBlock(this, x, y + 1).worldItem == null)
								{
									ExternalCornersRendered = true;

									uv = item.mask.Random_dNW(seed);

									// The NW diagonal body quad is 0.5 wide and 0.625 tall,
									// overhanging only upward by 0.125.
									AddVertice(targetRenderer, new Vector3(drawX, drawY));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY));
									AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.625f));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.625f));

									AddUVs(targetRenderer, uv, item, shading);
									AddTriangles(targetRenderer);

									// On the front layer with coverage, a diagonal coverage piece
									// is drawn too. Its west neighbour coverage is read at (x-1,
									// y-1). Its east neighbour is read at (x+1, y), falling back
									// to (x+1, y+1) when that is None and region reports an NW
									// diagonal there.
									if (!isBack && currentCoverageID != CoverageID.None)
									{
										CoverageID coverageW = region.GetCoverage(this, x - 1, y - 1);
										CoverageID coverageE = region.GetCoverage(this, x + 1, y);

										if (coverageE == CoverageID.None && region.IsDiagonalNW(this, x + 1, y + 1, item, false))
											coverageE = region.GetCoverage(this, x + 1, y + 1);

										// The four comparisons cover every case. Both neighbours
										// matching gives dNW, only west matching gives drcNW, only
										// east matching gives dlcNW, and neither gives dlrcNW.
										if (coverageW == currentCoverageID && coverageE == currentCoverageID)
											uv = tempCoverage.border.Random_dNW(seed);
										else if (coverageW == currentCoverageID && coverageE != currentCoverageID)
											uv = tempCoverage.border.Random_drcNW(seed);
										else if (coverageW != currentCoverageID && coverageE == currentCoverageID)
											uv = tempCoverage.border.Random_dlcNW(seed);
										else if (coverageW != currentCoverageID && coverageE != currentCoverageID)
											uv = tempCoverage.border.Random_dlrcNW(seed);

										// The coverage renderer is keyed by the coverage id cast
										// to int, on the Coverage sorting layer at order 0. The
										// same variable is reused by the flat coverage strip at
										// the end, so a second lookup is skipped once it is set.
										if (diagonalComplementRenderer == null)
											if (!chunkRenderers.TryGetValue((int)currentCoverageID, out diagonalComplementRenderer))
											{
												diagonalComplementRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Coverage, 0, region.TerrainLayer, ChunkId);
												lock (chunkRenderers)
												{
													chunkRenderers.Add((int)currentCoverageID, diagonalComplementRenderer);
												}
											}

										// The coverage quad is 0.5 wide and as tall as the chosen
										// coverage sprite, lifted by the coverage border's
										// northOffset. AddCoverageUVsNW is used here, and the NE
										// branch uses its own NE variant.
										AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + tempCoverage.border.northOffset, 0));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX + 0.5f, drawY + tempCoverage.border.northOffset, 0));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + uv.heightCalculated + tempCoverage.border.northOffset, 0));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX + 0.5f, drawY + uv.heightCalculated + tempCoverage.border.northOffset, 0));

										AddTriangles(diagonalComplementRenderer);
										AddCoverageUVsNW(diagonalComplementRenderer, uv, tempCoverage);
									}
								}
							}
							else if (Bitmask.CheckForbiddenNE(anyBits))
							{
								if (item.mask.hasDiagonals && Bitmask.CheckDiagonalNE(equalBits) && region.GetRegisteredBlock(this, x, y + 1).worldItem == null)
								{
									ExternalCornersRendered = true;

									uv = item.mask.Random_dNE(seed);

									AddVertice(targetRenderer, new Vector3(drawX, drawY));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY));
									AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.625f));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.625f));

									AddUVs(targetRenderer, uv, item, shading);
									AddTriangles(targetRenderer);

									if (!isBack && currentCoverageID != CoverageID.None)
									{
										// The NE coverage mirrors NW. West is read at (x-1, y)
										// with a fallback to (x-1, y+1) when region reports an NE
										// diagonal there, and east is read at (x+1, y-1).
										CoverageID coverageW = region.GetCoverage(this, x - 1, y);

										if (coverageW == CoverageID.None && region.IsDiagonalNE(this, x - 1, y + 1, item, false))
											coverageW = region.GetCoverage(this, x - 1, y + 1);

										CoverageID coverageE = region.GetCoverage(this, x + 1, y - 1);

										if (coverageW == currentCoverageID && coverageE == currentCoverageID)
											uv = tempCoverage.border.Random_dNE(seed);
										else if (coverageW == currentCoverageID && coverageE != currentCoverageID)
											uv = tempCoverage.border.Random_drcNE(seed);
										else if (coverageW != currentCoverageID && coverageE == currentCoverageID)
											uv = tempCoverage.border.Random_dlcNE(seed);
										else if (coverageW != currentCoverageID && coverageE != currentCoverageID)
											uv = tempCoverage.border.Random_dlrcNE(seed);

										if (diagonalComplementRenderer == null)
											if (!chunkRenderers.TryGetValue((int)currentCoverageID, out diagonalComplementRenderer))
											{
												diagonalComplementRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Coverage, 0, region.TerrainLayer, ChunkId);
												lock (chunkRenderers)
												{
													chunkRenderers.Add((int)currentCoverageID, diagonalComplementRenderer);
												}
											}

										AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + tempCoverage.border.northOffset));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX + 0.5f, drawY + tempCoverage.border.northOffset));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + uv.heightCalculated + tempCoverage.border.northOffset));
										AddVertice(diagonalComplementRenderer, new Vector3(drawX + 0.5f, drawY + uv.heightCalculated + tempCoverage.border.northOffset));

										AddTriangles(diagonalComplementRenderer);
										AddCoverageUVsNE(diagonalComplementRenderer, uv, tempCoverage);
									}
								}
							}
							else if (Bitmask.CheckForbiddenSW(anyBits))
							{
								if (item.mask.hasDiagonals && Bitmask.CheckDiagonalSW(equalBits) && region.GetRegisteredBlock(this, x, y - 1).worldItem == null)
								{
									ExternalCornersRendered = true;

									uv = item.mask.Random_dSW(seed);

									// South diagonals extend 0.125 below the cell. No coverage
									// piece is drawn for them, and since they set
									// ExternalCornersRendered, the flat coverage strip is skipped
									// as well.
									AddVertice(targetRenderer, new Vector3(drawX, drawY - 0.125f));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY - 0.125f));
									AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.5f));
									AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f));

									AddUVs(targetRenderer, uv, item, shading);
									AddTriangles(targetRenderer);
								}
							}
							else if (Bitmask.CheckForbiddenSE(anyBits) && item.mask.hasDiagonals && Bitmask.CheckDiagonalSE(equalBits) && region.GetRegisteredBlock(this, x, y - 1).worldItem == null)
							{
								ExternalCornersRendered = true;

								uv = item.mask.Random_dSE(seed);

								AddVertice(targetRenderer, new Vector3(drawX, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.5f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f));

								AddUVs(targetRenderer, uv, item, shading);
								AddTriangles(targetRenderer);
							}
						}
				}
			}

			if (!ExternalCornersRendered && !ThreeExternalCornersRendered)
			{
				//Clumped block
				if (item.mask.hasIsolatedBlock && Bitmask.CheckNSWE(equalBits))
				{
					// An isolated block that Bitmask.CheckNSWE accepts is drawn as a single tNSWE
					// tile overhanging all four edges by 0.125, if the mask has that variant.
					uv = item.mask.Random_tNSWE(seed);

					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f));
					AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f));
					AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f));

					AddUVs(targetRenderer, uv, item, shading);
					AddTriangles(targetRenderer);

					if (item.border != null)
					{
						// With an isolated-block border, one tNSWE border sprite covers the same
						// 0.75 square. Otherwise, separate north, south and side strips are added,
						// one for each side whose equalBits flag is clear.
						if (item.border.hasIsolatedBlock)
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tNSWE(seed);

							AddVertice(borderRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f, 0));
							AddVertice(borderRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f, 0));
							AddVertice(borderRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f, 0));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}
						else
						{
							if (item.border.hasNorth && equalBits != (equalBits | Bitmask.N))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tN(seed);

								AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + uv.heightCalculated + item.border.northOffset, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}

							if (item.border.hasNorth && equalBits != (equalBits | Bitmask.S))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tS(seed);

								AddVertice(borderRenderer, new Vector3(drawX, drawY - uv.heightCalculated - item.border.southOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - uv.heightCalculated - item.border.southOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset, 0));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset, 0));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}

							if (item.border.hasSides)
							{
								if (equalBits != (equalBits | Bitmask.W))
								{
									GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

									uv = item.border.Random_tW(seed);

									AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY, 0));
									AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY, 0));
									AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY + 0.5f, 0));
									AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f, 0));

									AddTriangles(borderRenderer);
									AddUVs(borderRenderer, uv, null, shading);
								}

								if (equalBits != (equalBits | Bitmask.E))
								{
									GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

									uv = item.border.Random_tE(seed);

									AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY, 0));
									AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY, 0));
									AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f, 0));
									AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY + 0.5f, 0));

									AddTriangles(borderRenderer);
									AddUVs(borderRenderer, uv, null, shading);
								}
							}
						}

					}
				}
				else
				{
					// startPos and currentSize begin as the full 0.5 cell. The centre logic below
					// shrinks or splits this rectangle to fill whatever the edge and corner pieces
					// left uncovered.
					Vector2 startPos = new Vector2(drawX, drawY);
					Vector2 currentSize = new Vector2(0.5f, 0.5f);

					// alreadyMatched records every piece drawn so far, using the bits this path
					// sets: 1 N, 2 S, 4 W and 8 E strips; 16, 32, 64 and 128 for NW, NE, SW and SE
					// outer corners; 256, 512, 1024 and 2048 for NW, NE, SW and SE inner corners;
					// 4096 north halves, 8192 south halves, 16384 west strips and 32768 east
					// strips. All sixteen fit in the ushort.
					ushort alreadyMatched = 0;

					#region BasicSides
					if (Bitmask.CheckN(equalBits))
					{
						alreadyMatched |= 1;

						uv = item.mask.Random_tN(seed);

						// The N strip runs from y 0.453125 to 0.625 above drawY. It overlaps the
						// top 0.046875 of the cell and overhangs by 0.125. The S, W and E strips
						// mirror this: for example, the S strip runs from -0.125 to 0.046875.
						AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.453125f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.453125f));
						AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.625f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.625f));

						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);
					}

					if (Bitmask.CheckS(equalBits))
					{
						alreadyMatched |= 2;

						uv = item.mask.Random_tS(seed);

						AddVertice(targetRenderer, new Vector3(drawX, drawY - 0.125f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY - 0.125f));
						AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.046875f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.046875f));

						AddUVs(targetRenderer, uv, item, shading);

						AddTriangles(targetRenderer);
					}

					if (Bitmask.CheckW(equalBits))
					{
						alreadyMatched |= 4;

						uv = item.mask.Random_tW(seed);

						AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY));
						AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY));
						AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.5f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY + 0.5f));

						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);
					}

					if (Bitmask.CheckE(equalBits))
					{
						alreadyMatched |= 8;

						uv = item.mask.Random_tE(seed);

						AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY));
						AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY));
						AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY + 0.5f));
						AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.5f));

						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);
					}
					#endregion

					#region ExternalCorners
					// Outer corners are tried only when BitmaskSides.CheckNotNormalSides accepts
					// the side bits collected so far. Each corner is a 0.375 square overhanging by
					// 0.125; the NW one spans x -0.125 to 0.25 and y 0.25 to 0.625 relative to the
					// cell.
					if (BitmaskSides.CheckNotNormalSides(alreadyMatched))
					{
						if (Bitmask.CheckForbiddenNW(equalBits))
						{
							alreadyMatched |= 16;

							uv = item.mask.Random_ceNW(seed);

							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.625f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.625f));

							AddUVs(targetRenderer, uv, item, shading);
							AddTriangles(targetRenderer);
						}

						if (Bitmask.CheckForbiddenNE(equalBits))
						{
							alreadyMatched |= 32;

							uv = item.mask.Random_ceNE(seed);

							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.625f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.625f));

							AddUVs(targetRenderer, uv, item, shading);
							AddTriangles(targetRenderer);
						}

						if (Bitmask.CheckForbiddenSW(equalBits))
						{
							alreadyMatched |= 64;

							uv = item.mask.Random_ceSW(seed);

							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY - 0.125f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.125f));
							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.25f));

							AddUVs(targetRenderer, uv, item, shading);
							AddTriangles(targetRenderer);
						}

						if (Bitmask.CheckForbiddenSE(equalBits))
						{
							alreadyMatched |= 128;

							uv = item.mask.Random_ceSE(seed);

							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.125f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY - 0.125f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.25f));

							AddUVs(targetRenderer, uv, item, shading);
							AddTriangles(targetRenderer);
						}
					}
					#endregion

					#region InternalCorners
					// Inner corners NW and SE are drawn only when the SW outer corner (bit 64) is
					// absent, and NE and SW only when the SE outer corner (bit 128) is absent.
					// Each one is also skipped when region reports the matching diagonal at (x-1,
					// y-1) or (x+1, y-1).
					if (alreadyMatched != (alreadyMatched | 64))
					{
						if (Bitmask.CheckInternalCornerNW(equalBits))
						{
							if (!region.IsDiagonalNW(this, x - 1, y - 1, item, isBack))
							{
								alreadyMatched |= 256;

								uv = item.mask.Random_ciNW(seed);

								// The NW inner corner quad is 0.296875 square, spanning x -0.25 to
								// 0.046875 and y -0.046875 to 0.25 relative to the cell corner. It
								// reaches past the cell's lower-left edge.
								AddVertice(targetRenderer, new Vector3(drawX - 0.25f, drawY - 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY - 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX - 0.25f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY + 0.25f));

								AddUVs(targetRenderer, uv, item, shading);
								AddTriangles(targetRenderer);
							}
						}
					}

					if (alreadyMatched != (alreadyMatched | 64))
					{
						if (Bitmask.CheckInternalCornerSE(equalBits))
						{
							if (!region.IsDiagonalSE(this, x - 1, y - 1, item, isBack))
							{
								alreadyMatched |= 2048;

								uv = item.mask.Random_ciSE(seed);

								AddVertice(targetRenderer, new Vector3(drawX - 0.046875f, drawY - 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX - 0.046875f, drawY + 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.046875f));

								AddUVs(targetRenderer, uv, item, shading);
								AddTriangles(targetRenderer);
							}
						}
					}

					if (alreadyMatched != (alreadyMatched | 128))
					{
						if (Bitmask.CheckInternalCornerNE(equalBits))
						{
							if (!region.IsDiagonalNE(this, x + 1, y - 1, item, isBack))
							{
								alreadyMatched |= 512;

								uv = item.mask.Random_ciNE(seed);

								AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY - 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.75f, drawY - 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.75f, drawY + 0.25f));

								AddUVs(targetRenderer, uv, item, shading);
								AddTriangles(targetRenderer);
							}
						}
					}

					if (alreadyMatched != (alreadyMatched | 128))
					{
						if (Bitmask.CheckInternalCornerSW(equalBits))
						{
							if (!region.IsDiagonalSW(this, x + 1, y - 1, item, isBack))
							{
								alreadyMatched |= 1024;

								uv = item.mask.Random_ciSW(seed);

								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.546875f, drawY - 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.546875f, drawY + 0.046875f));

								AddUVs(targetRenderer, uv, item, shading);
								AddTriangles(targetRenderer);
							}
						}
					}
					#endregion

					#region DiagonalOuterSides
					// Diagonal outer sides apply only when no N strip was drawn. The upper-west
					// piece needs no NW corner, W clear, and either equalBits bit 16 clear or an
					// SW diagonal at (x-1, y+1). It is then drawn if that diagonal, the SW outer
					// corner, the NW inner corner, or an NW diagonal at (x-1, y-1) is present.
					if (alreadyMatched != (alreadyMatched | 1))
					{
						bool diagonalSW = region.IsDiagonalSW(this, x - 1, y + 1, item, isBack);

						if (alreadyMatched != (alreadyMatched | 16) && equalBits != (equalBits | Bitmask.W) && (!(equalBits == (equalBits | 16)) || diagonalSW))
						{
							if (diagonalSW || alreadyMatched == (alreadyMatched | 64) || alreadyMatched == (alreadyMatched | 256) || region.IsDiagonalNW(this, x - 1, y - 1, item, isBack))
							{
								alreadyMatched |= 16384;

								uv = item.mask.tW[0];

								AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.5f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY + 0.5f));

								// Only the upper half of the tW[0] texture is used, by starting
								// its V at the midpoint. For example, y1 0.2 and y3 0.4 give 0.3.
								// The Vector4 packs U, V, the item's texIndex and the sprite's
								// texIndex, and slideSpeed and shading travel with each vertex.
								float midVOffset = uv.y1 + (uv.y3 - uv.y1) / 2;
								AddSingleUV(targetRenderer, new Vector4(uv.x1, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x2, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x3, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x4, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}

						// The upper-east piece mirrors the west one, using bits 32, 128 and 512,
						// an SE diagonal at (x+1, y+1), and an NE diagonal at (x+1, y-1).
						bool diagonalSE = region.IsDiagonalSE(this, x + 1, y + 1, item, isBack);

						if (alreadyMatched != (alreadyMatched | 32) && equalBits != (equalBits | Bitmask.E) && (!(equalBits == (equalBits | 32)) || diagonalSE))
						{
							if (diagonalSE || alreadyMatched == (alreadyMatched | 128) || alreadyMatched == (alreadyMatched | 512) || region.IsDiagonalNE(this, x + 1, y - 1, item, isBack))
							{
								alreadyMatched |= 32768;

								uv = item.mask.tE[0];

								AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.25f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY + 0.5f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.5f));

								float midVOffset = uv.y1 + (uv.y3 - uv.y1) / 2;
								AddSingleUV(targetRenderer, new Vector4(uv.x1, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x2, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x3, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x4, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}

						if (alreadyMatched != (alreadyMatched | 16))
						{
							// The left half of the north strip is drawn when there is no NW outer
							// corner. The diagonal or plain half-N predicate is chosen by whether
							// region reports an NE diagonal at (x-1, y+1).
							if (region.IsDiagonalNE(this, x - 1, y + 1, item, isBack) ? Bitmask.CheckLeftHalfN_diagonal(equalBits) : Bitmask.CheckLeftHalfN(equalBits))
							{
								alreadyMatched |= 4096;

								uv = item.mask.tN[0];

								AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.453125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.453125f));
								AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.625f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.625f));

								// midUOffset is the U midpoint, so the left quarter-cell quad
								// samples only the left half of tN[0]. For example, x1 0.5 and x2
								// 0.75 give 0.625.
								float midUOffset = uv.x2 - (uv.x2 - uv.x1) / 2;
								AddSingleUV(targetRenderer, new Vector4(uv.x1, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x3, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}

						if (alreadyMatched != (alreadyMatched | 32))
						{
							if (region.IsDiagonalNW(this, x + 1, y + 1, item, isBack) ? Bitmask.CheckRightHalfN_diagonal(equalBits) : Bitmask.CheckRightHalfN(equalBits))
							{
								// The right half sets the same 4096 bit as the left half, so later
								// code cannot tell which half of the north edge was drawn.
								alreadyMatched |= 4096;

								uv = item.mask.tN[0];

								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.453125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.453125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.625f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.625f));

								float midUOffset = uv.x1 + (uv.x2 - uv.x1) / 2;
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x2, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x4, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}
					}
					#endregion

					#region SinglePixelDiagonals

					#region FirstLinesLogic
					// When no S strip was drawn, the lower west and east pieces fill the bottom
					// quarter of the sides. West needs no W strip, no SW outer corner, no NW inner
					// corner, and W clear. The bit it sets may already be set by the upper piece.
					if (alreadyMatched != (alreadyMatched | 2))
					{
						if (alreadyMatched != (alreadyMatched | 4) && alreadyMatched != (alreadyMatched | 64) && alreadyMatched != (alreadyMatched | 256) && equalBits != (equalBits | Bitmask.W))
						{
							uv = item.mask.tW[0];
							alreadyMatched |= 16384;
							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY));
							AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY));
							AddVertice(targetRenderer, new Vector3(drawX - 0.125f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.046875f, drawY + 0.25f));

							// Here the midpoint is written as y3 minus half the span, giving the
							// same value as above. The bottom vertices keep y1/y2, so the lower
							// half of the texture's V range is used.
							float midVOffset = uv.y3 - (uv.y3 - uv.y1) / 2;
							AddSingleUV(targetRenderer, new Vector4(uv.x1, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x2, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x3, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x4, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);

							AddTriangles(targetRenderer);
						}

						if (alreadyMatched != (alreadyMatched | 8) && alreadyMatched != (alreadyMatched | 128) && alreadyMatched != (alreadyMatched | 512) && equalBits != (equalBits | Bitmask.E))
						{
							uv = item.mask.tE[0];
							alreadyMatched |= 32768;
							AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY));
							AddVertice(targetRenderer, new Vector3(drawX + 0.453125f, drawY + 0.25f));
							AddVertice(targetRenderer, new Vector3(drawX + 0.625f, drawY + 0.25f));

							float midVOffset = uv.y3 - (uv.y3 - uv.y1) / 2;
							AddSingleUV(targetRenderer, new Vector4(uv.x1, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x2, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x3, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);
							AddSingleUV(targetRenderer, new Vector4(uv.x4, midVOffset, item.texIndex, uv.texIndex), item.slideSpeed, shading);

							AddTriangles(targetRenderer);
						}

						// The south halves are tested by BitmaskSides.CheckLeftS and CheckLeftS2
						// on the collected bits, or by an SW diagonal at (x+1, y-1) or an SE
						// diagonal at (x-1, y-1).
						if (BitmaskSides.CheckLeftS(alreadyMatched))
						{
							if (BitmaskSides.CheckLeftS2(alreadyMatched) || region.IsDiagonalSW(this, x + 1, y - 1, item, isBack) || region.IsDiagonalSE(this, x - 1, y - 1, item, isBack))
							{
								alreadyMatched |= 8192;
								uv = item.mask.tS[0];

								AddVertice(targetRenderer, new Vector3(drawX, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX, drawY + 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.046875f));

								float midUOffset = uv.x2 - (uv.x2 - uv.x1) / 2;
								AddSingleUV(targetRenderer, new Vector4(uv.x1, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x3, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}

						if (BitmaskSides.CheckRightS(alreadyMatched))
						{
							if (BitmaskSides.CheckRightS2(alreadyMatched) || region.IsDiagonalSW(this, x + 1, y - 1, item, isBack) || region.IsDiagonalSE(this, x - 1, y - 1, item, isBack))
							{
								alreadyMatched |= 8192;
								uv = item.mask.tS[0];

								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY - 0.125f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.25f, drawY + 0.046875f));
								AddVertice(targetRenderer, new Vector3(drawX + 0.5f, drawY + 0.046875f));

								float midUOffset = uv.x1 + (uv.x2 - uv.x1) / 2;
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y1, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x2, uv.y2, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(midUOffset, uv.y3, item.texIndex, uv.texIndex), item.slideSpeed, shading);
								AddSingleUV(targetRenderer, new Vector4(uv.x4, uv.y4, item.texIndex, uv.texIndex), item.slideSpeed, shading);

								AddTriangles(targetRenderer);
							}
						}
					}
					#endregion

					// Every piece from here to the end of the centre logic samples the plain
					// centre tile tC.
					uv = item.mask.tC;

					#region CenterNE
					// When the SW inner corner (bit 1024) was drawn but the NE one (bit 512) was
					// not, two 0.046875 squares are added in a diagonal step. With drawX 1 and
					// drawY 1, they sit at (1.453125, 1) and (1.5, 0.953125); the second lies just
					// outside the cell's lower right.
					if (alreadyMatched == (alreadyMatched | 1024) && alreadyMatched != (alreadyMatched | 512))
					{
						Vector2 startVertexCenter = startPos;
						Vector2 sizeCenter = currentSize;
						startVertexCenter.x += 0.453125f;
						sizeCenter.x = 0.046875f;
						sizeCenter.y = 0.046875f;
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y + sizeCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y + sizeCenter.y));
						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);

						startVertexCenter.x += 0.046875f;
						startVertexCenter.y -= 0.046875f;
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y + sizeCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y + sizeCenter.y));
						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);
					}
					#endregion

					#region CenterNW
					// When the SE inner corner (bit 2048) was drawn but the NW one (bit 256) was
					// not, the two squares sit at the cell's lower-left corner and one step
					// down-left of it.
					if (alreadyMatched == (alreadyMatched | 2048) && alreadyMatched != (alreadyMatched | 256))
					{
						Vector2 startVertexCenter = startPos;
						Vector2 sizeCenter = currentSize;
						sizeCenter.x = 0.046875f;
						sizeCenter.y = 0.046875f;
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y + sizeCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y + sizeCenter.y));
						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);

						startVertexCenter.x -= 0.046875f;
						startVertexCenter.y -= 0.046875f;
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x, startVertexCenter.y + sizeCenter.y));
						AddVertice(targetRenderer, new Vector3(startVertexCenter.x + sizeCenter.x, startVertexCenter.y + sizeCenter.y));
						AddUVs(targetRenderer, uv, item, shading);
						AddTriangles(targetRenderer);
					}
					#endregion
					#endregion

					#region CenterLogic

					// When BitmaskSides.CheckNotExternalCorners passes, a single centre rectangle
					// is drawn, trimmed by 0.046875 on every side whose equalBits flag is clear.
					// For example, with N and W clear it starts 0.046875 right and is 0.453125 by
					// 0.453125.
					if (BitmaskSides.CheckNotExternalCorners(alreadyMatched))
					{
						if (equalBits != (equalBits | Bitmask.N))
							currentSize.y -= 0.046875f;
						if (equalBits != (equalBits | Bitmask.S))
						{
							startPos.y += 0.046875f;
							currentSize.y -= 0.046875f;
						}
						if (equalBits != (equalBits | Bitmask.W))
						{
							startPos.x += 0.046875f;
							currentSize.x -= 0.046875f;
						}
						if (equalBits != (equalBits | Bitmask.E))
							currentSize.x -= 0.046875f;

						AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
					}
					else if (!BitmaskSides.CheckAllExternalCorners(alreadyMatched))
					{
						// With NE, SW and SE drawn, only the NW quadrant is filled: x 0.046875 to
						// 0.25 and y 0.25 to 0.453125 relative to the cell.
						if (alreadyMatched == (alreadyMatched | 224))
						{
							startPos.x += 0.046875f;
							startPos.y += 0.25f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 208))
						{
							// 208 is 16 + 64 + 128 (NW, SW, SE), so the NE quadrant at (0.25,
							// 0.25), 0.203125 square, is filled.
							startPos.x += 0.25f;
							startPos.y += 0.25f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 176))
						{
							// 176 is 16 + 32 + 128 (NW, NE, SE), so the SW quadrant starting at
							// (0.046875, 0.046875) is filled.
							startPos.x += 0.046875f;
							startPos.y += 0.046875f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 112))
						{
							// 112 is 16 + 32 + 64 (NW, NE, SW), so the SE quadrant starting at
							// (0.25, 0.046875) is filled.
							startPos.x += 0.25f;
							startPos.y += 0.046875f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 48))
						{
							// 48 is the NW and NE corners, so the lower band is filled: 0.40625
							// wide from x 0.046875 and 0.25 tall. It is raised and shortened by
							// 0.046875 when S is clear.
							startPos.x += 0.046875f;
							currentSize.x = 0.40625f;
							currentSize.y = 0.25f;
							if (equalBits != (equalBits | Bitmask.S))
							{
								startPos.y += 0.046875f;
								currentSize.y -= 0.046875f;
							}
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 192))
						{
							// 192 is the SW and SE corners, so the upper band from y 0.25 is
							// filled, 0.25 tall less 0.046875 when N is clear.
							startPos.x += 0.046875f;
							startPos.y += 0.25f;
							currentSize.x = 0.40625f;
							currentSize.y = 0.25f;
							if (equalBits != (equalBits | Bitmask.N))
							{
								currentSize.y -= 0.046875f;
							}
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 80))
						{
							// 80 is the NW and SW corners, so the right band from x 0.25 is
							// filled, 0.40625 tall, narrowed by 0.046875 when E is clear.
							startPos.x += 0.25f;
							startPos.y += 0.046875f;
							currentSize.x = 0.25f;
							currentSize.y = 0.40625f;
							if (equalBits != (equalBits | Bitmask.E))
							{
								currentSize.x -= 0.046875f;
							}
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 160))
						{
							// 160 is the NE and SE corners, so the left band is filled, moved in
							// and narrowed by 0.046875 when W is clear.
							startPos.y += 0.046875f;
							currentSize.x = 0.25f;
							currentSize.y = 0.40625f;
							if (equalBits != (equalBits | Bitmask.W))
							{
								startPos.x += 0.046875f;
								currentSize.x -= 0.046875f;
							}
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 144))
						{
							// 144 is the NW and SE corners, so two quadrant squares are drawn:
							// first at (0.046875, 0.046875), then one square up and right at
							// (0.25, 0.25).
							startPos.x += 0.046875f;
							startPos.y += 0.046875f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							startPos.x += currentSize.x;
							startPos.y += currentSize.y;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 96))
						{
							// 96 is the NE and SW corners, so the NW quadrant at (0.046875, 0.25)
							// is drawn, then the SE quadrant one step right and down at (0.25,
							// 0.046875).
							startPos.x += 0.046875f;
							startPos.y += 0.25f;
							currentSize.x = 0.203125f;
							currentSize.y = currentSize.x;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							startPos.x += currentSize.x;
							startPos.y -= currentSize.y;
							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 16))
						{
							// With only the NW corner, an L shape is drawn from two rectangles;
							// here W holds the S flag and extraChecking the E flag. With both set:
							// first at (0.046875, 0) sized 0.203125 by 0.25, then at (0.25, 0)
							// sized 0.25 by 0.453125.
							bool extraChecking = (equalBits == (equalBits | Bitmask.E));
							bool W = (equalBits == (equalBits | Bitmask.S));

							startPos.x += 0.046875f;
							currentSize.x = 0.203125f;

							if (W)
								currentSize.y = 0.25f;
							else
							{
								startPos.y += 0.046875f;
								currentSize.y = 0.203125f;
							}

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							startPos.x += 0.203125f;

							if (extraChecking)
								currentSize.x = 0.25f;
							else
								currentSize.x = 0.203125f;

							if (W)
								currentSize.y = 0.453125f;
							else
								currentSize.y = 0.40625f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 32))
						{
							// With only the NE corner, the mirror L is drawn. extraChecking is the
							// W flag and widens the first rectangle to start at the cell edge; W
							// is the S flag and lets both rectangles reach the bottom edge.
							bool extraChecking = (equalBits == (equalBits | Bitmask.W));
							bool W = (equalBits == (equalBits | Bitmask.S));

							if (extraChecking)
								currentSize.x = 0.25f;
							else
							{
								startPos.x += 0.046875f;
								currentSize.x = 0.203125f;
							}

							if (W)
								currentSize.y = 0.453125f;
							else
							{
								startPos.y += 0.046875f;
								currentSize.y = 0.40625f;
							}

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							if (extraChecking)
							{
								startPos.x += 0.25f;
								currentSize.x -= 0.046875f;
							}
							else
								startPos.x += 0.203125f;

							if (W)
								currentSize.y = 0.25f;
							else
								currentSize.y = 0.203125f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 64))
						{
							// With only the SW corner, W holds the N flag. The first rectangle
							// sits at (0.046875, 0.25); the second starts at x 0.25, y 0.046875
							// and is 0.453125 tall when N is set, reaching the top edge.
							bool extraChecking = (equalBits == (equalBits | Bitmask.E));
							bool W = (equalBits == (equalBits | Bitmask.N));

							startPos.x += 0.046875f;
							startPos.y += 0.25f;
							currentSize.x = 0.203125f;

							if (W)
								currentSize.y = 0.25f;
							else
								currentSize.y = 0.203125f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							startPos.x += 0.203125f;

							if (extraChecking)
								currentSize.x = 0.25f;
							else
								currentSize.x = 0.203125f;

							startPos.y -= 0.203125f;

							if (W)
								currentSize.y = 0.453125f;
							else
								currentSize.y = 0.40625f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
						else if (alreadyMatched == (alreadyMatched | 128))
						{
							// With only the SE corner, E holds the N flag. The first rectangle
							// starts at y 0.046875 on the left and the second sits 0.203125 higher
							// on the right, each sized by the W and N flags.
							bool extraChecking = (equalBits == (equalBits | Bitmask.W));
							bool E = (equalBits == (equalBits | Bitmask.N));

							if (extraChecking)
								currentSize.x = 0.25f;
							else
							{
								startPos.x += 0.046875f;
								currentSize.x = 0.203125f;
							}

							startPos.y += 0.046875f;

							if (E)
								currentSize.y = 0.453125f;
							else
								currentSize.y = 0.40625f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);

							if (extraChecking)
							{
								startPos.x += 0.25f;
								currentSize.x -= 0.046875f;
							}
							else
								startPos.x += 0.203125f;

							startPos.y += 0.203125f;

							if (E)
								currentSize.y = 0.25f;
							else
								currentSize.y = 0.203125f;

							AddCenter(targetRenderer, uv, item, startPos.x, startPos.y, currentSize.x, currentSize.y, shading);
						}
					}
					#endregion

					#region BorderRendering
					/////////////////////////////////////////////Border Parts

					//North
					if (item.border != null)
					{
						// The general path's border strips follow the same rules as the
						// three-sided ends: a north or south strip when that equalBits flag is
						// clear and hasNorth is set, and side strips when hasSides is set.
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.N))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tN(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + item.border.northOffset));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + item.border.northOffset));
							AddVertice(borderRenderer, new Vector3(drawX, drawY + 0.5f + uv.heightCalculated + item.border.northOffset));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f + uv.heightCalculated + item.border.northOffset));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						//South
						if (item.border.hasNorth && equalBits != (equalBits | Bitmask.S))
						{
							GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

							uv = item.border.Random_tS(seed);

							AddVertice(borderRenderer, new Vector3(drawX, drawY - uv.heightCalculated - item.border.southOffset));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - uv.heightCalculated - item.border.southOffset));
							AddVertice(borderRenderer, new Vector3(drawX, drawY - item.border.southOffset));
							AddVertice(borderRenderer, new Vector3(drawX + 0.5f, drawY - item.border.southOffset));

							AddTriangles(borderRenderer);
							AddUVs(borderRenderer, uv, null, shading);
						}

						if (item.border.hasSides)
						{
							//West (left)
							if (equalBits != (equalBits | Bitmask.W))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tW(seed);

								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY));
								AddVertice(borderRenderer, new Vector3(drawX - uv.widthCalculated - item.border.westOffset, drawY + 0.5f));
								AddVertice(borderRenderer, new Vector3(drawX - item.border.westOffset, drawY + 0.5f));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}

							//East (right)
							if (equalBits != (equalBits | Bitmask.E))
							{
								GetBorderRenderer(item, ref borderRenderer, GetBuilding(x, y), isBack);

								uv = item.border.Random_tE(seed);

								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + item.border.eastOffset, drawY + 0.5f));
								AddVertice(borderRenderer, new Vector3(drawX + 0.5f + uv.widthCalculated + item.border.eastOffset, drawY + 0.5f));

								AddTriangles(borderRenderer);
								AddUVs(borderRenderer, uv, null, shading);
							}
						}
					}
					#endregion
				}
			}

			#region CoverageRendering

			// The flat coverage strip runs on the front layer when the cell has coverage and no
			// diagonal corner was drawn. That includes cells that took the centre, three-sided or
			// general path. It shares diagonalComplementRenderer with the diagonal coverage
			// pieces.
			if (!isBack && !ExternalCornersRendered && currentCoverageID != CoverageID.None)
			{
				if (diagonalComplementRenderer == null)
					if (!chunkRenderers.TryGetValue((int)currentCoverageID, out diagonalComplementRenderer))
					{
						diagonalComplementRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Coverage, 0, region.TerrainLayer, ChunkId);
						lock (chunkRenderers)
						{
							chunkRenderers.Add((int)currentCoverageID, diagonalComplementRenderer);
						}
					}

				// The west coverage is read at (x-1, y), falling back to (x-1, y+1) when it is
				// None and region reports an NE diagonal there. The east side mirrors this with an
				// NW diagonal at (x+1, y+1).
				CoverageID coverageW = region.GetCoverage(this, x - 1, y);

				if (coverageW == CoverageID.None && region.IsDiagonalNE(this, x - 1, y + 1, item, false))
					coverageW = region.GetCoverage(this, x - 1, y + 1);

				CoverageID coverageE = region.GetCoverage(this, x + 1, y);

				if (coverageE == CoverageID.None && region.IsDiagonalNW(this, x + 1, y + 1, item, false))
					coverageE = region.GetCoverage(this, x + 1, y + 1);

				// Both neighbours matching gives tN, only west matching gives rcN, only east
				// matching gives lcN, and neither gives lrcN. The four tests cover every
				// combination.
				if (coverageW == currentCoverageID && coverageE == currentCoverageID)
					uv = tempCoverage.border.Random_tN(seed);
				else if (coverageW == currentCoverageID && coverageE != currentCoverageID)
					uv = tempCoverage.border.Random_rcN(seed);
				else if (coverageW != currentCoverageID && coverageE == currentCoverageID)
					uv = tempCoverage.border.Random_lcN(seed);
				else if (coverageW != currentCoverageID && coverageE != currentCoverageID)
					uv = tempCoverage.border.Random_lrcN(seed);

				// The strip is blockSize wide and as tall as the chosen coverage sprite, lifted by
				// the coverage border's northOffset.
				AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + tempCoverage.border.northOffset, 0));
				AddVertice(diagonalComplementRenderer, new Vector3(drawX + blockSize, drawY + tempCoverage.border.northOffset, 0));
				AddVertice(diagonalComplementRenderer, new Vector3(drawX, drawY + uv.heightCalculated + tempCoverage.border.northOffset, 0));
				AddVertice(diagonalComplementRenderer, new Vector3(drawX + blockSize, drawY + uv.heightCalculated + tempCoverage.border.northOffset, 0));

				AddTriangles(diagonalComplementRenderer);
				AddCoverageUVs(diagonalComplementRenderer, uv, tempCoverage);
			}
			#endregion
		}

		#endregion

		#region ShadowsRendering

		// buildingBack holds for a building cell whose front block is 0 or 2801. It lets
		// back-layer building cells get shadows too.
		bool buildingBack = (GetBuilding(x, y) && (blocks[x, y] == 0 || blocks[x, y] == 2801));

		// By operator precedence, this reads as (front pass and the front block is not 2801) or
		// buildingBack.
		if (!isBack && blocks[x, y] != 2801 || buildingBack)
		{
			// Back-layer building cells draw into key 999998 on the OcclusionBackBuilding layer;
			// every other shadow goes to key 999999 on Occlusion. Both use sorting order 1000 on
			// the terrain layer.
			if (isBack && buildingBack)
			{
				if (!chunkRenderers.TryGetValue(999998, out occlusionRenderer))
				{
					occlusionRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.OcclusionBackBuilding, 1000, region.TerrainLayer, ChunkId);
					lock (chunkRenderers)
					{
						chunkRenderers.Add(999998, occlusionRenderer);
					}
				}
			}
			else
				if (!chunkRenderers.TryGetValue(999999, out occlusionRenderer))
			{
				occlusionRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Occlusion, 1000, region.TerrainLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add(999999, occlusionRenderer);
				}
			}

			// The shadow mask joins anyBits with region's building bitmask through
			// Bitmask.JoinMaskWithBuilding, which also receives this cell's building flag.
			byte occlusionBits = Bitmask.JoinMaskWithBuilding(anyBits, region.GetBuildingBitmask(this, x, y), GetBuilding(x, y));

			// The shadow shapes are tested from most to least covered: full, three-sided, single
			// corner, then separate sides. The full shadow overhangs every edge by 0.28125,
			// spanning -0.28125 to 0.78125, a 1.0625 square.
			if (Bitmask.CheckOcclusionNSWE(occlusionBits))
			{
				uv = ItemDatabase.Instance.shadowMask.tNSWE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionNWE(occlusionBits))
			{
				// The NWE shadow overhangs north, west and east by 0.28125 and is flush with the
				// cell bottom. The NSW, NSE and SWE cases below follow the same pattern for their
				// sides.
				uv = ItemDatabase.Instance.shadowMask.tNWE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionNSW(occlusionBits))
			{
				uv = ItemDatabase.Instance.shadowMask.tNSW[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionNSE(occlusionBits))
			{
				uv = ItemDatabase.Instance.shadowMask.tNSE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionSWE(occlusionBits))
			{
				uv = ItemDatabase.Instance.shadowMask.tSWE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.5f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.5f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionNW(occlusionBits))
			{
				// The diagonal shadow dNW is used when the item has a mask and region reports an
				// NW diagonal at this very cell; otherwise the corner shadow dcNW is used. The
				// mask test runs first, so IsDiagonalNW is not called for mask-less items.
				if (item.mask != null && region.IsDiagonalNW(this, x, y, item, isBack))
					uv = ItemDatabase.Instance.shadowMask.dNW[0];
				else
					uv = ItemDatabase.Instance.shadowMask.dcNW[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionNE(occlusionBits))
			{
				if (item.mask != null && region.IsDiagonalNE(this, x, y, item, isBack))
					uv = ItemDatabase.Instance.shadowMask.dNE[0];
				else
					uv = ItemDatabase.Instance.shadowMask.dcNE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY));
				AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.78125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.78125f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionSW(occlusionBits))
			{
				if (item.mask != null && region.IsDiagonalSW(this, x, y, item, isBack))
					uv = ItemDatabase.Instance.shadowMask.dSW[0];
				else
					uv = ItemDatabase.Instance.shadowMask.dcSW[0];

				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.5f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.5f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else if (Bitmask.CheckOcclusionSE(occlusionBits))
			{
				if (item.mask != null && region.IsDiagonalSE(this, x, y, item, isBack))
					uv = ItemDatabase.Instance.shadowMask.dSE[0];
				else
					uv = ItemDatabase.Instance.shadowMask.dcSE[0];

				AddVertice(occlusionRenderer, new Vector3(drawX, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY - 0.28125f));
				AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.5f));
				AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.5f));

				AddShadowUVs(occlusionRenderer, uv);
				AddTriangles(occlusionRenderer);
			}
			else
			{
				// When no combined shape matched, up to four strips are added, one for each clear
				// occlusion bit. The north strip runs from y 0.25 to 0.78125, so it overlaps the
				// upper half of the cell and reaches 0.28125 past the top.
				if (occlusionBits != (occlusionBits | Bitmask.N))
				{
					uv = ItemDatabase.Instance.shadowMask.tN[0];

					AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.25f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.25f));
					AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.78125f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.78125f));

					AddShadowUVs(occlusionRenderer, uv);
					AddTriangles(occlusionRenderer);
				}

				if (occlusionBits != (occlusionBits | Bitmask.S))
				{
					uv = ItemDatabase.Instance.shadowMask.tS[0];

					AddVertice(occlusionRenderer, new Vector3(drawX, drawY - 0.28125f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY - 0.28125f));
					AddVertice(occlusionRenderer, new Vector3(drawX, drawY + 0.25f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.5f, drawY + 0.25f));

					AddShadowUVs(occlusionRenderer, uv);
					AddTriangles(occlusionRenderer);
				}

				if (occlusionBits != (occlusionBits | Bitmask.W))
				{
					uv = ItemDatabase.Instance.shadowMask.tW[0];

					AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.25f, drawY));
					AddVertice(occlusionRenderer, new Vector3(drawX - 0.28125f, drawY + 0.5f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.25f, drawY + 0.5f));

					AddShadowUVs(occlusionRenderer, uv);
					AddTriangles(occlusionRenderer);
				}

				if (occlusionBits != (occlusionBits | Bitmask.E))
				{
					uv = ItemDatabase.Instance.shadowMask.tE[0];

					AddVertice(occlusionRenderer, new Vector3(drawX + 0.25f, drawY));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.25f, drawY + 0.5f));
					AddVertice(occlusionRenderer, new Vector3(drawX + 0.78125f, drawY + 0.5f));

					AddShadowUVs(occlusionRenderer, uv);
					AddTriangles(occlusionRenderer);
				}
			}
		}
		#endregion

		#region OreRendering

		// Ore runs only on the front pass, for a cell whose ore value is not None.
		OreID currentOreID = (OreID)ores[x, y];

		if (!isBack && currentOreID != OreID.None)
		{
			// The ore renderer is keyed by the ore id cast to int, on the Ore sorting layer. The
			// borderRenderer variable is reused to hold it.
			if (!chunkRenderers.TryGetValue((int)currentOreID, out borderRenderer))
			{
				borderRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Ore, 0, region.TerrainLayer, ChunkId);
				lock (chunkRenderers)
				{
					chunkRenderers.Add((int)currentOreID, borderRenderer);
				}
			}

			Ore oreItem = null;
			oreItem = ItemDatabase.Instance.GetItem<Ore>((int)ores[x, y]);

			// The ore ids of the four direct neighbours decide which connection sprite is used.
			OreID blockNorthID = region.GetOre(this, x, y + 1);
			OreID blockSouthID = region.GetOre(this, x, y - 1);
			OreID blockWestID = region.GetOre(this, x - 1, y);
			OreID blockEastID = region.GetOre(this, x + 1, y);

			// The branches below cover all 16 match patterns of the four neighbours, each exactly
			// once, so uv is always assigned by one of them.
			if (blockNorthID != currentOreID && blockSouthID != currentOreID && blockWestID != currentOreID && blockEastID != currentOreID)
			{
				if (oreItem.tC.Length > 1)
				{
					// The centre variant index comes from RandomRange with a seed made from the
					// chunk id and the cell index. For example, with chunk (2, 1), cell (3, 4) and
					// a chunkSize of 16, the seed is 50000 + 2 + 67 = 50069.
					uv = oreItem.tC[Utils.RandomRange(0, oreItem.tC.Length, ChunkId.y * 50000 + ChunkId.x + (y * chunkSize + x))];
				}
				else
				{
					uv = oreItem.tC[0];
				}
			}
			else if (blockNorthID == currentOreID && blockSouthID == currentOreID && blockWestID == currentOreID && blockEastID == currentOreID)
			{
				// When all four neighbours match, a random tNSWE variant is used. If that array is
				// empty, the code falls back to the centre set tC.
				if (oreItem.tNSWE.Length != 0)
				{
					if (oreItem.tNSWE.Length > 1)
					{
						uv = oreItem.tNSWE[Utils.RandomRange(0, oreItem.tNSWE.Length, ChunkId.y * 50000 + ChunkId.x + (y * chunkSize + x))];
					}
					else
						uv = oreItem.tNSWE[0];
				}
				else
					if (oreItem.tC.Length > 1)
				{
					uv = oreItem.tC[Utils.RandomRange(0, oreItem.tC.Length, ChunkId.y * 50000 + ChunkId.x + (y * chunkSize + x))];
				}
				else
				{
					uv = oreItem.tC[0];
				}
			}
			else if (blockNorthID == currentOreID && blockSouthID == currentOreID && blockWestID == currentOreID && blockEastID != currentOreID)
			{
				// Partial matches use single UV fields rather than arrays, so they have no random
				// variants.
				uv = oreItem.tNSW;
			}
			else if (blockNorthID == currentOreID && blockSouthID == currentOreID && blockWestID != currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tNSE;
			}
			else if (blockNorthID == currentOreID && blockSouthID != currentOreID && blockWestID == currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tNWE;
			}
			else if (blockNorthID != currentOreID && blockSouthID == currentOreID && blockWestID == currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tSWE;
			}
			else if (blockNorthID == currentOreID && blockSouthID == currentOreID && blockWestID != currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tNS;
			}
			else if (blockNorthID == currentOreID && blockSouthID != currentOreID && blockWestID == currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tNW;
			}
			else if (blockNorthID == currentOreID && blockSouthID != currentOreID && blockWestID != currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tNE;
			}
			else if (blockNorthID != currentOreID && blockSouthID == currentOreID && blockWestID == currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tSW;
			}
			else if (blockNorthID != currentOreID && blockSouthID == currentOreID && blockWestID != currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tSE;
			}
			else if (blockNorthID != currentOreID && blockSouthID != currentOreID && blockWestID == currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tWE;
			}
			else if (blockNorthID == currentOreID && blockSouthID != currentOreID && blockWestID != currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tN;
			}
			else if (blockNorthID != currentOreID && blockSouthID == currentOreID && blockWestID != currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tS;
			}
			else if (blockNorthID != currentOreID && blockSouthID != currentOreID && blockWestID == currentOreID && blockEastID != currentOreID)
			{
				uv = oreItem.tW;
			}
			else if (blockNorthID != currentOreID && blockSouthID != currentOreID && blockWestID != currentOreID && blockEastID == currentOreID)
			{
				uv = oreItem.tE;
			}

			// When Utils.IsValidUV rejects the chosen UV, the centre set tC is used instead,
			// picked the same way.
			if (!Utils.IsValidUV(uv))
			{
				if (oreItem.tC.Length > 1)
				{
					uv = oreItem.tC[Utils.RandomRange(0, oreItem.tC.Length, ChunkId.y * 50000 + ChunkId.x + (y * chunkSize + x))];
				}
				else
				{
					uv = oreItem.tC[0];
				}
			}

			// The ore quad covers one full cell of blockSize. AddUVs is called with only the UV,
			// so no item data or shading is passed.
			AddVertice(borderRenderer, new Vector3(drawX, drawY, 0));
			AddVertice(borderRenderer, new Vector3(drawX + blockSize, drawY, 0));
			AddVertice(borderRenderer, new Vector3(drawX, drawY + blockSize, 0));
			AddVertice(borderRenderer, new Vector3(drawX + blockSize, drawY + blockSize, 0));
			AddTriangles(borderRenderer);
			AddUVs(borderRenderer, uv);
		}
		#endregion
	}
	#endregion
}
