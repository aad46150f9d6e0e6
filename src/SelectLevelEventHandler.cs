/// <summary>
/// Carries the id of the chosen level.
/// </summary>
public delegate void SelectLevelEventHandler(int levelId);
