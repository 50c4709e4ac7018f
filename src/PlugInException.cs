using System;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// Raised when a plug-in cannot be loaded, created, launched or saved.
    /// </summary>
    public class PlugInException : Exception
    {
        public PlugInException(string message) : base(message)
        {
        }

        public PlugInException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Raised when plug-ins depend on each other through their constructors.
    /// </summary>
    public class CircularDependencyException : PlugInException
    {
        public CircularDependencyException(string message) : base(message)
        {
        }

        public CircularDependencyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Raised when a configuration holds no entry for a plug-in; LoadConfiguration passes it on unwrapped.
    /// </summary>
    public class PlugInNoXmlConfigurationEntryException : PlugInException
    {
        public PlugInNoXmlConfigurationEntryException(string message) : base(message)
        {
        }
    }
}
