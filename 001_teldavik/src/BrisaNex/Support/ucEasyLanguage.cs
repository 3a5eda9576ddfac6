/*
 * Shows an easy-language help text: the control is a single button filling it, and a click uses
 * easyLanguageIndex to pick one of nine resource keys, looks that key up in the program's resource
 * table and shows the text in a message box titled with the button's caption.
 */
using System;
using System.Windows.Forms;

namespace BrisaNex.Support
{
    /// <summary>
    /// Easy-language help button. easyLanguageIndex picks one of the resource names
    /// (0 = easyLanguageDescription, 1..8 = easyLanguageDescription_1.._8); a click shows that text.
    /// </summary>
    public class ucEasyLanguage : UserControl
    {
        private Button button;

        public string easyLanguageDescription { get; set; }
        public string easyLanguageDescription_1 { get; set; }
        public string easyLanguageDescription_2 { get; set; }
        public string easyLanguageDescription_3 { get; set; }
        public string easyLanguageDescription_4 { get; set; }
        public string easyLanguageDescription_5 { get; set; }
        public string easyLanguageDescription_6 { get; set; }
        public string easyLanguageDescription_7 { get; set; }
        public string easyLanguageDescription_8 { get; set; }
        public int easyLanguageIndex { get; set; }

        public ucEasyLanguage()
        {
            this.button = new Button();
            // Filling the control lets the host set the button's size by sizing this control.
            this.button.Dock = DockStyle.Fill;
            this.button.Text = "Leichte Sprache";
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new EventHandler(this.button_Click);
            this.Controls.Add(this.button);
        }

        private void button_Click(object sender, EventArgs e)
        {
            // Index 0 is the unsuffixed name and 1 to 8 the suffixed ones. The array is rebuilt on
            // each click, so a changed name or index takes effect at the next click. The index
            // must stay within 0..8.
            string[] names = { easyLanguageDescription, easyLanguageDescription_1, easyLanguageDescription_2,
                easyLanguageDescription_3, easyLanguageDescription_4, easyLanguageDescription_5,
                easyLanguageDescription_6, easyLanguageDescription_7, easyLanguageDescription_8 };
            MessageBox.Show(teldavik.dns.Properties.Resources.ResourceManager.GetString(names[easyLanguageIndex]), this.button.Text);
        }
    }
}
