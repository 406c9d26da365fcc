using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Enum;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The page of the lot you are on (layout section housepage), opened from the name pill: the lot's name, how many
    /// people are here, what the lot's objects are worth and its category (CatButton: its icon, named by its tooltip),
    /// with a close button. It is the page's small card only: its
    /// open half (BackgroundExpandedImage and the description behind it) stays hidden.
    /// </summary>
    public class UIHousePage : UIContainer
    {
        public UILabel LotName, StatusText, HouseValueLabel;
        public UIButton ContractedCloseButton, CatButton;
        public UIImage BackgroundExpandedImage, BackgroundDescriptionImage, BackgroundDescriptionEditImage;

        private UIUCP Ucp;

        public UIHousePage(UIUCP ucp)
        {
            Ucp = ucp;
            BackgroundExpandedImage = Hidden();
            BackgroundDescriptionImage = Hidden();
            BackgroundDescriptionEditImage = Hidden();
            LotName = Label(28, 3, 134, 30);
            StatusText = Label(8, 158, 174, 20);
            HouseValueLabel = Label(8, 178, 174, 18);
            ContractedCloseButton = new UIButton(PellenorUI.FlatButton(20, 20, 6, null, 14)) { Caption = "x", Position = new Vector2(164, 8) };
            ContractedCloseButton.OnButtonClick += b => Visible = false;
            Add(ContractedCloseButton);
            var category = (LotCategory)ucp.Game.vm.TSOState.PropertyCategory;
            CatButton = new UIButton(PellenorUI.MakeButton(30, 30, 15, PellenorLotCategoryInfo.Icon(category), 18)) { Tooltip = PellenorLotCategoryInfo.Name(category) };
            Add(CatButton);
            Position = new Vector2(PellenorLive.F("lotpage.x", 20f), PellenorLive.F("lotpage.y", 360f));
            PellenorUI.RegisterAs(this, "housepage");
        }

        private UIImage Hidden()
        {
            var img = new UIImage { Visible = false };
            Add(img);
            return img;
        }

        private UILabel Label(float x, float y, float w, float h)
        {
            var l = new UILabel { Position = new Vector2(x, y), Size = new Vector2(w, h), Caption = "", Alignment = TextAlignment.Center | TextAlignment.Middle };
            Add(l);
            return l;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            var vm = Ucp.Game.vm;
            int worth = 0;
            foreach (var e in vm.Entities)
            {
                var group = e.MultitileGroup;
                if (group != null && group.BaseObject == e && !e.GhostImage && !e.Dead && !(e is SimAntics.VMAvatar)) worth += group.Price;
            }
            Set(LotName, vm.TSOState.Name);
            int here = UIUCP.PeopleHere(vm);
            Set(StatusText, here + (here == 1 ? " person here" : " people here"));
            Set(HouseValueLabel, "Worth $" + worth.ToString("N0", System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void Set(UILabel label, string text)
        {
            if (label.Caption != text) label.Caption = text;
        }
    }
}
