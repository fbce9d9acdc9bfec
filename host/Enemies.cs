namespace Host
{
    public static class Enemies
    {
        public static void Register()
        {
        }
    }
}
