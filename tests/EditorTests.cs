/*
 * Builds the level editor scene on a throwaway copy of the asset folder and drives it with the
 * host's text commands: clicks, drags and right clicks at pixel positions, key taps and presses,
 * button names and waits. Each test instance copies the files, points Application.dataPath at the
 * copy, resets input and runs one frame before the test body runs. Dispose clears dataPath and
 * deletes the copy. Results are read from the scene's LevelLogic, PlayerLogic and LevelRenderer
 * components, or from the text Show writes, which show() captures on its own. Palette entries sit
 * at fixed pixels on the right, and at() gives the pixel of a strip cell.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The editor scene as the host builds it, on a copy of Assets, driven by mouse, keys and buttons
/// at 1024x768. The view starts at column -2; the level strip's rows are 68 pixels high from y 774
/// down.
/// </summary>
public class EditorTests : IDisposable
{
	/// <summary>
	/// A new GUID per test instance gives each test its own folder, so saves from one test never
	/// reach another test or the real Assets (the save test checks this).
	/// </summary>
	private readonly string copy = Path.Combine(Path.GetTempPath(), "editor-" + Guid.NewGuid());
	private readonly StringWriter output = new StringWriter();
	private readonly Commands editor;

	private LevelLogic level { get { return editor.Scene.GetComponent<LevelLogic>(); } }
	private PlayerLogic player { get { return editor.Scene.GetComponent<PlayerLogic>(); } }
	private LevelRenderer view { get { return editor.Scene.GetComponent<LevelRenderer>(); } }

	public EditorTests()
	{
		// The copy keeps the folder layout: each target path is the copy root plus the file's path
		// relative to dataPath, and its directory is created before copying.
		foreach (string file in Directory.GetFiles(Application.dataPath, "*", SearchOption.AllDirectories))
		{
			string target = copy + file.Substring(Application.dataPath.Length);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		// From here on, Load and Save in the editor read and write the copy.
		Application.dataPath = copy;
		Setup.ResetInput();
		editor = new Commands(Scenes.Editor(), output);
		// One frame runs before any test command, so each test starts from a scene that has
		// already been updated once.
		editor.Frame();
	}

	public void Dispose()
	{
		// Cleared before the folder is deleted, so nothing later resolves a path into the removed
		// copy.
		Application.dataPath = null;
		Directory.Delete(copy, true);
	}

	private void run(params string[] lines)
	{
		foreach (string line in lines)
			editor.Execute(line);
	}

	private string show()
	{
		// Clearing first leaves only this Show's output in the result, without text from earlier
		// commands.
		output.GetStringBuilder().Clear();
		editor.Show();
		return output.ToString();
	}

	/// <summary>
	/// The pixel in the middle of a column (foreground columns, scroll 0) and row.
	/// </summary>
	private static string at(int column, float row)
	{
		// Columns are 1024 / 15 pixels wide, and 2 is added because the view starts at column -2.
		// Rows are 477 / 7 ≈ 68.14 pixels high, counted down from y 774. Both add 0.5 for the
		// middle and truncate. Example: at(5, 0) gives x = 7.5 * 1024 / 15 = 512 and y = 774 -
		// 34.07 → 739, which is the cell GetTile(512, 740) reports as column 5, Ceiling.
		return (int)((column + 2.5f) * 1024 / 15f) + " " + (int)(774 - (row + 0.5f) * 477 / 7f);
	}

	/// <summary>
	/// Palette entries as screen pixels, 165 apart. Clicking an entry chooses it, and clicking the
	/// chosen entry again chooses none.
	/// </summary>
	private const string firstEntry = "click 909 633";
	private const string spikes = "click 909 468";
	private const string ceiling = "click 909 303";

	[Fact]
	public void PaletteChoosesAnElementAndDropsItOnASecondClick()
	{
		run(ceiling);
		Assert.Contains("element Ceiling,", show());
		run(ceiling);
		Assert.Contains("element none,", show());
		// The layer button carries the current layer's name, and each press moves to the next
		// layer: Foreground, Background, Items, then back to Foreground.
		run("button Foreground");
		Assert.Contains("layer Background,", show());
		run("button Background", "button Items", "button Foreground");
		Assert.Contains("layer Background,", show());
	}

	[Fact]
	public void PlacesOnEveryRowReplacesWhatItOverlapsAndErasesWithNoElement()
	{
		run(ceiling, "click " + at(5, 0));
		Assert.Equal("Ceiling", level.GetElementReference(Niveau.Ceiling, 5).Element.name);

		run(spikes, "click " + at(3, 6));
		Assert.Equal("Spikes", level.GetElementReference(Niveau.Floor, 3).Element.name);

		// The wide floor replaces the spikes and the floor beside them.
		run("click 934 578", "click " + at(3, 6));
		Assert.Equal("Floor Wide", level.GetElementReference(Niveau.Floor, 3).Element.name);
		// A column covered by a wider element points back to the element's first column.
		Assert.Equal(3, level.GetElementReference(Niveau.Floor, 4).StartX);

		// Clicking the chosen entry again leaves no element chosen, so the next click erases.
		// Erasing column 3 removes the whole wide element, including column 4, but leaves column
		// 2.
		run("click 934 578", "click " + at(3, 6));
		Assert.Null(level.GetElementReference(Niveau.Floor, 3));
		Assert.Null(level.GetElementReference(Niveau.Floor, 4));
		Assert.NotNull(level.GetElementReference(Niveau.Floor, 2));
	}

	[Fact]
	public void PlacesOnTheBackgroundAndItemsLayersWithShiftSnappingTheHeight()
	{
		run("button Foreground", firstEntry, "click 580 600");
		// Background columns scroll at a tenth: pixel 580 is column -0.2 + 580 / 1024 * 15 = 8.
		Assert.Equal("Wall", level.GetElementReference(Niveau.Background, 8).Element.name);

		run("button Background", firstEntry, "click " + at(7, 2.3f));
		Assert.Equal(-1.2f, level.GetElementReference(Niveau.Item, 7).ItemY, 1);
		run("press LeftShift", "click " + at(9, 2.3f), "release LeftShift");
		Assert.Equal(-1f, level.GetElementReference(Niveau.Item, 9).ItemY);
	}

	[Fact]
	public void GetTileMapsRowsAndLayers()
	{
		LevelEditorController controller = editor.Scene.GetComponent<LevelEditorController>();
		// Row 0 starts at y 774, so y 740 is in the ceiling row. The strip ends at 774 - 477 =
		// 297, so y 330 falls in row 6 (floor) and y 100 is off the strip, which gives null.
		LevelEditorController.GridElement tile = controller.GetTile(512, 740);
		Assert.Equal(5, tile.TileX);
		Assert.Equal(Niveau.Ceiling, tile.Niveau);
		Assert.Equal(Niveau.Floor, controller.GetTile(512, 330).Niveau);
		Assert.Null(controller.GetTile(512, 100));

		run("button Foreground");
		// The same pixel maps to another Niveau once the layer changes. On the Items layer, x 512
		// is still column 5, like the foreground at scroll 0.
		Assert.Equal(Niveau.Background, controller.GetTile(512, 330).Niveau);
		run("button Background");
		tile = controller.GetTile(512, 330);
		Assert.Equal(Niveau.Item, tile.Niveau);
		Assert.Equal(5, tile.TileX);
	}

	[Fact]
	public void PlacingPastTheEndGrowsTheLevelAndMovesTheGoal()
	{
		// The start slider runs from x 10 to 1014 and maps onto start columns 2 to 60 (see the
		// slider test), so dragging to 1004 puts the start at about 59.4.
		run("down 1004 10", "up");
		Assert.InRange(player.startPositionX, 59, 60);
		// The column at the middle of the 15-column view, which x 512 hits.
		int column = (int)(view.scrollX + view.scrollXOffset + 7.5f);
		run(ceiling, "click 512 740");
		// Placing one column past the end makes that column the last one, and the goal stays 16
		// columns before the end. The unedited level has end 60 and goal 44.
		Assert.Equal(column + 1, level.Length);
		Assert.Equal(column + 1 - 16, level.Goal);
		Assert.NotNull(level.GetElementReference(Niveau.Ceiling, column));
	}

	[Fact]
	public void ColumnSelectionInsertsDeletesAndSetsTheGoal()
	{
		// The selection's end is exclusive: "2 to 5" covers columns 2, 3 and 4. So Insert adds 3
		// empty columns (60 → 63) and moves the low obstacle from 16 to 19.
		run("rightclick " + at(2, 3), "move " + at(5, 3));
		Assert.Contains("selection 2 to 5", show());
		run("tap Insert");
		Assert.Equal(63, level.Length);
		Assert.Null(level.GetElementReference(Niveau.Floor, 3));
		Assert.Equal("Low Obstacle", level.GetElementReference(Niveau.FloorObstacle, 19).Element.name);

		// Columns 2 and 3 are deleted: 63 → 61, and the obstacle moves from 19 to 17.
		run("rightclick " + at(2, 3), "move " + at(4, 3), "tap Delete");
		Assert.Equal(61, level.Length);
		Assert.Equal("Low Obstacle", level.GetElementReference(Niveau.FloorObstacle, 17).Element.name);

		// G puts the goal at the selection's start column and clears the selection to -1.
		run("rightclick " + at(8, 3), "tap G");
		Assert.Equal(8, level.Goal);
		Assert.Contains("selection -1 to", show());
	}

	[Fact]
	public void LevelNumberStaysInRangeAndSaveThenLoadKeepsTheEdits()
	{
		// The level number stops at 1 going down and at 5 going up (3 plus three presses gives 5).
		run("button -");
		Assert.Contains("level: 1,", show());
		run("button +", "button +");
		Assert.Contains("level: 3,", show());
		run("button Load");
		Assert.Equal(92, level.Length);

		// The edit is saved, then the second click with the ceiling still chosen replaces the
		// saved ceiling. Load must bring it back from the saved file.
		run(ceiling, "click " + at(5, 0), "button Save", ceiling, "click " + at(5, 0));
		Assert.Null(level.GetElementReference(Niveau.Ceiling, 5));
		run("button Load");
		Assert.Equal("Ceiling", level.GetElementReference(Niveau.Ceiling, 5).Element.name);
		// The saved level file in the copy no longer matches the one in the real Assets, so Save
		// wrote only into the copy.
		Assert.NotEqual(File.ReadAllBytes(copy + "/MyAssets/Resources/Levels/Level3.png"), File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "../../../../Assets/MyAssets/Resources/Levels/Level3.png")));

		run("button +", "button +", "button +");
		Assert.Contains("level: 5,", show());
	}

	[Fact]
	public void PlayRunsTheChaseAndStopRestoresTheLevel()
	{
		// Play starts the run in the editor. The hero still stands at 0.9 s and runs by 1.1 s.
		run("button Play", "wait 0.9");
		Assert.Contains("button: Stop", show());
		Assert.Equal(PlayerState.Standing, player.state);
		run("wait 0.2");
		Assert.Equal(PlayerState.Running, player.state);
		Assert.Contains("boulder: Roll at", show());

		// By 2.3 s the crystal at column 12 is collected, and by 2.8 s the hero has died at the
		// low obstacle.
		run("wait 1.2");
		Assert.Null(level.GetElementReference(Niveau.Item, 12));
		run("wait 0.5");
		Assert.Equal(PlayerState.Dead, player.state);
		Assert.Contains("boulder: RollAway", show());

		// Stop returns the hero to start column 2 and restores the collected crystal.
		run("button Stop", "wait 0.1");
		Assert.Equal(PlayerState.Standing, player.state);
		Assert.Equal(2, player.position.x);
		Assert.NotNull(level.GetElementReference(Niveau.Item, 12));
		Assert.Contains("button: Play", show());
	}

	[Fact]
	public void PlayReachingTheGoalRollsTheBoulderOut()
	{
		// Invincibility lets the run reach the goal without any input.
		player.invincible = true;
		run("button Play", "wait 6");
		Assert.Contains("boulder: Rollout", show());
	}

	[Fact]
	public void StartSliderMovesTheHerosStartAndTheView()
	{
		run("down 512 10", "up");
		float start = player.startPositionX;
		// Example: x 512 gives 2 + 502 / 1004 * 58 = 31. The hero is moved there, and the scroll
		// follows at 31 - 2 = 29.
		Assert.Equal(2 + (512 - 10) / 1004f * 58, start, 1);
		Assert.Equal(start, player.position.x);
		Assert.Equal(start - 2, view.scrollX);
	}

	[Fact]
	public void OverlayDrawsGoalAndEndLinesAndTheSelectionInEveryLayer()
	{
		for (int layer = 0; layer < 3; layer++)
		{
			run("move " + at(3, 4), "rightclick " + at(3, 4), "move " + at(6, 4));
			// Goal 44 and end 60, seen from column -2, in fifteenths of the strip.
			Assert.Contains(GL.Vertices, v => Math.Abs(v.x - 46 / 15f) < 0.001f && v.y == 1);
			Assert.Contains(GL.Vertices, v => Math.Abs(v.x - 62 / 15f) < 0.001f && v.y == 0);
			// The selection's left edge: column 3, or 5 in the background's slower columns.
			Assert.Contains(GL.Vertices, v => Math.Abs(v.x - (layer == 1 ? 7 : 5) / 15f) < 0.001f && v.y == 1);
			// The loop index cast to a Layer is the current layer's name, which is also the label
			// of the button that moves to the next layer.
			run("click 10 500", "button " + (LevelEditorController.Layer)layer);
		}
	}
}
