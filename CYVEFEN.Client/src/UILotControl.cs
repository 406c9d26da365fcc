using System;
using CYVEFEN.Client.Rendering;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The lot's view and the mouse on it: a full-screen element under the panels. It makes the lot's World and
    /// Blueprint, draws the lot (PlainLotView) and routes a click on the lot: to the eyedropper while it picks, else to
    /// the tool in use (CustomControl), else to the object holder (holding, or in buy mode), else in live mode it opens
    /// the pie menu of the object or sim clicked. Each update it runs the undo history's and the eyedropper's upkeep
    /// and takes the keys E (eyedropper), H (the hide switch) and, in buy and build mode, Ctrl+Z and Ctrl+Y (undo, redo).
    /// </summary>
    public class UILotControl : UIContainer
    {
        /// <summary>The player's avatar.</summary>
        public VMEntity ActiveEntity;
        public VM vm;
        public World World;
        public UIObjectHolder ObjectHolder;
        /// <summary>The build or buy tool in use, which gets the mouse on the lot.</summary>
        public UICustomLotControl CustomControl;
        public PellenorEyedropper PellenorPick { get; set; }
        /// <summary>0 walls down, 1 cutaway, 2 walls up, 3 roof.</summary>
        public int WallsMode = 1;
        /// <summary>The drawing of the lot.</summary>
        public PlainLotView View;
        /// <summary>The open pie menu, or null.</summary>
        public UIPieMenu PieMenu;
        /// <summary>The lot's object windows.</summary>
        public CYVEFEN.Client.UI.Panels.EODs.UIEODController EODs;
        /// <summary>Whether the press now held went to the eyedropper, so its release is offered to it.</summary>
        private bool PickPress;

        public UILotControl(VM vm)
        {
            this.vm = vm;
            var arch = vm.Context.Architecture;
            World = new World();
            vm.Context.World = World;
            vm.Context.Blueprint = new Blueprint { Width = arch.Width, Height = arch.Height, Cutaway = new bool[arch.Width * arch.Height] };
            View = new PlainLotView(vm, World);
            Layout();
            ObjectHolder = new UIObjectHolder(vm, World, this);
            PellenorPick = new PellenorEyedropper(this);
            ActiveEntity = vm.GetAvatarByPersist(vm.MyUID);
            // The object dialogs' hooks (stand, fridge, art, craft); the player's sim starting to paint picks the picture.
            PellenorStandDialog.Hook(World);
            VMThread.PellenorAskPicture = (v, who, easel) =>
            {
                if (who.PersistID == v.MyUID) CYVEFEN.Common.Utils.GameThread.NextUpdate(s => PellenorArtDialog.Show(v, guid =>
                    v.SendCommand(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorArtCmd { Easel = easel.ObjectID, GUID = guid })));
            };
            EODs = new CYVEFEN.Client.UI.Panels.EODs.UIEODController(this);
        }

        /// <summary>Fits the view to the window, so the camera is set before the first draw.</summary>
        private void Layout()
        {
            var gd = GameFacade.GraphicsDevice;
            if (gd != null) View.Layout(gd.PresentationParameters.BackBufferWidth, gd.PresentationParameters.BackBufferHeight);
        }

        /// <summary>The view point under a point in UI pixels: the view is drawn in the window's own pixels.</summary>
        public Point GetScaledPoint(Point p)
        {
            float s = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            return new Point((int)Math.Round(p.X * s), (int)Math.Round(p.Y * s));
        }

        /// <summary>The whole screen is the lot; the panels over it take their own clicks.</summary>
        public override bool HitTest(Vector2 local)
        {
            return true;
        }

        /// <summary>The bottom bar's mode: 0 none, 1 live, 2 buy, 3 build.</summary>
        private int Mode
        {
            get { return (Parent as CoreGameScreen)?.ucp?.CurrentPanel ?? 0; }
        }

        public override void Update(UpdateState state)
        {
            ActiveEntity = vm.GetAvatarByPersist(vm.MyUID);
            Layout();
            PellenorUndo.Tick(vm);
            PellenorMakeoverPanel.Tick(this);
            PellenorPoseLog.Tick(this);
            // Keys, unless a text field has them.
            if (UIScreen.Current?.Focus == null)
            {
                var keys = state.NewKeys;
                if (state.CtrlDown)
                {
                    int mode = Mode;
                    if (mode == 2 || mode == 3)
                    {
                        if (keys.Contains(Keys.Z)) PellenorUndo.Undo(vm);
                        else if (keys.Contains(Keys.Y)) PellenorUndo.Redo(vm);
                    }
                }
                else
                {
                    if (keys.Contains(Keys.E)) PellenorPick.Toggle();
                    if (keys.Contains(Keys.H)) PellenorUI.HideHungToggle();
                }
            }
            PellenorPick.Update(state);
            if (PellenorPick.Active && GameFacade.Cursor.CurrentCursor != CursorType.Pellenor) GameFacade.Cursor.SetCursor(CursorType.Pellenor);
            CustomControl?.Update(state, false);
            ObjectHolder.Update(state, false);
            base.Update(state);
        }

        public override void OnMouseDown(UpdateState state)
        {
            // A click beside an open pie menu only closes it.
            if (PieMenu != null)
            {
                ClosePie();
                return;
            }
            var pt = GetScaledPoint(state.MouseState.Position);
            if (PellenorPick.Active)
            {
                PickPress = true;
                PellenorPick.Click(pt, state);
                return;
            }
            if (CustomControl != null)
            {
                CustomControl.MouseDown(state);
                return;
            }
            int mode = Mode;
            if (ObjectHolder.Holding != null || mode == 2)
            {
                ObjectHolder.MouseDown(state);
                return;
            }
            if (mode == 0 || mode == 1) OpenPie(pt, state);
        }

        public override void OnMouseUp(UpdateState state)
        {
            if (PickPress)
            {
                PickPress = false;
                if (PellenorPick.TakeRelease()) return;
            }
            if (CustomControl != null)
            {
                CustomControl.MouseUp(state);
                return;
            }
            if (ObjectHolder.Holding != null || Mode == 2) ObjectHolder.MouseUp(state);
        }

        /// <summary>Opens the pie menu of the object or sim drawn at the point, for the player's sim, at the mouse.</summary>
        private void OpenPie(Point pt, UpdateState state)
        {
            var me = ActiveEntity as VMAvatar;
            if (me == null) return;
            var id = World.GetObjectIDAtScreenPos(pt.X, pt.Y, GameFacade.GraphicsDevice);
            var obj = id > 0 ? vm.GetObjectById(id) : null;
            if (obj == null) return;
            var entries = VMPieMenu.Build(vm, obj, me);
            // On a community lot, a staff post offers its hiring and a table or counter its chefs' tables.
            var staff = PellenorCashierPanel.Entry(vm, obj);
            if (staff != null) entries.Add(staff);
            entries.AddRange(PellenorCashierPanel.TableEntries(vm, obj));
            if (entries.Count == 0) return;
            PieMenu = new UIPieMenu(this, obj, entries, VMPieMenu.Hover(vm, obj, me));
            var at = GetMousePosition(state.MouseState);
            var screen = Parent as UIScreen;
            if (screen != null)
            {
                // Kept on the screen.
                at.X = Math.Max(0, Math.Min(at.X, screen.ScreenWidth - PieMenu.Size.X));
                at.Y = Math.Max(0, Math.Min(at.Y, screen.ScreenHeight - PieMenu.Size.Y));
            }
            PieMenu.Position = at;
            Add(PieMenu);
        }

        public void ClosePie()
        {
            if (PieMenu == null) return;
            Remove(PieMenu);
            PieMenu = null;
        }

        public override void Draw(UISpriteBatch batch)
        {
            // The lot view begins and ends its own batch, in the window's pixels, under the elements.
            batch.Pause();
            View.Draw(batch, WallsMode);
            batch.Resume();
            base.Draw(batch);
        }
    }
}
