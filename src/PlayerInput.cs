/// <summary>
/// Plain record of one input: its direction, a time value and whether it has ended.
/// </summary>
public class PlayerInput {
	public Main.Direction direction;
	public float time;
	public bool ended;
}
