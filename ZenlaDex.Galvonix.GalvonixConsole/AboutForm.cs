/*
 * Builds a fixed-size dialog whose title and top label show the console's name and version, and
 * fills a two-column list with one row per integration, giving its name and version. The OK button
 * sets DialogResult and closes the form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ZenlaDex.Galvonix.GalvonixFramework;

namespace ZenlaDex.Galvonix.GalvonixConsole
{
    /// <summary>
    /// Shows the console's name and version and each integration with its version.
    /// </summary>
    public class AboutForm : Form
    {
        private System.Windows.Forms.Label labelConsole;
        private System.Windows.Forms.ListView listIntegrations;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnVersion;
        private System.Windows.Forms.Button buttonOK;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processName">The console's name</param>
        /// <param name="version">The console's version</param>
        /// <param name="integrations">The integrations (IIntegration)</param>
        public AboutForm(string processName, string version, ArrayList integrations)
        {
            // InitializeComponent must run first because labelConsole and listIntegrations stay
            // null until it creates them.
            InitializeComponent();
            Text = "About " + processName;
            labelConsole.Text = processName + " " + version;
            // Each element of integrations is cast to IIntegration, so an element of any other
            // type throws InvalidCastException. An empty list leaves the list view without rows.
            foreach (IIntegration integration in integrations)
            {
                listIntegrations.Items.Add(new ListViewItem(new string[] { integration.Name, integration.Version }));
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelConsole = new System.Windows.Forms.Label();
            this.listIntegrations = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnVersion = new System.Windows.Forms.ColumnHeader();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelConsole
            //
            this.labelConsole.AutoSize = true;
            this.labelConsole.Location = new System.Drawing.Point(12, 12);
            this.labelConsole.Name = "labelConsole";
            //
            // listIntegrations
            //
            this.listIntegrations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnName, this.columnVersion });
            this.listIntegrations.Location = new System.Drawing.Point(12, 36);
            this.listIntegrations.Name = "listIntegrations";
            this.listIntegrations.Size = new System.Drawing.Size(360, 150);
            this.listIntegrations.View = System.Windows.Forms.View.Details;
            this.columnName.Text = "Integration";
            this.columnName.Width = 240;
            this.columnVersion.Text = "Version";
            this.columnVersion.Width = 110;
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(297, 196);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += delegate { this.Close(); };
            //
            // AboutForm
            //
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(384, 231);
            this.Controls.Add(this.labelConsole);
            this.Controls.Add(this.listIntegrations);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AboutForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
