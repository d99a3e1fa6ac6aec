/*
 * Model whose two virtual string properties get change notifications from the interception policy,
 * while the non-virtual third one is never intercepted.
 */
using System.ComponentModel;

namespace UnityInception.Models
{
    public class DummyModel : INotifyPropertyChanged
    {

        public virtual string DummyModelProp1 { get; set; }

        public virtual string DummyModelProp2 { get; set; }

        public string DummyModelProp3 { get; set; }


        #region INotifyPropertyChanged

        /// <summary>
        /// Must stay a field-like event, because the handlers find its compiler-generated backing
        /// field by reflection.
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
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
