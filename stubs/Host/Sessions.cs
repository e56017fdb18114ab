// Stand-in for the suite's database and sessions: an in-memory client with its sessions, and sessions saved to and loaded from JSON files.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Microsoft.Win32;
using Seldavex.MvvmTools.Collections;

namespace SuiteHost
{
    /// <summary>
    /// The data sets of one module and ear; HasNewData turns true when a data set is added or reports new data.
    /// </summary>
    public class Session : ObservableCollection<IDataSet>, ISession
    {
        private bool m_hasNewData;

        public Session(ModuleId moduleId, Earside earside, DateTime creationDate, params IDataSet[] dataSets)
        {
            ModuleId = moduleId;
            Earside = earside;
            CreationDate = creationDate;
            foreach (var dataSet in dataSets)
            {
                Items.Add(dataSet);
            }
            new CollectionElementPropertyObserver<IDataSet>(this, (sender, args) =>
            {
                if (args.PropertyName == nameof(HasNewData) && ((IDataSet)sender).HasNewData)
                {
                    HasNewData = true;
                }
            });
            CollectionChanged += (sender, args) => HasNewData |= args.NewItems != null;
        }

        public ModuleId ModuleId { get; }

        public Earside Earside { get; }

        public DateTime CreationDate { get; }

        public string DeviceName { get; set; }

        public string DeviceSerial { get; set; }

        public bool HasNewData
        {
            get { return m_hasNewData; }
            private set
            {
                if (value && !m_hasNewData)
                {
                    m_hasNewData = true;
                    DatabaseManager.HasData = true;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasNewData)));
                }
            }
        }
    }

    /// <summary>
    /// The client selected in the suite, with the sessions saved for it.
    /// </summary>
    public class Client : IClient
    {
        public List<ISession> Sessions { get; } = new List<ISession>();

        IEnumerable<ISession> IClient.Sessions => Sessions;
    }

    /// <summary>
    /// The suite's database, held in memory.
    /// </summary>
    public class Database : IDatabase
    {
        public Client SelectedClient { get; } = new Client();

        IClient IDatabase.SelectedClient => SelectedClient;
    }

    /// <summary>
    /// Saves sessions' audiometry data to a JSON file and loads it back into the sessions of the same module and ear.
    /// </summary>
    public class FileExportImport : IFileExportImport
    {
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
        private readonly ITransducerManager m_transducerManager;

        public FileExportImport(ITransducerManager transducerManager)
        {
            m_transducerManager = transducerManager;
        }

        public void Save(List<ISession> sessions, string fileName)
        {
            var dialog = new SaveFileDialog { Filter = "Sessions (*.json)|*.json" };
            if (fileName == null && dialog.ShowDialog() != true)
            {
                return;
            }
            var data = sessions.Select(session => new SessionData
            {
                ModuleId = session.ModuleId,
                Earside = session.Earside,
                DataSets = session.OfType<AudiometryDataSet>().ToDictionary(dataSet => dataSet.TestId, dataSet => dataSet.Select(curve => new CurveData
                {
                    Earside = curve.Earside,
                    ThresholdType = curve.ThresholdType,
                    Transducer = curve.TransducerData?.Transducer?.Type,
                    Comment = curve.Comment,
                    Points = curve.ToList()
                }).ToList())
            });
            File.WriteAllText(fileName ?? dialog.FileName, JsonSerializer.Serialize(data, s_options));
        }

        public void Load(List<ISession> sessions)
        {
            var dialog = new OpenFileDialog { Filter = "Sessions (*.json)|*.json" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            foreach (var data in JsonSerializer.Deserialize<List<SessionData>>(File.ReadAllText(dialog.FileName), s_options))
            {
                var session = sessions.FirstOrDefault(s => s.ModuleId == data.ModuleId && s.Earside == data.Earside);
                if (session == null)
                {
                    continue;
                }
                session.Clear();
                foreach (var dataSetData in data.DataSets)
                {
                    var dataSet = new AudiometryDataSet(dataSetData.Key);
                    foreach (var curveData in dataSetData.Value)
                    {
                        var curve = dataSet.CreateCurve();
                        curve.Earside = curveData.Earside;
                        curve.ThresholdType = curveData.ThresholdType;
                        curve.Comment = curveData.Comment;
                        if (curveData.Transducer is TransducerType type)
                        {
                            curve.TransducerData = new TransducerData(m_transducerManager.GetTransducer(type));
                        }
                        curveData.Points.ForEach(curve.Add);
                        dataSet.Add(curve);
                    }
                    session.Add(dataSet);
                }
            }
        }

        private class SessionData
        {
            public ModuleId ModuleId { get; set; }

            public Earside Earside { get; set; }

            public Dictionary<TestId, List<CurveData>> DataSets { get; set; }
        }

        private class CurveData
        {
            public Earside Earside { get; set; }

            public ThresholdType ThresholdType { get; set; }

            public TransducerType? Transducer { get; set; }

            public string Comment { get; set; }

            public List<AudiometryDataPoint> Points { get; set; }
        }
    }
}
