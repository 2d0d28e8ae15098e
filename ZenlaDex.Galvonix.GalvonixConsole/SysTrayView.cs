using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaDex.Galvonix.GalvonixConsole
{
    /// <summary>
    /// The console's icon in the system tray, with its menu: the integrations and whether they
    /// loaded, About, Configure and Exit.
    /// </summary>
    public sealed class SysTrayView : IDisposable
    {
        /// <summary>
        /// Handles a command of the tray menu.
        /// </summary>
        public delegate void RunEventHandler();

        #region private members

        private NotifyIcon m_NotifyIcon;
        private ContextMenu m_Menu;
        private int m_IntegrationCount;

        #endregion

        #region events

        /// <summary>Raised by the menu item About.</summary>
        public event RunEventHandler About;

        /// <summary>Raised by the menu item Configure.</summary>
        public event RunEventHandler Configure;

        /// <summary>Raised by the menu item Exit.</summary>
        public event RunEventHandler Exit;

        #endregion

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The tool tip of the icon, the console's name</param>
        /// <param name="visible">Whether the icon is shown</param>
        /// <param name="icon">The icon</param>
        public SysTrayView(string name, bool visible, Icon icon)
        {
            m_Menu = new ContextMenu();
            m_Menu.MenuItems.Add("-");
            m_Menu.MenuItems.Add("About", delegate { Raise(About); });
            m_Menu.MenuItems.Add("Configure", delegate { Raise(Configure); });
            m_Menu.MenuItems.Add("Exit", delegate { Raise(Exit); });

            m_NotifyIcon = new NotifyIcon();
            m_NotifyIcon.Text = name;
            m_NotifyIcon.Icon = icon;
            m_NotifyIcon.ContextMenu = m_Menu;
            m_NotifyIcon.Visible = visible;

            // The icon goes with the application, while its display is still open.
            Application.ApplicationExit += delegate { Dispose(); };
        }

        #endregion

        #region public methods

        /// <summary>
        /// Adds the entry of an integration to the menu, after those added before it.
        /// </summary>
        /// <param name="name">The integration's name</param>
        /// <param name="loaded">Whether the integration loaded</param>
        public void AddIntegration(string name, bool loaded)
        {
            MenuItem item = new MenuItem(name + (loaded ? " (loaded)" : " (not loaded)"));
            item.Checked = loaded;
            item.Enabled = false;
            m_Menu.MenuItems.Add(m_IntegrationCount++, item);
        }

        /// <summary>
        /// Removes the icon from the system tray.
        /// </summary>
        public void Dispose()
        {
            m_NotifyIcon.Visible = false;
            m_NotifyIcon.Dispose();
            m_Menu.Dispose();
        }

        #endregion

        #region private methods

        private static void Raise(RunEventHandler handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        #endregion
    }
}
