/*
 * Shows the local Steam user's name, avatar, skill score and global skill rank, and keeps them
 * current from leaderboard traffic. Start zeroes the values and starts a coroutine. One frame
 * later it fills in the name and avatar and shows the skill and rank cached in GameEngine. It then
 * polls every 0.1 s until leaderboards are found, registers the upload callback and requests the
 * user's own board entry. Upload results and downloaded entries both pass through UpdateSkill and
 * UpdateRank. These write the values back to GameEngine and move the skill text beside the rank
 * text. Listeners of onRankUpdated hear about uploads only, not downloads.
 */
using UnityEngine;
using System.Collections;
using Steamworks;
using System.Collections.Generic;

public delegate void OnRankUpdated(int newRank, int isGreater);

public class AvatarPanel : MonoBehaviour
{
    public UIPanel panel;
    public SpriteText skillValue;
    public SpriteText rankValue;
    public TextMesh nameValue;
    public Renderer avatarRenderer;
    public  int skill;
    public  int rank;

    public event OnRankUpdated onRankUpdated;

  

    void Start()
    {
        skill = 0;
        rank = 0;

        StartCoroutine(WaitForSteamworksInit());
    }

    IEnumerator WaitForSteamworksInit()
    {
        // Defers the Steam and GameEngine calls below until the end of the first frame.
        yield return new WaitForEndOfFrame();
        RefreshPlayerName();
        RefreshPlayerTexture();

        // Skill is set before rank here, so its '---' test still sees the rank field at 0 from
        // Start; only a positive skill shows a number.
        UpdateSkill(GameEngine.Instance.UpdatePlayerSkill(false), 0);
        UpdateRank(GameEngine.Instance.LastRank, 0);

        while (!Platform.Current.LeaderboardsFound)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // Registration waits for the loop above; until then OnLeaderboardUploaded is not hooked up
        // by this class.
        Platform.Current.SetLeaderboardUploadedCallback(OnLeaderboardUploaded);

        RefreshPanel();
   }

    void OnLeaderboardUploaded(LeaderboardID leaderboardID, LeaderboardScoreUploaded_t leaderboard)
    {
        Debug.Log("OnLeaderboardUploaded");
        if (leaderboardID == LeaderboardID.leaderboards_skill)
        {
            if (leaderboard.m_bSuccess != 0)
            {
                // CompareTo gives 1 when the new rank number is larger, -1 when smaller and 0 when
                // equal; for example new 40 against previous 55 gives -1.
                int isGreater = leaderboard.m_nGlobalRankNew.CompareTo(leaderboard.m_nGlobalRankPrevious);
                Debug.Log("SKILL UPDATE, better ? " + isGreater);
                UpdateSkill(leaderboard.m_nScore, isGreater);
                UpdateRank(leaderboard.m_nGlobalRankNew, isGreater);

                // Profile prefs are saved only when the new rank number is larger than the
                // previous one.
                if (isGreater > 0)
                {
                    MyProfilePrefs.Save();
                }

                // The null check skips the call when no listener has subscribed; EndPanel
                // subscribes in its Start.
                if (onRankUpdated != null)
                {
                    onRankUpdated(leaderboard.m_nGlobalRankNew, isGreater);
                }
            }
        }
    }

   
    void RefreshPanel()
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("REFRESH PANELS");
        }

        // Requests the local user's own entry of the skill board (offsets 0 to 0 around him); only
        // an entry whose Steam ID matches the local user updates the panel.
        Platform.Current.DownloadLeaderboardEntries(LeaderboardID.leaderboards_skill, 0, 0, OnLeaderboardDownloaded);
    }

    protected void OnLeaderboardDownloaded(List<LeaderboardEntry_t> entries)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("GOT ENTRIES " + entries.Count + " steamID " + SteamUser.GetSteamID().m_SteamID);
        }

        foreach (LeaderboardEntry_t entry in entries)
        {
            if (Platform.Current.AllowDebug)
            {
                Debug.Log(string.Format("L {0}, steamID {1}", entry.m_nGlobalRank, entry.m_steamIDUser.m_SteamID));
            }
            // Only the local user's entry is applied; rank is set before skill so the skill '---'
            // test sees the fresh rank.
            if (entry.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID)
            {               
                UpdateRank(entry.m_nGlobalRank, 0); 
                UpdateSkill(entry.m_nScore, 0);
            }
        }
    }

    public void UpdateSkill(int skill, int greather)
    {
        this.skill = skill;
        GameEngine.Instance.LastSkill = skill;
        // Shows '---' only when both skill and the current rank field are 0 or less; a positive
        // rank alone makes a skill of 0 show as '0'.
        skillValue.Text = (skill > 0 || rank > 0) ? skill.ToString() : "---";
        UpdateSkillTextPosition();
    }

    public void UpdateRank(int rank, int greather)
    {
        this.rank = rank;
        GameEngine.Instance.LastRank = rank;
        // A rank of 0 or below shows '---'.
        rankValue.Text = (rank > 0) ? rank.ToString() : "---";
        UpdateSkillTextPosition();
    }

    /// <summary>
    /// Keeps the skill text's parent to the right of the rank text at x = 0.26 + rank text width,
    /// so a width of 1.0 gives x 1.26; y and z are kept.
    /// </summary>
    void UpdateSkillTextPosition()
    {
        Bounds stringSize = rankValue.renderer.bounds;    
        Transform parent = skillValue.transform.parent;
        Vector3 position = parent.transform.localPosition;
        position.x = -0.14f + stringSize.size.x + 0.4f;
        parent.transform.localPosition = position;

    }

    public void RefreshPlayerName()
    {
        string personaName = SteamFriends.GetPersonaName();
        // Names longer than 16 characters are cut to 16 and get "...".
        if (personaName.Length > 16)
        {
            personaName = personaName.Substring(0, 16);
            personaName = string.Format("{0}...", personaName);
        }

        nameValue.text = personaName;

    }
    
    public void RefreshPlayerTexture()
    {
        // On null the material keeps its current texture.
        Texture2D texture = GetAvatar(SteamUser.GetSteamID());
        if (texture != null)
        {
            avatarRenderer.material.mainTexture = texture;
        }
    }

    /// <summary>
    /// Returns a 64x64 RGBA texture of the user's medium Steam avatar, or null when Steam gives no
    /// image id above 0, the pixel copy fails, or an exception is thrown; when the copy fails the
    /// created texture is destroyed.
    /// </summary>
    public Texture2D GetAvatar(CSteamID steamID)
    {
        try
        {
            // Get steam avatar
            int imageWidth = 64; // 32 = small, 64 = medium, 128 = large

            int imageId = SteamFriends.GetMediumFriendAvatar(steamID);

            bool isValid = false;

            Texture2D texture = new Texture2D(imageWidth, imageWidth, TextureFormat.RGBA32, false); // Create empty texture

            byte[] imageData = new byte[0];

            if (imageId > 0)
            {
                // 64 x 64 pixels x 4 bytes = 16384 bytes, the buffer size GetImageRGBA is asked to
                // fill.
                int imageSizeInBytes = 4 * imageWidth * imageWidth; // 4 = (r, g, b, a)
                imageData = new byte[imageSizeInBytes];

                isValid = SteamUtils.GetImageRGBA(imageId, imageData, imageSizeInBytes);
            }

            if (isValid)
            {
                // The raw bytes must match the RGBA32 format and 64x64 size chosen above for
                // LoadRawTextureData to accept them.
                texture.LoadRawTextureData(imageData);
                texture.Apply(); // Update the texture with the data from imageData

                return texture;
            }
            Destroy(texture);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
        return null;
    }
}
