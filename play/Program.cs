// The host program: it does Unity's part for the game and no more. It builds the scene in code, as
// the Unity scene holds it and wired as the inspector wires it, runs the player loop, and takes the
// player's taps, tilt and the physics contacts as typed commands, one a line (README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads commands from standard input, one per line, and drives the game's scene through
/// PlayerLoop: taps on shown buttons, phone tilt, waits of scaled time, physics contacts and a
/// printout of the screen. Main sets the culture and screen size, then has PlayerLoop build the
/// scene with BuildScene; after each command, Settle starts new behaviours or rebuilds the scene if
/// LoadLevel was called. BuildScene runs again at every rebuild. Each time, it refills the taps
/// table that Command looks up and resets the static references that Command and Show use for
/// contacts and printing.
/// </summary>
static class Program
{
    /// <summary>
    /// Set from a "full" argument; BuildScene gives its negation to game.DEMO, so without it the
    /// game starts in demo mode.
    /// </summary>
    static bool full;
    /// <summary>
    /// Maps a command word to the object that must be shown for the tap to work, and to the action
    /// the tap runs; Button and Toggle fill it.
    /// </summary>
    static readonly Dictionary<string, (GameObject target, Action tap)> taps = new Dictionary<string, (GameObject, Action)>();
    /// <summary>
    /// Reassigned by every BuildScene, so after a LoadLevel the contact commands reach the new
    /// scene's objects.
    /// </summary>
    static GameObject meerkat, nest, leftWall, rightWall, edge;
    static LevelControl levelControl;

    static void Main(string[] args)
    {
        // The invariant culture makes float.Parse in tilt and wait, and the 0.00 formats in Show,
        // use a dot whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        full = args.Contains("full");
        // With orthographicSize 5 the half width of the view is 5 × 1080 / 1920 = 2.8125, which is
        // where the walls stand.
        Screen.width = 1080;
        Screen.height = 1920;
        // Load builds and settles, so every Start has run before the first command is read.
        PlayerLoop.Load(BuildScene);

        string line;
        // Ends when something sets quit (the exit button or Application.Quit) or when input runs
        // out.
        while (!PlayerLoop.quit && (line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so extra spaces do no harm and a blank line is skipped.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                Command(words);
                // Settling after each command lets a pending LoadLevel rebuild the scene and
                // starts new behaviours before the next line.
                PlayerLoop.Settle();
            }
        }

        // The end of the input quits as the exit button does.
        if (!PlayerLoop.quit)
        {
            // Quit also saves PlayerPrefs to its file.
            Application.Quit();
        }
    }

    static void Command(string[] words)
    {
        switch (words[0])
        {
            case "tap":
                // A button under a hidden parent also fails this check; for example, "ok" works
                // only while the consent pop-up is shown.
                if (taps.TryGetValue(words[1], out var tap) && tap.target.activeInHierarchy)
                {
                    tap.tap();
                }
                else
                {
                    Console.WriteLine(words[1] + " is not shown");
                }
                break;
            case "tilt":
                // Only x is set; RotateObject multiplies it by the level's torque in each
                // FixedUpdate.
                Input.acceleration = new Vector3(float.Parse(words[1]), 0f, 0f);
                break;
            case "wait":
                // Seconds become whole steps: "wait 1" gives 1 / 0.02 = 50 steps. While timeScale
                // is 0, each step moves only audio time.
                for (var steps = Mathf.RoundToInt(float.Parse(words[1]) / PlayerLoop.STEP); steps > 0 && !PlayerLoop.quit; steps--)
                {
                    PlayerLoop.Step();
                }
                break;
            case "bounce":
            case "nest":
                // The newest egg clone in the scene is used; the prefab is kept out of objects, so
                // it never matches.
                var egg = PlayerLoop.objects.LastOrDefault(obj => obj.name == "Egg(Clone)");
                if (egg == null)
                {
                    Console.WriteLine("no egg");
                }
                else if (words[0] == "bounce")
                {
                    // Both the egg and the meerkat receive OnCollisionEnter2D.
                    PlayerLoop.Collide(egg, meerkat);
                }
                else
                {
                    // The nest gets OnTriggerEnter2D with the egg's collider; Score adds the egg's
                    // points.
                    PlayerLoop.Trigger(nest, egg);
                }
                break;
            case "wall":
                // Any word other than "left" means the right wall.
                PlayerLoop.Collide(meerkat, words[1] == "left" ? leftWall : rightWall);
                break;
            case "fall":
                PlayerLoop.Collide(meerkat, edge);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("unknown command " + words[0]);
                break;
        }
    }

