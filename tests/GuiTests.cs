/*
 * Checks how the GUI routes clicks, how text is measured with a small font of known glyph widths,
 * and how ads start up. In the click tests, each element appends its name to a shared log when
 * clicked, so the log shows which element took each press and release.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GuiTests
{
	private static GuiElement element(Vector2 position, Vector2 size, List<string> log, string name)
	{
		GuiElement e = new GuiElement { PositionRelParent = position, SizeRelParent = size, Name = name };
		// The handler ignores the button, position and down flag and records only the sender, so
		// several elements can share one log.
		e.OnClicked += (sender, button, pos, down) => log.Add(sender.Name);
		return e;
	}

	[Fact]
	public void ClickFiresOnlyWhenPressedAndReleasedInside()
	{
		List<string> log = new List<string>();
		GuiPage page = new GuiPage();
		GuiElement button = element(new Vector2(0.5f, 0.5f), new Vector2(0.2f, 0.2f), log, "button");
		page.AddChild(button);

		// With position 0.5 and size 0.2, the test treats 0.6 and 0.65 as inside the button and
		// 0.1 and 0.9 as outside; a press inside followed by a release outside must not count.
		page.HandleMouseDown(0, new Vector3(0.6f, 0.6f, 0));
		page.HandleMouseUp(0, new Vector3(0.9f, 0.9f, 0));
		Assert.Empty(log);

		page.HandleMouseDown(0, new Vector3(0.1f, 0.1f, 0));
		page.HandleMouseUp(0, new Vector3(0.6f, 0.6f, 0));
		Assert.Empty(log);

		page.HandleMouseDown(0, new Vector3(0.6f, 0.6f, 0));
		page.HandleMouseUp(0, new Vector3(0.65f, 0.65f, 0));
		Assert.Equal(new[] { "button" }, log);
	}

	[Fact]
	public void ChildTakesTheClickBeforeItsParentAndHiddenElementsTakeNothing()
	{
		List<string> log = new List<string>();
		GuiPage page = new GuiPage();
		GuiElement parent = element(new Vector2(0, 0), new Vector2(1, 1), log, "parent");
		GuiElement child = element(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), log, "child");
		parent.AddChild(child);
		page.AddChild(parent);

		// The point 0.75 lies inside both the full-size parent and the child, yet only the child
		// is logged.
		page.HandleMouseDown(0, new Vector3(0.75f, 0.75f, 0));
		page.HandleMouseUp(0, new Vector3(0.75f, 0.75f, 0));
		Assert.Equal(new[] { "child" }, log);

		child.Visible = false;
		page.HandleMouseDown(0, new Vector3(0.75f, 0.75f, 0));
		page.HandleMouseUp(0, new Vector3(0.75f, 0.75f, 0));
		// The log keeps earlier entries, so once the child is hidden the click falls through to
		// the parent.
		Assert.Equal(new[] { "child", "parent" }, log);

		parent.Visible = false;
		page.HandleMouseDown(0, new Vector3(0.75f, 0.75f, 0));
		page.HandleMouseUp(0, new Vector3(0.75f, 0.75f, 0));
		Assert.Equal(new[] { "child", "parent" }, log);
	}

	private static FontData font()
	{
		FontData data = new FontData { Height = 10 };
		foreach (char c in "ab ")
			data.Glyphs.Add(new FontData.Glyph { Character = c, width = c == ' ' ? 1 : 2 });
		return data;
	}

	[Fact]
	public void MeasureWrapsAtSpacesAndBreaksAtNewlines()
	{
		string[] lines;
		float[] lengths;
		Rect bounds;
		font().Measure("ab ab ab\nb", new Rect(0, 0, 9, 100), out lines, out lengths, out bounds);

		// "ab ab" measures 2+2+1+2+2 = 9 and fills the width exactly, so the next " ab" starts a
		// new line without its space, giving 4; the newline then forces "b" onto a third line, and
		// three lines of 10 give a height of 30.
		Assert.Equal(new[] { "ab ab", "ab", "b" }, lines);
		Assert.Equal(new[] { 9f, 4f, 2f }, lengths);
		Assert.Equal(new Rect(0, 0, 9, 30), bounds);
	}

	[Fact]
	public void MeasureCountsUnknownCharactersAsZeroAndKeepsAnOverlongWord()
	{
		string[] lines;
		float[] lengths;
		Rect bounds;
		font().Measure("aaaaxa", new Rect(0, 0, 3, 100), out lines, out lengths, out bounds);

		// The 'x' has no glyph and adds 0, so five 'a' give 10; with no space to break at, the
		// word stays on one line wider than 3.
		Assert.Equal(new[] { "aaaaxa" }, lines);
		Assert.Equal(new[] { 10f }, lengths);
		Assert.Equal(10, bounds.height);
	}

	[Fact]
	public void ShowAdInitialisesTheFrameworkOnceThenShows()
	{
		Advertisement.ShowAd();
		Advertisement.ShowAd();

		int framework = (int)UnityAdPlugin.AdFramework.Admob;
		List<string> calls = AndroidJavaObject.Calls;
		// Across all recorded calls, exactly one init call appears, and it comes before the first
		// show call; both ShowAd calls end in a show.
		Assert.Equal(new[] { "initAdFramework(" + framework + ", [])" }, calls.FindAll(c => c.StartsWith("init")));
		Assert.True(calls.IndexOf("initAdFramework(" + framework + ", [])") < calls.IndexOf("showAd(" + framework + ")"));
		Assert.Equal(new[] { "showAd(" + framework + ")", "showAd(" + framework + ")" }, calls.GetRange(calls.Count - 2, 2));
	}
}
