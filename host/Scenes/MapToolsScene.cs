using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 3: the map tools. TerrainGenerator turns a base's deposit texture into the resource map and bands heights into
/// the splat map; NoiseTest draws a resource texture from noise (again on each click) and can save it as a PNG.
/// </summary>
public static class MapToolsScene
{
	public static void Build()
	{
		SceneKit.MainCamera().transform.position = new Vector3(0f, 10f, 0f);
		Transform canvas = SceneKit.Obj("Canvas").transform;

		TerrainGenerator terrain = new GameObject("TerrainGenerator").AddComponent<TerrainGenerator>();
		terrain.splatMapRes = 64;
		terrain.splatMap = new Texture2D(1, 1) { name = "Splat" };
		terrain.sourceDepositTextures = new Texture2D[4];
		for (int i = 0; i < 4; i++)
		{
			terrain.sourceDepositTextures[i] = new Texture2D(64, 64) { name = "Deposits" + i };
			BaseSceneDeposits(terrain.sourceDepositTextures[i], i);
		}
		terrain.maxHeight = 100;
		terrain.minHeight = 0;
		terrain.weights = new[] { 0.25f, 0.25f, 0.25f, 0.25f };
		terrain.terrainSplatMat = new Material { name = "TerrainSplat" };
		terrain.loadingBarLabel.transform.SetParent(canvas, false);
		terrain.fillBar = SceneKit.Add<FillBar>("LoadingBar", canvas);

		NoiseTest noise = new GameObject("NoiseTest").AddComponent<NoiseTest>();
		noise.mapSizeX = 64;
		noise.mapSizeY = 64;
		noise.perlinFreq = 1.0;
		noise.frequency = 1.0;
		noise.lacunarity = 2.0;
		noise.persistence = 1;
		noise.octaves = 4;
		noise.resourceGenCutoff = 0.6f;
		noise.shouldSave = true;
	}

	/// <summary>A few deposit pixels, a different spot for each base.</summary>
	static void BaseSceneDeposits(Texture2D _texture, int _base)
	{
		for (int x = 0; x < 4; x++)
		{
			_texture.SetPixel(8 + _base * 12 + x, 20, new Color(1f, 0f, 0f, 1f));
			_texture.SetPixel(8 + _base * 12 + x, 40, new Color(0f, 0f, 1f, 1f));
		}
	}
}
