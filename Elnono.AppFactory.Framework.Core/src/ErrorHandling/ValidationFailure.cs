/*
 * Lists reasons a value fails validation, with Unknown as the zero default.
 */
namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public enum ValidationFailure
    {
        Unknown,
        IsRequired,
        TooLong,
        TooShort
    }
}
