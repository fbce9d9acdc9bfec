namespace Host
{
    public static class EnemyAI
    {
        public static void Register()
        {
        }
    }
}
