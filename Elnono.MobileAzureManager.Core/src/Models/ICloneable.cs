namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Supports cloning, which creates a new instance of a class with the same value as an existing instance.
    /// </summary>
    /// <typeparam name="T">Class implementing this interface.</typeparam>
    public interface ICloneable<out T>
    {
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        T Clone();
    }
}
