using System;
using CYVEFEN.Content;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// A sim: person data, motives, looks, rights and money, and a thread of actions.
    /// </summary>
    public class VMAvatar : VMEntity
    {
        public const uint TEMPLATE_PERSON = 0x50455253;
        /// <summary>Person data slots kept per avatar (the Pellenor rules use up to 234).</summary>
        public const int PersonDataCount = 256;

        public bool IsPet;
        public bool IsCat;
        /// <summary>The sim as the 3D renderer draws it, dressed by its outfits and skin tone.</summary>
        public SimAvatar Avatar = new SimAvatar();
        public VMAvatarDefaultSuits DefaultSuits = new VMAvatarDefaultSuits();
        private AppearanceType _SkinTone;
        private VMOutfitReference _BodyOutfit;
        private VMOutfitReference _HeadOutfit;

        public AppearanceType SkinTone
        {
            get { return _SkinTone; }
            set { _SkinTone = value; Avatar.Appearance = value; }
        }

        public VMOutfitReference BodyOutfit
        {
            get { return _BodyOutfit; }
            set
            {
                _BodyOutfit = value;
                Avatar.Body = value != null ? CYVEFEN.Content.Content.Get().AvatarOutfits.Get(value.ID) : null;
                Avatar.Handgroup = Avatar.Body;
            }
        }

        public VMOutfitReference HeadOutfit
        {
            get { return _HeadOutfit; }
            set
            {
                _HeadOutfit = value;
                Avatar.Head = value != null ? CYVEFEN.Content.Content.Get().AvatarOutfits.Get(value.ID) : null;
            }
        }
        /// <summary>The money shown over the sim's head, and until which tick.</summary>
        public int MoneyHeadline;
        public uint MoneyHeadlineUntil;
        public bool PellenorHasProf = true;
        public bool PellenorHasBoost = true;
        public bool PellenorHasNight = true;
        public bool PellenorHasRest = true;
        public bool PellenorHasTired = true;
        public bool PellenorHasVisit2 = true;
        /// <summary>Times a sim was hurried, since the perf log last took them.</summary>
        public static int PellenorStatHurry;
        /// <summary>The animations the sim is playing (AnimateSim adds and removes them).</summary>
        public System.Collections.Generic.List<VMAnimationState> Animations = new System.Collections.Generic.List<VMAnimationState>();
        /// <summary>Animation layers the pose log reports: a tail, a pinned pose and a blend out.</summary>
        public CYVEFEN.Vitaboy.Animation PellenorTailAnim, PellenorPinAnim, PellenorBlendAnim;
        public bool PellenorTailOn;
        public int PellenorBlendLeft;

        private short[] PersonData = new short[PersonDataCount];
        private short[] MotiveData = new short[16];
        private short StaffOf;

        public VMAvatar(GameObject obj) : base(obj)
        {
            PlatformState = new VMTSOAvatarState();
            Thread = new VMThread(this);
        }

        public VMTSOAvatarState AvatarState
        {
            get { return (VMTSOAvatarState)PlatformState; }
        }

        public new VMTSOAvatarState TSOState
        {
            get { return (VMTSOAvatarState)PlatformState; }
        }

        /// <summary>The post a staff sim works at (0 for everyone else).</summary>
        public short PellenorStaffOf
        {
            get { return StaffOf; }
        }

        public void PellenorSetStaff(short postId)
        {
            StaffOf = postId;
        }

        public short GetPersonData(VMPersonDataVariable v)
        {
            int i = (int)v;
            return i >= 0 && i < PersonData.Length ? PersonData[i] : (short)0;
        }

        public void SetPersonData(VMPersonDataVariable v, short value)
        {
            int i = (int)v;
            if (i >= 0 && i < PersonData.Length) PersonData[i] = value;
        }

        public short GetMotiveData(VMMotive m)
        {
            return MotiveData[(int)m];
        }

        public void SetMotiveData(VMMotive m, short value)
        {
            MotiveData[(int)m] = Math.Max((short)-100, Math.Min((short)100, value));
        }

        /// <summary>
        /// The avatar's own upkeep each tick: its needs decay once a game minute; on the server its
        /// skill rest and boosts run down every tick, and once a game minute its spa and dance
        /// minutes count and customers served while it was away are credited.
        /// </summary>
        public void Tick(VM vm, bool minute)
        {
            if (minute) VMAvatarMotiveDecay.Decay(vm, this);
            if (!vm.IsServer || vm.TS1) return;
            PellenorSkillRest.Tick(this, vm);
            PellenorBoost.Tick(vm, this);
            if (!minute) return;
            PellenorSpa.Tick(vm, this);
            PellenorNightOut.Tick(vm, this);
            PellenorOfflineCredits.Apply(vm, this);
        }

        public void ShowMoneyHeadline(int amount)
        {
            MoneyHeadline = amount;
            var vm = Thread?.Context?.VM;
            MoneyHeadlineUntil = (vm?.Scheduler.CurrentTickID ?? 0) + 90;
        }
    }
}
