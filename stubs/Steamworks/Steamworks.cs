// Stand-in for Steamworks.NET (Steam sign-in service): no Steam client runs here, so Initialized is false and Steam calls throw.
using System;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }

    internal static Exception NotRunning() { return new InvalidOperationException("Steam is not running"); }
}

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct UserStatsReceived_t { }
    public struct UserStatsStored_t { }

    public class Callback<T>
    {
        public Action<T> handler;
        /// <summary>
        /// Only stores the handler; Steamworks.NET also registers it so Steam's callback dispatch
        /// calls it.
        /// </summary>
        public static Callback<T> Create(Action<T> func) { return new Callback<T> { handler = func }; }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { throw SteamManager.NotRunning(); }
        public static int GetMediumFriendAvatar(CSteamID id) { throw SteamManager.NotRunning(); }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { throw SteamManager.NotRunning(); }
    }

    public static class SteamUtils
    {
        public static bool GetImageSize(int image, out uint width, out uint height) { throw SteamManager.NotRunning(); }
        public static bool GetImageRGBA(int image, byte[] dest, int destSize) { throw SteamManager.NotRunning(); }
    }
}
