/*
 * Code-behind for a side panel in which hovering a session row toggles a preview of that session:
 * entering calls PreviewSession(true) and leaving calls PreviewSession(false) on the row's
 * AudiometrySessionOverlayViewModel. Senders without that data context are ignored. The context
 * constructor sets DataContext before the markup loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Modules.BaseModule.ViewModels.Aud;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for ToneAudiometryOverlaysSidePanel.xaml
    /// </summary>
    public partial class ToneAudiometryOverlaysSidePanel : UserControl
    {
        public ToneAudiometryOverlaysSidePanel(object context) 
        {
            this.DataContext = context;
            this.InitializeComponent();
        }

        public ToneAudiometryOverlaysSidePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Previews the session under the pointer on the audiograms.
        /// </summary>
        private void Session_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as AudiometrySessionOverlayViewModel)?.PreviewSession(true);
        }

        /// <summary>
        /// Turns off the preview that Session_OnMouseEnter turned on for the same row.
        /// </summary>
        private void Session_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as AudiometrySessionOverlayViewModel)?.PreviewSession(false);
        }
    }
}
