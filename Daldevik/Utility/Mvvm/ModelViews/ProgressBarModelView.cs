namespace Daldevik.Utility.Mvvm.ModelViews
{
    /// <summary>
    /// One progress bar in a view model's ProgressModels: Value of Maximum, with Message as its
    /// caption and Title as its heading.
    /// </summary>
    public class ProgressBarModelView : ModelView
    {
        /// <summary>
        /// Customized: the caller sets Maximum and reports each step through UpdateProgress.
        /// </summary>
        public enum CountMode
        {
            Customized
        }

        public CountMode Mode { get => GetValue<CountMode>(nameof(Mode)); set => SetValue(value, nameof(Mode)); }
        public bool ShowProgress { get => GetValue<bool>(nameof(ShowProgress)); set => SetValue(value, nameof(ShowProgress)); }
        public int Maximum { get => GetValue<int>(nameof(Maximum)); set => SetValue(value, nameof(Maximum)); }
        public int Value { get => GetValue<int>(nameof(Value)); set => SetValue(value, nameof(Value)); }

        public void UpdateProgress(int value, string message)
        {
            Value = value;
            Message = message;
        }
    }
}
