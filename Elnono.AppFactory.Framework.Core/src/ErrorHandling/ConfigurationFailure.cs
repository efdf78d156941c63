using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Unknown is 0, so a default value reads as Unknown.
    /// </summary>
    public enum ConfigurationFailure
    {
        Unknown,
        InvalidServiceUrl,
        InvalidProxy,
        CredentialsNotValid,
        DefaultCredentialsNotValid,
        MissingParameter,
        MissingSslCertificate,
        NotFound,
        // Another name the callers use for the member above.
        ServiceNotFound = NotFound
    }
}
