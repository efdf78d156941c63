/*
 * Runs XPath queries on one document through a namespace manager, so queries can use the prefixes
 * registered with AddNamespace. It converts node text to enum, bool or int, falling back to a
 * default when a node is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Elnono.MobileAzureManager
{
    /// <summary>
    /// XPath reads on one document with its namespace prefixes; a missing node reads as null text.
    /// </summary>
    public class XmlSelector
    {
        private readonly XmlNamespaceManager _namespaceManager;

        public XmlSelector(XmlDocument document)
        {
            // Prefixes must be added before a query uses them; an undefined prefix makes the query
            // throw.
            _namespaceManager = new XmlNamespaceManager(document.NameTable);
        }

        public void AddNamespace(string prefix, string uri)
        {
            _namespaceManager.AddNamespace(prefix, uri);
        }

        public IEnumerable<XmlNode> GetNodes(XmlNode node, string xpath)
        {
            // ToList runs the query now rather than when the result is enumerated.
            return node.SelectNodes(xpath, _namespaceManager).Cast<XmlNode>().ToList();
        }

        public string GetNodeInnerText(XmlNode node, string xpath)
        {
            var selected = node.SelectSingleNode(xpath, _namespaceManager);
            return selected == null ? null : selected.InnerText;
        }

        public TEnum GetNodeInnerTextAsEnum<TEnum>(XmlNode node, string xpath) where TEnum : struct
        {
            TEnum value;
            // A missing node or unknown name gives default(TEnum). Numeric text such as "3" also
            // parses, even if no member has that value.
            return Enum.TryParse(GetNodeInnerText(node, xpath), out value) ? value : default(TEnum);
        }

        public bool GetNodeInnerTextAsBool(XmlNode node, string xpath)
        {
            bool value;
            // Only text that parses as true gives true; a missing node, "yes" or "1" gives false.
            return bool.TryParse(GetNodeInnerText(node, xpath), out value) && value;
        }

        public int GetNodeInnerTextAsInt(XmlNode node, string xpath)
        {
            int value;
            // A missing node or text that is not an int, such as "", "abc" or an overflowing
            // "99999999999", gives 0.
            return int.TryParse(GetNodeInnerText(node, xpath), out value) ? value : 0;
        }
    }
}
