/*
 * Edits the single data point at one frequency of an audiometry curve, mirroring its status,
 * level, masking level and unmasked level in bindable properties. Setters write through to the
 * tracked point, and the point's own change notifications write back into the properties, so an
 * edit from either side shows in both. Entering a level creates and adds a point when none exists,
 * and clearing the level removes it. The curve's collection events keep the editor pointed at the
 * right point for its frequency as points come and go.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudometryDataPointEditorViewModel : BaseViewModel
    {
        private readonly int m_frequency;
        private readonly AudiometryCurveData m_audiometryCurveData;
        private AudStatus m_status;
        private int? m_level;
        private int? m_unmaskedLevel;
        private int? m_maskingLevel;
        private AudiometryDataPoint m_audiometryDataPoint;
        /// <summary>
        /// The statuses offered for selection; NotApplicable is not among them.
        /// </summary>
        private readonly List<AudStatus> m_statuses = new List<AudStatus> { AudStatus.SampleBeingTested, AudStatus.ResponseSelected, AudStatus.NoResponseTimeout, AudStatus.Forced };

        public AudometryDataPointEditorViewModel(int frequency, AudiometryCurveData audiometryCurveData)
        {
            m_frequency = frequency;
            m_audiometryCurveData = audiometryCurveData;
            // Subscribing before the first lookup means a point added later at this frequency is
            // picked up. If none exists yet, the properties keep their defaults until a level is
            // entered.
            m_audiometryCurveData.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
            AudiometryDataPoint = m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
        }

        private void OnAudiometryCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in args.NewItems.Cast<AudiometryDataPoint>())
                    {
                        // A new point at this frequency is taken when nothing is tracked, and a
                        // masked one replaces a tracked point; an unmasked one arriving while a
                        // point is tracked is ignored. The point the Level setter adds itself is
                        // already tracked, so reassigning it returns early.
                        if (newItem.Frequency == m_frequency &&
                            (m_audiometryDataPoint == null || newItem.IsMasked))
                        {
                            AudiometryDataPoint = newItem;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in args.OldItems.Cast<AudiometryDataPoint>())
                    {
                        // When the tracked point leaves the curve, the editor falls back to the
                        // first remaining point at this frequency, or to none.
                        if (oldItem == m_audiometryDataPoint)
                        {
                            AudiometryDataPoint = m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    AudiometryDataPoint = m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                // All five defined actions are listed above, so only an undefined action value
                // reaches this branch.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Each change on the tracked point is copied into the matching property, whose
                // setter returns early when the value already matches.
                case nameof(AudiometryDataPoint.Status):
                    Status = m_audiometryDataPoint.Status;
                    break;
                case nameof(AudiometryDataPoint.Level):
                    Level = m_audiometryDataPoint.Level;
                    break;
                case nameof(AudiometryDataPoint.MaskingLevel):
                    MaskingLevel = m_audiometryDataPoint.MaskingLevel;
                    break;
                case nameof(AudiometryDataPoint.UnmaskedLevel):
                    UnmaskedLevel = m_audiometryDataPoint.UnmaskedLevel;
                    break;
            }
        }

        public AudStatus Status
        {
            get { return m_status; }
            set
            {
                if (value == m_status)
                {
                    return;
                }

                m_status = value;

                if (m_audiometryDataPoint != null)
                {
                    m_audiometryDataPoint.Status = m_status;
                }

                OnPropertyChanged();
            }
        }

        public int Frequency
        {
            get { return m_frequency; }
        }

        public int? Level
        {
            get { return m_level; }
            set
            {
                if (value == m_level)
                {
                    return;
                }

                // Entering a level while the status is NotApplicable moves it to SampleBeingTested
                // first, so a point created below is not stored as not applicable.
                if (value != null && m_status == AudStatus.NotApplicable)
                {
                    Status = AudStatus.SampleBeingTested;
                }
                m_level = value;
                // Clearing the level removes the point from the curve and stops tracking it. The
                // status and masking values stay in the editor and are used for the next point
                // created.
                if (m_level == null)
                {
                    if (m_audiometryDataPoint != null)
                    {
                        m_audiometryCurveData.Remove(m_audiometryDataPoint);
                        AudiometryDataPoint = null;
                    }
                }
                else
                {
                    // The stored level is clamped to -10..120; 130 is stored as 120, and the field
                    // then shows the stored 120.
                    var level = Math.Max(-10, Math.Min(120, m_level.Value));
                    if (m_audiometryDataPoint == null)
                    {
                        // The point is tracked before it is added to the curve, so the Add
                        // notification finds it already tracked. Tracking it also copies its
                        // clamped values back into these properties.
                        AudiometryDataPoint = new AudiometryDataPoint
                        {
                            Frequency = m_frequency,
                            Level = level,
                            MaskingLevel = m_maskingLevel == null ? m_maskingLevel : Math.Max(-10, Math.Min(120, m_maskingLevel.Value)),
                            Status = m_status
                        };
                        m_audiometryCurveData.Add(m_audiometryDataPoint);
                    }
                    else
                    {
                        m_audiometryDataPoint.Level = level;
                    }
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike Level and MaskingLevel, the unmasked level is passed to the point without
        /// clamping.
        /// </summary>
        public int? UnmaskedLevel
        {
            get { return m_unmaskedLevel; }
            set
            {
                if (value == m_unmaskedLevel)
                {
                    return;
                }

                m_unmaskedLevel = value;
                if (m_audiometryDataPoint != null)
                {
                    m_audiometryDataPoint.UnmaskedLevel = m_unmaskedLevel;
                }
                OnPropertyChanged();
            }
        }

        public int? MaskingLevel
        {
            get { return m_maskingLevel; }
            set
            {
                if (value == m_maskingLevel)
                {
                    return;
                }

                m_maskingLevel = value;
                if (m_audiometryDataPoint != null)
                {
                    // Only the value written to the point is clamped to -10..120; null passes
                    // through as null.
                    m_audiometryDataPoint.MaskingLevel = m_maskingLevel == null ? m_maskingLevel : Math.Max(-10, Math.Min(120, m_maskingLevel.Value));
                }

                OnPropertyChanged();
            }
        }

        public List<AudStatus> Statuses
        {
            get { return m_statuses; }
        }

        /// <summary>
        /// Switching the tracked point moves the change subscription from the old point to the new
        /// one. Setting null only unsubscribes and leaves the properties holding the old point's
        /// values.
        /// </summary>
        private AudiometryDataPoint AudiometryDataPoint
        {
            get { return m_audiometryDataPoint; }
            set
            {
                if (m_audiometryDataPoint == value)
                {
                    return;
                }

                if (m_audiometryDataPoint != null)
                {
                    m_audiometryDataPoint.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
                }

                m_audiometryDataPoint = value;
                if (m_audiometryDataPoint != null)
                {
                    // Status is synced before Level so that the NotApplicable check in the Level
                    // setter sees the new point's status. All four values are synced before
                    // subscribing, so the write-backs these setters make do not come back through
                    // OnAudiometryDataPointPropertyChanged.
                    Status = m_audiometryDataPoint.Status;
                    Level = m_audiometryDataPoint.Level;
                    MaskingLevel = m_audiometryDataPoint.MaskingLevel;
                    UnmaskedLevel = m_audiometryDataPoint.UnmaskedLevel;
                    m_audiometryDataPoint.PropertyChanged += OnAudiometryDataPointPropertyChanged;
                }
            }
        }
    }
}
