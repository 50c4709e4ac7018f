/*
 * Keeps an application menu in step with the plug-ins a PlugInManager enables and disables. The
 * constructor subscribes to the manager's PlugInEnabled and PlugInDisabled events. Each handler
 * checks the item's MergeIntoApplicationMenu flag and passes the item to the abstract AddMenuItem
 * or RemoveMenuItem that a subclass implements. Failures in those calls are written to Trace and
 * rethrown as PlugInException with the original as inner exception. Dispose, called directly or
 * from the finalizer, detaches both handlers.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


namespace Nokia.RD.PlugIn
{
    public delegate void PlugInMenuMergerEventHandler(PlugInManager sender, PlugInItem plugInItem);

    public abstract class PlugInMenuMerger : IDisposable
    {
        private PlugInManager m_plugInManager;

        public PlugInMenuMerger(PlugInManager plugInManager)
        {
            m_plugInManager = plugInManager;

            // Subscribing here means the manager's events reference this merger from construction
            // on, until Dispose detaches the handlers.
            m_plugInManager.PlugInEnabled += new PlugInManager.PlugInManagerEventHandler(OnPlugInEnabled);
            m_plugInManager.PlugInDisabled += new PlugInManager.PlugInManagerEventHandler(OnPlugInDisabled);
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~PlugInMenuMerger()
        {
            Dispose();
        }

        /// <summary>
        /// Removes the handlers through new delegates to the same methods, so the menu is no longer
        /// changed.
        /// </summary>
        public void Dispose()
        {
            // Suppressing first keeps the finalizer from repeating the detach; a second Dispose
            // call only removes handlers already gone, which delegate removal ignores.
            GC.SuppressFinalize(this);
            m_plugInManager.PlugInEnabled -= new PlugInManager.PlugInManagerEventHandler(OnPlugInEnabled);
            m_plugInManager.PlugInDisabled -= new PlugInManager.PlugInManagerEventHandler(OnPlugInDisabled);
        }

        private void OnPlugInEnabled(PlugInManager sender, PlugInItem plugInItem)
        {
            try
            {
                // Items not flagged for merging are skipped, so enabling them leaves the menu
                // untouched.
                if (plugInItem.MergeIntoApplicationMenu)
                {
                    AddMenuItem(plugInItem);
                }
            }
            catch (Exception exc)
            {
                string message = "Cannot add plug-in: " + plugInItem.Name + " to menu structur ";
                message += "Reason: " + exc.Message;
                Trace.WriteLine("Exception when activating plug-in: " + message);
                // The wrapped exception propagates to the code that raised PlugInEnabled, keeping
                // the original as inner exception.
                throw new PlugInException(message, exc);
            }
        }

        private void OnPlugInDisabled(PlugInManager sender, PlugInItem plugInItem)
        {
            try
            {
                // Same flag check as on enable, so only items that were merged are removed.
                if (plugInItem.MergeIntoApplicationMenu)
                {
                    RemoveMenuItem(plugInItem);
                }
            }
            catch (Exception exc)
            {
                string message = "Cannot remove plug-in: " + plugInItem.Name + " from menu structur ";
                message += "Reason: " + exc.Message;
                Trace.WriteLine("Exception when deactivating plug-in: " + message);
                throw new PlugInException(message, exc);
            }
        }

        /// <summary>
        /// Subclasses create and remove the real menu entries; anything they throw is wrapped by
        /// the handlers above.
        /// </summary>
        public abstract void AddMenuItem(PlugInItem plugInItem);
        public abstract void RemoveMenuItem(PlugInItem plugInItem);
    }
}
