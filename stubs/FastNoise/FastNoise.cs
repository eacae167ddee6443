// Stand-in for the FastNoise library's FastNoise class: seeded 3D coherent noise (value, gradient,
// simplex, cubic, cellular and white), plain or fractal, from about -1 to 1. Written from the
// library's documented settings; the hashing and scaling are this file's own. GetNoise reads only
// the instance's settings, so separate instances may be used on separate threads.
using System;
using System.Runtime.CompilerServices;

public class FastNoise
{
    public enum NoiseType { Value, ValueFractal, Perlin, PerlinFractal, Simplex, SimplexFractal, Cellular, WhiteNoise, Cubic, CubicFractal }
    public enum Interp { Linear, Hermite, Quintic }
    public enum FractalType { FBM, Billow, RigidMulti }
    public enum CellularDistanceFunction { Euclidean, Manhattan, Natural }
    public enum CellularReturnType { CellValue, NoiseLookup, Distance, Distance2, Distance2Add, Distance2Sub, Distance2Mul, Distance2Div }

    int seed = 1337;
    float frequency = 0.01f;
    Interp interp = Interp.Quintic;
    NoiseType noiseType = NoiseType.Simplex;
    int octaves = 3;
    float lacunarity = 2f;
    float gain = 0.5f;
    FractalType fractalType = FractalType.FBM;
    CellularDistanceFunction cellularDistanceFunction = CellularDistanceFunction.Euclidean;
    CellularReturnType cellularReturnType = CellularReturnType.CellValue;
    float cellularJitter = 0.45f;
    int cellularDistanceIndex0 = 0;
    int cellularDistanceIndex1 = 1;
    FastNoise cellularNoiseLookup;
    float gradientPerturbAmp = 1f;

    // Directions to the midpoints of a cube's 12 edges.
    static readonly float[] GradX = { 1, -1, 1, -1, 1, -1, 1, -1, 0, 0, 0, 0 };
    static readonly float[] GradY = { 1, 1, -1, -1, 0, 0, 0, 0, 1, -1, 1, -1 };
    static readonly float[] GradZ = { 0, 0, 0, 0, 1, 1, -1, -1, 1, 1, -1, -1 };

    public FastNoise(int seed = 1337)
    {
        this.seed = seed;
    }

    public void SetSeed(int value) { seed = value; }
    public int GetSeed() { return seed; }
    public void SetFrequency(float value) { frequency = value; }
    public void SetInterp(Interp value) { interp = value; }
    public void SetNoiseType(NoiseType value) { noiseType = value; }
    public void SetFractalOctaves(int value) { octaves = value; }
    public void SetFractalLacunarity(float value) { lacunarity = value; }
    public void SetFractalGain(float value) { gain = value; }
    public void SetFractalType(FractalType value) { fractalType = value; }
    public void SetCellularDistanceFunction(CellularDistanceFunction value) { cellularDistanceFunction = value; }
    public void SetCellularReturnType(CellularReturnType value) { cellularReturnType = value; }
    public void SetCellularJitter(float value) { cellularJitter = value; }
    public void SetCellularNoiseLookup(FastNoise value) { cellularNoiseLookup = value; }

    /// <summary>
    /// Which of the nearest distances (0 nearest .. 3) the Distance2 return types combine.
    /// </summary>
    public void SetCellularDistance2Indicies(int index0, int index1)
    {
        cellularDistanceIndex0 = Math.Min(Math.Max(Math.Min(index0, index1), 0), 3);
        cellularDistanceIndex1 = Math.Min(Math.Max(Math.Max(index0, index1), 0), 3);
    }

    /// <summary>
    /// Stored for the gradient perturb step, which GetNoise itself does not apply.
    /// </summary>
    public void SetGradientPerturbAmp(float value) { gradientPerturbAmp = value; }

