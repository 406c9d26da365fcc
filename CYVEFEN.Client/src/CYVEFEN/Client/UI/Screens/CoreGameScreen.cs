using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using Ninject;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The in-lot screen: a lot run in this process, its VM both server and client, ticked from the game's Update at
    /// the VM's own rate.
    /// </summary>
    public class CoreGameScreen : UIScreen, IGameScreen
    {
        /// <summary>The VM's ticks a second (PellenorStaff.Seconds counts 30 ticks a second).</summary>
        public const int TickRate = 30;
        /// <summary>At most this many ticks are caught up in one Update, so a stall does not freeze the window.</summary>
        private const int MaxTicksPerUpdate = 10;
        /// <summary>The community lot the game opens, in the content folder.</summary>
        public const string LotFile = "lots/community.txt";

        /// <summary>The content shipped with the client, beside the program.</summary>
        public static string ContentFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "content"); }
        }

        public VM vm { get; private set; }

        /// <summary>The bottom bar.</summary>
        public UIUCP ucp;
        /// <summary>The lot's view under the panels: mouse on the lot, pie menu and tools.</summary>
        public UILotControl LotControl;
        /// <summary>The player's city avatar (auto-away, the staff badge).</summary>
        public UIGizmo gizmo;

        private Stopwatch Clock = Stopwatch.StartNew();
        private long TicksRun;
        /// <summary>The "hide things" panel, made when the bar's hide button first opens it; shown while PellenorUI.HidePanelOpen.</summary>
        public PellenorHidePanel HidePanel;
        /// <summary>The people here, made when the bar's people button first opens it; shown while PellenorUI.PeopleOpen.</summary>
        public PellenorPeoplePanel PeoplePanel;
        /// <summary>Opens a sim's page.</summary>
        public CYVEFEN.Client.Controllers.CoreGameScreenController Controller;
        /// <summary>The city and lot connections' reconnect state, top right.</summary>
        public UINetStatusTray NetStatusTray;
        /// <summary>The chat on the lot.</summary>
        public CYVEFEN.Client.UI.Panels.Chat.UIChatPanel ChatPanel;

        public CoreGameScreen()
        {
            vm = StartLot(ContentFolder, CYVEFENFacade.Kernel.Get<IVMTSOGlobalLink>());
            // The lot's player joins the city as its avatar there.
            CYVEFENFacade.Kernel.Get<Network.Network>().CityClient.Connect(vm.MyUID);
            gizmo = new UIGizmo();
            gizmo.CurrentAvatar.Value = CYVEFENFacade.Kernel.Get<CYVEFEN.Common.DataService.IClientDataService>()
                .Get<CYVEFEN.Common.DataService.Model.Avatar>(vm.MyUID).Result;
            // The lot's view and the mouse on it, under every panel.
            LotControl = new UILotControl(vm);
            Add(LotControl);
            Controller = new CYVEFEN.Client.Controllers.CoreGameScreenController(this);
            // The chat window: the chat is bound to the player as the lot starts. It sits at the bottom left, under
            // the mode panels that open over it.
            ChatPanel = new CYVEFEN.Client.UI.Panels.Chat.UIChatPanel(vm, Controller);
            Add(ChatPanel);
            // The bottom bar, above the lot's view and the chat; the chat's menus over it.
            ucp = new UIUCP(this);
            Add(ucp);
            Add(ChatPanel.ChatDialog.MenuLayer);
            NetStatusTray = new UINetStatusTray();
            Add(NetStatusTray);
        }

        /// <summary>The screen's controller, for its panels (FindController).</summary>
        protected override object GetController()
        {
            return Controller;
        }

        public override void Update(UpdateState state)
        {
            // The lot's first tick runs on the first update, before the controls below look at it: the lot file's
            // inventory reaches its owner there, and isn't taken for the player's own steps to undo.
            long due = (long)(Clock.Elapsed.TotalSeconds * TickRate) + 1;
            // Ticks left over past the cap are dropped: the lot runs slower rather than in bursts.
            if (due - TicksRun > MaxTicksPerUpdate) TicksRun = due - MaxTicksPerUpdate;
            while (TicksRun < due)
            {
                vm.Tick();
                TicksRun++;
            }
            if (PellenorUI.HidePanelOpen && HidePanel == null)
            {
                HidePanel = new PellenorHidePanel(vm);
                Add(HidePanel);
            }
            if (HidePanel != null) HidePanel.Visible = PellenorUI.HidePanelOpen;
            if (PellenorUI.PeopleOpen && PeoplePanel == null)
            {
                PeoplePanel = new PellenorPeoplePanel(vm, Controller.ShowPersonPage);
                Add(PeoplePanel);
            }
            if (PeoplePanel != null) PeoplePanel.Visible = PellenorUI.PeopleOpen;
            base.Update(state);
        }

        /// <summary>
        /// Builds the lot's VM, server and client in one, from the content folder: loads the content, then the lot file
        /// (LotFile) into a new VM whose global link is the one given, and runs the lot-load rules. Not yet ticked.
        /// </summary>
        public static VM StartLot(string contentFolder, IVMTSOGlobalLink link)
        {
            CYVEFEN.Content.Content.Init(contentFolder);
            var vm = new VM(null, null) { IsServer = true, GlobalLink = link };
            foreach (var line in File.ReadAllLines(Path.Combine(contentFolder, LotFile)))
            {
                var f = line.Split('#')[0].Split('|');
                for (int i = 0; i < f.Length; i++) f[i] = f[i].Trim();
                if (f[0].Length == 0) continue;
                switch (f[0])
                {
                    case "lot":
                        // lot | width | height | stories | community (1 or 0) | lot id | name | category
                        vm.Context.Architecture = new VMArchitecture(Int(f[1]), Int(f[2]), Int(f[3]), vm.Context);
                        vm.TSOState.CommunityLot = f[4] == "1";
                        if (f.Length > 6) { vm.TSOState.LotID = (uint)Int(f[5]); vm.TSOState.Name = f[6]; }
                        if (f.Length > 7) vm.TSOState.PropertyCategory = Int(f[7]);
                        break;
                    case "room":
                        // room | x | y | width | height: walls around these tiles on the ground floor
                        Walls(vm.Context.Architecture, Int(f[1]), Int(f[2]), Int(f[3]), Int(f[4]));
                        break;
                    case "object":
                        // object | guid | x | y | direction | attribute=value ...
                        var obj = vm.Context.CreateObjectInstance((uint)Int(f[1]), Tile(f[2], f[3]), Dir(f[4]))?.BaseObject;
                        if (obj == null) throw new InvalidDataException("Lot object can't be placed: " + line);
                        foreach (var a in f.Length > 5 ? f[5].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                        {
                            var kv = a.Split('=');
                            obj.SetAttribute(Int(kv[0]), (short)Int(kv[1]));
                        }
                        break;
                    case "avatar":
                    case "roommate":
                        // avatar | persist id | x | y | direction | name | budget | person data index=value ... | look A B (as
                        // a post's: PellenorStaff.LookA and LookB): the player, who runs the lot; roommate | the same: a sim
                        // who lives here too
                        var sim = (VMAvatar)vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, Tile(f[2], f[3]), Dir(f[4])).BaseObject;
                        sim.PersistID = (uint)Int(f[1]);
                        sim.Name = f[5];
                        foreach (var a in f.Length > 7 ? f[7].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                        {
                            var kv = a.Split('=');
                            sim.SetPersonData((VMPersonDataVariable)Int(kv[0]), (short)Int(kv[1]));
                        }
                        if (f.Length > 8)
                        {
                            var look = f[8].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorMakeoverCmd { LookA = (short)Int(look[0]), LookB = (short)Int(look[1]) }.Dress(sim);
                        }
                        link.PerformTransaction(vm, false, VMTSOGlobalLinkStub.Bank, sim.PersistID, Int(f[6]), null);
                        if (f[0] == "roommate")
                        {
                            sim.AvatarState.Permissions = VMTSOAvatarPermissions.Roommate;
                            vm.TSOState.Roommates.Add(sim.PersistID);
                            break;
                        }
                        sim.AvatarState.Permissions = VMTSOAvatarPermissions.Admin;
                        vm.MyUID = sim.PersistID;
                        vm.TSOState.OwnerID = sim.PersistID;
                        break;
                    case "channel":
                        // channel | id (1 to 255) | name | description | colour (RRGGBB) | text to speech (1 or 0): a chat
                        // channel of the lot
                        int rgb = Int("0x" + f[4]);
                        vm.TSOState.ChatChannels.Add(new VMTSOChatChannel
                        {
                            ID = (byte)Int(f[1]),
                            Name = f[2],
                            Description = f[3],
                            TextColor = new Microsoft.Xna.Framework.Color(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255),
                            EnableTTS = f[5] == "1"
                        });
                        break;
                    case "inventory":
                        // inventory | owner's persist id | guid | value | upgrade level: an object the owner holds, moved to the
                        // inventory through the global link (the owner's client lists it after the first tick)
                        CYVEFEN.SimAntics.Engine.PellenorArt.Give(vm, (uint)Int(f[2]), (uint)Int(f[1]), Int(f[4]), Int(f[3]));
                        break;
                    case "token":
                        // token | owner's persist id | guid | counts by star (0 to 3): seeds or produce the owner holds
                        uint holder = (uint)Int(f[1]), guid = (uint)Int(f[2]);
                        var counts = new List<int>();
                        foreach (var n in f[3].Split(' ', StringSplitOptions.RemoveEmptyEntries)) counts.Add(Int(n));
                        for (int star = 0; star < counts.Count; star++)
                            link.TokenRequest(vm, holder, guid, VMTokenRequestMode.ModifyAttribute, new List<int> { star, counts[star] }, null);
                        if (holder == vm.MyUID) vm.MyInventory.Add(new VMInventoryItem { GUID = guid, AttributeMode = 1, Attributes = counts });
                        break;
                }
            }
            vm.LotLoaded();
            return vm;
        }

        private static int Int(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return (int)uint.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        private static LotTilePos Tile(string x, string y)
        {
            return LotTilePos.FromBigTile((short)Int(x), (short)Int(y), 1);
        }

        private static Direction Dir(string name)
        {
            return (Direction)System.Enum.Parse(typeof(Direction), name, true);
        }

        /// <summary>Walls (style 1) along the four sides of the tiles from (x, y), w by h, on the ground floor.</summary>
        private static void Walls(VMArchitecture arch, int x, int y, int w, int h)
        {
            for (int i = 0; i < h; i++)
            {
                Wall(arch, x, y + i, WallSegments.TopLeft);
                Wall(arch, x + w, y + i, WallSegments.TopLeft);
            }
            for (int i = 0; i < w; i++)
            {
                Wall(arch, x + i, y, WallSegments.TopRight);
                Wall(arch, x + i, y + h, WallSegments.TopRight);
            }
        }

        private static void Wall(VMArchitecture arch, int x, int y, WallSegments side)
        {
            var wall = arch.GetWall((short)x, (short)y, 1);
            wall.Segments |= side;
            if (side == WallSegments.TopLeft) wall.TopLeftStyle = 1;
            else wall.TopRightStyle = 1;
            arch.SetWall((short)x, (short)y, 1, wall);
        }
    }
}
