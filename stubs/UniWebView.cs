// Stand-in for the UniWebView plug-in: a web view with no network. A load completes on the next frame: http(s) URLs fail, file:// URLs (pages packaged with the game) succeed.
using System.Collections.Generic;
using UnityEngine;

public struct UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    /// <summary>Stand-in: every URL loaded by any web view, in order.</summary>
    public static readonly List<string> LoadedUrls = new List<string>();

    public event LoadCompleteDelegate OnLoadComplete;

    public bool backButtonEnable;
    public UniWebViewEdgeInsets insets;

    [System.NonSerialized] private string currentUrl;
    [System.NonSerialized] private bool loadPending;
    [System.NonSerialized] private bool shown;
    [System.NonSerialized] private bool toolBarShown;

    /// <summary>The URL last loaded.</summary>
    public string url => currentUrl;

    /// <summary>Stand-in: whether Show has been called.</summary>
    public bool isShown => shown;

    /// <summary>Stand-in: whether the tool bar was last set shown.</summary>
    public bool isToolBarShown => toolBarShown;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.ResetHooks.Add(LoadedUrls.Clear);
    }

    public void Load(string aUrl)
    {
        currentUrl = aUrl;
        LoadedUrls.Add(aUrl);
        loadPending = true;
    }

    public void Show() { shown = true; }

    public void ShowToolBar(bool animate) { toolBarShown = true; }

    private void Update()
    {
        if (!loadPending) return;
        loadPending = false;
        bool success = currentUrl != null && currentUrl.StartsWith("file://");
        OnLoadComplete?.Invoke(this, success, success ? null : "The stand-in web view has no network: " + currentUrl);
    }
}
