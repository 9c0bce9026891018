using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This counts the steps of the level in play; its Text child shows them beside the gold count.
/// </summary>
public class Score : MonoBehaviour
{
	private int steps;
	private int gold;

	public void start(int gold)
	{
		this.gold = gold;
		steps = 0;
		Show();
	}

	public void addStep()
	{
		steps++;
		Show();
	}

	public void removeStep()
	{
		steps--;
		Show();
	}

	public int Steps()
	{
		return steps;
	}

	private void Show()
	{
		GetComponentInChildren<Text>().text = steps + " / " + gold;
	}
}
