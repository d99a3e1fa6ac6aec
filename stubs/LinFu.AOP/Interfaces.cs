// Stand-in for LinFu.AOP's interfaces, which the package registry does not serve: only what
// the 001 view models and the setters that ModuleWeaver wraps call.
using System.Reflection;

namespace LinFu.AOP.Interfaces
{
    public interface IModifiableType
    {
        bool IsInterceptionEnabled { get; set; }

        IAroundInvokeProvider AroundInvokeProvider { get; set; }

        IMethodReplacementProvider MethodReplacementProvider { get; set; }
    }

    public interface IAroundInvokeProvider
    {
        /// <summary>Gives what runs around this call, or null when nothing should.</summary>
        IAroundInvoke GetSurroundingImplementation(InvocationInfo context);
    }

    public interface IAroundInvoke
    {
        void BeforeInvoke(InvocationInfo context);

        void AfterInvoke(InvocationInfo context);
    }

    /// <summary>
    /// Named by IModifiableType only; this stand-in replaces no method bodies.
    /// </summary>
    public interface IMethodReplacementProvider
    {
    }

    /// <summary>
    /// One call of a wrapped setter: the instance, the method and its arguments.
    /// </summary>
    public class InvocationInfo
    {
        private IAroundInvoke aroundInvoke;

        public object Target { get; private set; }

        public MethodBase TargetMethod { get; private set; }

        public object[] Arguments { get; private set; }

        /// <summary>
        /// Called by a wrapped setter before its original body; gives null when interception is
        /// off or nothing surrounds the call.
        /// </summary>
        public static InvocationInfo Begin(IModifiableType target, MethodBase method, object argument)
        {
            if (!target.IsInterceptionEnabled || target.AroundInvokeProvider == null)
                return null;
            var info = new InvocationInfo { Target = target, TargetMethod = method, Arguments = new[] { argument } };
            info.aroundInvoke = target.AroundInvokeProvider.GetSurroundingImplementation(info);
            if (info.aroundInvoke == null)
                return null;
            info.aroundInvoke.BeforeInvoke(info);
            return info;
        }

        /// <summary>Called by a wrapped setter after its original body, with what Begin gave.</summary>
        public static void End(InvocationInfo info)
        {
            if (info != null)
                info.aroundInvoke.AfterInvoke(info);
        }
    }
}
