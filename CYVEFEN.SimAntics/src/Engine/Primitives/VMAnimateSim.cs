using System;
using CYVEFEN.SimAntics.Engine.Scopes;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Animate Sim: the caller plays an animation for its length, one frame a tick, without
    /// graphics; the animation is named after the action it plays for. Operand: uint16 animation
    /// ID, byte VMAnimationScope, a zero byte, uint16 length in frames. A money object's sale cheer
    /// is skipped, and a make animation cut before goes on from its saved frame. When the action
    /// is asked to stop (NotifyIdle) the animation is cut there (false); an animation begun after a
    /// make was cut in a move, or a watering cut, does not play (false).
    /// </summary>
    public static class VMAnimateSim
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var av = frame.Caller as VMAvatar;
            if (frame.Thread.IsCheck || av == null) return VMPrimitiveExitCode.ERROR;
            var act = frame.Thread.ActiveAction;
            var st = frame.Animation;
            if (st == null)
            {
                if (PellenorMoney.StoppedInMove(frame) || PellenorMoney.PlantWaterCut(frame)) return VMPrimitiveExitCode.RETURN_FALSE;
                if (PellenorMoney.NoCheer(frame, BitConverter.ToUInt16(o, 0), (VMAnimationScope)o[2])) return VMPrimitiveExitCode.RETURN_TRUE;
                st = frame.Animation = new VMAnimationState { Anim = new Animation { Name = act?.Name ?? "", NumFrames = BitConverter.ToUInt16(o, 4) } };
                st.CurrentFrame = Math.Max(0, PellenorMoney.Resume(frame, av, st));
                av.Animations.Add(st);
            }
            if (act != null && act.NotifyIdle)
            {
                PellenorMoney.OnCut(av, st, act);
                av.Animations.Remove(st);
                frame.Animation = null;
                return VMPrimitiveExitCode.RETURN_FALSE;
            }
            if (++st.CurrentFrame < st.Anim.NumFrames) return VMPrimitiveExitCode.CONTINUE_NEXT_TICK;
            st.EndReached = true;
            av.Animations.Remove(st);
            frame.Animation = null;
            return VMPrimitiveExitCode.RETURN_TRUE;
        }
    }
}
