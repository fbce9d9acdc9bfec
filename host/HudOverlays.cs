namespace Host
{
    public static class HudOverlays
    {
        public static void Register()
        {
        }
    }
}
