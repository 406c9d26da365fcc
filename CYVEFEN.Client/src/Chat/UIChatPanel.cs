using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.Controllers;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Ninject;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The chat on the in-lot screen (CoreGameScreen.ChatPanel): binds PellenorChat to the player when the lot
    /// starts, turns what is said on the lot (the VM's chat events) into chat lines, says the player's lines on the lot
    /// through the VM (the chat command, in the channel picked), knows the lot's channels and who is here, hands the
    /// lines text to speech would read to its device, and holds the chat window (ChatDialog).
    /// </summary>
    public class UIChatPanel : UIContainer
    {
        public VM vm;
        public UIChatDialog ChatDialog;
        /// <summary>The channel the player's lines are said in: 0 the lot's own chat, else a channel's id.</summary>
        public byte Channel;
        /// <summary>The newest line handed to text to speech (or passed over), by its serial.</summary>
        private long Spoken;

        public UIChatPanel(VM vm, CoreGameScreenController controller)
        {
            this.vm = vm;
            PellenorChat.Attach(CYVEFENFacade.Kernel.Get<Network.Network>(), CYVEFENFacade.Kernel.Get<IClientDataService>(), controller);
            // Lines from before this lot are not read aloud.
            Spoken = PellenorChat.Serial;
            vm.OnChatEvent += OnChatEvent;
            // The player's chat colour and voice on this lot.
            vm.SendCommand(new VMNetChatParamCmd
            {
                Col = new Color(PellenorChat.MyColor),
                Pitch = (sbyte)MathHelper.Clamp(GlobalSettings.Default.ChatTTSPitch, -100, 100)
            });
            ChatDialog = new UIChatDialog(this);
            Add(ChatDialog);
        }

        /// <summary>A line said on the lot: an emote when it starts with the emote mark, drawn in the sim's chat colour.</summary>
        private void OnChatEvent(VMChatEvent evt)
        {
            var sim = vm.GetAvatarByPersist(evt.SenderUID);
            string text = evt.Text ?? "";
            int kind = PellenorChatKind.Say;
            if (text.Length > 0 && text[0] == PellenorChat.EmoteMark)
            {
                kind = PellenorChatKind.Emote;
                text = text.Substring(1);
            }
            PellenorChat.Add(new PellenorChatLine
            {
                Kind = kind,
                Evt = evt,
                UID = evt.SenderUID,
                Out = evt.SenderUID == vm.MyUID,
                Name = sim != null ? sim.Name : (PellenorChat.NameOf(evt.SenderUID) ?? ""),
                Col = sim != null ? sim.TSOState.ChatColor : Color.LightGray,
                Text = text
            });
        }

        /// <summary>Says the typed line where PellenorChat.Route leaves it: on the lot, in the channel picked.</summary>
        public void Send(string text)
        {
            if (PellenorChat.Route(ref text, this)) return;
            if (string.IsNullOrEmpty(text)) return;
            vm.SendCommand(new VMNetChatCmd { Message = text, ChannelID = Channel });
        }

        /// <summary>The lot's channels as /1, /2 ...: the lot's own chat first, then its channels in their order.</summary>
        public List<KeyValuePair<int, VMTSOChatChannel>> Channels()
        {
            var list = new List<KeyValuePair<int, VMTSOChatChannel>>();
            list.Add(new KeyValuePair<int, VMTSOChatChannel>(1, new VMTSOChatChannel
            {
                ID = 0,
                Name = "Here",
                Description = "Everyone on this property",
                TextColor = PellenorSkin.Solid(PellenorSkin.Col("", PellenorChat.KindHex(PellenorChatKind.Say)))
            }));
            foreach (var ch in vm.TSOState.ChatChannels) list.Add(new KeyValuePair<int, VMTSOChatChannel>(list.Count + 1, ch));
            return list;
        }

        /// <summary>The channel of this id, or null (0, the lot's own chat, has none).</summary>
        public VMTSOChatChannel ChannelOf(byte id)
        {
            return id == 0 ? null : vm.TSOState.ChatChannels.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>The names of the sims on the lot.</summary>
        public List<string> PellenorNamesHere()
        {
            return vm.Entities.OfType<VMAvatar>().Where(x => !x.Dead).Select(x => x.Name).ToList();
        }

        /// <summary>Says the player's lines in the index-th channel (1: the lot's own chat); false when there is none.</summary>
        public bool PellenorPickChannel(int index)
        {
            var channels = Channels();
            if (index < 1 || index > channels.Count) return false;
            Channel = channels[index - 1].Value.ID;
            ChatDialog?.RenderEvents();
            return true;
        }

        /// <summary>Whether the player runs this lot.</summary>
        public bool PellenorIsAdmin()
        {
            var me = vm.GetAvatarByPersist(vm.MyUID);
            return me != null && me.AvatarState.Permissions >= VMTSOAvatarPermissions.Admin;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            Speak();
        }

        /// <summary>
        /// Hands each new line that the text to speech mode reads to the speech device, in the speaker's pitch: in mode 2
        /// every line another sim says, whispers or says to the city; in mode 1 only lines said in a channel that has it
        /// on. Notes and the player's own lines are not read.
        /// </summary>
        private void Speak()
        {
            var lines = PellenorChat.Lines;
            int mode = GlobalSettings.Default.TTSMode;
            int start = lines.Count;
            while (start > 0 && lines[start - 1].Serial > Spoken) start--;
            for (int i = start; i < lines.Count; i++) Say(lines[i], mode);
            Spoken = PellenorChat.Serial;
        }

        private void Say(PellenorChatLine line, int mode)
        {
            if (mode <= 0 || line.Out || line.Kind == PellenorChatKind.Info || line.Text.Length == 0) return;
            if (mode == 1)
            {
                var ch = line.Evt != null ? ChannelOf(line.Evt.ChannelID) : null;
                if (ch == null || !ch.EnableTTS) return;
            }
            var sim = line.Evt != null ? vm.GetAvatarByPersist(line.UID) : null;
            int pitch = sim != null ? sim.TSOState.ChatTTSPitch : 0;
            CYVEFEN.Common.Audio.TTSDevice.Speak(line.Kind == PellenorChatKind.Emote ? line.Name + " " + line.Text : line.Text, pitch);
        }
    }
}
