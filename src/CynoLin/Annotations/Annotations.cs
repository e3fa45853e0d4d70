// ReSharper disable InheritdocConsiderUsage
#pragma warning disable 1591

namespace CynoLin.Annotations
{
  /// <summary>
  /// Indicates that the value of the marked element can never be null.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter | System.AttributeTargets.Property |
    System.AttributeTargets.Delegate | System.AttributeTargets.Field | System.AttributeTargets.Event)]
  public sealed class NotNullAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that marked parameter or method parameter should be highlighted when value is not registered
  ///   in <see cref="T:System.Text.RegularExpressions.Regex"/>.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Parameter)]
  public sealed class RegexPatternAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that IEnumerable, passed as parameter, is not enumerated.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Parameter)]
  public sealed class NoEnumerationAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that controller property will contain items of corresponding type.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class)]
  public sealed class XamlItemsControlAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that property will contain ItemsSource for items control.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class XamlItemBindingOfItemsControlAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that visual element has specified child visual element for specified tag.
  /// NOTE: multiple attributes can be applied if there are different mappings.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : System.Attribute {
    public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] System.Type controlType)
    {
      TagName = tagName;
      ControlType = controlType;
    }

    [NotNull]
    public string TagName { get; private set;  }

    [NotNull]
    public System.Type ControlType { get; private set; }
  }

  /// <summary>
  /// ASP-specific method usage or declaration, name is a literal value.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
  public sealed class AspDataFieldAttribute : System.Attribute { }

  /// <summary>
  /// ASP-specific method usage or declaration, names are literal values.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
  public sealed class AspDataFieldsAttribute : System.Attribute { }

  /// <summary>
  /// ASP-specific method is a HtmlHelper extension. From this HtmlHelper will be extracted object properties as accessible names.
  ///  Indicates that property is ModelType dependent, therefore it has no data flow until concrete model type is specified. Recommended way of annotation
  ///  is to derive a nonmeta attribute from MetaModelTypePropertyAttribute, or custom method, to return a value from given Model instance.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : System.Attribute { }

  /// <summary>
  /// Visual element requres custom required attribute to exist.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : System.Attribute {
    public AspRequiredAttributeAttribute([NotNull] string attribute)
    {
      Attribute = attribute;
    }

    [NotNull]
    public string Attribute { get; private set; }
  }

  /// <summary>
  /// Indicates that ASP property accepts a Type name of the model.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : System.Attribute
  {
    public bool CreateConstructorReferences { get; private set; }

    public AspTypePropertyAttribute(bool createConstructorReferences)
    {
      CreateConstructorReferences = createConstructorReferences;
    }
  }

  /// <summary>
  /// Import directive for the RazorGenerator templating engine.
  /// <br/>Allows the compiler to recognize the @import directives contained in a Razor markup.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : System.Attribute
  {
    public RazorImportNamespaceAttribute([NotNull] string name)
    {
      Name = name;
    }

    [NotNull]
    public string Name { get; private set; }
  }

  /// <summary>
  /// Injection directive for the RazorGenerator templating engine.
  /// <br/>Allows the compiler to recognize the @inject directives contained in a Razor markup.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : System.Attribute
  {
    public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
    {
      Type = type;
      FieldName = fieldName;
    }

    [NotNull]
    public string Type { get; private set; }

    [NotNull]
    public string FieldName { get; private set; }
  }

  /// <summary>
  /// Directive directive for the RazorGenerator templating engine.
  /// <br/>Allows the compiler to recognize additional the @directive directives.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : System.Attribute
  {
    public RazorDirectiveAttribute([NotNull] string directive)
    {
      Directive = directive;
    }

    [NotNull]
    public string Directive { get; private set; }
  }

  /// <summary>
  /// Specifies that the method is Html Helper method to be used within a razor markup.
  ///  <br/>Allows the compiler to recognize the method as an HtmlHelper within a razor markup
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Specifies that the property contains the value of the Layout.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Specifies that the method is a method where content/markup will be written, MUST follow the signature
  /// <br/> @RenderSection("&lt;section name&gt;")
  /// <br/> @RenderBody(object parameters)
  /// <br/>If applied to an indexer, specifies that a section is being rendered.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Specifies that the method is a method where HtmlEncoded content/markup will be written
  /// MUST follow the signature Write(Html.Raw("&lt;section name&gt;").ToString())
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Specifies that an argument passed to a razor write method should be formatted as markup
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Intruction for Rider to avoid reordering of a type.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.All)]
  public sealed class NoReorder : System.Attribute
  {
  }
}
#pragma warning restore 1591
