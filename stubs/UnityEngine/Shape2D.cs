// Stands in for the 2D physics engine's shape geometry behind UnityEngine.Collider2D (world-space convex polygon or circle).
using System;

namespace UnityEngine
{
	/// <summary>
	/// A shape is either a circle or a polygon. SetPolygon makes the corners counter-clockwise by
	/// reversing the caller's arrays in place when the signed area is negative, then keeps those
	/// arrays. Both setters refresh the axis-aligned bounds. Contains and the polygon raycast
	/// depend on that winding: a point is inside when it is left of, or within 1e-9 of, every edge.
	/// Overlap tests the edge normals of both polygons and, against a circle, the axis to the
	/// nearest corner, keeping the smallest overlap.
	/// </summary>
	internal sealed class Shape2D
	{
		public bool circle;
		// Circle centre and radius.
		public double cx, cy, r;
		// Polygon corners counter-clockwise.
		public double[] xs, ys;
		public int count;
		public double minX, minY, maxX, maxY;

		public void SetCircle(double x, double y, double radius)
		{
			circle = true; cx = x; cy = y; r = Math.Abs(radius); count = 0;
			minX = x - r; maxX = x + r; minY = y - r; maxY = y + r;
		}

		public void SetPolygon(double[] x, double[] y)
		{
			circle = false; count = x.Length;
			double area = 0;
			for (int i = 0; i < count; i++) { int j = (i + 1) % count; area += x[i] * y[j] - x[j] * y[i]; }
			if (area < 0) { Array.Reverse(x); Array.Reverse(y); }
			xs = x; ys = y;
			minX = maxX = x[0]; minY = maxY = y[0];
			for (int i = 0; i < count; i++)
			{
				minX = Math.Min(minX, x[i]); maxX = Math.Max(maxX, x[i]);
				minY = Math.Min(minY, y[i]); maxY = Math.Max(maxY, y[i]);
			}
		}

		public bool Contains(double px, double py)
		{
			if (circle) return (px - cx) * (px - cx) + (py - cy) * (py - cy) <= r * r;
			for (int i = 0; i < count; i++)
			{
				int j = (i + 1) % count;
				double cross = (xs[j] - xs[i]) * (py - ys[i]) - (ys[j] - ys[i]) * (px - xs[i]);
				if (cross < -1e-9) return false;
			}
			return true;
		}

		// Ray (unit direction) against the shape. A ray starting inside reports t = 0 and inside = true.
		public bool Raycast(double ox, double oy, double dx, double dy, double maxT, out double t, out double nx, out double ny, out double hx, out double hy, out bool inside)
		{
			t = 0; nx = 0; ny = 0; hx = ox; hy = oy; inside = false;
			if (circle)
			{
				double fx = ox - cx, fy = oy - cy;
				double c = fx * fx + fy * fy - r * r;
				if (c <= 0) { inside = true; return true; }
				double b = fx * dx + fy * dy;
				double disc = b * b - c;
				if (disc < 0 || b > 0) return false;
				t = -b - Math.Sqrt(disc);
				if (t < 0 || t > maxT) return false;
				hx = ox + dx * t; hy = oy + dy * t;
				nx = (hx - cx) / r; ny = (hy - cy) / r;
				return true;
			}
			double lower = 0, upper = maxT;
			int index = -1;
			for (int i = 0; i < count; i++)
			{
				int j = (i + 1) % count;
				double ex = xs[j] - xs[i], ey = ys[j] - ys[i];
				// Outward normal of a counter-clockwise edge.
				double enx = ey, eny = -ex;
				double numerator = enx * (xs[i] - ox) + eny * (ys[i] - oy);
				double denominator = enx * dx + eny * dy;
				if (denominator == 0)
				{
					if (numerator < 0) return false;
				}
				else if (denominator < 0 && numerator < lower * denominator)
				{
					lower = numerator / denominator; index = i;
				}
				else if (denominator > 0 && numerator < upper * denominator)
				{
					upper = numerator / denominator;
				}
				if (upper < lower) return false;
			}
			if (index < 0)
			{
				// No entering edge ahead: the origin is inside (or on) the shape.
				if (!Contains(ox, oy)) return false;
				inside = true;
				return true;
			}
			t = lower;
			int k = (index + 1) % count;
			double ux = ys[k] - ys[index], uy = -(xs[k] - xs[index]);
			double len = Math.Sqrt(ux * ux + uy * uy);
			nx = ux / len; ny = uy / len;
			hx = ox + dx * t; hy = oy + dy * t;
			// An edge along an axis gives an exact axis normal and a point exactly on the edge.
			if (Math.Abs(nx) < 1e-7) { nx = 0; ny = Math.Sign(ny); hy = ys[index]; }
			else if (Math.Abs(ny) < 1e-7) { ny = 0; nx = Math.Sign(nx); hx = xs[index]; }
			return true;
		}

