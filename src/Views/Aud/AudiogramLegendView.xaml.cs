using System;
using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;

namespace Modules.BaseModule.Views.Aud
{
    public partial class AudiogramLegendView : UserControl
    {
        /// <summary>
        /// Code-behind for the legend: it lists the curve's symbol and moves keyboard focus into the
        /// comment popup when it opens.
        /// </summary>
        public AudiogramLegendView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            // focus comment text box
            CommentTextBox.Focus();
        }

        /// <summary>
        /// Lists the curve's symbol: X for the left ear, O for the right.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var curve = (e.NewValue as AudiogramLegendViewModel)?.CurveViewModel?.AudiometryCurveData;
            Symbols.ItemsSource = curve == null ? null : new[] { new TextBlock { Text = curve.Earside == Earside.Left ? "X" : "O" } };
        }
    }
}
