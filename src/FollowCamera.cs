using UnityEngine;

public class FollowCamera : MonoBehaviour {

	public Transform target;
	RaceCar car;
	Camera camera;

	public float dampTime = 1.5f;
	private Vector3 velocity = Vector3.zero;

	void Start () {

	}

	void FixedUpdate () {
		FollowTarget (true);
	}

	/// <summary>
	/// Passing false snaps the camera onto the car in one call, since SmoothDamp with zero time
	/// goes straight to the point.
	/// </summary>
	public void FollowTarget (bool dampen) {
		if (!target) {
			return;
		}


		// The car and camera are looked up lazily because target may be assigned after Start.
		if (!car) {
			car = target.gameObject.GetComponent<RaceCar> ();
		}

		if (!camera) {
			camera = this.GetComponent<Camera> ();
		}

		float damp = dampTime;
		if (!dampen) {
			damp = 0f;
		}

		// Get the carPosition in viewspace, this will return [0.0, 0.0] -> [1.0, 1.0]
		Vector3 carViewPos = camera.WorldToViewportPoint (car.targetPosition);

		// Convert viewspoint to worldspace, and measure the distance from the car
		Vector3 targetDiff = car.targetPosition - camera.ViewportToWorldPoint (new Vector3 (0.5f, 0.5f, carViewPos.z));

		// Add the difference to your current camera position.
		Vector3 point = transform.position + targetDiff;

		// Keep the camera at a fixed depth.
		point.z = -24;

		// Now call the smoothdamp function normally.
		transform.position = Vector3.SmoothDamp(transform.position, point, ref velocity, damp);
	}
}
