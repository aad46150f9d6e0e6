using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Starts the game scene and leads through it: answers the GUI's and the hero's events, loads and
/// counts down levels, starts the chase and keeps the player's progress.
/// </summary>
public class GameController : MonoBehaviour
{
	public float countdownSeconds = 3f;
	public float endScreenDelay = 1.5f;

	private GameGuiManager gui;
	private LevelLogic level;
	private PlayerLogic player;
	private BoulderLogic boulder;

	private int levelId;
	private int collectedCrystals;
	private float lastValidProgress;
	private bool chaseRunning;
	private int fpsFrames;
	private float fpsTime;

	public event LevelEndEventHandler OnLevelEnd;
	public event FpsSampleAvailableHandler OnFpsSampleAvailable;

	void Start()
	{
		gui = GetComponent<GameGuiManager>();
		level = GetComponent<LevelLogic>();
		player = GetComponent<PlayerLogic>();
		boulder = GetComponent<BoulderLogic>();

		gui.OnTutorialFinished += gui_OnTutorialFinished;
		gui.OnLevelSelected += gui_OnLevelSelected;
		gui.OnRetryButtonClicked += gui_OnRetryButtonClicked;
		gui.OnMenuButtonClicked += gui_OnMenuButtonClicked;
		gui.OnWinButtonClicked += gui_OnWinButtonClicked;
		gui.OnOutroClicked += gui_OnOutroClicked;
		player.OnDeath += player_OnDeath;
		player.OnGoal += player_OnGoal;
		player.OnItemCollected += player_OnItemCollected;
		player.OnLastValidProgress += player_OnLastValidProgress;

		// A new player sees the tutorial first.
		if (PlayerData.PlayerLevel == 1)
			gui.ShowTutorialGui();
		else
			gui.ShowLevelSelectionGui();
	}

	void Update()
	{
		if (gui.State == GuiState.Level && chaseRunning)
			updateLevelHud();

		fpsFrames++;
		fpsTime += Time.deltaTime;
		if (fpsTime >= 1f)
		{
			if (OnFpsSampleAvailable != null)
				OnFpsSampleAvailable(this, fpsFrames / fpsTime);
			fpsFrames = 0;
			fpsTime = 0;
		}
	}

	private void startLevel(int id)
	{
		levelId = id;
		level.LoadLevel(id);
		player.Reset(true);
		boulder.Reset();
		collectedCrystals = 0;
		gui.SetLevelProgress(0, level.Goal);
		gui.SetLevelCrystalCount(0, level.TotalCrystals);
		gui.ShowLevelStartGui(PlayerData.GetCollectedCrystalsForLevel(id), level.TotalCrystals);
		StartCoroutine(levelStartCoroutine());
	}

	/// <summary>
	/// The HUD counts while the chase runs and stands still from death or goal on.
	/// </summary>
	private void updateLevelHud()
	{
		gui.SetLevelProgress(player.position.x, level.Goal);
		gui.SetLevelCrystalCount(collectedCrystals, level.TotalCrystals);
	}

	/// <summary>
	/// Counts down, then the hero runs in with the boulder behind; the chase starts when the
	/// intro is over, which PlayerLogic does not end by itself.
	/// </summary>
	private IEnumerator levelStartCoroutine()
	{
		float countdownStart = Time.time;
		while (Time.time - countdownStart < countdownSeconds)
		{
			gui.SetLevelCountdown(1 - (Time.time - countdownStart) / countdownSeconds);
			yield return null;
		}

		gui.ShowLevelGui();
		player.Startup();
		boulder.RollIn();
		yield return new WaitForSeconds(player.introDuration);

		player.Run();
		boulder.Roll();
		chaseRunning = true;
	}

	private void gui_OnTutorialFinished(object sender, EventArgs e)
	{
		gui.ShowLevelSelectionGui();
	}

	private void gui_OnLevelSelected(int id)
	{
		startLevel(id);
	}

	private void gui_OnRetryButtonClicked(object sender, EventArgs e)
	{
		startLevel(levelId);
	}

	private void gui_OnMenuButtonClicked(object sender, EventArgs e)
	{
		gui.ShowLevelSelectionGui();
	}

	private void gui_OnWinButtonClicked(object sender, EventArgs e)
	{
		gui.ShowOutroGui();
	}

	private void gui_OnOutroClicked(object sender, EventArgs e)
	{
		gui.ShowLevelSelectionGui();
	}

	/// <summary>
	/// Removing the item makes the repeats that PlayerLogic reports find nothing.
	/// </summary>
	private void player_OnItemCollected(PlayerLogic sender, LevelElementReference item)
	{
		level.RemoveItem(item.StartX);
		if (item.Element.isCrystal)
			collectedCrystals++;
	}

	private void player_OnLastValidProgress(object sender, EventArgs e)
	{
		lastValidProgress = player.position.x;
	}

	private void player_OnDeath(PlayerLogic sender, PlayerDeathType type)
	{
		updateLevelHud();
		chaseRunning = false;
		boulder.RollAway();
		if (OnLevelEnd != null)
			OnLevelEnd(levelId, false, levelId == LevelLogic.LevelCount);
		StartCoroutine(deathCoroutine(type));
	}

	private IEnumerator deathCoroutine(PlayerDeathType type)
	{
		yield return new WaitForSeconds(endScreenDelay);
		gui.ShowLevelDeathGui(lastValidProgress, level.Goal, type);
	}

	/// <summary>
	/// Crystals are saved when they improved, or on the level's first finish; finishing the
	/// reached level unlocks the next one.
	/// </summary>
	private void player_OnGoal(object sender, EventArgs e)
	{
		updateLevelHud();
		chaseRunning = false;
		boulder.Rollout();

		int total = level.TotalCrystals;
		bool improved = collectedCrystals > PlayerData.GetCollectedCrystalsForLevel(levelId);
		if (improved || PlayerData.GetTotalCrystalsForLevel(levelId) != total)
			PlayerData.SaveCrystalsForLevel(levelId, collectedCrystals, total);

		bool final = levelId == LevelLogic.LevelCount;
		bool unlocked = false;
		if (levelId == PlayerData.PlayerLevel)
		{
			PlayerData.SetPlayerLevel(levelId + 1);
			unlocked = !final;
		}

		if (OnLevelEnd != null)
			OnLevelEnd(levelId, true, final);
		StartCoroutine(goalCoroutine(collectedCrystals, total, improved, unlocked, final));
	}

	private IEnumerator goalCoroutine(int collected, int total, bool improved, bool unlocked, bool final)
	{
		yield return new WaitForSeconds(endScreenDelay);
		gui.ShowLevelGoalGui(collected, total, improved, unlocked, final);
	}
}
