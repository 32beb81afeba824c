// Stand-in for FishNet's RPC code generation. Each method marked [ServerRpc], [TargetRpc] or
// [ObserversRpc] gets a prologue that hands the call to NetworkBehaviour.QueueRpc, which queues it
// for a later frame; the body runs only when the queued call is delivered.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    static readonly string[] rpcs = { "ServerRpcAttribute", "TargetRpcAttribute", "ObserversRpcAttribute" };

    public override void Execute()
    {
        MethodDefinition queue = ModuleDefinition.GetType("FishNet.Object.NetworkBehaviour").Methods.First(m => m.Name == "QueueRpc");
        foreach (MethodDefinition method in ModuleDefinition.GetTypes().SelectMany(t => t.Methods)
            .Where(m => m.HasBody && m.CustomAttributes.Any(a => a.AttributeType.Namespace == "FishNet.Object" && rpcs.Contains(a.AttributeType.Name))))
        {
            method.Body.SimplifyMacros();
            ILProcessor il = method.Body.GetILProcessor();
            Instruction first = method.Body.Instructions[0];
            var code = new List<Instruction>
            {
                il.Create(OpCodes.Ldarg_0),
                il.Create(OpCodes.Ldtoken, method),
                il.Create(OpCodes.Ldc_I4, method.Parameters.Count),
                il.Create(OpCodes.Newarr, TypeSystem.ObjectReference),
            };
            foreach (ParameterDefinition p in method.Parameters)
            {
                code.Add(il.Create(OpCodes.Dup));
                code.Add(il.Create(OpCodes.Ldc_I4, p.Index));
                code.Add(il.Create(OpCodes.Ldarg, p));
                if (p.ParameterType.IsValueType)
                    code.Add(il.Create(OpCodes.Box, p.ParameterType));
                code.Add(il.Create(OpCodes.Stelem_Ref));
            }
            code.Add(il.Create(OpCodes.Call, queue));
            code.Add(il.Create(OpCodes.Brfalse, first));
            code.Add(il.Create(OpCodes.Ret));
            foreach (Instruction i in code)
                il.InsertBefore(first, i);
            method.Body.OptimizeMacros();
        }
    }

    public override IEnumerable<string> GetAssembliesForScanning() => Enumerable.Empty<string>();
}