		void Project(double ax, double ay, out double min, out double max)
		{
			if (circle)
			{
				double c = cx * ax + cy * ay;
				min = c - r; max = c + r;
				return;
			}
			min = max = xs[0] * ax + ys[0] * ay;
			for (int i = 1; i < count; i++)
			{
				double p = xs[i] * ax + ys[i] * ay;
				if (p < min) min = p; else if (p > max) max = p;
			}
		}

		// Separating-axis test. depth > 0: overlap by depth along (nx, ny), which points from a to b;
		// depth <= 0: the shapes are apart by at least -depth.
		public static double Overlap(Shape2D a, Shape2D b, out double nx, out double ny)
		{
			nx = 0; ny = 1;
			if (a.circle && b.circle)
			{
				double dx = b.cx - a.cx, dy = b.cy - a.cy;
				double d = Math.Sqrt(dx * dx + dy * dy);
				if (d > 1e-12) { nx = dx / d; ny = dy / d; }
				return a.r + b.r - d;
			}
			double best = double.MaxValue;
			TestAxes(a, a, b, ref best, ref nx, ref ny);
			TestAxes(b, a, b, ref best, ref nx, ref ny);
			if (a.circle || b.circle)
			{
				Shape2D c = a.circle ? a : b, p = a.circle ? b : a;
				double bestD = double.MaxValue, vx = 0, vy = 0;
				for (int i = 0; i < p.count; i++)
				{
					double dx = p.xs[i] - c.cx, dy = p.ys[i] - c.cy, d = dx * dx + dy * dy;
					if (d < bestD) { bestD = d; vx = dx; vy = dy; }
				}
				double len = Math.Sqrt(bestD);
				if (len > 1e-12) TestAxis(vx / len, vy / len, a, b, ref best, ref nx, ref ny);
			}
			return best;
		}

		static void TestAxes(Shape2D of, Shape2D a, Shape2D b, ref double best, ref double nx, ref double ny)
		{
			if (of.circle) return;
			for (int i = 0; i < of.count; i++)
			{
				int j = (i + 1) % of.count;
				double ex = of.xs[j] - of.xs[i], ey = of.ys[j] - of.ys[i];
				double len = Math.Sqrt(ex * ex + ey * ey);
				if (len < 1e-12) continue;
				TestAxis(ey / len, -ex / len, a, b, ref best, ref nx, ref ny);
			}
		}

		static void TestAxis(double ax, double ay, Shape2D a, Shape2D b, ref double best, ref double nx, ref double ny)
		{
			a.Project(ax, ay, out double amin, out double amax);
			b.Project(ax, ay, out double bmin, out double bmax);
			double o1 = amax - bmin, o2 = bmax - amin;
			double o = Math.Min(o1, o2);
			if (o < best)
			{
				best = o;
				if (o1 < o2) { nx = ax; ny = ay; } else { nx = -ax; ny = -ay; }
			}
		}
	}
}
