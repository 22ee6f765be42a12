/*
 * Helpers for reading optional XML child elements and attributes, plus one helper that builds a
 * clr-namespace XAML prefix mapping. The ref overloads leave the caller's variable untouched when
 * the node is missing, and the value overloads return the given default. Numbers in child elements
 * are parsed with the invariant culture, while attribute integers use the current culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;
using System.Xml.Linq;

namespace WelteRio.Shared
{
  public static class XmlExtensions
  {
    public static void SafeReadValue(this XElement element, XName childName, ref string result)
    {
      var child = element.Element(childName);
      if (child != null)
      {
        result = child.Value;
      }
    }

    /// <summary>
    /// A child that exists but holds a malformed number still throws FormatException; only a
    /// missing child falls back.
    /// </summary>
    public static void SafeReadValue(this XElement element, XName childName, ref double result)
    {
      var child = element.Element(childName);
      if (child != null)
      {
        result = Double.Parse(child.Value, CultureInfo.InvariantCulture);
      }
    }

    public static string SafeReadValue(this XElement element, XName childName, string defaultValue)
    {
      var child = element.Element(childName);
      if (child != null)
      {
        return child.Value;
      }
      return defaultValue;
    }

    public static double SafeReadValue(this XElement element, XName childName, double defaultValue)
    {
      var child = element.Element(childName);
      if (child != null)
      {
        return Double.Parse(child.Value, CultureInfo.InvariantCulture);
      }
      return defaultValue;
    }

    /// <summary>
    /// A missing attribute makes element.Attribute return null, and the NullReferenceException that
    /// follows selects the default. A malformed number still throws.
    /// </summary>
    public static int SafeIntAttributeValue(this XElement element, XName attributeName, int defaultValue)
    {
      try
      {
        return Int32.Parse(element.Attribute(attributeName).Value);
      }
      catch (NullReferenceException)
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// When the attribute is missing, result keeps its incoming value.
    /// </summary>
    public static void SafeReadAttributeValue(this XElement element, XName attributeName, ref int result)
    {
      try
      {
        result = Int32.Parse(element.Attribute(attributeName).Value);
      }
      catch (NullReferenceException)
      {
        return;
      }
    }

    /// <summary>
    /// For example, an element x with a="5" and name "a" gives "5"; without that attribute it gives
    /// defaultValue.
    /// </summary>
    public static string SafeAttributeValue(this XElement element, XName attributeName, string defaultValue)
    {
      try
      {
        return element.Attribute(attributeName).Value;
      }
      catch (NullReferenceException)
      {
        return defaultValue;
      }
    }

    #region Support for simple XAML deserialization

    // Returns an XmlnsPrefixAttribute that maps the prefix declared for the given CLR namespace to that namespace in the given assembly
    public static XmlnsPrefixAttribute BuildXamlNamespace(string clrNamespace, string assemblyName)
    {
      // First finds the XML namespace that the executing assembly maps to clrNamespace, then the
      // prefix declared for that XML namespace. If either search fails, it returns null.
      string xmlNamespace = null;
      foreach (XmlnsDefinitionAttribute def in Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(XmlnsDefinitionAttribute), true))
      {
        if (clrNamespace == def.ClrNamespace)
        {
          xmlNamespace = def.XmlNamespace;
          break;
        }
      }
      if (String.IsNullOrEmpty(xmlNamespace))
      {
        return null;
      }

      foreach (XmlnsPrefixAttribute pre in Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(XmlnsPrefixAttribute), true))
      {
        if (pre.XmlNamespace == xmlNamespace)
        {
          // The prefix is paired with a clr-namespace string built from the arguments, not with
          // the XML namespace that was found.
          var constructedNamespace = String.Format("clr-namespace:{0};assembly={1}", clrNamespace, assemblyName);
          return new XmlnsPrefixAttribute(constructedNamespace, pre.Prefix);
        }
      }

      return null;
    }

    #endregion
  }
}
