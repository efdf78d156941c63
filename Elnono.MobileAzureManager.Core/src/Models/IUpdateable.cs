namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Iteratable interface defining core update properties.
    /// </summary>
    public interface IUpdateable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is updating.
        /// </summary>
        /// <value><c>true</c> if this instance is updating; otherwise, <c>false</c>.</value>
        bool IsUpdating { get; set; }
        
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        string UniqueId { get; }
    }
}
