using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// Grid path search over the region's blocks for an entity of a given size. Nodes are the
    /// lower-left block of the entity's footprint, as Entity.GetStartCoordinates gives it. The
    /// entity walks along supported cells, jumps up to its jump height (moving at most one block
    /// sideways at the top), and falls one block down per block sideways. Callers poll isDone and
    /// then read path: the nodes from start to end, or null when there is no route.
    /// </summary>
    public class PathFinderRequest
    {
        /// <summary>Searches stop after this many expanded nodes, so an unreachable goal costs a bounded time.</summary>
        private const int MaxExpandedNodes = 20000;
        private const float LiquidMassToSwim = 20;

        private enum Cell : byte
        {
            Free,
            Platform,
            Solid
        }

        public bool isDone = true;
        public List<Vector2i> path;

        private int width;
        private int height;
        private int jumpHeight;
        private bool dropThroughPlatforms;
        private bool swim;

        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        private readonly Dictionary<long, bool> liquid = new Dictionary<long, bool>();
        private readonly Dictionary<long, long> cameFrom = new Dictionary<long, long>();
        private readonly Dictionary<long, int> cost = new Dictionary<long, int>();
        private readonly List<KeyValuePair<int, long>> open = new List<KeyValuePair<int, long>>();

        /// <summary>
        /// Finds a route from start to end. With approximate set, an unreachable end gives the route to
        /// the reached node closest to it instead of null. dropThroughPlatforms lets the route go down
        /// through platforms; swim lets it rise through liquid.
        /// </summary>
        public void DoRequest(Vector2i start, Vector2i end, int width, int height, int jumpHeight, bool approximate = false, bool dropThroughPlatforms = false, bool swim = false)
        {
            isDone = false;
            this.width = Mathf.Max(1, width);
            this.height = Mathf.Max(1, height);
            this.jumpHeight = Mathf.Max(0, jumpHeight);
            this.dropThroughPlatforms = dropThroughPlatforms;
            this.swim = swim;

            path = Search(start, end, approximate);

            cells.Clear();
            liquid.Clear();
            cameFrom.Clear();
            cost.Clear();
            open.Clear();
            isDone = true;
        }

        private List<Vector2i> Search(Vector2i start, Vector2i end, bool approximate)
        {
            long startKey = Key(start.x, start.y);
            long endKey = Key(end.x, end.y);

            cost[startKey] = 0;
            cameFrom[startKey] = startKey;
            Push(Heuristic(start.x, start.y, end), startKey);

            long closest = startKey;
            int closestDistance = Heuristic(start.x, start.y, end);
            int expanded = 0;

            while (open.Count > 0 && expanded < MaxExpandedNodes)
            {
                KeyValuePair<int, long> top = Pop();
                long current = top.Value;
                int x = KeyX(current);
                int y = KeyY(current);
                int currentCost = cost[current];

                // A stale entry: the node was reached more cheaply after it was queued.
                if (top.Key - Heuristic(x, y, end) > currentCost)
                {
                    continue;
                }

                if (current == endKey)
                {
                    return BuildPath(current);
                }

                expanded++;

                int distance = Heuristic(x, y, end);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = current;
                }

                if (IsSupported(x, y))
                {
                    // Walk one block to either side; walking off an edge leads to a falling node.
                    TryAdd(current, currentCost, x - 1, y, 1, end);
                    TryAdd(current, currentCost, x + 1, y, 1, end);

                    // Jump straight up to the jump height, ending at most one block to either side.
                    for (int h = 1; h <= jumpHeight; h++)
                    {
                        if (!Fits(x, y + h))
                        {
                            break;
                        }

                        TryAdd(current, currentCost, x, y + h, h + 1, end);
                        TryAdd(current, currentCost, x - 1, y + h, h + 2, end);
                        TryAdd(current, currentCost, x + 1, y + h, h + 2, end);
                    }

                    // Down through a platform underfoot.
                    if (dropThroughPlatforms && IsOnPlatformOnly(x, y))
                    {
                        TryAdd(current, currentCost, x, y - 1, 1, end);
                    }
                }
                else
                {
                    // Falling: straight down, or down and one block to a side.
                    if (Fits(x, y - 1))
                    {
                        TryAdd(current, currentCost, x, y - 1, 1, end);
                        TryAdd(current, currentCost, x - 1, y - 1, 2, end);
                        TryAdd(current, currentCost, x + 1, y - 1, 2, end);
                    }
                }

                // In liquid the entity swims in any direction.
                if (swim && InLiquid(x, y))
                {
                    TryAdd(current, currentCost, x, y + 1, 2, end);
                    TryAdd(current, currentCost, x, y - 1, 2, end);
                    TryAdd(current, currentCost, x - 1, y, 2, end);
                    TryAdd(current, currentCost, x + 1, y, 2, end);
                }
            }

            if (approximate && closest != startKey)
            {
                return BuildPath(closest);
            }

            return null;
        }

        private void TryAdd(long from, int fromCost, int x, int y, int stepCost, Vector2i end)
        {
            if (!Fits(x, y))
            {
                return;
            }

            long key = Key(x, y);
            int newCost = fromCost + stepCost;
            int known;

            if (cost.TryGetValue(key, out known) && known <= newCost)
            {
                return;
            }

            cost[key] = newCost;
            cameFrom[key] = from;
            Push(newCost + Heuristic(x, y, end), key);
        }

        private List<Vector2i> BuildPath(long last)
        {
            List<Vector2i> result = new List<Vector2i>();
            long current = last;

            while (true)
            {
                result.Add(new Vector2i(KeyX(current), KeyY(current)));
                long previous = cameFrom[current];
                if (previous == current)
                {
                    break;
                }
                current = previous;
            }

            result.Reverse();
            return result;
        }

        /// <summary>The whole footprint is free of solid blocks; platforms can be passed through.</summary>
        private bool Fits(int x, int y)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (GetCell(x + i, y + j) == Cell.Solid)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>Standing on a block or platform under any column of the footprint, or swimming.</summary>
        private bool IsSupported(int x, int y)
        {
            for (int i = 0; i < width; i++)
            {
                if (GetCell(x + i, y - 1) != Cell.Free)
                {
                    return true;
                }
            }

            return swim && InLiquid(x, y);
        }

        private bool IsOnPlatformOnly(int x, int y)
        {
            bool platform = false;

            for (int i = 0; i < width; i++)
            {
                Cell cell = GetCell(x + i, y - 1);
                if (cell == Cell.Solid)
                {
                    return false;
                }
                if (cell == Cell.Platform)
                {
                    platform = true;
                }
            }

            return platform;
        }

        private bool InLiquid(int x, int y)
        {
            long key = Key(x, y);
            bool value;

            if (!liquid.TryGetValue(key, out value))
            {
                value = false;
                if (x >= 0 && y >= 0)
                {
                    ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(x, y);
                    value = chunkBlock.chunk != null && chunkBlock.chunk.liquidMass[chunkBlock.x, chunkBlock.y] > LiquidMassToSwim;
                }
                liquid[key] = value;
            }

            return value;
        }

        /// <summary>Cells left of or below the region are solid.</summary>
        private Cell GetCell(int x, int y)
        {
            long key = Key(x, y);
            Cell cell;

            if (!cells.TryGetValue(key, out cell))
            {
                if (x < 0 || y < 0 || x >= Region.Instance.width)
                {
                    cell = Cell.Solid;
                }
                else if (Region.Instance.IsBlock(x, y))
                {
                    cell = Cell.Solid;
                }
                else if (Region.Instance.IsPlatform(x, y))
                {
                    cell = Cell.Platform;
                }
                else
                {
                    cell = Cell.Free;
                }
                cells[key] = cell;
            }

            return cell;
        }

        private static int Heuristic(int x, int y, Vector2i end)
        {
            return Mathf.Abs(end.x - x) + Mathf.Abs(end.y - y);
        }

        private static long Key(int x, int y)
        {
            return ((long)x << 32) | (uint)y;
        }

        private static int KeyX(long key)
        {
            return (int)(key >> 32);
        }

        private static int KeyY(long key)
        {
            return (int)(key & 0xFFFFFFFF);
        }

        // Binary min-heap ordered by estimated total cost.
        private void Push(int priority, long key)
        {
            open.Add(new KeyValuePair<int, long>(priority, key));
            int i = open.Count - 1;

            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (open[parent].Key <= open[i].Key)
                {
                    break;
                }
                KeyValuePair<int, long> swap = open[parent];
                open[parent] = open[i];
                open[i] = swap;
                i = parent;
            }
        }

        private KeyValuePair<int, long> Pop()
        {
            KeyValuePair<int, long> top = open[0];
            int last = open.Count - 1;
            open[0] = open[last];
            open.RemoveAt(last);

            int i = 0;
            while (true)
            {
                int left = i * 2 + 1;
                int right = left + 1;
                int smallest = i;

                if (left < open.Count && open[left].Key < open[smallest].Key)
                {
                    smallest = left;
                }
                if (right < open.Count && open[right].Key < open[smallest].Key)
                {
                    smallest = right;
                }
                if (smallest == i)
                {
                    break;
                }
                KeyValuePair<int, long> swap = open[smallest];
                open[smallest] = open[i];
                open[i] = swap;
                i = smallest;
            }

            return top;
        }
    }
}
