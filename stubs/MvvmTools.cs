// Stand-in for the suite's MVVM library Seldavex.MvvmTools: observable collections, commands, view model bases and the service registry.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Common.SuiteTools;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}

namespace Seldavex.MvvmTools.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>
    {
    }

    /// <summary>
    /// Raises its changes on the thread that created it, so a view bound to it may be changed from any thread.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_context == null || m_context == SynchronizationContext.Current)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                m_context.Send(state => base.OnCollectionChanged(e), null);
            }
        }
    }

    /// <summary>
    /// Holds one converted item per source item that passes the filter, in the source's order, and follows the source's changes.
    /// </summary>
    public class ConverterObservableCollection<TSource, TTarget> : ObservableCollection<TTarget>
    {
        private readonly List<TSource> m_sourceItems = new List<TSource>();
        private readonly Func<TSource, TTarget> m_converter;
        private readonly Func<TSource, bool> m_filter;
        private IObservableCollection<TSource> m_source;

        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> converter)
            : this(source, converter, null)
        {
        }

        protected ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> converter, Func<TSource, bool> filter)
        {
            m_converter = converter;
            m_filter = filter;
            BaseObservableCollection = source;
        }

        public IObservableCollection<TSource> BaseObservableCollection
        {
            get { return m_source; }
            set
            {
                if (m_source != null)
                {
                    m_source.CollectionChanged -= OnSourceCollectionChanged;
                }
                m_source = value;
                if (m_source != null)
                {
                    m_source.CollectionChanged += OnSourceCollectionChanged;
                }
                Update();
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Brings the items in line with the source: items gone or filtered out are removed, the others keep their converted item.
        /// </summary>
        public void Update()
        {
            var wanted = m_source?.Where(item => m_filter == null || m_filter(item)).ToList() ?? new List<TSource>();
            for (int i = m_sourceItems.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(m_sourceItems[i]))
                {
                    m_sourceItems.RemoveAt(i);
                    RemoveAt(i);
                }
            }
            for (int i = 0; i < wanted.Count; i++)
            {
                int oldIndex = m_sourceItems.IndexOf(wanted[i], i);
                if (oldIndex == i)
                {
                    continue;
                }
                if (oldIndex > i)
                {
                    m_sourceItems.RemoveAt(oldIndex);
                    m_sourceItems.Insert(i, wanted[i]);
                    Move(oldIndex, i);
                }
                else
                {
                    m_sourceItems.Insert(i, wanted[i]);
                    Insert(i, m_converter(wanted[i]));
                }
            }
        }
    }

    /// <summary>
    /// The items of the source that pass the filter; the filter is applied again on Update.
    /// </summary>
    public class FilteredObservableCollection<T> : ConverterObservableCollection<T, T>
    {
        public FilteredObservableCollection(IObservableCollection<T> source, Func<T, bool> filter)
            : base(source, item => item, filter)
        {
        }
    }

    /// <summary>
    /// Hands the PropertyChanged events of every element of a collection, elements added later too, to one handler.
    /// </summary>
    public class CollectionElementPropertyObserver<T>
    {
        private readonly IObservableCollection<T> m_collection;
        private readonly PropertyChangedEventHandler m_handler;
        private readonly List<INotifyPropertyChanged> m_observed = new List<INotifyPropertyChanged>();

        public CollectionElementPropertyObserver(IObservableCollection<T> collection, PropertyChangedEventHandler handler)
        {
            m_collection = collection;
            m_handler = handler;
            m_collection.CollectionChanged += OnCollectionChanged;
            OnCollectionChanged(this, null);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var element in m_observed)
            {
                element.PropertyChanged -= m_handler;
            }
            m_observed.Clear();
            m_observed.AddRange(m_collection.OfType<INotifyPropertyChanged>());
            foreach (var element in m_observed)
            {
                element.PropertyChanged += m_handler;
            }
        }
    }
}

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command whose executable state is asked again only when Update is called.
    /// </summary>
    public class ManualCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public ManualCommand(Action execute, Func<bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => m_canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => m_execute();

        public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class Command : ManualCommand
    {
        public Command(Action execute) : base(execute)
        {
        }
    }

    /// <summary>
    /// A command that hands its parameter, or the type's default when it is of another type, to the action.
    /// </summary>
    public class GenericManualCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public GenericManualCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_execute(parameter is T value ? value : default);

        public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class GenericCommand<T> : GenericManualCommand<T>
    {
        public GenericCommand(Action<T> execute) : base(execute)
        {
        }
    }
}

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IBusyCursorService
    {
        void StartBusy();
    }
}

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class PropertyChangeHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs; returns whether it did.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class BaseViewModel : PropertyChangeHelper
    {
        private FrameworkElement m_view;

        /// <summary>
        /// The view, built once by GenerateView when first read.
        /// </summary>
        public FrameworkElement View => m_view ?? (m_view = GenerateView());

        protected virtual FrameworkElement GenerateView() => null;
    }

    /// <summary>
    /// A view model shown in a dialog window; CloseCommand closes it with the ButtonType it is given.
    /// </summary>
    public class BaseDialogViewModel : BaseViewModel
    {
        private ButtonType m_result = ButtonType.Cancel;

        public BaseDialogViewModel()
        {
            CloseCommand = new GenericManualCommand<ButtonType>(result => Result = result);
        }

        public string Title { get; set; }

        public object Icon { get; set; }

        public bool ScrollOnOverflow { get; set; } = true;

        public ButtonType Result
        {
            get { return m_result; }
            set
            {
                m_result = value;
                OnPropertyChanged();
            }
        }

        public ICommand CloseCommand { get; }
    }

    public static class KeyboardHelper
    {
        public static bool IsCtrlDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;

        public static bool IsShiftDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
    }
}

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// The registry of services: the host registers one instance per type, and the module resolves it.
    /// </summary>
    public static class SeldavexServiceProvider
    {
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static void Register<T>(T service) => s_services[typeof(T)] = service;

        public static T Resolve<T>() => s_services.TryGetValue(typeof(T), out var service) ? (T)service : default;
    }
}
