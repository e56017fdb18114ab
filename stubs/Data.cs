// Stand-in for the suite's data library Common.Data: the audiometry data model and the database facade.
using System;
using System.ComponentModel;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Aud.Common
{
    public interface ICurveData
    {
    }

    public class TransducerData
    {
        public TransducerData(ITransducer transducer, Earside? earside = null)
        {
            Transducer = transducer;
            Earside = earside;
        }

        public ITransducer Transducer { get; }

        public Earside? Earside { get; }
    }
}

namespace Common.Data.Aud.Audiometry
{
    public class AudiometryDataPoint : PropertyChangeHelper
    {
        private int m_frequency;
        private int m_level;
        private int? m_maskingLevel;
        private int? m_unmaskedLevel;
        private AudStatus m_status;

        public int Frequency
        {
            get { return m_frequency; }
            set { SetProperty(value, ref m_frequency); }
        }

        public int Level
        {
            get { return m_level; }
            set { SetProperty(value, ref m_level); }
        }

        public int? MaskingLevel
        {
            get { return m_maskingLevel; }
            set { SetProperty(value, ref m_maskingLevel); }
        }

        public int? UnmaskedLevel
        {
            get { return m_unmaskedLevel; }
            set { SetProperty(value, ref m_unmaskedLevel); }
        }

        public AudStatus Status
        {
            get { return m_status; }
            set { SetProperty(value, ref m_status); }
        }

        public bool IsMasked => m_maskingLevel != null;
    }

    /// <summary>
    /// One curve of an audiogram: its points, and the ear, threshold type and transducer it was measured with.
    /// A change of a point is raised as a change of the curve's items.
    /// </summary>
    public class AudiometryCurveData : ObservableCollection<AudiometryDataPoint>, ICurveData, ICloneable
    {
        private Earside m_earside;
        private ThresholdType m_thresholdType;
        private TransducerData m_transducerData;
        private string m_comment;

        public AudiometryCurveData()
        {
            new CollectionElementPropertyObserver<AudiometryDataPoint>(this, (sender, args) => OnPropertyChanged(new PropertyChangedEventArgs("Item[]")));
        }

        public Earside Earside
        {
            get { return m_earside; }
            set { Set(value, ref m_earside, nameof(Earside)); }
        }

        public ThresholdType ThresholdType
        {
            get { return m_thresholdType; }
            set { Set(value, ref m_thresholdType, nameof(ThresholdType)); }
        }

        public TransducerData TransducerData
        {
            get { return m_transducerData; }
            set { Set(value, ref m_transducerData, nameof(TransducerData)); }
        }

        public string Comment
        {
            get { return m_comment; }
            set { Set(value, ref m_comment, nameof(Comment)); }
        }

        public bool IsReadOnly { get; set; }

        private void Set<T>(T value, ref T field, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public object Clone()
        {
            var clone = new AudiometryCurveData { Earside = Earside, ThresholdType = ThresholdType, TransducerData = TransducerData, Comment = Comment, IsReadOnly = IsReadOnly };
            foreach (var point in this)
            {
                clone.Add(new AudiometryDataPoint
                {
                    Frequency = point.Frequency,
                    Level = point.Level,
                    MaskingLevel = point.MaskingLevel,
                    UnmaskedLevel = point.UnmaskedLevel,
                    Status = point.Status
                });
            }
            return clone;
        }
    }

    /// <summary>
    /// The curves of one test; any change of a curve marks the set as holding new data.
    /// </summary>
    public class AudiometryDataSet : ObservableCollection<AudiometryCurveData>, IDataSet
    {
        private bool m_hasNewData;

        public AudiometryDataSet(TestId testId = TestId.Simple)
        {
            TestId = testId;
            new CollectionElementPropertyObserver<AudiometryCurveData>(this, (sender, args) => HasNewData = true);
            CollectionChanged += (sender, args) => HasNewData = true;
        }

        public TestId TestId { get; }

        public bool HasNewData
        {
            get { return m_hasNewData; }
            set
            {
                if (m_hasNewData != value)
                {
                    m_hasNewData = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasNewData)));
                }
            }
        }

        /// <summary>
        /// Makes a curve for this set; the caller adds it once it is filled in.
        /// </summary>
        public AudiometryCurveData CreateCurve() => new AudiometryCurveData();
    }
}

namespace Common.Data.Common
{
    /// <summary>
    /// What the suite's database can do, set by the host, and whether the current sessions hold data.
    /// </summary>
    public static class DatabaseManager
    {
        private static bool s_hasData;

        public static event PropertyChangedEventHandler DatabaseManagerPropertyChanged;

        public static bool SupportDataSave { get; set; }

        public static bool IsJournalSupported { get; set; }

        public static bool CanSave { get; set; }

        public static bool HasData
        {
            get { return s_hasData; }
            set
            {
                s_hasData = value;
                DatabaseManagerPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(HasData)));
            }
        }
    }
}

namespace Common.Data.Helpers
{
    public static class AudiometryExtensions
    {
        /// <summary>
        /// The ear of a slot: 0 left, 1 right, 2 both.
        /// </summary>
        public static Earside ToEarside(this int index) => (Earside)index;

        public static bool IsMclUcl(this ThresholdType thresholdType) => thresholdType == ThresholdType.Mcl || thresholdType == ThresholdType.Ucl;
    }
}
