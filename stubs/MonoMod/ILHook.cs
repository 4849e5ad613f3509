// Stand-in for MonoMod's IL hooks (the part of MonoMod that the game's generated IL events rest on): the
// game method's body, as Mono.Cecil reads it from this assembly, goes through every manipulator, is
// compiled into a DynamicMethod and runs in its place from then on. The compiler knows the opcodes and
// operands of plain bodies: no exception blocks, switches or generic members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Emit = System.Reflection.Emit;

namespace MonoMod.Cil
{
    internal sealed class ILHook<T> where T : Delegate
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly Dictionary<string, Emit.OpCode> opcodes = typeof(Emit.OpCodes).GetFields().Select(field => (Emit.OpCode)field.GetValue(null)).ToDictionary(opcode => opcode.Name);
        private readonly string methodName;
        private readonly MethodInfo method;
        private readonly List<ILContext.Manipulator> manipulators = new List<ILContext.Manipulator>();

        /// <summary>What the game's method runs: its own body, or the manipulated one.</summary>
        public T Target { get; private set; }

        /// <summary>The game's method of that name runs Target; its own body is orig_ and the name.</summary>
        public ILHook(Type type, string methodName)
        {
            this.methodName = methodName;
            method = type.GetMethod("orig_" + methodName, All);
            Target = (T)method.CreateDelegate(typeof(T));
        }

        public void Add(ILContext.Manipulator manipulator)
        {
            manipulators.Add(manipulator);
            Build();
        }

        public void Remove(ILContext.Manipulator manipulator)
        {
            manipulators.Remove(manipulator);
            Build();
        }

        private void Build()
        {
            var definition = ModuleDefinition.ReadModule(method.DeclaringType.Assembly.Location).GetType(method.DeclaringType.FullName).Methods.First(found => found.Name == method.Name);
            definition.Name = methodName;
            foreach (var manipulator in manipulators)
                manipulator(new ILContext(definition));
            Target = Compile(definition);
        }

        private T Compile(MethodDefinition definition)
        {
            var parameters = method.GetParameters().Select(parameter => parameter.ParameterType);
            var dynamicMethod = new Emit.DynamicMethod(definition.Name, method.ReturnType, (method.IsStatic ? parameters : parameters.Prepend(method.DeclaringType)).ToArray(), method.DeclaringType, true);
            var il = dynamicMethod.GetILGenerator();
            var locals = definition.Body.Variables.Select(variable => il.DeclareLocal(Resolve(variable.VariableType))).ToArray();
            var labels = definition.Body.Instructions.ToDictionary(instruction => instruction, instruction => il.DefineLabel());
            foreach (var instruction in definition.Body.Instructions)
            {
                il.MarkLabel(labels[instruction]);
                // Short forms become long ones: inserted code can put a branch target out of a short reach.
                var name = instruction.OpCode.Name;
                var opcode = opcodes[name.EndsWith(".s") ? name.Substring(0, name.Length - 2) : name];
                switch (instruction.Operand)
                {
                    case null: il.Emit(opcode); break;
                    case Instruction target: il.Emit(opcode, labels[target]); break;
                    case VariableDefinition variable: il.Emit(opcode, locals[variable.Index]); break;
                    case ParameterDefinition parameter: il.Emit(opcode, (short)parameter.Sequence); break;
                    case sbyte number: il.Emit(opcode, (int)number); break;
                    case int number: il.Emit(opcode, number); break;
                    case long number: il.Emit(opcode, number); break;
                    case float number: il.Emit(opcode, number); break;
                    case double number: il.Emit(opcode, number); break;
                    case string text: il.Emit(opcode, text); break;
                    case TypeReference type: il.Emit(opcode, Resolve(type)); break;
                    case FieldReference field: il.Emit(opcode, Resolve(field.DeclaringType).GetField(field.Name, All)); break;
                    case MethodReference called:
                        var calledType = Resolve(called.DeclaringType);
                        var calledParameters = called.Parameters.Select(parameter => Resolve(parameter.ParameterType)).ToArray();
                        if (called.Name == ".ctor") il.Emit(opcode, calledType.GetConstructor(All, null, calledParameters, null));
                        else il.Emit(opcode, calledType.GetMethod(called.Name, All, null, calledParameters, null));
                        break;
                    default: throw new NotSupportedException(instruction.ToString());
                }
            }
            return (T)dynamicMethod.CreateDelegate(typeof(T));
        }

        private static Type Resolve(TypeReference type) => type is ArrayType array
            ? Resolve(array.ElementType).MakeArrayType()
            : AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(type.FullName.Replace('/', '+'))).First(found => found != null);
    }
}
