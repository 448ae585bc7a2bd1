/*
 * Runs local two-player matches. StartMultiplayer begins a match at round 1 or moves to the next
 * round, hides the right button panel and builds a new scene. When GameEngine reports an
 * initialized environment, the scene is told while a match is active. After the match ends it is
 * told once more, and then the environment flag clears.
 */
using UnityEngine;

public class LocalMultiplayer : MonoBehaviour {
    public MultiplayerScene multiplayerScene;

    protected bool isLocalMultiplayerActive;
    protected bool isLocalMultiplayerEnv;

    protected bool isMatchPlaying;
    protected int currentRound;

    private int lastEnvironmentID = -1;

    public int CurrentRound
    {
        get { return currentRound; }
    }

    public bool IsLocalMultiplayerActive
    {
        get { return isLocalMultiplayerActive; }
    }

	private void Start () 
    {
        GameEngine.Instance.envInitialized += Instance_envInitialized;
	}
	

    public void StartMultiplayer()
    {
        // A call while a match is playing counts as the next round; EndMultiplayer or RestartGame
        // clears isMatchPlaying so the next call starts again at round 1.
        if (!isMatchPlaying)
        {
            isMatchPlaying = true;
            currentRound = 1;
        }
        else
        {
            currentRound++;
        }

        GameEngine.Instance.rightAlignedButtonPanel.gameObject.SetActive(false);

        isLocalMultiplayerActive = true;
        isLocalMultiplayerEnv = true;
        initEnvironmentAndTimber();
    }

    public void EndMultiplayer()
    {
        if (isLocalMultiplayerActive)
        {
            isMatchPlaying = false;
            isLocalMultiplayerActive = false;
            GameEngine.Instance.OnLocalMultiplayerEnded();
        }
    }

    private void Instance_envInitialized()
    {
        if (isLocalMultiplayerActive)
        {
            multiplayerScene.OnEnvironmentInitialized();
        }
        else if (!isLocalMultiplayerActive && isLocalMultiplayerEnv)
        {
            isLocalMultiplayerEnv = false;
            multiplayerScene.OnEnvironmentInitialized();
        }
    }

    public void initEnvironmentAndTimber() 
    {
        int envID = lastEnvironmentID;
        int counter = 0;
        // Picks an environment from 0-3 that differs from the last one; the 1000-try cap bounds
        // the loop, after which a repeat is accepted.
        do
        {
            counter++;
            envID = Random.Range(0, 4);
        } 
        while (counter < 1000 && envID == lastEnvironmentID);

        lastEnvironmentID = envID;


        // The seed is unscaled time rounded to whole seconds, so 12.6 s gives 13.
        int seed = Mathf.RoundToInt(Time.unscaledTime);
        multiplayerScene.PrepareScene(envID, seed, false, GameMode.LocalMultiplayer);
    }


    public void RestartGame()
    {
        isMatchPlaying = false;
        GameEngine.Instance.ResetLocalMultiplayerValues();
    }
}
