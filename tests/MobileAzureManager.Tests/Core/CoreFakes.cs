/*
 * Provides a DispatchProxy-based fake for any interface, plus a helper that registers in Mvx the
 * services the core tests need. Fake records each call's method name and answers through a
 * function set with On, keyed by name alone, so overloads share one answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core.Analytics;
using MobileAzureManager.Tests.Framework;

namespace MobileAzureManager.Tests.Core
{
    // Any interface as a fake: calls are counted, chosen methods answer through On(...), all others
    // give default values (completed tasks, null, 0).
    public class Fake : DispatchProxy
    {
        private readonly Dictionary<string, Func<object[], object>> _answers = new Dictionary<string, Func<object[], object>>();
        private readonly List<string> _calls = new List<string>();

        public static T Create<T>(out Fake fake) where T : class
        {
            var proxy = Create<T, Fake>();
            // Create<T, Fake> returns a T that is a Fake underneath, so the cast back gives the
            // caller On and Count.
            fake = (Fake)(object)proxy;
            return proxy;
        }

        public Fake On(string method, Func<object[], object> answer)
        {
            _answers[method] = answer;
            return this;
        }

        public int Count(string method)
        {
            lock (_calls) return _calls.Count(c => c == method);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (_calls) _calls.Add(method.Name);
            // The answer runs before the return type is looked at, so the side effect of an answer
            // for a plain Task method still happens even though its result is dropped.
            var answer = _answers.TryGetValue(method.Name, out var func) ? func(args) : null;
            var type = method.ReturnType;
            if (type == typeof(Task))
                return Task.CompletedTask;
            var isTask = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>);
            var valueType = isTask ? type.GetGenericArguments()[0] : type;
            // With no answer, value types get their default, such as 0 or false, while references
            // and void get null.
            var value = answer ?? (valueType.IsValueType && valueType != typeof(void) ? Activator.CreateInstance(valueType) : null);
            // A Task<T> result is wrapped through Task.FromResult built for T by reflection, so an
            // answer's value must be assignable to T.
            return isTask ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(valueType).Invoke(null, new[] { value }) : value;
        }
    }

    internal static class CoreServices
    {
        public static void Register()
        {
            FrameworkServices.Register();
            // The tracking service is registered after the framework services, so this fake is the
            // one later resolved.
            Mvx.RegisterSingleton<ITrackingService>(new FakeTrackingService());
        }
    }
}
