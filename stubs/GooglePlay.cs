// Stand-in for the Google Play expansion-file (OBB) downloader: there is no expansion storage, so no path is ever found.
public static class GooglePlayDownloader
{
    /// <summary>Stand-in: how many times FetchOBB has been called.</summary>
    public static int FetchRequests { get; private set; }

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        UnityEngine.Engine.ResetHooks.Add(() => FetchRequests = 0);
    }

    public static string GetExpansionFilePath() => null;

    public static string GetMainOBBPath(string expansionFilePath) => null;

    public static void FetchOBB()
    {
        FetchRequests++;
    }
}
