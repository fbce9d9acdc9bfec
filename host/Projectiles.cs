namespace Host
{
    public static class Projectiles
    {
        public static void Register()
        {
        }
    }
}
