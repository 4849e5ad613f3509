// Stand-in for MonoMod's IL cursor library (MonoMod.Cil): a manipulator gets the game method's body as
// Mono.Cecil reads it, finds instructions by pattern and inserts new ones before the cursor.
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }

        public ILContext(MethodDefinition method) => Method = method;
    }

    public enum MoveType { Before, After }

    public class ILCursor
    {
        private readonly ILContext context;

        /// <summary>The cursor stands before the instruction at this index.</summary>
        private int index;

        public ILCursor(ILContext context) => this.context = context;

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

        /// <summary>
        /// Looks from the cursor on for instructions that match the predicates one after another, and
        /// moves before the first of them or after the last.
        /// </summary>
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            var instructions = context.Method.Body.Instructions;
            for (int i = index; i + predicates.Length <= instructions.Count; i++)
            {
                if (Enumerable.Range(0, predicates.Length).All(j => predicates[j](instructions[i + j])))
                {
                    index = moveType == MoveType.After ? i + predicates.Length : i;
                    return true;
                }
            }
            return false;
        }

        public void Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        /// <summary>Cecil's processor turns the number into the local or argument that the opcode takes.</summary>
        public void Emit(OpCode opcode, int value) => Insert(context.Method.Body.GetILProcessor().Create(opcode, value));

        /// <summary>Calls the delegate's method, which takes its arguments from the stack: static methods only.</summary>
        public void EmitDelegate<T>(T del) where T : Delegate => Insert(Instruction.Create(OpCodes.Call, context.Method.Module.ImportReference(del.Method)));

        private void Insert(Instruction instruction) => context.Method.Body.Instructions.Insert(index++, instruction);
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdloc(this Instruction instr, out int value)
        {
            value = instr.OpCode.Code switch
            {
                Code.Ldloc_0 => 0,
                Code.Ldloc_1 => 1,
                Code.Ldloc_2 => 2,
                Code.Ldloc_3 => 3,
                Code.Ldloc or Code.Ldloc_S => ((VariableDefinition)instr.Operand).Index,
                _ => -1
            };
            return value >= 0;
        }

        public static bool MatchLdarg(this Instruction instr, int value) => value == instr.OpCode.Code switch
        {
            Code.Ldarg_0 => 0,
            Code.Ldarg_1 => 1,
            Code.Ldarg_2 => 2,
            Code.Ldarg_3 => 3,
            Code.Ldarg or Code.Ldarg_S => ((ParameterDefinition)instr.Operand).Sequence,
            _ => -1
        };

        public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Ldfld && instr.Operand is FieldReference field && Is<T>(field, name);

        public static bool MatchCall<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Call && instr.Operand is MethodReference method && Is<T>(method, name);

        private static bool Is<T>(MemberReference member, string name) => member.DeclaringType.FullName == typeof(T).FullName && member.Name == name;
    }
}
