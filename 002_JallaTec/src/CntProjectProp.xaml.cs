using System.Windows.Controls;

namespace JallaTec
{
    public partial class CntProjectProp : UserControl
    {
        /// <summary>
        /// No logic of its own; the content comes from the XAML.
        /// </summary>
        public CntProjectProp()
        {
            InitializeComponent();
        }
    }
}
