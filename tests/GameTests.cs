/*
 * Drives the game scene through the host's text commands as a player would, from tutorial and
 * level selection through countdown, run, death, goal and outro. Each test calls start() first: it
 * zeroes saved crystals for all five levels, sets the unlocked level, builds a fresh scene,
 * records OnLevelEnd in levelEnd and runs one frame. A test may call start() again for a new
 * scene. PlayerPrefs values are static and outlive a scene, which is why start resets the
 * progress. runTo advances frame by frame until the hero passes a column, and tests read state
 * from components or from the text show() returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game scene as the host builds it, driven by the input a player gives at 1024x768.
/// </summary>
public class GameTests
{
	private readonly StringWriter output = new StringWriter();
	private Commands game;

	private GameGuiManager gui { get { return game.Scene.GetComponent<GameGuiManager>(); } }
	private PlayerLogic player { get { return game.Scene.GetComponent<PlayerLogic>(); } }
	private BoulderLogic boulder { get { return game.Scene.GetComponent<BoulderLogic>(); } }
	private LevelLogic level { get { return game.Scene.GetComponent<LevelLogic>(); } }
	private LevelRenderer view { get { return game.Scene.GetComponent<LevelRenderer>(); } }
	/// <summary>
	/// Set by the OnLevelEnd handler as "level goalReached final", for example "1 False False"
	/// after dying in level 1 or "5 True True" after finishing level 5.
	/// </summary>
	private string levelEnd;

	/// <summary>
	/// A player who has reached playerLevel, with no crystals saved.
	/// </summary>
	private void start(int playerLevel, bool debugAds = false)
	{
		Setup.ResetInput();
		// Saved crystals would otherwise carry over from an earlier test, because prefs outlive
		// the scene.
		for (int l = 1; l <= 5; l++)
			PlayerData.SaveCrystalsForLevel(l, 0, 0);
		PlayerData.SetPlayerLevel(playerLevel);
		game = new Commands(Scenes.Game(debugAds), output);
		// The handler is attached before the first frame, so every level end in the test is
		// recorded.
		game.Scene.GetComponent<GameController>().OnLevelEnd += (id, goal, final) => levelEnd = id + " " + goal + " " + final;
		game.Frame();
	}

	private void run(params string[] lines)
	{
		foreach (string line in lines)
			game.Execute(line);
	}

	private string show()
	{
		output.GetStringBuilder().Clear();
		game.Show();
		return output.ToString();
	}

	private static string levelButton(int level)
	{
		// Selection buttons are 164 pixels apart on y 345. Level 3 is at x 512, and level 5 is at
		// 840, which the layout shows as 839.
		return "click " + (184 + 164 * (level - 1)) + " 345";
	}

	/// <summary>
	/// Starts the level from the selection and waits through countdown and intro into the run.
	/// </summary>
	private void startRun(int levelId)
	{
		// The countdown takes about 3.1 s and the intro 2 s (see the countdown test). The assert
		// checks that the run has begun.
		run(levelButton(levelId), "wait 5.05");
		Assert.Equal(PlayerState.Running, player.state);
	}

	private void runTo(float x)
	{
		// The 1200-frame cap is 20 seconds at the 60 frames per second the FPS test expects. It
		// ends the loop when the hero never reaches x, for example after dying.
		for (int i = 0; i < 1200 && player.position.x < x; i++)
			game.Frame();
	}

	[Fact]
	public void NewPlayerSeesTheTutorialAndAClickLeadsToTheSelection()
	{
		start(1);
		Assert.Equal(GuiState.Tutorial, gui.State);
		run("click 800 400");
		Assert.Equal(GuiState.LevelSelection, gui.State);
	}

	[Fact]
	public void ReturningPlayerStartsAtTheSelectionWhereLockedLevelsDoNotStart()
	{
		start(2);
		PlayerData.SaveCrystalsForLevel(1, 4, 6);
		Assert.Equal(GuiState.LevelSelection, gui.State);
		gui.ShowLevelSelectionGui();
		string screen = show();
		Assert.Contains("Level 1 [1]", screen);
		Assert.Contains("\"4 / 6\"", screen);
		Assert.DoesNotContain("Level 1 Border", screen);
		Assert.Contains("Level 2 [fragezeichen]", screen);
		Assert.Contains("Level 3 [schloss]", screen);

		// A click on a locked level leaves the selection open.
		run(levelButton(3));
		Assert.Equal(GuiState.LevelSelection, gui.State);
		PlayerData.SaveCrystalsForLevel(1, 6, 6);
		gui.ShowLevelSelectionGui();
		Assert.Contains("Level 1 Border [goldrahmen]", show());
	}

	[Fact]
	public void ALevelCountsDownThenTheHeroRunsInAndTheChaseStarts()
	{
		start(2);
		float fps = 0;
		game.Scene.GetComponent<GameController>().OnFpsSampleAvailable += (sender, sample) => fps = sample;
		run(levelButton(1));
		Assert.Equal(GuiState.LevelStart, gui.State);
		Assert.Contains("\"3\"", show());
		Assert.Contains("LevelStartScore \"0 / 6\"", show());
		// The countdown shows 3, then 2 after 1.5 s, and reaches the level after 3.1 s. The hero
		// is then in its intro and the boulder rolls in, and 2 s later the chase runs.
		run("wait 1.5");
		Assert.Contains("\"2\"", show());
		run("wait 1.6");
		Assert.Equal(GuiState.Level, gui.State);
		Assert.Equal(PlayerState.Intro, player.state);
		Assert.Equal(BoulderState.RollIn, boulder.state);
		Assert.Contains("\"0 m / 44 m\"", show());
		Assert.Contains("\"  0 / 6\"", show());
		run("wait 2");
		Assert.Equal(PlayerState.Running, player.state);
		Assert.Equal(BoulderState.Roll, boulder.state);
		Assert.InRange(player.position.x, 1.8f, 3.5f);
		Assert.Contains("\"2 m / 44 m\"", show());
		Assert.Equal(60, fps, 0);
	}

	[Fact]
	public void JumpClearsTheLowObstacleAndSlideTheHighOne()
	{
		start(2);
		startRun(1);
		runTo(14.5f);
		// The jump starts 1.5 columns before the low obstacle at 16, the lead
		// EveryLevelCanBeFinished also uses.
		run("tap A");
		Assert.Equal(PlayerState.Jumping, player.state);
		runTo(22.5f);
		Assert.Equal(PlayerState.Running, player.state);
		// Holding S keeps the slide until the release past the high obstacle.
		run("press S");
		Assert.Equal(PlayerState.Sliding, player.state);
		runTo(25f);
		run("release S");
		Assert.NotEqual(PlayerState.Dead, player.state);
	}

	[Fact]
	public void TouchesJumpOnTheRightHalfAndSlideOnTheLeft()
	{
		start(2);
		startRun(1);
		// A touch at x 900, right of the middle, jumps. The one-second wait lets the hero land
		// before the left-half touch at x 100 slides.
		run("touch 900 300", "untouch");
		Assert.Equal(PlayerState.Jumping, player.state);
		run("wait 1", "touch 100 300");
		Assert.Equal(PlayerState.Sliding, player.state);
	}

	[Fact]
	public void CrystalsTouchedAreCountedAndLeaveTheLevel()
	{
		start(2);
		startRun(1);
		// The crystal at column 12 is still there at the start and is gone, and counted, once the
		// hero passes it.
		Assert.NotNull(level.GetElementReference(Niveau.Item, 12));
		runTo(14f);
		Assert.Null(level.GetElementReference(Niveau.Item, 12));
		Assert.Contains("\"  1 / 6\"", show());
	}

	[Fact]
	public void RunningIntoTheLowObstacleKillsAndRetryStartsTheLevelAgain()
	{
		start(2);
		startRun(1);
		// With no jump, the hero dies at the low obstacle. runTo stops there through its frame
		// cap, since the hero no longer advances.
		runTo(16f);
		Assert.Equal(PlayerState.Dead, player.state);
		Assert.Equal(BoulderState.RollAway, boulder.state);
		Assert.Equal("1 False False", levelEnd);
		run("wait 2");
		Assert.Equal(GuiState.LevelDeath, gui.State);
		Assert.Contains("\"Overrun by the boulder\"", show());
		Assert.Contains("\"You ran 15 m of 44 m\"", show());

		// 266 176 on the death screen restarts the same level: countdown again and the boulder
		// back to waiting.
		run("click 266 176");
		Assert.Equal(GuiState.LevelStart, gui.State);
		Assert.Equal(1, level.LevelId);
		Assert.Equal(BoulderState.Wait, boulder.state);
	}

	[Fact]
	public void FallingIntoAGapShowsTheFallAndMenuLeadsToTheSelection()
	{
		start(2);
		startRun(1);
		runTo(14.5f);
		run("tap A");
		runTo(22.5f);
		// Level 1 has a gap further on. Without the later jump the hero falls there and is dead
		// one second later.
		run("tap S");
		runTo(31.6f);
		Assert.Equal(PlayerState.Falling, player.state);
		run("wait 1");
		Assert.Equal(PlayerState.Dead, player.state);
		Assert.Contains("\"33 m / 44 m\"", show());
		run("wait 1.5");
		Assert.Equal(GuiState.LevelDeath, gui.State);
		Assert.Contains("\"You fell\"", show());
		Assert.Contains("\"You ran 31 m of 44 m\"", show());
		// 757 176 on the death screen goes back to the selection.
		run("click 757 176");
		Assert.Equal(GuiState.LevelSelection, gui.State);
		// Nothing of the last run stays on the HUD of the next.
		run(levelButton(1), "wait 3.1");
		Assert.Contains("\"0 m / 44 m\"", show());
		Assert.Contains("\"  0 / 6\"", show());
	}

	private void finishLevel1()
	{
		startRun(1);
		// Input at 1.5 columns before each obstacle of level 1: jump at 16, slide at 24, jump at
		// 32 and 40.
		foreach (var (x, key) in new[] { (14.5f, "A"), (22.5f, "S"), (30.5f, "A"), (38.5f, "A") })
		{
			runTo(x);
			run("tap " + key);
		}
		runTo(44f);
		run("wait 2");
		// No death after the goal, though the floor ends at 60.
		Assert.Equal(PlayerState.Running, player.state);
		Assert.True(player.position.x > 60);
	}

	[Fact]
	public void GoalSavesTheCrystalsAndUnlocksTheNextLevel()
	{
		// A new player must click away the tutorial before the selection buttons work.
		start(1);
		run("click 800 400");
		finishLevel1();
		Assert.Equal(BoulderState.Rollout, boulder.state);
		Assert.Equal(GuiState.LevelGoal, gui.State);
		string screen = show();
		Assert.Contains("\"Level 2 unlocked\"", screen);
		Assert.Contains("GoalArtifactImage [1]", screen);
		Assert.Equal(2, PlayerData.PlayerLevel);
		Assert.Equal("1 True False", levelEnd);
		// The keys the game writes to PlayerPrefs for level 1's best and total crystals.
		Assert.Equal(6, PlayerPrefs.GetInt("level1_collected"));
		Assert.Equal(6, PlayerPrefs.GetInt("level1_total"));

		// A new start reads the progress back from the PlayerPrefs file.
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" game")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true
		};
		Process host = Process.Start(info);
		host.StandardInput.WriteLine("show");
		host.StandardInput.Close();
		string restarted = host.StandardOutput.ReadToEnd();
		host.WaitForExit();
		Assert.Contains("gui: LevelSelection", restarted);
		Assert.Contains("Level 1 Border [goldrahmen]", restarted);
		Assert.Contains("\"6 / 6\"", restarted);
		Assert.Contains("Level 2 [fragezeichen]", restarted);
	}

	[Fact]
	public void ABetterRunBlinksAndAWorseOneKeepsTheBest()
	{
		start(2);
		// An earlier best of 3 of 6, which the 6 of this run beats.
		PlayerData.SaveCrystalsForLevel(1, 3, 6);
		finishLevel1();
		Assert.Equal(1, blinks());
		Assert.Equal(6, PlayerData.GetCollectedCrystalsForLevel(1));

		// A second run from the goal screen, made invincible with no input, ends with the best
		// kept at 6, no unlock text and no blinking.
		run("click 757 176", "wait 5.05");
		player.invincible = true;
		run("wait 6");
		Assert.Equal(GuiState.LevelGoal, gui.State);
		Assert.Equal(6, PlayerData.GetCollectedCrystalsForLevel(1));
		Assert.Equal(2, PlayerData.PlayerLevel);
		Assert.DoesNotContain("unlocked", show());
		Assert.Equal(0, blinks());
	}

	/// <summary>
	/// How often the goal screen's crystals show in one of two looks half a second apart.
	/// </summary>
	private int blinks()
	{
		bool first = show().Contains("GoalCrystalsText");
		run("wait 0.5");
		// Gives only 0 or 1: 1 when the crystal text is shown in one look and not in the other.
		return first == show().Contains("GoalCrystalsText") ? 0 : 1;
	}

	[Fact]
	public void TheFinalLevelLeadsThroughTheOutroBackToTheSelection()
	{
		start(5);
		startRun(5);
		player.invincible = true;
		// level.Goal is read from the loaded level 5, so the test needs no knowledge of its
		// length.
		runTo(level.Goal);
		run("wait 2");
		Assert.Equal(GuiState.LevelGoal, gui.State);
		string screen = show();
		Assert.Contains("\"Continue\"", screen);
		Assert.DoesNotContain("\"Retry\"", screen);
		Assert.DoesNotContain("unlocked", screen);
		// Finishing the last level raises the player level to 6, past the level count, without any
		// unlock text.
		Assert.Equal(6, PlayerData.PlayerLevel);
		Assert.Equal("5 True True", levelEnd);

		run("click 512 153");
		Assert.Equal(GuiState.Outro, gui.State);
		// A click during the first seconds of the outro is ignored. After 4 s the thanks are
		// shown, and a click returns to the selection.
		run("click 512 384");
		Assert.Equal(GuiState.Outro, gui.State);
		Assert.DoesNotContain("Thank you", show());
		run("wait 4");
		Assert.Contains("Thank you", show());
		run("click 512 384");
		Assert.Equal(GuiState.LevelSelection, gui.State);
	}

	[Fact]
	public void AnotherSystemLanguageFallsBackToEnglish()
	{
		// The language is taken while the scene is built in start, so the variable is removed
		// right after, even when start throws.
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "German");
		try
		{
			start(2);
		}
		finally
		{
			Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
		}
		Assert.Equal("English", Localisation.CurrentLanguage);
		Assert.Contains("\"Choose a level\"", show());
	}

	[Fact]
	public void TheAdsDebugButtonShowsAnAdThroughThePlugin()
	{
		start(2, true);
		int before = AndroidJavaObject.Calls.Count;
		// 512 77 is the button that exists only with debugAds. The plugin's calls are recorded,
		// and the last one must show an ad through Admob, passed as its enum number.
		run("click 512 77");
		Assert.Equal("showAd(" + (int)UnityAdPlugin.AdFramework.Admob + ")", AndroidJavaObject.Calls.Last());
		Assert.True(AndroidJavaObject.Calls.Count > before);
	}

	[Fact]
	public void ANewAspectLaysTheGuiOutAgain()
	{
		start(2);
		Assert.Contains("Level 5 [schloss] at 839 345", show());
		// In portrait, the selection is laid out again: level 5 moves to 629 460, and level 1 to
		// 138 460. Clicking the unlocked level 1 there starts it.
		run("screen 768 1024");
		Assert.Contains("Level 5 [schloss] at 629 460", show());
		run("click 629 460", "click 138 460");
		Assert.Equal(GuiState.LevelStart, gui.State);
	}

	[Fact]
	public void AFrameDrawsTheLevelStripAndTheGui()
	{
		start(2);
		startRun(1);
		// The top of the floor row: at least one quad for each of the 15 columns on the screen.
		Assert.True(GL.Vertices.Count(v => Math.Abs(v.y - 1f / 7f) < 0.0001f) >= 2 * 15);
		// The boulder, a quad of four tiles around its centre, left of the hero.
		Assert.Contains(GL.Vertices, v => v.x < 0 && v.y < 1 - 4f / 7f);
	}

	[Fact]
	public void APressInTheAirIsBufferedForTheLanding()
	{
		start(2);
		startRun(1);
		run("tap A", "wait 0.25", "press A");
		Assert.Equal(PlayerState.Jumping, player.state);
		run("wait 0.15");
		Assert.Equal(PlayerState.Jumping, player.state);
		Assert.True(player.position.y < -0.5f);
		run("release A", "wait 0.1", "press S");
		Assert.Equal(PlayerState.Jumping, player.state);
		run("wait 0.3");
		Assert.Equal(PlayerState.Sliding, player.state);
	}

	[Fact]
	public void SpikesKillOnlyOnTheGround()
	{
		start(4);
		startRun(4);
		// Level 4 has spikes ahead. A jump at 14.5 carries the hero over them, still running at
		// 19.
		runTo(14.5f);
		run("tap A");
		runTo(19f);
		Assert.Equal(PlayerState.Running, player.state);

		// A second start builds a new scene. Without a jump, the spikes kill the hero by 17 with
		// the same death text the boulder gives.
		start(4);
		startRun(4);
		runTo(17f);
		Assert.Equal(PlayerState.Dead, player.state);
		run("wait 2");
		Assert.Contains("\"Overrun by the boulder\"", show());
	}

	[Fact]
	public void TheBoulderWaitsRollsInChasesWithTheViewAndRollsAway()
	{
		start(2);
		run(levelButton(1));
		Assert.Equal(BoulderState.Wait, boulder.state);
		Assert.Equal(0, view.scrollX);
		// Before the countdown ends, the boulder waits at least 4 columns left of the screen, and
		// the view is at 0.
		Assert.True(view.boulderPosition.x <= -4);

		run("wait 5.05");
		Assert.Equal(BoulderState.Roll, boulder.state);
		float x = view.boulderPosition.x;
		Assert.InRange(x, 0f, 0.5f);
		run("wait 0.5");
		// While rolling, the boulder moves 5 columns in 0.5 s (10 per second), and the view scroll
		// follows the boulder's x.
		Assert.Equal(x + 5, view.boulderPosition.x, 1);
		Assert.Equal(view.boulderPosition.x, view.scrollX);

		runTo(16f);
		float scroll = view.scrollX;
		x = view.boulderPosition.x;
		run("wait 0.5");
		Assert.Equal(BoulderState.RollAway, boulder.state);
		Assert.Equal(scroll, view.scrollX);
		// After the hero dies, the view holds still and the boulder rolls away faster, more than
		// 10 columns in 0.5 s.
		Assert.True(view.boulderPosition.x - x > 10);
	}

	[Fact]
	public void AtTheGoalTheBoulderRollsOutSlowlyAndTheViewStays()
	{
		start(2);
		startRun(1);
		player.invincible = true;
		runTo(44f);
		run("wait 0.1");
		Assert.Equal(BoulderState.Rollout, boulder.state);
		float scroll = view.scrollX;
		float x = view.boulderPosition.x;
		run("wait 1");
		Assert.Equal(scroll, view.scrollX);
		// At the goal, the boulder rolls out at 0.5 to 5 columns per second, and the view stays
		// where it was.
		Assert.InRange(view.boulderPosition.x - x, 0.5f, 5f);
	}

	[Fact]
	public void EveryLevelCanBeFinished()
	{
		for (int l = 1; l <= LevelLogic.LevelCount; l++)
		{
			// Player level 5 unlocks every level.
			start(5);
			startRun(l);
			for (int c = 3; c < level.Goal; c++)
			{
				LevelElementReference floor = level.GetElementReference(Niveau.Floor, c);
				// Only a gap's first empty column counts, since the column before it still has
				// floor. One jump 1.5 columns ahead covers the gap.
				bool gap = floor == null && level.GetElementReference(Niveau.Floor, c - 1) != null;
				if (level.GetElementReference(Niveau.CeilingObstacle0, c) != null || level.GetElementReference(Niveau.FloorObstacle, c) != null || gap || (floor != null && floor.Element.isKilling))
				{
					runTo(c - 1.5f);
					// A ceiling obstacle gets a slide. Floor obstacles, gaps and killing floors
					// get a jump.
					run(level.GetElementReference(Niveau.CeilingObstacle0, c) != null ? "tap S" : "tap A");
				}
			}
			runTo(level.Goal);
			run("wait 2");
			Assert.Equal(GuiState.LevelGoal, gui.State);
		}
	}
}
