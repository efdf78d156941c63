// Stand-in for MvvmCross 3 (Cirrious.CrossCore): IoC facade, main-thread dispatching, trace, converters, plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<Type, Func<object>> Resolvers = new Dictionary<Type, Func<object>>();

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            if (TryResolve(type, out var value)) return value;
            // A failed lookup raises InvalidOperationException here. MvvmCross's container raises
            // its own MvxIoCResolveException, so a catch written for that type will not match in
            // this stub.
            throw new InvalidOperationException("Failed to resolve type " + type.FullName);
        }

        public static bool TryResolve<T>(out T value) where T : class
        {
            var ok = TryResolve(typeof(T), out var v);
            value = v as T;
            return ok;
        }

        public static bool TryResolve(Type type, out object value)
        {
            Func<object> resolver;
            lock (Gate) Resolvers.TryGetValue(type, out resolver);
            value = resolver?.Invoke();
            return resolver != null;
        }

        public static bool CanResolve(Type type)
        {
            lock (Gate) return Resolvers.ContainsKey(type);
        }

        public static T Create<T>() where T : class => Resolve<T>();

        public static void RegisterSingleton<T>(T instance) where T : class => RegisterSingleton(typeof(T), instance);

        public static void RegisterSingleton(Type type, object instance) => RegisterResolver(type, () => instance);

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterResolver(typeof(TInterface), LazySingleton(typeof(TType)));

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterResolver(typeof(TInterface), () => IocConstruct(typeof(TType)));

        internal static Func<object> LazySingleton(Type type)
        {
            object instance = null;
            var gate = new object();
            return () => { lock (gate) return instance ?? (instance = IocConstruct(type)); };
        }

        internal static void RegisterResolver(Type type, Func<object> resolver)
        {
            lock (Gate) Resolvers[type] = resolver;
        }

        public static object IocConstruct(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType)))
                    return ctor.Invoke(parameters.Select(p => Resolve(p.ParameterType)).ToArray());
            }
            throw new InvalidOperationException("No resolvable public constructor on " + type.FullName);
        }
    }
}

namespace Cirrious.CrossCore.Core
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        /// <summary>
        /// MvvmCross's MvxSingleton constructor throws when an instance already exists. This stub
        /// has no such check, so a second subclass instance silently replaces Instance.
        /// </summary>
        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }

        public static TInterface Instance { get; private set; }
    }

    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    // Base of the platform dispatcher: creating one makes it the singleton and registers it in IoC.
    public abstract class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        protected MvxMainThreadDispatcher()
        {
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(this);
        }

        public abstract bool RequestMainThreadAction(Action action);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        protected IMvxMainThreadDispatcher Dispatcher => MvxSingleton<IMvxMainThreadDispatcher>.Instance;

        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            // With no dispatcher singleton, this stub runs the action at once on the calling
            // thread. MvvmCross 3 skips the call when its Dispatcher is null, so the action never
            // runs there.
            if (dispatcher == null) action();
            else dispatcher.RequestMainThreadAction(action);
        }
    }

    public static class MvxDisposableExtensions
    {
        public static void DisposeIfDisposable(this object thing)
        {
            (thing as IDisposable)?.Dispose();
        }
    }
}

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel { Diagnostic, Warning, Error }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }

    internal static class MvxLog
    {
        public static void Warn(string message, params object[] args)
        {
            if (Mvx.TryResolve<IMvxTrace>(out var trace)) trace.Trace(MvxTraceLevel.Warning, "mvx", message, args);
        }
    }
}

namespace Cirrious.CrossCore.IoC
{
    public static class MvxIoCExtensions
    {
        public static IEnumerable<Type> CreatableTypes(this object owner)
            => owner.GetType().Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Length > 0);

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix) => types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));

        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));

        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> pairs)
        {
            foreach (var pair in pairs)
            {
                var resolver = Mvx.LazySingleton(pair.Key);
                foreach (var iface in pair.Value) Mvx.RegisterResolver(iface, resolver);
            }
        }
    }
}

namespace Cirrious.CrossCore.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value is TFrom from ? from : default(TFrom), targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(value is TTo to ? to : default(TTo), targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPlugin { void Load(); }

    public interface IMvxPluginConfiguration { }

    public interface IMvxConfigurablePlugin : IMvxPlugin { void Configure(IMvxPluginConfiguration configuration); }

    public interface IMvxPluginLoader { void EnsureLoaded(); }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader;
        void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader;
    }

    // Loads each plugin once; a platform adaption is the class "{loader namespace}.Droid.Plugin" or "{loader namespace}.Plugin".
    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly Func<Type, IMvxPluginConfiguration> _configuration;
        private readonly HashSet<string> _loaded = new HashSet<string>();

        public MvxPluginManager(Func<Type, IMvxPluginConfiguration> configuration)
        {
            _configuration = configuration;
        }

        private bool FirstTime(string key)
        {
            lock (_loaded) return _loaded.Add(key);
        }

        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            if (!FirstTime(typeof(TLoader).FullName)) return;
            var instance = typeof(TLoader).GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            ((IMvxPluginLoader)(instance ?? Activator.CreateInstance(typeof(TLoader)))).EnsureLoaded();
        }

        public void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            if (!FirstTime("adaption:" + typeof(TLoader).FullName)) return;
            var ns = typeof(TLoader).Namespace;
            var assemblies = new[] { typeof(TLoader).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            var pluginType = new[] { ns + ".Droid.Plugin", ns + ".Plugin" }
                .SelectMany(name => assemblies.Select(a => a.GetType(name)))
                .FirstOrDefault(t => t != null && typeof(IMvxPlugin).IsAssignableFrom(t));
            if (pluginType == null) throw new InvalidOperationException("No platform plugin for " + typeof(TLoader).FullName);
            var plugin = (IMvxPlugin)Activator.CreateInstance(pluginType);
            (plugin as IMvxConfigurablePlugin)?.Configure(_configuration?.Invoke(pluginType));
            plugin.Load();
        }
    }
}
