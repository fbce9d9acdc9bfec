namespace Host
{
    public static class HeroAssets
    {
        public static void Register()
        {
        }
    }
}
