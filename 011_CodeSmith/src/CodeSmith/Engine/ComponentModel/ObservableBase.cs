using System;
using System.ComponentModel;
using CodeSmith.Core.Component;

namespace CodeSmith.Engine.ComponentModel
{
    /// <summary>
    /// Base of the engine's objects that tell bound views about their changes: a setter raises
    /// PropertyChanged with the property's name. Disposable once, through DisposableBase.
    /// </summary>
    [Serializable]
    public abstract class ObservableBase : DisposableBase, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
