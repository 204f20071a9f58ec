/*
 * Builds the liquid mesh for one chunk. UpdateLiquid clears the pooled renderer and walks every
 * cell, calling RenderLiquidBlock for each cell whose liquid type is nonzero. RenderLiquidBlock
 * reads the neighbouring liquid and block cells through region and appends quads to the renderer.
 * Each quad adds four vertices, four UVs, four colours and six triangle indices, so these lists
 * must grow in step. A cell that neither fills as interior nor draws as a surface with support
 * emits particles instead. After the walk the mesh is uploaded, or the renderer goes back to the
 * pool if no cell held liquid.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Chunk : MonoBehaviour
{
	List<ChunkCollider> colliders = new List<ChunkCollider>();

	/// <summary>
	/// Draws cell (x, y), given in chunk-local coordinates, in one of three ways. The interior path
	/// draws a full quad and returns. The surface path draws a quad whose top follows the fill
	/// level and its neighbours, then returns. Anything else reaches the particle emitter at the
	/// end. Every quad is emitted in the order bottom-left, bottom-right, top-left, top-right, and
	/// AddLiquidTriangles and the UV helpers depend on that order.
	/// </summary>
	public void RenderLiquidBlock(int x, int y)
	{
		if (liquidRenderer == null)
		{
			// The renderer is taken from the pool the first time a liquid cell is drawn.
			// UpdateLiquid hands it back when the chunk ends up with no liquid.
			liquidRenderer = RendererPool.Instance.GetRenderer(ChunkRenderer.SortingLayer.Water, 0, region.WaterLayer, ChunkId);
		}

		// Mass thresholds on a 0–100 scale. Above fullMass a cell counts as full enough to stack on;
		// below lowMass it counts as nearly empty.
		int fullMass = 65;
		int lowMass = 40;

		// Lower-left corner of the cell in local units. Quads span blockPos to blockPos +
		// blockSize before the border offsets are applied.
		Vector2 blockPos = new Vector2(x * blockSize, y * blockSize);
		// Fill height in local units. The mass is clamped to 0–100 before normalising, so an
		// overfull cell never draws above its own top edge through this value.
		float massPercent = Utils.Normalize(Mathf.Clamp((int)liquidMass[x, y], 0, 100), 0, 100) * blockSize;
		float offset = blockSize * 0.2f;
		float overMass = 0;
		// Several of these coordinates fall outside 0..chunkSize-1, such as x - 1 or y - 2. They
		// are handed to region together with this chunk instead of indexing liquidMass directly.
		var upBlock = region.GetLiquid(this, x, y + 1);
		var downBlock = region.GetLiquid(this, x, y - 1);
		var downDownBlock = region.GetLiquid(this, x, y - 2);
		var leftBlock = region.GetLiquid(this, x - 1, y);
		var rightBlock = region.GetLiquid(this, x + 1, y);
		var leftUpBlock = region.GetLiquid(this, x - 1, y + 1);
		var rightUpBlock = region.GetLiquid(this, x + 1, y + 1);

		var cBlock = region.GetBlock(this, x, y - 1);
		// The block id is cast to int to find its Block item. The item is null for cells that hold
		// no Block, which makes the *Solid flags false.
		Block block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		// True when the cell below holds a block that is not a platform. The other *Solid flags
		// follow the same rule.
		bool bottomSolid = block != null && !block.platform;
		// Ends as NW or NE for a slanted block below, 0 for a block that is neither, or None when
		// there is no block. Only NW and NE change the geometry below.
		BorderType borderBot = block != null ? (region.IsDiagonalNW(this, x, y - 1, block) ? BorderType.NW : 0) : BorderType.None;
		if (borderBot == 0)
			borderBot = block != null ? (region.IsDiagonalNE(this, x, y - 1, block) ? BorderType.NE : 0) : BorderType.None;

		cBlock = region.GetBlock(this, x, y + 1);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		bool upSolid = block != null && !block.platform;
		// For the cell above, the diagonals tested are SW and SE. For the left neighbour they are
		// NE then SE, and for the right neighbour NW then SW.
		BorderType borderUp = block != null ? (region.IsDiagonalSW(this, x, y + 1, block) ? BorderType.SW : 0) : BorderType.None;
		if (borderUp == 0)
			borderUp = block != null ? (region.IsDiagonalSE(this, x, y + 1, block) ? BorderType.SE : 0) : BorderType.None;

		cBlock = region.GetBlock(this, x - 1, y);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		bool leftSolid = block != null && !block.platform;
		BorderType borderLeft = block != null ? (region.IsDiagonalNE(this, x - 1, y, block) ? BorderType.NE : 0) : BorderType.None;
		if (borderLeft == 0)
			borderLeft = block != null ? (region.IsDiagonalSE(this, x - 1, y, block) ? BorderType.SE : 0) : BorderType.None;

		cBlock = region.GetBlock(this, x + 1, y);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		bool rightSolid = block != null && !block.platform;
		BorderType borderRight = block != null ? (region.IsDiagonalNW(this, x + 1, y, block) ? BorderType.NW : 0) : BorderType.None;
		if (borderRight == 0)
			borderRight = block != null ? (region.IsDiagonalSW(this, x + 1, y, block) ? BorderType.SW : 0) : BorderType.None;

		// The diagonal-below flags decide, in the surface path, whether a same-liquid side
		// neighbour counts as supported.
		cBlock = region.GetBlock(this, x - 1, y - 1);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		bool leftDownSolid = block != null && !block.platform;

		cBlock = region.GetBlock(this, x + 1, y - 1);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		bool rightDownSolid = block != null && !block.platform;

		cBlock = region.GetBlock(this, x, y - 2);
		block = ItemDatabase.Instance.GetItem<Block>((int)cBlock);
		// Solid two cells down. The surface path accepts a full liquid cell below as support only
		// if it rests on this solid or on another full liquid cell.
		bool bottomBot = block != null && !block.platform;


		// The offsets widen or shrink each edge. With blockSize 1, offset is 0.2. A straight solid
		// wall on the left gives -0.04, so the edge barely crosses into it, while open space or a
		// diagonal block gives -0.2, overlapping the neighbour. At the top, open space gives +0.2,
		// a straight solid +0.04, and a diagonal solid -0.15, which pulls the top edge below the
		// cell top.
		float borderOffsetLeft = leftSolid && borderLeft == 0 ? -(offset * 0.2f) : -offset;
		float borderOffsetRight = rightSolid && borderRight == 0 ? offset * 0.2f : offset;
		float borderOffsetUp = upSolid ? (borderUp != 0 ? -1 * offset * 0.75f : offset * 0.2f) : offset;
		float borderOffsetDown = bottomSolid && borderBot == 0 ? -(offset * 0.2f) : -offset;

        // Interior path. The cell needs support below (solid, or the same liquid above fullMass)
        // and a closed left and right (same liquid or solid). Above it must be the same liquid, or
        // a solid with the same liquid diagonally above next to a closed or overfull side.
        if (bottomSolid || downBlock.id == liquidType[x, y] && downBlock.mass > fullMass)
		{
			if ((leftBlock.id == liquidType[x, y] || leftSolid) && (rightBlock.id == liquidType[x, y] || rightSolid))
			{
				if (upBlock.id == liquidType[x, y] || upSolid && (leftUpBlock.id == liquidType[x, y] && (rightSolid || rightBlock.mass > 100) || rightUpBlock.id == liquidType[x, y] && (leftSolid || leftBlock.mass > 100)))
				{
					// Cells at or below fullMass draw nothing here. They drop out of the nested
					// ifs into the surface path.
					if (liquidMass[x, y] > fullMass)
					{
						// On a slanted floor an extra quad lowers one bottom corner by a whole
						// block. NW lowers the left corner and NE the right, filling the slope
						// under the cell. Its top sits at blockPos.y + borderOffsetUp, not at the
						// cell top.
						if (borderBot == BorderType.NW)
						{
							AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y - blockSize + borderOffsetDown));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetDown));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetUp));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetUp));
							AddLiquidUvFull();
							AddLiquidTriangles();
							AddLiquidColor(liquidType[x, y], liquidMass[x, y]);
						}
						else if (borderBot == BorderType.NE)
						{
							AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetDown));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y - blockSize + borderOffsetDown));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetUp));
							AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetUp));
							AddLiquidUvFull();
							AddLiquidTriangles();
							AddLiquidColor(liquidType[x, y], liquidMass[x, y]);
						}

                        // The lookups two cells up are used only by the early-return test below.
                        var upUpBlock = region.GetLiquid(this, x, y + 2);
                        var upUpBlockId = region.GetBlock(this, x, y + 2);
                        // upUpBlockId > 0 is checked before the lookup, unlike the other neighbour
                        // lookups that test the item for null.
                        bool upSolid2 = upUpBlockId > 0 && !ItemDatabase.Instance.GetItem<Block>((int)upUpBlockId).platform;

                        // With nothing solid directly above, the full quad is skipped in three
                        // cases. Two up is neither the same liquid nor solid. Or two up is the
                        // same liquid, the cell above is at most fullMass and two up is at most
                        // lowMass. Or two up is solid and the cell above is at most fullMass. Any
                        // slanted-floor quad already added stays in the mesh. A surface cell whose
                        // lower neighbour is the same liquid starts its quad one block lower,
                        // reaching into the cell beneath it.
                        if (!upSolid && (upUpBlock.id != liquidType[x, y] && !upSolid2 || upUpBlock.id == liquidType[x, y] && upBlock.mass <= fullMass && upUpBlock.mass <= lowMass || upSolid2 && upBlock.mass <= fullMass))
							return;

						// A diagonal block to the left gets a wedge quad reaching a block into it,
						// unless the same liquid lies above that block. SE shifts both bottom
						// corners left by blockSize. Other diagonals shift only the top-left
						// corner.
						if (borderLeft != 0 && leftUpBlock.id != liquidType[x, y])
						{
							if (borderLeft == BorderType.SE)
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x - blockSize + borderOffsetLeft, blockPos.y + borderOffsetDown * 2));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + borderOffsetDown * 2));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + blockSize + borderOffsetUp));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + blockSize + borderOffsetUp));
							}
							else
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetDown));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + borderOffsetDown));
								AddVertice(liquidRenderer, new Vector2(blockPos.x - blockSize + borderOffsetLeft, blockPos.y + blockSize + borderOffsetUp));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + blockSize + borderOffsetUp));
							}
							AddLiquidUvFull();
							AddLiquidTriangles();
							AddLiquidColor(liquidType[x, y], liquidMass[x, y]);
						}

						// Mirror of the left wedge. SW shifts the bottom-right corner one block
						// further right, and the other diagonals shift the top-right corner.
						if (borderRight != 0 && rightUpBlock.id != liquidType[x, y])
						{
							if (borderRight == BorderType.SW)
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + borderOffsetDown * 2));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize * 2 + borderOffsetRight, blockPos.y + borderOffsetDown * 2));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + blockSize + borderOffsetUp));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + blockSize + borderOffsetUp));
							}
							else
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + borderOffsetDown));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetDown));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + blockSize + borderOffsetUp));
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize * 2 + borderOffsetRight, blockPos.y + blockSize + borderOffsetUp));
							}
							AddLiquidUvFull();
							AddLiquidTriangles();
							AddLiquidColor(liquidType[x, y], liquidMass[x, y]);
						}

						// Main interior quad covering the whole cell plus the border offsets, with
						// full-texture UVs and mass-shaded colours.
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + blockSize + borderOffsetUp));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + blockSize + borderOffsetUp));
						AddLiquidUvFull();
						AddLiquidTriangles();
						AddLiquidColor(liquidType[x, y], liquidMass[x, y]);

                        return;
					}

				}
			}
		}
        
        // Surface path: the cell above is not the same liquid, or holds less than lowMass.
        if (upBlock.id != liquidType[x, y] || upBlock.mass < lowMass)
		{
			// Support is stricter than on the interior path. The cell needs a solid below, or the
			// same liquid above fullMass below that in turn rests on a solid or on the same liquid
			// above fullMass. Unsupported surface cells fall through to the particles.
			if (bottomSolid || downBlock.id == liquidType[x, y] && downBlock.mass > fullMass && (bottomBot || downDownBlock.id == liquidType[x, y] && downDownBlock.mass > fullMass))
			{
				var leftDownBlock = region.GetLiquid(this, x - 1, y - 1);
				var rightDownBlock = region.GetLiquid(this, x + 1, y - 1);

				// Each value is the height of that side of the quad measured from its bottom
				// vertex. It starts at the fill height and grows by blockSize wherever that bottom
				// corner is lowered a block. AddLiquidUvTopAndColors uses it to choose the texture
				// rows.
				float leftDistance = massPercent;
				float rightDistance = massPercent;

				// The two bottom vertices are added here and the two top vertices below, which
				// keeps the quad's corner order. With the same liquid below, both bottom corners
				// drop one block and the quad covers the cell below as well.
				if (downBlock.id == liquidType[x, y])
				{
					leftDistance += blockSize;
					rightDistance += blockSize;
					AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y - blockSize + borderOffsetDown));
					AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y - blockSize + borderOffsetDown));
				}
				else if (borderBot == BorderType.NW)
				{
					leftDistance += blockSize;
					AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y - blockSize + borderOffsetDown));
					AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y));
				}
				else if (borderBot == BorderType.NE)
				{
					rightDistance += blockSize;
					AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y));
					AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y - blockSize + borderOffsetDown));
				}
				else
				{
					AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetDown));
					AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + borderOffsetDown));
				}

				// A same-liquid left neighbour that is supported (solid or a mass above fullMass
				// below it) sets the left corner to the average of its level and this cell's
				// level, which smooths the surface. With nothing solid above, a full left
				// neighbour that has the same liquid over it counts as mass + 100, one block
				// higher.
				if (leftBlock.id == liquidType[x, y] && (leftDownSolid || leftDownBlock.mass > fullMass))
				{
					if (!upSolid && leftBlock.mass > fullMass && leftUpBlock.id == liquidType[x, y])
					{
						overMass = (Utils.Normalize(leftUpBlock.mass + 100, 0, 100) * blockSize + massPercent) / 2f;
					}
					else
					{
						overMass = (Utils.Normalize(Mathf.Clamp((int)leftBlock.mass, 0, 100), 0, 100) * blockSize + massPercent) / 2f;
					}
					AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + overMass));
				}
				else
				{
					// On flat solid ground the corner sits at this cell's own level. Otherwise an
					// open left side with the same liquid below-left, and little or no liquid on
					// the left, slopes down. The corner sits at (leftDown level + own level +
					// blockSize) / 2 minus one block. With blockSize 1 and both levels 0.5, (0.5 +
					// 0.5 + 1) / 2 − 1 = 0, so the corner lands on the cell's bottom edge. On a
					// slanted floor with leftDown below fullMass, 1.75 blocks are subtracted
					// instead.
					if (!bottomSolid || borderBot != 0)
					{
						if (!leftSolid && leftDownBlock.id == liquidType[x, y])
						{
							if (leftBlock.id != liquidType[x, y] || leftBlock.mass < lowMass)
							{
								overMass = (Utils.Normalize((int)leftDownBlock.mass, 0, 100) * blockSize + massPercent + blockSize) / 2f;
								overMass -= borderBot != 0 && leftDownBlock.mass < fullMass && (leftBlock.id != liquidType[x, y] || leftBlock.mass < lowMass) ? 1.75f * blockSize : blockSize;
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + overMass));
							}
							else
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + massPercent));
							}
						}
						else
						{
							AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + massPercent));
						}
					}
					else
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + massPercent));
					}
				}

				// Mirror of the left-corner rules for the right top corner, using the right and
				// right-down neighbours.
				if (rightBlock.id == liquidType[x, y] && (rightDownSolid || rightDownBlock.mass > fullMass))
				{
					if (!upSolid && rightBlock.mass > fullMass && rightUpBlock.id == liquidType[x, y])
					{
						overMass = (Utils.Normalize(rightUpBlock.mass + 100, 0, 100) * blockSize + massPercent) / 2f;
					}
					else
					{
						overMass = (Utils.Normalize(Mathf.Clamp((int)rightBlock.mass, 0, 100), 0, 100) * blockSize + massPercent) / 2f;
					}
					AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + overMass));
				}
				else
				{
					if (!bottomSolid || borderBot != 0)
					{
						if (!rightSolid && rightDownBlock.id == liquidType[x, y])
						{
							if (rightBlock.id != liquidType[x, y] || rightBlock.mass < lowMass)
							{
								overMass = (Utils.Normalize((int)rightDownBlock.mass, 0, 100) * blockSize + massPercent + blockSize) / 2f;
								overMass -= borderBot != 0 && rightDownBlock.mass < fullMass && (rightBlock.id != liquidType[x, y] || rightBlock.mass < lowMass) ? 1.75f * blockSize : blockSize;
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + overMass));
							}
							else
							{
								AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + massPercent));
							}
						}
						else
						{
							AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + massPercent));
						}
					}
					else
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y + massPercent));
					}
				}

				// The UVs and colours are appended after the four vertices, then the triangles.
				// The bottom colours are shaded by the mass below.
				AddLiquidUvTopAndColors(leftDistance, rightDistance, liquidType[x, y], liquidMass[x, y], downBlock.mass);
				AddLiquidTriangles();

				// With the same liquid below, a slanted block diagonally below (NE on the left, NW
				// on the right) gets a ramp quad from one block down up to the surface, unless
				// that side already holds the same liquid. The ramp's outer top corner is pushed
				// out by massPercent + blockSize.
				if (downBlock.id == liquidType[x, y])
				{
					block = ItemDatabase.Instance.GetItem<Block>((int)region.GetBlock(this, x - 1, y - 1));
					bool leftLeftDown = block != null && region.IsDiagonalNE(this, x - 1, y - 1, block);

					block = ItemDatabase.Instance.GetItem<Block>((int)region.GetBlock(this, x + 1, y - 1));
					bool rightLeftDown = block != null && region.IsDiagonalNW(this, x + 1, y - 1, block);


					if (leftLeftDown && leftBlock.id != liquidType[x, y])
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y - blockSize));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y - blockSize));
						AddVertice(liquidRenderer, new Vector2(blockPos.x - massPercent - blockSize + borderOffsetLeft, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + massPercent));
						AddLiquidUvTopAndColors(massPercent + blockSize, massPercent + blockSize, liquidType[x, y], liquidMass[x, y], downBlock.mass);
						AddLiquidTriangles();
					}

					if (rightLeftDown && rightBlock.id != liquidType[x, y])
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y - blockSize));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetRight, blockPos.y - blockSize));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + massPercent + blockSize + borderOffsetRight, blockPos.y + massPercent));
						AddLiquidUvTopAndColors(massPercent + blockSize, massPercent + blockSize, liquidType[x, y], liquidMass[x, y], downBlock.mass);
						AddLiquidTriangles();
					}
				}

				// Surface-level wedges toward diagonal side blocks, drawn only if the same liquid
				// is not above them. Their top corner moves by massPercent, so the wedge widens or
				// narrows with the fill height. The UV height massPercent − borderOffsetDown spans
				// from the lowered bottom edge up to the surface.
				if (borderLeft != 0 && leftUpBlock.id != liquidType[x, y])
				{

					if (borderLeft == BorderType.SE)
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft - blockSize, blockPos.y + borderOffsetDown * 1.5f));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + borderOffsetDown * 1.5f));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft - blockSize + massPercent, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + massPercent));
					}
					else
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetLeft - massPercent, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + borderOffsetRight, blockPos.y + massPercent));
					}
					AddLiquidUvTopAndColors(massPercent - borderOffsetDown, massPercent - borderOffsetDown, liquidType[x, y], liquidMass[x, y], downBlock.mass);
					AddLiquidTriangles();
				}

				if (borderRight != 0 && rightUpBlock.id != liquidType[x, y])
				{

					if (borderRight == BorderType.SW)
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + borderOffsetDown * 1.5f));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize * 2, blockPos.y + borderOffsetDown * 1.5f));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + blockSize - massPercent, blockPos.y + massPercent));
					}
					else
					{
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize, blockPos.y + borderOffsetDown));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + borderOffsetLeft, blockPos.y + massPercent));
						AddVertice(liquidRenderer, new Vector2(blockPos.x + blockSize + massPercent, blockPos.y + massPercent));
					}
					
					AddLiquidUvTopAndColors(massPercent - borderOffsetDown, massPercent - borderOffsetDown, liquidType[x, y], liquidMass[x, y], downBlock.mass);
					AddLiquidTriangles();
				}

				return;
			}
		}

        // Reached only when neither path returned. Cells above mass 20 emit Ceil(mass / 10)
        // particles at the cell centre, for example 5 for mass 45, placed slightly in front at z =
        // -0.1.
        if (liquidMass[x, y] > 20)
        {
            region.waterSpitInWater.EmitAt(cachedPos + new Vector3(x * blockSize + blockSize * 0.5f, y * blockSize + blockSize * 0.5f, -0.1f), Mathf.CeilToInt(liquidMass[x, y] / 10f));
        }
	}

	/// <summary>
	/// Maps a quad to the texture rectangle U 0.51–0.99, V 0.01–0.49. The UVs are in the same
	/// corner order as the vertices.
	/// </summary>
	void AddLiquidUvFull()
	{
		liquidRenderer.uvs.Add(new Vector2(0.51f, 0.01f));
		liquidRenderer.uvs.Add(new Vector2(0.99f, 0.01f));
		liquidRenderer.uvs.Add(new Vector2(0.51f, 0.49f));
		liquidRenderer.uvs.Add(new Vector2(0.99f, 0.49f));
	}

	/// <summary>
	/// Maps a quad to the texture rectangle U 0.51–0.99, V 0.51–0.99, in the same corner order.
	/// </summary>
	void AddLiquidUvCircle()
	{
		liquidRenderer.uvs.Add(new Vector2(0.51f, 0.51f));
		liquidRenderer.uvs.Add(new Vector2(0.99f, 0.51f));
		liquidRenderer.uvs.Add(new Vector2(0.51f, 0.99f));
		liquidRenderer.uvs.Add(new Vector2(0.99f, 0.99f));
	}

	/// <summary>
	/// Surface quads sample the strip U 0.01–0.49. Both top vertices take V 0.99. Each bottom V
	/// comes from 1 minus that side's height normalised over 0..2 blocks, so sides of different
	/// heights sample different lengths of the strip.
	/// </summary>
	void AddLiquidUvTopAndColors(float leftDistance, float rightDistance, LiquidID id, ushort mass, ushort massBelow)
	{
		leftDistance = Utils.Normalize(leftDistance, 0f, blockSize * 2f);
		rightDistance = Utils.Normalize(rightDistance, 0f, blockSize * 2f);

		liquidRenderer.uvs.Add(new Vector2(0.01f, Utils.Denormalize(1f - leftDistance, 0.01f, 0.99f)));
		liquidRenderer.uvs.Add(new Vector2(0.49f, Utils.Denormalize(1f - rightDistance, 0.01f, 0.99f)));
		liquidRenderer.uvs.Add(new Vector2(0.01f, 0.99f));
		liquidRenderer.uvs.Add(new Vector2(0.49f, 0.99f));

		Color baseColor = LiquidDatabase.Instance.liquids[id].color;
		Color shadedColor = baseColor;

		// Only RGB is scaled and alpha is kept. The bottom pair uses the mass below plus 10,
		// floored at 90: a massBelow of 30 gives 90, and 120 gives 130, before mapping over
		// 80–160.
		float shade = Utils.Normalize(Mathf.Max(massBelow + 10, 90), 80, 160);
		shadedColor.r *= shade;
		shadedColor.g *= shade;
		shadedColor.b *= shade;

		liquidRenderer.colors.Add(shadedColor);

		shadedColor = baseColor;
		shade = Utils.Normalize(Mathf.Max(massBelow + 10, 90), 80, 160);
		shadedColor.r *= shade;
		shadedColor.g *= shade;
		shadedColor.b *= shade;

		liquidRenderer.colors.Add(shadedColor);

		shadedColor = baseColor;
		// The top pair is shaded by the cell's own mass, floored at 90. A low mass therefore never
		// darkens the surface beyond the floor value.
		shade = Utils.Normalize(Mathf.Max((int)mass, 90), 80, 160);
		shadedColor.r *= shade;
		shadedColor.g *= shade;
		shadedColor.b *= shade;

		liquidRenderer.colors.Add(shadedColor);
		liquidRenderer.colors.Add(shadedColor);

	}

	/// <summary>
	/// Adds two triangles over the last four vertices: (0, 2, 1) and (2, 3, 1) relative to the quad
	/// start. That is bottom-left, top-left, bottom-right, then top-left, top-right, bottom-right.
	/// Call it only after all four vertices of the quad are in place.
	/// </summary>
	void AddLiquidTriangles()
	{
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 4);
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 2);
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 3);
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 2);
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 1);
		liquidRenderer.triangles.Add(liquidRenderer.vertices.Count - 3);
	}

	/// <summary>
	/// Colours for quads that use full-texture UVs. The bottom pair is shaded by mass + 10 and the
	/// top pair by the mass itself, each floored at 90. Mass 100 gives 110 at the bottom and 100 at
	/// the top, so the bottom comes out lighter.
	/// </summary>
	void AddLiquidColor(LiquidID id, ushort mass)
	{
		Color baseColor = LiquidDatabase.Instance.liquids[id].color;
		Color shadedColor = baseColor;

		float shade = Utils.Normalize(Mathf.Max(mass + 10, 90), 80, 160);
		shadedColor.r *= shade;
		shadedColor.g *= shade;
		shadedColor.b *= shade;
		Color32 shadedColor32 = shadedColor;

		liquidRenderer.colors.Add(shadedColor32);
		liquidRenderer.colors.Add(shadedColor32);

		shadedColor = baseColor;
		shade = Utils.Normalize(Mathf.Max((int)mass, 90), 80, 160);
		shadedColor.r *= shade;
		shadedColor.g *= shade;
		shadedColor.b *= shade;

		shadedColor32 = shadedColor;

		liquidRenderer.colors.Add(shadedColor32);
		liquidRenderer.colors.Add(shadedColor32);
	}

	/// <summary>
	/// Rebuilds the chunk's liquid mesh from scratch, not incrementally. The update flag is cleared
	/// first and the renderer's buffers are emptied before any cell appends to them.
	/// </summary>
	public void UpdateLiquid()
	{
		NeedUpdateLiquid = false;
		bool hasLiquid = false;

		if (liquidRenderer != null)
		{
			liquidRenderer.Clear();
		}

		for (int y = 0; y < chunkSize; y++)
		{
			for (int x = 0; x < chunkSize; x++)
			{
				// Cells of type 0 are skipped entirely. They produce neither geometry nor
				// particles.
				if (liquidType[x, y] != 0)
				{
					hasLiquid = true;
					RenderLiquidBlock(x, y);
				}
			}
		}

		// hasLiquid is set only after RenderLiquidBlock ran, which guarantees liquidRenderer exists
		// here.
		if (hasLiquid)
		{
			liquidRenderer.UpdateMesh();
		}
		else
		{
			// The renderer is nulled after it returns to the pool, so the next liquid cell fetches
			// a fresh one instead of writing into a pooled instance.
			if (liquidRenderer != null)
			{
				liquidRenderer.ReturnToPool();
				liquidRenderer = null;
			}
		}
	}

	/// <summary>
	/// Distinct single-bit values, so several flags can be combined into one byte with | and tested
	/// with &amp;.
	/// </summary>
	public static readonly byte m_blocked = 1;
	public static readonly byte m_building = 2;
	public static readonly byte m_musicMark = 4;
	public static readonly byte m_showName = 8;
    public static readonly byte m_notSpawn = 16;

    public string musicName = "";
	public string ambientName = "";
}
