/*
 * Builds a splat texture from a square height grid and copies a resource texture, spreading the
 * work over frames with coroutines that start one another. The coroutines write a status message
 * and a progress value, and Update copies these into the loading UI during play. Generate
 * allocates a grid of splatMapRes cells per side and starts SeedNoiseValues, which passes straight
 * to GenerateResourceTexture. RegenSplat starts at CreateSplatMap, which also ends by starting
 * GenerateResourceTexture. isGenerating blocks a second run from either entry point until
 * GenerateResourceTexture clears it.
 */
using UnityEngine;
using System.Collections;
using LibNoise;
using System;
using LibNoise.Generator;
using LibNoise.Operator;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class TerrainGenerator : MonoBehaviour
{
    /// <summary>
    /// CreateSplatMap resizes this texture and fills it with one pixel per grid cell.
    /// </summary>
    public Texture2D splatMap;
    public Texture2D resourceMap;

    public int splatMapRes;
    public Material terrainSplatMat;

    /// <summary>
    /// Indexed by the base ID stored under "current_base", so it needs an entry for every ID that
    /// can be stored there.
    /// </summary>
    public Texture2D[] sourceDepositTextures;

    public int maxHeight;
    public int minHeight;
    public int numSmoothingPasses;
    public int smoothRadius;
    public bool generateOnStart;
    public Text loadingBarLabel;
    public FillBar fillBar;

    public double perlinFreq;
    public double frequency;

    public double lacunarity;

    public int persistence;
    public int octaves;

    public float resourceGenCutoff;

    private bool isFinishedGenerating;
    private int curSmoothCount;

    /// <summary>
    /// CreateSplatMap reads the first four entries, each multiplied by maxHeight, as the height
    /// spans of its four blend bands.
    /// </summary>
    public float[] weights;
    /// <summary>
    /// Flattened square grid in which cell (x, z) sits at x * width + z. Both width and length are
    /// set from splatMapRes.
    /// </summary>
    private int[] data;
    private int width;
    private int length;
    private float curProgress;
    private string curLoadingMessage;
    private bool isGenerating;

    public bool saveScreenshot;

    public int mapSizeX = 1024;
    public int mapSizeY = 1024;

    public float sampleSizeX = 4;
    public float sampleSizeY = 4;

    public float sampleOffsetX = 2;
    public float sampleOffsetY = 1;

    private float[,] metalData;
    private float[,] silicaData;
    private float[,] deuteriumData;

    public float deuteriumCutoff = 0.98f;

    // Use this for initialization
    void Start()
    {
        // With no run started, the flag is set at once so Update leaves the loading UI alone.
        if (generateOnStart)
            Generate();
        else
            isFinishedGenerating = true;
    }

    // Update is called once per frame
    void Update()
    {
        // ExecuteInEditMode makes Update run in the editor as well, so this check keeps it to play
        // mode.
        if (Application.isPlaying && !isFinishedGenerating)
        {
            if (loadingBarLabel.text != curLoadingMessage)
                loadingBarLabel.text = curLoadingMessage;
            fillBar.SetFill(curProgress);
        }
    }

    public void CancelGeneration()
    {
        // isFinishedGenerating also stays false, so IsFinishedGenerating reports false until a
        // later run completes.
        isGenerating = false;
        isFinishedGenerating = false;
        StopAllCoroutines();
    }

    public void Generate()
    {
        if (!isGenerating)
        {
            isGenerating = true;
            isFinishedGenerating = false;
            // Reset so a smoothing sequence counts its passes from zero again.
            curSmoothCount = 0;
            width = splatMapRes;
            length = splatMapRes;
            data = new int[width * length];
            StartCoroutine(SeedNoiseValues());
        }
    }

    public void RegenSplat()
    {
        if (!isGenerating)
        {
            isGenerating = true;
            isFinishedGenerating = false;
            StartCoroutine(CreateSplatMap());
        }
    }

    IEnumerator SeedNoiseValues()
    {
        curLoadingMessage = "Determining habitability of area...";
        // Waiting one frame lets Update show the new message before the next step runs.
        yield return null;
        StartCoroutine(GenerateResourceTexture());
    }

    IEnumerator SeedDefaultValues()
    {
        curLoadingMessage = "Randomly seeding map...";
        curProgress = 0;
        for (int x = 0; x < width; ++x)
        {
            for (int z = 0; z < length; ++z)
            {
                int index = x * width + z;
                data[index] = UnityEngine.Random.Range(minHeight, maxHeight);
                // Yields after every cell, so a 256 by 256 grid takes at least 65,536 frames.
                // Progress is only updated once per row.
                yield return null;
            }

            curProgress = (float)(x + 1) / width;
        }
    }

    IEnumerator PerformSmoothingPass()
    {
        curLoadingMessage = "Scouting area topology...";
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < length; z++)
            {
                int newHeight = data[x * width + z];
                int count = 1;
                // The upper bounds are exclusive and the start value already holds the cell
                // itself. With smoothRadius 1 at an interior cell (5,5), the loops visit (4,4),
                // (4,5), (5,4) and (5,5), giving count 5 with the centre counted twice. Cells are
                // overwritten in place, so later cells average values that were already smoothed
                // in this pass.
                for (int x2 = Mathf.Max(x - smoothRadius, 0); x2 < Mathf.Min(x + smoothRadius, width - 1); x2++)
                {
                    for (int z2 = Mathf.Max(z - smoothRadius, 0); z2 < Mathf.Min(z + smoothRadius, length - 1); z2++)
                    {
                        newHeight += data[x2 * width + z2];
                        count++;
                    }
                }
                data[x * width + z] = newHeight / count;
            }
            // Across all rows of all passes, progress rises by exactly 1 from where it started.
            curProgress += 1f / width / numSmoothingPasses;
            yield return null;
        }
        curSmoothCount++;

        // Each pass starts the next pass as a new coroutine until curSmoothCount reaches
        // numSmoothingPasses. Then the splat map is built.
        if (curSmoothCount >= numSmoothingPasses)
        {
            curProgress = 0;
            StartCoroutine(CreateSplatMap());
        }
        else
            StartCoroutine(PerformSmoothingPass());
    }

    IEnumerator CreateSplatMap()
    {
        curLoadingMessage = "Charting area...";
        splatMap.Resize(splatMapRes, splatMapRes);
        int[] heightMarkers = new int[5];
        heightMarkers[0] = 0;
        int startHeight = 0;
        // Thresholds are a running sum starting at 0. With maxHeight 100 and weights 0.25 each,
        // they are 0, 25, 50, 75 and 100.
        for (int i = 1; i < heightMarkers.Length; i++)
        {
            startHeight += Mathf.FloorToInt(maxHeight * weights[i - 1]);
            heightMarkers[i] = startHeight;
        }
        Color[] pixels = new Color[splatMapRes * splatMapRes];
        int count = 0;
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < length; z++)
            {
                int index = x * width + z;
                Color c = new Color(0, 0, 0, 0);
                int textureIndex = 0;
                // Keeps the highest threshold the height reaches. A negative height stays in band
                // 0.
                for (int i = 0; i < heightMarkers.Length; i++)
                {
                    if (data[index] >= heightMarkers[i])
                        textureIndex = i;
                }
                // Fraction of the way from this threshold to the next, fixed at 1 in the top band.
                // Example: height 60 lands in band 2, giving (60 - 50) / 25 = 0.4, so b is 0.6 and
                // a is 0.4.
                float lerp = textureIndex == heightMarkers.Length - 1 ? 1 : ((float)data[index] - heightMarkers[textureIndex]) / (heightMarkers[textureIndex + 1] - heightMarkers[textureIndex]);
                if (textureIndex == 0)
                {
                    c.r = 1 - lerp;
                    c.g = lerp;
                }
                else if (textureIndex == 1)
                {
                    c.g = 1 - lerp;
                    c.b = lerp;
                }
                else if (textureIndex == 2)
                {
                    c.b = 1 - lerp;
                    c.a = lerp;
                }
                else if (textureIndex >= 3)
                {
                    // Bands 3 and 4 are both drawn as full alpha, whatever lerp is.
                    c.a = 1;
                }
                pixels[index] = c;
            }
            count++;
            // Yields every 25 rows. During this loop progress only covers 0 to 0.2.
            if (count >= 25)
            {
                curProgress = 0.2f * ((float)x / width);
                count = 0;
                yield return null;
            }
        }
        splatMap.SetPixels(pixels);
        curProgress = 0.6f;
        yield return null;
        // Apply uploads the pixels set two steps earlier to the GPU.
        splatMap.Apply();
        curProgress = 0;
        StartCoroutine(GenerateResourceTexture());
    }

    IEnumerator GenerateResourceTexture()
    {
        curLoadingMessage = "Analyzing material deposits...";

        yield return null;

        // Falls back to base 0 when no key is stored.
        int baseID = SecurePlayerPrefs.HasKey("current_base") ? SecurePlayerPrefs.GetInt("current_base") : 0;
        resourceMap = new Texture2D(sourceDepositTextures[baseID].width, sourceDepositTextures[baseID].height);
        // GetPixels requires the source texture to be readable.
        resourceMap.SetPixels(sourceDepositTextures[baseID].GetPixels());
        resourceMap.Apply();

        isFinishedGenerating = true;
        isGenerating = false;
    }

    public float GetLoadingPercent()
    {
        return curProgress;
    }

    public string GetLoadingMessage()
    {
        return curLoadingMessage;
    }

    public bool IsFinishedGenerating()
    {
        return isFinishedGenerating;
    }

    public bool IsGenerating()
    {
        return isGenerating;
    }
}
