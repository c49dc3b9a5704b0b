// Replacement for FishNet's code generation, for ServerRpcs only: rewrites, in place, each method of
// the given assembly that has [FishNet.Object.ServerRpc] so that it begins with
//   if (!NetworkBehaviour.TakeRpcDelivery()) { NetworkBehaviour.QueueServerRpc(this, "Name", new object[] { args }, requireOwnership); return; }
// The NetworkManager later runs the method with the delivery flag set. Already rewritten methods
// are left alone, and an assembly with nothing to rewrite is not written. Written for this project.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

/// <summary>
/// Reads the assembly, and its PDB if present, then prepends a queueing step to each ServerRpc
/// method that does not yet have one. Unlike FishNet's generated code, which writes each argument
/// with a serializer and sends it over the network, this step boxes the arguments into an object
/// array and queues them in-process. A parameter type that FishNet could not serialize therefore
/// still passes here.
/// </summary>
static class Program
{
    const string RpcAttribute = "FishNet.Object.ServerRpcAttribute";
    const string BehaviourType = "FishNet.Object.NetworkBehaviour";

    static int Main(string[] args)
    {
        if (args.Length != 1) { Console.Error.WriteLine("usage: CodeGen <assembly path>"); return 2; }
        string path = args[0], pdbPath = Path.ChangeExtension(path, ".pdb");
        bool symbols = File.Exists(pdbPath);
        // Read in memory so that the files can be overwritten.
        var readerParameters = new ReaderParameters { ReadSymbols = symbols };
        if (symbols)
        {
            readerParameters.SymbolStream = new MemoryStream(File.ReadAllBytes(pdbPath));
            readerParameters.SymbolReaderProvider = new PortablePdbReaderProvider();
        }
        using var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), readerParameters);

        var rpcs = module.GetTypes().SelectMany(t => t.Methods)
            .Where(m => m.HasBody && m.CustomAttributes.Any(a => a.AttributeType.FullName == RpcAttribute) && !IsRewritten(m))
            .ToList();
        if (rpcs.Count > 0)
        {
            var behaviour = module.GetTypeReferences().FirstOrDefault(t => t.FullName == BehaviourType)
                ?? throw new InvalidOperationException($"{path} has ServerRpcs but no reference to {BehaviourType}");
            var take = new MethodReference("TakeRpcDelivery", module.TypeSystem.Boolean, behaviour);
            var queue = new MethodReference("QueueServerRpc", module.TypeSystem.Void, behaviour);
            foreach (var type in new[] { behaviour, module.TypeSystem.String, new ArrayType(module.TypeSystem.Object), module.TypeSystem.Boolean })
                queue.Parameters.Add(new ParameterDefinition(type));
            foreach (var method in rpcs) Rewrite(method, take, queue);
            module.Write(path, new WriterParameters { WriteSymbols = symbols, SymbolWriterProvider = symbols ? new PortablePdbWriterProvider() : null });
        }
        Console.WriteLine($"CodeGen: rewrote {rpcs.Count} ServerRpc method(s) in {Path.GetFileName(path)}.");
        return 0;
    }

    static bool IsRewritten(MethodDefinition m) =>
        m.Body.Instructions.FirstOrDefault() is { OpCode.Code: Code.Call, Operand: MethodReference { Name: "TakeRpcDelivery" } };

    static void Rewrite(MethodDefinition method, MethodReference take, MethodReference queue)
    {
        if (method.IsStatic || method.Parameters.Any(p => p.ParameterType.IsByReference))
            throw new InvalidOperationException($"ServerRpc {method.FullName} must be an instance method without ref or out parameters");
        var attribute = method.CustomAttributes.First(a => a.AttributeType.FullName == RpcAttribute);
        var requireOwnership = attribute.Properties.Concat(attribute.Fields)
            .Where(a => a.Name == "RequireOwnership").Select(a => (bool)a.Argument.Value).DefaultIfEmpty(true).First();

        var body = method.Body;
        body.SimplifyMacros();
        var il = body.GetILProcessor();
        var original = body.Instructions[0];
        var prologue = new[]
        {
            il.Create(OpCodes.Call, take),
            il.Create(OpCodes.Brtrue, original),
            il.Create(OpCodes.Ldarg_0),
            il.Create(OpCodes.Ldstr, method.Name),
            il.Create(OpCodes.Ldc_I4, method.Parameters.Count),
            il.Create(OpCodes.Newarr, method.Module.TypeSystem.Object),
        }.ToList();
        foreach (var p in method.Parameters)
        {
            prologue.Add(il.Create(OpCodes.Dup));
            prologue.Add(il.Create(OpCodes.Ldc_I4, p.Index));
            prologue.Add(il.Create(OpCodes.Ldarg, p));
            if (p.ParameterType.IsValueType || p.ParameterType.IsGenericParameter) prologue.Add(il.Create(OpCodes.Box, p.ParameterType));
            prologue.Add(il.Create(OpCodes.Stelem_Ref));
        }
        prologue.Add(il.Create(requireOwnership ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0));
        prologue.Add(il.Create(OpCodes.Call, queue));
        prologue.Add(il.Create(OpCodes.Ret));
        foreach (var instruction in prologue) il.InsertBefore(original, instruction);
        body.OptimizeMacros();
    }
}
