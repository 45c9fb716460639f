/*
 * Builds the control's XAML content and binds it to a new capture-procedure view model.
 */
using System.Windows.Controls;
using ModuleLandingPage.ViewModels;

namespace ModuleLandingPage.Views
{
    /// <summary>
    /// Interaction logic for ViewCaptureProcedure.xaml
    /// </summary>
    public partial class ViewCaptureProcedure : UserControl
    {
        
        public ViewCaptureProcedure()
        {
            InitializeComponent();
            // Each instance gets its own view model, whose constructor loads the COM ports and
            // saved settings and starts the port-polling timer.
            DataContext = new ViewCaptureProcedureViewModel();
        }
        
    }
}
