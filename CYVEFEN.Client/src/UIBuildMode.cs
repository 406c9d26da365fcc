using System;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The build mode panel above the bottom bar (layout section buildpanel1024): the build tools
    /// by kind (doors, windows, stairs, plants, fireplaces, water, terrain, walls, wall patterns, floors, roofs). The
    /// roof tool's tiles set the lot's roof style, and its slider and arrows (shown only with the roof tool) its pitch,
    /// both through VMNetSetRoofCmd.
    /// </summary>
    public class UIBuildMode : UICatalogPanel
    {
        /// <summary>The roof tool's category, and the roof's pitch: its range and the arrows' step.</summary>
        public const int RoofCategory = 10;
        public const float MinPitch = 0.25f, MaxPitch = 1.25f, PitchStep = 0.25f;

        public UIButton DoorButton, WindowButton, StairButton, PlantButton, FireplaceButton, WaterButton, TerrainButton,
            WallButton, WallpaperButton, FloorButton, RoofButton;
        public UIButton PreviousPageButton { get { return PageBack; } }
        public UIButton NextPageButton { get { return PageNext; } }
        public UISlider SubtoolsSlider { get { return PageSlider; } }
        /// <summary>The roof's pitch, steep at the top.</summary>
        public UISlider RoofSlider;
        public UIButton RoofSteepBtn, RoofShallowBtn;

        private float RoofWas = -1;
        /// <summary>When the slider's pitch was last sent: the slider is not set back from the lot until it has run.</summary>
        private int SentAt;

        public UIBuildMode(UIUCP ucp) : base(ucp)
        {
            TerrainButton = CategoryButton(6, "Terrain", 10, 34);
            WaterButton = CategoryButton(5, "Water", 46, 34);
            WallButton = CategoryButton(7, "Walls", 82, 34);
            WallpaperButton = CategoryButton(8, "Wallpaper", 118, 34);
            StairButton = CategoryButton(2, "Stairs", 154, 34);
            FireplaceButton = CategoryButton(4, "Fireplaces", 190, 34);
            PlantButton = CategoryButton(3, "Plants", 10, 80);
            FloorButton = CategoryButton(9, "Floors", 46, 80);
            DoorButton = CategoryButton(0, "Doors", 82, 80);
            WindowButton = CategoryButton(1, "Windows", 118, 80);
            RoofButton = CategoryButton(RoofCategory, "Roof", 154, 80);
            RoofSteepBtn = Button("+", 248, 34, 22, 18);
            RoofSteepBtn.OnButtonClick += b => SetPitch(Pitch() + PitchStep);
            RoofShallowBtn = Button("-", 248, 112, 22, 18);
            RoofShallowBtn.OnButtonClick += b => SetPitch(Pitch() - PitchStep);
            RoofSlider = new UISlider { Orientation = UISlider.VERTICAL, MinValue = MinPitch, MaxValue = MaxPitch, Position = new Vector2(255, 54) };
            RoofSlider.Texture = PellenorSkin.SliderV(8, 28, 4f, PellenorUI.Col("text", 0.18f), PellenorUI.Col("accent"));
            RoofSlider.SetSize(8, 56);
            RoofSlider.Value = MinPitch + MaxPitch - Pitch();
            RoofWas = RoofSlider.Value;
            Add(RoofSlider);
            PellenorUI.RegisterAs(this, "buildpanel1024");
        }

        /// <summary>The lot's roof pitch, held in the tool's range.</summary>
        private float Pitch()
        {
            return Math.Max(MinPitch, Math.Min(MaxPitch, Ucp.Game.vm.Context.Architecture.RoofPitch));
        }

        /// <summary>Sends the lot's roof style with a new pitch (held in the range).</summary>
        private void SetPitch(float pitch)
        {
            var vm = Ucp.Game.vm;
            pitch = Math.Max(MinPitch, Math.Min(MaxPitch, pitch));
            if (pitch == vm.Context.Architecture.RoofPitch) return;
            vm.SendCommand(new VMNetSetRoofCmd { Style = vm.Context.Architecture.RoofStyle, Pitch = pitch });
        }

        /// <summary>A roof tile sets the lot's roof style, at the pitch it has; other tiles go to the lot control.</summary>
        public override void Choose(UICatalogElement el)
        {
            if (el?.Special == null || el.Special.Control != null || el.Item.Category != RoofCategory)
            {
                base.Choose(el);
                return;
            }
            Ucp.PellenorUnpick();
            var vm = Ucp.Game.vm;
            vm.SendCommand(new VMNetSetRoofCmd { Style = (uint)el.Special.Parameters[0], Pitch = Pitch() });
        }

        protected override bool StillChosen(object data)
        {
            var el = data as UICatalogElement;
            return el != null && el.Item.Category == RoofCategory && el.Special?.Control == null || base.StillChosen(data);
        }

        public override void Update(UpdateState state)
        {
            bool roof = Category == RoofCategory;
            if (RoofSlider.Visible != roof) RoofSlider.Visible = roof;
            if (RoofSteepBtn.Visible != roof) RoofSteepBtn.Visible = roof;
            if (RoofShallowBtn.Visible != roof) RoofShallowBtn.Visible = roof;
            if (roof)
            {
                var arch = Ucp.Game.vm.Context.Architecture;
                // The roof tool's chosen tile is the lot's roof style.
                var cat = UICatalog.Catalog[RoofCategory];
                var now = cat.Find(el => el.Special != null && el.Special.Parameters.Count > 0 && el.Special.Parameters[0] == arch.RoofStyle);
                if (Catalog.Selected != now && (Catalog.Selected == null || StillChosen(Catalog.Selected))) Catalog.Selected = now;
                // A pitch the player set with the slider is sent once the mouse lets go of it.
                float shown = MinPitch + MaxPitch - RoofSlider.Value;
                if (RoofSlider.Value != RoofWas)
                {
                    if (state.MouseState.LeftButton == ButtonState.Released)
                    {
                        SetPitch(shown);
                        RoofWas = RoofSlider.Value;
                        SentAt = Environment.TickCount;
                    }
                }
                else if (Math.Abs(Environment.TickCount - SentAt) > 500)
                {
                    RoofSlider.Value = MinPitch + MaxPitch - Pitch();
                    RoofWas = RoofSlider.Value;
                }
            }
            base.Update(state);
        }
    }
}
