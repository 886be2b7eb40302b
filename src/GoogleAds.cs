/*
 * Wraps the mobile ads SDK: Start initializes it, and RequestBanner replaces any current banner
 * with a new top banner whose request carries a personalization flag. DestroyBanner hides and
 * frees the banner, and the event handlers are attached to each new banner but do nothing.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GoogleAds : MonoBehaviour
{
    private string appId = "YOUR_ADMOB_APP_ID";
    /// <summary>
    /// Static, so every instance of this component shares one banner.
    /// </summary>
    private static BannerView bannerView = null;

    // Use this for initialization
    public void Start()
    {
        MobileAds.Initialize(appId);
    }

	public void RequestBanner(bool consent)
	{
        string adUnitId = "YOUR_ADMOB_BANNER_UNIT_ID";

        // The previous banner is freed first, so repeated calls, such as one per consent change,
        // never leave two banners alive.
        DestroyBanner();

        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);

        if (bannerView != null)
        {
            bannerView.OnAdLoaded += HandleOnAdLoaded;
            bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            bannerView.OnAdOpening += HandleOnAdOpened;
            bannerView.OnAdClosed += HandleOnAdClosed;
            bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;
            string extraMessage = string.Empty;

            // An npa extra of "1" asks for non-personalized ads; consent sends "0", anything else
            // sends "1".
            if (consent)
            {
                extraMessage = "0";
			}
            else
            {
                 extraMessage = "1";
            }

            AdRequest request = new AdRequest.Builder().AddExtra("npa", extraMessage).Build();

            if (request != null)
            {
                bannerView.LoadAd(request);
            }
        }
	}

    public void DestroyBanner()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
            bannerView.Destroy();
            bannerView = null;
        }

        Debug.Log("GoogleAds::OnDestroy");
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {

    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {

    }

    // Called when an ad request opened an interstitial overlay.
    public void HandleOnAdOpened(object sender, EventArgs args)
    {

    }

    // Called when the user has left the app.
    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {

    }

    //Close ad
    public void HandleOnAdClosed(object sender, EventArgs args)
    {

    }
}
