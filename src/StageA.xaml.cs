using System.Windows.Controls;

namespace MA
{
    /// <summary>
    /// Interaction logic for StageA.xaml
    /// </summary>
    public partial class StageA : UserControl
    {
        public StageA()
        {
            // InitializeComponent builds the grid from StageA.xaml, and the named sections and
            // rulers exist only after it has run.
            InitializeComponent();
        }

    }
}
