/// <summary>
/// Holds a Name string together with an associated Value string.
/// </summary>
public struct Placeholder
{
	public string Name;
	public string Value;
}
