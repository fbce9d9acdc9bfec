namespace BELTENIX.UI
{
    /// <summary>
    /// A resolution set of PNG art: its Resources folder and its scale against the stored sizes.
    /// </summary>
    public class PngVariant
    {
        public string Path;
        public float ScaleFactor;
    }
}
