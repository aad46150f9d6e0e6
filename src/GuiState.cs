/// <summary>
/// Enumerates GUI phases, from Off through tutorial, level selection, play and outro.
/// </summary>
public enum GuiState
{
	Off,
	Tutorial,
	LevelSelection,
	LevelStart,
	Level,
	LevelGoal,
	LevelDeath,
	Outro
}
