/*
 * Reformats an XML string as indented text by parsing it into a document and writing that document
 * back out through an indenting writer.
 */
using System.Text;
using System.Xml;

namespace Mercury
{
    class CxmlDisplay
    {
        public string FormatXml(string sUnformattedXml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as DTDs while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(sUnformattedXml);

            StringBuilder sb = new StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);

            XmlTextWriter xtw = null;
            try
            {
                xtw = new XmlTextWriter(sw);
                xtw.Formatting = Formatting.Indented;
                doc.WriteTo(xtw);
            }
            finally
            {
                // Closing flushes pending output into sb so the return sees the full text, and the
                // finally still closes the writer if WriteTo throws.
                if (xtw != null)
                    xtw.Close();
            }

            return sb.ToString();
        }   //FormatXml
    }       //class
}           //Namespace
