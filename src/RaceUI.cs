/*
 * Runs the race HUD as a scene singleton. Start looks up the widgets by object name and sets up a
 * pool of status-message slots. Each FixedUpdate then smooths the frame time (and can throttle
 * PixelDrawTrack redraws), moves queued status messages through the slots, drives the countdown,
 * speed, armour and chase sliders, and switches to a game-over summary once armour reaches zero,
 * saving a record in PlayerPrefs. Restarting goes through RequestNewGame, which may show a
 * rewarded ad whose callback grants "reward" credit before reloading the Game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class RaceUI : MonoBehaviour
{
	/// <summary>
	/// One status-message slot: ta counts seconds into the slot's current cycle, ttl is how long
	/// the rise-and-fade lasts, and delay holds the slot back before its first cycle begins.
	/// </summary>
	class StatusText
	{
		public Text text;
		public float ttl;
		public float ta;
		public float delay;
	}


    /// <summary>
    /// Set only in Start, so Instance returns null until this component has started.
    /// </summary>
    static RaceUI instance = null;

    public static RaceUI Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Exponential moving average of unscaled frame time; it starts at 0 and UpdateStats uses it
    /// for the fps figure.
    /// </summary>
    private float deltaTime;

    List<StatusText> statuses = new List<StatusText>();
    /// <summary>
    /// Length in seconds of one slot cycle; each slot can pick up a new message only once per
    /// cycle.
    /// </summary>
    float statusTTL = 4f;
    Slider speedSlider;
    Slider armourSlider;
    Slider timeSlider;

    Text speedText;
    Text statsText;
    Text scoreText;
    Text distanceText;
    Text sectorText;
    Text statusText;
    Text countdownText;
    GameObject buttons;
    FixedJoystick joystick;
    Image speedFill;

    public RaceCar car;
    public Game game;
    PixelDrawTrack drawTrack;
    bool showStats;

    /// <summary>
    /// Messages waiting for a free slot, shown in the order they were added.
    /// </summary>
    Queue<string> _texts = new Queue<string>();

    void Start()
    {
        instance = this;

        drawTrack = GameObject.Find("PixelScreen").GetComponent<PixelDrawTrack>();

        timeSlider = GameObject.Find("Slider_Time").GetComponent<Slider>();
        speedSlider = GameObject.Find("Slider_Speed").GetComponent<Slider>();
        // Takes the second Image found under the speed slider as the fill whose colour FixedUpdate
        // switches on boost.
        speedFill = speedSlider.GetComponentsInChildren<Image>()[1];
        armourSlider = GameObject.Find("Slider_Shield").GetComponent<Slider>();
        speedSlider.maxValue = 200;
        armourSlider.maxValue = 100;
        statsText = GameObject.Find("Text_Stats").GetComponent<Text>();
        countdownText = GameObject.Find("Text_CountDown").GetComponent<Text>();
        distanceText = GameObject.Find("Text_Travel").GetComponent<Text>();
        scoreText = GameObject.Find("Text_Score").GetComponent<Text>();
        sectorText = GameObject.Find("Text_Sector").GetComponent<Text>();
        buttons = GameObject.Find("Buttons");
        joystick = GameObject.Find("Fixed Joystick").GetComponent<FixedJoystick>();
        buttons.SetActive(false);

        // Any nonzero stored value turns the stats overlay on.
        showStats = PlayerPrefs.GetInt("showStats",0) != 0;

        GameObject go = GameObject.Find("StatusText");
        Text[] txts = go.GetComponentsInChildren<Text>();
        float delay = 0f;

        foreach (Text t in txts)
        {
			StatusText s = new StatusText();
            s.text = t;
			s.ttl = 2.5f;
			s.ta = 0f;
			// Staggers the slots evenly across one cycle. With 4 slots and statusTTL 4 the delays
			// are 1, 2, 3 and 4 seconds, so their pick-up moments are one second apart.
			s.delay = delay = delay + statusTTL / txts.Length;
            t.enabled = false;
            statuses.Add(s);
        }
        // Advances the slots by 200 × 0.2 = 40 simulated seconds so they start out of phase. A
        // slot that reaches its turn here shows something only if a message is already queued.
        for (int i = 0; i < 200; i++)
        {
            UpdateStatusText(0.2f);
        }
    }


    void UpdateStats()
    {
        float prevdt = deltaTime;
        // Moves the average 10% of the way toward the latest frame time. For example, an average
        // of 0.016 and a frame of 0.116 give 0.026.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
       
               
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        if (showStats)
        {
            statsText.text = drawTrack.TextureDraw.Statistics.ToString() + string.Format(" {0:0.0}ms {1:0.}fps", msec, fps);
        }

        // let's carefully check the delta time and it's stability before we 
        // make any decisions for the quality of the display updates.
        if (drawTrack && fps < 20 && prevdt > 0)
        {
            // drop display updates to 1 per second for a few seconds.
            drawTrack.lowFPSTime = 3f;
        }
        else
        {
            // Once fps recovers, the throttle decays geometrically, from 3 to 0.9 to 0.27 and so
            // on, each tick.
            drawTrack.lowFPSTime *= 0.3f;
        }

    }

    public void AddStatus(string s, float ttl, bool force = false)
    {
        // Unforced messages are dropped unless the game is ready or the race is running.
        if (!force) {
            if (!game.IsGameReady() && !game.IsRaceOn()){
                return;
            }
        }
        _texts.Enqueue(s);
    }

    public void ClearStatus()
    {
        _texts.Clear();
    }

    /// <summary>
    /// Steps every slot by dt seconds. It is called from Start with 0.2 and from FixedUpdate with
    /// Time.deltaTime.
    /// </summary>
    void UpdateStatusText(float dt)
    {
        Color toColor = new Color(255, 255, 255, 0);
        foreach (StatusText s in statuses)
        {
            if (s.delay > 0f)
            {
                s.delay -= dt;
                continue;
            }
            s.ta += dt;

            // At the end of each 4-second cycle the slot is hidden and cleared. It is shown again
            // only if a message can be dequeued.
            if (s.ta >= statusTTL)
            {
                s.text.enabled = false;
                s.text.text = string.Empty;
                // Subtracting the cycle length instead of zeroing ta keeps any overshoot, so the
                // slots stay out of phase.
                s.ta -= statusTTL;

                if (_texts.Count > 0)
                {
                    s.text.text = _texts.Dequeue();
                    s.text.enabled = true;
                }
            }

            if (s.text.enabled)
            {
                Vector3 p = s.text.transform.localPosition;
                // Over ttl (2.5s) the text rises from y 0 to 80 and fades to toColor. Both Lerps
                // clamp, so for the rest of the 4-second cycle it holds at 80 with its final
                // colour.
                p.y = Mathf.Lerp(0f, 80f, ((s.ta) / s.ttl));
                s.text.transform.localPosition = p;
                s.text.color = Color.Lerp(Color.white, toColor, s.ta / s.ttl);
            }
        }
    }



    /// <summary>
    /// Seconds as two-digit fields, for example 75 → "01m:15s" and 3725 → "01h:02m:05s". Zero
    /// returns "00s".
    /// </summary>
    string formatTime(int secs)
    {
        if (secs == 0)
        {
            return "00s";
        }
        System.TimeSpan t = System.TimeSpan.FromSeconds(secs);

        string answer = string.Empty;
        if (t.Hours > 0)
            answer = string.Format("{0:D2}h:{1:D2}m:{2:D2}s",
                    t.Hours,
                    t.Minutes,
                    t.Seconds);
        else
            answer = string.Format("{0:D2}m:{1:D2}s",
                    t.Minutes,
                    t.Seconds);
        return answer;
    }

    void FixedUpdate()
    {
        UpdateStats();
        UpdateStatusText(Time.deltaTime);
        if (game.IsGameReady() && !game.IsRaceOn())
        {
            // Below 0.45 seconds left, "Go!" is shown. Otherwise the whole seconds are rounded up.
            if (game.countDown < 0.45f)
            {
                countdownText.text = "Go!";
            }
            else if (game.countDown != 0)
            {
                // For example countDown 2.3 gives c = 3 and shows "3". A value of 3.5 gives 4,
                // which stays blank because only 3 and below are drawn.
                int c = (int)(game.countDown) + 1;
                countdownText.text = string.Empty;
                if (c <= 3)
                {
                    countdownText.text = string.Empty + c;
                }
            }
        }
        // The countdown text is destroyed the first tick countDown is exactly 0. Nulling the
        // reference keeps this from running again.
        if (countdownText != null && game.countDown == 0f)
        {
            countdownText.text = string.Empty;
            countdownText.gameObject.transform.parent = null;
            Destroy(countdownText.gameObject);
            countdownText = null;
        }

        if (car.isBoostUp)
        {
            speedFill.color = TextureDraw.Palette16.Instance.indigo;
        }
        else
        {
            speedFill.color = TextureDraw.Palette16.Instance.green;
        }

        distanceText.text = "Sector: " + (car.trackPosition.segment.sector + 1) + " Multiplier: x" + (int)car.Multiplier;
        scoreText.text = string.Empty + (int)car.score;
        // Armour is floored and scaled to 0–1, then back up by the slider's maxValue of 100.
        float current = Mathf.Floor(car.currentArmor()) / 100;
        speedSlider.value = (car.SpeedIndicator()) * speedSlider.maxValue;
        armourSlider.value = current * armourSlider.maxValue;
        float chaseTime = Game.chaseTime;
        // Fraction of the chase time still left. With chaseTime 10 and timeBehind 4 it is 0.6; a
        // car more than chaseTime behind is clamped to 0.
        float chaseLeft = (chaseTime - car.timeBehind)/chaseTime;
        timeSlider.value = Mathf.Clamp(chaseLeft, 0, 1);

        // Runs only on the first tick with no armour. It reveals the buttons, labels the restart
        // button by ad readiness and hides the joystick.
        if (!buttons.activeSelf && car.currentArmor() <= 0)
        {
            buttons.SetActive(true);
			Text pt = GameObject.Find("PlayWithUpgrades").GetComponent<Text>();

			if (Advertisement.IsReady("rewardedVideo"))
			{
                pt.text = "Play with Upgrades";
			}
            else
            {
				pt.text = "Play again";
			}
            joystick.gameObject.SetActive(false);
        }
        else
        {
            // On later ticks this clears sectorText, so the game-over summary below is rebuilt
            // every tick while armour stays at zero.
            sectorText.text = string.Empty;
        }

        if (car.currentArmor() <= 0)
        {
            if (sectorText.text == string.Empty)
            {
                Game.SectorStats stats = game.FinalStats();
                string s = string.Empty;
                s += "Track: " + game.Track.randomSeed + "\n";
                s += "Time: " + formatTime((int)Mathf.Floor(stats.time)) + "\n";
                s += "Sector: " + (car.trackPosition.segment.sector + 1) + "\n";
                s += "Distance: " + Mathf.Floor(stats.travel) + "\n";
                s += "Avg. Speed: " + Mathf.Floor(stats.speed) + "\n";
                s += "Time in Lead: " + formatTime((int)Mathf.Floor(stats.timeInLead)) + "\n";
                s += "Clean Sectors: " + stats.clean;
                sectorText.text = s;
                // The stored record is replaced when the score beats it or when it was set on a
                // different track seed. So the first game-over on a new seed always overwrites it,
                // even with a lower score.
                if (PlayerPrefs.GetInt("high", 0) < (int)car.score || PlayerPrefs.GetInt("highTrack", 0) != game.Track.randomSeed) {
                    PlayerPrefs.SetInt("high", (int)car.score);
                    PlayerPrefs.SetInt("highTrack", game.Track.randomSeed);
                    PlayerPrefs.SetString("info", s);
                    PlayerPrefs.Save();
                }
            }
        }
        else
        {
            sectorText.text = string.Empty;
        }

        // Debug keys, active only when running in the macOS editor.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (Input.GetKey(KeyCode.X)) { car.boostUp(); }
            if (Input.GetKey(KeyCode.Z)) { car.damageCar(10f); }
            if (Input.GetKey(KeyCode.Q)) { game.PlayEffect(0);car.SetShape(0); }
            if (Input.GetKey(KeyCode.W)) { game.PlayEffect(1); car.SetShape(1); }
            if (Input.GetKey(KeyCode.E)) { game.PlayEffect(2); car.SetShape(2); }
            if (Input.GetKey(KeyCode.R)) { ReloadScene(); }
            if (Input.GetKey(KeyCode.A)) { car.ForceAdvance(); }
            if (Input.GetKey(KeyCode.L)) { drawTrack.lowFPSTime = 3f; }
        }
    }

    public void LoadMenuScene()
    {
        SceneManager.LoadScene("Menu_Endless");
    }

    public void ReloadScene()
    {
        SceneManager.LoadScene("Game");
    }


    /// <summary>
    /// Hides the Canvas first. With reward credit stored, the scene reloads at once. Otherwise a
    /// ready rewarded ad plays with NewGameResult as its callback, and if none is ready the scene
    /// reloads directly.
    /// </summary>
    public void RequestNewGame()
    {
        GameObject.Find("Canvas").SetActive(false);
        if (PlayerPrefs.GetInt("reward", 0) > 0)
        {
            ReloadScene();
            return;
        }
        //Check if Rewarded Ad is ready
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = NewGameResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            // we have no reward
            ReloadScene();
        }
    }



    void NewGameResult(ShowResult result)
    {
        switch (result) {
            case ShowResult.Finished:
                {
                    // A finished ad adds 4 credits, capped at 10. For example 8 + 4 = 12 is stored
                    // as 10.
                    int r = (PlayerPrefs.GetInt("reward", 0) + 4);
                    if (r > 10)
                    {
                        r = 10;
                    }
                    PlayerPrefs.SetInt("reward", r);
                    break;
                }
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }
        // Every result, including a skipped or failed ad, ends in a scene reload.
        ReloadScene();

	}


}
