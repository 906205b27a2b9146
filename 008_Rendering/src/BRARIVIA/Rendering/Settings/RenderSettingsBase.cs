/*
 * Keeps RenderObject in step with a settings object's properties. A property set through
 * SetProperty stores the value, raises PropertyChanged and then regenerates RenderObject, whose
 * own change raises PropertyChanged once more.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace BRARIVIA.Rendering.Settings
{
  public abstract class RenderSettingsBase<TRender> : INotifyPropertyChanged
    where TRender : class
  {
    private TRender _renderObject;
    private PropertyChangedEventHandler _propertyChanged;

    /// <summary>
    /// CreateDefaultRenderObject is virtual and is called here, before derived constructor bodies
    /// run, so overrides see only the field initializers.
    /// </summary>
    protected RenderSettingsBase()
    {
      initRenderSetting();
    }

    [JsonIgnore]
    [Browsable(false)]
    public TRender RenderObject
    {
      get => _renderObject;
      private set => SetProperty(ref _renderObject, value);
    }

    protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
      _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

      // Without this check, assigning RenderObject would call RaiseRenderObject again and recurse
      // without end.
      if(propertyName != nameof(RenderObject))
        RaiseRenderObject();
    }

    protected void SetProperty<TProperty>(ref TProperty store, TProperty value,
      [CallerMemberName] string propertyName = null, Action onChanged = null)
    {
      // Setting an equal value raises nothing and leaves RenderObject as it is. onChanged runs
      // only after the new RenderObject is built.
      if (Equals(store, value))
        return;

      store = value;
      RaisePropertyChanged(propertyName);

      onChanged?.Invoke();
    }

    private void initRenderSetting()
    {
      RenderObject = CreateDefaultRenderObject();
    }

    private void RaiseRenderObject()
    {
      RenderObject = GenerateRenderObject();
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged
    {
      add => _propertyChanged += value;
      remove => _propertyChanged -= value;
    }

    #endregion

    protected abstract TRender CreateDefaultRenderObject();
    protected abstract TRender GenerateRenderObject();
  }
}
