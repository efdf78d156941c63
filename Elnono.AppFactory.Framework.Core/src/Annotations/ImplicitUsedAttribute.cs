using System;

namespace Elnono.AppFactory.Framework.Core.Annotations
{
    /// <summary>
    /// Marks an attribute whose targets are considered used implicitly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines 1 | 2 | 4 = 7; InstantiatedNoFixedConstructorSignature (8) is left out.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used implicitly when marked with an attribute.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is Itself alone, value 1.
        /// </summary>
        Default                         = Itself,
        /// <summary>Entity marked with attribute is considered used</summary>
        Itself                          = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members                         = 2,
        /// <summary>
        /// WithMembers is 1 | 2 = 3; keep new flags powers of two so combinations stay distinct.
        /// </summary>
        WithMembers = Itself | Members,
    }
}
