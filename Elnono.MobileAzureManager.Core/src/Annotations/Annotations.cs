using System;
using Elnono.AppFactory.Framework.Core.Annotations;

#pragma warning disable 1591

namespace Elnono.MobileAzureManager.Core.Annotations
{
  /// <summary>
  /// Indicates that the marked parameter is an MVC area
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcAreaAttribute : Attribute
  {
    /// <summary>
    /// Marker with no behaviour of its own; only tools reading the metadata give it meaning. This
    /// form leaves AnonymousProperty null.
    /// </summary>
    public AspMvcAreaAttribute()
    {}

    /// <summary>
    /// The value is stored as given; nothing checks it for null or empty.
    /// </summary>
    public AspMvcAreaAttribute(string anonymousProperty)
    {
      AnonymousProperty = anonymousProperty;
    }

    /// <summary>
    /// Private setter: only the constructors assign it, so the value is fixed once the attribute is
    /// built.
    /// </summary>
    public string AnonymousProperty { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked parameter is a path to a controller
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
  public sealed class AspMvcControllerAttribute : Attribute
  {
    /// <summary>
    /// Same pattern as AspMvcAreaAttribute, but usage also allows methods.
    /// </summary>
    public AspMvcControllerAttribute()
    {}

    public AspMvcControllerAttribute(string anonymousProperty)
    {
      AnonymousProperty = anonymousProperty;
    }

    /// <summary>
    /// Null when the parameterless constructor was used.
    /// </summary>
    public string AnonymousProperty { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked parameter is an MVC master page
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcMasterAttribute : Attribute
  {
    public AspMvcMasterAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter is an MVC model type
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcModelTypeAttribute : Attribute
  {
    public AspMvcModelTypeAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter must be a path to partial view for controller
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
  public sealed class AspMvcPartialViewAttribute : Attribute
  {
    public AspMvcPartialViewAttribute()
    {}
  }

  /// <summary>
  /// Suppresses view errors within the marked class or method
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class AspMvcSupressViewErrorAttribute : Attribute
  {
    public AspMvcSupressViewErrorAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter is an MVC display template
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcDisplayTemplateAttribute : Attribute
  {
    public AspMvcDisplayTemplateAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter is an MVC editor template
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcEditorTemplateAttribute : Attribute
  {
    public AspMvcEditorTemplateAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter is an MVC template
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcTemplateAttribute : Attribute
  {
    public AspMvcTemplateAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter must be a path to a view
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
  public sealed class AspMvcViewAttribute : Attribute
  {
    public AspMvcViewAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter or property is an MVC action selector
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
  public sealed class AspMvcActionSelectorAttribute : Attribute
  {
    public AspMvcActionSelectorAttribute()
    {}
  }

  /// <summary>
  /// Indicates that marked property specify name 
  /// of a layout section (@RenderSection.* Razor helper)
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
  public sealed class RazorSectionAttribute : Attribute
  {
    /// <summary>
    /// Usage allows parameters and methods only; placing it on a property does not compile.
    /// </summary>
    public RazorSectionAttribute()
    {}
  }

  /// <summary>
  /// Indicates how the marked method accesses a collection.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class CollectionAccessAttribute : Attribute
  {
    /// <summary>
    /// There is no parameterless form, so every use must name an access type.
    /// </summary>
    public CollectionAccessAttribute(CollectionAccessType collectionAccessType)
    {
      CollectionAccessType = collectionAccessType;
    }

    public CollectionAccessType CollectionAccessType { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked method is an assertion method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class AssertionMethodAttribute : Attribute
  {
    public AssertionMethodAttribute()
    {}
  }

  /// <summary>
  /// Indicates the condition parameter of the assertion method.<br/>
  /// The method itself should be marked by _AssertionMethod_ attribute.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    /// <summary>
    /// There is no parameterless form; each use states its condition type, which only this
    /// constructor sets.
    /// </summary>
    public AssertionConditionAttribute(AssertionConditionType conditionType)
    {
      ConditionType = conditionType;
    }

    public AssertionConditionType ConditionType { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked method terminates the program
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  [Obsolete("Use [ContractAnnotation('=> halt')] instead")]
  public sealed class TerminatesProgramAttribute : Attribute
  {
    /// <summary>
    /// Any use compiles with a warning from the Obsolete mark, whose message names the replacement.
    /// </summary>
    public TerminatesProgramAttribute()
    {}
  }

  /// <summary>
  /// LINQ method, such as Enumerable.Select. It tells us the following.<br/> 
  /// 1) Delegate parameters are invoked by this methods , but delegates execution is LINQ-deferred.<br/>
  /// 2) If method parameter has [InstantHandleAttribute], it will be executed immediately (not deferred).
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class LinqTunnelAttribute : Attribute
  {
    public LinqTunnelAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter should not be enumerated
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class NoEnumerationAttribute : Attribute
  {
    public NoEnumerationAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked parameter is a regular expression pattern
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RegexPatternAttribute : Attribute
  {
    public RegexPatternAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked class is an items control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class XamlItemsControlAttribute : Attribute
  {
    public XamlItemsControlAttribute()
    {}
  }

  /// <summary>
  /// Indicates that the marked property is the item binding of an items control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class XamlItemBindingOfItemsControlAttribute : Attribute
  {
    public XamlItemBindingOfItemsControlAttribute()
    {}
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Indicates that the child tag is a Control and specifies controlType. 
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : Attribute
  {
    /// <summary>
    /// AllowMultiple lets one class carry one of these per child tag. Neither argument is checked
    /// for null.
    /// </summary>
    public AspChildControlTypeAttribute(string tagName, Type controlType)
    {
      TagName = tagName;
      ControlType = controlType;
    }

    public string TagName { get; private set; }

    /// <summary>
    /// Type of the child control
    /// </summary>
    public Type ControlType { get; private set; }
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Marks a method or property as a data field.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldAttribute : Attribute
  {
    public AspDataFieldAttribute()
    {}
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Marks a method or property as a set of data fields.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldsAttribute : Attribute
  {
    public AspDataFieldsAttribute()
    {}
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Marks a property as a method property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : Attribute
  {
    public AspMethodPropertyAttribute()
    {}
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Names an attribute that the marked class requires.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute
  {
    /// <summary>
    /// NotNull states the expectation only; this constructor does not check and stores whatever it
    /// gets.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] string attribute)
    {
      Attribute = attribute;
    }

    /// <summary>
    /// Name of the required attribute
    /// </summary>
    public string Attribute { get; private set; }
  }

  /// <summary>
  /// Asp.Net MVC/WebPages only! Marks a property of type Type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute
  {
    /// <summary>
    /// Set only through the constructor; there is no default, so every use states it.
    /// </summary>
    public bool CreateConstructorReferences { get; private set; }

    public AspTypePropertyAttribute(bool createConstructorReferences)
    {
      CreateConstructorReferences = createConstructorReferences;
    }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Declares that a type is injected into the named field of a Razor view.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute
  {
    /// <summary>
    /// Assembly-level and repeatable, one instance per injected field. Both strings are stored as
    /// given.
    /// </summary>
    public RazorInjectionAttribute(string type, string fieldName)
    {
      Type = type;
      FieldName = fieldName;
    }

    public string Type { get; private set; }

    public string FieldName { get; private set; }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Marks a method as a common Razor helper.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute
  {
    public RazorHelperCommonAttribute()
    {}
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute
  {
    public RazorLayoutAttribute()
    {}
  }

  /// <summary>
  /// ASP.NET MVC attribute. If applied to a method, the MVC razor view engine treats the method as the method to write a literal in a sever code block.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute
  {
    public RazorWriteLiteralMethodAttribute()
    {}
  }

  /// <summary>
  /// ASP.NET MVC attribute. If applied to a method, the MVC razor view engine treats the method as the method to write a not-encoded html in a sever code block.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute
  {
    public RazorWriteMethodAttribute()
    {}
  }

  /// <summary>
  /// ASP.NET MVC attribute. If applied to a parameter, indicates the parameter is the text to be write by MVC razor view engine.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute
  {
    public RazorWriteMethodParameterAttribute()
    {}
  }

  /// <summary>
  /// Allows disabling lexical reordering for inner sections or statements
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public sealed class NoReorder : Attribute
  {
    /// <summary>
    /// The class name has no Attribute suffix, so it is written and looked up under this exact
    /// name. AttributeUsage.All lets it be placed on any target.
    /// </summary>
    public NoReorder()
    {}
  }
}
#pragma warning restore 1591
