/*
 * Fills the end-of-round and end-of-game screen with both players' best, score and wins, colours
 * winners and losers, and shows a rank change in network games. UpdateStats lays out the screen;
 * at a network game over it leaves texts[6] showing '-'. OnRankUpdated is subscribed to
 * AvatarPanel's event in Start. It later replaces that text with the signed rank difference while
 * the network end panel is active.
 */
using UnityEngine;

public class EndPanel : MonoBehaviour {

    public UIPanel panel;
    /// <summary>
    /// Indices 0-2 hold player 1's best, score and wins, 3-5 the same for player 2, and 6 the rank
    /// change.
    /// </summary>
    public SpriteText[] texts;
    public GameObject gameOverBkg;
    public GameObject roundOverBkg;
    public UIButton playButton;
    /// <summary>
    /// At game over index 0 is shown when player 1 has more wins; otherwise, ties included, index 1
    /// is shown.
    /// </summary>
    public GameObject[] pucharki;
    public SpriteText[] winLoseTexts;
    /// <summary>
    /// Compared with the new rank in OnRankUpdated; a value of 0 suppresses any change display.
    /// </summary>
    public int lastRankValue  =-1;

	// Use this for initialization
	void Start () {
        GameEngine.Instance.avatarPanel.onRankUpdated += OnRankUpdated;
	}
	
	public void UpdateStats(int p1best, int p1score, int p1wins, int p2best, int p2score, int p2wins, bool leftPlayerWins, bool isGameOver) 
	{
        texts[0].Text = p1best.ToString();
        texts[1].Text = p1score.ToString();
        // Wins are shown out of 3, so 2 becomes '2/3'.
        texts[2].Text = string.Format("{0}/3", p1wins);
        texts[3].Text = p2best.ToString();
        texts[4].Text = p2score.ToString();
        texts[5].Text = string.Format("{0}/3", p2wins);

        // Score colours follow leftPlayerWins: the winner's score gets undoneConditionColor and
        // the loser's gets doneConditionColor.
        texts[1].Color = leftPlayerWins ? GameEngine.Instance.undoneConditionColor : GameEngine.Instance.doneConditionColor;
        texts[4].Color = !leftPlayerWins ? GameEngine.Instance.undoneConditionColor : GameEngine.Instance.doneConditionColor;


        Color color1 = Color.white;
        Color color2 = Color.white;
        // Equal wins leave both wins texts white.
        if (p1wins > p2wins)
        {
            color1 = GameEngine.Instance.doneConditionColor;
            color2 = GameEngine.Instance.undoneConditionColor;
        }
        else if (p1wins < p2wins)
        {
            color1 = GameEngine.Instance.undoneConditionColor;
            color2 = GameEngine.Instance.doneConditionColor;
        }
        texts[2].Color = color1;
        texts[5].Color = color2;


        if (leftPlayerWins)
        {
            winLoseTexts[0].Text = "You win";
            winLoseTexts[0].Color = GameEngine.Instance.doneConditionColor;
            // In network games only the local result line is shown; in local games both players'
            // results are shown.
            if (GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
            {
                winLoseTexts[1].gameObject.SetActive(false);
            }
            else
            {
                winLoseTexts[1].gameObject.SetActive(true);
                winLoseTexts[1].Text = "You lose";
                winLoseTexts[1].Color = GameEngine.Instance.undoneConditionColor;
            }
            
        }
        else
        {
            winLoseTexts[0].Text = "You lose";
            winLoseTexts[0].Color = GameEngine.Instance.undoneConditionColor;
            if (GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
            {
                winLoseTexts[1].gameObject.SetActive(false);
            }
            else
            {
                winLoseTexts[1].gameObject.SetActive(true);
                winLoseTexts[1].Text = "You win";
                winLoseTexts[1].Color = GameEngine.Instance.doneConditionColor;
            }
        
        }


       

        if (isGameOver)
        {
            gameOverBkg.SetActive(true);
            roundOverBkg.SetActive(false);

            // A tie in wins picks the second entry.
            bool left = (p1wins > p2wins);
            pucharki[0].SetActive(left);
            pucharki[1].SetActive(!left);

            if (GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
            {
                texts[6].transform.parent.gameObject.SetActive(true);
                texts[6].Color = Color.white;
                // Placeholder until OnRankUpdated writes a difference.
                texts[6].Text = string.Format("-");
            }
            else
            {
                texts[6].transform.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            gameOverBkg.SetActive(false);
            roundOverBkg.SetActive(true);

            // Between rounds the play button is re-enabled and set back to its normal state.
            playButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            playButton.controlIsEnabled = true;


            pucharki[0].SetActive(false);
            pucharki[1].SetActive(false);
            texts[6].transform.parent.gameObject.SetActive(false);
        }
	}

    public void OnRankUpdated(int newRank, int isGreater)
    {
        if (GameEngine.Instance.mode == GameMode.NetworkMultiplayer && GameEngine.Instance.IsPanelActive(PanelId.EndMultiplayerGamePanel))
        {
            // Positive when the rank number dropped: last 120 and new 100 give '+20' in
            // doneConditionColor, while last 100 and new 120 give '-20' in undoneConditionColor. A
            // difference of 0 leaves the text as it was.
            int difference = lastRankValue - newRank;
            if (lastRankValue == 0)
            {
                difference = 0;
            }

            if (difference > 0)
            {
                texts[6].Color = GameEngine.Instance.doneConditionColor;
                texts[6].Text = string.Format("+{0}", difference);
            }
            else if (difference < 0)
            {
                texts[6].Color = GameEngine.Instance.undoneConditionColor;
                texts[6].Text = string.Format("{0}", difference);
            }
        }
    }
}
