/*
 * Builds pieces of an XHTML page with LINQ to XML and writes it to disk. Callers append li items
 * to a list element they own, either from an XML fragment string or as a hyperlink. They then pass
 * a document whose root is the finished page to WriteHtmlDocument, which adds the XHTML
 * Transitional doctype.
 */
using System.Xml;
using System.Xml.Linq;

namespace CommonInstruments.CommonRecorder
{
    public static class HtmlHelper
    {
        public static void AddListElementValue(XElement instrumentlist, string value)
        {
            var xelement = new XElement(XName.Get("li"));
            // The value must be a single well-formed XML element; XElement.Parse throws on plain
            // text or on several top-level nodes.
            var valueElement = XElement.Parse(value);

            xelement.Add(valueElement);
            instrumentlist.Add(xelement);
        }

        public static XElement AddListElementLink(XElement instrumentList, string fileToLink, string linkName)
        {
            var xelement = new XElement(XName.Get("li"));
            XElement linkelement = GeneratelIinkElement(fileToLink, linkName);
            xelement.Add(linkelement);
            instrumentList.Add(xelement);
            // Returns the new li so the caller can add more content next to the link.
            return xelement;
        }

        public static void WriteHtmlDocument(XDocument doc, string filename)
        {
            XDocument xhtmlDocument = new XDocument();
            xhtmlDocument.AddFirst(new XDocumentType("html", "-//W3C//DTD XHTML 1.0 Transitional//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd", null));
            xhtmlDocument.Add(doc.Root);

            using (XmlWriter w = XmlWriter.Create(filename, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, CloseOutput = true }))
            {
                xhtmlDocument.WriteTo(w);
                w.Flush();
            }
        }

        private static XElement GeneratelIinkElement(string fileToLink, string linkName)
        {
            XElement link = new XElement(XName.Get("a"));
            link.SetAttributeValue(XName.Get("href"), fileToLink);
            link.SetValue(linkName);
            return link;
        }
    }
}
