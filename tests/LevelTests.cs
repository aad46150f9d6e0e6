/*
 * Tests the LevelLogic grid, the LevelElement table, saving and reloading levels, localisation
 * lookup and PlayerData storage. Each level test starts from NewLevel, then places, shifts or
 * loads elements and reads cells back through GetElementReference. That method returns null for
 * empty cells and for columns outside the level.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
	/// <summary>
	/// The element table is static and loads once per scene, so a new scene clears it first.
	/// </summary>
	internal static LevelLogic NewLevel(int length)
	{
		Engine.Clear();
		LevelElement.elements.Clear();
		LevelLogic level = new GameObject("level").AddComponent<LevelLogic>();
		// A length of 0 suits tests that go on to call LoadLevel, which sets the length itself.
		level.SetLevelLength(length);
		return level;
	}

	[Fact]
	public void EveryShippedLevelLoadsWithItsLengthGoalAndCrystals()
	{
		LevelLogic level = NewLevel(0);
		Assert.Equal(5, LevelLogic.LevelCount);
		for (int l = 1; l <= LevelLogic.LevelCount; l++)
		{
			level.LoadLevel(l);
			Assert.Equal(l, level.LevelId);
			// Each shipped level puts its goal 16 columns before its length and holds plain floor
			// in column 0.
			Assert.Equal(level.Length - 16, level.Goal);
			Assert.Equal("Floor", level.GetElementReference(Niveau.Floor, 0).Element.name);
			Assert.True(level.TotalCrystals > 0);
		}
		level.LoadLevel(1);
		Assert.Equal(60, level.Length);
		// Level 1 has 60 columns and 6 crystals, and column 16 holds both a low obstacle and an
		// item at height -1.
		Assert.Equal(6, level.TotalCrystals);
		Assert.Equal("Low Obstacle", level.GetElementReference(Niveau.FloorObstacle, 16).Element.name);
		Assert.Equal(-1f, level.GetElementReference(Niveau.Item, 16).ItemY);
	}

	[Fact]
	public void ElementTableParsesSpansFlagsCollisionAndFrames()
	{
		NewLevel(0);
		LevelElement player = LevelElement.Get("Player Run 0");
		Assert.Equal("P", player.category);
		Assert.Equal(2, player.spanX);
		Assert.Equal(2, player.spanY);

		LevelElement spikes = LevelElement.Get("Spikes");
		Assert.True(spikes.isCarrying && spikes.isKilling && !spikes.isCrystal);
		// Spikes carry and kill, but they have no collision shape, so the corner list is null.
		Assert.Null(spikes.collisionCorners);

		LevelElement edge = LevelElement.Get("Floor Edge");
		// The floor edge collides only over the left half of its cell: x from 0 to 0.5 and y from
		// 0 to 1.
		Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0.5f, 1, 0), new Vector3(0.5f, 0, 0) }, edge.collisionCorners);

		LevelElement crystal = LevelElement.Get("Crystal");
		Assert.True(crystal.isCrystal);
		Assert.Equal(new[] { 24, 25, 26, 27 }, crystal.animationFrames);

		// Frame 48 is column 0, row 6 of the 8x8 atlas, inset by 1/512, with V running downward.
		Rect tex = LevelElement.Get("Floor").texCoords;
		// Numerically, x is about 0.00195, y is 1 - 0.75 - 0.00195 (about 0.24805), and height is
		// about -0.12109; the last argument compares to five decimal places.
		Assert.Equal(1f / 512f, tex.x, 5);
		Assert.Equal(1 - 6f / 8f - 1f / 512f, tex.y, 5);
		Assert.Equal(-(1f / 8f - 2f / 512f), tex.height, 5);
		Assert.Null(LevelElement.Get("Nothing"));
	}

	[Fact]
	public void MultiTileElementFillsItsCellsAndIsRemovedOnlyFromItsOrigin()
	{
		LevelLogic level = NewLevel(10);
		LevelElement arch = LevelElement.Get("Ceiling Arch");
		level.SetElement(Niveau.Ceiling, 3, arch);
		// The arch set at ceiling column 3 also fills column 4 of another row, and that covered
		// cell points back to the origin at x 3, y 0.
		LevelElementReference covered = level.GetElementReference(Niveau.CeilingObstacle3, 4);
		Assert.Same(arch, covered.Element);
		Assert.Equal(3, covered.StartX);
		Assert.Equal(0, covered.StartY);

		// Removing through a covered cell leaves the arch in place; only removal at its origin
		// clears the cells it fills.
		level.RemoveElement(Niveau.CeilingObstacle3, 4);
		Assert.NotNull(level.GetElementReference(Niveau.Ceiling, 3));
		level.RemoveElement(Niveau.Ceiling, 3);
		Assert.Null(level.GetElementReference(Niveau.CeilingObstacle3, 4));

		// Clipped at the right edge rather than written past it.
		level.SetElement(Niveau.Ceiling, 9, arch);
		Assert.NotNull(level.GetElementReference(Niveau.Ceiling, 9));
		// Column 10 is past the last column of a 10-column level.
		Assert.Null(level.GetElementReference(Niveau.Ceiling, 10));
	}

	[Fact]
	public void ItemsKeepTheirHeightAndAreRemovedFromTheirStart()
	{
		LevelLogic level = NewLevel(10);
		level.SetItem(2, LevelElement.Get("Crystal"), 1.5f);
		Assert.Equal(1.5f, level.GetElementReference(Niveau.Item, 2).ItemY);
		level.RemoveItem(2);
		Assert.Null(level.GetElementReference(Niveau.Item, 2));
		Assert.Null(level.GetElementReference(Niveau.Item, -1));
	}

	[Fact]
	public void InsertAndDeleteColumnsMoveAndCutElements()
	{
		LevelLogic level = NewLevel(10);
		level.SetElement(Niveau.Floor, 5, LevelElement.Get("Floor Wide"));
		level.SetItem(6, LevelElement.Get("Crystal"), 1);
		// The wall, 3 rows high on the background plane, must not spread into the item row.
		level.SetElement(Niveau.Background, 2, LevelElement.Get("Wall"));
		level.SetItem(2, LevelElement.Get("Crystal"), 0);
		System.Func<string> items = () => string.Join(" ", Enumerable.Range(0, level.Length)
			.Select(x => level.GetElementReference(Niveau.Item, x)).Where(r => r != null).Select(r => r.StartX + " " + r.Element.name));

		// Inserting 3 columns at 2 shifts everything from column 2 on by 3: the wide floor moves
		// from 5 to 8 and covers 9, and the crystals move from 2 and 6 to 5 and 9.
		level.InsertColumns(2, 3);
		Assert.Equal(13, level.Length);
		Assert.Null(level.GetElementReference(Niveau.Floor, 5));
		Assert.Equal(8, level.GetElementReference(Niveau.Floor, 9).StartX);
		Assert.Equal("5 Crystal 9 Crystal", items());

		// Deleting a column that the wide floor covers removes it whole.
		level.DeleteColumns(9, 1);
		Assert.Equal(12, level.Length);
		Assert.Null(level.GetElementReference(Niveau.Floor, 8));
		Assert.Null(level.GetElementReference(Niveau.Floor, 9));
		// Deleting column 9 also clears the wide floor's origin at 8 and removes the crystal at 9.
		Assert.Equal("5 Crystal", items());
	}

	[Fact]
	public void LevelSavedToTempFileLoadsBackTheSame()
	{
		LevelLogic level = NewLevel(0);
		level.LoadLevel(2);
		int length = level.Length, goal = level.Goal, crystals = level.TotalCrystals;
		string file = level.SaveLevelToTempFile();

		level.LoadLevelFromTempFile(file);
		// Loading from the temp file deletes the file.
		Assert.False(File.Exists(file));
		Assert.Equal(length, level.Length);
		Assert.Equal(goal, level.Goal);
		Assert.Equal(crystals, level.TotalCrystals);
		Assert.Equal("Floor Edge", level.GetElementReference(Niveau.Floor, 23).Element.name);
		Assert.Equal(1f, level.GetElementReference(Niveau.Item, 12).ItemY);
	}

	[Fact]
	public void LocalisationLoadsEnglishReplacesPlaceholdersAndKeepsMissingKeys()
	{
		Assert.True(Localisation.LoadLanguage("English"));
		Assert.Equal("Level 3 unlocked", Localisation.GetLocaText("level/levelUnlocked", new Placeholder { Name = "%level%", Value = "3" }));
		// A missing key comes back unchanged as its own text.
		Assert.Equal("no/such/key", Localisation.GetLocaText("no/such/key"));

		Assert.False(Localisation.LoadLanguage("German"));
		Assert.False(Localisation.LoadLanguage("Klingon"));
		// Failed loads return false and leave English in place, with its texts still resolving.
		Assert.Equal("English", Localisation.CurrentLanguage);
		Assert.Equal("Retry", Localisation.GetLocaText("level/retry"));
	}

	[Fact]
	public void PlayerDataSavesThroughPlayerPrefs()
	{
		PlayerData.SaveCrystalsForLevel(3, 2, 7);
		PlayerData.SetPlayerLevel(4);

		Assert.Equal(2, PlayerData.GetCollectedCrystalsForLevel(3));
		Assert.Equal(7, PlayerData.GetTotalCrystalsForLevel(3));
		Assert.Equal(2, PlayerPrefs.GetInt("level3_collected"));
		Assert.Equal(7, PlayerPrefs.GetInt("level3_total"));
		// The player level is written as a "level=4" line into the file named by
		// UNITY_PLAYERPREFS, which Setup points at a unique temp path.
		Assert.Contains("level=4", File.ReadAllLines(System.Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")));
		PlayerData.SetPlayerLevel(1);
	}
}
