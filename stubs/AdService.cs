// Stand-in for the ad service behind GameManager.ShowInterstitial: it shows no ad and only counts
// how often one was asked for.
public static class AdService {
	public static int interstitialRequests;

	public static void ShowInterstitial() { interstitialRequests++; }
}
