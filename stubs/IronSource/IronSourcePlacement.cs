// Stand-in for the ironSource ads SDK's IronSourcePlacement: the placement and reward a rewarded video grants.
public class IronSourcePlacement
{
    private readonly string m_placementName;
    private readonly string m_rewardName;
    private readonly int m_rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        m_placementName = placementName;
        m_rewardName = rewardName;
        m_rewardAmount = rewardAmount;
    }

    public override string ToString()
    {
        return m_placementName + " : " + m_rewardName + " : " + m_rewardAmount;
    }
}
