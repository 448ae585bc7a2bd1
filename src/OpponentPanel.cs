/*
 * Shows an opponent's rank, skill, shortened name and avatar texture on this panel's text and
 * renderer components.
 */
using UnityEngine;

public class OpponentPanel : MonoBehaviour
{
	public SpriteText bestScoreText;
	public SpriteText winsScoreText;
	public TextMesh playerNameText;
	public Renderer playerAvatar;

    public void UpdateInfo(int rank, int skill, string name, Texture avatarTex)
    {
		// Show PLAYER empty panel.
		bestScoreText.Text = rank.ToString();
		winsScoreText.Text = skill.ToString();

		// Trim long names
		var value = name;
		// A name of 16 or more characters becomes its first 16 characters plus "...", so even a
		// 16-character name gains the ellipsis.
		if (value.Length >= 16)
		{
			value = value.Substring(0,16);
			value = string.Format("{0}...", value);
		}

		playerNameText.text = value;
		playerAvatar.material.mainTexture = avatarTex;
    }
}
