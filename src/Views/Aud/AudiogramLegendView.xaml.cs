using System;
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    public partial class AudiogramLegendView : UserControl
    {
        /// <summary>
        /// Code-behind for the legend; the only logic moves keyboard focus into the comment popup
        /// when it opens.
        /// </summary>
        public AudiogramLegendView()
        {
            InitializeComponent();
        }

        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            // focus comment text box
            CommentTextBox.Focus();
        }
    }
}
