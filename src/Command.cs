using System.Reflection;
using System.Xml;

namespace Nokia.RD.PlugIn.Automation
{
    /// <summary>
    /// A command that the host can invoke and keep a reference to in its configuration.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// The invoked method's parameters, split into input and out parameters.
        /// </summary>
        protected ParameterInfo[] m_inputParameterInfo;
        protected ParameterInfo[] m_outputParameterInfo;

        public string Name { get; protected set; }
        public string Group { get; protected set; }
        public string Description { get; protected set; }

        public abstract string FullName { get; }

        public abstract void Invoke(object[] inputParameters, out object[] outputParameters);
        public abstract void LoadConfiguration(XmlNode parentNode);
        public abstract void SaveConfiguration(XmlNode parentNode);
    }
}
