/*
 * Steers the player's car from an on-screen joystick blended with the racing-line direction, and
 * throttles every physics step once the race is on.
 */
using UnityEngine;

public class DriverHuman : MonoBehaviour {

	public Joystick joystick;

	Game game;
	RaceCar car;
	Track track;

	void Start () {
		game = this.GetComponentInParent<Game> ();
		car = this.gameObject.GetComponent<RaceCar> ();
		track = this.gameObject.GetComponentInParent<Track> ();
	}

	void FixedUpdate () {
		if (!game.IsRaceOn ()) {
			return;
		}

		if (!joystick) {
			return;
		}

		Vector3 racingVector = car.racingLineVector - this.transform.position;

		float xAxisValue = joystick.Horizontal;
		float yAxisValue = joystick.Vertical;

		Vector3 driverInput = Vector3.right * xAxisValue + Vector3.up * yAxisValue;

		// A Lerp at 0.3 keeps 70% stick and 30% line, so a right stick with the line straight up
		// gives (0.7, 0.3); a centred stick follows the line at capped speed.
		if (driverInput != Vector3.zero) {
			car.CarVector = Vector3.Lerp (driverInput.normalized, racingVector.normalized, 0.3f);
			car.capSpeed = false;
		} else {
			car.CarVector = racingVector.normalized;
			car.capSpeed = true;
		}
		car.throttleUp();
	}
}
