/*
 * Runs once per frame from the caller's update loop. It copies tuning values from PellenorLive
 * onto static hooks of game controls and installs delegate hooks once. It runs housekeeping that
 * is throttled by timestamps, tracks input for away detection, and handles the F9 reload and
 * closing menus on an outside click. It then walks a snapshot of the registered panels, rebuilding
 * any that are stale and syncing their placed members, labels, mirror buttons and visibility
 * links. Static fields such as Version, MouseWas, WheelWas and the ...Ask and ...Next timestamps
 * carry state between frames; Reload, the timing helpers and the ACK setter support this loop.
 */
using System;
using Ninject;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// Control code passed to Socket.IOControl in PellenorAckOne. The hex literal is larger
        /// than int.MaxValue, so unchecked keeps its bit pattern as a negative int.
        /// </summary>
        private const int SioTcpSetAckFrequency = unchecked((int)0x98000017);

        /// <summary>
        /// The whole body sits in a try that swallows every exception, so a fault in any step ends
        /// only this frame's pass and never reaches the caller.
        /// </summary>
        public static void Tick(CYVEFEN.Common.Rendering.Framework.Model.UpdateState state)
        {
            TickState = state;
            // Any setting value of 0 or below turns the flag off; any positive value turns it on.
            CYVEFEN.UI.Controls.UIColorPicker.PellenorFields = PellenorLive.F("picker.new", 1f) > 0f;
            CYVEFEN.LotView.Components.ParticleComponent.PellenorCount = PellenorLive.F("weather.count", 3f);
            CYVEFEN.LotView.Components.ParticleComponent.PellenorRainLength = PellenorLive.F("weather.rain.len", 2f);
            CYVEFEN.LotView.Components.ParticleComponent.PellenorRainWidth = PellenorLive.F("weather.rain.width", 1.5f);
            CYVEFEN.LotView.Components.ParticleComponent.PellenorRainSub = PellenorLive.F("weather.rain.sub", 0.4f);
            try
            {
                // These hooks are installed once. Each lambda reads PellenorLive on every call, so
                // reloaded values apply without reinstalling.
                if (CYVEFEN.Client.UI.Controls.UIGridViewer.PellenorThumbButton == null)
                {
                    // Only PellenorThumbButton is null-checked, but all four grid and collection
                    // hooks are assigned together, so that one check stands for the set. When
                    // grid.tiles is 0 or below the lambda returns null instead of a tile button.
                    CYVEFEN.Client.UI.Controls.UIGridViewer.PellenorThumbButton =
                        (int tw, int th) => (PellenorLive.F("grid.tiles", 1f) > 0f) ? TileButton(tw, th, 1f) : null;
                    // The cut size is read twice and truncated to int, so 22.7 gives 22. A value
                    // between 0 and 1 passes the positive test but is cast to 0.
                    CYVEFEN.Client.UI.Controls.UIGridViewer.PellenorThumbPicture =
                        (Microsoft.Xna.Framework.Graphics.Texture2D pic) =>
                            PellenorLive.F("grid.cut", 22f) > 0f ? PellenorSkin.CutOut(pic, (int)PellenorLive.F("grid.cut", 22f)) : pic;
                    CYVEFEN.Client.UI.Controls.UIGridViewer.PellenorFitMax = () => PellenorLive.F("grid.fit", 3f);
                    CYVEFEN.Client.UI.Controls.UICollectionViewer.PellenorPageColours =
                        () => new[] { PellenorSkin.Solid(Col("dim")), PellenorSkin.Solid(Col("accent")) };
                }
                // Same install-once pattern as above, guarded by the pill hook alone.
                if (CYVEFEN.Client.UI.Controls.UIProgressBar.PellenorPill == null)
                {
                    CYVEFEN.Client.UI.Controls.UIProgressBar.PellenorPill =
                        (int pw, int ph) => PellenorSkin.Pill("pbar", pw, ph);
                    // The first colour is the solid text colour scaled by 0.16; the other two are
                    // the plain accent and text solids.
                    CYVEFEN.Client.UI.Controls.UIProgressBar.PellenorColours =
                        () => new[] { PellenorSkin.Solid(Col("text")) * 0.16f, PellenorSkin.Solid(Col("accent")), PellenorSkin.Solid(Col("text")) };
                }
                // Runs every frame, outside the one-second throttle below.
                PellenorSkin.Rescale();
                // ScaleAsk is pushed one second ahead on entry, so this block runs at most once a
                // second. Each call has its own try, so one failing call does not skip the calls
                // after it.
                if (System.DateTime.UtcNow > ScaleAsk)
                {
                    ScaleAsk = System.DateTime.UtcNow.AddSeconds(1);
                    try { UIDPIScaleDialog.PellenorAutoTick(); } catch (System.Exception) { }
                    try { PellenorFrameRate.Apply(); } catch (System.Exception) { }
                    try { PellenorAckTick(); } catch (System.Exception) { }
                    try { CYVEFEN.Client.Utils.UIDragHandler.PellenorKeepAll(); } catch (System.Exception) { }
                    try { AwayTick(); } catch (System.Exception) { }
                    try { PellenorMarks.Tick(); } catch (System.Exception) { }
                }
                // && binds tighter than ||, so activity means a new key or a fresh left press. The
                // press counts only when MouseWas, still holding last frame's value, was false, so
                // a held button does not refresh AwayInput.
                if (state.WindowFocused && (state.NewKeys.Count > 0 ||
                    state.MouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && !MouseWas))
                    AwayInput = System.DateTime.UtcNow;
                // Edge detection: Reload fires only on the frame F9 goes down while focused. F9Was
                // is updated even without focus, so a key held across a refocus does not trigger
                // it.
                bool f9 = state.KeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F9);
                if (f9 && !F9Was && state.WindowFocused) Reload(true);
                F9Was = f9;
                // This click test also relies on MouseWas still holding last frame's value,
                // because it is updated only after the menu check.
                bool mouse = state.MouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;
                if (mouse && !MouseWas && MenuOpen.Count > 0)
                {
                    bool onPopup = false;
                    PanelState[] menuSnap;
                    // The list is copied under the lock and then walked without it, so other
                    // threads are not blocked during hit testing.
                    lock (Panels) menuSnap = Panels.ToArray();
                    foreach (PanelState ms in menuSnap)
                    {
                        // Entries whose target is gone or is not a container, and panels without
                        // menu rects, are skipped.
                        CYVEFEN.Client.UI.Framework.UIContainer mp = ms.Ref.Target as CYVEFEN.Client.UI.Framework.UIContainer;
                        if (mp == null || ms.MenuRects.Count == 0) continue;
                        // The pointer is taken in the panel's own coordinates, and each rect is
                        // half-open. With X=10 and W=50, x=10 is inside and x=60 is outside.
                        Microsoft.Xna.Framework.Vector2 mm = mp.GetMousePosition(state.MouseState);
                        foreach (Box mr in ms.MenuRects)
                            if (mm.X >= mr.X && mm.Y >= mr.Y && mm.X < mr.X + mr.W && mm.Y < mr.Y + mr.H)
                            { onPopup = true; break; }
                        if (onPopup) break;
                    }
                    // A click outside an open menu closes it
                    if (!onPopup) { MenuOpen.Clear(); Version++; }
                }
                MouseWas = mouse;
                // The wheel value is captured before the panel loop and stored into WheelWas at
                // the end, so every wheel delta in the loop spans exactly one frame.
                int wheelNow = state.MouseState.ScrollWheelValue;
                // DesignCheck throttles itself to one file probe every two seconds.
                DesignCheck();
                // Version check every 20 seconds, skipped on the game, selection, loading,
                // transition and logo screens. The result callback is wrapped in
                // GameThread.InUpdate rather than starting the update screen directly from the
                // callback.
                if (System.DateTime.UtcNow > VersionAsk)
                {
                    VersionAsk = System.DateTime.UtcNow.AddSeconds(20);
                    try
                    {
                        CYVEFEN.Client.UI.Framework.UIScreen vs = CYVEFEN.Client.UI.Framework.UIScreen.Current;
                        if (vs != null && !(vs is CYVEFEN.Client.UI.Screens.CoreGameScreen) &&
                            !(vs is CYVEFEN.Client.UI.Screens.PersonSelection) &&
                            !(vs is CYVEFEN.Client.UI.Screens.LoadingScreen) &&
                            !(vs is CYVEFEN.Client.UI.Screens.TransitionScreen) &&
                            !(vs is CYVEFEN.Client.UI.Screens.EALogo) &&
                            !(vs is CYVEFEN.Client.UI.Screens.MaxisLogo))
                        {
                            CYVEFEN.Client.CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Regulators.LoginRegulator>()
                                .PellenorCheckVersionOnly((version, url) =>
                                    CYVEFEN.Common.Utils.GameThread.InUpdate(new CYVEFEN.Common.Utils.Callback(() =>
                                        CYVEFEN.Client.UI.Screens.PersonSelection.PellenorStartUpdateAnywhere(version, url))), null);
                        }
                    }
                    catch (System.Exception) { }
                }
                // In design mode the layout reloads every two seconds without a toast (say is
                // false), except on the game and selection screens.
                if (DesignOn && System.DateTime.UtcNow > DesignAuto)
                {
                    DesignAuto = System.DateTime.UtcNow.AddSeconds(2);
                    CYVEFEN.Client.UI.Framework.UIScreen dsc = CYVEFEN.Client.UI.Framework.UIScreen.Current;
                    if (dsc != null && !(dsc is CYVEFEN.Client.UI.Screens.CoreGameScreen) &&
                        !(dsc is CYVEFEN.Client.UI.Screens.PersonSelection))
                        Reload(false);
                }
                ToastTick();
                PanelState[] batch;
                // The panel list is snapshotted again, since the menu snapshot above is taken only
                // on a click.
                lock (Panels) batch = Panels.ToArray();
                // The screen size is read once per frame. Comparing it with ps.Screen makes
                // self-snapped panels rebuild after a resize.
                Microsoft.Xna.Framework.Point sz = ScreenSize();
                foreach (PanelState ps in batch)
                {
                    CYVEFEN.Client.UI.Framework.UIContainer panel = ps.Ref.Target as CYVEFEN.Client.UI.Framework.UIContainer;
                    if (panel == null) continue;
                    try
                    {
                        // A rebuild happens when the global Version moved past the panel's Applied
                        // value, when the panel is marked Dirty, or when a self-snapped panel sees
                        // a new screen size.
                        if (ps.Applied != Version || ps.Dirty || (ps.SelfSnapped && ps.Screen != sz))
                        {
                            // A parentless panel with no section of its own is left as the game made it
                            if (panel.Parent == null && ps.Applied == -1 &&
                                !Sections.ContainsKey(ps.Name))
                            {
                                // Applied of -1 marks a first pass. Setting Applied here stops the
                                // check until Version changes; Dirty is left as it is.
                                ps.Applied = Version;
                                continue;
                            }
                            // State is recorded before Build, so if Build throws, the catch below
                            // still leaves Applied current and the panel is not retried every
                            // frame.
                            ps.Dirty = false;
                            ps.Applied = Version;
                            ps.Screen = sz;
                            Build(ps, panel);
                        }
                        // Panels that are not self-snapped stop here and skip all the per-frame
                        // syncing below, including places, labels, mirror buttons and wheel
                        // scrolling.
                        if (!ps.SelfSnapped) continue;
                        // Self-placed panels follow their anchor on screen
                        if (ps.MoveSelf)
                        {
                            // The target is computed in screen terms and then has the parent's
                            // point subtracted, so Position ends up relative to the parent.
                            Microsoft.Xna.Framework.Vector2 par = panel.Parent != null ?
                                panel.Parent.LocalPoint(Microsoft.Xna.Framework.Vector2.Zero) : Microsoft.Xna.Framework.Vector2.Zero;
                            // Canvas-screen panels are treated as zero size when resolving their
                            // anchor.
                            Microsoft.Xna.Framework.Vector2 ms = ps.CanvasScreen ? Microsoft.Xna.Framework.Vector2.Zero : Measure(panel);
                            Microsoft.Xna.Framework.Vector2 want =
                                new Microsoft.Xna.Framework.Vector2(
                                    Coord(ps.AtX, 0, sz.X, ms.X), Coord(ps.AtY, 0, sz.Y, ms.Y)) - par;
                            // The trade panel sits above the EOD's top edge
                            if (panel is CYVEFEN.Client.UI.Panels.UIQueryPanel &&
                                ((CYVEFEN.Client.UI.Panels.UIQueryPanel)panel).Mode == 2 &&
                                CYVEFEN.Client.UI.Panels.UILiveMode.PellenorEodTop > 0 &&
                                System.Math.Abs(System.Environment.TickCount -
                                    CYVEFEN.Client.UI.Panels.UILiveMode.PellenorEodTopTick) < 1000)
                                want.Y = CYVEFEN.Client.UI.Panels.UILiveMode.PellenorEodTop -
                                    PellenorLive.F("query.trade.h", 114) -
                                    PellenorLive.F("query.trade.gap", 8) - par.Y;
                            // Position is written only when it is more than 0.1 px off (0.01
                            // squared), so a panel already in place is not reassigned every frame.
                            // In the trade case, EodTop 600, height 114, gap 8 and par.Y 0 give a
                            // target Y of 478, used only within 1000 ms of the last EodTop stamp.
                            if (Microsoft.Xna.Framework.Vector2.DistanceSquared(panel.Position, want) > 0.01f)
                                panel.Position = want;
                        }
                        // Cur is cleared when the member no longer resolves, so the wheel loop
                        // below skips that entry.
                        foreach (Placed pl in ps.Places)
                        {
                            CYVEFEN.Client.UI.Framework.UIElement cur = Value(panel, pl.Member);
                            if (cur == null) { pl.Cur = null; continue; }
                            Apply(ps, pl, cur);
                            pl.Cur = cur;
                        }
                        // Flow items only vanish in place, they wait for a layout change to move everything up
                        if (ps.FlowLines.Count > 0 && FlowKeyOf(ps.FlowLines) != ps.FlowKey) ps.Dirty = true;
                        // Fill is evaluated every frame; the caption is assigned only when the
                        // text differs.
                        foreach (System.Collections.Generic.KeyValuePair<CYVEFEN.Client.UI.Controls.UILabel, string> lv in ps.Live)
                        { string t = Fill(lv.Value); if (lv.Key.Caption != t) lv.Key.Caption = t; }
                        // Mirror buttons
                        foreach (Proxy pb in ps.Proxies)
                        {
                            // Proxies without a Member are special buttons whose state is driven
                            // by their Special string rather than by a source button.
                            if (pb.Member == null)
                            {
                                if (pb.Special == "lotpage")
                                {
                                    // Lot jump: live, off outside a lot
                                    bool inLot = false;
                                    // If Ucp() throws or returns null, the button stays disabled.
                                    // It is enabled only when PellenorLotId is non-zero.
                                    try { CYVEFEN.Client.UI.Panels.UIUCP lu = Ucp(); inLot = lu != null && lu.PellenorLotId != 0; }
                                    catch (System.Exception) { }
                                    bool lshow = !pb.TabHidden;
                                    if (pb.Button.Visible != lshow) { pb.Button.Visible = lshow; Invalidate(panel); }
                                    if (pb.Button.Disabled != !inLot) { pb.Button.Disabled = !inLot; Invalidate(panel); }
                                }
                                else if (pb.Special == "undo" || pb.Special == "redo")
                                {
                                    // Undo/Redo on the lot tools: shown in a lot,
                                    // enabled only while the matching stack is non-empty
                                    bool can = false;
                                    try { CYVEFEN.Client.UI.Panels.UIUCP uu = Ucp();
                                        can = uu != null && (pb.Special == "undo" ? uu.PellenorCanUndo : uu.PellenorCanRedo); }
                                    catch (System.Exception) { }
                                    // WallsNow() >= 0 serves as the in-lot test here, as in the
                                    // tool bar branch. Ghost keeps the button visible outside a
                                    // lot.
                                    bool ushow = (WallsNow() >= 0 || pb.Ghost) && !pb.TabHidden;
                                    if (pb.Button.Visible != ushow) { pb.Button.Visible = ushow; Invalidate(panel); }
                                    // Undo/Redo are actions, never a held mode
                                    if (pb.Button.Selected) { pb.Button.Selected = false; Invalidate(panel); }
                                    if (pb.Button.Disabled != !can) { pb.Button.Disabled = !can; Invalidate(panel); }
                                }
                                else if (pb.Special != null && (pb.Special.StartsWith("walls") || pb.Special == "people" || pb.Special == "pick"))
                                {
                                    // The build tool bar: live, off outside a lot
                                    bool inLot = WallsNow() >= 0;
                                    // Outside the lot screen, Pick Camera has nothing to drop on
                                    if (pb.Special == "pick")
                                    {
                                        // While in a lot but off the lot view, PellenorPickStop is
                                        // called on every pass, not only once.
                                        bool onScreen = false;
                                        try { CYVEFEN.Client.UI.Panels.UIUCP pk = Ucp();
                                            onScreen = pk != null && pk.PellenorLotView;
                                            if (inLot && !onScreen && pk != null) pk.PellenorPickStop(); }
                                        catch (System.Exception) { }
                                        // Outside the lot view, Pick is treated like being outside
                                        // a lot: hidden unless Ghost, unselected and disabled.
                                        inLot &= onScreen;
                                    }
                                    bool bshow = (inLot || pb.Ghost) && !pb.TabHidden;
                                    // Selected follows SpecialOn only inside a lot, so outside a
                                    // lot the tool always shows as off.
                                    bool want = inLot && SpecialOn(pb.Special);
                                    if (pb.Button.Visible != bshow) { pb.Button.Visible = bshow; Invalidate(panel); }
                                    if (pb.Button.Selected != want) { pb.Button.Selected = want; Invalidate(panel); }
                                    if (pb.Button.Disabled != (!inLot)) { pb.Button.Disabled = !inLot; Invalidate(panel); }
                                }
                                else if (pb.TabHidden)
                                    pb.Button.Visible = false;
                                // Special buttons never reach the source-mirroring code below.
                                continue;
                            }
                            // Target is refreshed every frame, so it is null whenever the member
                            // does not resolve to a button.
                            CYVEFEN.Client.UI.Controls.UIButton src = Value(panel, pb.Member) as CYVEFEN.Client.UI.Controls.UIButton;
                            pb.Target = src;
                            bool gone = src == null || !src.Visible;
                            // A ghost proxy stays visible while its source exists but is hidden.
                            // Because gone then holds, it shows unselected and disabled. HideOff
                            // hides the proxy whenever its source is disabled.
                            bool show = !pb.TabHidden && (!gone || pb.Ghost && src != null) && !(pb.HideOff && src != null && src.Disabled);
                            if (show && pb.When != null)
                            {
                                // The When member can veto visibility: a missing or hidden
                                // element, or a disabled button, hides the proxy.
                                CYVEFEN.Client.UI.Framework.UIElement w = Value(panel, pb.When);
                                CYVEFEN.Client.UI.Controls.UIButton wb = w as CYVEFEN.Client.UI.Controls.UIButton;
                                if (w == null || !w.Visible || wb != null && wb.Disabled) show = false;
                            }
                            if (pb.Button.Visible != show) { pb.Button.Visible = show; Invalidate(panel); }
                            if (src != null)
                            {
                                bool sel = src.Selected && !gone;
                                bool dis = src.Disabled || gone;
                                if (pb.Button.Selected != sel) { pb.Button.Selected = sel; Invalidate(panel); }
                                if (pb.TextOn != null)
                                {
                                    // With no TextOff, the unselected caption is empty.
                                    string want = sel ? pb.TextOn : (pb.TextOff ?? "");
                                    if (pb.Button.Caption != want) { pb.Button.Caption = want; Invalidate(panel); }
                                }
                                if (pb.TipOn != null)
                                {
                                    string wantTip = sel ? pb.TipOn : pb.TipOff;
                                    // Tooltip changes do not invalidate the cached panel, unlike
                                    // the other property changes here.
                                    if (pb.Button.Tooltip != wantTip) pb.Button.Tooltip = wantTip;
                                }
                                if (pb.Button.Disabled != dis) { pb.Button.Disabled = dis; Invalidate(panel); }
                                // ForceState is copied from the source so the proxy shows the same
                                // forced look.
                                if (pb.Button.ForceState != src.ForceState)
                                { pb.Button.ForceState = src.ForceState; Invalidate(panel); }
                            }
                        }
                        // Tall text lists scroll with the mouse wheel while over them
                        foreach (Placed wh in ps.Places)
                        {
                            // Only visible text edits whose layout entry is shown and has a
                            // positive wheel setting take part.
                            CYVEFEN.Client.UI.Controls.UITextEdit wt = wh.Cur as CYVEFEN.Client.UI.Controls.UITextEdit;
                            if (wt == null || !wt.Visible || wh.Hidden || wh.L.F("wheel") <= 0) continue;
                            Microsoft.Xna.Framework.Vector2 wm = wt.GetMousePosition(state.MouseState);
                            // Only when the pointer is over the list itself, and only scroll then
                            if (wm.X < 0 || wm.Y < 0 || wm.X >= wt.Width + 20 || wm.Y >= wt.Height) continue;
                            // HoverTick is stamped even when the wheel did not move.
                            CYVEFEN.Client.UI.Panels.PellenorPeoplePanel.HoverTick = System.Environment.TickCount;
                            // WheelKnown is false on the first frame, so the first delta is
                            // ignored. A delta of +240 scrolls up max(1, 240/120)*2 = 4; a delta
                            // of -120 scrolls down 2. The result is clamped to
                            // 0..VerticalScrollMax.
                            int wd = state.MouseState.ScrollWheelValue - WheelWas;
                            // Big jumps are not wheel turns
                            if (WheelKnown && wd != 0 && System.Math.Abs(wd) < 2000)
                                wt.VerticalScrollPosition = System.Math.Max(0,
                                    System.Math.Min(wt.VerticalScrollMax,
                                        wt.VerticalScrollPosition - System.Math.Sign(wd) * System.Math.Max(1, System.Math.Abs(wd) / 120) * 2));
                        }
                        // Alternates: a change in their visibility rebuilds the layout
                        foreach (System.Collections.Generic.KeyValuePair<System.Reflection.MemberInfo, bool> aff in ps.Alts)
                        {
                            // Each entry holds the visibility seen at build time. The first
                            // mismatch marks the panel Dirty, and it rebuilds on the next frame.
                            CYVEFEN.Client.UI.Framework.UIElement av = Value(panel, aff.Key);
                            if ((av != null && av.Visible) != aff.Value) { ps.Dirty = true; break; }
                        }
                        // WithMember: owner object follows its item's visibility
                        foreach (System.Collections.Generic.KeyValuePair<CYVEFEN.Client.UI.Framework.UIElement,
                            System.Reflection.MemberInfo> wm in ps.With)
                        {
                            // The owner element is shown only while its linked member resolves and
                            // is visible.
                            CYVEFEN.Client.UI.Framework.UIElement wv = Value(panel, wm.Value);
                            bool wshow = wv != null && wv.Visible;
                            if (wm.Key.Visible != wshow) { wm.Key.Visible = wshow; Invalidate(panel); }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The failure is noted, the panel is restored, and Applied and Dirty are
                        // set so the same failure does not repeat each frame until Version
                        // changes.
                        ps.Notes.Add("FAILED: " + ex.GetType().Name + ": " + ex.Message);
                        // Leave the game as if the layout never happened
                        try { Restore(ps, panel); } catch (System.Exception) { }
                        ps.Applied = Version; ps.Dirty = false;
                        Toast("Layout problem in [" + ps.Name + "]: " + ex.Message, true);
                    }
                }
                // Set after all panels, so each panel's wheel check in this frame used the same
                // delta.
                WheelWas = wheelNow;
                WheelKnown = true;
                // ReportIn counts frames down to zero. The report is written on the frame it
                // reaches 0, and a value of 0 or below stays idle.
                if (ReportIn > 0 && --ReportIn == 0) WriteReport();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Only cached containers need redrawing after a child change; for other containers this
        /// does nothing.
        /// </summary>
        private static void Invalidate(CYVEFEN.Client.UI.Framework.UIContainer panel)
        {
            CYVEFEN.Client.UI.Framework.UICachedContainer cc = panel as CYVEFEN.Client.UI.Framework.UICachedContainer;
            if (cc != null) cc.Invalidate();
        }

        /// <summary>
        /// The Reloading flag skips a call while a fetch is still running. The work runs on a
        /// thread-pool task, so the game thread is not blocked by the downloads.
        /// </summary>
        public static void Reload(bool say)
        {
            if (Reloading) return;
            Reloading = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    CYVEFEN.Client.Regulators.LoginRegulator login = CYVEFEN.Client.CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Regulators.LoginRegulator>();
                    string n1 = login.PellenorFetchText("pellenor-panel.txt", 60000);
                    string text = login.PellenorFetchText("pellenor-ui.txt", 200000);
                    // Live settings load only when the panel text arrived. The layout text is
                    // passed to Load even when it is null.
                    if (n1 != null) PellenorLive.Load(n1);
                    bool changed = Load(text);
                    // The error toast appears only when both fetches returned null; otherwise it
                    // reports whether Load saw a change.
                    if (say) Toast((n1 == null && text == null) ? "Could not reach the server" : changed ? "Layout reloaded" : "Layout reloaded (no change)",
                        n1 == null && text == null);
                    if (DesignOn && (say | changed))
                    {
                        ShotIn = 40;
                    }
                }
                catch (System.Exception) { }
                // Cleared after the try/catch, so a failed reload still allows the next one.
                Reloading = false;
            });
        }

        /// <summary>
        /// Base directory of the running app, where the design marker file is looked for.
        /// </summary>
        private static string Dir { get { return System.AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>
        /// Design mode is on while the marker file exists in the base directory. It is probed at
        /// most every two seconds, and an IO error turns it off.
        /// </summary>
        private static void DesignCheck()
        {
            if (System.DateTime.UtcNow < DesignNext) return;
            DesignNext = System.DateTime.UtcNow.AddSeconds(2);
            try { DesignOn = System.IO.File.Exists(System.IO.Path.Combine(Dir, "pellenor-design.txt")); }
            catch (System.Exception) { DesignOn = false; }
        }

        /// <summary>
        /// Counts update passes for the timing report.
        /// </summary>
        public static void PerfUpdate() { PerfUpdates++; }

        /// <summary>Timestamp for a timing sample.</summary>
        public static long PerfNow() { return System.Diagnostics.Stopwatch.GetTimestamp(); }
        /// <summary>
        /// Keeps in max the largest elapsed stopwatch tick count seen since start.
        /// </summary>
        public static void PerfSpan(ref long max, long start)
        {
            long d = System.Diagnostics.Stopwatch.GetTimestamp() - start;
            if (d > max) max = d;
        }

        /// <summary>
        /// Tracks both the largest and the running total of draw spans, in stopwatch ticks.
        /// </summary>
        public static void PerfDrawSpan(long start)
        {
            long d = System.Diagnostics.Stopwatch.GetTimestamp() - start;
            if (d > PerfMaxDraw) PerfMaxDraw = d;
            PerfDrawSum += d;
        }

        /// <summary>
        /// Converts stopwatch ticks to whole milliseconds with invariant formatting. With Frequency
        /// 10,000,000, 163,000 ticks gives 16.3, printed as "16".
        /// </summary>
        private static string PerfMs(long ticks)
        {
            return (ticks * 1000.0 / System.Diagnostics.Stopwatch.Frequency)
                .ToString("0", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Sets the TCP ACK frequency to 1 on each new lot and city session socket,
        /// once per session, so a reconnect is covered as well.</summary>
        public static void PellenorAckTick()
        {
            // Disabled when net.ack is 0 or below, and skipped off Windows NT.
            if (PellenorLive.F("net.ack", 1f) <= 0f) return;
            if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) return;
            // Each client keeps its own seen-session field, so the lot and city sessions are
            // handled independently.
            PellenorAckOne("Lot", ref PellenorAckSeen1);
            PellenorAckOne("City", ref PellenorAckSeen2);
        }

        /// <summary>
        /// The named AriesClient is resolved from the kernel, and any exception, including a
        /// missing binding, is caught and recorded in PellenorAckState.
        /// </summary>
        private static void PellenorAckOne(string name, ref object seen)
        {
            try
            {
                CYVEFEN.Server.Clients.AriesClient a = CYVEFEN.Client.CYVEFENFacade.Kernel
                    .Get<CYVEFEN.Server.Clients.AriesClient>(name);
                if (a == null) return;
                System.Reflection.BindingFlags fl = System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
                object cur = null;
                // Session is looked up as a property first, then as a field, including non-public
                // members.
                System.Reflection.PropertyInfo pp = a.GetType().GetProperty("Session", fl);
                if (pp != null) cur = pp.GetValue(a, null);
                else
                {
                    System.Reflection.FieldInfo ff = a.GetType().GetField("Session", fl);
                    if (ff != null) cur = ff.GetValue(a);
                }
                // The comparison is by reference: the same session object is never handled twice,
                // while a new object after a reconnect is.
                if (cur == null || cur == seen) return;
                System.Reflection.PropertyInfo ps = cur.GetType().GetProperty("Socket", fl);
                System.Net.Sockets.Socket s = ps == null ? null : ps.GetValue(cur, null) as System.Net.Sockets.Socket;
                if (s == null || !s.Connected) return;
                // The session is marked seen before IOControl, so a session whose IOControl throws
                // is not retried.
                seen = cur;
                // The input is the 4-byte int 1 in machine byte order, with a 4-byte output
                // buffer.
                s.IOControl(SioTcpSetAckFrequency, System.BitConverter.GetBytes(1), new byte[4]);
                // A lot session resets the state to "lot"; a city session appends "+city" to
                // whatever is there, so two city sessions after a lot give "lot+city+city".
                PellenorAckState = name == "Lot" ? "lot" : PellenorAckState + "+city";
            }
            catch (System.Exception ex) { PellenorAckState = "err:" + ex.GetType().Name; }
        }
    }
}
