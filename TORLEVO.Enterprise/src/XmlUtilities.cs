using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// String-level XML scanning: pieces of a message are cut out as text, so that namespace
    /// prefixes inside text values (WS-Discovery Types) stay as they were sent.
    /// </summary>
    public static class XmlUtilities
    {
        #region ExtractSubstring

        /// <summary>
        /// The first element (or processing instruction, reported with its target name, e.g.
        /// "xml") in the text: its prefix, local name, attribute text, inner text and the whole
        /// element text. False when the text holds no element.
        /// </summary>
        public static bool ExtractSubstring(string xml, out string nsPrefix, out string localName, out string attributes, out string inner, out string wholeElement)
        {
            Element found;
            if (!FindElement(xml, null, true, out found))
            {
                nsPrefix = localName = attributes = inner = wholeElement = string.Empty;
                return false;
            }
            nsPrefix = found.Prefix;
            localName = found.LocalName;
            attributes = found.Attributes;
            inner = found.Inner(xml);
            wholeElement = found.Whole(xml);
            return true;
        }

        /// <summary>
        /// The inner text of the first element whose local name is exactly
        /// <paramref name="localName"/>, whatever its prefix ("Probe" never matches "ProbeMatch");
        /// <paramref name="element"/> is the whole element and <paramref name="rest"/> the text
        /// after it. Empty strings (and rest = the whole text) when there is no such element.
        /// </summary>
        public static string ExtractSubstring(string xml, string localName, out string rest, out string element)
        {
            Element found;
            if (!FindElement(xml, localName, false, out found))
            {
                rest = xml ?? string.Empty;
                element = string.Empty;
                return string.Empty;
            }
            rest = xml.Substring(found.End);
            element = found.Whole(xml);
            return found.Inner(xml);
        }

        public static string ExtractSubstring(string xml, string localName, out string rest)
        {
            string element;
            return ExtractSubstring(xml, localName, out rest, out element);
        }

        private struct Element
        {
            public string Prefix, LocalName, Attributes;
            public int Start, InnerStart, InnerEnd, End;

            public string Inner(string xml) { return xml.Substring(InnerStart, InnerEnd - InnerStart); }
            public string Whole(string xml) { return xml.Substring(Start, End - Start); }
        }

        /// <summary>
        /// Finds the first element named <paramref name="wanted"/> (any element when null),
        /// descending into the children of the others. Comments, CDATA, DOCTYPE and stray end
        /// tags are passed over; processing instructions count only when
        /// <paramref name="takeInstructions"/>.
        /// </summary>
        private static bool FindElement(string xml, string wanted, bool takeInstructions, out Element found)
        {
            found = new Element();
            if (string.IsNullOrEmpty(xml))
                return false;
            int i = xml.IndexOf('<');
            while (i >= 0 && i < xml.Length - 1)
            {
                int next;
                if (string.CompareOrdinal(xml, i, "<!--", 0, 4) == 0)
                {
                    next = EndOf(xml, "-->", i);
                }
                else if (string.CompareOrdinal(xml, i, "<![CDATA[", 0, 9) == 0)
                {
                    next = EndOf(xml, "]]>", i);
                }
                else if (xml[i + 1] == '!' || xml[i + 1] == '/')
                {
                    next = EndOf(xml, ">", i);
                }
                else if (xml[i + 1] == '?')
                {
                    next = EndOf(xml, "?>", i);
                    if (takeInstructions && next > 0)
                    {
                        int nameEnd = NameEnd(xml, i + 2);
                        found.Prefix = string.Empty;
                        found.LocalName = xml.Substring(i + 2, nameEnd - i - 2);
                        found.Attributes = xml.Substring(nameEnd, next - 2 - nameEnd).Trim();
                        found.Start = i;
                        found.InnerStart = found.InnerEnd = found.End = next;
                        return true;
                    }
                }
                else
                {
                    int nameEnd = NameEnd(xml, i + 1);
                    int tagEnd = TagEnd(xml, nameEnd);
                    if (tagEnd < 0)
                        return false;
                    string name = xml.Substring(i + 1, nameEnd - i - 1);
                    int colon = name.IndexOf(':');
                    string local = name.Substring(colon + 1);
                    if (null == wanted || string.Equals(local, wanted, StringComparison.Ordinal))
                    {
                        bool empty = xml[tagEnd - 1] == '/';
                        found.Prefix = (colon < 0) ? string.Empty : name.Substring(0, colon);
                        found.LocalName = local;
                        found.Attributes = xml.Substring(nameEnd, tagEnd - nameEnd - (empty ? 1 : 0)).Trim();
                        found.Start = i;
                        found.InnerStart = tagEnd + 1;
                        if (empty)
                        {
                            found.InnerEnd = found.End = tagEnd + 1;
                            return true;
                        }
                        return FindEndTag(xml, name, ref found);
                    }
                    next = tagEnd + 1;
                }
                if (next <= 0)
                    return false;
                i = xml.IndexOf('<', next);
            }
            return false;
        }

        /// <summary>Finds the end tag that closes the element opened as <paramref name="name"/>, counting nested ones of the same name.</summary>
        private static bool FindEndTag(string xml, string name, ref Element found)
        {
            int depth = 1;
            int i = xml.IndexOf('<', found.InnerStart);
            while (i >= 0)
            {
                int next;
                if (string.CompareOrdinal(xml, i, "<!--", 0, 4) == 0)
                {
                    next = EndOf(xml, "-->", i);
                }
                else if (string.CompareOrdinal(xml, i, "<![CDATA[", 0, 9) == 0)
                {
                    next = EndOf(xml, "]]>", i);
                }
                else if (i + 1 < xml.Length && xml[i + 1] == '/')
                {
                    next = EndOf(xml, ">", i);
                    if (next > 0 && NameAt(xml, i + 2) == name && 0 == --depth)
                    {
                        found.InnerEnd = i;
                        found.End = next;
                        return true;
                    }
                }
                else
                {
                    int tagEnd = TagEnd(xml, i + 1);
                    next = (tagEnd < 0) ? -1 : tagEnd + 1;
                    if (tagEnd > 0 && xml[tagEnd - 1] != '/' && NameAt(xml, i + 1) == name)
                        ++depth;
                }
                if (next <= 0)
                    return false;
                i = xml.IndexOf('<', next);
            }
            return false;
        }

        private static int EndOf(string xml, string terminator, int from)
        {
            int at = xml.IndexOf(terminator, from, StringComparison.Ordinal);
            return (at < 0) ? -1 : at + terminator.Length;
        }

        private static int NameEnd(string xml, int from)
        {
            int i = from;
            while (i < xml.Length && !char.IsWhiteSpace(xml[i]) && xml[i] != '>' && xml[i] != '/' && xml[i] != '?')
                ++i;
            return i;
        }

        private static string NameAt(string xml, int from)
        {
            return xml.Substring(from, NameEnd(xml, from) - from);
        }

        /// <summary>Index of the '>' that ends the tag, passing over quoted attribute values.</summary>
        private static int TagEnd(string xml, int from)
        {
            char quote = '\0';
            for (int i = from; i < xml.Length; ++i)
            {
                char c = xml[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '>')
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// The namespace URI that the attribute text declares for the prefix (xmlns:prefix="...";
        /// the default namespace for an empty prefix); empty when it declares none.
        /// </summary>
        public static string ExtractNamespaceValue(string attributes, string prefix)
        {
            if (string.IsNullOrEmpty(attributes))
                return string.Empty;
            string name = string.IsNullOrEmpty(prefix) ? "xmlns" : "xmlns:" + Regex.Escape(prefix);
            Match match = Regex.Match(attributes, @"(?<![\w:.-])" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)')");
            if (!match.Success)
                return string.Empty;
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        }

        /// <summary>
        /// Moves the prefixed namespace declarations of inner elements up to the outermost element
        /// wherever that prefix is free there or bound to the same URI, so that the outermost
        /// element declares the prefixes used inside (also those inside text values). Prefixes are
        /// kept; text that is not well-formed XML comes back unchanged.
        /// </summary>
        public static string SimplifyNamespaces(string xml)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException)
            {
                return xml;
            }
            XElement root = document.Root;
            foreach (XElement inner in root.Descendants())
            {
                foreach (XAttribute declaration in inner.Attributes().Where(a => a.Name.Namespace == XNamespace.Xmlns).ToList())
                {
                    XAttribute atRoot = root.Attribute(declaration.Name);
                    if (null == atRoot)
                        root.Add(new XAttribute(declaration.Name, declaration.Value));
                    else if (atRoot.Value != declaration.Value)
                        continue;
                    declaration.Remove();
                }
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The XML indented by <paramref name="indent"/> spaces a level; text that is not XML comes back unchanged.</summary>
        public static string PrettyXml(int indent, string xml)
        {
            try
            {
                XDocument document = XDocument.Parse(xml);
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = new string(' ', Math.Max(0, indent)),
                    OmitXmlDeclaration = true,
                };
                var text = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    document.Root.WriteTo(writer);
                }
                return text.ToString();
            }
            catch (XmlException)
            {
                return xml;
            }
        }

        /// <summary>Each line of the text preceded by <paramref name="indent"/> spaces.</summary>
        public static string IndentLines(int indent, string text)
        {
            if (null == text)
                return string.Empty;
            string pad = new string(' ', Math.Max(0, indent));
            return pad + string.Join(Environment.NewLine + pad, text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
        }
    }
}
