// Stand-in for the ironSource ads SDK's IronSourceBannerPosition: where the banner sits on screen.
public enum IronSourceBannerPosition
{
    BOTTOM
}
