// Stand-in for PostSharp's aspect types, which the package registry does not serve: only the
// members that 002's INPCAttribute uses, and the run-time half of ModuleWeaver's work.
using System;
using System.Reflection;
using PostSharp.Aspects.Advices;

namespace PostSharp.Aspects
{
    [Serializable]
    public abstract class InstanceLevelAspect : Attribute
    {
        /// <summary>The object this aspect instance belongs to.</summary>
        public object Instance { get; private set; }

        /// <summary>
        /// Called by the woven constructor: ties this aspect to its object and binds each
        /// [ImportMember] delegate field to the object's method of that name.
        /// </summary>
        public void Attach(object instance)
        {
            Instance = instance;
            foreach (var field in GetType().GetFields())
            {
                foreach (ImportMemberAttribute import in field.GetCustomAttributes(typeof(ImportMemberAttribute), false))
                {
                    var method = instance.GetType().GetMethod(import.MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method != null)
                        field.SetValue(this, Delegate.CreateDelegate(field.FieldType, instance, method));
                }
            }
        }
    }

    public class LocationInterceptionArgs
    {
        /// <summary>The woven class keeps each original setter under this prefix.</summary>
        public const string OriginalSetterPrefix = "<Original>";

        private readonly object instance;

        public LocationInterceptionArgs(object instance, string locationName, object value)
        {
            this.instance = instance;
            Location = instance.GetType().GetProperty(locationName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Value = value;
        }

        public PropertyInfo Location { get; private set; }

        public object Value { get; set; }

        public object GetCurrentValue()
        {
            return Location.GetValue(instance, null);
        }

        public void ProceedSetValue()
        {
            var originalSetter = Location.DeclaringType.GetMethod(OriginalSetterPrefix + Location.SetMethod.Name, BindingFlags.Instance | BindingFlags.NonPublic);
            originalSetter.Invoke(instance, new[] { Value });
        }
    }
}

namespace PostSharp.Aspects.Advices
{
    using PostSharp.Extensibility;
    using PostSharp.Reflection;

    /// <summary>The only action this stand-in weaves: an existing interface is kept.</summary>
    public enum InterfaceOverrideAction
    {
        Ignore
    }

    /// <summary>The only action this stand-in weaves: an existing member is kept.</summary>
    public enum MemberOverrideAction
    {
        Ignore
    }

    /// <summary>The only order this stand-in binds in: the class's own method comes first.</summary>
    public enum ImportMemberOrder
    {
        BeforeIntroductions
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntroduceInterfaceAttribute : Attribute
    {
        public IntroduceInterfaceAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; private set; }

        public InterfaceOverrideAction OverrideAction { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Event)]
    public class IntroduceMemberAttribute : Attribute
    {
        public Visibility Visibility { get; set; }

        public bool IsVirtual { get; set; }

        public MemberOverrideAction OverrideAction { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ImportMemberAttribute : Attribute
    {
        public ImportMemberAttribute(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; private set; }

        public bool IsRequired { get; set; }

        public ImportMemberOrder Order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnLocationSetValueAdviceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MulticastPointcutAttribute : Attribute
    {
        public MulticastTargets Targets { get; set; }

        public MulticastAttributes Attributes { get; set; }
    }
}

namespace PostSharp.Extensibility
{
    [Flags]
    public enum MulticastTargets
    {
        Class = 1,
        Property = 2
    }

    public enum MulticastInheritance
    {
        Strict
    }

    [Flags]
    public enum MulticastAttributes
    {
        Instance = 1,
        NonAbstract = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MulticastAttributeUsageAttribute : Attribute
    {
        public MulticastAttributeUsageAttribute(MulticastTargets validOn)
        {
            ValidOn = validOn;
        }

        public MulticastTargets ValidOn { get; private set; }

        public MulticastInheritance Inheritance { get; set; }
    }
}

namespace PostSharp.Reflection
{
    public enum Visibility
    {
        Public,
        Family
    }
}
