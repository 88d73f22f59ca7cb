// Stand-in for the ironSource ads SDK's IronSourceConfig: logs the client-side-callbacks switch the game sets.
public class IronSourceConfig
{
    private static readonly IronSourceConfig s_instance = new IronSourceConfig();

    public static IronSourceConfig Instance { get { return s_instance; } }

    private IronSourceConfig() { }

    public void setClientSideCallbacks(bool status)
    {
        UnityEngine.Debug.Log("[IronSource] client-side callbacks " + (status ? "on" : "off"));
    }
}
