using System.Xml;
using Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// One instance of a plug-in with its own settings, kept in the owner's configuration document.
    /// </summary>
    public class PlugInInstanceData
    {
        private XmlDocument m_configuration;
        private XmlNode m_customSettings;

        public PlugInInstanceData(PlugInItem owner, object instance, XmlDocument configuration)
        {
            Owner = owner;
            Instance = instance;
            m_configuration = configuration;
        }

        public PlugInItem Owner { get; private set; }
        public object Instance { get; private set; }
        public PlugInVisualStyle VisualStyle { get; set; }

        /// <summary>
        /// The instance's CustomSettings element; a new empty one unless set.
        /// </summary>
        public XmlNode CustomSettings
        {
            get
            {
                if (m_customSettings == null && m_configuration != null)
                {
                    m_customSettings = m_configuration.CreateElement("CustomSettings");
                }
                return m_customSettings;
            }
            set { m_customSettings = value; }
        }

        /// <summary>
        /// An Instance element holding the CustomSettings and the VisualStyle, as saved under Instances.
        /// </summary>
        public XmlNode InstanceConfiguration
        {
            get
            {
                XmlElement instance = m_configuration.CreateElement("Instance");
                instance.AppendChild(CustomSettings);
                XmlElement visualStyle = m_configuration.CreateElement("VisualStyle");
                visualStyle.InnerText = VisualStyle.ToString();
                instance.AppendChild(visualStyle);
                return instance;
            }
        }
    }
}
