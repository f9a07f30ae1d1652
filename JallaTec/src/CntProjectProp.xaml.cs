using System.Windows.Controls;

namespace JallaTec
{
    public partial class CntProjectProp : UserControl
    {
        /// <summary>
        /// The settings of the project and of its player gesture, bound in the XAML.
        /// </summary>
        public CntProjectProp()
        {
            InitializeComponent();
            CmbInput.ItemsSource = System.Enum.GetValues(typeof(Project.INPUT_TYPE));
        }
    }
}
