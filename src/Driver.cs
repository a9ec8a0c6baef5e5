/*
 * Steers a race car automatically: each physics step after the race starts, it points the car at
 * its racing-line point, and drone cars also throttle up.
 */
using UnityEngine;

public class Driver : MonoBehaviour {

	Game game;
	RaceCar car;
	Track track;

	public TrackPoint trackPosition;
	public TrackPoint trackTarget;

	public Vector3 currentTarget;
	public Vector3 racingTarget;

	private int steer = 0;
	private int racingLine = 1;

	void Start () {
		game = this.GetComponentInParent<Game> ();
		car = this.gameObject.GetComponent<RaceCar> ();
		track = this.gameObject.GetComponentInParent<Track> ();
		racingLine = 1;

		// The loop body runs once, so a drone gets one Speed and one Handling upgrade.
		if (car.isDrone) {
			// Set up handling on drone, as its per trak and doesn't persist.
			for (int i = 0; i < 1; i++) {
				car.Upgrade (RaceCar.Upgrades.Speed, false);
				car.Upgrade (RaceCar.Upgrades.Handling, false);
			}
		}
	}

	void ChangeRacingLine () {
		// Integer Random.Range excludes the top value, so the line becomes 0, 1 or 2.
		racingLine = Random.Range (0, 3);
	}

	void FixedUpdate () {
		if (!game.IsRaceOn () || car == null || car.trackTarget == null) {
			return;
		}

		Vector3 racingVector = car.racingLineVector - this.transform.position;

		// Drive drive drive
		car.CarVector = racingVector.normalized;
		if (car.isDrone) {
			car.throttleUp();
		}
	}
}
