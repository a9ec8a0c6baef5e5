// The start: does Unity's part for the game's scripts and nothing more. It builds the scene that is
// asked for, runs its fixed steps, holds the joystick and presses buttons, and prints what the
// screen shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Each argument a command: a number runs that many seconds, stick:X,Y holds the joystick, any
	/// other word presses that button. Exits with 1 when a message threw.
	/// </summary>
	public static int Main(string[] args)
	{
		Load("Menu_Endless");
		foreach (string command in args)
		{
			Command(command);
			Console.WriteLine("> " + command);
			Console.Write(Screen());
		}
		TextureDraw screen = GameObject.Find("PixelScreen").GetComponent<PixelDrawTrack>().TextureDraw;
		if (screen != null)
		{
			File.WriteAllBytes("screen.png", screen.Texture.EncodeToPNG());
			Console.WriteLine("screen.png written");
		}
		return Engine.errors > 0 ? 1 : 0;
	}

	public static void Command(string command)
	{
		float seconds;
		if (float.TryParse(command, out seconds))
		{
			Run(seconds);
		}
		else if (command.StartsWith("stick:"))
		{
			string[] xy = command.Substring(6).Split(',');
			Joystick stick = GameObject.Find("Fixed Joystick").GetComponent<Joystick>();
			stick.Horizontal = float.Parse(xy[0]);
			stick.Vertical = float.Parse(xy[1]);
		}
		else
		{
			Press(command);
		}
		LoadRequested();
	}

	public static void Run(float seconds)
	{
		for (int i = 0; i < (int)Math.Round(seconds / Engine.fixedDeltaTime); i++)
		{
			Engine.Step();
			LoadRequested();
		}
	}

	/// <summary>
	/// Calls the public method of that name on the scene's MenuUI or RaceUI, as a button does.
	/// </summary>
	public static void Press(string button)
	{
		foreach (GameObject root in Roots())
		{
			foreach (MonoBehaviour ui in new MonoBehaviour[] { root.GetComponent<MenuUI>(), root.GetComponent<RaceUI>() })
			{
				MethodInfo m = ui == null ? null : ui.GetType().GetMethod(button, Type.EmptyTypes);
				if (m != null)
				{
					m.Invoke(ui, null);
					return;
				}
			}
		}
		throw new ArgumentException("No button " + button);
	}

	/// <summary>
	/// The active objects that hold the scene's UI.
	/// </summary>
	static GameObject[] Roots()
	{
		return new[] { GameObject.Find("Menu"), GameObject.Find("Canvas") }.Where(go => go != null).ToArray();
	}

	static void LoadRequested()
	{
		if (SceneManager.requested != null)
		{
			string scene = SceneManager.requested;
			SceneManager.requested = null;
			Load(scene);
		}
	}

	/// <summary>
	/// Each active Text's name and text, then the sliders' values.
	/// </summary>
	public static string Screen()
	{
		string s = string.Empty;
		foreach (GameObject root in Roots())
		{
			foreach (Text t in root.GetComponentsInChildren<Text>())
			{
				if (t.enabled && t.text != string.Empty)
				{
					s += "  " + t.gameObject.name + ": " + t.text.Replace("\n", " | ") + "\n";
				}
			}
			foreach (Slider slider in root.GetComponentsInChildren<Slider>())
			{
				s += string.Format("  {0}: {1:0.##}\n", slider.gameObject.name, slider.value);
			}
		}
		return s;
	}

	/// <summary>
	/// Unloads the scene, builds the one of that name and runs its first step, so that its
	/// buttons work from the start.
	/// </summary>
	public static void Load(string scene)
	{
		Engine.Clear();
		if (scene == "Game")
		{
			Scenes.Game();
		}
		else
		{
			Scenes.Menu();
		}
		Engine.Step();
	}
}

