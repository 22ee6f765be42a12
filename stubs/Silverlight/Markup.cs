// Stand-in for the Silverlight runtime (System.Windows.Markup): XamlReader.Load hands on to Mono's System.Xaml.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xaml;
using System.Xml.Linq;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls.Primitives")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Media")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Media.Animation")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Media.Imaging")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Shapes")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Input")]

namespace System.Windows.Markup
{
  public static class XamlReader
  {
    public static object Load(string xaml)
    {
      // Mono's parser drops prefixed attached members: move them into no namespace
      var doc = XDocument.Parse(xaml, LoadOptions.PreserveWhitespace);
      foreach (var element in doc.Descendants())
      {
        foreach (var attribute in element.Attributes().ToList())
        {
          if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != XNamespace.None
            && attribute.Name.Namespace != "http://schemas.microsoft.com/winfx/2006/xaml" && attribute.Name.LocalName.Contains("."))
          {
            attribute.Remove();
            element.SetAttributeValue(attribute.Name.LocalName, attribute.Value);
          }
        }
      }
      var self = typeof(XamlReader).Assembly;
      var assemblies = AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => a == self || a.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)).ToList();
      var context = new SchemaContext(assemblies);
      var scope = new NameScope();
      // Silverlight reads XAML in en-US whatever the machine's culture; Mono's writer converts values in the current one
      var culture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      try
      {
        using (var reader = new XamlXmlReader(new StringReader(doc.ToString(SaveOptions.DisableFormatting)), context))
        {
          var writer = new XamlObjectWriter(context, new XamlObjectWriterSettings { ExternalNameScope = scope, RegisterNamesOnExternalNamescope = true });
          XamlServices.Transform(reader, writer);
          return writer.Result;
        }
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    // Resolves clr-namespace types itself, and a name its namespace lacks to the public type of that name
    sealed class SchemaContext : XamlSchemaContext
    {
      readonly IList<Assembly> _assemblies;

      public SchemaContext(IList<Assembly> assemblies) : base(assemblies)
      {
        _assemblies = assemblies;
      }

      protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
      {
        var type = base.GetXamlType(xamlNamespace, name, typeArguments);
        if (type != null || (typeArguments != null && typeArguments.Length > 0))
        {
          return type;
        }
        Type clrType = null;
        if (xamlNamespace.StartsWith("clr-namespace:"))
        {
          var parts = xamlNamespace.Substring("clr-namespace:".Length).Split(';');
          var assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : null;
          clrType = assembly != null ? assembly.GetType(parts[0] + "." + name) : null;
        }
        if (clrType == null)
        {
          // A type name the namespace does not define falls back to the first exported type with
          // that simple name in any of the gathered assemblies, whatever its namespace.
          // Silverlight instead rejects markup naming an unknown type with a XamlParseException.
          clrType = _assemblies.SelectMany(a => a.GetExportedTypes()).FirstOrDefault(t => t.Name == name);
        }
        return clrType != null ? GetXamlType(clrType) : null;
      }
    }

    // Names given by x:Name: each named element gets its Name
    sealed class NameScope : INameScope
    {
      readonly Dictionary<string, object> _names = new Dictionary<string, object>();

      public object FindName(string name)
      {
        object value;
        _names.TryGetValue(name, out value);
        return value;
      }

      public void RegisterName(string name, object scopedElement)
      {
        _names[name] = scopedElement;
        var element = scopedElement as FrameworkElement;
        if (element != null)
        {
          element.Name = name;
        }
      }

      public void UnregisterName(string name)
      {
        _names.Remove(name);
      }
    }
  }
}
