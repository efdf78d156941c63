using System.Runtime.CompilerServices;

namespace Elnono.AppFactory.Framework.Core
{
    /// <summary>
    /// <para id="cross-cutting"><see cref="NamespaceDoc"/> gives an overview of technical infrastructure classes.</para>
    /// </summary>
    class NamespaceDoc
    {
    }
}
