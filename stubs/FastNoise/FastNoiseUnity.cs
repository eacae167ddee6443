// Stand-in for the FastNoise library's FastNoiseUnity component: the inspector settings of one
// named noise and the FastNoise built from them.
using UnityEngine;

public class FastNoiseUnity : MonoBehaviour
{
    FastNoise noise = new FastNoise();

    /// <summary>
    /// The noise with the fields' current settings; its seed stays as last set.
    /// </summary>
    public FastNoise fastNoise
    {
        get
        {
            ApplySettings();
            return noise;
        }
    }

    public string noiseName = "Default Noise";
    public float frequency = 0.01f;
    public FastNoise.Interp interp = FastNoise.Interp.Quintic;
    public FastNoise.NoiseType noiseType = FastNoise.NoiseType.Simplex;
    public int octaves = 3;
    public float lacunarity = 2f;
    public float gain = 0.5f;
    public FastNoise.FractalType fractalType = FastNoise.FractalType.FBM;
    public FastNoise.CellularDistanceFunction cellularDistanceFunction = FastNoise.CellularDistanceFunction.Euclidean;
    public FastNoise.CellularReturnType cellularReturnType = FastNoise.CellularReturnType.CellValue;
    public FastNoiseUnity cellularNoiseLookup;
    public int cellularDistanceIndex0 = 0;
    public int cellularDistanceIndex1 = 1;
    public float cellularJitter = 0.45f;
    public float gradientPerturbAmp = 1f;

    void ApplySettings()
    {
        noise.SetFrequency(frequency);
        noise.SetInterp(interp);
        noise.SetNoiseType(noiseType);
        noise.SetFractalOctaves(octaves);
        noise.SetFractalLacunarity(lacunarity);
        noise.SetFractalGain(gain);
        noise.SetFractalType(fractalType);
        noise.SetCellularDistanceFunction(cellularDistanceFunction);
        noise.SetCellularReturnType(cellularReturnType);
        noise.SetCellularJitter(cellularJitter);
        noise.SetCellularDistance2Indicies(cellularDistanceIndex0, cellularDistanceIndex1);
        if (cellularNoiseLookup)
            noise.SetCellularNoiseLookup(cellularNoiseLookup.fastNoise);
        noise.SetGradientPerturbAmp(gradientPerturbAmp);
    }
}
