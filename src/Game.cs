/*
 * Runs a race and scores the player's car. FixedUpdate drives the sequence: SetupCars places the
 * cars once the track is ready, a countdown follows, and then UpdateSectorStats runs each step
 * while the car has armor. Sector records are appended to sectorStats in the order they are
 * entered. Each finished sector pays out score. FinalStats sums all records once and caches the
 * result.
 */
using UnityEngine;
using System.Collections.Generic;

public class Game : MonoBehaviour {
	
	/// <summary>
	/// Static, so every Game shares it: the most time behind that is tracked before damage begins.
	/// </summary>
	public static float chaseTime = 300f;

	/// <summary>
	/// It drops 0.65 per second, so 3.8 lasts about 5.8 seconds before IsRaceOn turns true.
	/// </summary>
	public float countDown = 3.8f;

	/// <summary>
	/// The effect codes that PlayEffect takes.
	/// </summary>
	public static class SoundEffect {
		public const int UPGRADE = 0;
		public const int POSITIVE = 3;
	}

	Track track;
	public Track Track{
		get{ return track; }
	}

	// Stats
	public class SectorStats {
		public int sectorId;
		public float startTime;
		public float endTime;
		public float leadTime;
		public float startDistance;
		public float endDistance;
		public float damage;
		public int racePosition;
		public float speed;
		public float travel;
		public float time;
		public float timeInLead;
		public int clean;
		public bool computed;

		/// <summary>
		/// Until a finalizing call, each call recomputes from the current bounds; after one, later
		/// calls return at once. Speed is floored travel per time, so 250 over 4 gives 62. A zero
		/// time makes the float division give infinity or NaN.
		/// </summary>
		public void Compute(bool finalize = false) {
			if (computed) {
				return;
			}
			computed = finalize;
			travel = endDistance - startDistance;
			time = endTime - startTime;
			speed =  Mathf.Floor(travel / time);
		}
	}

	public List<SectorStats> sectorStats = new List<SectorStats> ();

	RaceCar car;
	RaceCar[] cars;
	PixelDrawTrack drawTrack;
	RandomTrack randomTrack;

	AudioSource effect1;
	AudioSource effect2;
	AudioSource effect3;
	AudioSource effectCoin;

	public SectorStats finalStats;
	SectorStats currentSectorStats;

	float gameTime = 0;
	float lastArmor = 0;

	// Enter a new sector, decides when you exit the other one.
	void EnterSector (float time) {
		if (currentSectorStats != null) {
			// exitSector
			ExitSector (time);
		}
		// The new record is added while still open, so the last list entry is always the sector in
		// progress.
		currentSectorStats = new SectorStats ();
		currentSectorStats.sectorId = car.trackPosition.segment.sector;
		currentSectorStats.startTime = time;
		currentSectorStats.startDistance = car.Travel ();
		this.sectorStats.Add (currentSectorStats);
	}

	void ExitSector(float time) {
		currentSectorStats.endTime = time;
		currentSectorStats.endDistance = car.Travel ();

		// Compute sector stats
		currentSectorStats.Compute (true);

		car.SetStatus("Sector complete", 2.5f);
		// Travel earns a point per 5 units. The speed bonus maps 0 to 100 onto 0 to 500, so speed
		// 40 gives 200; Lerp clamps, so speeds above 100 give 500.
		car.Score (currentSectorStats.travel / 5f, true);
		car.SetStatus("Speed Bonus", 2.5f);
		car.Score (Mathf.Lerp (0, 500, currentSectorStats.speed/100), true);
		if (currentSectorStats.damage == 0) {
			car.SetStatus ("Clean sector", 2.5f);
			car.Score (500, true);
		}
	}

	/// <summary>
	/// The newest finished sector is second from the end, because the last entry is still open;
	/// this is null until a second sector starts.
	/// </summary>
	public SectorStats LastComputedSector() {
		if (this.sectorStats.Count < 2) {
			return null;
		}
		return this.sectorStats [this.sectorStats.Count - 2];
	}

	/// <summary>
	/// Built on first call and then cached, finalizing every record including the open one. Its
	/// speed is the mean of the sector speeds; with no sectors, 0/0 gives NaN.
	/// </summary>
	public SectorStats FinalStats () {
		if (finalStats == null) {
			finalStats = new SectorStats ();

			// Combine all stats;
			foreach (SectorStats stats in this.sectorStats) {
				stats.Compute (true);
				finalStats.travel += stats.travel;
				finalStats.time += stats.time;
				finalStats.speed += stats.speed;
				finalStats.timeInLead += stats.timeInLead;

				if (stats.damage <= 0) {
					finalStats.clean++;
				}
			}

			// Average out speeds.
			finalStats.speed = finalStats.speed / this.sectorStats.Count;
		}
		return finalStats;
	}

