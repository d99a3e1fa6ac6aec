/*
 * View model with two INPC-marked virtual properties, a plain non-virtual one and a DummyModel.
 * Its notifications come from interception, not from its own setters.
 */
using System.ComponentModel;
using Microsoft.Practices.Unity;
using UnityInception.Models;

namespace UnityInception.ViewModels
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        public MainWindowViewModel()
        {
            // Resolving from the shared container gives DummyModel its interception, so this
            // constructor needs SetUp to have run first.
            DummyModel = ContainerWiring.Instance.Container.Resolve<DummyModel>();

        }

        [INPC]
        public virtual string DummyProp1 { get; set; } //You will still get INPC events via the DummyModel call handler policy

        [INPC]
        public virtual string DummyProp2 { get; set; }

        /// <summary>
        /// Non-virtual, so it is not intercepted and raises no PropertyChanged.
        /// </summary>
        public string DummyProp3 { get; set; }

        public DummyModel DummyModel { get; set; }

        #region INotifyPropertyChanged

        /// <summary>
        /// Field-like, so the handlers can read its backing field through the base type.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
