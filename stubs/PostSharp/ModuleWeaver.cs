// Stand-in for PostSharp's build-time weaving, run by Fody. On each class that carries an
// InstanceLevelAspect it does what the aspect's advice attributes declare: one aspect per
// object (InstanceLevelAspect.Attach binds its imports), the introduced interface and members
// forwarding to the aspect, and every instance, non-abstract property setter routed through
// the [OnLocationSetValueAdvice] method, the original setter kept for ProceedSetValue.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using PostSharp.Aspects;
using PostSharp.Reflection;

namespace PostSharp
{
    public class ModuleWeaver : BaseModuleWeaver
    {
        public override IEnumerable<string> GetAssembliesForScanning()
        {
            return new[] { "PostSharp" };
        }

        public override void Execute()
        {
            foreach (var type in ModuleDefinition.GetTypes().ToList())
            {
                foreach (var aspect in type.CustomAttributes.Select(a => a.AttributeType.Resolve()).Where(IsInstanceLevelAspect).ToList())
                    Weave(type, aspect);
            }
        }

        private static bool IsInstanceLevelAspect(TypeDefinition type)
        {
            for (; type != null; type = type.BaseType == null ? null : type.BaseType.Resolve())
            {
                if (type.FullName == typeof(InstanceLevelAspect).FullName)
                    return true;
            }
            return false;
        }

        private static T Named<T>(ICustomAttribute attribute, string name)
        {
            return attribute.Properties.Where(p => p.Name == name).Select(p => (T)p.Argument.Value).FirstOrDefault();
        }

        private static CustomAttribute Find(ICustomAttributeProvider member, string attributeName)
        {
            return member.CustomAttributes.FirstOrDefault(a => a.AttributeType.Name == attributeName);
        }

        private void Weave(TypeDefinition type, TypeDefinition aspect)
        {
            var aspectField = new FieldDefinition("<" + aspect.Name + ">", FieldAttributes.Private, ModuleDefinition.ImportReference(aspect));
            type.Fields.Add(aspectField);

            // One aspect per object, made before the constructor's own body runs.
            var attach = ModuleDefinition.ImportReference(FindTypeDefinition(typeof(InstanceLevelAspect).FullName).Methods.Single(m => m.Name == "Attach"));
            var aspectConstructor = ModuleDefinition.ImportReference(aspect.GetConstructors().Single(c => !c.IsStatic && !c.HasParameters));
            foreach (var constructor in type.GetConstructors().Where(c => !c.IsStatic && !CallsOwnConstructor(c, type)))
            {
                var il = constructor.Body.GetILProcessor();
                var first = constructor.Body.Instructions[0];
                il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
                il.InsertBefore(first, il.Create(OpCodes.Newobj, aspectConstructor));
                il.InsertBefore(first, il.Create(OpCodes.Dup));
                il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
                il.InsertBefore(first, il.Create(OpCodes.Call, attach));
                il.InsertBefore(first, il.Create(OpCodes.Stfld, aspectField));
            }

            foreach (var introduce in aspect.CustomAttributes.Where(a => a.AttributeType.Name == "IntroduceInterfaceAttribute"))
            {
                var interfaceType = (TypeReference)introduce.ConstructorArguments[0].Value;
                if (type.Interfaces.All(i => i.InterfaceType.FullName != interfaceType.FullName))
                    type.Interfaces.Add(new InterfaceImplementation(ModuleDefinition.ImportReference(interfaceType)));
            }

            foreach (var method in aspect.Methods)
            {
                var introduce = Find(method, "IntroduceMemberAttribute");
                if (introduce == null || type.Methods.Any(m => m.Name == method.Name))
                    continue;
                var attributes = Named<int>(introduce, "Visibility") == (int)Visibility.Family ? MethodAttributes.Family : MethodAttributes.Public;
                if (!Named<bool>(introduce, "IsVirtual"))
                    attributes |= MethodAttributes.Final;
                Forward(type, aspectField, method, attributes);
            }

            foreach (var aspectEvent in aspect.Events)
            {
                if (Find(aspectEvent, "IntroduceMemberAttribute") == null || type.Events.Any(e => e.Name == aspectEvent.Name))
                    continue;
                // Final but virtual, so that the accessors can implement the introduced interface.
                var attributes = MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.SpecialName;
                type.Events.Add(new EventDefinition(aspectEvent.Name, EventAttributes.None, ModuleDefinition.ImportReference(aspectEvent.EventType))
                {
                    AddMethod = Forward(type, aspectField, aspectEvent.AddMethod, attributes),
                    RemoveMethod = Forward(type, aspectField, aspectEvent.RemoveMethod, attributes)
                });
            }

            var advice = ModuleDefinition.ImportReference(aspect.Methods.Single(m => Find(m, "OnLocationSetValueAdviceAttribute") != null));
            var argsConstructor = ModuleDefinition.ImportReference(FindTypeDefinition(typeof(LocationInterceptionArgs).FullName).GetConstructors().Single());
            foreach (var property in type.Properties.Where(p => p.SetMethod != null && !p.SetMethod.IsStatic && !p.SetMethod.IsAbstract && !p.HasParameters))
            {
                var original = property.SetMethod;
                var setter = new MethodDefinition(original.Name, original.Attributes, original.ReturnType);
                setter.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None, original.Parameters[0].ParameterType));
                original.Name = LocationInterceptionArgs.OriginalSetterPrefix + original.Name;
                original.Attributes = MethodAttributes.Private | MethodAttributes.HideBySig;
                property.SetMethod = setter;
                type.Methods.Add(setter);

                var il = setter.Body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, aspectField);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Box, setter.Parameters[0].ParameterType);
                il.Emit(OpCodes.Newobj, argsConstructor);
                il.Emit(OpCodes.Callvirt, advice);
                il.Emit(OpCodes.Ret);
            }
        }

        private static bool CallsOwnConstructor(MethodDefinition constructor, TypeDefinition type)
        {
            return constructor.Body.Instructions.Any(i => i.OpCode == OpCodes.Call && i.Operand is MethodReference called
                                                        && called.Name == ".ctor" && called.DeclaringType.FullName == type.FullName);
        }

        /// <summary>Adds to the class a method that calls the aspect's method of the same name.</summary>
        private MethodDefinition Forward(TypeDefinition type, FieldDefinition aspectField, MethodDefinition target, MethodAttributes attributes)
        {
            var method = new MethodDefinition(target.Name, attributes | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                                              ModuleDefinition.ImportReference(target.ReturnType));
            foreach (var parameter in target.Parameters)
                method.Parameters.Add(new ParameterDefinition(parameter.Name, parameter.Attributes, ModuleDefinition.ImportReference(parameter.ParameterType)));

            var il = method.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, aspectField);
            foreach (var parameter in method.Parameters)
                il.Emit(OpCodes.Ldarg, parameter);
            il.Emit(OpCodes.Callvirt, ModuleDefinition.ImportReference(target));
            il.Emit(OpCodes.Ret);
            type.Methods.Add(method);
            return method;
        }
    }
}
