namespace Host
{
    public static class Items
    {
        public static void Register()
        {
        }
    }
}
