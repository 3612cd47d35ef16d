using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Organization lookups. These members return nothing.
    /// </summary>
    public interface IServiceOrgManager
    {
        /// <summary>
        /// Gets all organizations.
        /// </summary>
        void GetAllOrganizations();

        /// <summary>
        /// Gets the organization details.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        void GetOrganizationDetails(int Id);

        /// <summary>
        /// Sets the organization details.
        /// </summary>
        /// <param name="organization">Organization.</param>
        void SetOrganizationDetails(Category organization);
    }
}
