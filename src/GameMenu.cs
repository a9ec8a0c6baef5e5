/*
 * Keeps the pixel screen drawn grayscale with a tint 80% of the way from palette green to black,
 * reset every physics step.
 */
using UnityEngine;

public class GameMenu : MonoBehaviour {

	PixelDrawTrack drawTrack;
	TextureDraw pd;

	void Start () {
		this.drawTrack = GameObject.Find ("PixelScreen").GetComponent<PixelDrawTrack>();
		pd = this.drawTrack.TextureDraw;
	}

	void FixedUpdate () {
		pd.grayscaled = true;
		pd.tinted = true;
		pd.tintColor = Color.Lerp (pd.Palette.green, Color.black, 0.8f);
	}
}
