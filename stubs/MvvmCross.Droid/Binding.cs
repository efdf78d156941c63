// Stand-in for MvvmCross 3 (Android part): Cirrious.MvvmCross.Binding.Droid.*: the Android binding context whose
// LayoutInflater factory reads local:MvxBind / local:MvxItemTemplate, the default Android target bindings, and
// MvxListView / MvxAdapter with item templates bound to each row's item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.ExtensionMethods;

namespace Cirrious.MvvmCross.Binding.Droid
{
    // What the setup hands to the binding inflater, and the default Android target bindings.
    internal static class MvxAndroidBindingBuilder
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();
        private static bool _defaultsRegistered;

        public static IDictionary<string, string> ViewNamespaceAbbreviations { get; set; } = new Dictionary<string, string>();
        public static IList<Assembly> ViewAssemblies { get; set; } = new List<Assembly>();

        /// <summary>
        /// Only seven target names are registered here (Click, LongClick, Visible, Hidden, Text,
        /// Checked, SelectedItem), and Button is the only type given a default name, whereas
        /// MvvmCross's Android binding builder registers many more target bindings and default
        /// names. Because the flag is static, only the first registry passed in during a process
        /// receives them; any later registry gets none.
        /// </summary>
        public static void RegisterDefaults(MvxTargetBindingFactoryRegistry registry)
        {
            if (_defaultsRegistered) return;
            _defaultsRegistered = true;
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Click", v => new MvxViewClickBinding(v, false)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("LongClick", v => new MvxViewClickBinding(v, true)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Visible", v => new MvxSetterBinding<View, bool>(v, (x, b) => x.Visibility = b ? ViewStates.Visible : ViewStates.Gone)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Hidden", v => new MvxSetterBinding<View, bool>(v, (x, b) => x.Visibility = b ? ViewStates.Gone : ViewStates.Visible)));
            registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("Text", v => new MvxTextViewTextBinding(v)));
            registry.RegisterFactory(new MvxCustomBindingFactory<CompoundButton>("Checked", v => new MvxCompoundButtonCheckedBinding(v)));
            registry.RegisterFactory(new MvxCustomBindingFactory<MvxListView>("SelectedItem", v => new MvxListViewSelectedItemBinding(v)));
            registry.RegisterDefaultName(typeof(Button), "Click");
        }

        // "Mvx.MvxListView" / "cc.X" through the abbreviations, or a full type name, in the view assemblies; null if none.
        public static Type FindViewType(string name)
        {
            lock (ViewTypes) if (ViewTypes.TryGetValue(name, out var known)) return known;
            var dot = name.IndexOf('.');
            if (dot < 0) return null;
            var fullName = ViewNamespaceAbbreviations.TryGetValue(name.Substring(0, dot), out var ns) ? ns + name.Substring(dot) : name;
            var type = ViewAssemblies.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
            lock (ViewTypes) ViewTypes[name] = type;
            return type;
        }

        // Value of an app attribute by local name, whatever its namespace prefix (local:MvxBind, app:MvxBind ...).
        public static string Attribute(IAttributeSet attrs, string localName)
            => attrs?.Attributes.FirstOrDefault(kv => kv.Key == localName || kv.Key.EndsWith(":" + localName, StringComparison.Ordinal)).Value;

        public static int ReadTemplateId(Context context, IAttributeSet attrs)
            => Attribute(attrs, "MvxItemTemplate") is { } value ? context.Resources.GetIdentifier(value, null, null) : 0;

        public static void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Application.SynchronizationContext.Post(_ => action(), null);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        LayoutInflater LayoutInflater { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    // A binding context that inflates layouts and binds every view's MvxBind to its DataContext.
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        [ThreadStatic] private static MvxAndroidBindingContext _current;
        private readonly Context _context;

        public MvxAndroidBindingContext(Context context, LayoutInflater layoutInflater, object dataContext = null) : base(dataContext)
        {
            _context = context;
            LayoutInflater = layoutInflater;
        }

        // The context whose layout is being inflated on this thread (adapters created from XML take it).
        internal static MvxAndroidBindingContext Current => _current;

        public LayoutInflater LayoutInflater { get; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public virtual View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = LayoutInflater.CloneInContext(_context);
            inflater.Factory = new MvxBindingLayoutInflaterFactory(this, inflater);
            var previous = _current;
            _current = this;
            try { return inflater.Inflate(resourceId, viewGroup, attachToRoot); }
            finally { _current = previous; }
        }
    }

    // Creates each element (abbreviated or full C# type names first, else as the Android inflater does) and binds its MvxBind.
    internal sealed class MvxBindingLayoutInflaterFactory : LayoutInflater.IFactory
    {
        private readonly IMvxAndroidBindingContext _bindingContext;
        private readonly LayoutInflater _inflater;

        public MvxBindingLayoutInflaterFactory(IMvxAndroidBindingContext bindingContext, LayoutInflater inflater)
        {
            _bindingContext = bindingContext;
            _inflater = inflater;
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            var type = MvxAndroidBindingBuilder.FindViewType(name);
            var ctor = type?.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                       ?? (type == null ? null : throw new InflateException("Binary XML file: " + type.FullName + " has no (Context, IAttributeSet) constructor"));
            var view = ctor != null ? (View)ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { context, attrs }, null) : _inflater.CreateView(name, null, attrs);
            var bindings = MvxAndroidBindingBuilder.Attribute(attrs, "MvxBind");
            if (!string.IsNullOrWhiteSpace(bindings)) _bindingContext.AddBindings(view, bindings);
            return view;
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    // Base of Android target bindings: values reach the view on the UI thread.
    public abstract class MvxAndroidTargetBinding : MvxTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target) { }

        public override void SetValue(object value) => MvxAndroidBindingBuilder.RunOnUiThread(() => base.SetValue(value));
    }

    internal sealed class MvxSetterBinding<TView, TValue> : MvxAndroidTargetBinding where TView : class
    {
        private readonly Action<TView, TValue> _set;

        public MvxSetterBinding(TView view, Action<TView, TValue> set) : base(view)
        {
            _set = set;
        }

        public override Type TargetType => typeof(TValue);

        protected override void SetValueImpl(object target, object value) => _set((TView)target, (TValue)value);
    }

    // Click / LongClick: runs the bound ICommand; for Click its CanExecute drives Enabled.
    internal sealed class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        private readonly bool _longClick;
        private ICommand _command;

        public MvxViewClickBinding(View view, bool longClick) : base(view)
        {
            _longClick = longClick;
            if (longClick) view.LongClick += OnLongClick;
            else view.Click += OnClick;
        }

        private View View => (View)Target;

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null) _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = value as ICommand;
            if (_command != null) _command.CanExecuteChanged += OnCanExecuteChanged;
            RefreshEnabled();
        }

        private void RefreshEnabled()
        {
            if (!_longClick) View.Enabled = _command != null && _command.CanExecute(null);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e) => MvxAndroidBindingBuilder.RunOnUiThread(RefreshEnabled);

        private void Execute()
        {
            if (_command != null && _command.CanExecute(null)) _command.Execute(null);
        }

        private void OnClick(object sender, EventArgs e) => Execute();

        private void OnLongClick(object sender, View.LongClickEventArgs e)
        {
            Execute();
            e.Handled = true;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (_command != null) _command.CanExecuteChanged -= OnCanExecuteChanged;
            View.Click -= OnClick;
            View.LongClick -= OnLongClick;
        }
    }

    // Text: one-way on a TextView, two-way on an EditText.
    internal sealed class MvxTextViewTextBinding : MvxAndroidTargetBinding
    {
        private bool _setting;

        public MvxTextViewTextBinding(TextView view) : base(view)
        {
            view.TextChanged += OnTextChanged;
        }

        public override Type TargetType => typeof(string);
        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            _setting = true;
            try { ((TextView)target).Text = (string)value; }
            finally { _setting = false; }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_setting) FireValueChanged(((TextView)Target).Text);
        }

        protected override void Dispose(bool isDisposing) => ((TextView)Target).TextChanged -= OnTextChanged;
    }

    internal sealed class MvxCompoundButtonCheckedBinding : MvxAndroidTargetBinding
    {
        private bool _setting;

        public MvxCompoundButtonCheckedBinding(CompoundButton view) : base(view)
        {
            view.CheckedChange += OnCheckedChange;
        }

        public override Type TargetType => typeof(bool);
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value)
        {
            _setting = true;
            try { ((CompoundButton)target).Checked = (bool)value; }
            finally { _setting = false; }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!_setting) FireValueChanged(e.IsChecked);
        }

        protected override void Dispose(bool isDisposing) => ((CompoundButton)Target).CheckedChange -= OnCheckedChange;
    }

    // SelectedItem: a tapped row becomes the selected item (the stand-in's list shows no selection of its own).
    internal sealed class MvxListViewSelectedItemBinding : MvxAndroidTargetBinding
    {
        public MvxListViewSelectedItemBinding(MvxListView view) : base(view)
        {
            ((AdapterView)view).ItemClick += OnItemClick;
        }

        public override Type TargetType => typeof(object);
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value) { }

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e) => FireValueChanged(((MvxListView)Target).Adapter?.GetRawItem(e.Position));

        protected override void Dispose(bool isDisposing) => ((AdapterView)Target).ItemClick -= OnItemClick;
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    public interface IMvxAdapter : IListAdapter
    {
        int ItemTemplateId { get; set; }
        IEnumerable ItemsSource { get; set; }
        object GetRawItem(int position);
    }

    // A list whose rows come from an IMvxAdapter; ItemClick / ItemLongClick run commands with the row's item.
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            var templateId = MvxAndroidBindingBuilder.ReadTemplateId(context, attrs);
            if (adapter != null && templateId != 0) adapter.ItemTemplateId = templateId;
            Adapter = adapter;
            base.ItemClick += (s, e) => ExecuteCommandOnItem(ItemClick, e.Position);
            base.ItemLongClick += (s, e) => ExecuteCommandOnItem(ItemLongClick, e.Position);
        }

        // A new adapter takes over the items and the template of the one it replaces.
        public new IMvxAdapter Adapter
        {
            get { return base.Adapter as IMvxAdapter; }
            set
            {
                var existing = Adapter;
                if (existing == value) return;
                if (existing != null && value != null)
                {
                    value.ItemsSource = existing.ItemsSource;
                    value.ItemTemplateId = existing.ItemTemplateId;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get { return Adapter.ItemsSource; }
            set { Adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get { return Adapter.ItemTemplateId; }
            set { Adapter.ItemTemplateId = value; }
        }

        public new ICommand ItemClick { get; set; }

        public new ICommand ItemLongClick { get; set; }

        protected virtual void ExecuteCommandOnItem(ICommand command, int position)
        {
            var item = Adapter?.GetRawItem(position);
            if (command != null && item != null && command.CanExecute(item)) command.Execute(item);
        }
    }

    // Rows are the item template inflated with a child binding context whose DataContext is the row's item.
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private IEnumerable _itemsSource;
        private int _itemTemplateId;

        public MvxAdapter(Context context) : this(context, MvxAndroidBindingContext.Current) { }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            // With no binding context current on this thread, this stub builds a fresh context
            // from the context's inflater. MvvmCross's MvxAdapter throws instead when it is
            // created outside a binding inflate. So an adapter made in code works here, and its
            // rows only borrow this fallback context's LayoutInflater.
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, LayoutInflater.From(context));
        }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId
        {
            get { return _itemTemplateId; }
            set
            {
                if (_itemTemplateId == value) return;
                _itemTemplateId = value;
                NotifyDataSetChanged();
            }
        }

        public virtual IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (ReferenceEquals(_itemsSource, value)) return;
                if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged observable) observable.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        protected virtual void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => MvxAndroidBindingBuilder.RunOnUiThread(NotifyDataSetChanged);

        public override int Count => _itemsSource?.Count() ?? 0;

        public virtual object GetRawItem(int position) => _itemsSource == null || position < 0 || position >= Count ? null : _itemsSource.ElementAt(position);

        public override Java.Lang.Object GetItem(int position) => new MvxJavaContainer(GetRawItem(position));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent) => GetBindableView(convertView, GetRawItem(position));

        protected virtual View GetBindableView(View convertView, object dataContext) => GetBindableView(convertView, dataContext, ItemTemplateId);

        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            // Without a template, each row here is a new TextView showing the item's ToString, and
            // convertView is never reused. MvvmCross's adapter instead inflates Android's
            // simple_list_item_1 layout for such rows and rebinds the given convertView when there
            // is one.
            if (templateId == 0) return new TextView(Context) { Text = dataContext?.ToString() };
            if (convertView is MvxListItemView row && row.TemplateId == templateId)
            {
                row.DataContext = dataContext;
                return row;
            }
            return new MvxListItemView(Context, BindingContext.LayoutInflater, dataContext, templateId);
        }
    }

    // One row: the item template bound through its own binding context.
    public class MvxListItemView : FrameLayout
    {
        private readonly IMvxAndroidBindingContext _bindingContext;

        public MvxListItemView(Context context, LayoutInflater layoutInflater, object dataContext, int templateId) : base(context)
        {
            TemplateId = templateId;
            _bindingContext = new MvxAndroidBindingContext(context, layoutInflater, dataContext);
            _bindingContext.BindingInflate(templateId, this);
        }

        public int TemplateId { get; }

        public object DataContext
        {
            get { return _bindingContext.DataContext; }
            set { _bindingContext.DataContext = value; }
        }
    }

    internal sealed class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public override string ToString() => Item?.ToString();
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.ViewModel
{
    // Placeholder: the namespace is imported but none of its types is used.
    public static class MvxBindingDroidViewModelNamespace { }
}
