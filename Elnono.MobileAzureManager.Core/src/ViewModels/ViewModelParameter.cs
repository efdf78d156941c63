namespace Elnono.MobileAzureManager.Core.ViewModels
{
    // A single navigation value; the shown view model reads it from its bundle as "groupKey".
    public class ViewModelParameter<T>
    {
        public ViewModelParameter(T value)
        {
            groupKey = value;
        }

        public T groupKey { get; private set; }
    }
}
