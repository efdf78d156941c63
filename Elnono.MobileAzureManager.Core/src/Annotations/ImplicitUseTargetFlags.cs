using System;

// ReSharper disable once CheckNamespace
namespace Elnono.MobileAzureManager.Core.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default has the same value as Itself (1), so the two can't be told apart at runtime.
        /// </summary>
        Default = Itself,
        /// <summary>Target entity should be marked itself (default)</summary>
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members are considered used</summary>
        WithMembers = Itself | Members
    }

}
