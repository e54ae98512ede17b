/*
 * Reads one typed line and turns it into game actions, returning the text to print. Run splits the
 * line, sends it to Execute, and turns any thrown exception into an "error:" line. It also adds
 * the newest exception the engine logged while the command ran. Execute sends each command word to
 * a helper. "call" finds a type and method by reflection and converts each word to its parameter
 * type. The input commands feed mouse and touch state through Input and advance frames one at a
 * time. "show" prints the scene, the UI state, the displays showing and every non-empty Text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The typed commands: what a player's taps, the passing of time and the system's events do.
/// </summary>
public static class Commands
{
	/// <summary>
	/// Printed by "help". Its lines must match the cases in Execute, since nothing else ties the
	/// two together.
	/// </summary>
	const string HELP = "Commands:\n" +
		"  call Type.Method args...  call that public method on the active object of that type\n" +
		"  frames N                  run N frames\n" +
		"  wait SECONDS              run frames for that long\n" +
		"  press NAME [N]            press the active button of that name (the N-th, from 1)\n" +
		"  touch X Y                 tap the screen at a point\n" +
		"  drag X1 Y1 X2 Y2          drag across the screen\n" +
		"  pinch X Y D               two fingers around a point move D pixels apart (D < 0: together)\n" +
		"  show                      print the UI states showing and every active text\n" +
		"  focus off|on              the application loses or gains focus\n" +
		"  quit                      leave";

	/// <summary>Runs one command; returns what it prints, or null when the program should end.</summary>
	public static string Run(string _line)
	{
		// Runs of spaces give no empty words, so "  frames   3 " becomes ["frames", "3"]. A blank
		// line returns "" without touching the engine.
		string[] words = _line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return "";
		}
		// The engine's exception count is taken before the command runs. Anything the game logs
		// during it shows up as a larger count afterwards, even when the command itself returned
		// normally.
		int before = Engine.Exceptions.Count;
		string output;
		try
		{
			output = Execute(words);
		}
		catch (Exception e)
		{
			// Exceptions thrown inside a method reached through "call" arrive wrapped by
			// reflection, so the inner message is shown when there is one. A missing argument
			// word, such as "frames" alone, reaches here as an index error.
			output = "error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message;
		}
		// A null output means quit, so nothing is appended and Run still returns null. Only the
		// latest new exception is reported, even if several were logged.
		if (output != null && Engine.Exceptions.Count > before)
		{
			output += (output.Length > 0 ? "\n" : "") + "exception: " + Engine.Exceptions[Engine.Exceptions.Count - 1].Message;
		}
		return output;
	}

	/// <summary>
	/// Each case reads its argument words by index without checking the count. Too few words throw,
	/// and Run prints the error.
	/// </summary>
	static string Execute(string[] _words)
	{
		switch (_words[0])
		{
			case "help":
				return HELP;
			case "call":
				return Call(_words[1], _words.Skip(2).ToArray());
			case "frames":
				Scenes.RunFrames(int.Parse(_words[1], CultureInfo.InvariantCulture));
				return "";
			case "wait":
				// The seconds are divided by the frame step and rounded up, so any positive time
				// runs at least one frame and "wait 0" runs none.
				Scenes.RunFrames(Mathf.CeilToInt(float.Parse(_words[1], CultureInfo.InvariantCulture) / Scenes.FRAME_STEP));
				return "";
			case "press":
				// The optional second word counts from 1. "press OK 2" picks the second active
				// button named OK.
				return Press(_words[1], _words.Length > 2 ? int.Parse(_words[2], CultureInfo.InvariantCulture) : 1);
			case "touch":
				Touch(Number(_words[1]), Number(_words[2]));
				return "";
			case "drag":
				Drag(Number(_words[1]), Number(_words[2]), Number(_words[3]), Number(_words[4]));
				return "";
			case "pinch":
				Pinch(Number(_words[1]), Number(_words[2]), Number(_words[3]));
				return "";
			case "show":
				return Show();
			case "focus":
				// Only the exact word "off" means losing focus. "focus", "focus on" or any other
				// word sends focus true with pause false, and "off" sends focus false with pause
				// true.
				Engine.SendApplicationMessage("OnApplicationFocus", _words.Length < 2 || _words[1] != "off");
				Engine.SendApplicationMessage("OnApplicationPause", _words.Length > 1 && _words[1] == "off");
				return "";
			case "quit":
				// Returns null after the quit message so Run passes null up and the program ends.
				Engine.SendApplicationMessage("OnApplicationQuit", null);
				return null;
			default:
				return "unknown command '" + _words[0] + "'; type 'help'";
		}
	}

	static float Number(string _word)
	{
		return float.Parse(_word, CultureInfo.InvariantCulture);
	}

	// CALL ====================================================================================================
	static Type FindGameType(string _name)
	{
		// The game's assembly is searched before the engine's, and types match by simple name
		// only. A game type therefore wins over an engine type of the same name, and the first
		// match within an assembly is used.
		foreach (Assembly assembly in new[] { typeof(UIController).Assembly, typeof(GameObject).Assembly })
		{
			Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == _name);
			if (type != null)
			{
				return type;
			}
		}
		return null;
	}

	static string Call(string _target, string[] _args)
	{
		// The type is everything before the last dot, so nested names like "A.B.Method" look for a
		// type named "A.B". A target with no dot throws here and is printed as an error.
		int dot = _target.LastIndexOf('.');
		Type type = FindGameType(_target.Substring(0, dot));
		if (type == null)
		{
			return "no type " + _target.Substring(0, dot);
		}
		string methodName = _target.Substring(dot + 1);
		// Picks the first public method, instance or static, with that name and exactly as many
		// parameters as words were given. Overloads are told apart only by parameter count.
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == _args.Length);
		if (method == null)
		{
			return "no public method " + methodName + " with " + _args.Length + " arguments on " + type.Name;
		}
		object target = null;
		if (!method.IsStatic)
		{
			// Instance methods run on the first active object of the type the engine finds. Static
			// methods are invoked with no target.
			target = UnityEngine.Object.FindObjectOfType(type);
			if (target == null)
			{
				return "no active " + type.Name;
			}
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[_args.Length];
		for (int i = 0; i < _args.Length; i++)
		{
			// Each word is converted to the parameter type at the same position, which works
			// because the parameter count was matched above.
			values[i] = Convert(_args[i], parameters[i].ParameterType);
		}
		object result = method.Invoke(target, values);
		// Void methods print nothing. Others print "= " and the result's ToString, or "= null".
		return method.ReturnType == typeof(void) ? "" : "= " + (result ?? "null");
	}

	/// <summary>
	/// The word "null" gives null for any parameter type. Enum names match ignoring case, strings
	/// pass through, and engine objects are looked up in the scene. Anything else goes through
	/// ChangeType with the invariant culture, so "1.5" is always read with a dot.
	/// </summary>
	static object Convert(string _word, Type _type)
	{
		if (_word == "null")
		{
			return null;
		}
		if (_type.IsEnum)
		{
			return Enum.Parse(_type, _word, true);
		}
		if (_type == typeof(string))
		{
			return _word;
		}
		if (typeof(UnityEngine.Object).IsAssignableFrom(_type))
		{
			return SceneObject(_word, _type);
		}
		return System.Convert.ChangeType(_word, _type, CultureInfo.InvariantCulture);
	}

	/// <summary>The active object of that name (or its component, or the texture its renderer shows), else an engine
	/// object of that name that an active component holds, such as a texture.</summary>
	static UnityEngine.Object SceneObject(string _name, Type _type)
	{
		// The name goes to GameObject.Find, so only active objects are found and a path like
		// "Canvas/Panel" also works.
		GameObject named = GameObject.Find(_name);
		if (named != null)
		{
			if (_type == typeof(GameObject))
			{
				return named;
			}
			if (typeof(Component).IsAssignableFrom(_type))
			{
				// For a component type, whatever GetComponent returns is used, including null. The
				// field search below is not tried in that case.
				return named.GetComponent(_type);
			}
			Renderer renderer = named.GetComponentInChildren<Renderer>();
			if (renderer != null && _type.IsInstanceOfType(renderer.material.mainTexture))
			{
				return renderer.material.mainTexture;
			}
		}
		// Failing that, every active MonoBehaviour's public and private instance fields are read.
		// An array field is searched element by element, and the first object of the wanted type
		// with a matching name is returned.
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				object value = field.GetValue(behaviour);
				foreach (object held in value as Array ?? new[] { value })
				{
					if (_type.IsInstanceOfType(held) && ((UnityEngine.Object)held).name == _name)
					{
						return (UnityEngine.Object)held;
					}
				}
			}
		}
		throw new ArgumentException("no object or texture " + _name);
	}

	static string Press(string _name, int _n)
	{
		// Buttons are counted in the order FindObjectsOfType returns them. An N of 0 or past the
		// last match gives null and the "no active button" reply.
		Button button = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == _name).ElementAtOrDefault(_n - 1);
		if (button == null)
		{
			return "no active button " + _name;
		}
		button.Press();
		return "";
	}

	// INPUT ===================================================================================================
	static void Touch(float _x, float _y)
	{
		// A tap takes two frames: pressed with a Began touch, then released with an Ended touch.
		// The mouse and the touch list are set together so code reading either sees it. The touch
		// list is cleared at the end so nothing stays held.
		Vector3 point = new Vector3(_x, _y, 0f);
		Input.SetMouse(point, true);
		Input.SetTouches(new UnityEngine.Touch { position = point, phase = TouchPhase.Began, tapCount = 1 });
		Scenes.RunFrames(1);
		Input.SetMouse(point, false);
		Input.SetTouches(new UnityEngine.Touch { position = point, phase = TouchPhase.Ended, tapCount = 1 });
		Scenes.RunFrames(1);
		Input.SetTouches();
	}

	static void Drag(float _x1, float _y1, float _x2, float _y2)
	{
		const int STEPS = 10;
		Vector3 from = new Vector3(_x1, _y1, 0f);
		Vector3 last = from;
		Input.SetMouse(from, true);
		Input.SetTouches(new UnityEngine.Touch { position = from, phase = TouchPhase.Began });
		Scenes.RunFrames(1);
		for (int i = 1; i <= STEPS; i++)
		{
			// The finger moves in ten equal steps, each a frame with its delta since the last
			// point. "drag 0 0 100 0" moves 10 pixels per frame with delta (10, 0), twelve frames
			// in all.
			Vector3 point = Vector3.Lerp(from, new Vector3(_x2, _y2, 0f), i / (float)STEPS);
			Input.SetMouse(point, true);
			Input.SetTouches(new UnityEngine.Touch { position = point, deltaPosition = point - last, phase = TouchPhase.Moved });
			last = point;
			Scenes.RunFrames(1);
		}
		Input.SetMouse(last, false);
		Input.SetTouches(new UnityEngine.Touch { position = last, phase = TouchPhase.Ended });
		Scenes.RunFrames(1);
		Input.SetTouches();
	}

	static void Pinch(float _x, float _y, float _d)
	{
		const int STEPS = 10;
		// The starting gap is 100 pixels, widened by the distance of an inward pinch so the
		// fingers never cross. "pinch X Y -60" starts 160 apart and ends 100 apart. "pinch X Y 50"
		// goes from 100 to 150 in steps of 5.
		float gap = 100f + Mathf.Max(0f, -_d);
		Input.SetTouches(Fingers(_x, _y, gap, 0f, TouchPhase.Began));
		Scenes.RunFrames(1);
		for (int i = 1; i <= STEPS; i++)
		{
			Input.SetTouches(Fingers(_x, _y, gap + _d * i / STEPS, _d / STEPS, TouchPhase.Moved));
			Scenes.RunFrames(1);
		}
		Input.SetTouches(Fingers(_x, _y, gap + _d, 0f, TouchPhase.Ended));
		Scenes.RunFrames(1);
		Input.SetTouches();
	}

	/// <summary>Two fingers on either side of a point, _gap apart, each moved half of _step outwards since the last frame.</summary>
	static UnityEngine.Touch[] Fingers(float _x, float _y, float _gap, float _step, TouchPhase _phase)
	{
		// The fingers sit level with the point, finger 0 to the left and finger 1 to the right.
		// Each gets half the step as its delta, so with a step of 5 they move 2.5 pixels apart
		// each.
		return new[]
		{
			new UnityEngine.Touch { fingerId = 0, position = new Vector2(_x - _gap / 2f, _y), deltaPosition = new Vector2(-_step / 2f, 0f), phase = _phase },
			new UnityEngine.Touch { fingerId = 1, position = new Vector2(_x + _gap / 2f, _y), deltaPosition = new Vector2(_step / 2f, 0f), phase = _phase }
		};
	}

	// SHOW ====================================================================================================
	static string Path(Transform _t)
	{
		// Builds the full hierarchy path from the root down, such as "Canvas/DefaultView/Label".
		return _t.parent == null ? _t.name : Path(_t.parent) + "/" + _t.name;
	}

	/// <summary>The UI states whose display is showing, and every active text.</summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		// One line each for the scene, the controller's state (when a UIController exists) and the
		// comma-separated names of states whose display is active in the hierarchy.
		sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
		if (ui != null)
		{
			sb.AppendLine("state: " + ui.GetActiveState());
		}
		List<string> showing = UnityEngine.Object.FindObjectsOfType<UIState>()
			.Where(s => s.display != null && s.display.activeInHierarchy).Select(s => s.name).ToList();
		sb.AppendLine("showing: " + string.Join(", ", showing));
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			// Empty texts are skipped. Line breaks become " | " so each text stays on one output
			// line.
			if (text.text.Length > 0)
			{
				sb.AppendLine(Path(text.transform) + ": " + text.text.Replace("\n", " | "));
			}
		}
		// Drops the trailing line break that AppendLine left after the last entry.
		return sb.ToString().TrimEnd();
	}
}
