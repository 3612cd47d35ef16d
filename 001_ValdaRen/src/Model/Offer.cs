namespace ValdaRen.Model
{
    /// <summary>
    /// An offer of an organisation.
    /// </summary>
    public class Offer
    {
    }
}
