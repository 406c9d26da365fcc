/*
 * Builds a fixed-width settings panel for the chat dialog, lays its rows out from top to bottom,
 * and keeps its controls in step with GlobalSettings.Default and PellenorChat.MyColor. Button and
 * slider handlers write a setting, usually save it, and call Sync. Sync reads every value back
 * into captions, selections and slider positions, and its Syncing flag stops the slider handlers
 * from storing those values again. Reskin sets colours, sizes and positions from PellenorSkin and
 * PellenorLive, records the panel size in W and H, and ends with Sync; the constructor runs it
 * once after creating every child. Pitch and colour reach the lot through SendChatParams: a pitch
 * change waits out a frame countdown that Update ticks and Flush can cut short, while a colour
 * change is sent at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.Chat;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// A small menu in the chat skin holding the chat's settings: background
    /// opacity, text size, time stamps, window lock, text to speech, voice
    /// pitch, chat colour and how whispers are shown.
    /// </summary>
    public class PellenorChatMenu : UIContainer
    {
        /// <summary>
        /// The owning chat dialog. It is set before Reskin runs, because the Sync that Reskin ends
        /// with calls its Invalidate.
        /// </summary>
        private UIChatDialog Dialog;
        private UIImage Bg;

        private UILabel BackLabel, BackValue, SizeLabel, SizeValue, StampLabel, LockLabel;
        private UISlider BackSlider;
        private UIButton Minus, Plus, Stamp, Lock, Reset;

        private UILabel TtsLabel, PitchLabel, PitchValue, ColLabel;
        /// <summary>
        /// One button per text to speech mode; each button's index is the TTSMode value it sets.
        /// </summary>
        private UIButton[] Tts = new UIButton[3];
        private UILabel WhisperLabel;
        /// <summary>
        /// Index 0 shows whispers in chat and index 1 gives them their own tab.
        /// </summary>
        private UIButton[] WhisperMode = new UIButton[2];
        private UISlider PitchSlider;
        private UIImage ColSwatch;
        private UIButton ColButton;
        // Frames left before a changed pitch is sent; restarted on every
        // move of the pitch slider.
        private int PitchTimer;

        /// <summary>
        /// True only while Sync writes settings into the controls. The slider handlers return early
        /// then, so any OnChange raised by that write neither stores the value back nor restarts
        /// the pitch countdown.
        /// </summary>
        private bool Syncing;
        /// <summary>
        /// Panel width and height as last computed by Reskin; Inside tests against them.
        /// </summary>
        public float W, H;

        public PellenorChatMenu(UIChatDialog dialog)
        {
            Dialog = dialog;

            Bg = new UIImage();
            Add(Bg);

            BackLabel = new UILabel(); Add(BackLabel);
            BackValue = new UILabel(); Add(BackValue);
            SizeLabel = new UILabel(); Add(SizeLabel);
            SizeValue = new UILabel(); Add(SizeValue);
            StampLabel = new UILabel(); Add(StampLabel);
            LockLabel = new UILabel(); Add(LockLabel);

            BackSlider = new UISlider();
            BackSlider.Orientation = UISlider.HORIZONTAL;
            BackSlider.MinValue = 10;
            BackSlider.MaxValue = 100;
            BackSlider.OnChange += delegate (UIElement elem)
            {
                if (Syncing) { return; }
                // The slider works in percent and is converted to opacity clamped to 0.1..1.0, so
                // a slider value of 37 stores 0.37.
                CYVEFEN.Client.GlobalSettings.Default.ChatWindowsOpacity = System.Math.Max(0.1f, System.Math.Min(1.0f, BackSlider.Value / 100f));
                BackValue.Caption = ((int)System.Math.Round(BackSlider.Value)).ToString() + "%";
                Dialog.Invalidate();
            };
            Add(BackSlider);

            TtsLabel = new UILabel(); Add(TtsLabel);
            PitchLabel = new UILabel(); Add(PitchLabel);
            PitchValue = new UILabel(); Add(PitchValue);
            ColLabel = new UILabel(); Add(ColLabel);

            for (int i = 0; i < 3; i++)
            {
                // Copied on each pass because the for variable is shared by every pass, so a
                // handler reading i would see 3 once the loop ends. mode keeps 0, 1 or 2, the
                // index that Sync later compares with TTSMode.
                int mode = i;
                var btn = new UIButton();
                btn.OnButtonClick += delegate (UIElement b)
                {
                    CYVEFEN.Client.GlobalSettings.Default.TTSMode = mode;
                    CYVEFEN.Client.GlobalSettings.Default.Save();
                    Sync();
                };
                Tts[i] = btn;
                Add(btn);
            }

            PitchSlider = new UISlider();
            PitchSlider.Orientation = UISlider.HORIZONTAL;
            // Pitch is a whole number from -100 to 100, which fits the sbyte that SendChatParams
            // casts it to.
            PitchSlider.MinValue = -100;
            PitchSlider.MaxValue = 100;
            PitchSlider.AllowDecimals = false;
            PitchSlider.OnChange += delegate (UIElement elem)
            {
                if (Syncing) { return; }
                // Stores the pitch at once but does not send it; Update or Flush sends it through
                // SendChatParams, which also saves. At a refresh rate of 60 the countdown is 30
                // frames, and Max keeps it at 1 or more so a send is still scheduled at very low
                // rates.
                CYVEFEN.Client.GlobalSettings.Default.ChatTTSPitch = (int)PitchSlider.Value;
                PitchValue.Caption = ((int)PitchSlider.Value).ToString();
                // Sent once the slider has been left alone for half a second.
                PitchTimer = System.Math.Max(1, CYVEFEN.Common.CYVEFENEnvironment.RefreshRate / 2);
                Dialog.Invalidate();
            };
            Add(PitchSlider);

            WhisperLabel = new UILabel(); Add(WhisperLabel);
            for (int i = 0; i < 2; i++)
            {
                // Copied for the same reason as mode above; own is 0 for in chat and 1 for own
                // tab.
                int own = i;
                var wb = new UIButton();
                wb.OnButtonClick += delegate (UIElement b)
                {
                    // Own tab is stored as "1" and in chat as an empty string, and Sync treats any
                    // value other than "1" as in chat.
                    CYVEFEN.Client.GlobalSettings.Default.PellenorWhisperTab = own == 1 ? "1" : "";
                    CYVEFEN.Client.GlobalSettings.Default.Save();
                    // Whispers back in the chat: their conversation tabs go.
                    if (own == 0) { PellenorChatTabs.DropConversations(); }
                    PellenorChat.Serial++;
                    Sync();
                };
                WhisperMode[i] = wb;
                Add(wb);
            }

            ColSwatch = new UIImage();
            Add(ColSwatch);
            ColButton = new UIButton();
            Add(ColButton);
            // Custom colour: an alert with an engine colour picker as its
            // addition.
            ColButton.OnButtonClick += delegate (UIElement b) { PickColour(); };

            Minus = new UIButton(); Add(Minus);
            Plus = new UIButton(); Add(Plus);
            Stamp = new UIButton(); Add(Stamp);
            Lock = new UIButton(); Add(Lock);
            Reset = new UIButton(); Add(Reset);

            Lock.OnButtonClick += delegate (UIElement b)
            {
                // Flips and saves the lock setting; Sync then shows On or Off and the selected
                // state.
                CYVEFEN.Client.GlobalSettings.Default.ChatLocked = !CYVEFEN.Client.GlobalSettings.Default.ChatLocked;
                CYVEFEN.Client.GlobalSettings.Default.Save();
                Sync();
            };
            // Each press changes the dialog size by one step, and Sync then shows the new
            // ChatDeltaScale in SizeValue.
            Minus.OnButtonClick += delegate (UIElement b) { Dialog.ResizeChatDialogByDelta(-1); Sync(); };
            Plus.OnButtonClick += delegate (UIElement b) { Dialog.ResizeChatDialogByDelta(1); Sync(); };
            Stamp.OnButtonClick += delegate (UIElement b)
            {
                CYVEFEN.Client.GlobalSettings.Default.ChatShowTimestamp = !CYVEFEN.Client.GlobalSettings.Default.ChatShowTimestamp;
                CYVEFEN.Client.GlobalSettings.Default.Save();
                // The dialog's events are rendered again after the toggle, so the new time stamp
                // setting is in place before the menu refreshes.
                Dialog.RenderEvents();
                Sync();
            };
            // Unlike the other buttons, this one does not call Sync, so nothing in the menu is
            // refreshed.
            Reset.OnButtonClick += delegate (UIElement b) { Dialog.PellenorResetPlace(); };

            Bg.BlockInput();
            // Reskin needs every child created above, and Dialog set, since it lays them all out
            // and its closing Sync invalidates the dialog.
            Reskin();
        }

        /// <summary>
        /// Sends the chat colour and pitch to the current lot, then saves the
        /// settings and refreshes the menu.
        /// </summary>
        private void SendChatParams()
        {
            // Cleared first, so a send made by Flush or the colour picker also cancels any pending
            // countdown and Update does not send the same pitch again.
            PitchTimer = 0;
            try
            {
                // vm is null when the current screen is not an IGameScreen or has no vm. Nothing
                // is sent then, but the settings are still saved and the menu refreshed below.
                var vm = (CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.IGameScreen)?.vm;
                vm?.SendCommand(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetChatParamCmd
                {
                    Col = new Color(PellenorChat.MyColor),
                    Pitch = (sbyte)CYVEFEN.Client.GlobalSettings.Default.ChatTTSPitch
                });
            }
            catch (System.Exception) { }
            CYVEFEN.Client.GlobalSettings.Default.Save();
            Sync();
        }

        /// <summary>
        /// Sends the pitch at once if it is still waiting out its delay.
        /// </summary>
        public void Flush()
        {
            // With no change pending, nothing is sent.
            if (PitchTimer > 0) { SendChatParams(); }
        }

        public override void Update(CYVEFEN.Common.Rendering.Framework.Model.UpdateState state)
        {
            base.Update(state);
            // Counts down only while a change is pending and sends on the frame the count reaches
            // zero, so a countdown of 30 sends on the 30th Update after the last slider move.
            if (PitchTimer > 0 && --PitchTimer == 0) { SendChatParams(); }
        }

        /// <summary>
        /// Opens an alert with an engine colour picker in its addition space.
        /// OK stores the chosen colour, the second button picks one of
        /// VMTSOAvatarState's preset colours, Cancel leaves the colour alone.
        /// </summary>
        private void PickColour()
        {
            // Declared before the options so the OK and No handlers can refer to it; they run only
            // after a click, by which time GlobalShowAlert below has assigned it.
            UIAlert alert = null;
            var opts = new UIAlertOptions();
            opts.Title = "";
            opts.Message = CYVEFEN.Client.GameFacade.Strings.GetString("f113", "8");
            opts.GenericAddition = new CYVEFEN.UI.Controls.UIColorPicker();
            opts.Buttons = new UIAlertButton[] {
                new UIAlertButton(UIAlertButtonType.OK, delegate (UIElement btn)
                {
                    // ResponseText is read as a number holding red, green and blue in its high,
                    // middle and low bytes. For example, 3368652 (0x3366CC) gives 0x33, 0x66 and
                    // 0xCC. Text that does not parse leaves MyColor as it was, but the current
                    // colour is still sent.
                    if (int.TryParse(alert.ResponseText, out int val))
                    {
                        PellenorChat.MyColor = new Color(val >> 16, (byte)(val >> 8), (byte)val).PackedValue;
                    }
                    SendChatParams();
                    UIScreen.RemoveDialog(alert);
                }),
                new UIAlertButton(UIAlertButtonType.No, delegate (UIElement btn)
                {
                    // Stores the packed value of one RandomColours entry picked at random, then
                    // sends it as OK does.
                    var rnd = new System.Random();
                    var cols = CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOAvatarState.RandomColours;
                    PellenorChat.MyColor = cols[rnd.Next(cols.Length)].PackedValue;
                    SendChatParams();
                    UIScreen.RemoveDialog(alert);
                }, CYVEFEN.Client.GameFacade.Strings.GetString("f113", "7")),
                new UIAlertButton(UIAlertButtonType.Cancel)
            };
            alert = UIScreen.GlobalShowAlert(opts, true);
        }

        /// <summary>
        /// Gives every state colour the same solid value, so a caption keeps one colour whether it
        /// is selected, highlighted or disabled.
        /// </summary>
        private static CYVEFEN.Client.UI.Framework.TextStyle Style(Vector4 col, int size)
        {
            var style = CYVEFEN.Client.UI.Framework.TextStyle.DefaultLabel.Clone();
            style.Size = size;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(col);
            style.SelectedColor = PellenorSkin.Solid(col);
            style.HighlightedColor = PellenorSkin.Solid(col);
            style.DisabledColor = PellenorSkin.Solid(col);
            return style;
        }

        public void Reskin()
        {
            Vector4 body = PellenorSkin.Col("chat.col.menu", "1B222D");
            Vector4 edge = PellenorSkin.Col("chat.col.menu.edge", "364154");
            Vector4 text = PellenorSkin.Col("chat.col.text", "E7EAF0");
            Vector4 dim = PellenorSkin.Col("chat.col.dim", "8C95A6");
            Vector4 accent = PellenorSkin.ChatAccent();
            Vector4 but = PellenorSkin.Col("chat.col.button", "2A3342");
            Vector4 butOver = PellenorSkin.Col("chat.col.button.over", "364154");

            // Layout measures are read from PellenorLive by key; the worked numbers below use the
            // second argument of each call.
            int fontSize = (int)PellenorLive.F("chat.menu.font", 9);
            float pad = PellenorLive.F("chat.menu.pad", 12);
            float row = PellenorLive.F("chat.menu.row", 30);
            W = PellenorLive.F("chat.menu.w", 236);
            float rad = PellenorLive.F("chat.menu.radius", 8);

            var clear = Vector4.Zero;
            // One pill texture is built here and shared by every button in the menu.
            var btnTex = PellenorSkin.Button("pill", 30, 20, 10f,
                new Vector4[] { but, PellenorSkin.Fade(accent, 0.45f), butOver, PellenorSkin.Fade(but, 0.5f) },
                new Vector4[] { clear, accent, clear, clear });

            // y is the top of the next row, and each block places its controls at y and then
            // advances it. With the numbers given here the rows start at 10, 53, 83, 113, 143,
            // 173, 216, 246 and 276, which gives H = 308.
            float y = PellenorLive.F("chat.menu.top", 10);
            BackLabel.CaptionStyle = Style(dim, fontSize); BackLabel.Caption = PellenorLive.S("chat.menu.back", "Background");
            BackLabel.Position = new Vector2(pad, y); BackLabel.Size = new Vector2(W - pad * 2, 14);
            BackLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Top;
            BackValue.CaptionStyle = Style(text, fontSize);
            // Label and value share one box; left and right alignment put the name at the left
            // edge and the percent at the right edge of the same line.
            BackValue.Position = new Vector2(pad, y); BackValue.Size = new Vector2(W - pad * 2, 14);
            BackValue.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Right | CYVEFEN.Client.UI.Framework.TextAlignment.Top;
            y += PellenorLive.F("chat.menu.slider.dy", 19);
            BackSlider.Texture = PellenorSkin.SliderH(14, 4f, new Vector4(1, 1, 1, 0.16f), new Vector4(1, 1, 1, 1), accent);
            BackSlider.Position = new Vector2(pad, y); BackSlider.SetSize(W - pad * 2, 14);
            y += PellenorLive.F("chat.menu.slider.h", 24);

            SizeLabel.CaptionStyle = Style(dim, fontSize); SizeLabel.Caption = PellenorLive.S("chat.menu.size", "Text size");
            SizeLabel.Position = new Vector2(pad, y); SizeLabel.Size = new Vector2(W - pad * 2, 20);
            SizeLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            Plus.Texture = btnTex; Plus.CaptionStyle = Style(text, fontSize); Plus.Caption = "+"; Plus.Width = 30;
            // The size row is packed from the right edge. With W 236 and pad 12, Plus sits at 194,
            // the 26-wide SizeValue at 168 and Minus at 138.
            Plus.Position = new Vector2(W - pad - 30, y);
            SizeValue.CaptionStyle = Style(text, fontSize);
            SizeValue.Position = new Vector2(W - pad - 30 - 26, y); SizeValue.Size = new Vector2(26, 20);
            SizeValue.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Center | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            Minus.Texture = btnTex; Minus.CaptionStyle = Style(text, fontSize); Minus.Caption = "-"; Minus.Width = 30;
            Minus.Position = new Vector2(W - pad - 30 - 26 - 30, y);
            y += row;

            StampLabel.CaptionStyle = Style(dim, fontSize); StampLabel.Caption = PellenorLive.S("chat.menu.stamps", "Time stamps");
            StampLabel.Position = new Vector2(pad, y); StampLabel.Size = new Vector2(W - pad * 2, 20);
            StampLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            Stamp.Texture = btnTex; Stamp.CaptionStyle = Style(text, fontSize); Stamp.Caption = "On"; Stamp.Width = 44;
            Stamp.Position = new Vector2(W - pad - 44, y);
            y += row;

            LockLabel.CaptionStyle = Style(dim, fontSize); LockLabel.Caption = PellenorLive.S("chat.menu.lock", "Lock window");
            LockLabel.Position = new Vector2(pad, y); LockLabel.Size = new Vector2(W - pad * 2, 20);
            LockLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            Lock.Texture = btnTex; Lock.CaptionStyle = Style(text, fontSize); Lock.Caption = "On"; Lock.Width = 44;
            Lock.Position = new Vector2(W - pad - 44, y);
            y += row;

            TtsLabel.CaptionStyle = Style(dim, fontSize); TtsLabel.Caption = PellenorLive.S("chat.menu.tts", "Text to speech");
            TtsLabel.Position = new Vector2(pad, y); TtsLabel.Size = new Vector2(W - pad * 2, 20);
            TtsLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            float tw = PellenorLive.F("chat.menu.tts.w", 40), tgap = 3;
            string[] tLabels = new string[] {
                PellenorLive.S("chat.menu.off", "Off"),
                CYVEFEN.Client.GameFacade.Strings.GetString("f113", "3"),
                CYVEFEN.Client.GameFacade.Strings.GetString("f113", "4") };
            string[] tTips = new string[] {
                "Chat is not read aloud",
                "Chat is read aloud only in channels that have it switched on",
                "All chat is read aloud" };
            for (int i = 0; i < 3; i++)
            {
                Tts[i].Texture = btnTex; Tts[i].CaptionStyle = Style(text, fontSize);
                Tts[i].Caption = tLabels[i]; Tts[i].Width = tw; Tts[i].Tooltip = tTips[i];
                // Right-aligns the three buttons with 3-pixel gaps. With W 236, pad 12 and width
                // 40 they start at 98, 141 and 184, so the last ends at W - pad, which is 224.
                Tts[i].Position = new Vector2(W - pad - (3 - i) * tw - (2 - i) * tgap, y);
            }
            y += row;

            PitchLabel.CaptionStyle = Style(dim, fontSize); PitchLabel.Caption = PellenorLive.S("chat.menu.pitch", "Voice pitch");
            PitchLabel.Position = new Vector2(pad, y); PitchLabel.Size = new Vector2(W - pad * 2, 14);
            PitchLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Top;
            PitchValue.CaptionStyle = Style(text, fontSize);
            // Shares its box with PitchLabel in the same way as the background value above.
            PitchValue.Position = new Vector2(pad, y); PitchValue.Size = new Vector2(W - pad * 2, 14);
            PitchValue.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Right | CYVEFEN.Client.UI.Framework.TextAlignment.Top;
            y += PellenorLive.F("chat.menu.slider.dy", 19);
            PitchSlider.Texture = PellenorSkin.SliderH(14, 4f, new Vector4(1, 1, 1, 0.16f), new Vector4(1, 1, 1, 1), accent);
            PitchSlider.Position = new Vector2(pad, y); PitchSlider.SetSize(W - pad * 2, 14);
            y += PellenorLive.F("chat.menu.slider.h", 24);

            ColLabel.CaptionStyle = Style(dim, fontSize); ColLabel.Caption = PellenorLive.S("chat.menu.colour", "My chat colour");
            ColLabel.Position = new Vector2(pad, y); ColLabel.Size = new Vector2(W - pad * 2, 20);
            ColLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            ColButton.Texture = btnTex; ColButton.CaptionStyle = Style(text, fontSize);
            ColButton.Caption = PellenorLive.S("chat.menu.change", "Change"); ColButton.Width = 60;
            ColButton.Position = new Vector2(W - pad - 60, y);
            // The 20-wide swatch sits 6 pixels left of the Change button. With W 236 and pad 12,
            // the button starts at 164 and the swatch at 138.
            ColSwatch.Position = new Vector2(W - pad - 60 - 6 - 20, y);
            y += row;

            WhisperLabel.CaptionStyle = Style(dim, fontSize);
            WhisperLabel.Caption = "Whispers";
            WhisperLabel.Position = new Vector2(pad, y); WhisperLabel.Size = new Vector2(W - pad * 2, 20);
            WhisperLabel.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.Middle;
            float ww = PellenorLive.F("chat.menu.whisper.w", 62), wgap = 3;
            string[] wLabels = new string[] {
                "In chat",
                "Own tab" };
            string[] wTips = new string[] {
                "Whispers show in the chat, in their own colour",
                "Every whisper conversation gets a tab of its own" };
            for (int i = 0; i < 2; i++)
            {
                WhisperMode[i].Texture = btnTex; WhisperMode[i].CaptionStyle = Style(text, fontSize);
                WhisperMode[i].Caption = wLabels[i]; WhisperMode[i].Width = ww; WhisperMode[i].Tooltip = wTips[i];
                // Packs two buttons from the right in the same way; with width 62 they start at 97
                // and 162 and end at 224.
                WhisperMode[i].Position = new Vector2(W - pad - (2 - i) * ww - (1 - i) * wgap, y);
            }
            y += row;

            Reset.Texture = btnTex; Reset.CaptionStyle = Style(text, fontSize);
            // Reset spans the full inner width, W - 2 * pad.
            Reset.Caption = PellenorLive.S("chat.menu.reset", "Reset position and size"); Reset.Width = W - pad * 2;
            Reset.Position = new Vector2(pad, y);
            // The 20 covers the Reset button's row before the bottom margin is added; the result
            // is the panel height.
            y += 20 + PellenorLive.F("chat.menu.bottom", 12);
            H = y;

            // The background panel is sized to the W and H just computed.
            PellenorSkin.Apply(Bg, PellenorSkin.Panel(rad, rad, rad, rad, body, edge), rad, W, H);
            Sync();
        }

        public void Sync()
        {
            Syncing = true;
            // The stored opacity is clamped to 0.1..1.0 before it is shown, so an out-of-range
            // value still lands within the slider's 10..100; 0.42 shows as 42%.
            float a = System.Math.Max(0.1f, System.Math.Min(1.0f, CYVEFEN.Client.GlobalSettings.Default.ChatWindowsOpacity));
            BackSlider.Value = (float)System.Math.Round(a * 100f);
            BackValue.Caption = ((int)System.Math.Round(a * 100f)).ToString() + "%";
            SizeValue.Caption = CYVEFEN.Client.GlobalSettings.Default.ChatDeltaScale.ToString();

            bool stamp = CYVEFEN.Client.GlobalSettings.Default.ChatShowTimestamp;
            Stamp.Caption = stamp ? PellenorLive.S("chat.menu.on", "On") : PellenorLive.S("chat.menu.off", "Off");
            Stamp.Width = 44; Stamp.Selected = stamp;
            bool locked = CYVEFEN.Client.GlobalSettings.Default.ChatLocked;
            Lock.Caption = locked ? PellenorLive.S("chat.menu.on", "On") : PellenorLive.S("chat.menu.off", "Off");
            Lock.Width = 44; Lock.Selected = locked;

            // The button whose index equals TTSMode is selected, and a TTSMode outside 0..2
            // selects none of them.
            for (int i = 0; i < 3; i++) { Tts[i].Selected = CYVEFEN.Client.GlobalSettings.Default.TTSMode == i; Tts[i].Width = PellenorLive.F("chat.menu.tts.w", 40); }
            PitchSlider.Value = CYVEFEN.Client.GlobalSettings.Default.ChatTTSPitch;
            PitchValue.Caption = CYVEFEN.Client.GlobalSettings.Default.ChatTTSPitch.ToString();
            ColButton.Width = 60;
            bool ownTab = CYVEFEN.Client.GlobalSettings.Default.PellenorWhisperTab == "1";
            for (int i = 0; i < 2; i++)
            {
                // Selects button 1 when the setting is "1" and button 0 otherwise, so exactly one
                // whisper button is always selected.
                WhisperMode[i].Selected = (i == 1) == ownTab;
                WhisperMode[i].Width = PellenorLive.F("chat.menu.whisper.w", 62);
            }

            // MyColor is a packed colour; its channels are scaled to 0..1 for the swatch fill,
            // with alpha forced to 1.
            var col = new Color(PellenorChat.MyColor);
            PellenorSkin.Apply(ColSwatch, PellenorSkin.Panel(6, 6, 6, 6, new Vector4(col.R / 255f, col.G / 255f, col.B / 255f, 1.0f), PellenorSkin.Col("chat.col.menu.edge", "364154")), 6, 20, 20);

            // Cleared before Invalidate, so slider moves the user makes after this are stored
            // again.
            Syncing = false;
            Dialog.Invalidate();
        }

        public bool Inside(Vector2 dialogPoint)
        {
            // dialogPoint must use the same coordinates as X and Y. The test is half-open, so a
            // point exactly at X + W or Y + H counts as outside.
            return dialogPoint.X >= X && dialogPoint.Y >= Y && dialogPoint.X < X + W && dialogPoint.Y < Y + H;
        }
    }
}
