// Stand-in for the ironSource ads SDK's IronSourceAdUnits: names of the ad units passed to IronSource.Agent.init.
public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string OFFERWALL = "offerwall";
    public const string BANNER = "banner";
}
