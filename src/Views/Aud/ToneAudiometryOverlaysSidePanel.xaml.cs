using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for ToneAudiometryOverlaysSidePanel.xaml
    /// </summary>
    public partial class ToneAudiometryOverlaysSidePanel : UserControl
    {
        public ToneAudiometryOverlaysSidePanel(object context) 
        {
            // DataContext is set before InitializeComponent, so bindings created while loading the
            // XAML resolve against it at once.
            this.DataContext = context;
            this.InitializeComponent();
        }

        /// <summary>
        /// Parameterless constructor for the XAML designer and for XAML instantiation; the
        /// DataContext is then inherited or set later.
        /// </summary>
        public ToneAudiometryOverlaysSidePanel()
        {
            InitializeComponent();
        }
    }
}
