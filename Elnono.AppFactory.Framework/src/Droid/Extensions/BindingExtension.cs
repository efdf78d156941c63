using System;
using System.Linq.Expressions;
using Cirrious.MvvmCross.Binding.BindingContext;

namespace Elnono.AppFactory.Framework.Droid.Extensions 
{
  public static class BindingExtension 
  {
    /// <summary>
    /// Bind a viewmodel property to a boundary action. Whenever the property changes the supplied action get invoked with the new value.
    /// </summary>
    /// <typeparam name="T1">Type of the binding context owner.</typeparam>
    /// <typeparam name="T2">Type of the context.</typeparam>
    /// <typeparam name="T3">Type of the source property.</typeparam>
    /// <param name="set">The fluent binding description set.</param>
    /// <param name="sourceProperty">The expression to access the source (viewmodel) property.</param>
    /// <param name="action">The action to invoke when the source property changes.</param>
    /// <param name="triggerAlways">if set to <c>true</c> the action is called also if the resulting value didn't change.</param>
    /// <returns>The binding trigger.</returns>
    public static BindingTrigger<T3> BindTrigger<T1, T2, T3>(this MvxFluentBindingDescriptionSet<T1, T2> set,
      Expression<Func<T2, object>> sourceProperty, Action<T3> action, bool triggerAlways = false)
      where T1 : class, IMvxBindingContextOwner 
    {
      // The trigger is the binding target; its Value setter receives each new source value and
      // decides whether to run the action.
      var binding = new BindingTrigger<T3>(action, triggerAlways);
      // Binding to the Value property is what makes MvvmCross push source changes into the
      // trigger.
      set.Bind(binding).For(t => t.Value).To(sourceProperty);

      // The caller must still apply the set for the binding to take effect.
      return binding;
    }

    // The form the views call: the value type comes from the source expression. singleShot runs the action for the
    // first value only; recreateWhenModelChanges lets the first value of each new data context run it again.
    public static BindingTrigger<T3> BindTrigger<T1, T2, T3>(this MvxFluentBindingDescriptionSet<T1, T2> set,
      Expression<Func<T2, T3>> sourceProperty, Action<T3> action, bool triggerAlways = false, bool singleShot = false, bool recreateWhenModelChanges = true)
      where T1 : class, IMvxBindingContextOwner
    {
      var binding = new BindingTrigger<T3>(action, triggerAlways, singleShot);
      // Bound before Value, so a new data context resets the trigger before its value arrives.
      if (recreateWhenModelChanges)
        set.Bind(binding).For(t => t.Model).To(model => model);
      set.Bind(binding).For(t => t.Value).To(sourceProperty);
      return binding;
    }
  }
}
