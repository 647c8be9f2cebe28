namespace Xmpp
{
    /// <summary>
    /// The stream features the server offered: its SASL mechanisms and compression methods.
    /// Everything, Parse included, comes from IExStreamFeatures.
    /// </summary>
    public class ExStreamFeatures : IExStreamFeatures
    {
    }
}
