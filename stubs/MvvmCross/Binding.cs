// Stand-in for MvvmCross 3 data binding (Cirrious.MvvmCross.Binding.*): binding engine, registries, MvxBind parser, fluent sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding
{
    /// <summary>
    /// Imitates the MvvmCross binding layer: MvxBind text or a fluent set becomes binding
    /// descriptions, the target registry picks a target binding for each, and each MvxFullBinding
    /// links that target to a property path on the binding context's data context.
    /// </summary>
    public enum MvxBindingMode { Default, TwoWay, OneWay, OneTime, OneWayToSource }

    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }
    }

    // Shared binding registries; the platform setup fills them (default target bindings, default names, converters).
    public static class MvxBindingSetup
    {
        public static MvxTargetBindingFactoryRegistry TargetFactories { get; } = new MvxTargetBindingFactoryRegistry();
        public static MvxValueConverterRegistry Converters { get; } = new MvxValueConverterRegistry();
    }

    public class MvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void Register(string name, IMvxValueConverter converter)
        {
            lock (_converters) _converters[name] = converter;
        }

        public IMvxValueConverter Find(string name)
        {
            lock (_converters) return name != null && _converters.TryGetValue(name, out var c) ? c : null;
        }

        // Registers every creatable converter class under its name, and its name less "ValueConverter" / "Converter".
        public void Fill(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters
                         && typeof(IMvxValueConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var converter = (IMvxValueConverter)Activator.CreateInstance(type);
                Register(type.Name, converter);
                foreach (var suffix in new[] { "ValueConverter", "Converter" })
                    if (type.Name.EndsWith(suffix, StringComparison.Ordinal) && type.Name.Length > suffix.Length)
                        Register(type.Name.Substring(0, type.Name.Length - suffix.Length), converter);
            }
        }
    }

    // Parses MvxBind text: "Target Path, Converter=Name, ConverterParameter=x, FallbackValue=y, Mode=TwoWay; ...".
    public static class MvxBindingDescriptionParser
    {
        private static readonly Regex Option = new Regex(@"^(Path|Converter|ConverterParameter|FallbackValue|Mode)\s*=\s*(.*)$", RegexOptions.Singleline);

        public static IList<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var clause in Split(text ?? "", ';').Select(c => c.Trim()).Where(c => c.Length > 0))
            {
                var space = clause.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                var description = new MvxBindingDescription { TargetName = space < 0 ? clause : clause.Substring(0, space), SourcePath = "" };
                foreach (var part in Split(space < 0 ? "" : clause.Substring(space + 1), ',').Select(p => p.Trim()))
                {
                    var match = Option.Match(part);
                    if (!match.Success) { description.SourcePath = part; continue; }
                    var value = Unquote(match.Groups[2].Value.Trim());
                    switch (match.Groups[1].Value)
                    {
                        case "Path": description.SourcePath = value; break;
                        case "Converter":
                            description.Converter = MvxBindingSetup.Converters.Find(value);
                            if (description.Converter == null) MvxLog.Warn("Converter not found: {0}", value);
                            break;
                        // ConverterParameter and FallbackValue stay strings here, while
                        // MvvmCross's parser reads unquoted numbers and true/false as typed
                        // values.
                        case "ConverterParameter": description.ConverterParameter = value; break;
                        case "FallbackValue": description.FallbackValue = value; break;
                        case "Mode": description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value, true); break;
                    }
                }
                result.Add(description);
            }
            return result;
        }

        private static IEnumerable<string> Split(string text, char separator)
        {
            var current = new StringBuilder();
            var quote = '\0';
            foreach (var ch in text)
            {
                if (quote != '\0') { if (ch == quote) quote = '\0'; }
                else if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == separator) { yield return current.ToString(); current.Clear(); continue; }
                current.Append(ch);
            }
            yield return current.ToString();
        }

        internal static string Unquote(string text)
            => text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0] ? text.Substring(1, text.Length - 2) : text;
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings
{
    public interface IMvxUpdateableBinding : IDisposable
    {
        object DataContext { get; set; }
    }

    // One binding: a source path on the data context, an optional converter, and a target binding.
    public class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly IMvxTargetBinding _target;
        private readonly MvxBindingDescription _description;
        private readonly MvxBindingMode _mode;
        private MvxSourcePath _source;
        private object _dataContext;
        private bool _busy;

        public MvxFullBinding(IMvxTargetBinding target, MvxBindingDescription description)
        {
            _target = target;
            _description = description;
            _mode = description.Mode != MvxBindingMode.Default ? description.Mode
                : target.DefaultMode != MvxBindingMode.Default ? target.DefaultMode : MvxBindingMode.OneWay;
            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource) target.ValueChanged += OnTargetChanged;
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _source?.Dispose();
                _source = null;
                _dataContext = value;
                if (value == null) return;
                _source = new MvxSourcePath(value, _description.SourcePath);
                if (_mode == MvxBindingMode.OneWayToSource) return;
                if (_mode != MvxBindingMode.OneTime) _source.Changed += UpdateTarget;
                UpdateTarget();
            }
        }

        private void UpdateTarget()
        {
            if (_busy || _source == null) return;
            _busy = true;
            try
            {
                var found = _source.TryGetValue(out var value);
                if (found && _description.Converter != null)
                    value = _description.Converter.Convert(value, _target.TargetType, _description.ConverterParameter, CultureInfo.CurrentCulture);
                _target.SetValue(found ? value : _description.FallbackValue);
            }
            catch (Exception ex)
            {
                MvxLog.Warn("Binding {0} <- {1} failed: {2}", _description.TargetName, _description.SourcePath, ex);
            }
            finally { _busy = false; }
        }

        private void OnTargetChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_busy || _source == null) return;
            _busy = true;
            try
            {
                var value = _description.Converter == null ? e.Value
                    : _description.Converter.ConvertBack(e.Value, typeof(object), _description.ConverterParameter, CultureInfo.CurrentCulture);
                _source.SetValue(value);
            }
            catch (Exception ex)
            {
                MvxLog.Warn("Binding {0} -> {1} failed: {2}", _description.TargetName, _description.SourcePath, ex);
            }
            finally { _busy = false; }
        }

        public void Dispose()
        {
            _target.ValueChanged -= OnTargetChanged;
            _source?.Dispose();
            _source = null;
            _target.Dispose();
        }
    }

    // Follows a dotted property path with indexers (Groups[0].Name), listening to INotifyPropertyChanged at every link and
    // to INotifyCollectionChanged of an indexed list; a quoted path is a literal.
    internal sealed class MvxSourcePath : IDisposable
    {
        private readonly object _root;
        private readonly string[] _parts;
        private readonly string _literal;
        private readonly List<Action> _unsubscribe = new List<Action>();

        public event Action Changed;

        public MvxSourcePath(object root, string path)
        {
            _root = root;
            path = (path ?? "").Trim();
            if (path.Length >= 2 && (path[0] == '\'' || path[0] == '"')) _literal = MvxBindingDescriptionParser.Unquote(path);
            _parts = _literal != null || path.Length == 0 || path == "." ? new string[0]
                : path.Split('.').SelectMany(p => Regex.Matches(p, @"[^\[\]]+|\[[^\]]*\]").Select(m => m.Value.Trim())).ToArray();
            Subscribe();
        }

        private static PropertyInfo Property(object owner, string name)
            => owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        // One step: a property, or "[n]" on a list (an index out of range finds nothing).
        private static bool TryStep(object owner, string step, out object value)
        {
            value = null;
            if (owner == null) return false;
            if (step.StartsWith("[", StringComparison.Ordinal))
            {
                // Only an integer index on an IList is followed here, while MvvmCross also follows
                // string keys such as Items[key].
                if (!(owner is IList list) || !int.TryParse(step.Trim('[', ']'), out var index) || index < 0 || index >= list.Count) return false;
                value = list[index];
                return true;
            }
            var property = Property(owner, step);
            if (property == null) return false;
            value = property.GetValue(owner);
            return true;
        }

        private void Subscribe()
        {
            Unsubscribe();
            var current = _root;
            for (var i = 0; i < _parts.Length && current != null; i++)
            {
                var name = _parts[i];
                if (current is INotifyPropertyChanged notifier)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != name) return;
                        Subscribe();
                        Changed?.Invoke();
                    };
                    notifier.PropertyChanged += handler;
                    _unsubscribe.Add(() => notifier.PropertyChanged -= handler);
                }
                if (name.StartsWith("[", StringComparison.Ordinal) && current is System.Collections.Specialized.INotifyCollectionChanged collection)
                {
                    System.Collections.Specialized.NotifyCollectionChangedEventHandler handler = (s, e) =>
                    {
                        Subscribe();
                        Changed?.Invoke();
                    };
                    collection.CollectionChanged += handler;
                    _unsubscribe.Add(() => collection.CollectionChanged -= handler);
                }
                TryStep(current, name, out current);
            }
        }

        private void Unsubscribe()
        {
            _unsubscribe.ForEach(a => a());
            _unsubscribe.Clear();
        }

        public bool TryGetValue(out object value)
        {
            value = _literal ?? _root;
            if (_literal != null) return true;
            foreach (var part in _parts)
                if (!TryStep(value, part, out value)) return false;
            return true;
        }

        public void SetValue(object value)
        {
            if (_parts.Length == 0) return;
            var owner = _root;
            for (var i = 0; i < _parts.Length - 1 && owner != null; i++) TryStep(owner, _parts[i], out owner);
            var property = owner == null ? null : Property(owner, _parts[_parts.Length - 1]);
            if (property != null && property.CanWrite && MvxTargetBinding.TryConvert(value, property.PropertyType, out var converted))
                property.SetValue(owner, converted);
        }

        public void Dispose() => Unsubscribe();
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    // Base for target bindings: converts the value to TargetType (skipping what cannot be converted) and calls SetValueImpl.
    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }
        public abstract Type TargetType { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public virtual void SetValue(object value)
        {
            if (TryConvert(value, TargetType, out var converted)) SetValueImpl(Target, converted);
        }

        protected abstract void SetValueImpl(object target, object value);

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool isDisposing) { }

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null)
            {
                result = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value)) return true;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target == typeof(string)) result = value.ToString();
                else if (target.IsEnum) result = value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value));
                else result = Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    // Sets a public CLR property by reflection; reports target changes when the target raises PropertyChanged for it.
    public class MvxPropertyInfoTargetBinding : MvxTargetBinding
    {
        private readonly PropertyInfo _property;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo property) : base(target)
        {
            _property = property;
            if (target is INotifyPropertyChanged notifier) notifier.PropertyChanged += OnTargetPropertyChanged;
        }

        public override Type TargetType => _property.PropertyType;

        protected override void SetValueImpl(object target, object value) => _property.SetValue(target, value);

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == _property.Name) FireValueChanged(_property.GetValue(Target));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (Target is INotifyPropertyChanged notifier) notifier.PropertyChanged -= OnTargetPropertyChanged;
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterFactory(IMvxTargetBindingFactory factory);
    }

    public class MvxCustomBindingFactory<TView> : IMvxTargetBindingFactory where TView : class
    {
        private readonly string _targetName;
        private readonly Func<TView, IMvxTargetBinding> _creator;

        public MvxCustomBindingFactory(string targetName, Func<TView, IMvxTargetBinding> creator)
        {
            _targetName = targetName;
            _creator = creator;
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
            => target is TView view && targetName == _targetName ? _creator(view) : null;
    }

    // Later registrations win; an unknown name falls back to a writable public property of that name.
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<IMvxTargetBindingFactory> _factories = new List<IMvxTargetBindingFactory>();
        private readonly Dictionary<Type, string> _defaultNames = new Dictionary<Type, string>();

        public void RegisterFactory(IMvxTargetBindingFactory factory)
        {
            lock (_factories) _factories.Add(factory);
        }

        // Target name used when a binding names none (e.g. Button -> "Click").
        public void RegisterDefaultName(Type targetType, string targetName)
        {
            lock (_defaultNames) _defaultNames[targetType] = targetName;
        }

        public string DefaultName(Type targetType)
        {
            lock (_defaultNames)
                for (var t = targetType; t != null; t = t.BaseType)
                    if (_defaultNames.TryGetValue(t, out var name)) return name;
            return null;
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            if (string.IsNullOrEmpty(targetName)) targetName = DefaultName(target.GetType());
            if (targetName == null) return null;
            IMvxTargetBindingFactory[] factories;
            lock (_factories) factories = _factories.ToArray();
            foreach (var factory in factories.Reverse())
            {
                var binding = factory.CreateBinding(target, targetName);
                if (binding != null) return binding;
            }
            var property = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == targetName && p.CanWrite && p.GetIndexParameters().Length == 0);
            return property == null ? null : new MvxPropertyInfoTargetBinding(target, property);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void RegisterBinding(IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    // Holds the bindings of one view; a new DataContext re-binds them all.
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<IMvxUpdateableBinding> _bindings = new List<IMvxUpdateableBinding>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                if (ReferenceEquals(_dataContext, value)) return;
                _dataContext = value;
                foreach (var binding in _bindings.ToList()) binding.DataContext = value;
            }
        }

        public void RegisterBinding(IMvxUpdateableBinding binding) => _bindings.Add(binding);

        public void ClearAllBindings()
        {
            _bindings.ForEach(b => b.Dispose());
            _bindings.Clear();
        }
    }

    public static class MvxBindingContextExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);

        // Binds target to the context's data context from MvxBind text ("Text Name; Visibility IsBusy, Converter=Visibility").
        public static void AddBindings(this IMvxBindingContext context, object target, string bindingText)
        {
            foreach (var description in MvxBindingDescriptionParser.Parse(bindingText)) context.AddBinding(target, description);
        }

        public static IMvxUpdateableBinding AddBinding(this IMvxBindingContext context, object target, MvxBindingDescription description)
        {
            var targetBinding = MvxBindingSetup.TargetFactories.CreateBinding(target, description.TargetName);
            if (targetBinding == null)
            {
                MvxLog.Warn("No target binding {0} on {1}", description.TargetName, target.GetType());
                return null;
            }
            var binding = new MvxFullBinding(targetBinding, description);
            context.RegisterBinding(binding);
            binding.DataContext = context.DataContext;
            return binding;
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<KeyValuePair<object, MvxBindingDescription>> _pending = new List<KeyValuePair<object, MvxBindingDescription>>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>();
            _pending.Add(new KeyValuePair<object, MvxBindingDescription>(target, description.Description));
            return description;
        }

        public void Apply()
        {
            foreach (var pair in _pending) _owner.BindingContext.AddBinding(pair.Key, pair.Value);
            _pending.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        internal readonly MvxBindingDescription Description = new MvxBindingDescription { SourcePath = "" };

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty) => For(PathOf(targetProperty));

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetName)
        {
            Description.TargetName = targetName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty) => To(PathOf(sourceProperty));

        public MvxFluentBindingDescription<TTarget, TSource> To<TValue>(Expression<Func<TSource, TValue>> sourceProperty) => To(PathOf(sourceProperty));

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePath)
        {
            Description.SourcePath = sourcePath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
            => WithConversion(MvxBindingSetup.Converters.Find(converterName), converterParameter);

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Description.Converter = converter;
            Description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            Description.Mode = mode;
            return this;
        }

        private static string PathOf(LambdaExpression expression)
        {
            var parts = new List<string>();
            var body = expression.Body;
            while (true)
            {
                while (body is UnaryExpression unary) body = unary.Operand;
                if (!(body is MemberExpression member)) break;
                parts.Insert(0, member.Member.Name);
                body = member.Expression;
            }
            return string.Join(".", parts);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.ExtensionMethods
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items) => items is ICollection collection ? collection.Count : Enumerable.Count(items.Cast<object>());

        public static object ElementAt(this IEnumerable items, int position)
            => items is IList list ? list[position] : Enumerable.ElementAt(items.Cast<object>(), position);
    }
}

namespace Cirrious.MvvmCross.Binding.Attributes
{
    // Placeholder: the namespace is imported but none of its types is used.
    public static class MvxBindingAttributesNamespace { }
}

namespace Cirrious.MvvmCross.IoC
{
    // Placeholder: the namespace is imported but none of its types is used.
    public static class MvxIoCNamespace { }
}
