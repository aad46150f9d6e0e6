/// <summary>
/// PlayerLogic states; Running, Jumping, Sliding and Falling advance x each frame.
/// </summary>
public enum PlayerState
{
	Standing,
	Intro,
	Running,
	Jumping,
	Sliding,
	Dead,
	Falling
}
