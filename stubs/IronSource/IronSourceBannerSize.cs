// Stand-in for the ironSource ads SDK's IronSourceBannerSize: the banner size the game asks for.
public class IronSourceBannerSize
{
    /// <summary>The standard 320x50 phone banner.</summary>
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER", 320, 50);

    public string Description { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }

    private IronSourceBannerSize(string description, int width, int height)
    {
        Description = description;
        Width = width;
        Height = height;
    }

    public override string ToString() { return Description + " " + Width + "x" + Height; }
}