    /// <summary>
    /// Each shown object with its text or toggle, the place and motion of each body and the sound it
    /// plays; then the level and the ad banner.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("screen:");

        // Only active objects are listed, in the order they joined the scene.
        foreach (var obj in PlayerLoop.objects.Where(obj => obj.activeInHierarchy))
        {
            var line = obj.name;
            var text = obj.GetComponent<Text>();
            var toggle = obj.GetComponent<Toggle>();
            var body = obj.GetComponent<Rigidbody2D>();
            // Null unless a clip or one-shot is sounding now on audio time.
            var sound = obj.GetComponent<AudioSource>()?.heard;

            if (text != null)
            {
                // Newlines are escaped so that each object stays on one output line.
                line += " \"" + text.text.Replace("\n", "\\n") + "\"";
            }
            if (toggle != null)
            {
                line += toggle.isOn ? " [x]" : " [ ]";
            }
            if (body != null)
            {
                line += $" at ({body.position.x:0.00}, {body.position.y:0.00}) velocity ({body.velocity.x:0.00}, {body.velocity.y:0.00}) spin {body.angularVelocity:0.00}";
            }
            if (sound != null)
            {
                line += " plays " + sound.name;
            }

            Console.WriteLine(line);
        }

        Console.WriteLine("level " + levelControl.currentLevel);
        // Prints "none" when there is no live banner or it has loaded no request yet.
        Console.WriteLine("banner " + (BannerView.live?.request == null ? "none" : "npa " + BannerView.live.request.extras["npa"]));
    }

    /// <summary>
    /// The scene: objects with scripts first, the GameController after the meerkat and LevelControl
    /// so that its Start runs last, then the UI. Shown at launch as a new game shows them.
    /// </summary>
    static void BuildScene()
    {
        // Clearing drops the previous scene's entries so that only the new objects answer taps.
        taps.Clear();

        // The MainCamera tag is what Camera.main searches for.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The view spans y from -5 to 5 around the camera.
        camera.orthographicSize = 5f;
        camera.transform.position = new Vector3(0f, 0f, -10f);

        // The extents give the meerkat a sprite and a Rigidbody2D, which RotateObject turns.
        meerkat = Solid(new GameObject("Meerkat") { tag = "Meerkat" }, 0f, -3.5f, 0.4f, 0.6f);
        meerkat.AddComponent<AudioSource>();
        var meerkatController = meerkat.AddComponent<MeerkatController>();
        var rotateObject = meerkat.AddComponent<RotateObject>();
        var meerkatStatus = meerkat.AddComponent<MeerkatStatus>();
        meerkat.AddComponent<ColliderController>();
        meerkatController.cam = camera;
        meerkatController.impactWalking = Clip("Walking");

        var levelObject = new GameObject("LevelControl");
        levelObject.AddComponent<AudioSource>();
        levelControl = levelObject.AddComponent<LevelControl>();
        levelControl.NewLevelAudio = Sound("NewLevelSound", "NewLevel");
        levelControl.impactLevelStart = Clip("LevelStart");
        levelControl.impactLevel0 = Clip("Level0");
        levelControl.impactLevel1 = Clip("Level1");
        levelControl.impactLevel2 = Clip("Level2");
        levelControl.impactLevel3 = Clip("Level3");
        levelControl.impactLevel4 = Clip("Level4");
        meerkatController.level = levelControl;
        rotateObject.level = levelControl;

        // The nest, where eggs end, and the two walls stand at the screen's edges.
        nest = Solid(new GameObject("Nest"), 0f, -4.6f);
        nest.AddComponent<AudioSource>();
        nest.AddComponent<DestroyOnContact>().impact = Clip("Nest");
        var score = nest.AddComponent<Score>();
        levelControl.score = score;
        // The walls stand at ±2.8125, the view's half width.
        leftWall = Wall("LeftWall", -2.8125f);
        rightWall = Wall("RightWall", 2.8125f);
        // The edge lies below the nest and below the screen's bottom at -5.
        edge = Solid(new GameObject("Edge") { tag = "ColliderGamePlay" }, 0f, -5.2f);

        // Eggs spawn at the height of the GameController, above the screen's top edge (5).
        var game = new GameObject("GameController").AddComponent<GameController>();
        game.transform.position = new Vector3(0f, 6f, 0f);
        game.cam = camera;
        game.DEMO = !full;
        game.timeLeft = 60f;
        game.score = score;
        game.meerkat = meerkat;
        game.meerkatController = meerkatController;
        game.meerkatStatus = meerkatStatus;
        game.levelControl = levelControl;

        // The prefab and its children stay out of the scene; GameController's copies are named
        // "Egg(Clone)", the name Command looks for.
        var egg = Solid(PlayerLoop.Prefab("Egg"), 0f, 0f, 0.25f, 0.3f);
        var pointMultiplier = egg.AddComponent<PointMultiplier>();
        pointMultiplier.blackEgg = Hidden(new GameObject("BlackEgg", egg));
        // Seven hidden children named x1, x2, x4 … x64 (1 << i for i = 0..6); Instantiate points
        // each copy's array at the copy's own children.
        pointMultiplier.scoreMultipliers = Enumerable.Range(0, 7).Select(i => Hidden(new GameObject("x" + (1 << i), egg))).ToArray();
        game.point = egg;

        game.adMob = PlayerLoop.Prefab("AdMob");
        // A child of the out-of-scene AdMob prefab, so it joins the scene only in copies.
        new GameObject("Banner", game.adMob).AddComponent<GoogleAds>();

        game.MenuSound = Sound("MenuSound", "Menu");
        game.AboutSound = Sound("AboutSound", "About");
        game.ButtonSound = Sound("ButtonSound", "Button");
        game.HighScoreSound = Sound("HighScoreSound", "HighScore");
        game.GameOverSound = Sound("GameOverSound", "GameOver");

        game.splashScreen = new GameObject("SplashScreen");
        game.startButton = Button("StartButton", "start", game.StartGameFromButton);
        game.aboutButton = Button("AboutButton", "about", game.AboutGame, "About");
        game.privacyButton = Button("PrivacyButton", "privacy", game.PrivacyPolicy);
        game.mainMenuButton = Button("MenuButton", "menu", game.MainMenu, "Menu");
        game.exitGameButton = Button("ExitButton", "exit", game.ExitGame);

        game.gameOverText = Hidden(new GameObject("GameOverText"));
        game.restartButton = Hidden(Button("RestartButton", "restart", game.RestartGame));
        // Nine hidden objects, one per letter, so repeated letters such as H share a name.
        game.highScoreLetter = "HIGHSCORE".Select(letter => Hidden(new GameObject(letter.ToString()))).ToArray();

        score.scoreText = Label("ScoreText", "0000");
        // Score keeps the Text, while GameController keeps its GameObject to show or hide.
        game.scoreText = Hidden(score.scoreText.gameObject);
        game.highScoreText = Label("HighScoreText", "0000");
        Hidden(game.highScoreText.gameObject);
        game.timerText = Label("TimerText", "");
        game.timeText = Hidden(game.timerText.gameObject);
        game.highTimeText = Label("HighTimeText", "00:00:00");
        Hidden(game.highTimeText.gameObject);
        game.returnButton = Hidden(Button("ReturnButton", "return", game.ReturnToMenu));

        game.canvasBackground = Hidden(new GameObject("CanvasBackground"));
        game.aboutText1 = Hidden(new GameObject("AboutText1"));
        game.aboutText2 = Hidden(new GameObject("AboutText2"));
        game.aboutText3 = Hidden(new GameObject("AboutText3"));
        game.settingsMenuText = Hidden(new GameObject("SettingsMenuText"));
        // A tap flips isOn, and the change calls the toggle's listeners.
        game.toggleDoNotTrack = Toggle("DoNotTrackToggle", "donottrack");
        game.doNotTrack = Hidden(game.toggleDoNotTrack.gameObject);
        game.withDrawButton = Hidden(Button("WithdrawButton", "withdraw", game.WithDrawConsent));

        game.consentPopUp = Hidden(new GameObject("ConsentPopUp"));
        // A child of the pop-up, so it counts as shown only while the pop-up is active.
        game.toggleConsent = Toggle("ConsentToggle", "consent", game.consentPopUp);
        game.consentOkButton = Hidden(Button("OkButton", "ok", game.SetConsentFull, null, game.consentPopUp));
    }

    /// <summary>
    /// A collider at (x, y); extents add a blank sprite of that size and a Rigidbody2D.
    /// </summary>
    static GameObject Solid(GameObject obj, float x, float y, float extentX = 0f, float extentY = 0f)
    {
        obj.transform.position = new Vector3(x, y, 0f);
        if (extentX > 0f)
        {
            // Only bodies with extents get a sprite and a Rigidbody2D; the nest, walls and edge
            // get a collider alone.
            obj.AddComponent<Renderer>().bounds.extents = new Vector3(extentX, extentY, 0f);
            obj.AddComponent<Rigidbody2D>();
        }
        // Every object made here gets a Collider2D, which PlayerLoop needs before it delivers a
        // contact.
        obj.AddComponent<Collider2D>();
        return obj;
    }

    static GameObject Wall(string name, float x)
    {
        var wall = Solid(new GameObject(name), x, 0f);
        wall.AddComponent<AudioSource>();
        // The wall's PushObjectOnX plays the Push clip through the wall's AudioSource.
        wall.AddComponent<PushObjectOnX>().pushSound = Clip("Push");
        return wall;
    }

    static GameObject Hidden(GameObject obj)
    {
        obj.SetActive(false);
        return obj;
    }

    /// <summary>
    /// A tap on the button, while it is shown, calls what the scene's button calls; a label is its
    /// child Text.
    /// </summary>
    static GameObject Button(string name, string tap, Action onClick, string label = null, GameObject parent = null)
    {
        // A child joins the scene only when its parent is already in it.
        var button = new GameObject(name, parent);
        if (label != null)
        {
            Label(name + "Text", label, button);
        }
        // A later button with the same tap word replaces the earlier entry.
        taps[tap] = (button, onClick);
        return button;
    }

    static Toggle Toggle(string name, string tap, GameObject parent = null)
    {
        var toggle = new GameObject(name, parent).AddComponent<Toggle>();
        taps[tap] = (toggle.gameObject, () => toggle.isOn = !toggle.isOn);
        return toggle;
    }

    static Text Label(string name, string text, GameObject parent = null)
    {
        var label = new GameObject(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static AudioSource Sound(string name, string clip)
    {
        var sound = new GameObject(name).AddComponent<AudioSource>();
        sound.clip = Clip(clip);
        return sound;
    }

    static AudioClip Clip(string name)
    {
        // Every clip lasts 2 seconds, so an unlooped Play sounds for 2 s of audio time.
        return new AudioClip(name, 2f);
    }
}
