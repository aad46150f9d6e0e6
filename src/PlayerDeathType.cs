/// <summary>
/// Why the player died: Falling, or Overran for any killing obstacle or floor.
/// </summary>
public enum PlayerDeathType
{
	Falling,
	Overran
}
