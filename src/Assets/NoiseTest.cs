/*
 * Generates a two-channel resource texture from layered noise when the scene starts and again on
 * each left mouse click. Generate builds one combined noise source and samples it twice over
 * different planar regions, giving a silica map and a metal map of the same size. Both maps are
 * thresholded and rescaled, then packed into a texture that replaces the previous one on the
 * cube's material. If shouldSave is set, the texture is also written as a PNG file.
 */
using UnityEngine;
using System.IO;

public class NoiseTest : MonoBehaviour
{
    public int mapSizeX = 256;
    public int mapSizeY = 256;
    public float sampleSizeX = 4.0f;
    public float sampleSizeY = 4.0f;
    public float sampleOffsetX = 2.0f;
    public float sampleOffsetY = 1.0f;
    public double perlinFreq;
    public double frequency;
    public double lacunarity;
    public int persistence;
    public int octaves;
    public int seed;
    public float resourceGenCutoff = 0.8f;
    public Color[] heatmapColours;
    public Color[] silicaHeatmapColours;
    public Renderer cubeRenderer;

    public bool shouldSave = false;

    Texture2D texture;

    void Start()
    {

        Generate();

    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Generate();
        }
    }

    void Generate()
    {
        // The seed is the current wall-clock second, so every seed falls in 0 to 59.
        seed = System.DateTime.Now.Second;

        LibNoise.Unity.Generator.Perlin perlinNoise = new LibNoise.Unity.Generator.Perlin(perlinFreq, lacunarity, persistence, octaves, seed, LibNoise.Unity.QualityMode.High);
        LibNoise.Unity.Generator.RiggedMultifractal multiNoise = new LibNoise.Unity.Generator.RiggedMultifractal(frequency, lacunarity, octaves, seed, LibNoise.Unity.QualityMode.High);
        // Both maps sample this same sum of Perlin and ridged multifractal noise and differ only
        // by the region they read.
        LibNoise.Unity.ModuleBase combinedNoise = new LibNoise.Unity.Operator.Add(perlinNoise, multiNoise);

        LibNoise.Unity.Noise2D criticalNoiseMap = new LibNoise.Unity.Noise2D(mapSizeX, mapSizeY, combinedNoise);

        // Samples the rectangle from (2,1) to (6,5) with the default fields.
        criticalNoiseMap.GeneratePlanar(sampleOffsetX, sampleOffsetX + sampleSizeX, sampleOffsetY, sampleOffsetY + sampleSizeY);
        float[,] criticalFloatMap = criticalNoiseMap.GetData();

        LibNoise.Unity.Noise2D redNoiseMap = new LibNoise.Unity.Noise2D(mapSizeX, mapSizeY, combinedNoise);


        // Both random factors come from the range sampleOffsetX to five times sampleOffsetX, so
        // with defaults the red region's left edge lands between 4 and 20.
        float randRedHorzOffset = UnityEngine.Random.Range(sampleOffsetX, sampleOffsetX * 5);
        float randRedVertOffset = UnityEngine.Random.Range(sampleOffsetX, sampleOffsetX * 5);

        redNoiseMap.GeneratePlanar(sampleOffsetX * randRedHorzOffset, sampleOffsetX * randRedHorzOffset + sampleSizeX,
            sampleOffsetY * randRedVertOffset, sampleOffsetY * randRedVertOffset + sampleSizeY);
        float[,] redFloatMap = redNoiseMap.GetData();

        Texture2D newTexture = new Texture2D(mapSizeX, mapSizeY);
        Color[] colours = new Color[newTexture.width * newTexture.height];
        for (int i = 0; i < colours.Length; i++)
        {
            // Converts the flat pixel index into a column and a row, e.g. width 256 and i = 513
            // give y = 2, x = 1.
            int y = Mathf.FloorToInt(i / (float)newTexture.width);
            int x = i % newTexture.width;

            float silicaValue = criticalFloatMap[x, y];
            float metalValue = redFloatMap[x, y];

            // Values below the cutoff become 0 and the rest are stretched from the cutoff upward,
            // e.g. cutoff 0.8 and value 0.9 give 0.5.
            silicaValue = (silicaValue < resourceGenCutoff) ? 0.0f : (silicaValue - resourceGenCutoff) / (1.0f - resourceGenCutoff);
            metalValue = (metalValue < resourceGenCutoff) ? 0.0f : (metalValue - resourceGenCutoff) / (1.0f - resourceGenCutoff);

            // Silica goes in red and metal in blue, and alpha takes the stronger of the two so
            // pixels with neither resource are fully transparent.
            colours[i] = new Color(silicaValue, 0.0f, metalValue, Mathf.Max(silicaValue, metalValue));
        }
        newTexture.SetPixels(colours);
        newTexture.Apply();


        // Each call creates a new texture, so the previous one is destroyed here before its
        // reference is overwritten.
        if (texture != null)
            Destroy(texture);
        texture = newTexture;
        cubeRenderer.material.mainTexture = newTexture;

        byte[] textureData = newTexture.EncodeToPNG();
        if(shouldSave)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(Application.persistentDataPath + "/pelbebexresources.png", FileMode.Create)))
            {
                writer.Write(textureData);
            }
        }
    }
}
