using System;
using LinFu.AOP.Interfaces;

namespace LinFu.ViewModels
{
    /// <summary>
    /// Marks a property whose setter the interception layer should wrap to raise change
    /// notification; only properties can carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class INPCAttribute : Attribute, IModifiableType
    {
        public INPCAttribute()
        {
            // This is required to initialize the underlying proxy
            // This is an artifact of the current AOP framework
            InstanceRegistry.InitializeInstance(this);
        }

        public virtual IAroundInvokeProvider AroundInvokeProvider { get; set; }

        public virtual IMethodReplacementProvider MethodReplacementProvider { get; set; }

        public virtual bool IsInterceptionEnabled { get; set; }
    }

}
