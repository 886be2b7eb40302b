/*
 * Runs the menus, session flow, high-score record and ad consent. Start measures the spawn width,
 * loads saved prefs and starts two coroutines: WaitForStart, which begins play once the static
 * playing flag is set, and GenericTask, which shows the consent pop-up or creates the ad object
 * once consent is known. StartGame turns on the gameplay UI, meerkat control and LevelControl,
 * then runs Spawn, which drops point objects at random x, and GameOver, which polls the meerkat
 * status and ends the session. Starting again after a return to the menu or a restart reloads the
 * scene, and the static flags keep the playing, ad and consent state across that reload.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GameController: MonoBehaviour
{
	private const string PRIVACY_POLICY_URL = "https://privacy.example/home";

	public Camera cam;

	public GameObject point;

    private const int HIGH_SCORE_LETTER_COUNT = 9;
    /// <summary>
    /// ShowHighScoreText activates the first nine entries, so this array needs at least that many.
    /// </summary>
    public GameObject[] highScoreLetter;

    public Score score;

	/// <summary>
	/// In DEMO mode this counts down to 0, which ends the spawn loop; GameOver also zeroes it.
	/// </summary>
	public float timeLeft;
	/// <summary>
	/// Elapsed play time outside DEMO mode; it is also the time saved with a high score.
	/// </summary>
	public float time;
	/// <summary>
	/// Half-width of the spawn band in world units, less the point's half-width, so spawned points
	/// stay fully on screen.
	/// </summary>
	private float maxWidth;
	private bool gameOver;
	/// <summary>
	/// Delay before the game-over UI appears: 0.5 s the first time, then FixedUpdate re-shows it
	/// and rechecks the high score every 1 s.
	/// </summary>
	private float gameOverTimeLeft = 0.5f;
	private bool showAbout;
	private bool showMainMenu;

    public Text timerText;

	private float highScoreTime;
	private int highScore;
	/// <summary>
	/// 0 means not given or withdrawn, 1 do-not-track (non-personalized ads), 2 full consent
	/// (personalized ads); stored under UserConsent.
	/// </summary>
	private int userConsent;
    public Text highTimeText;

    /// <summary>
    /// Once set it stays true until the scene reloads, so CheckHighScore records at most one record
    /// per scene.
    /// </summary>
    private bool highScoreSet;

 	/// <summary>
 	/// Chooses countdown mode, driven by timeLeft, or open-ended timed mode, driven by time.
 	/// </summary>
 	public bool DEMO = true;

    public GameObject adMob;
	public GameObject meerkat;
	public GameObject gameOverText;
	public GameObject restartButton;
	public GameObject exitGameButton;
	public GameObject splashScreen;
	public GameObject startButton;
	public GameObject aboutButton;
	public GameObject aboutText1;
    public GameObject aboutText2;
    public GameObject aboutText3;
	public GameObject scoreText;
	public Text highScoreText;
	public GameObject timeText;
	public GameObject returnButton;
	public GameObject mainMenuButton;
    public GameObject settingsMenuText;
    public GameObject privacyButton;
    public GameObject consentPopUp;
    public GameObject consentOkButton;
    public GameObject withDrawButton;

   	public MeerkatController meerkatController;
	public MeerkatStatus meerkatStatus;
	public AudioSource MenuSound;
	public AudioSource AboutSound;
    public AudioSource ButtonSound;
    public AudioSource HighScoreSound;
    public AudioSource GameOverSound;
    public LevelControl levelControl;
    public GameObject canvasBackground;
    public GameObject doNotTrack;
    public Toggle toggleConsent;
    public Toggle toggleDoNotTrack;

    /// <summary>
    /// Static, so a true value set just before a scene reload survives it and WaitForStart starts
    /// play in the new scene.
    /// </summary>
    private static bool playing = false;

    private static bool restarted = false;
    /// <summary>
    /// Static, so GenericTask instantiates the ad object at most once per run of the app, even
    /// across scene reloads.
    /// </summary>
    private static bool admobinit = false;
    /// <summary>
    /// Static request flag polled by GenericTask; Start raises it when no consent is saved.
    /// </summary>
    private static bool askConsent = false;

    /// <summary>
    /// Kept so StartGameFromButton can stop this exact running instance; StopCoroutine needs the
    /// same enumerator that was started.
    /// </summary>
    private IEnumerator waitForStart;

    void Start()
	{
        // Turns off Unity logging globally, so the Debug.Log calls in these scripts print nothing.
        UnityEngine.Debug.unityLogger.logEnabled = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Must come before the consent checks below, because it loads userConsent.
        GetPlayerPrefs();

        if (cam == null)
		{
			cam = Camera.main;
		}

		// Example: if the top-right screen corner maps to world x 3.0 and the point's half-width
		// is 0.25, maxWidth is 2.75, so spawn x falls in -2.75 to 2.75.
		Vector3 upperCorner = new Vector3 (Screen.width, Screen.height , 0.0f);
		Vector3 targetWidth = cam.ScreenToWorldPoint(upperCorner);
		float pointWidth = point.GetComponent<Renderer>().bounds.extents.x;
		maxWidth = targetWidth.x - pointWidth;

        // PlayerPrefs.GetInt returns 0 for a missing key, so a first run also asks for consent.
        if (userConsent == 0)
        {
            askConsent = true;
        }

        toggleConsent.onValueChanged.AddListener((value) => { CheckConsentStatus(toggleConsent); });

        // The do-not-track listener is added only after this, so restoring the saved state does
        // not save it again or request a banner.
        if (userConsent == 1)
        {
            toggleDoNotTrack.isOn = true;
        }

        toggleDoNotTrack.onValueChanged.AddListener((value) => { CheckDoNotTrackStatus(toggleDoNotTrack); });

        MenuSound.PlayDelayed(1f);

        waitForStart = WaitForStart();
        StartCoroutine(waitForStart);
        StartCoroutine(GenericTask());
    }

    /// <summary>
    /// Polls every half second until playing is set, already true from the static after a reload;
    /// the start button stops it when it starts the game without a reload.
    /// </summary>
    IEnumerator WaitForStart()
    {
        while (true)
        {
            if (playing)
            {
                StartGame();
                Debug.Log("WaitForStart: StartGame");
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so both clocks advance by play
    /// time per physics step.
    /// </summary>
    void FixedUpdate()
	{
        if (playing)
        {
            if (DEMO)
            {
                timeLeft -= Time.deltaTime;
                if (timeLeft < 0)
                {
                    timeLeft = 0;
                }
            }
            else
            {
                time += Time.deltaTime;
            }

            UpdateText();
        }
        else if (gameOver)
        {
            // Counts down the game-over delay; the UI and the high-score check are repeated each
            // time it runs out.
            gameOverTimeLeft -= Time.deltaTime;

            if (gameOverTimeLeft > 0)
            {
                return;
            }
            
            gameOverTimeLeft = 1.0f;
            GameOverItemsSetActive(true);
            CheckHighScore();
        }
	}

	/// <summary>
	/// Called either by WaitForStart after a reload or directly by StartGameFromButton; Spawn and
	/// GameOver both wait until playing is true.
	/// </summary>
	public void StartGame()
	{
		if (MenuSound.isPlaying)
		{
			MenuSound.Stop();
		}

		gameOver = false;

		// Hides the menu and game-over groups before showing the gameplay group, so only gameplay
		// UI remains.
		MenuItemsSetActive(false);
		GameOverItemsSetActive(false);
		GamePlayItemsSetActive(true);

		// The meerkat is placed above the screen before control and rotation are turned on.
		meerkatController.PrepareMeerkat();
		meerkatController.SetControl(true);
		meerkatController.GetComponent<RotateObject>().SetRotate(true);

        // SetStart(true) also makes LevelControl play its start jingle before the first level's
        // music.
        levelControl.SetStart(true);
        levelControl.SetGameOver(false);

        StartCoroutine(Spawn());
		StartCoroutine(GameOver());
	}

	/// <summary>
	/// Waits for playing, then polls the meerkat status every 0.1 s; the first false ends the
	/// session, freezes the meerkat, records any high score and picks the end sounds.
	/// </summary>
	IEnumerator GameOver()
	{
        while (!playing)
        {
            yield return new WaitForSeconds(0.5f);
        }            

        while (true)
		{
			if (!meerkatStatus.GetMeerkatStatus())
			{
				// Zeroing timeLeft also ends Spawn's loop in DEMO mode.
				timeLeft = 0.0f;

				gameOver = true;
				playing = false; // important !
                restarted = true;

				meerkatController.SetControl(false);
            
				meerkatController.GetComponent<RotateObject>().SetRotate(false);
				meerkatController.GetComponent<RotateObject>().gameOver = true;

                levelControl.SetStart(false);
                levelControl.SetGameOver(true);

				Destroy(meerkat, 10);

                Debug.Log("GameOver! ");

                // Must run before the sound choice below, because highScoreSet decides which track
                // plays.
                CheckHighScore();

                if (highScoreSet) 
				{
                    if (GameOverSound.isPlaying)
                    {
					    GameOverSound.Stop();
				    }

                    if (MenuSound.isPlaying)
                    {
                        MenuSound.Stop();
                    }

					HighScoreSound.Play();
					// The record fanfare plays first, then the about track follows after 4.5 s.
					AboutSound.PlayDelayed(4.5f);
				}
				else 
				{
					GameOverSound.Play();
					MenuSound.PlayDelayed(3f);
				}
                
                yield break;
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	IEnumerator Spawn()
	{
        while (!playing)
        {
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(2f); // warm up

		// In DEMO mode the loop runs until timeLeft reaches 0; otherwise time only grows, so only
		// the gameOver check below ends it.
		while (DEMO ? timeLeft > 0f : time >= 0)
		{
			if (gameOver)
			{
				timeLeft = 0.0f;
				break;
			}
            
            // Points spawn at this object's height, anywhere across the band set by maxWidth.
            var spawnPosition = new Vector3(Random.Range(-maxWidth, maxWidth), transform.position.y, 0.0f);
			var spawnRotation = Quaternion.identity;
			Instantiate(point, spawnPosition, spawnRotation);
			
			// Example: at Level3 the next point comes after a random 0.5 to 2 s.
			yield return new WaitForSeconds(Random.Range(levelControl.GetCurrentLevel().GetEggsMinSec(), levelControl.GetCurrentLevel().GetEggsMaxSec()));
		}
	}

    /// <summary>
    /// Polls every 0.1 s for the life of this object: a pending consent request wins, otherwise,
    /// once consent is nonzero, it creates the ad object once and requests a banner.
    /// </summary>
    IEnumerator GenericTask()
    {
        while (true)
        {
            if (askConsent)
            {
                
                AskConsent();
                askConsent = false;
                Debug.Log("GenericTask::AskConsent() ");
            }
            else if (!admobinit && userConsent != 0)
            {
                // Replaces the prefab reference with the spawned copy, which the later consent
                // handlers address.
                adMob = Instantiate(adMob);
                // Full consent (2) requests personalized ads; do-not-track (1) requests
                // non-personalized ones.
                adMob.GetComponentInChildren<GoogleAds>().RequestBanner(userConsent == 2 ? true: false);
                admobinit = true;
            }


            yield return new WaitForSeconds(0.1f);
        }
    }

    void CheckHighScore()
    {
        if (!highScoreSet)
        {
            // A record needs a higher score, or, with no saved score, a longer time. Example: with
            // 40 saved at 120 s, scoring 40 in 90 s sets a record, and 40 in 150 s does not.
            if ((score.Get() > highScore) || (highScore == 0 && time > highScoreTime) || (0 < highScore && score.Get() == highScore && time < highScoreTime)) // if score is the same the time defines the HighScore
            {
                highScoreSet = true;

                highScore = score.Get();
                highScoreTime = time;
                ShowHighScoreText();

                // Saving and then reloading refreshes the high-score and time texts from the
                // stored values; userConsent is saved with them.
                SetPlayerPrefs();
                GetPlayerPrefs();
            }
        }
    }

    void GetPlayerPrefs()
    {
        highScore = PlayerPrefs.GetInt("HighScore");
        highScoreTime = PlayerPrefs.GetFloat("HighScoreTime");
        userConsent = PlayerPrefs.GetInt("UserConsent");

        highScoreText.text = highScore.ToString("D4");

        // Example: a highScoreTime of 3725 s shows as 01:02:05, and a highScore of 42 shows as
        // 0042.
        var hoursH = Mathf.FloorToInt(highScoreTime / 60f / 60f);
        var minutesH = Mathf.FloorToInt(highScoreTime / 60f % 60f);
        var secondsH = Mathf.FloorToInt(highScoreTime % 60f);

        highTimeText.text = hoursH.ToString("D2") + ":" + minutesH.ToString("D2") + ":" + secondsH.ToString("D2");
    }

    void SetPlayerPrefs()
    {
        PlayerPrefs.SetInt("HighScore", highScore);
        PlayerPrefs.SetFloat("HighScoreTime", highScoreTime);
        PlayerPrefs.SetInt("UserConsent", userConsent);
        PlayerPrefs.Save();
    }

    void ShowHighScoreText()
    {
        for (int i = 0; i < HIGH_SCORE_LETTER_COUNT; i++)
        {
            highScoreLetter[i].SetActive(true);
        }
    }

    void UpdateText()
    {
        if (DEMO)
        {
            // Remaining seconds are rounded, so 4.6 s shows as 5.
            timerText.text = "Time Left:\n" + Mathf.RoundToInt(timeLeft);
        }
        else
        {
            var hours = Mathf.FloorToInt(time / 60f / 60f);
            var minutes = Mathf.FloorToInt(time / 60f % 60f);
            var seconds = Mathf.FloorToInt(time % 60f);

            timerText.text = "Time:\n" + hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
        }
    }

    /// <summary>
    /// Toggles the about screen: showing it hides the splash and main buttons, relabels the about
    /// button Back and swaps the menu music for the about track after 1 s; hiding it reverses this.
    /// </summary>
    public void AboutGame ()
    {
        ButtonSound.Play();
        showAbout = !showAbout;

        aboutText3.SetActive(showAbout);
        canvasBackground.SetActive(showAbout);

        splashScreen.SetActive(!showAbout);
        startButton.SetActive(!showAbout);
        exitGameButton.SetActive(!showAbout);
        mainMenuButton.SetActive(!showAbout);

        if (showAbout)
        {
            aboutButton.GetComponentInChildren<Text>().text = "Back"; 

            if (MenuSound.isPlaying)
            {
                MenuSound.Stop();
            }

            if (AboutSound.isPlaying)
            {
                AboutSound.Stop();
            }

            AboutSound.PlayDelayed(1f);
        }
        else
        {
            aboutButton.GetComponentInChildren<Text>().text = "About";

            if (AboutSound.isPlaying)
            {
                AboutSound.Stop();
            }

            MenuSound.PlayDelayed(1f);
        }
    }

    /// <summary>
    /// Ends the session and goes back to the menu: level music stops, LevelControl is told the game
    /// is over and the game is paused.
    /// </summary>
    public void ReturnToMenu() 
    {
        ButtonSound.Play();

        levelControl.StopAllLevelSounds();

        levelControl.SetStart(false);
        levelControl.SetGameOver(true);

		if (AboutSound.isPlaying)
		{
			AboutSound.Stop();
		}

        if (MenuSound.isPlaying)
        {
            MenuSound.Stop();
        }

        // Pausing here stops WaitForSeconds-based coroutines and sends the next
        // StartGameFromButton down its reload branch.
        Time.timeScale = 0f;

        GamePlayItemsSetActive(false); 
		GameOverItemsSetActive(false); 
        MenuItemsSetActive(true);

        MenuSound.PlayDelayed(1f);

        StopCoroutine(Spawn());
        StopCoroutine(GameOver());
    }
	
	/// <summary>
	/// Sets playing first, so after a reload WaitForStart in the new scene starts play on its first
	/// pass; with time running it starts the game directly instead.
	/// </summary>
	public void StartGameFromButton()
	{
        playing = true;
        gameOver = false;

        ButtonSound.Play();
        if (Time.timeScale == 0f)
        {
            Time.timeScale = 1f;
            Application.LoadLevel(Application.loadedLevel);
            Debug.Log("StartGameFromButton: loadedLevel");
        }
        else
        {
            // Without this, WaitForStart would also call StartGame when it next saw playing true.
            StopCoroutine(waitForStart);
            StartGame();
            Debug.Log("StartGameFromButton: StartGame");
        }


    }

    public void PrivacyPolicy()
    {
        ButtonSound.Play();

        Application.OpenURL(PRIVACY_POLICY_URL);
    }

    /// <summary>
    /// Toggles the settings panel the same way AboutGame toggles the about screen, with the panel
    /// items following showMainMenu.
    /// </summary>
    public void MainMenu ()
    {
        ButtonSound.Play();

        showMainMenu = !showMainMenu;

        canvasBackground.SetActive(showMainMenu);

        splashScreen.SetActive(!showMainMenu);
        startButton.SetActive(!showMainMenu);
        exitGameButton.SetActive(!showMainMenu);
        aboutButton.SetActive(!showMainMenu);
        privacyButton.SetActive(!showMainMenu);
        
        if (showMainMenu)
        {
            mainMenuButton.GetComponentInChildren<Text>().text = "Back";

            if (MenuSound.isPlaying)
            {
                MenuSound.Stop();
            }

            if (AboutSound.isPlaying)
            {
                AboutSound.Stop();
            }

            MenuSound.PlayDelayed(1f);
        }
        else
        {
            mainMenuButton.GetComponentInChildren<Text>().text = "Menu";

            if (MenuSound.isPlaying)
            {
                MenuSound.Stop();
            }

            MenuSound.PlayDelayed(1f);
        }



        MainMenuItemsSetActive(showMainMenu);
    }
		
	void MenuItemsSetActive(bool active)
	{
		startButton.SetActive(active);
		aboutButton.SetActive(active);
        privacyButton.SetActive(active);
		mainMenuButton.SetActive(active);
		exitGameButton.SetActive(active);
		splashScreen.SetActive(active);
	}

	void GamePlayItemsSetActive(bool active)
	{
		scoreText.SetActive(active);
		highScoreText.gameObject.SetActive(active);
		timeText.SetActive(active);
		highTimeText.gameObject.SetActive(active);
		returnButton.SetActive(active);
	}

	void GameOverItemsSetActive (bool active)
	{
		gameOverText.SetActive(active);
		restartButton.SetActive(active);
	}

    /// <summary>
    /// This also drives canvasBackground, so hiding the settings panel hides the shared backdrop
    /// too.
    /// </summary>
    void MainMenuItemsSetActive (bool active)
    {
        settingsMenuText.SetActive(active);
        doNotTrack.SetActive(active);
        canvasBackground.SetActive(active);
        withDrawButton.SetActive(active);
    }

	/// <summary>
	/// Forcing timeScale to 0 makes StartGameFromButton take its reload branch, so each restart
	/// gets a fresh scene.
	/// </summary>
	public void RestartGame() // button
	{
		StopCoroutine(Spawn());
		StopCoroutine(GameOver());

        Time.timeScale = 0f;

        StartGameFromButton();
    }

    public void ExitGame()
	{
		Application.Unload();
		Application.Quit();

        ButtonSound.Play();
    }

    /// <summary>
    /// Hides every other UI group and shows the consent pop-up over the backdrop; SetConsentFull
    /// closes it.
    /// </summary>
    public void AskConsent()
    {
        MenuItemsSetActive(false);
        GameOverItemsSetActive(false);
        GamePlayItemsSetActive(false);

        canvasBackground.SetActive(true);

        splashScreen.SetActive(false);

        consentPopUp.SetActive(true);
    }

    /// <summary>
    /// The OK button is offered only while the consent toggle is on; unticking also resets
    /// userConsent to 0 in memory, without storing it.
    /// </summary>
    public void CheckConsentStatus(Toggle status)
    {
        if (toggleConsent.isOn)
        {
            consentOkButton.SetActive(true);
        }
        else
        {
            userConsent = 0;

            consentOkButton.SetActive(false);
        }

        Debug.Log("CheckConsentStatus::userConsent: " + userConsent);
    }

    /// <summary>
    /// Ticked stores 1 and unticked stores 2; if the ad object exists, a new banner is requested
    /// with the matching personalization setting.
    /// </summary>
    public void CheckDoNotTrackStatus(Toggle status)
    {
        if (toggleDoNotTrack.isOn)
        {
            userConsent = 1;
        }
        else
        {
            userConsent = 2;
        }

        PlayerPrefs.SetInt("UserConsent", userConsent);

        if (admobinit)
        {
            adMob.GetComponentInChildren<GoogleAds>().RequestBanner(userConsent == 2 ? true : false);
        }

        Debug.Log("CheckDoNotTrackStatus::userConsent: " + userConsent);
    }

    /// <summary>
    /// Accepting consent stores 2, closes the pop-up and returns to the start menu; if the ad
    /// object does not exist yet, GenericTask creates it on its next pass because userConsent is
    /// now nonzero.
    /// </summary>
    public void SetConsentFull()
    {
        ButtonSound.Play();

        userConsent = 2;
        PlayerPrefs.SetInt("UserConsent", userConsent);
        
        consentPopUp.SetActive(false);

        MainMenuItemsSetActive(false);
        MenuItemsSetActive(true);

        if (admobinit)
        {
            adMob.GetComponentInChildren<GoogleAds>().RequestBanner(true);
        }

        Debug.Log("SetConsentFull: ");
    }

    /// <summary>
    /// Resets consent to 0, removes any banner, closes the settings panel and reopens the consent
    /// pop-up directly.
    /// </summary>
    public void WithDrawConsent()
    {
        ButtonSound.Play();

        // This fires CheckConsentStatus, which hides the OK button.
        toggleConsent.isOn = false;
        // Unticked without its listener, which would save full consent and request personalized ads.
        toggleDoNotTrack.SetIsOnWithoutNotify(false);
        userConsent = 0;

        PlayerPrefs.SetInt("UserConsent", userConsent);

        showMainMenu = false;

        // admobinit stays true, so a later SetConsentFull requests a new banner directly rather
        // than GenericTask creating another ad object.
        if (admobinit)
        {
            adMob.GetComponentInChildren<GoogleAds>().DestroyBanner();
        }

        showMainMenu = false;
        mainMenuButton.GetComponentInChildren<Text>().text = "Menu";
        MainMenuItemsSetActive(false);

        // Cleared so GenericTask does not open the pop-up a second time, since it is opened
        // directly below.
        askConsent = false;
        AskConsent();

        Debug.Log("WithDrawConsent::userConsent: " + userConsent);
    }
}
