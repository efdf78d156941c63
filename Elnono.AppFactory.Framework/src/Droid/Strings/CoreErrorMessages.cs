namespace Elnono.AppFactory.Framework.Droid.Strings
{
    // DroidResourcesProvider loads its texts by this class name: a ResourceManager over the resources named after it,
    // which are the framework core's CoreErrorMessages.resx embedded again under this name (see the .csproj).
    internal class CoreErrorMessages
    {
    }
}
