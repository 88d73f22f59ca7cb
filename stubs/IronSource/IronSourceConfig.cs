// Stand-in for the ironSource ads SDK's IronSourceConfig: holds the client-side-callbacks switch the game sets.
public class IronSourceConfig
{
    private static readonly IronSourceConfig s_instance = new IronSourceConfig();

    public static IronSourceConfig Instance { get { return s_instance; } }

    /// <summary>What setClientSideCallbacks last set (the agent reports it when validating).</summary>
    public bool ClientSideCallbacks { get; private set; }

    private IronSourceConfig() { }

    public void setClientSideCallbacks(bool status)
    {
        ClientSideCallbacks = status;
        UnityEngine.Debug.Log("[IronSource] client-side callbacks " + (status ? "on" : "off"));
    }
}
