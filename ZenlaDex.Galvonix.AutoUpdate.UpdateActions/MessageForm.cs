/*
 * Provides a modal dialog that replaces a standard message box and can close itself after a set
 * number of seconds. The constructor renders the icon into a bitmap and labels two buttons for the
 * requested set. When a duration is given, it starts a one-shot timer whose handler presses the
 * second button. Both click handlers combine the pressed button with the button set to pick a
 * DialogResult, then close the form. The timer sits in the component container, so the form's
 * Dispose also disposes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Timers;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    public class MessageForm : Form
    {
        private delegate void ClickOnYesButtonCallBack();
        private delegate void ClickOnNoButtonCallBack();

        /// <summary>
        /// Kept so that the click handlers know which DialogResult each button stands for.
        /// </summary>
        private MessageBoxButtons mButtons;
        private int mTimeToShow;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureIcon;

        public MessageForm(string text, string caption, MessageBoxButtons buttons, Icon icon, int timeToShow)
        {
            InitializeComponent();
            mButtons = buttons;
            mTimeToShow = timeToShow;

            //Create a bitmap with the same size as icon
            Bitmap iconBitmap = new Bitmap(icon.Width, icon.Height);
            //Create a graphics object for drawing in memory
            Graphics g = Graphics.FromImage(iconBitmap);
            // The icon is drawn into a bitmap because PictureBox.Image takes an Image, and an Icon
            // is not one.
            g.DrawIcon(icon, 0, 0);
            //Dispose g as we don't need it anymore
            g.Dispose();

            pictureIcon.Image = iconBitmap;

			//Initialize buttons based on the requested style
			switch (buttons) {
                case MessageBoxButtons.YesNo:
                    button1.Text = "Yes";
                    button2.Text = "No";
                    break;
                case MessageBoxButtons.OKCancel:
                    button1.Text = "OK";
                    button2.Text = "Cancel";
                    break;
                // With a single OK, the first button is hidden and the second one carries OK, so
                // the timer's press on the second button still yields OK.
                case MessageBoxButtons.OK:
                    button1.Text = "OK";
                    button2.Text = "OK";
                    button1.Visible = false;
                    break;
            }

            label1.Text = text;
            Text = caption;

            // Any value other than -1 is taken as seconds, so 0 or other negatives also reach the
            // timer.
            if (mTimeToShow != -1)
            {
                System.Timers.Timer aTimer = new System.Timers.Timer();
                aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                // Converts seconds to milliseconds; for example, 30 becomes 30000.
                aTimer.Interval = (mTimeToShow * 1000);
                // fires once, and is disposed with the form
                aTimer.AutoReset = false;
                // The container is created only here, so it stays null when there is no countdown,
                // which is why Dispose checks it before use.
                components = new System.ComponentModel.Container();
                components.Add(aTimer);
                aTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Without a SynchronizingObject, System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so the handler goes through ClickOnNoButton, which moves the click onto the UI
        /// thread.
        /// </summary>
        private void OnTimedEvent(Object src, ElapsedEventArgs e) {
            ClickOnNoButton();
        }

        public void ClickOnYesButton() {
            if (button1.InvokeRequired)
            {
                // Invoke runs this same method again on the UI thread, where InvokeRequired is
                // false and the click is performed.
                ClickOnYesButtonCallBack d = new ClickOnYesButtonCallBack(ClickOnYesButton);
                Invoke(d);
            } else {
                button1.PerformClick();
            }
        }

        public void ClickOnNoButton() {
            if (button2.InvokeRequired)
            {
                // Same marshalling as ClickOnYesButton; this is the path the timer takes.
                ClickOnNoButtonCallBack d = new ClickOnNoButtonCallBack(ClickOnNoButton);
                Invoke(d);
            } else {
                button2.PerformClick();
            }
        }

       
        void button1_Click(object sender, EventArgs e) {

            // Only the two-button sets assign a result here, because in OK mode this button is
            // hidden.
            switch (mButtons)
            {
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.Yes;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.OK;
                    break;
            }
            this.Close();
        }

        /// <summary>
        /// A timeout also arrives here, so it counts as No or Cancel for the two-button sets and as
        /// OK for the single-button set.
        /// </summary>
        void button2_Click(object sender, EventArgs e) {
            switch (mButtons)
            {
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.OK:
                    this.DialogResult = DialogResult.OK;
                    break;
            }
            this.Close();
        }
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is non-null only when a countdown timer was created, and disposing it
            // stops and releases that timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }		
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Gray;
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(391, 77);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Yes";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.Gray;
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.Location = new System.Drawing.Point(487, 77);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "No";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(77, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(324, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "The test.xml update is ready to install. Do you want to install it now?";
            // 
            // pictureIcon
            // 
            this.pictureIcon.Location = new System.Drawing.Point(13, 26);
            this.pictureIcon.Name = "pictureIcon";
            this.pictureIcon.Size = new System.Drawing.Size(58, 41);
            this.pictureIcon.TabIndex = 3;
            this.pictureIcon.TabStop = false;
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlText;
            this.ClientSize = new System.Drawing.Size(577, 109);
            this.Controls.Add(this.pictureIcon);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "MessageForm";
            this.Text = "Install now?";
            ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }    
}
