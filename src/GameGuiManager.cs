/*
 * Builds the game's menus and in-level HUD as trees of GuiElement nodes, and draws whichever
 * screen is active through a single GuiPage. Awake creates every screen once: the level grid, the
 * tutorial halves, the level start card and countdown, the death and goal results, the outro and
 * the HUD. Each public Show method then sets the state, fills in the text and textures for that
 * call, and swaps the page's children. Update passes normalized mouse input to the page and redoes
 * the layout when the aspect ratio changes; Render draws the page. Element clicks come back
 * through private handlers that raise the public events, and level_OnClicked records the levelID
 * that the start and goal screens read later.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A MonoBehaviour, so Unity calls Awake and Update; Render is public and is not called from inside
/// this class.
/// </summary>
public class GameGuiManager : MonoBehaviour
{
	/// <summary>
	/// Public fields, so they can be assigned in the Unity inspector. transparentMaterial is the
	/// border material for most textured content, opaqueMaterial fills the shared border and the
	/// outro, and tutorialMaterial is used only by the two tutorial halves.
	/// </summary>
	public Material transparentMaterial;
	public Material opaqueMaterial;
	public Material tutorialMaterial;
	/// <summary>
	/// When true, ShowLevelSelectionGui draws every level as finished and level_OnClicked accepts a
	/// click on any level.
	/// </summary>
	public bool doNotLockLevels;
	/// <summary>
	/// Read only inside Awake, so it decides once whether the ad debug button exists; changing it
	/// later has no effect.
	/// </summary>
	public bool debugAds;

	/// <summary>
	/// Font and FontData pairs are chosen by selectFonts. Awake copies them into every
	/// TextGuiContent it builds, so they must be set before any element is created.
	/// </summary>
	private Font currentFontLarge;
	private FontData currentFontDataLarge;
	private Font currentFontExtraLarge;
	private FontData currentFontDataExtraLarge;
	
	/// <summary>
	/// Texture atlas shared by the border content, the button backgrounds and the crystal icon; the
	/// folder it loads from depends on ResolutionManager.TileResolution.
	/// </summary>
	private Texture2D uiTexture;
	
	/// <summary>
	/// Root of everything drawn and of all mouse dispatch. The Show methods clear it and add one
	/// screen; only the level start screen also adds the countdown as a second child.
	/// </summary>
	private GuiPage page;
	
	/// <summary>
	/// Screen roots built once in Awake and reused; only their content and visibility change
	/// between Show calls.
	/// </summary>
	private GuiElement levelSelectionScreen;
	private GuiElement tutorialScreen;
	private GuiElement levelStartScreen;
	private GuiElement levelGoalScreen;
	private GuiElement levelDeathScreen;
	private GuiElement outroScreen;
	private GuiElement levelScreen;

	private GuiElement chooseLevelText;
	
	/// <summary>
	/// One entry per level, indexed by level number minus one. The level number itself is stored in
	/// each element's UserData and read back by the click handler and by the layout code.
	/// </summary>
	private GuiElement[] levelArtifacts;
	private GuiElement[] levelArtifactsBorder;
	private GuiElement[] levelArtifactTexts;

	private GuiElement levelProgressText;
	private GuiElement levelCrystalsIcon;
	private GuiElement levelCrystalsText;

	private GuiElement levelStartArtifact;
	private GuiElement levelGoalArtifact;
	
	private GuiElement levelGoalArtifactText;
	private GuiElement levelGoalCrystalsText;
	private GuiElement levelStartText;
	private GuiElement levelUnlockedText;
	private GuiElement levelStartCountdownText;
	private GuiElement levelStartCrystalsText;
	private GuiElement levelDeathText;
	private GuiElement outroText;
	private GuiElement outroText1;
	
	private GuiElement levelGoalTitle;
	private GuiElement levelStartTitle;
	private GuiElement leftText;
	private GuiElement rightText;
	private GuiElement levelDeathTitle;
	
	private GuiElement retryButtonTextDeath;
	private GuiElement menuButtonTextDeath;

	private GuiElement retryButtonTextWin;
	private GuiElement menuButtonTextWin;
	private GuiElement levelGoalText;

	private GuiElement winButton;
	private GuiElement winButtonText;

	private GuiElement retryButtonWin;
	private GuiElement menuButtonWin;

	/// <summary>
	/// A single content instance that the Show methods assign to the selection, start, death and
	/// goal screens, so any change to it shows on all four.
	/// </summary>
	private ScalableTextureGuiContent fullScreenBorder;
	private ScalableTextureGuiContent windowScreenBorder;
	
	/// <summary>
	/// Values cached from the most recent ShowLevelStartGui, ShowLevelDeathGui or ShowLevelGoalGui
	/// call; levelCrystalsImproved also switches on the blinking in Update.
	/// </summary>
	private int levelCollectedCrystals;
	private int levelTotalCrystals;
	private float levelFinalProgress;
	private float levelTotalLength;
	private bool levelCrystalsImproved;

	/// <summary>
	/// Stays -1 until level_OnClicked accepts a click; the start and goal screens build resource
	/// and text keys from it.
	/// </summary>
	private int levelID = -1;
	/// <summary>
	/// Last mouse position in pixels that was passed to the page; it starts at the zero vector.
	/// </summary>
	private Vector3 oldMousePos;
	
	private GuiState state;

	/// <summary>
	/// Width divided by height, cached so Update can tell when the screen shape changes.
	/// </summary>
	private float aspect;
	
	/// <summary>
	/// Receives the 1-based level number after the lock check in level_OnClicked has passed.
	/// </summary>
	public event SelectLevelEventHandler OnLevelSelected;
	public event System.EventHandler OnTutorialFinished;
	public event System.EventHandler OnRetryButtonClicked;
	public event System.EventHandler OnMenuButtonClicked;
	public event System.EventHandler OnWinButtonClicked;
	public event System.EventHandler OnOutroClicked; 
	
	/// <summary>
	/// Set by each Show method before the page is rebuilt, so callers can tell which screen is
	/// active.
	/// </summary>
	public GuiState State {
		get {
			return state;
		}
	}
	
	/// <summary>
	/// Builds every element once. Later calls only change text, textures and visibility, so the
	/// layout fixed here lasts for the life of the component.
	/// </summary>
	private void Awake()
	{
		// Tries the system language name first and loads English only when that fails. This must
		// happen before selectFonts, which checks Localisation.RequiresFallbackFont.
		if(!Localisation.LoadLanguage(Application.systemLanguage.ToString()))
		{
			Localisation.LoadLanguage("English");
		}
		
		// Must run before any TextGuiContent is created, because each one copies the font fields
		// as they are at that moment.
		selectFonts();
		
		// Loaded before fullScreenBorder and the buttons, which store this reference at
		// construction.
		uiTexture = Resources.Load("Tiles" + ResolutionManager.TileResolution + "/UI", typeof(Texture2D)) as Texture2D;
		
		state = GuiState.Off;
		
		// Read before building because some sizes below multiply by it; onAspectChanged at the end
		// recomputes the ones that depend on the live aspect.
		aspect = Screen.width/(float)Screen.height;
		
		page = new GuiPage();

		// Border-and-fill content whose corner, edge and fill regions are all taken from
		// uiTexture. Border parts use transparentMaterial and the fill uses opaqueMaterial.
		fullScreenBorder = new ScalableTextureGuiContent();
		fullScreenBorder.Texture = uiTexture;
		fullScreenBorder.BorderMaterial = transparentMaterial;
		fullScreenBorder.FillMaterial = opaqueMaterial;
		fullScreenBorder.TexRect = new Rect(0, 0, 1, 1);

		fullScreenBorder.TopLeftCornerPosTex = new Vector2(0.25f, 0.875f);
		fullScreenBorder.TopRightCornerPosTex = new Vector2(0.25f, 0.625f);
		fullScreenBorder.BottomLeftCornerPosTex = new Vector2(0.25f, 0.75f);
		fullScreenBorder.BottomRightCornerPosTex = new Vector2(0.25f, 0.5f);
		fullScreenBorder.BorderVerticalRepeatTex = 0.75f;
		fullScreenBorder.BorderHorizontalRepeatTex = 0.875f;
		fullScreenBorder.BorderSizeTex = 0.125f;
		fullScreenBorder.LeftBorderPosTex = new Vector2(0, 0.25f);
		fullScreenBorder.RightBorderPosTex = new Vector2(0.125f, 0.25f);
		fullScreenBorder.TopBorderPosTex = new Vector2(0, 0.125f);
		fullScreenBorder.BottomBorderPosTex = new Vector2(0, 0);
		fullScreenBorder.FillPosTex = new Vector2(0.25f, 0.25f);
		fullScreenBorder.FillHorizontalRepeatTex = 0.25f;
		fullScreenBorder.FillVerticalRepeatTex = 0.25f;
		fullScreenBorder.BorderWidth = 0.05f;
		
		// Full-screen root for the level grid. Its Content is set to fullScreenBorder only when
		// ShowLevelSelectionGui runs.
		levelSelectionScreen = new GuiElement();
		levelSelectionScreen.Name = "LevelSelection";
		levelSelectionScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		levelSelectionScreen.SizeRelParent = new Vector2(1, 1);
		levelSelectionScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);

		chooseLevelText = new GuiElement();
		chooseLevelText.Name = "LevelSelectionText";
		chooseLevelText.PositionRelParent = new Vector2(0.5f, 0.9f);
		chooseLevelText.SizeRelParent = new Vector2(1, 0.1f);
		chooseLevelText.AlignmentPointLocal = new Vector2(0.5f, 1);
		chooseLevelText.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.HorizontalCenter | GuiTextAlignments.Top, Text = Localisation.GetLocaText("level/choice"), TextSize = 1, Color = Color.white};
		levelSelectionScreen.AddChild(chooseLevelText);
		
		// Adds a clickable fragezeichen image near the bottom that calls Advertisement.ShowAd.
		if(debugAds)
		{
			GuiElement adDebugButton = new GuiElement();
			adDebugButton.Name = "Ad Debug";
			adDebugButton.PositionRelParent = new Vector2(0.5f, 0.1f);
			adDebugButton.SizeRelParent = new Vector2(0.1f, 0.1f*aspect);
			adDebugButton.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
			adDebugButton.Content = new TextureGuiContent {BorderMaterial = transparentMaterial, Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/fragezeichen") as Texture2D, TexRect = new Rect(0, 1, 1, -1)};
			adDebugButton.OnClicked += adDebugButton_OnClicked;
			levelSelectionScreen.AddChild(adDebugButton);
		}
		
		// All three arrays are sized by LevelLogic.LevelCount, and the loop fills every slot, so
		// later foreach loops never meet a null.
		levelArtifacts = new GuiElement[LevelLogic.LevelCount];
		levelArtifactsBorder = new GuiElement[LevelLogic.LevelCount];
		levelArtifactTexts = new GuiElement[LevelLogic.LevelCount];
		for (int i=0; i<LevelLogic.LevelCount; ++i)
		{
			levelArtifacts[i] = new GuiElement();
			levelArtifacts[i].Name = "Level " + (i+1);
			// This position is a placeholder; onAspectChanged sets the real grid position from
			// UserData.
			levelArtifacts[i].PositionRelParent = new Vector2(0, 0.5f);
			levelArtifacts[i].SizeRelParent = new Vector2(0.1f, 0.1f*aspect);
			levelArtifacts[i].AlignmentPointLocal = new Vector2(0.5f, 0.5f);
			levelArtifacts[i].Content = new TextureGuiContent {BorderMaterial = transparentMaterial, TexRect = new Rect(0, 1, 1, -1)};
			levelArtifacts[i].OnClicked += level_OnClicked;
			levelArtifacts[i].UserData = i+1;
			levelSelectionScreen.AddChild(levelArtifacts[i]);
			// Loaded on every pass and handed to that level's frame element.
			Texture2D borderTexture = (Texture2D)Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/goldrahmen");
			levelArtifactsBorder[i] = new GuiElement();
			levelArtifactsBorder[i].Name = "Level " + (i+1) + " Border";
			// Sized 1x1 and centred in its artifact parent, so the frame lies over the artifact
			// image and forwards its clicks the same way.
			levelArtifactsBorder[i].PositionRelParent = new Vector2(0.5f, 0.5f);
			levelArtifactsBorder[i].SizeRelParent = new Vector2(1, 1);
			levelArtifactsBorder[i].AlignmentPointLocal = new Vector2(0.5f, 0.5f);
			levelArtifactsBorder[i].OnClicked += level_OnClicked;
			levelArtifactsBorder[i].UserData = i+1;
			levelArtifactsBorder[i].Content = new TextureGuiContent {BorderMaterial = transparentMaterial, Texture = borderTexture, TexRect = new Rect(0, 1, 1, -1)};
			// Shown only by ShowLevelSelectionGui, when all of that level's crystals are
			// collected.
			levelArtifactsBorder[i].Visible = false;
			levelArtifacts[i].AddChild(levelArtifactsBorder[i]);
			levelArtifactTexts[i] = new GuiElement();
			levelArtifactTexts[i].Name = "Level Text " + (i+1);
			levelArtifactTexts[i].PositionRelParent = new Vector2(0, 0.5f);
			levelArtifactTexts[i].SizeRelParent = new Vector2(0.1f, 0.1f*aspect);
			levelArtifactTexts[i].AlignmentPointLocal = new Vector2(0.5f, 0.5f);
			// Left empty here; setLevelCrystalProgresses fills it when the level has any crystals.
			levelArtifactTexts[i].Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.HorizontalCenter | GuiTextAlignments.Top, Text = string.Empty, TextSize = 1, Color = Color.white};
			// The label forwards clicks as well, so clicking the crystal count selects the level
			// just like the image does.
			levelArtifactTexts[i].OnClicked += level_OnClicked;
			levelArtifactTexts[i].UserData = i+1;
			levelSelectionScreen.AddChild(levelArtifactTexts[i]);
		}
		
		// Two half-width textured panels, each with a text overlay at the same position and size.
		tutorialScreen = new GuiElement();
		tutorialScreen.Name = "TutorialScreen";
		tutorialScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		tutorialScreen.SizeRelParent = new Vector2(1f, 1);
		tutorialScreen.AlignmentPointLocal = new Vector2(0.5f, 1f);
		
		GuiElement left = new GuiElement();
		left.Name = "TutorialLeft";
		left.PositionRelParent = new Vector2(0, 0.5f);
		left.SizeRelParent = new Vector2(0.48f, 1f);
		left.AlignmentPointLocal = new Vector2(0, 0);
		left.Content = new TextureGuiContent {BorderMaterial = tutorialMaterial, TexRect = new Rect(0, 1, 1, -1)};
		// A click on either half fires OnTutorialFinished; the halves only differ in their help
		// text.
		left.OnClicked += tutorial_OnClicked;
		tutorialScreen.AddChild(left);
		leftText = new GuiElement();
		leftText.PositionRelParent = new Vector2(0, 0.5f);
		leftText.SizeRelParent = new Vector2(0.48f, 1f);
		leftText.AlignmentPointLocal = new Vector2(0, 0);
		leftText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/helpSlide"), TextSize = 0.06f, Color = new Color(0.9f, 0.9f, 0.6f)};
		tutorialScreen.AddChild(leftText);
		
		GuiElement right = new GuiElement();
		right.Name = "TutorialRight";
		right.PositionRelParent = new Vector2(1, 0.5f);
		right.SizeRelParent = new Vector2(0.48f, 1f);
		right.AlignmentPointLocal = new Vector2(1, 0);
		right.Content = new TextureGuiContent {BorderMaterial = tutorialMaterial, TexRect = new Rect(0, 1, 1, -1)};
		right.OnClicked += tutorial_OnClicked;
		tutorialScreen.AddChild(right);
		rightText = new GuiElement();
		rightText.PositionRelParent = new Vector2(1, 0.5f);
		rightText.SizeRelParent = new Vector2(0.48f, 1f);
		rightText.AlignmentPointLocal = new Vector2(1, 0);
		rightText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/helpJump"), TextSize = 0.06f, Color = new Color(0.9f, 0.9f, 0.6f)};
		tutorialScreen.AddChild(rightText);
		
		// Covers 0.75 x 0.5 of the parent and is anchored at its own top centre.
		levelStartScreen = new GuiElement();
		levelStartScreen.Name = "LevelStartSceen";
		levelStartScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		levelStartScreen.SizeRelParent = new Vector2(0.75f, 0.5f);
		levelStartScreen.AlignmentPointLocal = new Vector2(0.5f, 1f);
		
		levelStartTitle = new GuiElement();
		levelStartTitle.Name = "LevelStartTitle";
		levelStartTitle.PositionRelParent = new Vector2(0.35f, 0.84f);
		levelStartTitle.SizeRelParent = new Vector2(0.6f, 0.3f);
		levelStartTitle.AlignmentPointLocal = new Vector2(0, 1f);
		levelStartTitle.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.VerticalCenter, Text = Localisation.GetLocaText("level/goal"), TextSize = 0.5f, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelStartScreen.AddChild(levelStartTitle);
		levelStartText = new GuiElement();
		levelStartText.PositionRelParent = new Vector2(0.35f, 0.44f);
		levelStartText.SizeRelParent = new Vector2(0.6f, 0.3f);
		levelStartText.AlignmentPointLocal = new Vector2(0, 1f);
		levelStartText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.Top, Text = string.Empty, TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelStartScreen.AddChild(levelStartText);
		// Scales width by the ratio of pixel width to pixel height inside this screen so that the
		// artifact comes out square. At 16:9, aspect is about 1.778 and this gives 1.778 * 1.5 =
		// 2.667, so 0.3 of the width becomes 0.8 of the height; onAspectChanged later caps the
		// height.
		float artifactAspect = aspect * (levelStartScreen.SizeRelParent.x/levelStartScreen.SizeRelParent.y);
		levelStartArtifact = new GuiElement();
		levelStartArtifact.Name = "ArtifactImage";
		levelStartArtifact.PositionRelParent = new Vector2(0.2f, 0.5f);
		levelStartArtifact.SizeRelParent = new Vector2(0.3f, 0.3f*artifactAspect);
		levelStartArtifact.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelStartArtifact.Content = new TextureGuiContent {BorderMaterial = transparentMaterial, TexRect = new Rect(0, 1, 1, -1)};
		levelStartScreen.AddChild(levelStartArtifact);
		levelStartCrystalsText = new GuiElement();
		levelStartCrystalsText.Name = "LevelStartScore";
		levelStartCrystalsText.PositionRelParent = new Vector2(0.2f, 0.5f);
		levelStartCrystalsText.SizeRelParent = new Vector2(0.3f, 0.3f*artifactAspect);
		levelStartCrystalsText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelStartCrystalsText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.HorizontalCenter | GuiTextAlignments.Top, Text = string.Empty, TextSize = 1, Color = Color.white};
		levelStartScreen.AddChild(levelStartCrystalsText);
		// Never added to levelStartScreen. ShowLevelStartGui adds it straight to the page, so its
		// position is relative to the whole screen.
		levelStartCountdownText = new GuiElement();
		levelStartCountdownText.PositionRelParent = new Vector2(0.5f, 0.75f);
		levelStartCountdownText.SizeRelParent = new Vector2(0.5f, 0.5f);
		levelStartCountdownText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		// Starting digit only; SetLevelCountdown overwrites it.
		levelStartCountdownText.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.Middle, Text = "3", TextSize = 0.4f, Color = new Color(1f, 1f, 1f)};
		
		levelDeathScreen = new GuiElement();
		levelDeathScreen.Name = "LevelDeathScreen";
		levelDeathScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		levelDeathScreen.SizeRelParent = new Vector2(1f, 1f);
		levelDeathScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		
		levelDeathTitle = new GuiElement();
		levelDeathTitle.Name = "LevelDeathTitle";
		levelDeathTitle.PositionRelParent = new Vector2(0.5f, 0.85f);
		levelDeathTitle.SizeRelParent = new Vector2(0.9f, 1f);
		levelDeathTitle.AlignmentPointLocal = new Vector2(0.5f, 1);
		levelDeathTitle.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.HorizontalCenter | GuiTextAlignments.Top, Text = Localisation.GetLocaText("level/defeat"), TextSize = 0.1f, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelDeathScreen.AddChild(levelDeathTitle);
		levelDeathText = new GuiElement();
		levelDeathText.PositionRelParent = new Vector2(0.5f, 0.55f);
		levelDeathText.SizeRelParent = new Vector2(0.8f, 1f);
		levelDeathText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelDeathText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = string.Empty, TextSize = 0.06f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelDeathScreen.AddChild(levelDeathText);
		// On the death screen, retry sits on the left at x 0.26 and menu on the right at 0.74. The
		// goal screen swaps these two positions.
		GuiElement retryButton = new GuiElement();
		retryButton.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f)};
		retryButton.PositionRelParent = new Vector2(0.26f, 0.23f);
		retryButton.SizeRelParent = new Vector2(0.4f, 0.25f);
		retryButton.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		// Mouse down and up swap the TexRect to show a pressed background; all buttons share these
		// two handlers.
		retryButton.OnMouseDown += button_OnMouseDown;
		retryButton.OnMouseUp += button_OnMouseUp;
		retryButton.OnClicked += retry_OnClicked;
		levelDeathScreen.AddChild(retryButton);
		retryButtonTextDeath = new GuiElement();
		retryButtonTextDeath.PositionRelParent = new Vector2(0.26f, 0.23f);
		retryButtonTextDeath.SizeRelParent = new Vector2(0.3f, 0.2f);
		retryButtonTextDeath.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		retryButtonTextDeath.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/retry"), TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelDeathScreen.AddChild(retryButtonTextDeath);
		
		GuiElement menuButton = new GuiElement();
		menuButton.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f)};
		menuButton.PositionRelParent = new Vector2(0.74f, 0.23f);
		menuButton.SizeRelParent = new Vector2(0.4f, 0.25f);
		menuButton.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		menuButton.OnMouseDown += button_OnMouseDown;
		menuButton.OnMouseUp += button_OnMouseUp;
		menuButton.OnClicked += menu_OnClicked;
		levelDeathScreen.AddChild(menuButton);
		menuButtonTextDeath = new GuiElement();
		menuButtonTextDeath.PositionRelParent = new Vector2(0.74f, 0.23f);
		menuButtonTextDeath.SizeRelParent = new Vector2(0.3f, 0.2f);
		menuButtonTextDeath.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		menuButtonTextDeath.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/menu"), TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelDeathScreen.AddChild(menuButtonTextDeath);
		
		// Built once; ShowLevelGoalGui fills the artifact, texts and button visibility for each
		// win.
		levelGoalScreen = new GuiElement();
		levelGoalScreen.Name = "LevelGoalScreen";
		levelGoalScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		levelGoalScreen.SizeRelParent = new Vector2(1, 1);
		levelGoalScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		
		levelGoalTitle = new GuiElement();
		levelGoalTitle.Name = "LevelGoalTitle";
		levelGoalTitle.PositionRelParent = new Vector2(0.5f, 0.95f);
		levelGoalTitle.SizeRelParent = new Vector2(1, 0.2f);
		levelGoalTitle.AlignmentPointLocal = new Vector2(0.5f, 1);
		levelGoalTitle.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/success"), TextSize = 0.5f, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelGoalScreen.AddChild(levelGoalTitle);
		levelGoalText = new GuiElement();
		levelGoalText.PositionRelParent = new Vector2(0.275f, 0.7f);
		levelGoalText.SizeRelParent = new Vector2(0.7f, 0.1f);
		levelGoalText.AlignmentPointLocal = new Vector2(0f, 0.5f);
		levelGoalText.Content = new TextGuiContent {Font = currentFontExtraLarge, FontData = currentFontDataExtraLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.Top, Text = Localisation.GetLocaText("level/goalReached"), TextSize = 0.85f, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelGoalScreen.AddChild(levelGoalText);
		levelGoalArtifactText = new GuiElement();
		levelGoalArtifactText.PositionRelParent = new Vector2(0.275f, 0.475f);
		levelGoalArtifactText.SizeRelParent = new Vector2(0.7f, 0.2f);
		levelGoalArtifactText.AlignmentPointLocal = new Vector2(0f, 0.5f);
		// "ARTIFACT" and "UNLOCKED" are placeholders; ShowLevelGoalGui overwrites both on every
		// call.
		levelGoalArtifactText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.Top, Text = "ARTIFACT", TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelGoalScreen.AddChild(levelGoalArtifactText);
		levelUnlockedText = new GuiElement();
		levelUnlockedText.PositionRelParent = new Vector2(0.275f, 0.45f);
		levelUnlockedText.SizeRelParent = new Vector2(0.65f, 0.1f);
		levelUnlockedText.AlignmentPointLocal = new Vector2(0, 1);
		levelUnlockedText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.Top, Text = "UNLOCKED", TextSize = 0.5f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelGoalScreen.AddChild(levelUnlockedText);
		
		// This screen is 1 x 1 of its parent, so here artifactAspect equals aspect.
		artifactAspect = aspect * (levelGoalScreen.SizeRelParent.x/levelGoalScreen.SizeRelParent.y);
		levelGoalArtifact = new GuiElement();
		levelGoalArtifact.Name = "GoalArtifactImage";
		levelGoalArtifact.PositionRelParent = new Vector2(0.175f, 0.6f);
		levelGoalArtifact.SizeRelParent = new Vector2(0.2f, 0.2f*artifactAspect);
		levelGoalArtifact.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelGoalArtifact.Content = new TextureGuiContent {BorderMaterial = transparentMaterial, TexRect = new Rect(0, 1, 1, -1)};
		levelGoalScreen.AddChild(levelGoalArtifact);
		// Placed just under the goal artifact; onAspectChanged moves it to 0.22 of the artifact
		// height below it. Update makes it blink while levelCrystalsImproved is set.
		levelGoalCrystalsText = new GuiElement();
		levelGoalCrystalsText.Name = "GoalCrystalsText";
		levelGoalCrystalsText.PositionRelParent = new Vector2(0.175f, 0.55f);
		levelGoalCrystalsText.SizeRelParent = new Vector2(0.2f, 0.2f*artifactAspect);
		levelGoalCrystalsText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelGoalCrystalsText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.HorizontalCenter | GuiTextAlignments.Top, Text = string.Empty, TextSize = 1, Color = Color.white};
		levelGoalScreen.AddChild(levelGoalCrystalsText);

		// Hidden with its text after the final level, like the menu button.
		retryButtonWin = new GuiElement();
		retryButtonWin.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f)};
		// At x 0.74, the right side, which mirrors the death screen where retry is on the left.
		retryButtonWin.PositionRelParent = new Vector2(0.74f, 0.23f);
		retryButtonWin.SizeRelParent = new Vector2(0.4f, 0.25f);
		retryButtonWin.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		retryButtonWin.OnMouseDown += button_OnMouseDown;
		retryButtonWin.OnMouseUp += button_OnMouseUp;
		retryButtonWin.OnClicked += retry_OnClicked;
		levelGoalScreen.AddChild(retryButtonWin);

		retryButtonTextWin = new GuiElement();
		retryButtonTextWin.PositionRelParent = new Vector2(0.74f, 0.23f);
		retryButtonTextWin.SizeRelParent = new Vector2(0.3f, 0.2f);
		retryButtonTextWin.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		retryButtonTextWin.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/retry"), TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelGoalScreen.AddChild(retryButtonTextWin);

		menuButtonWin = new GuiElement();
		menuButtonWin.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f)};
		menuButtonWin.PositionRelParent = new Vector2(0.26f, 0.23f);
		menuButtonWin.SizeRelParent = new Vector2(0.4f, 0.25f);
		menuButtonWin.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		menuButtonWin.OnMouseDown += button_OnMouseDown;
		menuButtonWin.OnMouseUp += button_OnMouseUp;
		menuButtonWin.OnClicked += menu_OnClicked;
		levelGoalScreen.AddChild(menuButtonWin);

		menuButtonTextWin = new GuiElement();
		menuButtonTextWin.PositionRelParent = new Vector2(0.26f, 0.23f);
		menuButtonTextWin.SizeRelParent = new Vector2(0.3f, 0.2f);
		menuButtonTextWin.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		menuButtonTextWin.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/menu"), TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelGoalScreen.AddChild(menuButtonTextWin);

		// Hidden at first; ShowLevelGoalGui shows it in place of retry and menu when the level was
		// the final one.
		winButton = new GuiElement();
		winButton.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f)};
		winButton.PositionRelParent = new Vector2(0.5f, 0.2f);
		winButton.SizeRelParent = new Vector2(0.5f, 0.2f);
		winButton.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		winButton.OnMouseDown += button_OnMouseDown;
		winButton.OnMouseUp += button_OnMouseUp;
		winButton.OnClicked += winButton_OnClicked;
		winButton.Visible = false;
		levelGoalScreen.AddChild(winButton);

		winButtonText = new GuiElement();
		winButtonText.PositionRelParent = new Vector2(0.5f, 0.2f);
		winButtonText.SizeRelParent = new Vector2(0.3f, 0.2f);
		winButtonText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		winButtonText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("level/continue"), TextSize = 0.3f, Color = new Color(0.6f, 0.4f, 0.5f)};
		levelGoalScreen.AddChild(winButtonText);
		
		// Full-screen opaque panel whose texture is set by showOutroGuiStep.
		outroScreen = new GuiElement();
		outroScreen.Name = "Outro";
		outroScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		outroScreen.SizeRelParent = new Vector2(1, 1);
		outroScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		outroScreen.Content = new TextureGuiContent {BorderMaterial = opaqueMaterial, TexRect = new Rect(0, 1, 1, -1)};
		outroText = new GuiElement();
		outroText.PositionRelParent = new Vector2(0.5f, 0.5f);
		outroText.SizeRelParent = new Vector2(0.9f, 1f);
		outroText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		outroText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = Localisation.GetLocaText("game/gameOver2"), TextSize = 0.08f, Color = new Color(1f, 1f, 1f)};
		// Only the text element has a click handler, and gameend_OnClicked ignores clicks while
		// the text is empty.
		outroText.OnClicked += gameend_OnClicked;
		outroScreen.AddChild(outroText);

		// Same rectangle as outroText, but its text is aligned to the bottom left and is never
		// changed after Awake.
		outroText1 = new GuiElement();
		outroText1.PositionRelParent = new Vector2(0.5f, 0.5f);
		outroText1.SizeRelParent = new Vector2(0.9f, 1f);
		outroText1.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		outroText1.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.Bottom, Text = Localisation.GetLocaText("game/gameOver1"), TextSize = 0.05f, Color = new Color(0.9f, 0.9f, 0.6f)};
		outroScreen.AddChild(outroText1);
		
		// In-level HUD: progress text on the left, crystal icon, colon and count on the right.
		levelScreen = new GuiElement();
		levelScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		levelScreen.SizeRelParent = new Vector2(1, 1);
		levelScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelProgressText = new GuiElement();
		levelProgressText.PositionRelParent = new Vector2(0.25f, 0.9f);
		levelProgressText.SizeRelParent = new Vector2(1f, 0.1f);
		levelProgressText.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		levelProgressText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Middle, Text = string.Empty, TextSize = 0.5f, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelScreen.AddChild(levelProgressText);
		levelCrystalsText = new GuiElement();
		// Starts at x 0.746, just left of the colon element at 0.75. SetLevelCrystalCount adds two
		// leading spaces so the digits begin after the colon.
		levelCrystalsText.PositionRelParent = new Vector2(0.746f, 0.9f);
		levelCrystalsText.SizeRelParent = new Vector2(0.25f, 0.05f);
		levelCrystalsText.AlignmentPointLocal = new Vector2(0, 0.5f);
		levelCrystalsText.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.VerticalCenter, Text = string.Empty, TextSize = 1, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelScreen.AddChild(levelCrystalsText);
		GuiElement crystalsDescription = new GuiElement();
		crystalsDescription.PositionRelParent = new Vector2(0.75f, 0.9f);
		crystalsDescription.SizeRelParent = new Vector2(0.25f, 0.05f);
		crystalsDescription.AlignmentPointLocal = new Vector2(0, 0.4f);
		crystalsDescription.Content = new TextGuiContent {Font = currentFontLarge, FontData = currentFontDataLarge, Alignments = GuiTextAlignments.Left | GuiTextAlignments.VerticalCenter, Text = ":", TextSize = 1, Color = new Color(0.9f, 0.9f, 0.6f)};
		levelScreen.AddChild(crystalsDescription);
		// Anchored at 0.8 of its own width, so it sits mostly left of x 0.75. onAspectChanged
		// divides its width by aspect so it stays square.
		levelCrystalsIcon = new GuiElement();
		levelCrystalsIcon.PositionRelParent = new Vector2(0.75f, 0.895f);
		levelCrystalsIcon.SizeRelParent = new Vector2(0.08f, 0.08f);
		levelCrystalsIcon.AlignmentPointLocal = new Vector2(0.8f, 0.5f);
		levelCrystalsIcon.Content = new TextureGuiContent {Texture = uiTexture, BorderMaterial = transparentMaterial, TexRect = new Rect(0.50390625f, 0.49609375f, 0.1171875f, -0.1171875f)};
		levelScreen.AddChild(levelCrystalsIcon);
		
		// Must come after every element exists, because it writes to the grid, artifact, text and
		// icon elements and then notifies the page.
		onAspectChanged();
	}
	
	/// <summary>
	/// Checks for a resize, then mouse movement, then buttons, then the goal blink, all against the
	/// current page children.
	/// </summary>
	private void Update()
	{
		// A tolerance of 0.001 keeps float noise from running the layout every frame.
		if(Mathf.Abs(aspect - (Screen.width/(float)Screen.height)) > 0.001f)
		{
			onAspectChanged();
		}
		
		// Converts pixels to 0..1 screen fractions, the same space the elements are laid out in
		// and that Render's orthographic matrix maps onto.
		float mouseX = Input.mousePosition.x/Screen.width;
		float mouseY = Input.mousePosition.y/Screen.height;
		Vector3 mousePos = new Vector3(mouseX, mouseY, 0);
		
		// Compared in pixels against the last position sent, so the page only gets move events
		// after the pointer has really moved.
		if((Input.mousePosition - oldMousePos).magnitude > 0.01f)
		{
			oldMousePos = Input.mousePosition;
			page.HandleMouseMove(mousePos);
		}
		
		// Polls each button index below GuiElement.SupportedMouseButtons. Down and up are checked
		// separately, so a press and a release in the same frame both reach the page.
		for(int i=0; i<GuiElement.SupportedMouseButtons; ++i)
		{
			if(Input.GetMouseButtonDown(i))
			{
				page.HandleMouseDown(i, mousePos);
			}
			
			if(Input.GetMouseButtonUp(i))
			{
				page.HandleMouseUp(i, mousePos);
			}
		}
		
		// The blink uses the parity of the integer part of Time.time * 2, so it toggles every 0.5
		// s: at t = 0.3 it gives 0 (visible), at t = 0.7 it gives 1 (hidden). It is written every
		// frame whatever the state.
		if(levelCrystalsImproved)
		{
			levelGoalCrystalsText.Visible = ((int)(Time.time * 2))%2 == 0;
		}
		else
		{
			levelGoalCrystalsText.Visible = true;
		}
	}
	
	/// <summary>
	/// Pushes the GL matrix, loads an orthographic projection over 0..1 for the page's drawing,
	/// then pops the matrix so the caller's GL state is restored.
	/// </summary>
	public void Render()
	{
		GL.PushMatrix();
		GL.LoadOrtho();
		
		page.Draw();
		
		GL.PopMatrix();
	}
	
	/// <summary>
	/// Loads both sizes from the fallback set when the loaded language needs it, otherwise from the
	/// standard set. Each Font is loaded together with its matching FontData.
	/// </summary>
	private void selectFonts()
	{
		if(Localisation.RequiresFallbackFont)
		{
			currentFontLarge = Resources.Load("Fonts/fallback40", typeof(Font)) as Font;
			currentFontDataLarge = Resources.Load("Fonts/fallback40Data", typeof(FontData)) as FontData;
			
			currentFontExtraLarge = Resources.Load("Fonts/fallback80", typeof(Font)) as Font;
			currentFontDataExtraLarge = Resources.Load("Fonts/fallback80Data", typeof(FontData)) as FontData;
		}
		else
		{
			currentFontLarge = Resources.Load("Fonts/standard40", typeof(Font)) as Font;
			currentFontDataLarge = Resources.Load("Fonts/standard40Data", typeof(FontData)) as FontData;

			currentFontExtraLarge = Resources.Load("Fonts/standard80", typeof(Font)) as Font;
			currentFontDataExtraLarge = Resources.Load("Fonts/standard80Data", typeof(FontData)) as FontData;
		}
	}
	
	/// <summary>
	/// Places the level grid and sizes every element that must stay square on screen, capping each
	/// size so it cannot outgrow its area.
	/// </summary>
	private void onAspectChanged()
	{
		aspect = Screen.width/(float)Screen.height;
		
		// With aspect 1.778 the width becomes 0.045 of the screen width, which is the same number
		// of pixels as 0.08 of the height.
		levelCrystalsIcon.SizeRelParent = new Vector2(0.08f/aspect, 0.08f);
		
		int levelCount = LevelLogic.LevelCount;
		// levelCount / 5 is an integer division giving the row count for a five-column grid. With
		// 10 levels there are 2 rows, distance is -0.35, and y = 0.45 + 0.175 = 0.625, so the rows
		// sit at 0.625 and 0.275, centred on 0.45.
		float distance = -0.7f/(levelCount/5);
		float y = 0.45f - (((levelCount/5)-1)*0.5f*distance);
		float height = 0.12f;
		// Height is 0.12 of the screen width converted to height, capped at 0.2. At 16:9 that is
		// 0.213, capped to 0.2, which makes the width 0.2 / 1.778 = 0.1125. At 4:3 it is 0.16 high
		// and 0.12 wide.
		float heightAbs = Mathf.Min(height*aspect, 0.2f);
		height = heightAbs/aspect;
		foreach(GuiElement element in levelArtifacts)
		{
			// Column index % 5 gives x values 0.18, 0.34, 0.5, 0.66 and 0.82; index / 5 picks the
			// row.
			int index = (int)element.UserData - 1;
			element.PositionRelParent = new Vector2(0.18f + 0.16f*(index%5), y + distance*(index/5));
			element.SizeRelParent = new Vector2(height, heightAbs);
		}
		
		foreach(GuiElement element in levelArtifactTexts)
		{
			int index = (int)element.UserData - 1;
			// Moves 0.2 of a row step below its artifact, since distance is negative, and is 0.2
			// of the artifact's height tall.
			element.PositionRelParent = new Vector2(0.18f + 0.16f*(index%5), y + distance*(index/5 + 0.2f));
			element.SizeRelParent = new Vector2(height, heightAbs*0.2f);
		}
		
		// Capped at 0.7 of the start screen's height. At 16:9, 0.3 * 2.667 = 0.8 is capped to 0.7,
		// which gives a width of 0.7 / 2.667 = 0.2625.
		float artifactAspect = aspect * (levelStartScreen.SizeRelParent.x/levelStartScreen.SizeRelParent.y);
		height = 0.3f;
		heightAbs = Mathf.Min(height*artifactAspect, 0.7f);
		height = heightAbs/artifactAspect;
		levelStartArtifact.SizeRelParent = new Vector2(height, heightAbs); 
		levelStartCrystalsText.PositionRelParent = levelStartArtifact.PositionRelParent + new Vector2(0, heightAbs*-0.22f);
		levelStartCrystalsText.SizeRelParent = new Vector2(height, heightAbs*0.2f);
		
		// At 16:9, 0.2 * 1.778 = 0.356 is under the 0.4 cap, so the goal artifact stays 0.2 wide.
		artifactAspect = aspect * (levelGoalScreen.SizeRelParent.x/levelGoalScreen.SizeRelParent.y);
		height = 0.2f;
		heightAbs = Mathf.Min(height*artifactAspect, 0.4f);
		height = heightAbs/artifactAspect;
		levelGoalArtifact.SizeRelParent = new Vector2(height, heightAbs); 
		levelGoalCrystalsText.PositionRelParent = levelGoalArtifact.PositionRelParent + new Vector2(0, heightAbs*-0.22f);
		levelGoalCrystalsText.SizeRelParent = new Vector2(height, heightAbs*0.2f);
		
		// Runs after every size and position above has been set, so the page recomputes with the
		// final values.
		page.OnScreenResolutionChanged();
	}
	
	/// <summary>
	/// Writes the per-level crystal label on the selection grid from PlayerData. A local levelID
	/// here hides the field of the same name.
	/// </summary>
	private void setLevelCrystalProgresses()
	{
		foreach(GuiElement element in levelArtifactTexts)
		{
			int levelID = (int)element.UserData;
			int collectedCrystals = PlayerData.GetCollectedCrystalsForLevel(levelID);
			int totalCrystals = PlayerData.GetTotalCrystalsForLevel(levelID);
			// Levels with no crystals keep their previous text, which is empty unless something
			// else has set it. A full collection turns the label gold; anything less leaves it
			// white.
			if(totalCrystals > 0)
			{
				(element.Content as TextGuiContent).Text = Localisation.GetLocaText("level/finalCrystals", new Placeholder {Name = "%collected%", Value = collectedCrystals.ToString()}, new Placeholder {Name = "%total%", Value = totalCrystals.ToString()});
				(element.Content as TextGuiContent).Color = (collectedCrystals == totalCrystals ? new Color(0.9f, 0.9f, 0.6f) : new Color(1f, 1f, 1f));
			}
		}
	}
	
	/// <summary>
	/// Sets the state at once, while the coroutine below builds and swaps the page.
	/// </summary>
	public void ShowOutroGui()
	{
		state = GuiState.Outro;
		StartCoroutine(outroGuiCoroutine());
	}
	
	/// <summary>
	/// Shows the end screen without text first, then adds the text 4 seconds later; the outro click
	/// handler only reacts once the text is there.
	/// </summary>
	private IEnumerator outroGuiCoroutine()
	{
		showOutroGuiStep(false);
		yield return new WaitForSeconds(4f);
		showOutroGuiStep(true);
	}

	/// <summary>
	/// Reloads the endscreen texture on each step and rebuilds the page with the outro as its only
	/// child.
	/// </summary>
	private void showOutroGuiStep(bool showOutroText)
	{
		(outroScreen.Content as TextureGuiContent).Texture = Resources.Load("Tiles" + ResolutionManager.TileResolution + "/endscreen") as Texture2D;
		if(showOutroText)
		{
			(outroText.Content as TextGuiContent).Text = Localisation.GetLocaText("game/gameOver2");
		}
		else
		{
			(outroText.Content as TextGuiContent).Text = string.Empty;
		}
		page.RemoveAllChildren();
		page.AddChild(outroScreen);
	}
	
	/// <summary>
	/// Refreshes every artifact texture, frame and crystal label from PlayerData before showing the
	/// grid. ShowLevelStartGui unloads these textures, so the refresh is needed on every call.
	/// </summary>
	public void ShowLevelSelectionGui()
	{
		state = GuiState.LevelSelection;
		
		levelSelectionScreen.Content = fullScreenBorder;
		
		foreach(GuiElement element in levelArtifacts)
		{
			int levelID = (int)element.UserData;
			// Levels below PlayerData.PlayerLevel count as finished. For example, with PlayerLevel
			// 3, levels 1 and 2 show their numbered artifact, level 3 shows fragezeichen and level
			// 4 and up show schloss.
			if(doNotLockLevels || levelID < PlayerData.PlayerLevel)
			{
				(element.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/" + levelID) as Texture2D;
				// When collected equals total the frame is shown; this is also true when a level
				// has 0 of 0.
				if(PlayerData.GetCollectedCrystalsForLevel(levelID) == PlayerData.GetTotalCrystalsForLevel(levelID))
				{
					levelArtifactsBorder[levelID - 1].Visible = true;
				}
				else
				{
					levelArtifactsBorder[levelID - 1].Visible = false;
				}
			}
			else if(levelID == PlayerData.PlayerLevel)
			{
				(element.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/fragezeichen") as Texture2D;
			}
			else
			{
				(element.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/schloss") as Texture2D;
			}
		}
		
		setLevelCrystalProgresses();
		
		page.RemoveAllChildren();
		
		page.AddChild(levelSelectionScreen);
	}
	
	/// <summary>
	/// Expects levelID to have been set by level_OnClicked. The crystal numbers are cached and the
	/// blink is turned off.
	/// </summary>
	public void ShowLevelStartGui (int collectedCrystals, int totalCrystals)
	{
		state = GuiState.LevelStart;
		
		levelCollectedCrystals = collectedCrystals;
		levelTotalCrystals = totalCrystals;
		levelCrystalsImproved = false;
		
		// Releases the selection grid's artifact textures; ShowLevelSelectionGui loads them again
		// next time.
		foreach(GuiElement element in levelArtifacts)
		{
			Resources.UnloadAsset((element.Content as TextureGuiContent).Texture);
		}
		
		
		levelStartScreen.Content = fullScreenBorder;
		
		// A finished level shows its artifact and the current level shows fragezeichen. Any other
		// levelID, which only happens with doNotLockLevels, keeps whatever texture the element had
		// before.
		if(levelID < PlayerData.PlayerLevel)
		{
			(levelStartArtifact.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/" + levelID) as Texture2D;
		}
		else if(levelID == PlayerData.PlayerLevel)
		{
			(levelStartArtifact.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/fragezeichen") as Texture2D;
		}
		(levelStartText.Content as TextGuiContent).Text = Localisation.GetLocaText("artifact/" + levelID);
		(levelStartCrystalsText.Content as TextGuiContent).Text = Localisation.GetLocaText("level/finalCrystals", new Placeholder {Name = "%collected%", Value = levelCollectedCrystals.ToString()}, new Placeholder {Name = "%total%", Value = levelTotalCrystals.ToString()});
		
		page.RemoveAllChildren();
		
		page.AddChild(levelStartScreen);
		// Added after the start screen, so it lies on top and is placed relative to the whole
		// page.
		page.AddChild(levelStartCountdownText);
	}
	
	/// <summary>
	/// Progress and total are cut to whole numbers for display, so 123.9 of 400.0 shows as 123 and
	/// 400.
	/// </summary>
	public void ShowLevelDeathGui(float progress, float total, PlayerDeathType type)
	{
		state = GuiState.LevelDeath;
		
		levelFinalProgress = progress;
		levelTotalLength = total;
		
		levelDeathScreen.Content = fullScreenBorder;

		// Only Overran and Falling set the title; any other type keeps the title from the previous
		// call.
		switch(type)
		{
		case PlayerDeathType.Overran:
			(levelDeathTitle.Content as TextGuiContent).Text = Localisation.GetLocaText("level/defeat");
			break;
		case PlayerDeathType.Falling:
			(levelDeathTitle.Content as TextGuiContent).Text = Localisation.GetLocaText("level/fall");
			break;
		}
		
		
		(levelDeathText.Content as TextGuiContent).Text = Localisation.GetLocaText("level/finalProgress", new Placeholder {Name = "%meters%", Value = ((int)levelFinalProgress).ToString()}, new Placeholder {Name = "%total%", Value = ((int)levelTotalLength).ToString()});
		
		page.RemoveAllChildren();
		
		page.AddChild(levelDeathScreen);
	}
	
	/// <summary>
	/// Uses levelID from the last accepted level click. wasFinalLevel chooses between the single
	/// continue button and the retry and menu pair.
	/// </summary>
	public void ShowLevelGoalGui(int collectedCrystals, int totalCrystals, bool crystalsImproved, bool showLevelUnlock, bool wasFinalLevel)
	{
		state = GuiState.LevelGoal;
		
		levelCollectedCrystals = collectedCrystals;
		levelTotalCrystals = totalCrystals;
		levelCrystalsImproved = crystalsImproved;
		
		(levelGoalCrystalsText.Content as TextGuiContent).Text = Localisation.GetLocaText("level/finalCrystals", new Placeholder {Name = "%collected%", Value = levelCollectedCrystals.ToString()}, new Placeholder {Name = "%total%", Value = levelTotalCrystals.ToString()});
		(levelGoalCrystalsText.Content as TextGuiContent).Color = (levelCollectedCrystals == levelTotalCrystals ? new Color(0.9f, 0.9f, 0.6f) : new Color(1f, 1f, 1f));
		
		// Loads the numbered artifact for levelID and its "artifact/" text, with no lock check.
		levelGoalScreen.Content = fullScreenBorder;
		(levelGoalArtifact.Content as TextureGuiContent).Texture = Resources.Load("Artifacts" + ResolutionManager.ArtifactResolution + "/" + levelID) as Texture2D;
		(levelGoalArtifactText.Content as TextGuiContent).Text = Localisation.GetLocaText("artifact/" + levelID);
		// Names the next level as levelID + 1, so finishing level 4 reports level 5.
		if(showLevelUnlock)
		{
			(levelUnlockedText.Content as TextGuiContent).Text = Localisation.GetLocaText("level/levelUnlocked", new Placeholder {Name = "%level%", Value = string.Empty + (levelID+1)});
		}
		else
		{
			(levelUnlockedText.Content as TextGuiContent).Text = string.Empty;
		}

		// Each button and its text element are switched together, since they are separate
		// siblings.
		if(wasFinalLevel)
		{
			retryButtonWin.Visible = false;
			menuButtonWin.Visible = false;
			winButton.Visible = true;

			retryButtonTextWin.Visible = false;
			menuButtonTextWin.Visible = false;
			winButtonText.Visible = true;
		}
		else
		{
			retryButtonWin.Visible = true;
			menuButtonWin.Visible = true;
			winButton.Visible = false;

			retryButtonTextWin.Visible = true;
			menuButtonTextWin.Visible = true;
			winButtonText.Visible = false;
		}
		
		page.RemoveAllChildren();
		
		page.AddChild(levelGoalScreen);
	}

	/// <summary>
	/// Changes no content, because the tutorial texts are fixed in Awake.
	/// </summary>
	public void ShowTutorialGui()
	{
		state = GuiState.Tutorial;
		
		page.RemoveAllChildren();
		
		page.AddChild(tutorialScreen);
	}
	
	/// <summary>
	/// The HUD texts are filled by SetLevelProgress and SetLevelCrystalCount, not here.
	/// </summary>
	public void ShowLevelGui()
	{
		state = GuiState.Level;
		
		page.RemoveAllChildren();
		
		page.AddChild(levelScreen);
	}
	
	/// <summary>
	/// Moves the texture rect 0.25 down in the atlas, from y 1 to 0.75, to show the pressed
	/// background; button_OnMouseUp restores it.
	/// </summary>
	private void button_OnMouseDown(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		((TextureGuiContent)sender.Content).TexRect = new Rect(0.4f, 0.75f, 0.6f, -0.25f);
	}
	
	/// <summary>
	/// Restores the rect that every button was built with.
	/// </summary>
	private void button_OnMouseUp(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		((TextureGuiContent)sender.Content).TexRect = new Rect(0.4f, 1f, 0.6f, -0.25f);
	}
	
	/// <summary>
	/// Each forwarding handler raises its event only when it has a subscriber, with this as sender
	/// and null as the event arguments.
	/// </summary>
	private void tutorial_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(OnTutorialFinished != null)
		{
			OnTutorialFinished(this, null);
		}
	}
	
	private void retry_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(OnRetryButtonClicked != null)
		{
			OnRetryButtonClicked(this, null);
		}
	}
	
	private void menu_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(OnMenuButtonClicked != null)
		{
			OnMenuButtonClicked(this, null);
		}
	}
	
	private void winButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(OnWinButtonClicked != null)
		{
			OnWinButtonClicked(this, null);
		}
	}
	

	
	/// <summary>
	/// Ignores clicks during the first outro step, while outroText is still empty.
	/// </summary>
	private void gameend_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if((!string.IsNullOrEmpty((outroText.Content as TextGuiContent).Text)) && OnOutroClicked != null)
		{
			OnOutroClicked(this, null);
		}
	}

	/// <summary>
	/// Reads the 1-based level from UserData. It accepts levels up to and including
	/// PlayerData.PlayerLevel, so the current level can be played but later ones cannot.
	/// </summary>
	private void level_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(OnLevelSelected != null)
		{
			int level = (int)sender.UserData;
			if(doNotLockLevels || level <= PlayerData.PlayerLevel)
			{
				// levelID is stored before the event is raised, so handlers that call
				// ShowLevelStartGui already see the new level. Nothing is stored when the event
				// has no subscriber.
				levelID = level;
				OnLevelSelected(level);
			}
		}
	}
	
	/// <summary>
	/// Attached only to the debug button that Awake creates when debugAds is set.
	/// </summary>
	private void adDebugButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		Advertisement.ShowAd();
	}
	
	/// <summary>
	/// Maps to in the range 0..1 onto the digits 3, 2 and 1: to = 1 gives 3.999, shown as 3; to =
	/// 0.5 gives 2.4995, shown as 2; to = 0 gives 1. Multiplying by 2.999 keeps to = 1 from
	/// reaching 4.
	/// </summary>
	public void SetLevelCountdown(float to)
	{
		int from = (int)(to * 2.999f + 1);
		(levelStartCountdownText.Content as TextGuiContent).Text = from.ToString();
	}
	
	/// <summary>
	/// Cuts both values to whole meters before inserting them into the "level/progress" text.
	/// </summary>
	public void SetLevelProgress(float progress, float total)
	{
		(levelProgressText.Content as TextGuiContent).Text = Localisation.GetLocaText("level/progress", new Placeholder {Name = "%meters%", Value = ((int)progress).ToString()}, new Placeholder {Name = "%total%", Value = ((int)total).ToString()});
	}
	
	/// <summary>
	/// The two leading spaces push the count to the right of the colon element, which sits at
	/// almost the same anchor.
	/// </summary>
	public void SetLevelCrystalCount(int collected, int ofTotal)
	{
		(levelCrystalsText.Content as TextGuiContent).Text = "  " + Localisation.GetLocaText("level/crystals", new Placeholder {Name = "%collected%", Value = collected.ToString()}, new Placeholder {Name = "%total%", Value = ofTotal.ToString()});
	}
}
