/// <summary>
/// Delegate signature for reporting an fps value along with the GameController that sent it.
/// </summary>
public delegate void FpsSampleAvailableHandler(GameController sender, float fps);
