using System.Security;
using System.ServiceModel.Description;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    // ***********************************************************************
    /// <summary>
    /// Class ICertificateValidator.
    /// </summary>
    public interface ICertificateValidator
    {
        // ***********************************************************************
        /// <summary>
        /// Gets the cert DNS name.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetCertDnsName();

        // ***********************************************************************
        /// <summary>
        /// Gets the cert serial number.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetCertSerialNumber();

        // ***********************************************************************
        /// <summary>
        /// Validates the specified add to store.
        /// </summary>
        /// <param name="addToStore">if set to <c>true</c> [add to store].</param>
        /// <returns><c>true</c> if validates, <c>false</c> otherwise.</returns>
        bool Validate(bool addToStore);

        // ***********************************************************************
        /// <summary>
        /// Initializes the client credentials.
        /// </summary>
        /// <param name="clientCredentials">The client credentials.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        void InitClientCredentials(ClientCredentials clientCredentials, string userName, SecureString password);
    }
} 
