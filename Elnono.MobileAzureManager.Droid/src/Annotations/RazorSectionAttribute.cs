#region R# generated code

using System;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace Elnono.MobileAzureManager.Droid.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that a parameter or a method is a Razor section.
    /// Use this attribute for custom wrappers similar to
    /// <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
    /// </summary>
    /// <example><code>
    /// public static MvcHtmlString MyPrefixForSection(this HtmlHelper helper, [RazorSection] Func&lt;dynamic, HelperResult&gt; template)
    /// {
    ///   return helper.Raw('&lt;div class="customPrefix"&gt;' + (template(null) ?? "default content") + "&lt;/div&gt;");
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute { }
}

#endregion
