/*
 * Code-behind that only loads the control's markup; the context constructor sets DataContext
 * before InitializeComponent, so the bindings see that context as soon as the markup loads.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for ToneAudiometryDataEditorView.xaml
    /// </summary>
    public partial class ToneAudiometryDataEditorView : UserControl
    {
        public ToneAudiometryDataEditorView()
        {
            InitializeComponent();
        }

        public ToneAudiometryDataEditorView(object context)
        {
            this.DataContext = context;
            InitializeComponent();
        }
    }
}
