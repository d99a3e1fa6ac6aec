using System.Reflection;
using LinFu.AOP.Interfaces;

namespace LinFu.ViewModels
{
    /// <summary>
    /// Turns interception on for an instance and hands it the around-invoke that calls its
    /// RaisePropertyChanged after the setter of a property marked with INPCAttribute has run.
    /// </summary>
    public static class InstanceRegistry
    {
        private static readonly NotifyAroundInvoke notifyAroundInvoke = new NotifyAroundInvoke();

        public static void InitializeInstance(IModifiableType instance)
        {
            instance.AroundInvokeProvider = notifyAroundInvoke;
            instance.IsInterceptionEnabled = true;
        }

        private class NotifyAroundInvoke : IAroundInvokeProvider, IAroundInvoke
        {
            public IAroundInvoke GetSurroundingImplementation(InvocationInfo context)
            {
                return this;
            }

            public void BeforeInvoke(InvocationInfo context)
            {
            }

            public void AfterInvoke(InvocationInfo context)
            {
                // Strips the four-character "set_" prefix of the wrapped setter.
                var propertyName = context.TargetMethod.Name.Substring(4);
                var type = context.Target.GetType();
                var property = type.GetProperty(propertyName);
                if (property == null || !property.IsDefined(typeof(INPCAttribute), false))
                    return;

                var raisePropertyChanged = type.GetMethod("RaisePropertyChanged", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (raisePropertyChanged != null)
                    raisePropertyChanged.Invoke(context.Target, new object[] { propertyName });
            }
        }
    }
}
