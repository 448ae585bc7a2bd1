/*
 * Registers a Steam overlay callback when Steam is initialized and, with debug logging on, logs
 * each time the overlay opens or closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class SteamUtilities
{
    private CGameID m_GameID;
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    public SteamUtilities()
    {
        if (SteamManager.Initialized)
        {
            CreateCallbacks();
        }
    }

    private void CreateCallbacks()
    {
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // m_bActive is nonzero while the overlay is shown and 0 once it closes.
        if (pCallback.m_bActive != 0)
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("Steam Overlay has been activated");
        }
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("Steam Overlay has been closed");
        }
    }
}
