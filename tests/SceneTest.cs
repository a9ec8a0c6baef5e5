using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Runs the scenes that the start builds, from fresh settings.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected SceneTest()
	{
		PlayerPrefs.DeleteAll();
		Engine.errors = 0;
	}

	public virtual void Dispose()
	{
		Assert.Equal(0, Engine.errors);
	}

	protected static T Find<T>(string name) where T : class
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	protected static RaceCar Player { get { return Find<RaceCar>("Player"); } }
	protected static Game Race { get { return Find<Game>("Track"); } }
	protected static Track Track { get { return Find<Track>("Track"); } }

	/// <summary>
	/// The shape fields of the segments, as text.
	/// </summary>
	protected static string Layout(IEnumerable<TrackSegment> segments)
	{
		return string.Join(" ", segments.Select(s =>
			s.segmentType + "/" + s.length + "/" + s.arc + "/" + s.startRadius + "/" + s.endRadius + "/" + s.trackWidth + "/" + s.innerRail + "/" + s.outerRail + "/" + s.splitWidth));
	}

	protected static void Load(string scene, int seed = 77)
	{
		PlayerPrefs.SetInt("seed", seed);
		Host.Load(scene);
	}

	/// <summary>
	/// Steps until done or the time is up; false when the time ran out.
	/// </summary>
	protected static bool RunUntil(Func<bool> done, float seconds)
	{
		for (float t = 0f; t < seconds; t += Engine.fixedDeltaTime)
		{
			if (done())
			{
				return true;
			}
			Host.Run(Engine.fixedDeltaTime);
		}
		return done();
	}

	/// <summary>
	/// Moves the player ahead along the track every fifth step until done, at about the drones'
	/// pace, so that the track keeps growing ahead of it.
	/// </summary>
	protected static bool AdvanceUntil(Func<bool> done, float seconds)
	{
		int step = 0;
		return RunUntil(() =>
		{
			if (step++ % 5 == 0)
			{
				Player.ForceAdvance();
			}
			return done();
		}, seconds);
	}

	protected static void RunToRaceStart()
	{
		Assert.True(RunUntil(() => Race.IsRaceOn(), 8f));
	}

	protected static float SliderValue(string name)
	{
		return Find<Slider>(name).value;
	}
}
