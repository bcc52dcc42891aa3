namespace Common
{
    /// <summary>State kept for one run of the game only.</summary>
    public static class SessionStore
    {
        public static bool FacebookConnectShown;
    }
}
