/*
 * Makes engine sound for a race car: the audio callback writes noise while the car moves, a
 * low-pass filter opens with speed, and music fades in unless its setting is off.
 */
using UnityEngine;

public class EngineSound : MonoBehaviour {
	public RaceCar car;
	public float cutoffOn = 800f;
	public float cutoffOff = 100f;
	public float offset;
	public bool engineOn;

	private FastRandom _random;

	AudioLowPassFilter lowPassFilter;
	GameObject music;
	GameObject effects;
	AudioSource background;

	void Start() {
		_random = new FastRandom ();
		lowPassFilter = this.GetComponent<AudioLowPassFilter> ();
		effects = GameObject.Find ("Effects");
		if (PlayerPrefs.GetInt ("sounds", 0) == 0) {
			effects.SetActive (false);
		}

		music = GameObject.Find ("Music");
		// The source is fetched before the music object can be disabled, so Update can still hold
		// it silent.
		background = music.GetComponentInChildren<AudioSource> ();
		if (PlayerPrefs.GetInt ("music", 0) == 0) {
			music.SetActive (false);
			music = null;
		}
	}

	void Update() {
		if (!car) {
			return;
		}

		if (lowPassFilter) {
			// Cutoff is speed times 100, so speed 8 gives 800.
			lowPassFilter.cutoffFrequency = car.currentSpeed () * 100f;
		}

		if (background != null && background.volume < 1f) {
			// Rising 0.1 per second, volume goes from silent to full in ten seconds.
			background.volume = Mathf.Clamp (background.volume + Time.deltaTime * 0.1f, 0f, 1f);
		}

		if (!music) {
			background.volume = 0f;
		}
	}
		
	void OnAudioFilterRead (float[] data, int channels) {
		if (!effects || !car || car.currentSpeed () < 0.1f) {
			return;
		}

		for (int i = 0; i < data.Length; i++) {
			// Samples are replaced, not mixed: a random value doubled, minus 1, plus offset.
			data [i] = (float)((_random.NextDouble () * 2.0f - 1.0f) + offset);
		}
	}
}
