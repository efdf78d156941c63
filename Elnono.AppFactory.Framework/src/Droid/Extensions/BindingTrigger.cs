using System;

namespace Elnono.AppFactory.Framework.Droid.Extensions 
{
  /// <summary>
  /// Wraps an action as a bindable target so a view can react to view-model changes without a real
  /// view property.
  /// </summary>
  public class BindingTrigger<T> 
  {
    private readonly Action<T> _action;
    private readonly bool _triggerAlways;
    private readonly bool _singleShot;
    private object _model;
    private T _value;
    private bool _valueInitialized;

    public T Value 
    {
      get 
      {
        return _value;
      }
      set 
      {
        if (_singleShot && _valueInitialized)
          return;
        T oldValue = _value;
        _value = value;

        // The first assignment always fires, even if it equals default(T), so the initial value is
        // never swallowed.
        if (_triggerAlways || !_valueInitialized || !object.Equals(_value, oldValue)) 
        {
          _action(_value);
        }
        // Set after the action runs, so a throwing action on the first value leaves the trigger
        // uninitialized.
        _valueInitialized = true;
      }
    }

    // The data context the value comes from; a new one makes its first value fire again.
    public object Model
    {
      get { return _model; }
      set
      {
        _model = value;
        _valueInitialized = false;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingTrigger{T}" /> class.
    /// Do not instantiate yourslef, use the BindTrigger extension method.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="triggerAlways">if set to <c>true</c> the action is called also if the resulting value didn't change.</param>
    public BindingTrigger(Action<T> action, bool triggerAlways = false, bool singleShot = false) 
    {
      _action = action;
      _triggerAlways = triggerAlways;
      _singleShot = singleShot;
    }
  }
}
