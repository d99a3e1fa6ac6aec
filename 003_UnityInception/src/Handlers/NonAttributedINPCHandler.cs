/*
 * Unity call handler that the policy in ContainerWiring attaches to every intercepted property
 * setter. After the setter runs, it raises PropertyChanged on the target for that property, with
 * no attribute check, reading the event's delegate by reflection as INPCHandler does.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace UnityInception.Handlers
{
    public class NonAttributedINPCHandler: ICallHandler
    {
        #region Implementation of ICallHandler

        public IMethodReturn Invoke(IMethodInvocation input, GetNextHandlerDelegate getNext)
        {
            var ret = getNext()(input, getNext);
            var currentMethodName = input.MethodBase.Name;
            if (currentMethodName.StartsWith("set_"))
            {
                var propertyName = currentMethodName.Substring(4);

                var eventFieldInfo = input.Target.GetType().BaseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                                                                 .Where(f => f.FieldType == typeof(PropertyChangedEventHandler)).FirstOrDefault();

                // Null when the base type has no private field of that type, e.g. an event with
                // custom accessors and no such field; then nothing is raised.
                if (eventFieldInfo != null)
                {
                    var eventDelegate = eventFieldInfo.GetValue(input.Target) as PropertyChangedEventHandler;

                    // Null when no one has subscribed.
                    if (eventDelegate != null)
                        eventDelegate.Invoke(input.Target,
                                             new PropertyChangedEventArgs(propertyName));
                }
            }

            return ret;
        }

        public int Order
        {
            // The setter discards assignments, so Order always reads 0.
            get { return 0; }
            set { }
        }

        #endregion
    }
}
