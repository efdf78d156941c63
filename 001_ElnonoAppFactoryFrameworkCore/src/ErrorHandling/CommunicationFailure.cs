using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Unknown is 0 and is the default value; new members belong at the end to keep stored numbers
    /// stable.
    /// </summary>
    public enum CommunicationFailure
    {
        Unknown,
        ServiceNotAvailable,
        UnexpectedAnswerFromService,
        NoConnectionAvailable,
        Conflict,
        Timeout,
        NetworkIssue
    }
}
