/*
 * Tests the Game scene end to end. The covered areas are seeded track generation, the countdown,
 * driving, sector speed scaling and bonuses, chase damage, upgrades, the HUD, the results screen
 * and the drawn screen. ReadyLayout loads a seed, waits for the game to be ready, and returns the
 * first eight segments as text so that tracks can be compared. Dispose restores the ad state and
 * the static Game.chaseTime before the base class checks for engine errors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class RaceTests : SceneTest
{
	public override void Dispose()
	{
		Advertisement.Ready("rewardedVideo", null);
		// chaseTime is static, so the 1 s value set by the chase test would otherwise carry over
		// into later tests.
		Game.chaseTime = 300f;
		base.Dispose();
	}

	static string ReadyLayout(int seed)
	{
		Load("Game", seed);
		Assert.True(RunUntil(() => Race.IsGameReady(), 2f));
		return Layout(Track.TrackSegments.Take(8));
	}

	[Fact]
	public void TheStoredSeedGrowsTheSameTrackAheadOfTheCars()
	{
		string layout = ReadyLayout(77);
		Assert.True(Track.TrackSegments.Length >= 8);
		RaceCar[] cars = Track.GetComponentsInChildren<RaceCar>();
		for (int i = 0; i < cars.Length; i++)
		{
			// Car i starts on track point 7 + 3i: car 0 on point 7, car 1 on point 10, and so on.
			Assert.True(Vector3.Distance(Track.TrackPoints[7 + 3 * i].point, cars[i].transform.position) < 0.5f);
		}
		// The player starts more than four segments behind the last generated one, so the track is
		// already built ahead of it.
		Assert.True(cars[0].trackPosition.segment.id < Track.TrackSegments.Last().id - 4);
		TrackObject[] decorations = Track.GetComponentsInChildren<TrackObject>();
		Assert.NotEmpty(decorations);
		Assert.All(decorations, o => Assert.Contains(o.type, new[] { "track_arrow", "speed_pad", "item_pickup", "item_pickup_round" }));
		Assert.All(decorations, o => Assert.True(o.GetComponent<CircleCollider2D>().isTrigger));

		// The same seed must rebuild an identical layout, and a neighbouring seed a different one.
		Assert.Equal(layout, ReadyLayout(77));
		Assert.NotEqual(layout, ReadyLayout(78));
	}

	[Fact]
	public void CountdownEndsInGo()
	{
		Load("Game");
		List<string> shown = new List<string>();
		// Stops once the countdown object disappears, and records each non-empty text only when it
		// differs from the previous one.
		RunUntil(() =>
		{
			GameObject countdown = GameObject.Find("Text_CountDown");
			if (countdown == null)
			{
				return true;
			}
			string text = countdown.GetComponent<Text>().text;
			if (text != string.Empty && (shown.Count == 0 || shown.Last() != text))
			{
				shown.Add(text);
			}
			return false;
		}, 8f);
		Assert.Equal(new[] { "3", "2", "1", "Go!" }, shown);
		Assert.True(Race.IsRaceOn());
	}

	[Fact]
	public void ThePlayerDrivesByTheStickAndDronesByThemselves()
	{
		Load("Game");
		RunToRaceStart();
		Host.Command("stick:0,1");
		Host.Run(1.5f);
		foreach (RaceCar car in Track.GetComponentsInChildren<RaceCar>())
		{
			// Every car, including drones with no stick input, has travelled more than 50 units.
			Assert.True(car.Travel() > 50f);
		}
		Assert.Equal(Player.SpeedIndicator() * 200f, SliderValue("Slider_Speed"), 3);
		Assert.True(SliderValue("Slider_Speed") > 0f);

		Host.Command("stick:0,0");
		Host.Run(0.5f);
		// Releasing the stick lets the speed fall into this range within half a second.
		Assert.InRange(Player.currentSpeed(), 0.1f, 0.75f);

		// Each step the body turns the short way to the car's heading, also where the road bends
		// the heading across 0/360.
		Rigidbody2D body = Player.GetComponent<Rigidbody2D>();
		float before = body.rotation, lastHeading = Player.CarRotation;
		int crossings = 0;
		Assert.True(AdvanceUntil(() =>
		{
			float heading = Player.CarRotation;
			// DeltaAngle measures the short way around the circle. For example, body 350 and
			// heading 10 are 20 degrees apart, not 340. The gap may never grow over a step, apart
			// from a 0.01 tolerance.
			Assert.True(System.Math.Abs(Mathf.DeltaAngle(body.rotation, heading)) <= System.Math.Abs(Mathf.DeltaAngle(before, heading)) + 0.01f);
			// A raw heading jump over 180 degrees means it wrapped across 0/360, and the test
			// waits for two such wraps.
			crossings += System.Math.Abs(heading - lastHeading) > 180f ? 1 : 0;
			before = body.rotation;
			lastHeading = heading;
			return crossings == 2;
		}, 30f));
	}

	[Fact]
	public void SpeedScaleRampsWithTheSector()
	{
		Load("Game");
		RunToRaceStart();
		Host.Command("stick:0,1");
		Host.Run(0.5f);
		foreach (TrackSegment s in Track.TrackSegments)
		{
			// Every segment is moved to sector 5, so the next step uses that sector's speed scale
			// wherever the car is.
			s.sector = 5;
		}
		Host.Run(Engine.fixedDeltaTime);
		Assert.Equal(Player.currentSpeed() * 12.5f * 0.5f, Player.Speed(), 3);
	}

	[Fact]
	public void AFinishedSectorAddsItsStatsAndBonusWhileTheLeadCounts()
	{
		Load("Game");
		RunToRaceStart();
		Assert.Null(Race.LastComputedSector());
		float score = 0f, multiplier = 0f;
		// The score and multiplier are captured each step until the car enters sector 1, so they
		// hold the values from before the bonus.
		Assert.True(AdvanceUntil(() =>
		{
			score = Player.score;
			multiplier = Player.Multiplier;
			return Player.trackPosition.segment.sector == 1;
		}, 30f));
		Host.Run(Engine.fixedDeltaTime);

		Game.SectorStats last = Race.LastComputedSector();
		Assert.True(last.computed);
		Assert.Equal(0, last.sectorId);
		Assert.True(last.travel > 0f && last.time > 0f);
		// Sector speed is the floor of travel over time: travel 830 in 10 s gives 83.
		Assert.Equal(Mathf.Floor(last.travel / last.time), last.speed);
		Assert.True(last.timeInLead > 0f);
		// Segments far behind are gone.
		Assert.True(Track.TrackSegments[0].id > 8);
		Assert.Equal(3f, Player.leadMultiplier);
		// For example, travel 1000, speed 50 and no damage give 200 + 250 + 500 = 950. Mathf.Lerp
		// clamps, so speeds above 100 add at most 500.
		float bonus = last.travel / 5f + Mathf.Lerp(0, 500, last.speed / 100) + (last.damage == 0 ? 500 : 0);
		// The check uses at least, not equal, because other points can also be scored in the same
		// step.
		Assert.True(Player.score - score >= bonus * Player.baseMultiplier * multiplier - 0.01f);
	}

	[Fact]
	public void FallingBehindForTheChaseTimeDamagesTheCar()
	{
		// With a one-second chase time, two seconds of running are enough to trigger chase damage.
		Game.chaseTime = 1f;
		Load("Game");
		RunToRaceStart();
		Host.Run(2f);
		Assert.True(Player.currentArmor() < 80f);
		// After the full chase time behind, the time slider reads zero.
		Assert.Equal(0f, SliderValue("Slider_Time"));
	}

	[Fact]
	public void UpgradesRaiseTheMultiplierAndBoostLastsLonger()
	{
		Load("Game");
		RunToRaceStart();
		float multiplier = Player.Multiplier;
		for (int i = 0; i < 6; i++)
		{
			Player.Upgrade(RaceCar.Upgrades.Speed);
		}
		Assert.Equal(10, Player.speedUpgrade);
		Assert.Equal(multiplier + 1f, Player.Multiplier);
		Assert.True(Player.score >= 6 * 200f * Player.baseMultiplier);

		Player.Upgrade(RaceCar.Upgrades.Boost);
		// With a boost upgrade, the boost is still on at 1.1 s and off by 1.4 s.
		Player.boostUp();
		Host.Run(1.1f);
		Assert.True(Player.isBoostUp);
		Host.Run(0.3f);
		Assert.False(Player.isBoostUp);
	}

	[Fact]
	public void TheHudShowsTheRace()
	{
		// The showStats preference is needed for the Text_Stats line checked below.
		PlayerPrefs.SetInt("showStats", 1);
		Load("Game");
		RunToRaceStart();
		Host.Command("stick:0,1");
		Host.Run(1f);
		Player.boostUp();
		Host.Run(Engine.fixedDeltaTime);
		// While boosting, the second Image under the speed slider turns indigo.
		Assert.Equal(TextureDraw.Palette16.Instance.indigo, Find<Slider>("Slider_Speed").GetComponentsInChildren<Image>()[1].color);
		Assert.True(RunUntil(() => Host.Screen().Contains(": Speed boost\n"), 5f));

		string screen = Host.Screen();
		Assert.Contains("Text_Stats: Pixels: ", screen);
		Assert.Contains("Text_Travel: Sector: 1 Multiplier: x" + (int)Player.Multiplier + "\n", screen);
		Assert.Contains("Text_Score: " + (int)Player.score + "\n", screen);
		Assert.Equal(Mathf.Floor(Player.currentArmor()), SliderValue("Slider_Shield"));
		// The time slider shows the share of chase time left: chase 300 and 30 s behind give 0.9.
		Assert.Equal((Game.chaseTime - Player.timeBehind) / Game.chaseTime, SliderValue("Slider_Time"), 4);
	}

	[Fact]
	public void ResultsShowWhenTheArmourIsGone()
	{
		Load("Game", 77);
		RunToRaceStart();
		Host.Command("stick:0,1");
		Host.Run(1f);
		// A finished ad is set before the crash, so the results screen offers to play with
		// upgrades.
		Advertisement.Ready("rewardedVideo", ShowResult.Finished);
		Player.damageCar(200f);
		Host.Run(0.1f);
		Assert.Equal(0f, Player.currentArmor());
		string screen = Host.Screen();
		Assert.Contains("PlayWithUpgrades: Play with Upgrades", screen);
		Assert.Contains("Text_Sector: Track: 77 | Time: ", screen);
		Assert.Contains(" | Clean Sectors: ", screen);
		Assert.Null(GameObject.Find("Fixed Joystick"));
		// The crash stores the score, the track seed and an info text, which the menu's best-score
		// view reads.
		Assert.Equal((int)Player.score, PlayerPrefs.GetInt("high", -1));
		Assert.Equal(77, PlayerPrefs.GetInt("highTrack", 0));
		Assert.StartsWith("Track: 77\nTime: ", PlayerPrefs.GetString("info", string.Empty));

		Host.Command("RequestNewGame");
		// Requesting a new game with a finished ad leaves four rewards. Once the new game is
		// ready, each upgrade is at 2 and one reward has been spent.
		Assert.Equal(4, PlayerPrefs.GetInt("reward", 0));
		Assert.True(RunUntil(() => Race.IsGameReady(), 2f));
		Assert.Equal(2, Player.speedUpgrade);
		Assert.Equal(2, Player.boostUpgrade);
		Assert.Equal(2, Player.handlingUpgrade);
		Assert.Equal(3, PlayerPrefs.GetInt("reward", 0));

		Advertisement.Ready("rewardedVideo", null);
		RunToRaceStart();
		Player.damageCar(200f);
		Host.Run(0.1f);
		// With no ad ready, the same button reads "Play again" instead.
		Assert.Contains("PlayWithUpgrades: Play again", Host.Screen());
		Host.Command("LoadMenuScene");
		Assert.NotNull(GameObject.Find("Menu"));
	}

	[Fact]
	public void TheScreenFollowsThePlayerOverTheTrack()
	{
		Load("Game");
		RunToRaceStart();
		Host.Command("stick:0,1");
		Host.Run(2f);
		Texture2D screen = Find<PixelDrawTrack>("PixelScreen").TextureDraw.Texture;
		int rails = 0, cars = 0;
		for (int x = 0; x < screen.width; x++)
		{
			for (int y = 0; y < screen.height; y++)
			{
				// Rails are counted as exactly green pixels and cars as exactly peach ones after
				// two seconds of driving.
				rails += screen.GetPixel(x, y) == TextureDraw.Palette16.Instance.green ? 1 : 0;
				cars += screen.GetPixel(x, y) == TextureDraw.Palette16.Instance.peach ? 1 : 0;
			}
		}
		Assert.True(rails > 100);
		Assert.True(cars > 10);
	}
}
