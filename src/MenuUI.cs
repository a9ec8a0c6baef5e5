/*
 * Runs the main menu. Start finds the pixel screen and the UI labels by object name, loads saved
 * settings from PlayerPrefs and fills the labels. Each button handler changes one setting, saves
 * it at once and refreshes the labels through UpdateText. FixedUpdate keeps the shared screen
 * greyscaled with a darkened green tint. RequestNewTrack makes a new seed at once when the
 * "reward" pref is non-zero; otherwise it shows a rewarded video, and NewTrackResult stores the
 * reward and makes the seed once the video finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class MenuUI : MonoBehaviour
{
	private PixelDrawTrack drawTrack;
	private TextureDraw pd;
	private Text soundsButton;
	private Text musicButton;
	private Text seedText;

	private int sounds = 1;
	private int music = 1;
	private int seed = 1;
	private int high = 1;
	private string info = string.Empty;
	/// <summary>
	/// Counts sound toggles for this menu session only. ToggleSounds compares the count before
	/// increasing it, so showStats is first written as 1 on the tenth toggle (old count 9 &gt; 8).
	/// </summary>
	private int soundTaps;

	private GameObject titleText;
	private GameObject highButton;
	private bool showHighScore;

	// Use this for initialization
	void Start()
	{
		this.drawTrack = GameObject.Find( "PixelScreen" ).GetComponent<PixelDrawTrack>();
		// Read only once. It is non-null only if PixelDrawTrack.Start has already created the
		// TextureDraw, which is why FixedUpdate checks for null.
		this.pd = drawTrack.TextureDraw;
		this.soundsButton = GameObject.Find( "Sounds_Button" ).GetComponentInChildren<Text>();
		this.musicButton = GameObject.Find( "Music_Button" ).GetComponentInChildren<Text>();
		this.seedText = GameObject.Find( "Text_Seed" ).GetComponent<Text>();
		this.titleText = GameObject.Find( "Text_Title" );
		this.highButton = GameObject.Find( "High_Button" );

		// Stored values replace the field initializers. With nothing saved, sounds and music start
		// off and the seed is 23125.
		this.sounds = PlayerPrefs.GetInt( "sounds", 0 );
		this.music = PlayerPrefs.GetInt( "music", 0 );
		this.seed = PlayerPrefs.GetInt( "seed", 23125 );
		this.high = PlayerPrefs.GetInt( "high", 0 );
		this.info = PlayerPrefs.GetString( "info", string.Empty );

		UpdateText();
	}

	void FixedUpdate()
	{
		if ( this.pd != null )
		{
			this.pd.grayscaled = true;
			this.pd.tinted = true;
			this.pd.tintColor = Color.Lerp( this.pd.Palette.green, Color.black, 0.8f );
		}

		if ( ( Application.platform == RuntimePlatform.OSXEditor ) && Input.GetKey( KeyCode.X ) )
		{
			LoadGameScene();
		}
	}

	void UpdateText()
	{
		this.soundsButton.text = "Sounds: " + ( sounds != 0 ? "on" : "off" );
		this.musicButton.text = "Music: " + ( music != 0 ? "on" : "off" );

		if ( ( this.high > 0 ) && this.showHighScore )
		{
			this.seedText.text = "Best Score:\n" + high + "\n" + info;
			this.titleText.SetActive( false );
		}
		else
		{
			this.seedText.text = string.Empty;
			this.titleText.SetActive( true );
		}

		if ( this.high == 0 )
		{
			this.highButton.SetActive( false );
		}
	}

	public void LoadGameScene()
	{
		// LoadScene completes on the next frame, so the sounds value is still saved after this
		// call.
		SceneManager.LoadScene( "Game" );
		PlayerPrefs.SetInt( "sounds", sounds );
		PlayerPrefs.Save();
	}

	public void ToggleSounds()
	{
		this.sounds = ( this.sounds + 1 ) % 2;

		PlayerPrefs.SetInt( "sounds", this.sounds );
		PlayerPrefs.SetInt( "showStats", this.soundTaps++ > 8 ? 1 : 0 );
		PlayerPrefs.Save();

		UpdateText();
	}

	public void ToggleMusic()
	{
		this.music = ( this.music + 1 ) % 2;
		PlayerPrefs.SetInt( "music", this.music );
		PlayerPrefs.Save();

		UpdateText();
	}

	public void ShowAds()
	{
		Advertisement.Show();
	}

	public void ShowHigh()
	{
		this.showHighScore = !this.showHighScore;
		UpdateText();
	}

	public void RequestNewTrack()
	{
		if ( PlayerPrefs.GetInt( "reward", 0 ) == 0 )
		{
			if ( Advertisement.IsReady( "rewardedVideo" ) )
			{
				Advertisement.Show( "rewardedVideo", new ShowOptions { resultCallback = NewTrackResult } );
			}
		}
		else
		{
			this.GenerateTrackSeed();
		}
	}

	void NewTrackResult( ShowResult result )
	{
		switch ( result )
		{
			case ShowResult.Finished:
				PlayerPrefs.SetInt( "reward", 4 );
				this.GenerateTrackSeed();
				break;
			case ShowResult.Skipped:
				break;
			case ShowResult.Failed:
				break;
		}
	}

	public void GenerateTrackSeed()
	{
		FastRandom r = new FastRandom();
		this.seed = r.Next() % 32768;
		PlayerPrefs.SetInt( "seed", this.seed );
		PlayerPrefs.Save();
		this.seedText.text = string.Empty;
	}
}
