/*
 * Builds a panel's extra look from the lines of its pellenor section, found in Sections under the
 * panel state's name. Build resets the panel with Restore, stops unless a "set" line turns the
 * section on, and swaps in ".alt" argument values for lines whose alt part is showing. It then
 * reads every "set" line for canvas and placement before a second pass turns each remaining line
 * into frames, labels, tabs, proxy buttons, placement records or delayed presses. Everything it
 * creates goes into ps.Made, and problems become text in ps.Notes rather than exceptions. On a
 * screen canvas with a base offset, the panel's own untouched children are finally shifted by that
 * offset.
 */
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Controls;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        #region building the panel from its pellenor file

        /// <summary>
        /// Works in two passes over the section's lines, "set" lines first, because canvas and base
        /// offset must be known before any element is placed against them. The order of the other
        /// lines matters too: a frame named by a later frame's after or before, and a frame whose
        /// fit gives labels their slots, must come earlier in the list.
        /// </summary>
        static void Build( PellenorUI.PanelState ps, UIContainer panel )
        {
            // Restore runs before anything is read, so even a section that is missing or switched
            // off leaves the panel in its restored state.
            Restore( ps, panel );
            ps.Notes.Clear();

            List<Line> lines;
            // A panel with no section of its own keeps its restored look and gets no notes.
            if( !Sections.TryGetValue( ps.Name, out lines ) ) return;

            bool built = false;
            // Every "set" line with an "on" argument overwrites the flag, so the last one wins;
            // "on=0" after "on=1" leaves the panel unbuilt.
            foreach( Line line in lines )
                if( line.Verb == "set" && line.A( "on", null ) != null )
                    built = line.F( "on", 0 ) > 0;
            if( !built ) return;

            ps.Alts.Clear();
            // Only lines with an "alt" argument are rewritten; all others pass through to the new
            // list unchanged and in their place.
            if( lines.Exists( delegate( Line x ) { return x.A( "alt", null ) != null; } ) )
            {
                var chosen = new List<Line>( lines.Count );
                foreach( Line line in lines )
                {
                    string target = line.A( "alt", null );
                    if( target == null ) { chosen.Add( line ); continue; }
                    System.Reflection.MemberInfo member = Member( panel, target );
                    // An alt naming no member is noted, and the line is kept with its ordinary
                    // values rather than dropped.
                    if( member == null ) { ps.Notes.Add( "line " + line.No + ": this panel has no part called " + target ); chosen.Add( line ); continue; }
                    UIElement el = Value( panel, member );
                    bool on = el != null && el.Visible;
                    // Only the first alt line for a member records its visibility, so ps.Alts
                    // holds one entry per member however many lines name it.
                    if( !ps.Alts.Exists( delegate( System.Collections.Generic.KeyValuePair<System.Reflection.MemberInfo, bool> x ) { return x.Key == member; } ) )
                        ps.Alts.Add( new System.Collections.Generic.KeyValuePair<System.Reflection.MemberInfo, bool>( member, on ) );
                    if( !on ) { chosen.Add( line ); continue; }
                    // Lines are copied, not edited in place, so the section's stored lines keep
                    // their plain values for the next build.
                    Line chosenLine = new Line { Verb = line.Verb, Target = line.Target, No = line.No };
                    foreach( var arg in line.Args ) chosenLine.Args[arg.Key] = arg.Value;
                    // Each key ending ".alt", in any case, overwrites the key without its
                    // four-character suffix; "x.alt=40" beside "x=10" gives the copy x=40. The
                    // ".alt" keys themselves stay in the copy.
                    foreach( var arg in line.Args )
                        if( arg.Key.EndsWith( ".alt", System.StringComparison.OrdinalIgnoreCase ) )
                            chosenLine.Args[arg.Key.Substring( 0, arg.Key.Length - 4 )] = arg.Value;
                    chosen.Add( chosenLine );
                }
                lines = chosen;
            }

            // The reference area starts as the whole screen and shrinks to the panel's own size
            // only for a cached container whose width and height are both positive.
            Point mode = ScreenSize();
            Box whole = new Box( 0, 0, mode.X, mode.Y );
            UICachedContainer cached = panel as UICachedContainer;
            Vector2 size = panel.Size;
            if( cached != null && size.X > 0 && size.Y > 0 ) whole = new Box( 0, 0, size.X, size.Y );
            // These originals are saved before any "set" line can move or resize the panel or its
            // overlay.
            ps.SelfOrig = panel.Position;
            ps.SelfSize = cached != null ? cached.Size : Vector2.Zero;
            ps.OverlayOrig = cached != null ? cached.DynamicOverlay.Position : Vector2.Zero;
            ps.SelfSnapped = true;
            foreach( Line line in lines )
                if( line.Verb == "set" )
                {
                    // A caption of "hide", in any case, clears a dialog's caption; any other value
                    // is shown as written. Panels that are not dialogs ignore it.
                    if( line.A( "caption", null ) != null && panel is UIDialog )
                        ((UIDialog)panel).Caption = string.Equals( line.A( "caption", null ), "hide", System.StringComparison.OrdinalIgnoreCase ) ? "" : line.A( "caption", null );
                    // A screen canvas forces the reference area back to the full screen and pins
                    // the panel at the base offset. Because at.x and at.y are read afterwards, an
                    // at on the same line or on a later "set" line still overrides the "0" set
                    // here.
                    if( string.Equals( line.A( "canvas", null ), "screen", System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        ps.CanvasScreen = true;
                        whole = new Box( 0, 0, mode.X, mode.Y );
                        ps.BaseOffset = new Vector2( Coord( line.A( "base.x", "0" ), 0, mode.X, 0 ), Coord( line.A( "base.y", "0" ), 0, mode.Y, 0 ) );
                        ps.MoveSelf = true; ps.AtX = "0"; ps.AtY = "0"; ps.SelfOrig = ps.BaseOffset;
                        if( cached != null )
                        {
                            cached.Size = new Vector2( mode.X, mode.Y );
                            // The overlay is first placed at the base offset plus overlay.dx and
                            // overlay.dy; an overlay.x or overlay.y then replaces that axis
                            // outright, laid out over the full screen width or height.
                            cached.DynamicOverlay.Position = ps.BaseOffset + new Vector2( line.F( "overlay.dx", 0 ), line.F( "overlay.dy", 0 ) );
                            if( line.A( "overlay.x", null ) != null ) cached.DynamicOverlay.X = Coord( line.A( "overlay.x", null ), 0, mode.X, line.F( "overlay.w", 0 ) );
                            if( line.A( "overlay.y", null ) != null ) cached.DynamicOverlay.Y = Coord( line.A( "overlay.y", null ), 0, mode.Y, line.F( "overlay.h", 0 ) );
                        }
                    }
                    else if( line.A( "canvas", null ) != null && cached != null )
                    {
                        // A canvas such as "640x480" sets both the reference area and the cached
                        // size; a part Num cannot read falls back to the current width or height.
                        // Anything not splitting into exactly two parts is ignored, as is a size
                        // canvas on a panel that is not cached.
                        string[] wh = line.A( "canvas", null ).ToLowerInvariant().Split( 'x' );
                        if( wh.Length == 2 ) { whole = new Box( 0, 0, Num( wh[0], whole.W ), Num( wh[1], whole.H ) ); cached.Size = new Vector2( whole.W, whole.H ); }
                    }
                    // Either coordinate alone is enough to move the panel; the missing one
                    // defaults to "0".
                    if( line.A( "at.x", null ) != null || line.A( "at.y", null ) != null )
                    {
                        ps.MoveSelf = true; ps.AtX = line.A( "at.x", "0" ); ps.AtY = line.A( "at.y", "0" );
                    }
                }

            // Collects panel members that placement records or proxy buttons now handle, so the
            // base-offset shift at the end leaves them alone.
            var wrap = new HashSet<UIElement>();
            // Running insert index for frame backgrounds and title bars, so they go in front of
            // the panel's existing children in file order and sit behind them.
            int order = 0;
            foreach( Line line in lines )
            {
                string verb = line.Verb;
                if( verb == "frame" )
                {
                    Box rb = RefBox( ps, line, whole );
                    // Default frame size is 100 by 40 when w or h is absent.
                    float frameW = Extent( line.A("w", null), rb.W, 100 );
                    float frameH = Extent( line.A("h", null), rb.H, 40 );
                    // width that fits its own text, so the labels put into it are
                    // not crowded, and the frames after it can follow it with after.
                    var flows = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Vector2>>();
                    // fit lays its labels out left to right. pen starts at pad, and a gap is added
                    // before each label after the first, since pen has then passed pad. With pad
                    // 12, gap 8 and labels 40 and 30 wide, the slots are at 12 and 60, pen ends at
                    // 90, and the frame is max(min, 102) wide.
                    if( line.A( "fit", null ) != null )
                    {
                        float pad = line.F( "pad", 12 ), gap = line.F( "gap", 8 );
                        float pen = pad;
                        foreach( string id in line.A( "fit", null ).Split( ',' ) )
                        {
                            Line label = lines.Find(delegate(Line x){ return x.Verb == "label" && string.Equals( x.Target, id, System.StringComparison.OrdinalIgnoreCase ); });
                            // A missing label is noted and skipped, and takes no width.
                            if( label == null ) { ps.Notes.Add( "line " + line.No + ": no label called " + id ); continue; }
                            ps.FlowLines.Add( label );
                            string text = FlowText( label );
                            // An empty text gets a zero slot; the label line later sees width zero
                            // and draws nothing.
                            if( text.Length == 0 ) { flows.Add( new System.Collections.Generic.KeyValuePair<string,Vector2>( id, Vector2.Zero ) ); continue; }
                            // Width is the measured text rounded up plus 2 pixels.
                            float width = (float)System.Math.Ceiling( Style( null, label, "text" ).MeasureString( text ).X ) + 2;
                            if( pen > pad ) pen += gap;
                            flows.Add( new System.Collections.Generic.KeyValuePair<string,Vector2>( id, new Vector2( pen, width ) ) );
                            pen += width;
                        }
                        // fit overrides any w given, though min still sets a floor.
                        frameW = System.Math.Max( line.F( "min", 0 ), pen + pad );
                        ps.FlowKey = FlowKeyOf( ps.FlowLines );
                    }
                    // Placed inside its reference box first; after or before then replaces only X
                    // and keeps the Y just worked out.
                    var place = new Box( Coord( line.A("x", null), rb.X, rb.W, frameW ), Coord( line.A("y", null), rb.Y, rb.H, frameH ), frameW, frameH );
                    Box beside;
                    // after and before only work when the named frame is already recorded in
                    // ps.Frames. The default spacing is 6 pixels; an unknown name falls back to
                    // plain x placement.
                    if( line.A("after", null) != null && ps.Frames.TryGetValue( line.A("after", null), out beside ) )
                        place = new Box( beside.X + beside.W + line.F("by", 6), place.Y, frameW, frameH );
                    else if( line.A("before", null) != null && ps.Frames.TryGetValue( line.A("before", null), out beside ) )
                        place = new Box( beside.X - line.F("by", 6) - frameW, place.Y, frameW, frameH );
                    // Slot X becomes absolute by adding the frame's final X, and Y keeps the label
                    // width. Label lines read these pairs back out of ps.Flow.
                    foreach( var flow in flows ) ps.Flow[flow.Key] = new Vector2( place.X + flow.Value.X, flow.Value.Y );
                    // Layout is recorded before the tab check, so a frame on a hidden tab still
                    // positions frames and labels that refer to it.
                    if( line.Target != null ) ps.Frames[line.Target] = place;
                    if( !OnTab( line ) ) continue;
                    float rr = line.F("r", 10), ra = line.F("a", 1);
                    Vector4 fill = Colour( line.A("fill", null), "body", ra );
                    // The edge is 0.2 more opaque than the fill, capped at 1.
                    Vector4 edge = Colour( line.A("edge", null), "edge", System.Math.Min( 1, ra + 0.2f ) );
                    var back = new UIImage();
                    if( string.Equals( line.A("look", null), "tile", System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        // Tile colours come from the skin, with the literal values as fallbacks.
                        Vector4 outer = PellenorSkin.Col( "tile.col.outer", "1A2130", 1 ), inner = PellenorSkin.Col( "tile.col.inner", "26324A", 1 ), ring = PellenorSkin.Col( "tile.col.ring", "3A4A63", 1 );
                        // The texture is at least 4 by 4 pixels even for tiny frames.
                        int w = System.Math.Max(4, (int)frameW), h = System.Math.Max(4, (int)frameH);
                        float r = rr;
                        back.Texture = FrameTile( w, h, r, outer, inner, ring ); back.SetSize(w, h);
                    }
                    else PellenorSkin.Apply( back, PellenorSkin.Panel( rr, rr, rr, rr, fill, edge, edge.W > 0 ? 1 : 0 ), rr, frameW, frameH );
                    back.Position = new Vector2( place.X, place.Y );
                    // A draggable frame drags the whole panel, and any exception from setting that
                    // up is swallowed, leaving the frame static. Draggable frames never block
                    // input; other frames block it unless block is 0.
                    if( line.F("drag", 0) > 0 ) { try { Client.Utils.UIUtils.MakeDraggable( back, panel, true ); } catch( System.Exception ) { } }
                    else if( line.F("block", 1) > 0 ) back.BlockInput();
                    // with links this element to a panel member by pairing them in ps.With; an
                    // unknown member is only noted.
                    if( line.A( "with", null ) != null )
                    {
                        System.Reflection.MemberInfo drag = Member( panel, line.A( "with", null ) );
                        if( drag == null ) ps.Notes.Add( "line " + line.No + ": this panel has no part called " + line.A( "with", null ) );
                        else ps.With.Add( new System.Collections.Generic.KeyValuePair<UIElement, System.Reflection.MemberInfo>( back, drag ) );
                    }
                    // When Float does not take the element, it is inserted at the running index,
                    // clamped to the child count, not appended.
                    if( !Float(ps, cached, line, back, frameW, frameH) ) panel.AddAt( System.Math.Min( order++, panel.GetChildren().Count ), back );
                    ps.Made.Add( back );
                    string heading = line.A("title", null);
                    if( heading != null )
                    {
                        // Title bars default to 28 pixels tall. They have rounded top corners
                        // only, and are inset 1 pixel so the frame's edge stays visible.
                        float th = line.F("th", 28);
                        var bar = new UIImage();
                        PellenorSkin.Apply( bar, PellenorSkin.Panel( rr - 1, rr - 1, 0, 0, Colour( line.A("titlefill", null), "title", ra ), Vector4.Zero, 0 ), rr, frameW - 2, th );
                        bar.Position = new Vector2( place.X + 1, place.Y + 1 );
                        panel.AddAt( System.Math.Min( order++, panel.GetChildren().Count ), bar );
                        ps.Made.Add( bar );
                        var bt = new UILabel();
                        bt.CaptionStyle = Style( null, line, "text" );
                        bt.Caption = heading;
                        // The heading text sits 12 pixels in from each side. It is appended, so it
                        // draws above the bar inserted just before it.
                        bt.Position = new Vector2( place.X + 12, place.Y + 1 );
                        bt.Size = new Vector2( frameW - 24, th );
                        bt.Alignment = Align( line.A("align", null), TextAlignment.Left | TextAlignment.Middle );
                        panel.Add( bt );
                        ps.Made.Add( bt );
                    }
                }
                else if( verb == "press" )
                {
                    if( line.Target == null ) continue;
                    System.Reflection.MemberInfo member = Member( panel, line.Target );
                    UIButton mine = member != null ? Value( panel, member ) as UIButton : null;
                    if( mine == null ) { ps.Notes.Add( "line " + line.No + ": no button called " + line.Target ); continue; }
                    // A panel not yet attached to a parent is skipped without recording anything,
                    // so the press can still happen once it is attached.
                    if( panel.Parent == null ) continue;
                    // The key joins the panel's type, its identity hash and the button name, so
                    // two instances of the same panel type keep separate records.
                    string id = panel.GetType().Name + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(panel) + "/" + line.Target, shown = line.A("n", null) ?? "";
                    string was;
                    // The first time a key is seen, n is only recorded unless first is positive.
                    // After that a press fires only when n differs from the stored value; changing
                    // n=1 to n=2 presses once.
                    if( !Pressed.TryGetValue( id, out was ) ) { Pressed[id] = shown; if( line.F("first", 0) <= 0 ) continue; }
                    else if( was == shown ) { continue; }
                    Pressed[id] = shown;
                    // The press is put off to the next game update rather than made in the middle
                    // of building.
                    Common.Utils.GameThread.NextUpdate( delegate( CYVEFEN.Common.Rendering.Framework.Model.UpdateState state ) { Press( mine ); } );
                }
                else if( verb == "hide" || verb == "put" )
                {
                    if( line.Target == null ) continue;
                    System.Reflection.MemberInfo member = Member( panel, line.Target );
                    if( member == null ) { ps.Notes.Add( "line " + line.No + ": this panel has no part called " + line.Target ); continue; }
                    // A "put" is hidden by vis=0 or by being off the current tab; "hide" always
                    // hides.
                    var placed = new Placed { L = line, Member = member, Ref = RefBox( ps, line, whole ), Hidden = line.Verb == "hide" || line.F( "vis", 1 ) <= 0 || !OnTab( line ), Overlay = cached != null ? cached.DynamicOverlay : null };
                    ps.Places.Add( placed );
                    UIElement el = Value( panel, member );
                    // The placement record stays even when the member's value is null at the
                    // moment; only the wrap entry needs a real element.
                    if( el == null ) continue;
                    wrap.Add( el );
                }
                else if( verb == "label" )
                {
                    // Off-tab labels are not made at all, unlike frames, which still record their
                    // layout.
                    if( !OnTab( line ) ) continue;
                    Box rb = RefBox( ps, line, whole );
                    float lw = Extent( line.A("w", null), rb.W, 100 ), lh = Extent( line.A("h", null), rb.H, 16 );
                    var lb = new UILabel();
                    lb.CaptionStyle = Style( null, line, "text" );
                    // With no text argument the label shows its own target name.
                    string text = line.A("text", line.Target ?? "");
                    Vector2 spot;
                    // A slot from a frame's fit overrides x, w and align, so the label lines up
                    // with the width measured for it; y is still placed normally.
                    if( line.Target != null && ps.Flow.TryGetValue( line.Target, out spot ) )
                    {
                        if( spot.Y <= 0 ) continue;
                        lw = spot.Y;
                        lb.Caption = FlowText( line );
                        lb.Position = new Vector2( spot.X, Coord( line.A("y", null), rb.Y, rb.H, lh ) );
                        lb.Size = new Vector2( lw, lh );
                        lb.Alignment = TextAlignment.Left | TextAlignment.Middle;
                        if( !Float( ps, cached, line, lb, lw, lh ) ) panel.Add( lb );
                        ps.Made.Add( lb );
                        continue;
                    }
                    lb.Caption = Fill( text );
                    // Text holding a brace is kept in ps.Live with its raw form, so it can be
                    // filled in again later; the caption here is only its first filling.
                    if( text.IndexOf( '{' ) >= 0 ) ps.Live.Add( new System.Collections.Generic.KeyValuePair<UILabel, string>( lb, text ) );
                    lb.Position = new Vector2( Coord( line.A("x", null), rb.X, rb.W, lw ), Coord( line.A("y", null), rb.Y, rb.H, lh ) );
                    lb.Size = new Vector2( lw, lh );
                    lb.Alignment = Align( line.A("align", null), TextAlignment.Left | TextAlignment.Middle );
                    if( line.A( "with", null ) != null )
                    {
                        System.Reflection.MemberInfo drag = Member( panel, line.A( "with", null ) );
                        if( drag == null ) ps.Notes.Add( "line " + line.No + ": this panel has no part called " + line.A( "with", null ) );
                        else ps.With.Add( new System.Collections.Generic.KeyValuePair<UIElement, System.Reflection.MemberInfo>( lb, drag ) );
                    }
                    if( !Float(ps, cached, line, lb, lw, lh) ) panel.Add( lb );
                    ps.Made.Add( lb );
                }
                else if( verb == "tabs" )
                {
                    if( line.Target == null ) continue;
                    Box rb = RefBox( ps, line, whole );
                    // Labels are split on "|". An empty or missing list still yields one tab with
                    // a blank caption.
                    string[] texts = line.A("labels", "").Split( '|' );
                    float tw = line.F("w", 70), th = line.F("h", 22), gap = line.F("gap", 6);
                    // Total strip width is used only to place the strip; three tabs of 70 with gap
                    // 6 take 3*70 + 2*6 = 222 pixels.
                    float bw = texts.Length * tw + (texts.Length - 1) * gap;
                    float tx = Coord( line.A("x", null), rb.X, rb.W, bw );
                    float ty = Coord( line.A("y", null), rb.Y, rb.H, th );
                    int selected;
                    // A tab group not yet in TabSel selects index 0, the default the failed
                    // TryGetValue leaves.
                    TabSel.TryGetValue( line.Target, out selected );
                    Texture2D strip = PlateTexture( (int)th, th / 2 );
                    for( int i = 0; i < texts.Length; i++ )
                    {
                        var bt = new UIButton( strip );
                        bt.Width = tw;
                        bt.Caption = texts[i];
                        bt.CaptionStyle = ButtonStyle( line );
                        bt.Position = new Vector2( tx + i * (tw + gap), ty );
                        bt.Selected = i == selected;
                        // index and key are copied inside the loop so each click handler keeps its
                        // own tab number rather than the loop's final value.
                        int index = i;
                        string key = line.Target;
                        // A click only records the choice and marks the state dirty; the tab
                        // buttons are not reselected here.
                        bt.OnButtonClick += delegate( UIElement btn ) { TabSel[key] = index; ps.Dirty = true; };
                        panel.Add( bt );
                        ps.Made.Add( bt );
                    }
                }
                else if( verb == "button" )
                {
                    Box rb = RefBox( ps, line, whole );
                    // Buttons default to 34 by 34 pixels.
                    float w = Extent( line.A("w", null), rb.W, 34 ), h = Extent( line.A("h", null), rb.H, 34 );
                    Vector2 at = new Vector2( Coord( line.A("x", null), rb.X, rb.W, w ), Coord( line.A("y", null), rb.Y, rb.H, h ) );
                    System.Reflection.MemberInfo click = null;
                    UIButton under = null;
                    string target = line.A("click", null);
                    // Clicks starting "pellenor:" name a special action, not a panel member.
                    string special = target != null && target.StartsWith( "pellenor:", System.StringComparison.OrdinalIgnoreCase ) ? target.Substring( "pellenor:".Length ) : null;
                    string[] cycle = line.A("cycle", null) != null ? line.A("cycle", null).Split( '|' ) : null;
                    // Every cycle member that exists is hidden and wrapped, so the new button
                    // stands in for all of them. A missing name is noted and skipped.
                    if( cycle != null ) foreach( string id in cycle )
                    {
                        System.Reflection.MemberInfo member = Member( panel, id );
                        if( member == null ) { ps.Notes.Add( "line " + line.No + ": this panel has no button called " + id ); continue; }
                        UIButton found = Value( panel, member ) as UIButton;
                        if( found != null ) wrap.Add( found );
                        ps.Places.Add( new PellenorUI.Placed { L = line, Member = member, Ref = whole, Hidden = true } ); // have no look of theirs left showing
                    }
                    if( target != null && special == null )
                    {
                        click = Member( panel, target );
                        // An unknown click target drops the whole line, so no button is made for
                        // it.
                        if( click == null ) { ps.Notes.Add( "line " + line.No + ": this panel has no button called " + target ); continue; }
                        under = Value( panel, click ) as UIButton;
                        if( under != null ) wrap.Add( under );
                        ps.Places.Add( new PellenorUI.Placed { L = line, Member = click, Ref = whole, Hidden = true } ); // have no look of theirs left showing
                    }
                    Texture2D pic = null;
                    float[] cut = null; int cutWhere = 0, cutHow = 0;
                    // The icon defaults to the click target's name, except for special actions,
                    // which have no member to borrow from.
                    string icon = line.A( "icon", special == null ? target : null );
                    if( icon != null && icon.StartsWith( "file:", System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        // A "file:" icon yields cut data instead of a texture; a failed load is
                        // noted and the button is made without it.
                        if( !IconFile( icon.Substring( 5 ), out cut, out cutWhere, out cutHow ) ) ps.Notes.Add( "line " + line.No + ": no picture file " + icon.Substring( 5 ) );
                    }
                    else if( icon != null && line.A("text", null) == null )
                    {
                        // The picture is borrowed from the named member's texture only when there
                        // is no text. Otherwise pic stays null.
                        System.Reflection.MemberInfo source = Member( panel, icon );
                        UIButton img = source != null ? Value( panel, source ) as UIButton : null;
                        if( img != null ) pic = img.Texture;
                    }
                    // An X icon with no swatch, tone or text is drawn as a close button: flat,
                    // with stronger select and hover alphas and the X colour as tone. Setting
                    // x.red=0 turns this off.
                    bool shut = IsX( icon ) && line.A("swatch", null) == null && line.A("tone", null) == null && line.A("text", null) == null && line.F("x.red", 1) > 0;
                    var pb = new UIButton( ButtonTexture( (int)w, (int)h, line.F("r", 8), pic, line.F("icon.scale", 1), line.A("id", line.Target ?? target ?? "b"), cut, cutWhere, cutHow,
                        line.F("icon.size", 18), line.F("flat", 0) > 0 | shut, line.F("sel.a", shut ? 0.7f : 0.38f), line.F("over.a", shut ? 0.55f : 0.18f),
                        line.A("swatch", null), !shut && string.Equals( line.A("tone", null), "accent", System.StringComparison.OrdinalIgnoreCase ),
                        cut != null && line.A("text", null) != null ? line.F("icon.x", 9) : -1, line.F("tone.edge", 0.35f), line.F("tone.edge.a", 0.9f), line.A("tone.col", shut ? XColour : null), line.F("icon.dy", 0), line.F("icon.sel", 0) > 0 ) );
                    // Shifts the caption past an icon cut from a file. With icon.x 9, icon.size 18
                    // and h 34, the shift is (9 + 18) / 2 - 2 = 11.5, truncated to 11, unless
                    // text.dx is given.
                    if( cut != null && line.A("text", null) != null ) pb.PellenorCaptionShift = (int)line.F( "text.dx", (line.F("icon.x", 9) + System.Math.Min( line.F("icon.size", 18), h - 6 )) / 2 - 2 );
                    // Special buttons show their action's current state when built and call
                    // DoSpecial on each click.
                    if( special != null ) { string act = special; pb.Selected = SpecialOn( act ); pb.OnButtonClick += delegate( UIElement btn ) { DoSpecial( act ); }; }
                    if( cycle != null ) { string[] names = cycle; UIContainer owner = panel; pb.OnButtonClick += delegate( UIElement btn )
                    {
                        var all = new System.Collections.Generic.List<UIButton>();
                        // Members are looked up again on each click, not captured at build time,
                        // so the cycle follows the panel's current buttons.
                        foreach( string id in names ) { System.Reflection.MemberInfo member = Member(owner, id); UIButton found = member != null ? Value(owner, member) as UIButton : null; if( found != null ) all.Add( found ); }
                        if( all.Count == 0 ) return;
                        // Moves to the button after the selected one, wrapping round; with three
                        // buttons and the third selected it goes to the first. With none selected
                        // FindIndex gives -1, so the first is chosen.
                        int current = all.FindIndex(delegate(UIButton x){ return x.Selected; }), to = (current + 1) % all.Count;
                        UIButton chosen = all[to];
                        // A disabled next button stops the cycle there; it does not skip ahead.
                        if( !chosen.Disabled ) Press( chosen );
                    }; }
                    if( line.A("text", null) != null )
                    {
                        pb.Width = w;
                        pb.Caption = line.A("text", null);
                        pb.CaptionStyle = ButtonStyle( line );
                    }
                    pb.Position = at;
                    // tip wins over the button's own, and where none is put in the line the button keeps it.
                    if( line.A("tip", null) != null ) pb.Tooltip = line.A("tip", null);
                    else if( under != null && under.Tooltip != null ) pb.Tooltip = under.Tooltip;
                    // TipOff takes the tooltip as finally set above. When stays null both when no
                    // "when" is given and when the name is unknown, and an unknown name is not
                    // noted.
                    var proxy = new PellenorUI.Proxy {
                        Button = pb, Member = click, Target = under, TabHidden = !OnTab( line ),
                        Special = special, Ghost = line.F("ghost", 0) > 0, HideOff = line.F("hide.off", 0) > 0,
                        When = line.A("when", null) != null ? Member( panel, line.A("when", null) ) : null,
                        TextOn = line.A("text.on", null), TextOff = line.A("text", null),
                        TipOn = line.A("tip.on", null), TipOff = pb.Tooltip
                    };
                    // Only member-backed buttons forward clicks through the proxy; special and
                    // cycle buttons use their own handlers.
                    if( click != null ) pb.OnButtonClick += delegate( UIElement btn ) { proxy.Press( btn ); };
                    // Only "menu:" specials record their rectangle, at the unfloated position and
                    // size.
                    if( special != null && special.StartsWith( "menu:", System.StringComparison.OrdinalIgnoreCase ) ) ps.MenuRects.Add( new PellenorUI.Box( at.X, at.Y, w, h ) );
                    if( !Float(ps, cached, line, pb, w, h) ) panel.Add( pb );
                    ps.Made.Add( pb );
                    ps.Proxies.Add( proxy );
                }
            }

            // Shifts only the panel's own children: anything made here, wrapped for placement, or
            // the overlay is skipped. Each position is the remembered snapshot plus the offset, so
            // it is measured from that snapshot rather than the element's current position.
            if( ps.CanvasScreen && ps.BaseOffset != Vector2.Zero )
            {
                // Iterates a copied array of the children rather than the live list.
                foreach( UIElement el in panel.GetChildren().ToArray() )
                {
                    if( wrap.Contains( el ) || ps.Made.Contains( el ) ) continue;
                    if( cached != null && el == (UIElement)cached.DynamicOverlay ) continue;
                    Snap o = Remember( ps, el );
                    el.Position = o.Pos + ps.BaseOffset;
                }
            }
        }

        #endregion
    }
}
