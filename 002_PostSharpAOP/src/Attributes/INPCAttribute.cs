/*
 * Gives each class marked with this aspect INotifyPropertyChanged and raises PropertyChanged after
 * any instance property setter stores a new object. As an instance-level aspect, one aspect object
 * goes with each target object, so _PropertyChangedDelegate holds that object's subscribers.
 * OnPropertySet writes the value, then calls OnPropertyChangedMethod, which reaches the handlers
 * with the target as sender.
 */
using System;
using System.ComponentModel;
using System.Threading;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;
using PostSharp.Extensibility;
using PostSharp.Reflection;

namespace PostSharpAOP.Attributes
{
    [Serializable]
    [IntroduceInterface(typeof(INotifyPropertyChanged), OverrideAction = InterfaceOverrideAction.Ignore)]
    [MulticastAttributeUsage(MulticastTargets.Class, Inheritance = MulticastInheritance.Strict)]
    public sealed class INPCAttribute : InstanceLevelAspect, INotifyPropertyChanged
    {

        /// <summary>
        /// Bound to the target's OnPropertyChanged; OnPropertySet raises notifications only through
        /// this delegate.
        /// </summary>
        [ImportMember("OnPropertyChanged", IsRequired = false, Order = ImportMemberOrder.BeforeIntroductions)]
        public Action<string> OnPropertyChangedMethod;

        /// <summary>
        /// Introduced as a protected virtual method, and skipped where the class already has one.
        /// </summary>
        [IntroduceMember(Visibility = Visibility.Family, IsVirtual = true, OverrideAction = MemberOverrideAction.Ignore)]
        public void OnPropertyChanged(string propertyName)
        {
            if (_PropertyChangedDelegate != null)
            {
                _PropertyChangedDelegate(Instance, new PropertyChangedEventArgs(propertyName));
            }
        }

        [IntroduceMember(OverrideAction = MemberOverrideAction.Ignore)]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldHandler;
                // Lock-free add: combine with a snapshot, and publish only if the field still
                // holds that snapshot; if another thread changed it, retry from the value
                // CompareExchange returned.
                PropertyChangedEventHandler currentHandler = _PropertyChangedDelegate;
                do
                {
                    oldHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _PropertyChangedDelegate, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler oldHandler;
                // Same retry loop as add, using Delegate.Remove.
                PropertyChangedEventHandler currentHandler = _PropertyChangedDelegate;
                do
                {
                    oldHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _PropertyChangedDelegate, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        private PropertyChangedEventHandler _PropertyChangedDelegate;

        /// <summary>
        /// Applies this advice to setters of each instance, non-abstract property of the target
        /// class.
        /// </summary>
        [MulticastPointcut(Targets = MulticastTargets.Property, Attributes = MulticastAttributes.Instance | MulticastAttributes.NonAbstract)]
        [OnLocationSetValueAdvice]
        public void OnPropertySet(LocationInterceptionArgs args)
        {
            // Assigning the same object as the current value writes nothing and raises no event.
            if (args.Value == args.GetCurrentValue()) return;
            // Stored before notifying, so handlers reading the property see the new value.
            args.ProceedSetValue();
            OnPropertyChangedMethod(args.Location.Name);
        }
    }
}
