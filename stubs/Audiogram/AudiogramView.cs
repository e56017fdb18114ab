// Plain stand-in for the suite UI library's audiogram renderer: draws the curves of one ear and hands clicks to the store view model.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;

namespace Common.SelviTixUiElements.Module.Views.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// An audiogram of the DataContext's AudiogramGraphViewModel: frequency on a log axis 125-8000 Hz, level -10-120 dB
    /// growing downward. A left click stores a point, a right click deletes one.
    /// </summary>
    public class AudiogramView : FrameworkElement
    {
        private const double MinFrequency = 125, MaxFrequency = 8000, MinLevel = -10, MaxLevel = 120;
        private static readonly int[] s_frequencies = { 125, 250, 500, 1000, 2000, 4000, 8000 };
        private readonly List<object> m_watched = new List<object>();
        private AudiogramGraphViewModel m_graph;

        public AudiogramView()
        {
            MinWidth = 200;
            MinHeight = 200;
            DataContextChanged += (sender, args) => Watch(args.NewValue as AudiogramGraphViewModel);
        }

        private IEnumerable<AudiogramCurveViewModel> AllCurves =>
            (m_graph?.DataViewModel?.AudiogramCurveViewModels ?? Enumerable.Empty<AudiogramCurveViewModel>())
            .Concat(m_graph?.DataViewModel?.OverlayAudiogramCurveViewModels ?? Enumerable.Empty<AudiogramCurveViewModel>());

        /// <summary>
        /// Hooks the two curve collections, every curve and its points; any change hooks them all again and redraws.
        /// </summary>
        private void Watch(AudiogramGraphViewModel graph)
        {
            foreach (var item in m_watched)
            {
                if (item is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged -= OnChanged;
                }
                if (item is INotifyPropertyChanged notifier)
                {
                    notifier.PropertyChanged -= OnChanged;
                }
            }
            m_watched.Clear();
            m_graph = graph;
            m_watched.Add(m_graph?.DataViewModel?.AudiogramCurveViewModels);
            m_watched.Add(m_graph?.DataViewModel?.OverlayAudiogramCurveViewModels);
            foreach (var curve in AllCurves)
            {
                m_watched.Add(curve);
                m_watched.Add(curve.AudiometryCurveData);
            }
            foreach (var item in m_watched)
            {
                if (item is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged += OnChanged;
                }
                if (item is INotifyPropertyChanged notifier)
                {
                    notifier.PropertyChanged += OnChanged;
                }
            }
            InvalidateVisual();
        }

        private void OnChanged(object sender, EventArgs e)
        {
            Watch(m_graph);
        }

        private Point ToScreen(double frequency, double level)
        {
            return new Point(
                ActualWidth * Math.Log(frequency / MinFrequency) / Math.Log(MaxFrequency / MinFrequency),
                ActualHeight * (level - MinLevel) / (MaxLevel - MinLevel));
        }

        private Point ToValue(Point position)
        {
            return new Point(
                MinFrequency * Math.Pow(MaxFrequency / MinFrequency, position.X / ActualWidth),
                MinLevel + (MaxLevel - MinLevel) * position.Y / ActualHeight);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var gridPen = new Pen(Brushes.LightGray, 1);
            dc.DrawRectangle(Brushes.Transparent, gridPen, new Rect(RenderSize));
            foreach (var frequency in s_frequencies)
            {
                dc.DrawLine(gridPen, ToScreen(frequency, MinLevel), ToScreen(frequency, MaxLevel));
            }
            for (var level = MinLevel; level <= MaxLevel; level += 10)
            {
                dc.DrawLine(gridPen, ToScreen(MinFrequency, level), ToScreen(MaxFrequency, level));
            }
            if (m_graph == null)
            {
                return;
            }
            foreach (var curve in AllCurves.Where(c => m_graph.Earside == Earside.Both || c.AudiometryCurveData.Earside == m_graph.Earside))
            {
                var color = curve.Color ?? (curve.AudiometryCurveData.Earside == Earside.Left ? Colors.Blue : Colors.Red);
                var pen = new Pen(new SolidColorBrush(color), curve.IsHighlighted ? 3 : 1);
                var points = curve.AudiometryCurveData.OrderBy(p => p.Frequency).Select(p => ToScreen(p.Frequency, p.Level)).ToList();
                for (int i = 0; i < points.Count; i++)
                {
                    dc.DrawEllipse(null, pen, points[i], 4, 4);
                    if (i > 0)
                    {
                        dc.DrawLine(pen, points[i - 1], points[i]);
                    }
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            m_graph?.StoreViewModel?.StorePoint(ToValue(e.GetPosition(this)), m_graph.Earside);
            e.Handled = true;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            var point = ToValue(e.GetPosition(this));
            if (m_graph?.StoreViewModel?.CanDeletePoint(point, m_graph.Earside) == true)
            {
                m_graph.StoreViewModel.DeletePoint(point, m_graph.Earside);
            }
            e.Handled = true;
        }
    }
}
