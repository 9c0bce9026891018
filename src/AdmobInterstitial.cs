/*
 * Shows a full-screen interstitial ad at most once every 90 seconds of real time, unless
 * GameManager reports no-ads. When an ad is already loaded, Show displays it. Otherwise Show calls
 * Load, which destroys the old ad object and requests a new one, so the first eligible call only
 * starts loading and a later call shows the ad.
 */
using GoogleMobileAds.Api;
using UnityEngine;

public class AdmobInterstitial : MonoBehaviour {
    private static string adUnitId = "ca-app-pub-0000000000000000/0000000000";

    public static AdmobInterstitial Instance { get; private set; }

    private InterstitialAd interstitial;

    private float lastAdTime;
    private readonly float timePerAd = 90.0f;
    private readonly float adOffset = 45.0f; 

    private void Awake()
    {

        // Makes sure theres only one instance of this object in the app at any given time
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
            // Starting at -45 makes the first ad eligible 45 seconds after launch: at now = 46, 46
            // - (-45) = 91, which exceeds 90.
            lastAdTime = -adOffset;
        }
        else if(Instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    public void Show() {
        float now = Time.realtimeSinceStartup;

        bool hasReadyTimer = (now - lastAdTime) > timePerAd;

        if (!GameManager.Instance.GetNoAds() && hasReadyTimer) {
                if (interstitial != null && interstitial.IsLoaded()) {
                interstitial.Show();
                // The timer resets only when an ad is actually shown, not when a load is
                // requested.
                lastAdTime = now;
            } else {
                Load();
            }
        }
    }

    private void Load() {
        if (!GameManager.Instance.GetNoAds() && !string.IsNullOrEmpty(adUnitId)) {
            // Destroy last interstitial
            if (this.interstitial != null) {
                this.interstitial.Destroy();
            }

            // create new interstitial
            this.interstitial = new InterstitialAd(adUnitId);
            interstitial.OnAdFailedToLoad += OnFailedLoad;
            interstitial.OnAdLoaded += OnLoaded;
            AdRequest request = new AdRequest.Builder().Build();

            // Load the interstitial with the request.
            interstitial.LoadAd(request);
        }
    }

    public void OnFailedLoad(object sender, System.EventArgs args) {
        
    }

    public void OnLoaded(object sender, System.EventArgs args) {
        
    }
}
