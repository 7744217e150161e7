// Stand-in for the Google Mobile Ads Unity plug-in (not the real plug-in): logs each call, never loads an ad.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class InitializationStatus
	{
	}

	public static class MobileAds
	{
		public static void Initialize(Action<InitializationStatus> initCompleteAction)
		{
			Debug.Log("[Ads] Initialize");
			// The callback runs at once inside Initialize; the real plug-in calls it only after
			// the SDK has started.
			initCompleteAction(new InitializationStatus());
		}
	}

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId)
			{
				Debug.Log("[Ads] AddTestDevice " + deviceId);
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class InterstitialAd
	{
		readonly string adUnitId;

		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId)
		{
			this.adUnitId = adUnitId;
			Debug.Log("[Ads] InterstitialAd " + adUnitId);
		}

		public void LoadAd(AdRequest request)
		{
			Debug.Log("[Ads] LoadAd " + adUnitId + " (no ad is served)");
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
			Debug.Log("[Ads] Show " + adUnitId + " (nothing loaded)");
		}

		public void Destroy()
		{
			Debug.Log("[Ads] Destroy " + adUnitId);
		}
	}
}
