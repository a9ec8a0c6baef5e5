// Stand-in for the Unity engine's player loop and services (the frame loop, Time, Input,
// Application, PlayerPrefs, Resources, TextAsset, Debug, Gizmos): not Unity's code. Engine holds
// the one scene and is stepped by the host once per fixed step; the rest keep their state plainly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// The scene and its frame loop. The host calls Step once per fixed step of 0.02 s.
	/// </summary>
	public static class Engine
	{
		public const float fixedDeltaTime = 0.02f;
		// 0.02 s of stereo sound at 48 kHz.
		const int audioSamples = 1920;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pending = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// How many messages threw since the last Clear.
		/// </summary>
		public static int errors;

		/// <summary>
		/// The buffer that the last step handed to OnAudioFilterRead, two channels.
		/// </summary>
		public static float[] audioBuffer = new float[audioSamples];

		/// <summary>
		/// Start for new behaviours, FixedUpdate, physics, Update, the audio filters, then the
		/// objects given to Destroy are removed.
		/// </summary>
		public static void Step()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.started && Live(b))
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			Broadcast("FixedUpdate", true);
			Physics2D.Simulate(fixedDeltaTime);
			Broadcast("Update", true);
			audioBuffer = new float[audioSamples];
			Broadcast("OnAudioFilterRead", true, audioBuffer, 2);
			foreach (Object o in pending.ToArray())
			{
				Remove(o);
			}
			pending.Clear();
		}

		/// <summary>
		/// Sends a message to every enabled behaviour of an active object, as the editor does with
		/// OnDrawGizmos.
		/// </summary>
		public static void Send(string message, params object[] args)
		{
			Broadcast(message, false, args);
		}

		static void Broadcast(string message, bool startedOnly, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (Live(b) && (b.started || !startedOnly))
				{
					Call(b, message, args);
				}
			}
		}

		/// <summary>
		/// Sends a message to the enabled behaviours of one object.
		/// </summary>
		public static void Send(GameObject go, string message, params object[] args)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b is not null && Live(b))
				{
					Call(b, message, args);
				}
			}
		}

		static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Calls the method of that name, public or not, that takes that many arguments; what it
		/// throws is printed and counted, as Unity's console does.
		/// </summary>
		static void Call(MonoBehaviour b, string message, params object[] args)
		{
			MethodInfo m = Find(b.GetType(), message, args.Length);
			if (m == null)
			{
				return;
			}
			try
			{
				m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				errors++;
				Console.Error.WriteLine(e.InnerException);
			}
		}

		static MethodInfo Find(Type type, string message, int count)
		{
			string key = type.FullName + "." + message + "/" + count;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == message && m.GetParameters().Length == count)
					{
						found = m;
					}
				}
			}
			methods[key] = found;
			return found;
		}

		internal static void Destroy(Object o, bool immediate)
		{
			if (immediate)
			{
				Remove(o);
			}
			else
			{
				pending.Add(o);
			}
		}

		static void Remove(Object o)
		{
			o.destroyed = true;
			GameObject go = o as GameObject;
			if (go is not null)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					Remove(child.gameObject);
				}
				go.transform.parent = null;
				foreach (Component c in go.components.ToArray())
				{
					Remove(c);
				}
				objects.Remove(go);
				return;
			}
			Component component = o as Component;
			if (component is not null)
			{
				component.gameObject.components.Remove(component);
				behaviours.Remove(component as MonoBehaviour);
			}
		}

		/// <summary>
		/// Unloads the scene: every object is destroyed at once.
		/// </summary>
		public static void Clear()
		{
			foreach (GameObject go in objects.ToArray())
			{
				Remove(go);
			}
			pending.Clear();
			errors = 0;
			Physics2D.Clear();
			Gizmos.lines.Clear();
		}
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.fixedDeltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.fixedDeltaTime; } }
	}

	public enum KeyCode
	{
		A, E, L, Q, R, S, W, X, Z
	}

	public static class Input
	{
		/// <summary>
		/// The keys held down, set by the host.
		/// </summary>
		public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		LinuxPlayer
	}

	public static class Application
	{
		/// <summary>
		/// A player on Linux unless the host stands in for an editor.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isEditor = false;

		/// <summary>
		/// The folder of the program's files, which holds Resources/.
		/// </summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
	}

	/// <summary>
	/// Kept in PlayerPrefs.json in the working folder, so that values last from one run to the next.
	/// </summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		const string file = "PlayerPrefs.json";
		static Store store;

		static Store Prefs
		{
			get
			{
				if (store == null)
				{
					store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				}
				return store;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Prefs.ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs.ints[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Prefs.strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Prefs.strings[key] = value;
		}

		public static void Save()
		{
			File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
		}

		public static void DeleteAll()
		{
			store = new Store();
			Save();
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
	}

	public static class Resources
	{
		/// <summary>
		/// Reads Resources/path.txt under Application.dataPath; null when there is none.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string file = Path.Combine(Application.dataPath, "Resources", path + ".txt");
			if (typeof(T) != typeof(TextAsset) || !File.Exists(file))
			{
				return null;
			}
			return new TextAsset(File.ReadAllText(file)) as T;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	/// <summary>
	/// Records each line drawn, for the host to read.
	/// </summary>
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static readonly List<(Color color, Vector3 from, Vector3 to)> lines = new List<(Color, Vector3, Vector3)>();

		public static void DrawLine(Vector3 from, Vector3 to)
		{
			lines.Add((color, from, to));
		}
	}
}
