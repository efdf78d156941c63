/*
 * Pairs a display title with an arbitrary sort key object, which can be set through either
 * constructor or the properties.
 */
namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class SortSelectionEntry
    {
        public string Title { get; set; }

        public object SortObject { get; set; }

        public SortSelectionEntry()
        {
        }

        public SortSelectionEntry(string title, object sortObject)
        {
            this.Title = title;
            this.SortObject = sortObject;
        }
    }
}
