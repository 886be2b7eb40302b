// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), which can't be had here: it serves
// no ad and raises no event. It prints each request's extras, and keeps the live banner and the
// extras of its last request, where the host's screen print shows them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition
    {
        Top
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class AdRequest
    {
        public readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();

            public Builder AddExtra(string key, string value)
            {
                request.extras[key] = value;
                return this;
            }

            public AdRequest Build()
            {
                return request;
            }
        }
    }

    public class BannerView
    {
        /// <summary>
        /// The banner made last and not destroyed.
        /// </summary>
        public static BannerView live;

        public AdRequest request;

#pragma warning disable 67
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore 67

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            live = this;
        }

        public void LoadAd(AdRequest request)
        {
            this.request = request;
            Console.WriteLine("ad request " + string.Join(" ", request.extras.Select(pair => pair.Key + " " + pair.Value)));
        }

        /// <summary>
        /// Nothing is shown.
        /// </summary>
        public void Hide()
        {
        }

        public void Destroy()
        {
            if (live == this)
            {
                live = null;
            }
        }
    }
}
