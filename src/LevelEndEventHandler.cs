/// <summary>
/// Callback for a finished level: its id, whether the goal was reached, and whether it was the
/// final level.
/// </summary>
public delegate void LevelEndEventHandler(int levelId, bool goalReached, bool wasFinalLevel);
