/*
 * Base for configuration entries that carry a position and report property changes to listeners.
 */
namespace CodeSmith.Engine
{
  using System.ComponentModel;

  public abstract class ConfigurationItemBase : IIndexed, INotifyPropertyChanged
  {
    private int _index;

    protected ConfigurationItemBase()
    {
      // -1 is the index until a caller gives one.
      _index = -1;
    }

    protected ConfigurationItemBase(int index)
    {
      _index = index;
    }

    [Browsable(false)]
    public int Index
    {
      get { return _index; }
      set
      {
        // Assigning the same value raises no event; listeners hear only real changes.
        if (_index == value)
          return;

        _index = value;
        OnPropertyChanged("Index");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      // With no subscribers nothing is raised.
      if (PropertyChanged == null)
        return;

      var eventArgs = new PropertyChangedEventArgs(propertyName);
      PropertyChanged(this, eventArgs);
    }
  }
}
