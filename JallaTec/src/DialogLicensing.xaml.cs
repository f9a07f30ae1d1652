using System.Windows;

namespace JallaTec.Dialog
{
    /// <summary>
    /// Asks for the licence code in TxtCode; ShowDialog gives true on Ok, false on Cancel or close.
    /// </summary>
    public partial class DialogLicensing : Window
    {
        public DialogLicensing()
        {
            InitializeComponent();
        }

        private void BttOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