    public float GetNoise(float x, float y, float z)
    {
        x *= frequency;
        y *= frequency;
        z *= frequency;
        switch (noiseType)
        {
            case NoiseType.Value: return Value(seed, x, y, z);
            case NoiseType.ValueFractal: return Fractal(x, y, z);
            case NoiseType.Perlin: return Perlin(seed, x, y, z);
            case NoiseType.PerlinFractal: return Fractal(x, y, z);
            case NoiseType.Simplex: return Simplex(seed, x, y, z);
            case NoiseType.SimplexFractal: return Fractal(x, y, z);
            case NoiseType.Cellular: return Cellular(x, y, z);
            case NoiseType.WhiteNoise: return White(x, y, z);
            case NoiseType.Cubic: return Cubic(seed, x, y, z);
            default: return Fractal(x, y, z);
        }
    }

    float Single(int octaveSeed, float x, float y, float z)
    {
        switch (noiseType)
        {
            case NoiseType.ValueFractal: return Value(octaveSeed, x, y, z);
            case NoiseType.PerlinFractal: return Perlin(octaveSeed, x, y, z);
            case NoiseType.SimplexFractal: return Simplex(octaveSeed, x, y, z);
            default: return Cubic(octaveSeed, x, y, z);
        }
    }

    /// <summary>
    /// Sums the octaves, each at lacunarity times the frequency and gain times the amplitude of
    /// the one before, and divides by the summed amplitudes to stay within -1..1.
    /// </summary>
    float Fractal(float x, float y, float z)
    {
        float sum = 0f;
        float amplitude = 1f;
        float total = 0f;
        for (int i = 0; i < octaves; i++)
        {
            float n = Single(seed + i, x, y, z);
            // Billow gives the same per-octave value as the library. For RigidMulti, the library
            // instead starts from 1 minus the first octave's absolute value and subtracts, for
            // each later octave, 1 minus its absolute value times its amplitude. It returns that
            // sum without dividing by the summed amplitudes, so its output differs from this
            // blend.
            if (fractalType == FractalType.Billow)
                n = Math.Abs(n) * 2f - 1f;
            else if (fractalType == FractalType.RigidMulti)
                n = 1f - Math.Abs(n) * 2f;
            sum += n * amplitude;
            total += amplitude;
            amplitude *= gain;
            x *= lacunarity;
            y *= lacunarity;
            z *= lacunarity;
        }
        return total > 0f ? sum / total : 0f;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static uint Hash(int seed, int x, int y, int z)
    {
        unchecked
        {
            return Mix((uint)seed * 0x9E3779B1u ^ (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ (uint)z * 0xCB1AB31Fu);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static uint Mix(uint h)
    {
        unchecked
        {
            h ^= h >> 16;
            h *= 0x7FEB352Du;
            h ^= h >> 15;
            h *= 0x846CA68Bu;
            h ^= h >> 16;
            return h;
        }
    }

    // -1..1 from a hash.
    static float HashValue(uint h)
    {
        return (h >> 8) * (2f / 16777215f) - 1f;
    }

    static int Floor(float f)
    {
        return f >= 0f ? (int)f : (int)f - 1;
    }

    float Fade(float t)
    {
        switch (interp)
        {
            case Interp.Linear: return t;
            case Interp.Hermite: return t * t * (3f - 2f * t);
            default: return t * t * t * (t * (t * 6f - 15f) + 10f);
        }
    }

    static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    float Value(int s, float x, float y, float z)
    {
        int x0 = Floor(x), y0 = Floor(y), z0 = Floor(z);
        float u = Fade(x - x0), v = Fade(y - y0), w = Fade(z - z0);
        float a = Lerp(HashValue(Hash(s, x0, y0, z0)), HashValue(Hash(s, x0 + 1, y0, z0)), u);
        float b = Lerp(HashValue(Hash(s, x0, y0 + 1, z0)), HashValue(Hash(s, x0 + 1, y0 + 1, z0)), u);
        float c = Lerp(HashValue(Hash(s, x0, y0, z0 + 1)), HashValue(Hash(s, x0 + 1, y0, z0 + 1)), u);
        float d = Lerp(HashValue(Hash(s, x0, y0 + 1, z0 + 1)), HashValue(Hash(s, x0 + 1, y0 + 1, z0 + 1)), u);
        return Lerp(Lerp(a, b, v), Lerp(c, d, v), w);
    }

    static float GradDot(int s, int xi, int yi, int zi, float dx, float dy, float dz)
    {
        int g = (int)((Hash(s, xi, yi, zi) >> 8) % 12u);
        return GradX[g] * dx + GradY[g] * dy + GradZ[g] * dz;
    }

    float Perlin(int s, float x, float y, float z)
    {
        int x0 = Floor(x), y0 = Floor(y), z0 = Floor(z);
        float dx = x - x0, dy = y - y0, dz = z - z0;
        float u = Fade(dx), v = Fade(dy), w = Fade(dz);
        float a = Lerp(GradDot(s, x0, y0, z0, dx, dy, dz), GradDot(s, x0 + 1, y0, z0, dx - 1, dy, dz), u);
        float b = Lerp(GradDot(s, x0, y0 + 1, z0, dx, dy - 1, dz), GradDot(s, x0 + 1, y0 + 1, z0, dx - 1, dy - 1, dz), u);
        float c = Lerp(GradDot(s, x0, y0, z0 + 1, dx, dy, dz - 1), GradDot(s, x0 + 1, y0, z0 + 1, dx - 1, dy, dz - 1), u);
        float d = Lerp(GradDot(s, x0, y0 + 1, z0 + 1, dx, dy - 1, dz - 1), GradDot(s, x0 + 1, y0 + 1, z0 + 1, dx - 1, dy - 1, dz - 1), u);
        return Lerp(Lerp(a, b, v), Lerp(c, d, v), w);
    }

    /// <summary>
    /// Simplex noise: the sum of the falloff-weighted gradients of the four corners of the
    /// tetrahedron holding the point, on a skewed lattice.
    /// </summary>
    static float Simplex(int s, float x, float y, float z)
    {
        const float skew = 1f / 3f;
        const float unskew = 1f / 6f;
        float t = (x + y + z) * skew;
        int i = Floor(x + t), j = Floor(y + t), k = Floor(z + t);
        t = (i + j + k) * unskew;
        float x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);

        // Corner order follows the point's coordinates from largest to smallest.
        int i1, j1, k1, i2, j2, k2;
        if (x0 >= y0)
        {
            if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
            else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
        }
        else
        {
            if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
            else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
            else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        }

        float sum = Corner(s, i, j, k, x0, y0, z0)
            + Corner(s, i + i1, j + j1, k + k1, x0 - i1 + unskew, y0 - j1 + unskew, z0 - k1 + unskew)
            + Corner(s, i + i2, j + j2, k + k2, x0 - i2 + 2f * unskew, y0 - j2 + 2f * unskew, z0 - k2 + 2f * unskew)
            + Corner(s, i + 1, j + 1, k + 1, x0 - 1f + 3f * unskew, y0 - 1f + 3f * unskew, z0 - 1f + 3f * unskew);
        return sum * 32f;
    }

    static float Corner(int s, int xi, int yi, int zi, float dx, float dy, float dz)
    {
        float f = 0.6f - dx * dx - dy * dy - dz * dz;
        if (f <= 0f)
            return 0f;
        f *= f;
        return f * f * GradDot(s, xi, yi, zi, dx, dy, dz);
    }

    /// <summary>
    /// Value noise blended by cubic curves through four lattice values on each axis. The 64 lattice
    /// values hash as Hash does, with each axis's part of the hash worked out once.
    /// </summary>
    static float Cubic(int s, float x, float y, float z)
    {
        int x1 = Floor(x), y1 = Floor(y), z1 = Floor(z);
        float u = x - x1, v = y - y1, w = z - z1;
        unchecked
        {
            uint hs = (uint)s * 0x9E3779B1u;
            uint hx0 = (uint)(x1 - 1) * 0x8DA6B343u, hx1 = (uint)x1 * 0x8DA6B343u;
            uint hx2 = (uint)(x1 + 1) * 0x8DA6B343u, hx3 = (uint)(x1 + 2) * 0x8DA6B343u;
            Span<float> zs = stackalloc float[4];
            Span<float> ys = stackalloc float[4];
            for (int dz = 0; dz < 4; dz++)
            {
                uint hz = hs ^ (uint)(z1 + dz - 1) * 0xCB1AB31Fu;
                for (int dy = 0; dy < 4; dy++)
                {
                    uint h = hz ^ (uint)(y1 + dy - 1) * 0xD8163841u;
                    ys[dy] = CubicBlend(HashValue(Mix(h ^ hx0)), HashValue(Mix(h ^ hx1)), HashValue(Mix(h ^ hx2)),
                        HashValue(Mix(h ^ hx3)), u);
                }
                zs[dz] = CubicBlend(ys[0], ys[1], ys[2], ys[3], v);
            }
            // Blends of blends rarely come near -1..1; this scale brings them to about that range.
            return CubicBlend(zs[0], zs[1], zs[2], zs[3], w) * 0.75f;
        }
    }

    static float CubicBlend(float a, float b, float c, float d, float t)
    {
        return b + 0.5f * t * (c - a + t * (2f * a - 5f * b + 4f * c - d + t * (3f * (b - c) + d - a)));
    }

    float White(float x, float y, float z)
    {
        return HashValue(Hash(seed, BitConverter.SingleToInt32Bits(x), BitConverter.SingleToInt32Bits(y), BitConverter.SingleToInt32Bits(z)));
    }

    /// <summary>
    /// One feature point per lattice cell, moved off the cell centre by up to the jitter; returns
    /// the nearest point's value, a lookup of another noise there, or its distances.
    /// </summary>
    float Cellular(float x, float y, float z)
    {
        int cx = Floor(x), cy = Floor(y), cz = Floor(z);
        Span<float> distances = stackalloc float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue };
        uint nearestHash = 0;
        float nearestX = 0f, nearestY = 0f, nearestZ = 0f;
        for (int i = cx - 1; i <= cx + 1; i++)
        {
            for (int j = cy - 1; j <= cy + 1; j++)
            {
                for (int k = cz - 1; k <= cz + 1; k++)
                {
                    uint h = Hash(seed, i, j, k);
                    float px = i + 0.5f + HashValue(h) * cellularJitter;
                    float py = j + 0.5f + HashValue(h * 0x2C1B3C6Du + 1u) * cellularJitter;
                    float pz = k + 0.5f + HashValue(h * 0x297A2D39u + 2u) * cellularJitter;
                    float dx = px - x, dy = py - y, dz = pz - z;
                    float d;
                    if (cellularDistanceFunction == CellularDistanceFunction.Manhattan)
                        d = Math.Abs(dx) + Math.Abs(dy) + Math.Abs(dz);
                    else if (cellularDistanceFunction == CellularDistanceFunction.Natural)
                        d = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz) + (Math.Abs(dx) + Math.Abs(dy) + Math.Abs(dz)) * 0.5f;
                    else
                        d = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    if (d < distances[0])
                    {
                        nearestHash = h;
                        nearestX = px;
                        nearestY = py;
                        nearestZ = pz;
                    }
                    // Keeps the four smallest distances in order.
                    for (int n = 3; n >= 0; n--)
                    {
                        if (d < distances[n])
                        {
                            if (n < 3)
                                distances[n + 1] = distances[n];
                            distances[n] = d;
                        }
                    }
                }
            }
        }

        float d0 = distances[cellularDistanceIndex0];
        float d1 = distances[cellularDistanceIndex1];
        switch (cellularReturnType)
        {
            case CellularReturnType.CellValue:
                return HashValue(nearestHash);
            case CellularReturnType.NoiseLookup:
                if (cellularNoiseLookup == null)
                    return 0f;
                return cellularNoiseLookup.GetNoise(nearestX / frequency, nearestY / frequency, nearestZ / frequency);
            case CellularReturnType.Distance:
                return distances[0] - 1f;
            case CellularReturnType.Distance2:
                return d1 - 1f;
            case CellularReturnType.Distance2Add:
                return (d0 + d1) * 0.5f - 1f;
            case CellularReturnType.Distance2Sub:
                return d1 - d0 - 1f;
            case CellularReturnType.Distance2Mul:
                return d0 * d1 * 0.5f - 1f;
            default:
                return d1 > 0f ? d0 / d1 - 1f : 0f;
        }
    }
}
