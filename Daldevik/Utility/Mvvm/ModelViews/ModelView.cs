using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Daldevik.Database.Abstracts;
using Daldevik.Utility.Mvvm.Abstracts;
using Daldevik.Utility.Mvvm.ViewModels;
using Newtonsoft.Json;

namespace Daldevik.Utility.Mvvm.ModelViews
{
    /// <summary>
    /// Base of every view model and model view: display texts and flags, the wrapped model, the
    /// parent chain and the child list. The links (parent, view, token, lists) are plain
    /// properties, so they survive BindingBase.Clean, which drops the notifying values.
    /// </summary>
    public class ModelView : BindingBase
    {
        ObservableRangeCollection<ModelView> _children = new ObservableRangeCollection<ModelView>();

        /// <summary>
        /// Raised by Clean with null args (WeakEventManager subscribers cast the args to their own
        /// type), so views and child model views can unhook themselves.
        /// </summary>
        public event EventHandler CleanEvent;

        public string Title { get => GetValue<string>(nameof(Title)); set => SetValue(value, nameof(Title)); }
        public string Message { get => GetValue<string>(nameof(Message)); set => SetValue(value, nameof(Message)); }
        public string Hint { get => GetValue<string>(nameof(Hint)); set => SetValue(value, nameof(Hint)); }
        public bool Selected { get => GetValue<bool>(nameof(Selected)); set => SetValue(value, nameof(Selected)); }
        public bool IsBusy { get => GetValue<bool>(nameof(IsBusy)); set => SetValue(value, nameof(IsBusy)); }
        public bool IsVisible { get => GetValue<bool>(nameof(IsVisible)); set => SetValue(value, nameof(IsVisible)); }

        /// <summary>
        /// Free payload, e.g. the value a filter item stands for.
        /// </summary>
        public object DataContext { get => GetValue<object>(nameof(DataContext)); set => SetValue(value, nameof(DataContext)); }

        /// <summary>
        /// Rendered image bytes; set to null to free them.
        /// </summary>
        [JsonIgnore]
        public byte[] ImgBin { get => GetValue<byte[]>(nameof(ImgBin)); set => SetValue(value, nameof(ImgBin)); }

        [JsonIgnore]
        public AbsCore OriginalModel { get => GetValue<AbsCore>(nameof(OriginalModel)); set => SetValue(value, nameof(OriginalModel)); }

        [JsonIgnore]
        public ObservableRangeCollection<ModelView> Children
        {
            get => _children;
            set
            {
                _children = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        public int Count => Children.Count;

        [JsonIgnore]
        public ObservableRangeCollection<ProgressBarModelView> ProgressModels { get; set; } = new ObservableRangeCollection<ProgressBarModelView>();

        [JsonIgnore]
        public ViewModel ParentViewModel { get; set; }

        /// <summary>
        /// The model view that owns this one when it is not a ViewModel parent (e.g. the issue
        /// whose status is being set).
        /// </summary>
        [JsonIgnore]
        public ModelView ParentModelView { get; set; }

        [JsonIgnore]
        public FrameworkElement UiView { get; set; }

        [JsonIgnore]
        public CancellationTokenSource Token { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// The nearest ancestor of type T along the ParentViewModel chain, or null.
        /// </summary>
        public T GetParentViewModel<T>() where T : class
        {
            for (ModelView parent = ParentViewModel; parent != null; parent = parent.ParentViewModel)
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }

        public void SetParentViewModel(ViewModel parent)
        {
            ParentViewModel = parent;
        }

        /// <summary>
        /// Keeps the model to show; derived classes read it after calling the base.
        /// </summary>
        public virtual void Init(AbsCore model)
        {
            OriginalModel = model;
        }

        public virtual Task Reload()
        {
            return Task.CompletedTask;
        }

        public virtual ValidationResult Save()
        {
            return OriginalModel?.Save() ?? new ValidationResult();
        }

        public virtual bool IsAllGood(ValidationResult res)
        {
            return res.GetSeverity() < Severity.Critical;
        }

        /// <summary>
        /// Handler for a parent's CleanEvent: cleans this model view with its parent.
        /// </summary>
        public virtual void Clean(object sender, EventArgs e)
        {
            Clean();
        }

        /// <summary>
        /// Raises CleanEvent on the UI thread (its handlers are mostly views), then drops the
        /// notifying values and subscribers.
        /// </summary>
        public override void Clean()
        {
            var dispatcher = ViewModel.MainDispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(() => CleanEvent?.Invoke(this, null));
            else
                CleanEvent?.Invoke(this, null);
            base.Clean();
        }
    }
}
