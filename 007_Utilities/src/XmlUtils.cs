/*
 * Reads typed values from XML elements with fallbacks, and finds or creates elements by tag name.
 * Every getter goes through GetElement. It matches the root itself or the first descendant with
 * that name at any depth, so a nested element can shadow a later direct child.
 */
using System;
using System.Xml;

namespace Utilities
{
    public static class XmlUtils
    {
        public static string GetElementValue( XmlElement root, string nodeName )
        {
            // A missing element or a null root yields an empty string, never null.
            string def = string.Empty;
            XmlElement el = GetElement( root, nodeName );
            if ( el != null )
                def = el.InnerText;

            return def;
        }

        public static bool GetElementBoolean( XmlElement root, string nodeName, bool def )
        {            
            XmlElement el = GetElement( root, nodeName );

            if ( el == null || string.IsNullOrWhiteSpace(el.InnerText))
                return def;

            bool result;

            // bool.TryParse accepts "true" or "false" in any case. Anything else, such as "1" or
            // "yes", falls back to def.
            return bool.TryParse(el.InnerText, out result) ? result : def;
        }

        public static DateTime GetElementTime( XmlElement root, string nodeName, string defaultTime)
        {
            XmlElement el = GetElement(root, nodeName);

            // defaultTime goes through DateTime.Parse, which throws if the string cannot be
            // parsed.
            if (el == null)
                return DateTime.Parse(defaultTime);

            DateTime result;

            return DateTime.TryParse(el.InnerText, out result) ? result : DateTime.Parse(defaultTime);
        }

        public static XmlElement GetElement( XmlElement root, string nodeName )
        {
            return GetElement( root, nodeName, false );
        }

        public static XmlElement GetElement( XmlElement root, string nodeName, bool createIt )
        {
            if ( root == null )
                return null;

            if ( root.Name.Equals( nodeName ) ) return root;
            // GetElementsByTagName searches all descendants in document order, not just direct
            // children.
            XmlNodeList nl = root.GetElementsByTagName( nodeName );
            if ( nl.Count > 0 ) {
                var node = ( XmlElement ) nl.Item( 0 );
                return node;
            }
            if ( !createIt ) return null;
            XmlDocument doc = root.OwnerDocument;
            // A created element has no namespace and is appended as the last direct child of root.
            XmlElement newElement = doc.CreateElement( "", nodeName, "" );
            root.AppendChild( newElement );
            return newElement;
        }

        public static void AddElement( XmlDocument doc, XmlElement root, string name, string value )
        {
            XmlElement newElement = GetElement( root, name, true );
            newElement.InnerText = value;
            // AppendChild on an existing child moves it to the end, so a matching direct child is
            // moved to the last position while a deeper match stays in place.
            if ( newElement.ParentNode == root )
                root.AppendChild( newElement );
        }
    }
}
