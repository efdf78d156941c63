/*
 * Exposes an underlying certificate object, untyped, through Original.
 */
namespace Elnono.AppFactory.Framework.Core.Security
{
    public interface ICertificate
    {
        object Original { get; }
    }
}
