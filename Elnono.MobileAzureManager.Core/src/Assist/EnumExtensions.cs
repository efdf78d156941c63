using System;
using Elnono.MobileAzureManager.Core.Resources;

namespace Elnono.MobileAzureManager.Core.Assist
{
    public static class EnumExtensions
    {
        // The resources hold one text per enum member under the key "Enum_<Type>_<Member>".
        public static string GetLocalizedText(this Enum value)
        {
            return CoreStrings.ResourceManager.GetString("Enum_" + value.GetType().Name + "_" + value, CoreStrings.Culture);
        }
    }
}
