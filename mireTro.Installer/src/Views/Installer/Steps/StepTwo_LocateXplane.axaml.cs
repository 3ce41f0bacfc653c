/*
 * Avalonia control that loads its markup, then binds the supplied view model as its data context.
 */
using Avalonia;
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.Views.Installer.Steps
{
    public partial class StepTwo_LocateXplane : UserControl
    {
        public StepTwo_LocateXplane(StepTwo_LocateXplaneViewModel locateXplaneViewModel)
        {
            this.InitializeComponent();
            this.DataContext = locateXplaneViewModel;
        }

        /// <summary>
        /// This constructor skips InitializeComponent, so the control loads no markup and gets no
        /// data context.
        /// </summary>
        public StepTwo_LocateXplane()
        {
        }
    }
}
