// Stand-in for the ironSource ads SDK's IronSourceBannerSize: the banner size the game asks for.
public class IronSourceBannerSize
{
    /// <summary>The standard 320x50 phone banner.</summary>
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER", 320, 50);

    private readonly string m_description;
    private readonly int m_width;
    private readonly int m_height;

    private IronSourceBannerSize(string description, int width, int height)
    {
        m_description = description;
        m_width = width;
        m_height = height;
    }

    public override string ToString() { return m_description + " " + m_width + "x" + m_height; }
}
