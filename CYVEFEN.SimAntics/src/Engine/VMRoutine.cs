using System;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.SimAntics.Engine.Primitives;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A routine of object code, from its BHAV chunk: its argument and local counts, and its steps
    /// (a primitive below 256, else the routine it calls) with their branches and operands.
    /// </summary>
    public class VMRoutine
    {
        public ushort ID;
        public BHAV Chunk;
        public VMFunctionRTI Rti;
        public VMInstruction[] Instructions = new VMInstruction[0];
        public int Arguments;
        public int Locals;

        public VMRoutine(ushort id, BHAV chunk)
        {
            ID = id;
            Chunk = chunk;
            Rti = new VMFunctionRTI { Name = chunk?.ChunkLabel ?? "" };
            if (chunk?.Instructions == null) return;
            Arguments = chunk.Args;
            Locals = chunk.Locals;
            Instructions = new VMInstruction[chunk.Instructions.Length];
            for (int i = 0; i < Instructions.Length; i++)
            {
                var src = chunk.Instructions[i];
                var bytes = new byte[8];
                if (src.Operand != null) Array.Copy(src.Operand, bytes, Math.Min(8, src.Operand.Length));
                object operand = bytes;
                if (src.Opcode == VMPrimitives.PushInteraction)
                    operand = new VMPushInteractionOperand { Interaction = BitConverter.ToUInt16(bytes, 0), Priority = bytes[2] };
                Instructions[i] = new VMInstruction { Opcode = src.Opcode, TruePointer = src.TruePointer, FalsePointer = src.FalsePointer, Operand = operand };
            }
        }
    }
}
