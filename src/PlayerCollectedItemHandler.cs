/// <summary>
/// Callback that PlayerLogic raises for every item element the player's probes touch.
/// </summary>
public delegate void PlayerCollectedItemHandler(PlayerLogic player, LevelElementReference item);
