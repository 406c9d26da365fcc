using System;
using System.IO;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player seated in a makeover chair takes a new look (sex, skin, head and outfit, encoded as
    /// a staff look: PellenorStaff.EncodeA / EncodeB). Every VM dresses the sim; PellenorDone tells
    /// the client the makeover is finished.
    /// </summary>
    public class VMNetPellenorMakeoverCmd : VMNetCommandBodyAbstract
    {
        /// <summary>Raised after a makeover is applied, on every VM.</summary>
        public static Action<VM, VMNetPellenorMakeoverCmd> PellenorDone;

        public short LookA, LookB;

        /// <summary>The makeover chair a sim sits in, or null.</summary>
        public static VMEntity ChairOf(VMAvatar a)
        {
            if (a == null) return null;
            if (IsChair(a.Container)) return a.Container;
            // Seated: the chair's Sit is the active action and its routine is past the walk (step 0).
            var act = a.Thread?.ActiveAction;
            if (act == null || !IsChair(act.Callee) || !string.Equals(act.Name, "Sit", StringComparison.OrdinalIgnoreCase)) return null;
            var stack = a.Thread.Stack;
            return stack.Count > 0 && stack[0].InstructionPointer > 0 ? act.Callee : null;
        }

        /// <summary>A makeover chair: "makeover" in its file name.</summary>
        public static bool IsChair(VMEntity e)
        {
            try { return e != null && !e.Dead && (e.Object?.Resource?.MainIff?.Filename ?? "").IndexOf("makeover", StringComparison.OrdinalIgnoreCase) >= 0; }
            catch (Exception) { return false; }
        }

        private PellenorStaff.Look Look()
        {
            return new PellenorStaff.Look { Female = (LookA & PellenorStaff.Female) != 0, Skin = (LookA >> 10) & 3, Head = LookA & 0x3FF, Body = LookB & 0xFF };
        }

        /// <summary>Dresses the sim in this look; false, and nothing changed, when the look isn't whole.</summary>
        public bool Dress(VMAvatar sim)
        {
            var l = Look();
            if (!PellenorStaff.Valid(l)) return false;
            sim.SetPersonData(VMPersonDataVariable.Gender, (short)(l.Female ? 1 : 0));
            sim.SkinTone = (CYVEFEN.Vitaboy.AppearanceType)l.Skin;
            sim.DefaultSuits.Daywear = new VMOutfitReference(PellenorStaff.Bodies(l.Female)[l.Body]);
            sim.BodyOutfit = sim.DefaultSuits.Daywear;
            sim.HeadOutfit = new VMOutfitReference(PellenorStaff.Heads(l.Female)[l.Head]);
            return true;
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (caller == null || !Dress(caller)) return false;
            PellenorDone?.Invoke(vm, this);
            return true;
        }

        /// <summary>Only a player seated in a makeover chair, with a whole look.</summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || vm.TS1 || caller.PersistID == 0 || ChairOf(caller) == null) return false;
            return (LookA & PellenorStaff.Set) != 0 && PellenorStaff.Valid(Look());
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(LookA);
            writer.Write(LookB);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            LookA = reader.ReadInt16();
            LookB = reader.ReadInt16();
        }
    }
}
