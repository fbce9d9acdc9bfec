/*
 * Opens the legal pages in a padded in-app web view, loading a remote page first and falling back
 * to a local file copy if that load fails. LoadUrlWithBackup stores the fallback in a shared field
 * before loading. The load-complete handler either shows the view or switches to that fallback.
 */
using UnityEngine;

namespace BELTENIX.UI
{
public class Agreements : MonoBehaviour
{
	public int Padding = 40;
	
	private string backupUrl;
	
	public void OpenTermsOfUse()
	{
		LoadUrlWithBackup("http://www.broadcaster.example/legal/priv_tou.html#textBox_tou_a", "priv_tou.html#textBox_tou_a");
	}
	
	public void OpenPrivacyPolicy()
	{
		LoadUrlWithBackup("http://www.broadcaster.example/legal/priv_tou.html#textBox_priv_a", "priv_tou.html#textBox_priv_a");
	}
	
	private void LoadWithWebView(string url)
	{
		UniWebView webView = new GameObject().AddComponent<UniWebView>();
		
		webView.backButtonEnable = true;
		webView.insets = new UniWebViewEdgeInsets(Padding, Padding, Padding, Padding);
		webView.OnLoadComplete += webView_OnLoadComplete;
		webView.Load(url);
	}
	
	private void webView_OnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		if (success)
		{
			webView.Show();
			webView.ShowToolBar(true);
		}
		else
		{
			// Matching the stored fallback ends the chain, so a failing fallback is logged and
			// dropped rather than retried forever.
			if (webView.url == backupUrl)
			{
				Debug.LogError("Backup URL failed for load: " + errorMessage);
				Destroy(webView.gameObject);
			}
			else
			{
				Debug.Log("Main URL failed to load: " + errorMessage);
				Debug.Log("Loading backup URL: " + backupUrl);
				
				// The failed view is destroyed before the fallback opens, so at most one web view
				// object stays alive.
				Destroy(webView.gameObject);
				LoadWithWebView(backupUrl);
			}
		}
	}
	
	private void LoadUrlWithBackup(string url, string backupUrl)
	{
		this.backupUrl = "file:///android_asset/" + backupUrl;
		LoadWithWebView(url);
	}
}
} // BELTENIX.UI
