/*
 * Lazily created singleton that sends page views and events to the static GARTANEX_Global helper,
 * opens links through Application.OpenURL, and forwards banner, update-page and in-app purchase
 * requests to an AndroidJavaObject bridge. Every bridge call first checks GetJava() for null.
 * Without a bridge, these calls do nothing and queries return null or false.
 */
using UnityEngine;

public class ASGlobal
{
	private const bool AllowJavaCalls = false; // set to false to allow to run in the editor..
	private static ASGlobal instance;
	private AndroidJavaObject java;

	private ASGlobal()
	{
	}

	/// <summary>
	/// Created on first access, and later reads return that same object.
	/// </summary>
	public static ASGlobal Instance
	{
		get
		{
			if (instance == null)
				instance = new ASGlobal();
			return instance;
		}
	}

	public AndroidJavaObject GetJava()
	{
		return java;
	}

    public void TrackPageView(string pagename)
    {
        GARTANEX_Global.TrackPageView(pagename);
        // The static tracker always gets the page view, while the bridge gets it only when
        // present.
        if (GetJava() != null) {
            GetJava().Call("trackPageViewUnity", pagename);
        }
    }

    public void ShowBanners()
    {
        // Full-version owners never get banners, but HideBanners skips this check so banners can
        // always be removed.
        if (GetJava() != null && !IsFullVersion()) {
            GetJava().Call("showBannersUnity");
        }
    }

    public void HideBanners()
    {
        if (GetJava() != null) {
            GetJava().Call("hideBannersUnity");
        }
    }

    public void TrackEvent(string category, string action, string label, int value)
    {
        GARTANEX_Global.TrackEvent(category, action, label, value);
    }    

	public void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}

    public void OpenFeedbackMail()
    {
		Application.OpenURL("mailto:feedback@games.example?subject=Action for 2-4 Players Feedback");
    }

	public void OpenGooglePlaySite()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.partygame");
	}


	public void OpenUpdatePage()
	{
		if (GetJava() != null) {
			GetJava().Call("openUpdateSiteUnity");
		}
    }

	private const float MinTimeBetweenInterstitials = 40f;
	private static float LastInterstitialTime;

    public bool IsFullVersion()
    {
		return TwoPlayerFunSettings.GetFullVersion();
    }

    /// <summary>
    /// Null means no bridge, so callers must cope with a missing price.
    /// </summary>
    public string GetPrice(string sku)
    {
		string sResult = null;

		if (GetJava() != null) {
			sResult = GetJava().Call<string>("getPriceUnity", sku);
		}

        return sResult;
    }

    public bool GetIsPurchased(string sku)
    {
		// Short-circuiting makes a missing bridge read as not purchased instead of failing on the
		// call.
		return GetJava() != null && GetJava().Call<bool>("getIsPurchasedUnity", sku);
    }

    public void StartPurchase(string sku) 
    {
		if (GetJava() != null) {
			GetJava().Call("purchaseItemUnity", sku);
		}
    }

    public void RestorePurchases()
    {
		if (GetJava() != null) {
			GetJava().Call("restorePurchasesUnity");
        }
    }

    /// <summary>
    /// Returns whatever the bridge gives unchanged, or null when there is no bridge.
    /// </summary>
    public string PopNextCanceledItem()
    {
		if (GetJava() != null) {
			return GetJava().Call<string>("popNextCanceledItemUnity");
		}

		return null;
    }

    public string PopNextPurchasedItem()
    {
		if (GetJava() != null) {
			return GetJava().Call<string>("popNextPurchasedItemUnity");            
		}

		return null;
    }
}
