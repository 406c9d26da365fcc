using System;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Common.Utils;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Ninject;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// A plain page for one sim (CoreGameScreenController.ShowPersonPage): the portrait and name of a sim on this lot,
    /// and the sim's professions (PellenorProfSection); on one's own page a profession row opens the picker.
    /// </summary>
    public class PellenorSimPage : UIDialog
    {
        private const int W = 340, H = 276;

        public uint AvatarId;
        private VM Vm;
        public PellenorProfSection Professions;
        private UILabel Who;

        public PellenorSimPage(VM vm, uint avatarId) : base(UIDialogStyle.Close, true)
        {
            Vm = vm;
            AvatarId = avatarId;
            var a = Sim();
            Caption = a != null ? a.Name : "Sim " + avatarId;
            // A sim elsewhere is named by the data service, as the chat names them.
            if (a == null)
            {
                try
                {
                    CYVEFENFacade.Kernel.Get<IClientDataService>().Get<Avatar>(avatarId).ContinueWith(t => GameThread.InUpdate(() =>
                    {
                        string name = t.IsCompletedSuccessfully ? t.Result?.Avatar_Name : null;
                        if (!string.IsNullOrEmpty(name)) Caption = name;
                    }));
                }
                catch (Exception) { }
            }

            var style = TextStyle.DefaultLabel.Clone();
            style.Size = 9; style.Shadow = false;
            style.Color = PellenorSkin.Solid(PellenorUI.Col("dim", 1f));
            Who = new UILabel
            {
                Position = new Vector2(96, 48), Size = new Vector2(W - 112, 18), CaptionStyle = style,
                Alignment = TextAlignment.Left | TextAlignment.Middle,
                Caption = vm != null && avatarId == vm.MyUID ? "You" : a != null ? "Here on this lot" : "Elsewhere in town"
            };
            Add(Who);

            Professions = new PellenorProfSection(() => AvatarId, () => Vm != null && AvatarId == Vm.MyUID);
            Professions.Position = new Vector2(16, 104);
            Add(Professions);

            SetSize(W, H);
            CloseButton.OnButtonClick += (b) => UIScreen.RemoveDialog(this);
        }

        /// <summary>The sim on this lot, or null when the sim is elsewhere.</summary>
        private VMAvatar Sim()
        {
            try { return Vm?.GetAvatarByPersist(AvatarId); } catch (Exception) { return null; }
        }

        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            var a = Sim();
            if (a != null) { try { PellenorHeadRender.Ensure(batch, a); } catch (Exception) { } }
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            var a = Sim();
            var face = a == null ? null : PellenorHeadRender.Get(a);
            if (face == null) return;
            // The portrait fits a 64 pixel square under the caption.
            float s = Math.Min(64f / face.Width, 64f / face.Height);
            DrawLocalTexture(batch, face, null, new Vector2(16 + (64 - face.Width * s) / 2, 32 + (64 - face.Height * s) / 2), new Vector2(s, s));
        }
    }
}
