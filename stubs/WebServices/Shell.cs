namespace WebServices
{
    /// <summary>Registered number, update version, connectivity probe.</summary>
    public partial class Service
    {
    }
}
