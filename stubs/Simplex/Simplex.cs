// Stand-in for the Simplex noise class the game calls: 1D and 2D simplex noise in -1..1 with a settable seed.
using System;

public static class Simplex
{
	static int seed;
	static byte[] perm = BuildPermutation(0);

	static readonly float[,] grad2 = {
		{1, 1}, {-1, 1}, {1, -1}, {-1, -1},
		{1, 0}, {-1, 0}, {0, 1}, {0, -1}
	};

	// Setting the seed rebuilds the permutation table, so the same seed gives the same noise.
	public static int Seed
	{
		get { return seed; }
		set
		{
			seed = value;
			perm = BuildPermutation(value);
		}
	}

	static byte[] BuildPermutation(int s)
	{
		byte[] p = new byte[256];
		for (int i = 0; i < 256; i++)
			p[i] = (byte)i;
		Random random = new Random(s);
		for (int i = 255; i > 0; i--)
		{
			int j = random.Next(i + 1);
			byte t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		byte[] doubled = new byte[512];
		for (int i = 0; i < 512; i++)
			doubled[i] = p[i & 255];
		return doubled;
	}

	static int FastFloor(float x)
	{
		int xi = (int)x;
		return x < xi ? xi - 1 : xi;
	}

	static float Grad1(int hash, float x)
	{
		int h = hash & 15;
		float grad = 1.0f + (h & 7);
		if ((h & 8) != 0)
			grad = -grad;
		return grad * x;
	}

	// 1D simplex noise, in -1..1.
	public static float Generate(float x)
	{
		byte[] p = perm;
		int i0 = FastFloor(x);
		int i1 = i0 + 1;
		float x0 = x - i0;
		float x1 = x0 - 1.0f;

		float t0 = 1.0f - x0 * x0;
		t0 *= t0;
		float n0 = t0 * t0 * Grad1(p[i0 & 255], x0);

		float t1 = 1.0f - x1 * x1;
		t1 *= t1;
		float n1 = t1 * t1 * Grad1(p[i1 & 255], x1);

		// The raw sum peaks near 2.53; 0.395 brings it into -1..1.
		return 0.395f * (n0 + n1);
	}

	// 2D simplex noise, in -1..1.
	public static float Generate(float x, float y)
	{
		byte[] p = perm;
		const float F2 = 0.366025403f; // (sqrt(3) - 1) / 2
		const float G2 = 0.211324865f; // (3 - sqrt(3)) / 6

		float s = (x + y) * F2;
		int i = FastFloor(x + s);
		int j = FastFloor(y + s);
		float t = (i + j) * G2;
		float x0 = x - (i - t);
		float y0 = y - (j - t);

		int i1, j1;
		if (x0 > y0) { i1 = 1; j1 = 0; }
		else { i1 = 0; j1 = 1; }

		float x1 = x0 - i1 + G2;
		float y1 = y0 - j1 + G2;
		float x2 = x0 - 1.0f + 2.0f * G2;
		float y2 = y0 - 1.0f + 2.0f * G2;

		int ii = i & 255;
		int jj = j & 255;

		float n0 = Corner(p[ii + p[jj]], x0, y0);
		float n1 = Corner(p[ii + i1 + p[jj + j1]], x1, y1);
		float n2 = Corner(p[ii + 1 + p[jj + 1]], x2, y2);

		return 70.0f * (n0 + n1 + n2);
	}

	static float Corner(int hash, float x, float y)
	{
		float t = 0.5f - x * x - y * y;
		if (t < 0)
			return 0;
		int h = hash & 7;
		t *= t;
		return t * t * (grad2[h, 0] * x + grad2[h, 1] * y);
	}
}
