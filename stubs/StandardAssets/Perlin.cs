// Stand-in for the engine package's Perlin class: 3D gradient noise. Each whole-number lattice
// point has a pseudo-random gradient; the value is the smooth blend of the eight corners' dot
// products, so it is 0 on whole-number points and stays within about -1..1.
using UnityEngine;

public class Perlin
{
	static readonly Vector3[] gradients = {
		new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0),
		new Vector3(1, 0, 1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1),
		new Vector3(0, 1, 1), new Vector3(0, -1, 1), new Vector3(0, 1, -1), new Vector3(0, -1, -1),
	};

	readonly int[] permutation = new int[512];

	public Perlin()
	{
		System.Random random = new System.Random(1);
		int[] p = new int[256];
		for (int i = 0; i < 256; i++)
			p[i] = i;
		for (int i = 255; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int t = p[i]; p[i] = p[j]; p[j] = t;
		}
		for (int i = 0; i < 512; i++)
			permutation[i] = p[i & 255];
	}

	static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }

	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

	float Corner(int x, int y, int z, float dx, float dy, float dz)
	{
		Vector3 g = gradients[permutation[permutation[permutation[x & 255] + (y & 255)] + (z & 255)] % 12];
		return g.x * dx + g.y * dy + g.z * dz;
	}

	public float Noise(float x, float y, float z)
	{
		int x0 = (int)System.Math.Floor(x);
		int y0 = (int)System.Math.Floor(y);
		int z0 = (int)System.Math.Floor(z);
		float fx = x - x0, fy = y - y0, fz = z - z0;
		float u = Fade(fx), v = Fade(fy), w = Fade(fz);
		float x00 = Lerp(Corner(x0, y0, z0, fx, fy, fz), Corner(x0 + 1, y0, z0, fx - 1, fy, fz), u);
		float x10 = Lerp(Corner(x0, y0 + 1, z0, fx, fy - 1, fz), Corner(x0 + 1, y0 + 1, z0, fx - 1, fy - 1, fz), u);
		float x01 = Lerp(Corner(x0, y0, z0 + 1, fx, fy, fz - 1), Corner(x0 + 1, y0, z0 + 1, fx - 1, fy, fz - 1), u);
		float x11 = Lerp(Corner(x0, y0 + 1, z0 + 1, fx, fy - 1, fz - 1), Corner(x0 + 1, y0 + 1, z0 + 1, fx - 1, fy - 1, fz - 1), u);
		return Lerp(Lerp(x00, x10, v), Lerp(x01, x11, v), w);
	}
}
