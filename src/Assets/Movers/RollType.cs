/// <summary>
/// Names two roll kinds, Reset and Other, for callers to tell apart.
/// </summary>
public enum RollType
{
	Reset,
	Other
}
