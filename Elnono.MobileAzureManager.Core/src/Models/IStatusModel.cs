namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Defines common behaviors of models with a <see cref="ModelStatus"/>.
    /// </summary>
    public interface IStatusModel
    {
        /// <summary>
        /// Gets the string representation of the status.
        /// </summary>
        string ModelStatusText { get; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        ModelStatus ModelStatus { get; }
    }
}
