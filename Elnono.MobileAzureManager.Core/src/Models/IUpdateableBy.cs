namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Iteratable interface describing possibilites to updated the current with data from a given source.
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    public interface IUpdateableBy<in TSource> : IUpdateable
    {
        /// <summary>
        /// Updates this instance with data from the specified source.
        /// </summary>
        /// <param name="dto">The source.</param>
        void Update(TSource dto);
    }
}