/// <summary>
/// The two scenes, as the editor would have laid them out: each object that a script looks up by
/// name, and the links that the inspector sets.
/// </summary>
public static class Scenes
{
	static GameObject Add(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform);
		}
		return go;
	}

	static T Add<T>(string name, GameObject parent = null) where T : Component, new()
	{
		return Add(name, parent).AddComponent<T>();
	}

	static TrackSegment Segment(GameObject track, TrackSegment.TrackSegmentType type, Vector3 position)
	{
		TrackSegment s = Add<TrackSegment>("Segment", track);
		s.transform.position = position;
		s.segmentType = type;
		return s;
	}

	/// <summary>
	/// The PixelScreen that draws the track, and the Track object.
	/// </summary>
	static GameObject ScreenAndTrack()
	{
		GameObject screen = Add("PixelScreen");
		screen.AddComponent<Image>();
		GameObject trackObject = Add("Track");
		screen.AddComponent<PixelDrawTrack>().track = trackObject.AddComponent<Track>();
		return trackObject;
	}

	static RaceCar Car(string name, GameObject track, float x, bool drone)
	{
		RaceCar car = Add<RaceCar>(name, track);
		car.transform.position = new Vector3(x, 0f, 0f);
		car.isDrone = drone;
		car.cameraFollow = !drone;
		car.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
		car.gameObject.AddComponent<Driver>();
		return car;
	}

	public static void Game()
	{
		GameObject trackObject = ScreenAndTrack();
		Game game = trackObject.AddComponent<Game>();
		trackObject.AddComponent<RandomTrack>();
		Segment(trackObject, TrackSegment.TrackSegmentType.START, Vector3.zero);
		Segment(trackObject, TrackSegment.TrackSegmentType.STRAIGHT, Vector3.zero);
		// On the START segment, which runs along x until the track is ready.
		RaceCar player = Car("Player", trackObject, 0.8f, false);
		DriverHuman human = player.gameObject.AddComponent<DriverHuman>();
		Car("Drone_1", trackObject, 2f, true);
		Car("Drone_2", trackObject, 3.2f, true);

		Add<Particles>("Particles");
		GameObject cameraObject = Add("Main Camera");
		cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<FollowCamera>().target = player.transform;

		GameObject engineSound = Add("EngineSound");
		engineSound.AddComponent<AudioLowPassFilter>();
		engineSound.AddComponent<EngineSound>().car = player;
		GameObject effects = Add("Effects");
		foreach (string effect in new[] { "Effect1", "Effect2", "Effect3", "Coin" })
		{
			Add<AudioSource>(effect, effects);
		}
		AudioSource music = Add<AudioSource>("Music");
		music.volume = 0f;
		music.Play();

		GameObject canvas = Add("Canvas");
		RaceUI ui = canvas.AddComponent<RaceUI>();
		ui.car = player;
		ui.game = game;
		Add<Slider>("Slider_Time", canvas);
		GameObject speed = Add<Slider>("Slider_Speed", canvas).gameObject;
		Add<Image>("Background", speed);
		Add<Image>("Fill", speed);
		Add<Slider>("Slider_Shield", canvas);
		foreach (string text in new[] { "Text_Stats", "Text_CountDown", "Text_Travel", "Text_Score", "Text_Sector" })
		{
			Add<Text>(text, canvas);
		}
		Add<Text>("PlayWithUpgrades", Add("Buttons", canvas));
		human.joystick = Add<FixedJoystick>("Fixed Joystick", canvas);
		GameObject status = Add("StatusText", canvas);
		for (int i = 0; i < 4; i++)
		{
			Add<Text>("Status_" + i, status);
		}
	}

	public static void Menu()
	{
		// A small closed track inside the screen's 5 by 7.5 units.
		GameObject trackObject = ScreenAndTrack();
		TrackSegment[] segments = new TrackSegment[] {
			Segment(trackObject, TrackSegment.TrackSegmentType.START, new Vector3(1.2f, 1f, 0f)),
			Segment(trackObject, TrackSegment.TrackSegmentType.ARC_RIGHT, Vector3.zero),
			Segment(trackObject, TrackSegment.TrackSegmentType.STRAIGHT, Vector3.zero),
			Segment(trackObject, TrackSegment.TrackSegmentType.FINISH, Vector3.zero)
		};
		foreach (TrackSegment s in segments)
		{
			s.length = 3.5f;
			s.arc = 180;
			s.startRadius = s.endRadius = 0.025f;
			s.trackWidth = 0.5f;
			s.innerRail = s.outerRail = 0.25f;
			s.active = true;
		}

		GameObject menu = Add("Menu");
		menu.AddComponent<MenuUI>();
		menu.AddComponent<GameMenu>();
		Add<Text>("Sounds_Text", Add("Sounds_Button", menu));
		Add<Text>("Music_Text", Add("Music_Button", menu));
		Add<Text>("Text_Seed", menu);
		Add<Text>("Text_Title", menu).text = "Endless";
		Add<Text>("High_Text", Add("High_Button", menu)).text = "Best Score";
	}
}
