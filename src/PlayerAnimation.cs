/// <summary>
/// Poses the level renderer shows for the player; PlayerLogic sets them on each state change.
/// </summary>
public enum PlayerAnimation
{
	Standing,
	Starting,
	Running,
	Sliding,
	JumpingOrFalling,
	DeadFalling,
	DeadColliding
}
