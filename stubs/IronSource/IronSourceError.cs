// Stand-in for the ironSource ads SDK's IronSourceError: code and description of a failed show.
public class IronSourceError
{
    private readonly int m_code;
    private readonly string m_description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        m_code = errorCode;
        m_description = errorDescription;
    }

    public override string ToString() { return m_code + " : " + m_description; }
}
