// Stand-in for LinFu.AOP's build-time weaving, run by Fody: in each class that implements
// IModifiableType, every property setter but IModifiableType's own is wrapped so that
// InvocationInfo.Begin runs before the original body and InvocationInfo.End after it.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace LinFu.AOP
{
    public class ModuleWeaver : BaseModuleWeaver
    {
        private static readonly string[] ModifiableTypeSetters = { "set_IsInterceptionEnabled", "set_AroundInvokeProvider", "set_MethodReplacementProvider" };

        public override IEnumerable<string> GetAssembliesForScanning()
        {
            return new[] { "mscorlib", "netstandard", "LinFu.AOP" };
        }

        public override void Execute()
        {
            var invocationInfo = FindTypeDefinition("LinFu.AOP.Interfaces.InvocationInfo");
            var begin = ModuleDefinition.ImportReference(invocationInfo.Methods.Single(m => m.Name == "Begin"));
            var end = ModuleDefinition.ImportReference(invocationInfo.Methods.Single(m => m.Name == "End"));
            var getMethodFromHandle = ModuleDefinition.ImportReference(FindTypeDefinition("System.Reflection.MethodBase").Methods
                .Single(m => m.Name == "GetMethodFromHandle" && m.Parameters.Count == 1));

            var modifiableTypes = ModuleDefinition.GetTypes()
                .Where(t => t.Interfaces.Any(i => i.InterfaceType.FullName == "LinFu.AOP.Interfaces.IModifiableType"));
            foreach (var type in modifiableTypes)
            {
                foreach (var setter in type.Properties.Select(p => p.SetMethod))
                {
                    if (setter == null || setter.IsStatic || !setter.HasBody || ModifiableTypeSetters.Contains(setter.Name))
                        continue;

                    var body = setter.Body;
                    body.SimplifyMacros();
                    var invocation = new VariableDefinition(begin.ReturnType);
                    body.Variables.Add(invocation);
                    var il = body.GetILProcessor();

                    // Every return of the original body now goes through End.
                    var epilogue = il.Create(OpCodes.Ldloc, invocation);
                    foreach (var ret in body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
                    {
                        ret.OpCode = OpCodes.Br;
                        ret.Operand = epilogue;
                    }
                    il.Append(epilogue);
                    il.Append(il.Create(OpCodes.Call, end));
                    il.Append(il.Create(OpCodes.Ret));

                    var value = setter.Parameters.Last();
                    var first = body.Instructions[0];
                    il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
                    il.InsertBefore(first, il.Create(OpCodes.Ldtoken, setter));
                    il.InsertBefore(first, il.Create(OpCodes.Call, getMethodFromHandle));
                    il.InsertBefore(first, il.Create(OpCodes.Ldarg, value));
                    il.InsertBefore(first, il.Create(OpCodes.Box, value.ParameterType));
                    il.InsertBefore(first, il.Create(OpCodes.Call, begin));
                    il.InsertBefore(first, il.Create(OpCodes.Stloc, invocation));
                    body.OptimizeMacros();
                }
            }
        }
    }
}
