using UnityEngine;
using System.Collections;

/// <summary>
/// Shows the round number and a count-down before a round, then reports steps: 0 when the
/// count-down ends, 1 when the game starts and 2 when the panel is done.
/// </summary>
public class WarmupPanel : MonoBehaviour
{
	public SpriteText roundText;
	public SpriteText countText;
	public int countFrom = 3;
	public float stepTime = 1f;

	public IEnumerator PlayNextRound(int round, System.Action<int> onStep)
	{
		roundText.Text = string.Format("Round {0}", round);
		for (int i = countFrom; i > 0; i--)
		{
			countText.Text = i.ToString();
			yield return new WaitForSeconds(stepTime);
		}
		onStep(0);
		countText.Text = "Go!";
		onStep(1);
		yield return new WaitForSeconds(stepTime);
		onStep(2);
	}
}
