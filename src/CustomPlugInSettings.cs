/*
 * Wraps an XML element supplied by internal code and hands it back unchanged through the Xml
 * property.
 */
using System.Xml;

namespace Nokia.RD.PlugIn
{
    public class CustomPlugInSettings
    {
        private XmlElement m_xmlElement;

        internal CustomPlugInSettings(XmlElement xmlElement)
        {
            m_xmlElement = xmlElement;
        }

        public XmlElement Xml
        {

            get { return m_xmlElement; }
        }
    }
}
