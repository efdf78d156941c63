/*
 * Empty internal class with no members and no behavior at all.
 */
namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    internal class NamespaceDoc
    {
    }
}
