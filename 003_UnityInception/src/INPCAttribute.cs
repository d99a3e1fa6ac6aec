/*
 * Marks a property so that Unity's attribute-driven interception runs a new INPCHandler on its
 * setter calls; the container argument is not used.
 */
using System;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace UnityInception
{
    [AttributeUsage(AttributeTargets.Property)]
    public class INPCAttribute : HandlerAttribute
    {
        #region Overrides of HandlerAttribute

        public override ICallHandler CreateHandler(IUnityContainer container)
        {
            return new Handlers.INPCHandler();
        }

        #endregion
    }
}
