namespace Host
{
    public static class Comics
    {
        public static void Register()
        {
        }
    }
}
