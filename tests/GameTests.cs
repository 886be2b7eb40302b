/*
 * Runs the game as a child process for each scenario, feeding a script of commands to standard
 * input and asserting on the text it prints. Play launches the game in the test's folder and
 * collects all output. Screens cuts that output into one string per `show`, and Shown, NewestEgg
 * and Prefs examine the screens or the saved preferences. Several tests call Play twice on one
 * folder, so the second run starts from the preferences the first one saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each test starts the game as its users do: play in a process and a folder of its own (its own
// PlayerPrefs), given commands on standard input; it reads the screens that `show` prints.
public class GameTests
{
    /// <summary>
    /// The two taps that get past the consent pop-up by choosing OK; most scenarios begin with
    /// them.
    /// </summary>
    const string CONSENT = "tap consent\ntap ok\n";

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder, while repeated
    /// Play calls within one test share it.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("game").FullName;

    /// <summary>
    /// Writes every command and then closes standard input, so the game reaches the end of its
    /// input. It reads all output before WaitForExit so that a full output pipe cannot block the
    /// child. The mode is passed as a command-line argument, and the default empty string passes
    /// none.
    /// </summary>
    string Play(string commands, string mode = "")
    {
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "play.dll")}\" {mode}")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var play = Process.Start(start);
        play.StandardInput.Write(commands);
        play.StandardInput.Close();
        var output = play.StandardOutput.ReadToEnd();
        play.WaitForExit();
        return output;
    }

    static string[] Screens(string output)
    {
        // Skip(1) drops whatever is printed before the first screen marker, so index 0 is the
        // first `show`.
        return output.Split("screen:\n").Skip(1).ToArray();
    }

    /// <summary>
    /// Throws if the game has not yet written PlayerPrefs.txt in this folder.
    /// </summary>
    string Prefs => File.ReadAllText(Path.Combine(folder, "PlayerPrefs.txt"));

    static bool Shown(string screen, string name)
    {
        // Matches a whole name only. "x2" matches a line "x2" or "x2 ...", but not "x20", and "H"
        // does not match "HighScoreText".
        return screen.Split('\n').Any(line => line == name || line.StartsWith(name + " "));
    }

    // The newest egg and its children: the last egg printed, as the scene lists objects in the order they joined.
    static string NewestEgg(string screen)
    {
        // LastIndexOf gives -1 when no egg is printed, and Substring then throws, failing the
        // test.
        return screen.Substring(screen.LastIndexOf("Egg(Clone)"));
    }

    static string Repeat(string commands, int times)
    {
        // For example, Repeat("bounce\n", 5) yields five bounce commands.
        return string.Concat(Enumerable.Repeat(commands, times));
    }

    [Fact]
    public void FirstLaunchAsksConsentAndOkAsksPersonalizedAds()
    {
        var screens = Screens(Play("show\ntap consent\nwait 0.2\nshow\ntap ok\nwait 0.2\nshow\n"));

        Assert.True(Shown(screens[0], "ConsentPopUp"));
        Assert.False(Shown(screens[0], "StartButton"));
        Assert.False(Shown(screens[0], "OkButton"));
        Assert.True(Shown(screens[1], "OkButton"));
        // No ads before OK.
        Assert.Contains("banner none", screens[1]);
        Assert.False(Shown(screens[2], "ConsentPopUp"));
        Assert.True(Shown(screens[2], "StartButton"));
        Assert.Contains("banner npa 0", screens[2]);
        Assert.Contains("UserConsent=2", Prefs);

        // A second launch in the same folder reads the saved UserConsent and skips the pop-up.
        var next = Screens(Play("show\n"))[0];
        Assert.False(Shown(next, "ConsentPopUp"));
        Assert.True(Shown(next, "StartButton"));
    }

    [Fact]
    public void DoNotTrackSavesOneAndAsksNonPersonalizedAds()
    {
        var screen = Screens(Play(CONSENT + "wait 0.2\ntap menu\ntap donottrack\nshow\n"))[0];

        Assert.True(Shown(screen, "DoNotTrackToggle [x]"));
        Assert.Contains("banner npa 1", screen);
        Assert.Contains("UserConsent=1", Prefs);
    }

    [Fact]
    public void WithdrawAfterDoNotTrackRemovesTheBannerAndSavesNoConsent()
    {
        // screens[0] is taken after ticking do not track, and screens[1] after withdrawing.
        var screens = Screens(Play(CONSENT + "wait 0.2\ntap menu\ntap donottrack\nshow\ntap withdraw\nshow\n"));
        var screen = screens[1];

        // Unticking do not track on the way asks for no personalized banner.
        Assert.DoesNotContain("ad request npa 0", screens[0]);
        Assert.Contains("banner none", screen);
        Assert.True(Shown(screen, "ConsentPopUp"));
        Assert.Contains("UserConsent=0", Prefs);
        // The withdrawal persists, so a fresh launch asks for consent again.
        Assert.True(Shown(Screens(Play("show\n"))[0], "ConsentPopUp"));
    }

    [Fact]
    public void AboutOpensAndClosesAndPrivacyOpensThePolicy()
    {
        var output = Play(CONSENT + "tap about\nshow\ntap about\nshow\ntap privacy\n");
        var screens = Screens(output);

        Assert.True(Shown(screens[0], "AboutText3"));
        Assert.False(Shown(screens[0], "StartButton"));
        Assert.Contains("AboutButtonText \"Back\"", screens[0]);
        Assert.False(Shown(screens[1], "AboutText3"));
        Assert.Contains("AboutButtonText \"About\"", screens[1]);
        Assert.Contains("browser opens https://privacy.example/home", output);
    }

    [Fact]
    public void StartPlacesTheMeerkatSpawnsEggsAndTiltSteers()
    {
        // screens[2] comes 2.6 + 2.7 = 5.3 s into the game, which is the time the timer assertion
        // below checks.
        var screens = Screens(Play(CONSENT + "tap start\nshow\nwait 2.6\nshow\ntilt 0.5\nwait 2.7\nshow\n"));

        Assert.True(Shown(screens[0], "ReturnButton"));
        Assert.False(Shown(screens[0], "StartButton"));
        // Centred, above the top edge (5) by half the renderer's y extent (0.6).
        Assert.Contains("Meerkat at (0.00, 5.30)", screens[0]);
        // One spawn loop: the first egg at 2 s, the next no sooner than 1 s later.
        Assert.Single(Regex.Matches(screens[1], @"Egg\(Clone\)"));

        // Tilt 0.5 at speed 8 moves it 0.08 a step, sideways only.
        Assert.Contains("Meerkat at (10.80, 5.30)", screens[2]);
        // Group 1 captures the x position and group 2 the spin. The checks below require the
        // meerkat to have moved right while spinning negative.
        var meerkat = Regex.Match(screens[2], @"Meerkat at \((\S+), \S+ velocity \S+ \S+ spin (\S+)");
        Assert.True(float.Parse(meerkat.Groups[1].Value) > 0f);
        Assert.True(float.Parse(meerkat.Groups[2].Value) < 0f);
        var eggs = Regex.Matches(screens[2], @"Egg\(Clone\) at \((\S+),").Select(egg => float.Parse(egg.Groups[1].Value)).ToList();
        Assert.NotEmpty(eggs);
        Assert.All(eggs, x => Assert.InRange(x, -2.8125f, 2.8125f));
        Assert.Contains("TimerText \"Time Left:\\n55\"", screens[2]);

        // In "full" mode the timer counts elapsed time up instead of down, shown after 5.3 s as
        // 00:00:05.
        Assert.Contains("TimerText \"Time:\\n00:00:05\"", Screens(Play("tap start\nwait 5.3\nshow\n", "full"))[0]);
    }

    [Fact]
    public void BouncesNestAndWalls()
    {
        // The screens in order: after five bounces, after nesting, 9.8 s later, 0.4 s after that,
        // after hitting the right wall, and after hitting the left wall.
        var screens = Screens(Play(CONSENT + "tap start\nwait 2.1\n" + Repeat("bounce\n", 5) + "show\nnest\nshow\nwait 9.8\nshow\nwait 0.4\nshow\n"
            + "tilt 1\nwait 1\nwall right\nshow\ntilt -1\nwait 3\nwall left\nshow\n"));

        Assert.True(Shown(NewestEgg(screens[0]), "x2"));
        Assert.False(Shown(NewestEgg(screens[0]), "x1"));
        Assert.Contains("ScoreText \"0002\"", screens[1]);
        Assert.True(Shown(screens[2], "x2"));
        Assert.False(Shown(screens[3], "x2"));
        // Hitting the right wall sends the meerkat left at -12, and the left wall sends it right
        // at +12.
        Assert.Matches(@"Meerkat at \(\S+, \S+ velocity \(-12.00, 1.00\)", screens[4]);
        Assert.Matches(@"Meerkat at \(-\S+, \S+ velocity \(12.00, 1.00\)", screens[5]);
    }

    [Fact]
    public void ThirtyTwoPointsMoveTheGameToLevelOne()
    {
        // Twenty-five bounces on one egg raise its multiplier to x32, and nesting it gives the 32
        // points asserted below.
        var screens = Screens(Play(CONSENT + "tap start\nwait 2.1\n" + Repeat("bounce\n", 25) + "show\nnest\nwait 2\nshow\n"));

        Assert.True(Shown(NewestEgg(screens[0]), "x32"));
        Assert.Contains("ScoreText \"0032\"", screens[1]);
        Assert.Contains("level 1", screens[1]);
        Assert.Contains("NewLevelSound plays NewLevel", screens[1]);
    }

    [Fact]
    public void BlackEggIsWorthNothingAndStopsItsStreak()
    {
        // With the fixed seed, the egg bounced first 23 s into the game turns black.
        var screens = Screens(Play(CONSENT + "tap start\nwait 2.1\n" + Repeat("bounce\nwait 3\n", 7) + Repeat("bounce\n", 6) + "show\nnest\nshow\n"));

        Assert.True(Shown(NewestEgg(screens[0]), "BlackEgg"));
        Assert.False(Shown(NewestEgg(screens[0]), "x1"));
        Assert.False(Shown(NewestEgg(screens[0]), "x2"));
        Assert.Contains("ScoreText \"0000\"", screens[1]);
    }

    [Fact]
    public void FallEndsTheGameAndSavesTheHighScoreThatALowerScoreKeeps()
    {
        // The game over text is absent 0.3 s after the fall and present at 0.6 s.
        var screens = Screens(Play(CONSENT + "tap start\nwait 2.1\nbounce\nnest\nfall\nwait 0.3\nshow\nwait 0.3\nshow\n", "full"));

        Assert.False(Shown(screens[0], "GameOverText"));
        Assert.True(Shown(screens[1], "GameOverText"));
        Assert.True(Shown(screens[1], "RestartButton"));
        // Each letter of HIGHSCORE must appear as its own object line.
        Assert.All("HIGHSCORE", letter => Assert.True(Shown(screens[1], letter.ToString())));
        Assert.Contains("HighScore=1", Prefs);
        Assert.Matches(@"HighScoreTime=2\.\d", Prefs);

        // This run nests nothing, so its score of 0 leaves the saved high score of 1 and shows no
        // HIGHSCORE letters.
        var next = Screens(Play("tap start\nshow\nwait 1\nfall\nwait 1\nshow\n", "full"));
        Assert.Contains("HighScoreText \"0001\"", next[0]);
        Assert.True(Shown(next[1], "GameOverText"));
        Assert.False(Shown(next[1], "H"));
        Assert.Contains("HighScore=1", Prefs);
    }

    [Fact]
    public void RestartReloadsAndStartsReturnStopsTimeExitQuits()
    {
        var screens = Screens(Play(CONSENT + "tap start\nwait 1\nfall\nwait 1\ntap restart\nshow\ntap return\nshow\nwait 1\nshow\ntap exit\nshow\n"));

        Assert.True(Shown(screens[0], "ReturnButton"));
        Assert.False(Shown(screens[0], "GameOverText"));
        Assert.Contains("Meerkat at (0.00, 5.30)", screens[0]);
        Assert.True(Shown(screens[1], "StartButton"));
        Assert.False(Shown(screens[1], "ReturnButton"));
        // The meerkat line stays identical across a further 1 s wait after Return, so the game is
        // no longer advancing.
        Assert.Equal(Regex.Match(screens[1], "Meerkat.*").Value, Regex.Match(screens[2], "Meerkat.*").Value);
        // Only three screens print, because the `show` after exit produces nothing.
        Assert.Equal(3, screens.Length);
        Assert.Contains("UserConsent=2", Prefs);
    }
}