	void UpdateSectorStats (float time) {
		if (!car) {
			return;
		}

		// The clamp keeps a long frame hitch from adding more than one second.
		float deltaTime = Mathf.Clamp (time, 0f, 1f);
		gameTime += deltaTime;
		// A new sector opens a record and ends the step, so that step skips damage and lead
		// checks.
		if (currentSectorStats == null || currentSectorStats.sectorId != car.trackPosition.segment.sector) {
			EnterSector (gameTime);
			return;
		}

		// update an existing stat with metrics.
		if (car.currentArmor () < lastArmor) {
			// We took some damage.
			this.currentSectorStats.damage += lastArmor - car.currentArmor();
		}
		// lastArmor starts at 0, so damage only counts once armor has been sampled a step earlier.
		this.lastArmor = car.currentArmor();
		currentSectorStats.endTime = gameTime;
		currentSectorStats.endDistance = car.Travel ();

		// if no other car is ahead of us, we're in the lead...
		bool lead = true;
		// A rival is ahead if it is on a higher segment id, or on the same segment at an equal or
		// higher index; a tie denies the lead.
		foreach (RaceCar iCar in cars) {
			if (iCar == car) {
				continue;
			}
			if (iCar.trackPosition.segment.id > car.trackPosition.segment.id) {
				lead = false;
				break;
			} else if (iCar.trackPosition.segment.id == car.trackPosition.segment.id && iCar.trackPosition.index >= car.trackPosition.index) {
				lead = false;
				break;
			}
		}

		// This method never lowers timeBehind, so it only grows while the car is not leading.
		if (lead) {
			car.leadMultiplier = 3.0f;
			this.currentSectorStats.timeInLead += deltaTime;	
		} else {
			car.timeBehind += deltaTime;
			car.leadMultiplier = 0;
		}

		car.timeBehind = Mathf.Clamp (car.timeBehind, 0f, chaseTime);
		// Damage of 1 applies on each step where timeBehind sits at the clamped chaseTime.
		if (car.timeBehind >= chaseTime) {
			// Damage, car loss.
			car.damageCar (1f);
		}
	}
		
	// Use this for initialization
	void Start () {
		track = this.gameObject.GetComponent<Track> ();
		// The seed defaults to 23125 when no "seed" pref exists.
		track.randomSeed = PlayerPrefs.GetInt ("seed", 23125);
		// The first RaceCar found is treated as the player's car; cars also includes it.
		car = this.gameObject.GetComponentInChildren<RaceCar> ();
		cars = this.gameObject.GetComponentsInChildren<RaceCar> ();
		drawTrack = GameObject.Find ("PixelScreen").GetComponent<PixelDrawTrack> ();

		// Sounds stay off by default; if no sources are fetched, effect1 stays null and PlayEffect
		// does nothing.
		if (PlayerPrefs.GetInt ("sounds", 0) != 0 && GameObject.Find("Effect1")) {
			effect1 = GameObject.Find ("Effect1").GetComponent<AudioSource> ();
			effect2 = GameObject.Find ("Effect2").GetComponent<AudioSource> ();
			effect3 = GameObject.Find ("Effect3").GetComponent<AudioSource> ();
			effectCoin = GameObject.Find ("Coin").GetComponent<AudioSource> ();
		}

		// Drawing stays off until SetupCars has placed the cars.
		drawTrack.enableDraw = false;
	}

	bool carsPositioned = false;

	void SetupCars () {
		if (!track.IsTrackReady()) {
			return;
		}

		if (carsPositioned) {
			return;
		}

		// Cars are placed three track points apart, starting at 7 or at 2 on a track with an end,
		// so three cars on such a track get points 2, 5 and 8.
		RaceCar[] cars = track.GetComponentsInChildren<RaceCar> ();
		if (cars.Length > 0) {
			int i = 0;
			foreach (RaceCar thisCar in cars) {
				if (track != null) {
					int startIndex = 7; // Only in clockwise juice bar track
					if (track.HasEnd) {
						startIndex = 2; // start on the short track in controller.
					}
					thisCar.transform.position = track.TrackPoints [startIndex + i].point;
					thisCar.CarVector = track.TrackPoints [startIndex + i].carDir;
					i = i + 3;
				}
			}
			carsPositioned = true;
			drawTrack.enableDraw = true;
		}

		// This runs in the call that places the cars; one stored reward buys one Speed, Boost and
		// Handling upgrade, then the count is decremented and saved.
		int reward = PlayerPrefs.GetInt ("reward", 0);
		if (car && reward > 0) {
			for (int i = 0; i < 1; i++) {
				car.Upgrade (RaceCar.Upgrades.Speed, true);
				car.Upgrade (RaceCar.Upgrades.Boost, true);
				car.Upgrade (RaceCar.Upgrades.Handling, true);
			}
			reward--;
			RaceUI.Instance.AddStatus ("Ad rewards remaining: " + reward, 2.5f, true);
			PlayerPrefs.SetInt ("reward", reward);
			PlayerPrefs.Save ();
		}
	}

	void FixedUpdate () {
		if (!carsPositioned) {
			SetupCars ();
			return;
		}

		if (!IsGameReady ()) {
			return;
		}

		if (this.countDown > 0) {
			this.countDown -= Time.deltaTime * 0.65f;
			// Clamping to exactly 0 makes IsRaceOn true.
			if (this.countDown < 0) {
				this.countDown = 0;
			}
		}

		if (car && car.currentArmor () > 0 && IsRaceOn()) {
			UpdateSectorStats (Time.deltaTime);
		}
	}

	public bool IsGameReady () {
		return carsPositioned && track.IsTrackReady ();
	}

	public bool IsRaceOn () {
		return (countDown <= 0f);
	}

	public void PlayEffect (int i) {
		if (effect1 == null) {
			return;
		}

		// Codes 0 to 3 pick one of four sources; any other code plays nothing.
		switch (i) {
		case SoundEffect.UPGRADE:
			effect1.Play ();
			break;
		case 1:
			effect2.Play ();
			break;
		case 2:
			effect3.Play ();
			break;
		case SoundEffect.POSITIVE:
			effectCoin.Play ();
			break;
		}
	}
}
