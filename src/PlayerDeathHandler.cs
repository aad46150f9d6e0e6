/// <summary>
/// Callback that PlayerLogic raises when the player dies, passing the cause.
/// </summary>
public delegate void PlayerDeathHandler(PlayerLogic player, PlayerDeathType type);
