namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// The quest banners Hud.PlayTitleBar shows; failure has its own banner.
    /// </summary>
    public enum TitleBarType
    {
        Start,
        Complete
    }
}
