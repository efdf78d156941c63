/*
 * Lists reasons authentication can fail, plus alias names that reuse those values.
 */
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public enum AuthenticationFailure
    {
        /// <summary>
        /// First member, so value 0, the default of an unset AuthenticationFailure.
        /// </summary>
        Unknown,
        MissingProxyCredentials,

        MissingCredentials,

        InsufficientRights,

        ForbiddenRequest,
        NotAuthenticated,
        InvalidUsername,
        NoCertificateFound,
        // Other names the callers use for the members above.
        ProxyAuthenticationRequired = MissingProxyCredentials,
        Forbidden = ForbiddenRequest,
        NotAuthorized = InsufficientRights,
        /// <summary>
        /// WrongCredentials and InvalidCredentials equal NotAuthenticated, so comparisons cannot
        /// tell the three apart.
        /// </summary>
        WrongCredentials = NotAuthenticated,
        InvalidCredentials = NotAuthenticated
    }
}
