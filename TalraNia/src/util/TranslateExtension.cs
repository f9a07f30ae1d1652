using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace TalraNia.util
{
    /// <summary>
    /// A workaround to support localization in WPF UI.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        private static XmlNode _XmlTranslate = null;
        /// <summary>
        /// Element name looked up under each item, for example "en"; changing it affects only text
        /// translated afterwards.
        /// </summary>
        public static string Lang = "en";
        private string Original;
        private static XmlNode XmlTranslate
        {
            get
            {
                // Returns null in the designer so design views never try to read the file.
                if (IsInDesignMode)
                {
                    return null;
                }
                // Loaded once on first use and cached for the process; a missing file throws here
                // on every access until it loads.
                if (_XmlTranslate == null)
                {
                    var xml = new XmlDocument();
                    // No resolver, so external entities and DTDs in the file are not fetched.
                    xml.XmlResolver = null;
                    // Relative path, resolved against the process working directory rather than
                    // the assembly location.
                    xml.Load("resources\\xml\\translate.xml");
                    _XmlTranslate = xml.SelectSingleNode("./translate");
                }

                return _XmlTranslate;
            }
        }
        public static bool IsInDesignMode
        {
            get
            {
                return
                (bool)DesignerProperties.IsInDesignModeProperty.
                GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }

        /// <summary>
        /// get translate result based on XML
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Translate(string str)
        {
            if (IsInDesignMode)
            {
                return str;
            }
            XmlNode node = null;
            // Linear scan on every call; the first item whose id matches and has an element named
            // after Lang wins, so later duplicates are ignored.
            foreach (XmlNode item in XmlTranslate.SelectNodes("item"))
            {
                var id = item.Attributes == null ? null : item.Attributes["id"];
                // A null key is matched as an empty id.
                if (id == null || id.Value != (str ?? string.Empty))
                {
                    continue;
                }
                foreach (XmlNode child in item.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && child.Name == Lang)
                    {
                        node = child;
                        break;
                    }
                }
                if (node != null)
                {
                    break;
                }
            }
            // No matching id or no entry for the current language falls back to the original text.
            if (node == null)
            {
                return str;
            }

            return node.InnerText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslateExtension"/> class.
        /// </summary>
        /// <param name="original">The original.</param>
        public TranslateExtension(String original)
        {
            Original = original;
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value
        /// of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Translate(Original);
        }
    }
}
