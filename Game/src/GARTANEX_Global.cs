using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// A persistent singleton that owns the ad and analytics sessions; a second instance replaces the
/// static reference but still runs its own init.
/// </summary>
public class GARTANEX_Global : MonoBehaviour {
	
	// I auto assign this when this object is created.
	public static GARTANEX_Global Instance { get; private set; }

	GoogleAnalyticsV4 googleAnalytics;

	public string interstialAdUnitID;
	public bool isTestMode;

	const string TestInterstitialADID = "ca-app-pub-3940256099942544/1033173712";

	bool admobInitialized;
	InterstitialAd interstitial;
	float nextShowInterstitialTime;

	public float minTimeBetweenInterstitials = 60f;

	void Awake() {
				
		if(Instance != null) {
			// Instance already exists - should not get here.
			Debug.Log("Warning - GARTANEX_Global initialized twice - this should not happen!");
		}
		
		// Set the static field to be this instance.
		Instance = this;
		
		// Prevent GameObject associated with singleton from being destroyed when new scenes load.
		DontDestroyOnLoad (gameObject);

		// The callback may fire after RequestInterstitial below, so the ad load does not wait for
		// admobInitialized.
		MobileAds.Initialize(initStatus =>
		{
			admobInitialized = true;
			Debug.Log("Admob initiialized:" + initStatus);
		});

		RequestInterstitial();

				
		try {
			googleAnalytics = gameObject.GetComponent<GoogleAnalyticsV4>();
			googleAnalytics.StartSession();	
		} catch (UnityException e) {
			Debug.LogError(e.Message + "\n" + e.StackTrace);
		}
		
	}

	void RequestInterstitial()
	{
		string adUnitId = isTestMode ? TestInterstitialADID:interstialAdUnitID ;

		Debug.Log("Requesting Interstitial");
		// Initialize an InterstitialAd; the one it replaces is released first.
		if (interstitial != null)
			interstitial.Destroy();
		interstitial = new InterstitialAd(adUnitId);
		// Each ad is single use, so closing it immediately requests the next one.
		interstitial.OnAdClosed += (a,b) => RequestInterstitial();

		// Create an ad request.
		AdRequest request = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID").Build();

		
		interstitial.LoadAd(request);
	}

	public static void TryShowInterstitial()
	{

		// Rate timer values 0 through 9 mean the rating prompt is near, so no ad is shown; -1 or
		// 10 and above allow ads.
		if (TwoPlayerFunSettings.GetRateTimer() < 10 && TwoPlayerFunSettings.GetRateTimer() > -1)
		{
			Debug.Log ("Don't show interstitial because its rating time!");
			return;
		}
		Debug.Log ("Considering showing interstitial!");
		Instance.ShowInterstitial_();
	}

	void ShowInterstitial_()
	{
		float time = Time.realtimeSinceStartup;

		if (interstitial == null) {
			Debug.Log ("Not yete requested an ad!");
			return;
		}

		// A shown ad starts the cooldown; when the ad is not loaded or not yet due, a fresh
		// request replaces the current one.
		if (time > nextShowInterstitialTime && interstitial.IsLoaded()) {
			Debug.Log("Showing Ad?!");
			interstitial.Show();
			
			nextShowInterstitialTime = time + minTimeBetweenInterstitials;
		
		}else{
			Debug.Log ("No showing ad because loaded:" + interstitial.IsLoaded() + " Not time:" + Mathf.RoundToInt(time-nextShowInterstitialTime));
			// Request a new ad
			RequestInterstitial();
		}
	}
	
	//you'll need to call TrackPageView every time the player switches screen or menu. This sends what is called a screenview hit to Google Analytics. If you call StartSession at the beginning of your game, you don't need to call StopSession until the player quits the game. This sessionization will allow us to calculate session and retention information.
	public static void TrackEvent (string category, string action, string label, int value ){
		
		print("TrackEvent " + category+","+action+","+label+","+value);
		try {
			Instance.googleAnalytics.LogEvent(new EventHitBuilder()
			                                  .SetEventCategory(category)                                
			                                  .SetEventAction(action) 
			                                  .SetEventLabel(label)
			                                  .SetEventValue(value)
			                                  );
		} catch (UnityException e) {
			Debug.LogError(e.Message + "\n" + e.StackTrace);
		}
	}

	public static void TrackPageView (string screenname){

		try {
			print("trackpage "+screenname);
			Instance.googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName(screenname));
		} catch (UnityException e) {
			Debug.LogError(e.Message + "\n" + e.StackTrace);
		}
	}

	void Start () {
		Debug.Log("Starting Application");
		}
		
		// OnApplicationQuit is not called on iOS, so OnDestroy should be used instead if you need to support this platform.
	void OnDestroy () {
		googleAnalytics.StopSession();
		Debug.Log ("Stopping Application");
		}
		
		// Update is called once per frame
	void Update () {
		}
}
