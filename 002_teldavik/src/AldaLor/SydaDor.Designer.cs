namespace AldaLor
{
    partial class SydaDor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.ServiceName = "teldavikds";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
        }

        private System.Diagnostics.EventLog eventLog1;
    }
}
