/*
 * Edits each outgoing WCF client request as text and keeps an XML rendering of every request and
 * reply. BeforeSendRequest renders the message and may add a WS-Security header when a user name
 * is set. It lowers mustUnderstand on the Action header, drops the debugger causality header and
 * moves all namespace declarations to the root element. After each edit it builds a new Message
 * from the changed string. The helpers work on strings with regular expressions rather than on a
 * parsed document. ConvertDefaultToNamedNamespace walks the elements recursively through
 * TryParseNode, and its static knownNS and defaultNamespaceStack are shared by every instance.
 * AfterReceiveReply logs the reply and, for a fault, fills in a missing Action from the last
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Xml;
using System.IO;
using TORLEVO.Enterprise.OnvifClient;
namespace TORLEVO.Enterprise.OnvifClient
{

    public class PasswordDigestMessageInspector : IClientMessageInspector
    {
        public String Username { get; set; }

        public String Password { get; set; }

        
        /// <summary>
        /// SendPlainText and SendHashed share this one field and are always opposite. The default
        /// of false means hashed sending.
        /// </summary>
        private bool _sendPlainText = false;
        public bool SendPlainText
        {
            get { return _sendPlainText; }
            set { _sendPlainText = value; }
        }

        /// <summary>
        /// Read in BeforeSendRequest and passed to Utilities.SecurityToken. Setting it to true
        /// clears SendPlainText.
        /// </summary>
        public bool SendHashed
        {
            get { return !_sendPlainText; }
            set { _sendPlainText = !value; }
        }

        /// <summary>
        /// Re-rendered after every change in BeforeSendRequest, so it always matches the request
        /// object. Each later step reads it as its input.
        /// </summary>
        public String RawRequestXml { get; private set; }

        public String RawReplyXml { get; private set; }

        /// <summary>
        /// create string of rendered XML and assign it to 'RawRequestXml' property
        /// </summary>
        /// <param name="m"></param>
        void SetRawRequestXml(ref Message m)
        {
            // MessageString swaps m for a fresh copy, because reading a Message uses it up.
            // Callers must pass their own variable by ref and keep using that variable afterwards.
            RawRequestXml = MessageString(ref m);
        }

        /// <summary>
        /// create a string of rendered XML and assign it to 'RawReplyXml' property
        /// </summary>
        /// <param name="m"></param>
        void SetRawReplyXml(ref Message m)
        {
            RawReplyXml = MessageString(ref m);
        }

        static Stream GenerateStreamFromString(String s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            // Adds a UTF-8 declaration only when the text does not already start with a processing
            // instruction.
            var prefix = s.StartsWith("<?") ?
                string.Empty : "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n";
            writer.Write(prefix + s);
            // The writer is flushed but not disposed, because disposing a StreamWriter closes the
            // stream it writes to. Position is reset so the XmlReader starts at the first byte.
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Groups: 1 is the Action prefix, 2 the attributes before mustUnderstand, 4 its quoted
        /// value, 5 the attributes after it and 6 the element text. The pattern uses . without the
        /// single-line option, so an Action element that spans lines is not matched.
        /// </summary>
        readonly static Regex reUnderstand =
                new Regex(@"<(\w+:)?Action([^>]*)(mustUnderstand[^=]*?=[^""]*?""([^""]*)"")([^>]*)>(.*?)</(\w+:)?Action>");

        /// <summary>
        /// Groups: 1 is the Security prefix including its colon, 2 the attributes of the start tag
        /// and 3 the content.
        /// </summary>
        readonly static Regex reSecurity =
                new Regex(@"<(\w+:)?Security([^>]*)>(.*?)</(\w+:)?Security>");

        /// <summary>
        /// Matches both the default (xmlns=) and the prefixed (xmlns:p=) forms. Group 2 holds the
        /// prefix when there is one.
        /// </summary>
        readonly static Regex reWsse =
                new Regex(@"xmlns(:(\w+))?=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd""");

        readonly static Regex reWsu =
                new Regex(@"xmlns(:(\w+))?=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd""");

        /// <summary>
        /// If the message's Action element carries a mustUnderstand attribute with a value of
        /// 1 or true, that attribute is changed to 0.
        /// </summary>
        /// <param name="xmlMessage"></param>
        /// <returns>True if 'xmlMessage' was modified, otherwise returns false</returns>
        bool MassageActionMustUnderstand(ref String xmlMessage)
        {
            bool retVal = false;

            // Only the first Action element is examined. For example, <a:Action
            // s:mustUnderstand="1">urn:x</a:Action> gives group 1 "a:", group 2 " s:", group 4 "1"
            // and group 6 "urn:x", and it is rebuilt as <a:Action
            // s:mustUnderstand="0">urn:x</a:Action>.
            var m = reUnderstand.Match(xmlMessage);
            if (m != null && m.Success)
            {
                // Any other value, such as "0" or "false", leaves the text untouched, and the
                // method returns false.
                if (m.Groups[4].Value.Equals("1") || m.Groups[4].Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    xmlMessage = xmlMessage.Replace(m.Groups[0].Value,
                        string.Format("<{0}Action{1}mustUnderstand=\"0\"{2}>{3}</{0}Action>", m.Groups[1].Value,
                            m.Groups[2].Value, m.Groups[5].Value, m.Groups[6].Value));
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// turn default namespaces into named namespaces, and move all named namespace declarations
        /// onto the first element of the XML.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns>True if 'xmlString' was modified, otherwise returns false</returns>
        internal static bool MassageSimplifyNamespaces(ref String xmlString)
        {
            string headerXml = string.Empty;
            // The XML declaration is cut off so that later steps see the root element first. It is
            // put back in front at the end.
            if (xmlString.StartsWith("<?"))
            {
                var x = xmlString.IndexOf("?>");
                headerXml = xmlString.Substring(0, x + 2);
                xmlString = xmlString.Substring(x + 2);
            }

            bool retVal = false;

            // The input is trimmed before conversion, so any leading or trailing whitespace
            // already counts as a change here.
            string modified = ConvertDefaultToNamedNamespace(xmlString.Trim());

            if (!modified.Equals(xmlString))
            {
                xmlString = modified;
                retVal = true;
            }

            // Keyed by namespace URI with the prefix as the value, so two prefixes bound to the
            // same URI end up as one declaration using the last prefix seen.
            var nsaddlist = new Dictionary<string, string>();
            var mcol = reNS.Matches(xmlString);
            foreach (Match m in mcol)
            {
                // Only prefixed declarations are moved. Default ones were already turned into
                // prefixed ones above.
                if (!string.IsNullOrEmpty(m.Groups[1].Value))
                {
                    nsaddlist[m.Groups[3].Value] = m.Groups[2].Value;
                    // Replace removes every identical copy of the declaration, wherever it appears
                    // in the document.
                    xmlString = xmlString.Replace(m.Groups[0].Value, "");
                    retVal = true;
                }
            }

            foreach (var kvp in nsaddlist)
            {
                // With the declaration gone, the first '>' ends the root start tag, so each
                // collected declaration lands on the root element.
                var i = xmlString.IndexOf('>');
                xmlString = xmlString.Insert(i, string.Format(" xmlns:{0}=\"{1}\"", kvp.Value, kvp.Key));
                retVal = true;
            }

            xmlString = headerXml + xmlString;
            return retVal;
        }

        /// <summary>
        /// Prefixed element with a closing tag. The back-references \1 and \2 require the closing
        /// tag to repeat the same prefix and name.
        /// </summary>
        static readonly Regex reMarkup1 = new Regex(@"^\s*<(\w+:)(\w+)([^>]*)>(.*?)</(\1)(\2)>\s*");
        static readonly Regex reMarkup2 = new Regex(@"^\s*<(\w+)([^>]*)>(.*?)</(\1)>\s*");
        /// <summary>
        /// Self-closing forms of the two patterns above. Their (.*?) can run past a '&gt;' before
        /// reaching "/&gt;".
        /// </summary>
        static readonly Regex reMarkup1e = new Regex(@"^\s*<(\w+:)(\w+)(.*?)(?!/>)\s*/>\s*");
        static readonly Regex reMarkup2e = new Regex(@"^\s*<(\w+)(.*?)(?!/>)\s*/>\s*");
        /// <summary>
        /// Group 1 is non-empty only for a prefixed declaration, group 2 is the prefix and group 3
        /// the URI. The URI must be non-empty, so xmlns="" never matches.
        /// </summary>
        static Regex reNS = new Regex(@"xmlns(:(\w+))?=""([^""]+)""");

        /// <summary>
        /// xml namespaces that are known to WCF and 'expected' to be used by its customers. all other namespaces
        /// will have new namespaces assigned linearly e.g. 'ns0', 'ns1', 'ns2', ... and so forth
        /// </summary>
        static List<KeyValuePair<string, string>> knownNS = new List<KeyValuePair<string, string>> {
            new KeyValuePair<string, string>("s", @"http://www.w3.org/2003/05/soap-envelope"),
            new KeyValuePair<string, string>("xsi", @"http://www.w3.org/2001/XMLSchema-instance"),
            new KeyValuePair<string, string>("xsd", @"http://www.w3.org/2001/XMLSchema"),
            new KeyValuePair<string, string>("wsa", @"http://schemas.xmlsoap.org/ws/2004/08/addressing"),
            new KeyValuePair<string, string>("wsa5", @"http://www.w3.org/2005/08/addressing"),
            new KeyValuePair<string, string>("wsan", @"http://schemas.microsoft.com/ws/2005/05/addressing/none"),
            new KeyValuePair<string, string>("xmime5", @"http://www.w3.org/2005/05/xmlmime"),
            new KeyValuePair<string, string>("xop", @"http://www.w3.org/2004/08/xop/include"),
            new KeyValuePair<string, string>("tt", @"http://www.onvif.org/ver10/schema"),
            new KeyValuePair<string, string>("tds", @"http://www.onvif.org/ver10/device/wsdl"),
            new KeyValuePair<string, string>("trt", @"http://www.onvif.org/ver10/media/wsdl"),
            new KeyValuePair<string, string>("timg", @"http://www.onvif.org/ver20/imaging/wsdl"),
            new KeyValuePair<string, string>("tptz", @"http://www.onvif.org/ver20/ptz/wsdl"),
            new KeyValuePair<string, string>("tev", @"http://www.onvif.org/ver10/events/wsdl"),
            new KeyValuePair<string, string>("tev1", @"http://www.onvif.org/ver10/events/wsdl/PullPointSubscriptionBinding"),
            new KeyValuePair<string, string>("tev2", @"http://www.onvif.org/ver10/events/wsdl/EventBinding"),
            new KeyValuePair<string, string>("tev3", @"http://www.onvif.org/ver10/events/wsdl/SubscriptionManagerBinding"),
            new KeyValuePair<string, string>("tev4", @"http://www.onvif.org/ver10/events/wsdl/NotificationProducerBinding"),
            new KeyValuePair<string, string>("tev5", @"http://www.onvif.org/ver10/events/wsdl/NotificationConsumerBinding"),
            new KeyValuePair<string, string>("tev6", @"http://www.onvif.org/ver10/events/wsdl/PullPointBinding"),
            new KeyValuePair<string, string>("tev7", @"http://www.onvif.org/ver10/events/wsdl/CreatePullPointBinding"),
            new KeyValuePair<string, string>("tev8", @"http://www.onvif.org/ver10/events/wsdl/PausableSubscriptionManagerBinding"),
            new KeyValuePair<string, string>("wstop", @"http://docs.oasis-open.org/wsn/t-1"),
            new KeyValuePair<string, string>("wsrfbf", @"http://docs.oasis-open.org/wsrf/bf-2"),
            new KeyValuePair<string, string>("wsrfr", @"http://docs.oasis-open.org/wsrf/r-2"),
            new KeyValuePair<string, string>("wsnt", @"http://docs.oasis-open.org/wsn/b-2"),
            new KeyValuePair<string, string>("wsse", @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"),
            new KeyValuePair<string, string>("wsu", @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"),
            new KeyValuePair<string, string>("ter", @"http://www.onvif.org/ver10/error"),
            new KeyValuePair<string, string>("tns1", @"http://www.onvif.org/ver10/topics"),
            new KeyValuePair<string, string>("", "")
        };

        /// <summary>
        /// permit previous namestaces to be remembered when ConvertDefaultToNamedNamespace had to recurse
        /// as new nested namespaces might be defined as default namespaces, whereas they were not
        /// previously defind as default namespaces.
        /// </summary>
        static List<KeyValuePair<string, string>> defaultNamespaceStack = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Take the XML strings that have default namespaces, e.g. "xmlns=" no prefix specified, and turn
        /// them into named namespaces, e.g. 'xmlns:wsa="wherever"'. WCF does not support default namespaces
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns>Modified XML with WCF supported namespaces</returns>
        static string ConvertDefaultToNamedNamespace(string xmlString)
        {
            // Empty text returns empty. This ends the recursion at elements that have no body.
            if (string.IsNullOrEmpty(xmlString))
                return string.Empty;

            var retVal = string.Empty;
            // Each pass takes one sibling element off the front. Text that is not an element makes
            // TryParseNode fail, and the rest is appended unchanged after the loop.
            while (!string.IsNullOrEmpty(xmlString))
            {
                string nodeNS, nodeName, nodeAttr, nodeBody;

                // parse out portion of XML string
                if (!TryParseNode(ref xmlString, out nodeNS, out nodeName, out nodeAttr, out nodeBody))
                    break;

                var ns = new KeyValuePair<string, string>();

                var mcol = reNS.Matches(nodeAttr);
                foreach (Match m in mcol)
                {
                    // Only the first unprefixed declaration on an element is rewritten, because
                    // the loop breaks after handling it.
                    if (string.IsNullOrEmpty(m.Groups[1].Value))
                    {
                        // Reuses the fixed prefix for a known URI, for example "s" for the SOAP
                        // 1.2 envelope.
                        foreach (var kvp in knownNS)
                        {
                            if (kvp.Value.Equals(m.Groups[3].Value))
                            {
                                ns = kvp;
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(ns.Value))
                        {
                            // The new prefix is numbered by the list's current size. The list
                            // starts with 31 entries, so the first unknown URI becomes ns31 and
                            // the next ns32. Additions stay in the static list and apply to all
                            // later messages.
                            var n = string.Format("ns{0}", knownNS.Count);
                            ns = new KeyValuePair<string, string>(n, m.Groups[3].Value);
                            knownNS.Add(ns);
                        }
                        if (string.IsNullOrEmpty(ns.Value))
                            break;

                        nodeAttr = nodeAttr.Replace(m.Groups[0].Value,
                            string.Format(" xmlns:{0}=\"{1}\"", ns.Key, ns.Value));
                        break;
                    }
                }

                // An element without its own default namespace takes the innermost enclosing one,
                // which sits at index 0 of the stack.
                if (string.IsNullOrEmpty(ns.Value))
                {
                    lock (defaultNamespaceStack)
                    {
                        if (defaultNamespaceStack.Count > 0)
                            ns = defaultNamespaceStack[0];
                    }
                }
                // Elements that already carry a prefix keep it. Only unprefixed elements get the
                // namespace's prefix.
                if (!string.IsNullOrEmpty(ns.Value) && string.IsNullOrEmpty(nodeNS))
                    nodeNS = ns.Key + ":";

                string nodeBody2 = string.Empty;
                // C# lock is reentrant, so the recursive call can take the same lock again on this
                // thread. The push and pop around it let child elements see this element's
                // namespace.
                lock (defaultNamespaceStack)
                {
                    // need to ensure that default namespaces are remembered for children nodes
                    defaultNamespaceStack.Insert(0, ns);
                    nodeBody2 = ConvertDefaultToNamedNamespace(nodeBody.Trim());
                    defaultNamespaceStack.RemoveAt(0);
                }
                // Every element is written back with an explicit closing tag. For example, <Body/>
                // under an envelope mapped to "s" comes out as <s:Body></s:Body>.
                retVal += string.Format("<{0}{1}{2}>{3}</{0}{1}>",
                    nodeNS, nodeName, nodeAttr, nodeBody2);
            }
            retVal += xmlString;

            return retVal;
        }

        /// <summary>
        /// parse out one node
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="nodeNS"></param>
        /// <param name="nodeName"></param>
        /// <param name="nodeAttr"></param>
        /// <param name="nodeBody"></param>
        /// <returns></returns>
        static bool TryParseNode(ref string xmlString, out string nodeNS, out string nodeName, out string nodeAttr, out string nodeBody)
        {
            // Null is treated as empty. The trimmed remainder is written back so the caller's loop
            // can tell when nothing is left.
            xmlString = (xmlString ?? "").Trim();
            nodeNS = string.Empty;
            nodeName = string.Empty;
            nodeAttr = string.Empty;
            nodeBody = string.Empty;

            if (string.IsNullOrEmpty(xmlString))
                return false;

            // Paired forms are tried before self-closing ones, because the self-closing patterns
            // could otherwise take a parent and its self-closing child as a single element.
            Match m = reMarkup1.Match(xmlString);
            if (m.Success)
            {
                nodeNS = m.Groups[1].Value;
                nodeName = m.Groups[2].Value;
                nodeAttr = m.Groups[3].Value;
                nodeBody = m.Groups[4].Value;
                // The consumed node is removed from the remaining text, so the next call sees the
                // following sibling.
                xmlString = xmlString.Replace(m.Groups[0].Value, "").Trim();
                return true;
            }
            m = reMarkup1e.Match(xmlString);
            if (m.Success)
            {
                nodeNS = m.Groups[1].Value;
                nodeName = m.Groups[2].Value;
                nodeAttr = m.Groups[3].Value;
                nodeBody = string.Empty;
                xmlString = xmlString.Replace(m.Groups[0].Value, "").Trim();
                return true;
            }
            m = reMarkup2.Match(xmlString);
            if (m.Success)
            {
                nodeNS = string.Empty;
                nodeName = m.Groups[1].Value;
                nodeAttr = m.Groups[2].Value;
                nodeBody = m.Groups[3].Value;
                xmlString = xmlString.Replace(m.Groups[0].Value, "").Trim();
                return true;
            }
            m = reMarkup2e.Match(xmlString);
            if (m.Success)
            {
                nodeNS = string.Empty;
                nodeName = m.Groups[1].Value;
                nodeAttr = m.Groups[2].Value;
                nodeBody = string.Empty;
                xmlString = xmlString.Replace(m.Groups[0].Value, "").Trim();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives an unprefixed Security element the wsse prefix and declaration. It prefixes
        /// Username, Password and Nonce inside it, and declares the wsu namespace on Security when
        /// only the content declares it. Returns true only when the Security element's text
        /// changed.
        /// </summary>
        internal static bool MassageSimplifySecurityNamespaces(ref String xmlString)
        {
            bool retVal = false;

            Match mSecurityNS = reSecurity.Match(xmlString);
            if (mSecurityNS.Success)
            {
                // fndSecurity is the whole element, contSecurity its content and footSecurity its
                // prefix including the colon.
                var fndSecurity = mSecurityNS.Groups[0].Value;
                var contSecurity = mSecurityNS.Groups[3].Value;
                var footSecurity = mSecurityNS.Groups[1].Value;

                var mSecurityWsse = reWsse.Match(mSecurityNS.Groups[2].Value);
                var mFootWsse = reWsse.Match(contSecurity);

                // if 'Security' has no prefix, give it the 'wsse' prefix, and name its wsse namespace
                // declaration 'wsse' if it has one
                if (string.IsNullOrEmpty(footSecurity))
                {
                    if (mSecurityWsse.Success)
                    {
                        fndSecurity = fndSecurity.Replace(mSecurityWsse.Groups[0].Value,
                            "xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"");
                    }
                    // Example: <Security xmlns="…secext…"> becomes <wsse:Security
                    // xmlns:wsse="…secext…">, and its closing tag changes to match.
                    fndSecurity = fndSecurity.Replace("<Security", "<wsse:Security");
                    fndSecurity = fndSecurity.Replace("</Security>", "</wsse:Security>");
                    footSecurity = "wsse";
                }

                // fix the 'Security' element's child elements, 'Username', 'Password', and 'Nonce', to have the Security prefix.
                if (mFootWsse.Success)
                {
                    contSecurity = contSecurity.Replace(mFootWsse.Groups[0].Value, "");
                    contSecurity = contSecurity.Replace("<Username", "<" + footSecurity + ":Username");
                    contSecurity = contSecurity.Replace("</Username", "</" + footSecurity + ":Username");
                    contSecurity = contSecurity.Replace("<Password", "<" + footSecurity + ":Password");
                    contSecurity = contSecurity.Replace("</Password", "</" + footSecurity + ":Password");
                    contSecurity = contSecurity.Replace("<Nonce", "<" + footSecurity + ":Nonce");
                    contSecurity = contSecurity.Replace("</Nonce", "</" + footSecurity + ":Nonce");
                }
                // The edited content is written back into the element copy only when it differs
                // from the original.
                if (string.Compare(mSecurityNS.Groups[3].Value, contSecurity) != 0)
                {
                    fndSecurity = fndSecurity.Replace(mSecurityNS.Groups[3].Value, contSecurity);
                }

                // if the content declares the wsu namespace, and 'Security' does not, declare it on 'Security'
                var mSecurityWsu = reWsu.Match(mSecurityNS.Groups[2].Value);
                var mFootWsu = reWsu.Match(contSecurity);
                if (mFootWsu.Success)
                {
                    contSecurity = contSecurity.Replace(mFootWsu.Groups[0].Value, "");
                    if (!mSecurityWsu.Success)
                    {
                        // Inserted before the first '>', which closes the Security start tag.
                        var i = fndSecurity.IndexOf('>');
                        fndSecurity = fndSecurity.Insert(i, " xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\"");
                    }
                }

                retVal = (0 != string.Compare(mSecurityNS.Groups[0].Value, fndSecurity));
                if (retVal)
                {
                    xmlString = xmlString.Replace(mSecurityNS.Groups[0].Value, fndSecurity);
                    // These clean-ups apply to the whole message, not only to the Security
                    // element, and they collapse double spaces in text content as well.
                    xmlString = xmlString.Replace(" >", ">").Replace("  ", " ");
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// SendHashed stays true unless it is changed after construction.
        /// </summary>
        public PasswordDigestMessageInspector(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }

        public void AfterReceiveReply(ref  Message reply, Object correlationState)
        {
            // Re-rendering also swaps reply for a fresh copy, so WCF can still read the message
            // after this inspector.
            SetRawReplyXml(ref reply); 
            var context = System.ServiceModel.OperationContext.Current;
            // When no operation context is current, the logging is skipped and only the fault
            // check runs.
            if (context != null)
            {
                var props = context.IncomingMessageProperties;
                if (props != null)
                {
                    var endpoint = props[RemoteEndpointMessageProperty.Name]
                        as RemoteEndpointMessageProperty;
                    if (endpoint != null)
                    {
                        Dbg.DebugTrace("remote IP: {0} Port: {1}", endpoint.Address, endpoint.Port);
                    }
                    foreach (var pname in props.Keys)
                    {
                        var pval = props[pname];
                        Dbg.DebugTrace("OperationContext.Current.IncomingMessageProperties[ {0} ] = {1}", pname, pval);
                    }
                }
            }

            bool DidFault = reply.IsFault;
            // The text checks catch a Fault element, with or without a prefix, even when WCF does
            // not report the reply as a fault.
            if (DidFault ||  RawReplyXml.Contains(":Fault>") || RawReplyXml.Contains(":Fault ") || 
                             RawReplyXml.Contains("<Fault>") || RawReplyXml.Contains("<Fault "))
            {
                DidFault = true;
            }
            if (DidFault)
            {
                Dbg.AlwaysWriteLine("{0}: error: PasswordDigestMessageInspector.AfterReceiveReply.IsFault: {1}", 
                    Dbg.CurrentLocation, Dbg.SoapFaultCode(RawReplyXml));

                Dbg.AlwaysWriteLine("{0}: error: PasswordDigestMessageInspector LastAction: {1}",
                    Dbg.CurrentLocation, this.LastAction);


                // because WCF throws an FaultException for a 'wsa:ActionNotSupported', yet we 
                // still want to simply return the FAULT message and NOT have the client raise
                // an exception. So, modify the message being returned to not have a null .Action
                // property
                if (string.IsNullOrEmpty(reply.Headers.Action))
                {
                    // LastAction was recorded by BeforeSendRequest on this same inspector. The
                    // reply is rendered again so RawReplyXml shows the added header.
                    reply.Headers.Action = LastAction;
                    SetRawReplyXml(ref reply);
                }
            }
        }

        /// <summary>
        /// Written by BeforeSendRequest and read by AfterReceiveReply. It holds the action of the
        /// most recently sent request.
        /// </summary>
        String LastAction { get; set; }

        /// <summary>
        /// Steps run in a fixed order, and after each rebuild RawRequestXml is rendered again
        /// because the next step parses it. The returned DBNull comes back as AfterReceiveReply's
        /// correlationState, which that method does not use.
        /// </summary>
        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            SetRawRequestXml(ref request);
            // Null headers or a missing action leave LastAction empty, which skips the Action
            // rewrite below.
            LastAction = request.Headers != null ? request.Headers.Action : null;

            // add PasswordDigest security token if available
            if (!string.IsNullOrEmpty(Username))
            {
                // Only a non-empty Username adds a token. A null result from
                // Utilities.SecurityToken means the request goes out without a Security header.
                var t = Utilities.SecurityToken(Username, Password, SendHashed);
                if (t != null)
                {
                    // Created in the WS-Security secext namespace with mustUnderstand set to true.
                    var h = MessageHeader.CreateHeader("Security",
                        "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", t, true);
                    request.Headers.Add(h);
                    SetRawRequestXml(ref request);
                }
            }

            if (!string.IsNullOrEmpty(LastAction))
            {
                var xmlMessage = RawRequestXml;
                if (MassageActionMustUnderstand(ref xmlMessage))
                {
                    // The rebuilt message keeps the original MessageVersion, so the envelope and
                    // addressing versions stay the same.
                    request = CreateMessageFromXml(xmlMessage, request.Version);
                    SetRawRequestXml(ref request);
                }
            }

            // Remove the Visual Studio debugger causality header, if present
            if (RawRequestXml.Contains("VsDebuggerCausalityData"))
            {
                var i = request.Headers.Count;
                for (int j = 0; j < i; j++)
                {
                    // Only the first header with this name is removed. The break also stops the
                    // loop from indexing past the shortened collection.
                    if (request.Headers[j].Name.Equals("VsDebuggerCausalityData"))
                    {
                        request.Headers.RemoveAt(j);
                        SetRawRequestXml(ref request);
                        break;
                    }
                }
            }

            // Simplify XML Namespaces
            var xmlMessage2 = RawRequestXml;
			// The return value is ignored, because the message is rebuilt below in every case.
			MassageSimplifyNamespaces(ref xmlMessage2);

            xmlMessage2 = xmlMessage2.Replace("mustUnderstand=\"1\"", "mustUnderstand=\"1\"");
            request = CreateMessageFromXml(xmlMessage2, request.Version);
            SetRawRequestXml(ref request);

            return System.Convert.DBNull;
        }

        // Utility method for creating messages from an XML string. 
        static Message CreateMessageFromXml(String xmlMessage, MessageVersion msgVersion)
        {
            // The declaration is added here, so GenerateStreamFromString sees "<?" and adds none
            // of its own.
            var xmlDoc = GenerateStreamFromString(
                    (xmlMessage.StartsWith("<?") ?
                        string.Empty : "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n") + xmlMessage);
            var xmlReader = XmlReader.Create(xmlDoc);

            // int.MaxValue sets no limit on the size of the message headers.
            var msg = Message.CreateMessage(xmlReader, int.MaxValue, msgVersion);
            return msg;
        }

        /// <summary>
        /// Returns a well-formed string of the complete XML of the message
        /// Enter breakpoint at calling this function, open a Quick Watch, 
        /// enter this as the expression to open as XML, and Visual Studio 
        /// will conveniently open the results as an OuterXml visualizer.
        /// </summary>
        /// <param name="message">WCF Message object</param>
        /// <returns>String of well-fomed XML representing the XML message itself</returns>
        static string MessageString(ref Message message)
        {
            // Create a buffer, outside the buffer nothing is valid
            var buffer = message.CreateBufferedCopy(int.MaxValue);
            // Buffering uses up the original Message, so the caller's reference is replaced with a
            // readable copy. Each later read takes a new copy from the buffer.
            message = buffer.CreateMessage(); // so that the calling function can change anything, if it desires
            var s = buffer.CreateMessage().ToString();

            // return the data as a stream of XML text
            var stream = new MemoryStream();
            var writer = XmlWriter.Create(stream);
            try
            {
                // A write failure is logged and then rethrown, so the caller still receives the
                // exception.
                buffer.CreateMessage().WriteMessage(writer);
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex);
                throw;
            }
            writer.Flush();
            stream.Position = 0;

            // Remove the XML encoding information, so comparisons are not happening with
            // multiple encoding types, e.g. 'utf-8' vs 'UTF-8'
            var buf = new byte[stream.Length];
            stream.Read(buf, 0, (int)stream.Length);
            // Bytes before the first '<', such as a byte-order mark from the writer's UTF-8
            // output, are skipped. If there is no '<', decoding starts at byte 0.
            int iStart = 0; for (int j = 0; j < buf.Length; j++) { if (buf[j] == (byte)'<') { iStart = j; break; } }
            // Trailing NUL characters and whitespace are removed after decoding.
            var ret = Encoding.UTF8.GetString(buf, iStart, buf.Length - iStart).Trim('\0').Trim();

            // Guarantees that the result starts with a declaration, which
            // MassageSimplifyNamespaces later cuts off and puts back.
            ret = (ret.StartsWith("<?") ?
                string.Empty : "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n")
                + ret;

            return ret;
        }
    }
}
