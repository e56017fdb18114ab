/*
 * Represents one past audiometry session in the overlay list. It turns the session's pure-tone
 * auto curves into legend view models and tracks whether the session is shown, previewed, visible
 * and highlighted. It also offers a command that hands the session to a copy callback. IsVisible
 * follows IsShown or IsPreview, and a preview also highlights the session; the owning controller
 * reacts to those two properties. A Reset of the session's data rebuilds the curves.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometrySessionOverlayViewModel : PropertyChangeHelper, INotifyPropertyChanged
    {
        private readonly ISession m_session;
        private readonly AudSettings m_audSettings;
        private bool m_isShown;
        private Color? m_overrideColor;
        private bool m_isPreview;
        private bool m_isVisible;
        private bool m_isHighlighted;
        private readonly List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();
        private bool m_copyToCurrentVisible = true;

        public AudiometrySessionOverlayViewModel(ISession session, AudSettings audSettings, Action<ISession> copyToCurrent)
        {
            m_session = session;
            m_audSettings = audSettings;
            // A session without pure-tone auto data gives an empty curve list rather than an
            // error. Curves start grey, and their colour is applied later through OverrideColor.
            var historyCurvesData = (IEnumerable<AudiometryCurveData>)session.FirstOrDefault(n => n.TestId == TestId.AudTonePureAuto);
            if (historyCurvesData != null)
            {
                foreach (var datum in historyCurvesData)
                {
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(datum, m_audSettings, null) { Color = Colors.Gray }));
                }
            }

            // Without a callback the command stays null and the copy button is hidden through
            // CopyToCurrentVisible.
            if (copyToCurrent == null)
            {
                CopyToCurrentVisible = false;
            }
            else
            {
                CopyToCurrentCommand = new ManualCommand(() => copyToCurrent(m_session));
            }
            m_session.CollectionChanged += OnSessionCollectionChanged;
        }

        private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Reset is handled; adds or removes on the session leave the current curves as
            // they are.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    m_curves.Clear();
                    // After a reset the curves are rebuilt in the colour OverrideColor holds, grey
                    // without one; a session left without pure tone data gives no curves.
                    var historyCurvesData = (IEnumerable<AudiometryCurveData>)m_session.FirstOrDefault(n => n.TestId == TestId.AudTonePureAuto);
                    if (historyCurvesData != null)
                    {
                        foreach (var datum in historyCurvesData)
                        {
                            m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(datum, m_audSettings, null) { Color = m_overrideColor ?? Colors.Gray }));
                        }
                    }
                    OnPropertyChanged(nameof(Curves));
                    break;
            }
        }

        public string Title
        {
            // Date and time are formatted with the current culture's short patterns and joined
            // with a space.
            get { return m_session.CreationDate.ToShortDateString() + " " + m_session.CreationDate.ToShortTimeString(); }
        }

        public bool IsShown
        {
            get { return m_isShown; }
            set
            {
                // Visibility is recomputed from both flags, so hiding a session that is being
                // previewed keeps it visible.
                if (SetProperty(value, ref m_isShown))
                {
                    IsVisible = m_isShown || m_isPreview;
                }
            }
        }

        public bool IsPreview
        {
            get { return m_isPreview; }
            set
            {
                // Visibility is recomputed the same way in both branches; only the highlight
                // differs. Trace: with IsShown true, starting a preview turns the highlight on,
                // and ending it turns the highlight off while IsVisible stays true.
                if (SetProperty(value, ref m_isPreview))
                {
                    if (m_isPreview)
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = true;
                    }
                    else
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = false;
                    }
                }
            }
        }

        public bool IsVisible
        {
            get { return m_isVisible; }
            set { SetProperty(value, ref m_isVisible); }
        }

        public bool IsHighlighted
        {
            get { return m_isHighlighted; }
            set { SetProperty(value, ref m_isHighlighted); }
        }

        public bool CopyToCurrentVisible
        {
            get { return m_copyToCurrentVisible; }
            set { SetProperty(value, ref m_copyToCurrentVisible); }
        }

        public IEnumerable<AudiogramLegendViewModel> Curves
        {
            get { return m_curves; }
        }

        public Color? OverrideColor
        {
            get { return m_overrideColor; }
            set
            {
                // Assigning the same colour returns early and does not touch the curves.
                if (m_overrideColor == value)
                {
                    return;
                }

                m_overrideColor = value;

                // Every current curve is recoloured; curves rebuilt by a later Reset take the
                // stored colour when they are created.
                foreach (var curve in m_curves)
                {
                    curve.CurveViewModel.Color = m_overrideColor;
                }
                OnPropertyChanged(nameof(OverrideColor));
            }
        }

        public Action<bool> PreviewSession
        {
            // Returns a delegate that forwards its argument to IsPreview, so a caller can drive
            // the preview without binding to the property.
            get { return isPreview => IsPreview = isPreview; }
        }

        public ICommand CopyToCurrentCommand { get; }
    }
}
