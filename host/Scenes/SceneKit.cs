using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the scene builders share: making objects under a parent, UI states, labels and the
/// camera, as the editor would have laid them out.
/// </summary>
public static class SceneKit
{
	/// <summary>The address of the game's servers on this machine: MARS_COLONY_SERVER, else port 8642.</summary>
	public static string ServerAddress
	{
		get
		{
			string address = Environment.GetEnvironmentVariable("MARS_COLONY_SERVER");
			return string.IsNullOrEmpty(address) ? "http://127.0.0.1:8642" : address.TrimEnd('/');
		}
	}

	public static GameObject Obj(string _name, Transform _parent = null)
	{
		GameObject go = new GameObject(_name, typeof(RectTransform));
		if (_parent != null)
		{
			go.transform.SetParent(_parent, false);
		}
		return go;
	}

	public static T Add<T>(string _name, Transform _parent = null) where T : Component
	{
		return Obj(_name, _parent).AddComponent<T>();
	}

	public static Text Label(string _name, Transform _parent, string _text)
	{
		Text text = Add<Text>(_name, _parent);
		text.text = _text;
		return text;
	}

	/// <summary>A UI state: an object named after the state, its Animator and its display child.</summary>
	public static UIState State(string _name, Transform _parent)
	{
		GameObject go = Obj(_name, _parent);
		go.AddComponent<Animator>();
		return go.AddComponent<UIState>();
	}

	public static Camera MainCamera()
	{
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		return go.AddComponent<Camera>();
	}

	/// <summary>The texts an object shows from code: triples of key, English and French.</summary>
	public static DynamicTranslationController Texts(GameObject _object, params string[] _keyEnglishFrench)
	{
		DynamicTranslationController texts = _object.GetComponent<DynamicTranslationController>() ?? _object.AddComponent<DynamicTranslationController>();
		System.Collections.Generic.List<DynamicTranslationController.Translation> list = new System.Collections.Generic.List<DynamicTranslationController.Translation>(texts.translations);
		for (int i = 0; i + 2 < _keyEnglishFrench.Length; i += 3)
		{
			list.Add(new DynamicTranslationController.Translation { key = _keyEnglishFrench[i], english = _keyEnglishFrench[i + 1], french = _keyEnglishFrench[i + 2] });
		}
		texts.translations = list.ToArray();
		return texts;
	}

	/// <summary>Keeps the labels under _root in the active language: pairs of a label's English text and its French one.</summary>
	public static void Translations(Transform _root, params string[] _englishFrench)
	{
		foreach (Text label in _root.GetComponentsInChildren<Text>(true))
		{
			int i = Array.IndexOf(_englishFrench, label.text);
			if (i >= 0)
			{
				Translate(label.gameObject, _englishFrench[i], _englishFrench[i + 1]);
			}
		}
	}

	/// <summary>Keeps a label in the active language.</summary>
	public static void Translate(GameObject _label, string _english, string _french)
	{
		TranslationController translation = _label.AddComponent<TranslationController>();
		translation.englishText = _english;
		translation.frenchText = _french;
	}

	/// <summary>The Sprout client: its transport with one server profile pointing at this machine, and SproutManager.</summary>
	public static GameObject Sprout()
	{
		GameObject sprout = Obj("Sprout");
		SproutServerManager serverManager = sprout.AddComponent<SproutServerManager>();
		serverManager.connectionTestTimeoutMS = 3000;
		serverManager.serverProfiles = new ServerProfile[]
		{
			new ServerProfile
			{
				appName = "mars_colony",
				messageServerAddress = ServerAddress + "/sprout/message",
				statsServerAddress = ServerAddress + "/sprout/stats",
				userServerAddress = ServerAddress + "/sprout/user"
			}
		};
		sprout.AddComponent<SproutManager>();
		return sprout;
	}
}
