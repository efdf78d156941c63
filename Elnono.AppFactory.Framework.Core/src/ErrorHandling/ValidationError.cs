namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Describes an validation error for single field
    /// </summary>
    public class ValidationError
    {
        /// <summary>
        /// Pairs one field name with one failure reason.
        /// </summary>
        public string Field { get; set; }
        public ValidationFailure Failure { get; set; }
    }
}
