using System;

namespace Nokia.RD.PlugIn.Automation
{
    /// <summary>
    /// Marks a plug-in method as a command that the host can invoke.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public bool UIThreadRequired { get; set; }
    }
}
