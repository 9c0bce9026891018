/// <summary>
/// The order matters: a stored result is only replaced by a higher one.
/// </summary>
public enum LevelCompletion
{
	NeverPlayed,
	NotCompleted,
	Skipped,
	Silver,
	Gold
}

public enum LevelAvailability
{
	Unavailable,
	Available,
	Completed,
	Gold
}
