/*
 * Shows a fixed-size modal dialog with one text box and OK and Cancel buttons, and returns the
 * typed line through GetTextResult. Enter and Escape act as OK and Cancel because the buttons are
 * the form's accept and cancel buttons.
 */
namespace FFXISwitchMon
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Small modal dialog asking for one line of text.
    /// </summary>
    public class fInputBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox tText;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public fInputBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ask for a text; it is only set when the dialog ends with OK.
        /// </summary>
        public static DialogResult GetTextResult(out string text)
        {
            // Set before the dialog opens, so a cancelled or closed dialog leaves the caller with
            // null.
            text = null;
            using (fInputBox box = new fInputBox())
            {
                DialogResult result = box.ShowDialog();
                if (result == DialogResult.OK)
                    text = box.tText.Text;
                return result;
            }
        }

        private void InitializeComponent()
        {
            this.tText = new System.Windows.Forms.TextBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tText
            // 
            this.tText.Location = new System.Drawing.Point(12, 12);
            this.tText.Name = "tText";
            this.tText.Size = new System.Drawing.Size(260, 20);
            // 
            // bOK
            // 
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(116, 42);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(197, 42);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            // 
            // fInputBox
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(284, 77);
            this.Controls.Add(this.tText);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fInputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Switch Monitor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
