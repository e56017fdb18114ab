using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;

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
            // The comment box edits the curve's comment; bound here so that the box's XAML line stays as it was.
            CommentTextBox.SetBinding(TextBox.TextProperty, new Binding("CurveViewModel.AudiometryCurveData.Comment")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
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
