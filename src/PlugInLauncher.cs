using System;
using System.Diagnostics;
using NPIA = global::Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// Abstract base class for plugin launchers.
    /// </summary>
    public abstract class PlugInLauncher : IDisposable
    {
        #region Member Variables

        private PlugInManager m_plugInManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInLauncher"/> class.
        /// </summary>
        /// <param name="plugInManager">The plug In manager.</param>
        public PlugInLauncher(PlugInManager plugInManager)
        {
            m_plugInManager = plugInManager;

            // Through these handlers the manager holds a reference to this launcher, so the
            // launcher stays reachable and its finalizer cannot run until Dispose detaches them.
            m_plugInManager.PlugInActivated += new PlugInManager.PlugInManagerEventHandler(OnPlugInActivated);
            m_plugInManager.PlugInDeactivated += new PlugInManager.PlugInManagerEventHandler(OnPlugInDeactivated);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destructor, release resources
        /// </summary>
        ~PlugInLauncher()
        {
            Dispose();
        }

        #endregion Destructor

        #region Methods

        /// <summary>
        /// Abstract function which returns the creation mode used for plugins
        /// whose creation mode is "DefaultBehaviour"
        ///
        /// Implement this function in application.
        /// </summary>
        protected abstract NPIA.PlugInCreationMode GetDefaultCreationMode(PlugInItem plugInItem);

        /// <summary>
        /// Returns the visual style used for plugins whose visual style is "DefaultStyle"
        /// </summary>
        /// <param name="plugInItem">The plugin item.</param>
        /// <returns></returns>
        protected abstract NPIA.PlugInVisualStyle GetDefaultVisualStyle(PlugInItem plugInItem);

        /// <summary>
        /// Abstract function which defines how plugins get closed
        ///
        /// Implement this function in application.
        /// </summary>
        protected abstract void StopPlugIn(PlugInItem plugInItem);

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            // A newly created delegate removes the earlier one because delegates compare equal by
            // target and method. Removing a handler that is not attached does nothing, so a second
            // Dispose call only repeats the removal.
            m_plugInManager.PlugInActivated -= new PlugInManager.PlugInManagerEventHandler(OnPlugInActivated);
            m_plugInManager.PlugInDeactivated -= new PlugInManager.PlugInManagerEventHandler(OnPlugInDeactivated);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event Handler for initializing plugins.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="plugInItem"></param>
        void OnPlugInActivated(PlugInManager sender, PlugInItem plugInItem)
        {
            StartPlugIn(plugInItem);
        }

        /// <summary>
        /// Event Handler for finalizing plugins.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="plugInItem"></param>
        void OnPlugInDeactivated(PlugInManager sender, PlugInItem plugInItem)
        {
            StopPlugIn(plugInItem);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs on each activation through OnPlugInActivated. Any exception thrown inside the try,
        /// including an unsupported style, is handled here and does not reach the caller.
        /// </summary>
        public void StartPlugIn(PlugInItem plugInItem)
        {
            #region try

            try
            {
                NPIA.PlugInVisualStyle visualStyle = GetVisualStyle(plugInItem);

                // GetVisualStyle has already resolved DefaultStyle. If the override itself returns
                // DefaultStyle or any style not listed, the default case throws and the catch
                // below switches the item off.
                switch (visualStyle)
                {
                    case NPIA.PlugInVisualStyle.ModelessDialog:
                        {
                            StartModelessDialog(plugInItem);
                            break;
                        }
                    case NPIA.PlugInVisualStyle.ModalDialog:
                        {
                            StartModalDialog(plugInItem);
                            break;
                        }
                    case NPIA.PlugInVisualStyle.View:
                        {
                            StartView(plugInItem);
                            break;
                        }

                    // All five docking positions go to one method, and the position is not passed
                    // on to it.
                    case NPIA.PlugInVisualStyle.DockingViewLeft:
                    case NPIA.PlugInVisualStyle.DockingViewRight:
                    case NPIA.PlugInVisualStyle.DockingViewTop:
                    case NPIA.PlugInVisualStyle.DockingViewBottom:
                    case NPIA.PlugInVisualStyle.DockingViewAll:
                        {
                            StartDockingView(plugInItem);

                            break;
                        }
                    case NPIA.PlugInVisualStyle.None:
                        {
                            StartNoneVisualPlugIn(plugInItem);

                            break;
                        }
                    default:
                        {
                            throw new PlugInException("Plug-in: " + plugInItem.Name + " has an unknown visual style");
                        }
                }
            }
            #endregion

            #region catch

            catch (Exception e)
            {
                // e.ToString() includes the stack trace and every inner exception, so the trace
                // holds more than the message passed to listeners.
                Trace.WriteLine("Error launching Plug-in: " + plugInItem.Name + "\nAdditional Information:\n" + e.ToString());

                // The item is switched off before the launch error is raised, so listeners of
                // FirePlugInLaunchError already see it inactive.
                plugInItem.Active = false;

                String innerMostMessage = string.Empty;

                // Wrapped exceptions supply the reported text, down to two levels. A
                // PlugInException thrown directly, such as from the unsupported-style defaults
                // below, has no inner exception and reports its own message. An error wrapped three
                // deep reports the message of the second level.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        innerMostMessage = e.InnerException.InnerException.Message;
                    }
                    else
                    {
                        innerMostMessage = e.InnerException.Message;
                    }
                }
                else
                {
                    innerMostMessage = e.Message;
                }

                m_plugInManager.FirePlugInLaunchError(plugInItem, innerMostMessage);
            }
            #endregion
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Launch plugins as ModelessDialog
        ///
        /// Override this function in application if ModelessDialog style plugins
        /// are supported
        /// </summary>
        /// <param name="plugInItem"></param>
        protected virtual void StartModelessDialog(PlugInItem plugInItem)
        {
            // StartPlugIn catches this, switches the item off and reports this message.
            throw new PlugInException(
                "Cannot launch Plug-in: " +
                plugInItem.Name +
                " as Modeless dialog. Application doesn't support showning modeless dialogs");
        }

        /// <summary>
        /// Launches plugins as ModalDialog
        ///
        /// Override this function in application if ModalDialog style plugins
        /// are supported
        /// </summary>
        /// <param name="plugInItem">The plugin to launch</param>
        protected virtual void StartModalDialog(PlugInItem plugInItem)
        {
            throw new PlugInException(
                "Cannot launch Plug-in: " +
                plugInItem.Name +
                " as Modal dialog. Application doesn't support showing modal dialogs");
        }

        /// <summary>
        /// Launches plugins as mdi child view
        ///
        /// Override this function in application if mdi child view style plugins
        /// are supported
        /// </summary>
        /// <param name="plugInItem">The plugin to launch</param>
        protected virtual void StartView(PlugInItem plugInItem)
        {
            throw new PlugInException(
                "Cannot launch Plug-in: " +
                plugInItem.Name +
                " as View. Application doesn't support shown mdi child views");
        }

        /// <summary>
        /// Launches plugins as docking view
        ///
        /// Override this function in application if docking view style plugins
        /// are supported
        /// </summary>
        /// <param name="plugInItem">The plugin to launch</param>
        protected virtual void StartDockingView(PlugInItem plugInItem)
        {
            throw new PlugInException(
                "Cannot launch Plug-in: " +
                plugInItem.Name +
                " as View. Application doesn't support docking views");
        }

        /// <summary>
        /// Launches plugins which don't have visual style (Visual style == None)
        ///
        /// Override this function if non-visual plugins can be launched.
        /// </summary>
        /// <param name="plugInItem">The plugin to launch</param>
        protected virtual void StartNoneVisualPlugIn(PlugInItem plugInItem)
        {
            // A DefaultBehaviour item takes the creation mode that GetDefaultCreationMode gives.
            if (GetCreationMode(plugInItem) == NPIA.PlugInCreationMode.MultipleInstances)
            {
                plugInItem.CreateInstance();
            }
            else
            {
                // Only the effect of the Instance getter matters here; the value itself is
                // discarded.
                object o = plugInItem.Instance;
            }
        }

        protected NPIA.PlugInVisualStyle GetVisualStyle(PlugInItem plugInItem)
        {
            // Only DefaultStyle is handed to the application; any other value is returned
            // unchanged.
            if (plugInItem.VisualStyle == NPIA.PlugInVisualStyle.DefaultStyle)
            {
                return GetDefaultVisualStyle(plugInItem);
            }
            else
            {
                return plugInItem.VisualStyle;
            }
        }

        protected NPIA.PlugInCreationMode GetCreationMode(PlugInItem plugInItem)
        {
            // Only DefaultBehaviour is handed to the application; any other mode is returned
            // unchanged.
            if (plugInItem.CreationMode == NPIA.PlugInCreationMode.DefaultBehaviour)
            {
                return GetDefaultCreationMode(plugInItem);
            }
            else
            {
                return plugInItem.CreationMode;
            }
        }

        #endregion
    }
}
