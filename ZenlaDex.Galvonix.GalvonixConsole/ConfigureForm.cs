using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace ZenlaDex.Galvonix.GalvonixConsole
{
    /// <summary>
    /// Shows the console's configuration file and lets the user change and save it; log4net takes
    /// up the saved logging settings at once, the integrations at the console's next start.
    /// </summary>
    public class ConfigureForm : Form
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FileInfo m_ConfigFile;
        private System.Windows.Forms.TextBox textConfig;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonClose;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processName">The console's name</param>
        /// <param name="configFile">The console's configuration file</param>
        public ConfigureForm(string processName, FileInfo configFile)
        {
            InitializeComponent();
            m_ConfigFile = configFile;
            Text = processName + " - " + configFile.Name;
            textConfig.Text = File.ReadAllText(configFile.FullName);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            File.WriteAllText(m_ConfigFile.FullName, textConfig.Text);
            m_Log.InfoFormat("Saved {0}", m_ConfigFile.FullName);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textConfig = new System.Windows.Forms.TextBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // textConfig
            //
            this.textConfig.Location = new System.Drawing.Point(12, 12);
            this.textConfig.Multiline = true;
            this.textConfig.Name = "textConfig";
            this.textConfig.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textConfig.Size = new System.Drawing.Size(600, 380);
            this.textConfig.WordWrap = false;
            //
            // buttonSave
            //
            this.buttonSave.Location = new System.Drawing.Point(456, 402);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            //
            // buttonClose
            //
            this.buttonClose.Location = new System.Drawing.Point(537, 402);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += delegate { this.Close(); };
            //
            // ConfigureForm
            //
            this.ClientSize = new System.Drawing.Size(624, 437);
            this.Controls.Add(this.textConfig);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonClose);
            this.Name = "ConfigureForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
