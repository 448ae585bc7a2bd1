using UnityEngine;
using Steamworks;

/// <summary>
/// The player's files in Steam Cloud (SteamRemoteStorage), by file name.
/// </summary>
public class SteamCloud
{
    public bool IsFileExists(string filePath)
    {
        return SteamRemoteStorage.FileExists(filePath);
    }

    /// <summary>
    /// Reads the whole file; data is null and the result false if it is missing or short.
    /// </summary>
    public bool ReadFile(string filePath, out byte[] data)
    {
        data = null;
        if (!SteamRemoteStorage.FileExists(filePath))
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("SteamCloud: no file " + filePath);
            return false;
        }

        int size = SteamRemoteStorage.GetFileSize(filePath);
        byte[] buffer = new byte[size];
        if (SteamRemoteStorage.FileRead(filePath, buffer, size) != size)
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("SteamCloud: read failed " + filePath);
            return false;
        }

        data = buffer;
        return true;
    }

    public bool WriteFile(string filePath, byte[] data)
    {
        bool written = SteamRemoteStorage.FileWrite(filePath, data, data.Length);
        if (!written && Platform.Current.AllowDebug)
            Debug.Log("SteamCloud: write failed " + filePath);
        return written;
    }

    public void DeleteFile(string filePath)
    {
        SteamRemoteStorage.FileDelete(filePath);
    }

    /// <summary>
    /// Copies, then deletes the source only if the copy was written.
    /// </summary>
    public void MoveFile(string srcFilePath, string dstFilePath)
    {
        if (Copy(srcFilePath, dstFilePath))
            DeleteFile(srcFilePath);
    }

    public void CopyFile(string srcFilePath, string dstFilePath)
    {
        Copy(srcFilePath, dstFilePath);
    }

    private bool Copy(string srcFilePath, string dstFilePath)
    {
        byte[] data;
        return ReadFile(srcFilePath, out data) && WriteFile(dstFilePath, data);
    }
}
