/*
 * Sets up the shared static state of PellenorUI and, the first time the type is used, hands a
 * built-in layout text to Load. The static fields start with fixed values in the order they are
 * written: empty collections, the default colour table, counters at -1, and a stopwatch and a UTC
 * time, both taken at type initialization. The static constructor then calls Load with one long
 * literal, inside a try whose catch drops any exception. The text groups its lines under bracketed
 * section names, with set, hide, frame, put, button and label lines under each one, and it uses
 * the Colours keys by name. Apart from these initial values, nothing here reads or writes the
 * fields.
 */
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Common.DataService.Model;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// Section name to that section's lines. Keys compare with OrdinalIgnoreCase, so [UCP],
        /// [ucp] and [Ucp] in a layout text all name the same section. The built-in text below
        /// writes every name in lower case (ucp, buypanel1024, eod_trade). Ordinal comparison does
        /// not depend on the player's culture, so names such as "eod_dj" match the same way on
        /// every machine, Turkish dotted and dotless i included. PellenorUI is partial: C# runs field
        /// initializers in textual order within one file, but the order between files of a partial
        /// type is unspecified. An initializer in another file of PellenorUI must therefore not read
        /// this field or any other field here.
        /// </summary>
        public static Dictionary<string, List<Line>> Sections = new Dictionary<string, List<Line>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts empty. A List keeps insertion order and can hold the same PanelState twice,
        /// unlike the HashSet fields in this class, so code that adds to it has to check for
        /// duplicates itself. Nothing in this file reads or writes it after initialization.
        /// </summary>
        public static List<PanelState> Panels = new List<PanelState>();
        /// <summary>
        /// Maps a name to an int and compares keys with OrdinalIgnoreCase, like Sections, so two
        /// names that differ only in letter case share one entry and one value. It starts empty, so
        /// reading a name that was never stored with the indexer throws KeyNotFoundException. Use
        /// TryGetValue, which leaves the default 0 in its out parameter, when a missing name should
        /// count as the first tab. Assigning through the indexer replaces an existing value, while
        /// Add throws on a key that is already present.
        /// </summary>
        public static Dictionary<string, int> TabSel = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Default theme: colour name to six hex digits, RRGGBB, with no leading # and no alpha.
        /// Opacity comes separately from the a= values in the layout (a=0.92, a=0.55). The tint
        /// clicks in the text use the same six-digit form (pellenor:tint:2FB5A5). Keys are
        /// case-insensitive, and a dotted key such as "button.over" is one flat key, not a child of
        /// "button". The layout names these entries in fill=, edge=, color= and tone= (inset, body,
        /// edge, dim, text, accent). Raw hex given in swatch= and tone.col= does not go through
        /// this table. For example, the delete buttons write tone.col=E5484D, the same value as
        /// "close" here, and the "Server's colour" swatch writes 4F8CFF, the same value as
        /// "accent". Changing the entry here leaves those literal values as they are, so each pair
        /// has to be edited together to stay alike. The dictionary and its entries are mutable:
        /// anything that overwrites a value changes it for every later reader of this field.
        /// </summary>
        public static Dictionary<string, string> Colours = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "inset", "0A0D12" },
            { "body", "161B24" },
            { "raised", "2E3849" },
            { "title", "1E2531" },
            { "edge", "2C3443" },
            { "text", "E7EAF0" },
            { "dim", "8C95A6" },
            { "accent", "4F8CFF" },
            { "close", "E5484D" },
            { "button", "2A3342" },
            { "button.over", "364154" },
            { "button.edge", "3A4558" },
            { "white","FFFFFF" },
            { "black","000000" }
        };
        /// <summary>
        /// Keyed by a uint with the default equality, so every numeric id is its own key and there
        /// is no case folding as in the string dictionaries above. The values are Avatar objects
        /// from the data-service model namespace imported at the top. Assigning through the indexer
        /// replaces any earlier Avatar for that id, while Add throws if the id is already present.
        /// It starts empty.
        /// </summary>
        public static Dictionary<uint, Avatar> StaffKnown = new Dictionary<uint, Avatar>();
        /// <summary>
        /// A set of uint ids that holds each id at most once. HashSet.Add returns false when the id
        /// is already there, which gives a one-call test for whether an id is being seen for the
        /// first time. Nothing in this file links its entries to StaffKnown or StaffAskTick, so an
        /// id can be in one of these collections and missing from the others. Code that removes an
        /// id from one of them has to update the others itself if they must stay in step.
        /// </summary>
        public static HashSet<uint> StaffAsked = new HashSet<uint>();
        /// <summary>
        /// Maps the same kind of uint id to an int, and starts empty. It is a separate dictionary
        /// from StaffKnown and StaffAsked, so removing an id from those leaves any entry here in
        /// place. A lookup of an id that was never stored must use TryGetValue to avoid
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<uint, int> StaffAskTick = new Dictionary<uint, int>();

        /// <summary>
        /// Open menu names, compared ignoring case like Sections. The built-in text opens "look"
        /// with click=pellenor:menu:look and tags its parts menu=look. Because a set holds a name once,
        /// adding an open menu again leaves one entry, and one Remove closes it.
        /// </summary>
        public static HashSet<string> MenuOpen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Uses the default string comparer, which is ordinal and case-sensitive, unlike Sections,
        /// Colours, TabSel and MenuOpen. A name written as icon=file:stairs-down in the layout
        /// therefore matches only exactly that spelling, and "Stairs-Down" would be a different
        /// key. Each value is a float array, a reference type, so storing one array under two names
        /// makes both names share it, and changing its elements changes what both return. It starts
        /// empty.
        /// </summary>
        public static Dictionary<string, float[]> IconMasks = new Dictionary<string, float[]>();
        /// <summary>
        /// Uses the same case-sensitive keys as IconMasks, so code that writes a size here must use
        /// the same spelling as the matching mask entry. Point is the XNA integer pair (X, Y), so a
        /// size read from this dictionary is a copy and changing it does not change the stored
        /// entry. It starts empty.
        /// </summary>
        public static Dictionary<string, Point> IconSizes = new Dictionary<string, Point>();
        /// <summary>
        /// A case-sensitive set of names, matching the key rules of IconMasks and IconSizes, that
        /// holds each name once. Add returns false for a name already present, so one call both
        /// records a name and tells whether it was new. Nothing here removes names, so a name stays
        /// in the set until other code removes it or clears the set.
        /// </summary>
        public static HashSet<string> IconAsked = new HashSet<string>();
        /// <summary>
        /// A fixed position at -30000 on both axes. Because the field is static readonly, it can be
        /// set only while the type initializes. Because Vector2 is a struct, its X and Y cannot be
        /// assigned through this field either, and a line such as Away.X = 0 does not compile. Code
        /// that needs a changed copy must first copy the value into a local variable.
        /// </summary>
        public static readonly Vector2 Away = new Vector2(-30000, -30000);
        /// <summary>
        /// Looked up once, when the type initializes, by the exact case-sensitive name
        /// "OnButtonClick" among the instance fields of UIButton that are not public. GetField
        /// returns null when no field matches, and with these flags it does not find private fields
        /// declared on the base types of UIButton, so any use must check for null first. The field
        /// belongs to each instance, so every GetValue or SetValue call needs a UIButton object as
        /// its target, and passing null as the target throws.
        /// </summary>
        public static FieldInfo ClickField = typeof(UIButton).GetField("OnButtonClick", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Maps a string to a string and uses the default ordinal, case-sensitive comparer, unlike
        /// the layout-facing dictionaries above. A key written in different case is therefore a
        /// different entry. It starts empty. Assigning through the indexer replaces an earlier
        /// value without complaint, while Add throws on a key that already exists.
        /// </summary>
        public static Dictionary<string, string> Pressed = new Dictionary<string, string>();

        /// <summary>
        /// Taken when the type is first initialized, not when the program starts. The explicit
        /// static constructor below removes beforefieldinit, so that moment is the first touch of
        /// any static member of PellenorUI. UtcNow does not jump when local time shifts for daylight
        /// saving, so differences from this value stay consistent.
        /// </summary>
        public static DateTime AwayInput = DateTime.UtcNow;
        /// <summary>
        /// Starts at -1, below 0, so any test for a value of 0 or more is false until something
        /// assigns this field. Nothing in this file changes it after initialization.
        /// </summary>
        public static int AwayState = -1;
        /// <summary>
        /// Starts at -1 like AwayState and ShotIn, so a test for 0 or more stays false until the
        /// field is assigned. Nothing in this file writes it.
        /// </summary>
        public static int ReportIn = -1;
        /// <summary>
        /// Starts at -1, the same starting value as ReportIn. A check such as ShotIn &gt;= 0 can
        /// therefore tell a value that was assigned from one that never was. Nothing in this file
        /// writes it.
        /// </summary>
        public static int ShotIn = -1;
        /// <summary>
        /// Started during type initialization, at the same moment AwayInput takes its UTC reading,
        /// and it keeps running from then on. Stopwatch reads a monotonic counter, so Elapsed does
        /// not jump when the wall clock is changed. ElapsedTicks is counted in units of
        /// Stopwatch.Frequency per second, not in the 100-nanosecond ticks of TimeSpan, so
        /// differences in ElapsedTicks must be divided by Frequency. Elapsed and
        /// ElapsedMilliseconds already give real time.
        /// </summary>
        public static Stopwatch PerfWatch = Stopwatch.StartNew();
        /// <summary>
        /// A long, the same type as the ElapsedTicks and ElapsedMilliseconds values of PerfWatch.
        /// It starts at -1, while every Stopwatch reading is 0 or more, so the starting value
        /// cannot be mistaken for a recorded reading. Nothing in this file writes it.
        /// </summary>
        public static long PerfLastDraw = -1;
        /// <summary>
        /// Eight ints, all 0 at the start, with valid indexes 0 to 7. Any index of 8 or more, or
        /// below 0, throws IndexOutOfRangeException. The field is not readonly, so other code can
        /// replace the whole array, and anything holding the old array keeps seeing the old values.
        /// </summary>
        public static int[] PerfLast = new int[8];
        /// <summary>
        /// Starts as a single dash rather than null, so string operations on it work before any
        /// other value is stored. Nothing in this file changes it.
        /// </summary>
        public static string PellenorAckState = "-";
        /// <summary>
        /// A float that starts at 0f. Nothing in this file reads or changes it.
        /// </summary>
        public static float SweepLast = 0f;
        /// <summary>
        /// Starts at 1f rather than 0f, unlike SweepLast. Code that divides by this field or
        /// multiplies by it sees no effect at first, because 1 leaves a number as it is. Nothing in
        /// this file writes it.
        /// </summary>
        public static float SweepStrengthWas = 1f;
        /// <summary>
        /// Starts at -1, the same as SweepWait, so a check for 0 or more stays false until the
        /// field is assigned. Nothing here changes it.
        /// </summary>
        public static int SweepStep = -1;
        /// <summary>
        /// Starts at -1, matching SweepStep, so a check for 0 or more on either field is false
        /// until it is assigned. Nothing in this file writes it.
        /// </summary>
        public static int SweepWait = -1;
        /// <summary>
        /// Starts as a non-null string, so Length and concatenation on it work before the first
        /// assignment. Nothing in this file writes it.
        /// </summary>
        public static string ReportNote = "";

        /// <summary>
        /// Runs once per AppDomain, after every field initializer in this file and before the first
        /// use of any static member. The runtime makes that thread-safe. A type may have only one
        /// static constructor, so no other file of this partial class can declare one. If an
        /// exception escaped from here, PellenorUI would be unusable for the rest of the run: every
        /// later access would throw TypeInitializationException.
        /// </summary>
        static PellenorUI()
        {
            // Any exception that Load throws stops at the catch below and is discarded, so type
            // initialization still finishes and the rest of PellenorUI stays usable. Any state
            // that Load had already changed before the throw is left as it was at that moment, and
            // nothing here calls Load again. Because the catch names Exception, it covers every
            // exception type that can reach it from this call.
            try
            {
                // The built-in layout is one string of lines separated by \n, and its first
                // character is U+FEFF rather than '#'. Lines starting with # are comments, [name]
                // opens a section, and each other line starts with a word such as set, hide,
                // frame, put, button or label, then a name and key=value pairs, quoted where the
                // text holds spaces. Places nest through in=. In [ucp] the 30-wide buttons from
                // x=4 in steps of 32 end at 604, leaving 4 at the right end of the 608-wide bar.
                // In [personpage], x.alt=-336 puts the right edge of the 330-wide box at -6. The
                // last line has no \n.
                Load("\uFEFF# Pellenor interface layout. The game re-reads this file every 10 seconds, and at once on F9.\n" +
                    "# Words: set, frame, put, hide, button, label, tabs. See the project doc \"pellenor-live-layout\".\n" +
                    "# A section is named after the game's own panel. on=0 leaves that panel exactly as the game made it.\n" +
                    "# Buttons: icon=file:NAME uses Content/UI/pellenor/NAME.png. flat=1 = no plate; chosen and pointed-at are the player's tint,\n" +
                    "# sel.a / over.a say how see-through. cycle=A|B|C steps through old buttons. click=pellenor:theme:light|dark, pellenor:tint:RRGGBB,\n" +
                    "# pellenor:menu:NAME. Parts with menu=NAME show only while that menu is open.\n" +
                    "\n" +
                    "[ucp]\n" +
                    "# bottom bar as three pills. First version, made without seeing the game.\n" +
                    "# the mode panels (live, buy, build ...) hang centred, right above the bottom bar.\n" +
                    "# overlay.x / overlay.y place them on any screen size (pellenor-113); overlay.dx / dy is the same for 1920x1009 on older versions\n" +
                    "set on=1 canvas=screen base.x=0 base.y=0 overlay.dx=359 overlay.dy=723 overlay.x=c0 overlay.w=1201 overlay.y=b286\n" +
                    "hide Background\n" +
                    "hide BackgroundMatchmaker\n" +
                    "hide HouseViewSelectButton\n" +
                    "hide CloseZoomButton\n" +
                    "hide MediumZoomButton\n" +
                    "hide FarZoomButton\n" +
                    "hide NeighborhoodButton\n" +
                    "hide SelWallsPanel\n" +
                    "hide BudgetButton\n" +
                    "hide RoofButton\n" +
                    "hide WallsUpButton\n" +
                    "hide WallsCutawayButton\n" +
                    "hide WallsDownButton\n" +
                    "\n" +
                    "# middle: modes, walls, floors, turn, zoom\n" +
                    "frame bar x=c0 y=b10 w=608 h=38 r=10 a=0.92\n" +
                    "button live  in=bar x=4   y=c0 w=30 h=30 r=7 flat=1 icon=file:user     ghost=1 click=LiveModeButton\n" +
                    "button buy   in=bar x=36  y=c0 w=30 h=30 r=7 flat=1 icon=file:armchair ghost=1 click=BuyModeButton\n" +
                    "button build in=bar x=68  y=c0 w=30 h=30 r=7 flat=1 icon=file:hammer   ghost=1 click=BuildModeButton\n" +
                    "# eyedropper: the next click on the property finds that thing, wall or floor in the catalogue\n" +
                    "button pick  in=bar x=100 y=c0 w=30 h=30 r=7 flat=1 icon=file:color-picker tip=\"Eyedropper - E\" ghost=1 click=pellenor:pick\n" +
                    "button house in=bar x=132 y=c0 w=30 h=30 r=7 flat=1 icon=file:home     ghost=1 click=HouseModeButton\n" +
                    "button opts  in=bar x=164 y=c0 w=30 h=30 r=7 flat=1 icon=file:dots     click=OptionsModeButton\n" +
                    "label sep1 in=bar x=196 y=c0 w=7 h=16 text=\"|\" font=8 color=dim align=cm\n" +
                    "# walls: all four always there, the one in use is lit\n" +
                    "button wdown in=bar x=206 y=c0 w=30 h=30 r=7 flat=1 icon=file:walls-down tip=\"Walls down\" ghost=1 click=pellenor:walls:0\n" +
                    "button wcut  in=bar x=238 y=c0 w=30 h=30 r=7 flat=1 icon=file:walls-cut  tip=\"Cutaway\"    ghost=1 click=pellenor:walls:1\n" +
                    "button wup   in=bar x=270 y=c0 w=30 h=30 r=7 flat=1 icon=file:walls-up   tip=\"Walls up\"   ghost=1 click=pellenor:walls:2\n" +
                    "button wroof in=bar x=302 y=c0 w=30 h=30 r=7 flat=1 icon=file:roof       tip=\"Roof\"       ghost=1 click=pellenor:walls:3\n" +
                    "label sep2 in=bar x=334 y=c0 w=7 h=16 text=\"|\" font=8 color=dim align=cm\n" +
                    "# floors: down, the floor you are on, up\n" +
                    "button down  in=bar x=344 y=c0 w=30 h=30 r=7 flat=1 icon=file:stairs-down sel.a=0 tip=\"One floor down\" ghost=1 click=FirstFloorButton\n" +
                    "put FloorNumLabel in=bar x=375 y=11 w=18 h=16 font=11 align=cm color=text shadow=0 ghost=lot\n" +
                    "button up    in=bar x=394 y=c0 w=30 h=30 r=7 flat=1 icon=file:stairs-up   sel.a=0 tip=\"One floor up\" ghost=1 click=SecondFloorButton\n" +
                    "label sep3 in=bar x=426 y=c0 w=7 h=16 text=\"|\" font=8 color=dim align=cm\n" +
                    "button rotl  in=bar x=436 y=c0 w=30 h=30 r=7 flat=1 icon=file:rotate           click=RotateCounterClockwiseButton\n" +
                    "button rotr  in=bar x=468 y=c0 w=30 h=30 r=7 flat=1 icon=file:rotate-clockwise click=RotateClockwiseButton\n" +
                    "label sep4 in=bar x=500 y=c0 w=7 h=16 text=\"|\" font=8 color=dim align=cm\n" +
                    "button zout  in=bar x=510 y=c0 w=30 h=30 r=7 flat=1 icon=file:zoom-out click=ZoomOutButton\n" +
                    "button zin   in=bar x=542 y=c0 w=30 h=30 r=7 flat=1 icon=file:zoom-in  click=ZoomInButton\n" +
                    "button map   in=bar x=574 y=c0 w=30 h=30 r=7 flat=1 icon=file:map      click=WorldButton\n" +
                    "\n" +
                    "# top: two small pills in a row: clock, property name | how many are here (the old name strip is gone).\n" +
                    "# The middle one is as wide as its text (pad= empty space at each end); clock and money hang on its sides.\n" +
                    "set gametitle=hide\n" +
                    "frame tname x=c0 y=6 h=28 r=10 a=0.92 fit=lotname,tsep,lothere pad=18 gap=9\n" +
                    "label lotname in=tname y=6 h=16 text=\"{lot}\"  font=11\n" +
                    "label tsep    in=tname y=6 h=16 text=\"|\"      font=8  color=dim if=here\n" +
                    "label lothere in=tname y=6 h=16 text=\"{here}\" font=10 color=dim\n" +
                    "# the whole name pill is a button: a click opens the page of the property you are on (nothing on the map with no property)\n" +
                    "button tnamebtn in=tname x=0 y=0 w=f0 h=28 r=10 flat=1 tip=\"Property page\" click=pellenor:lotpage\n" +
                    "frame tclock before=tname by=6 x=0 y=6 w=76 h=28 r=10 a=0.92\n" +
                    "put TimeText in=tclock x=0 y=6 w=76 h=16 font=10 align=cm color=dim shadow=0\n" +
                    "\n" +
                    "# money: its own pill left of the bottom bar, in sight while buying and building\n" +
                    "frame tmoney before=bar by=6 x=0 y=b10 w=104 h=38 r=10 a=0.92\n" +
                    "put MoneyText in=tmoney x=0 y=11 w=104 h=16 font=11 align=cm color=text shadow=0\n" +
                    "\n" +
                    "# undo and redo: their own small pill left of the money. Lit only in buy and build mode while there is a step to take\n" +
                    "# back (or do again). Not in the middle bar: that one is as wide as a 1024 screen allows.\n" +
                    "frame tundo before=tmoney by=6 x=0 y=b10 w=68 h=38 r=10 a=0.92\n" +
                    "button undo in=tundo x=4  y=c0 w=30 h=30 r=7 flat=1 icon=file:arrow-back-up    tip=\"Undo - Ctrl+Z\" ghost=1 click=pellenor:undo\n" +
                    "button redo in=tundo x=34 y=c0 w=30 h=30 r=7 flat=1 icon=file:arrow-forward-up tip=\"Redo - Ctrl+Y\" ghost=1 click=pellenor:redo\n" +
                    "\n" +
                    "# right of the bottom bar: mail, bookmarks, friends, hide wall and ceiling things (pellenor-657, H), help, interface settings\n" +
                    "frame side after=bar by=6 x=0 y=b10 w=202 h=38 r=10 a=0.92\n" +
                    "button people in=side x=3 y=c0 w=28 h=30 r=7 flat=1 icon=file:users tip=\"People here\" ghost=1 click=pellenor:people\n" +
                    "button phone in=side x=31   y=c0 w=28 h=30 r=7 flat=1 icon=file:mail      click=PhoneButton\n" +
                    "button marks in=side x=59  y=c0 w=28 h=30 r=7 flat=1 icon=file:bookmark  click=BookmarkButton\n" +
                    "button web   in=side x=87 y=c0 w=28 h=30 r=7 flat=1 icon=file:affiliate click=FriendshipWebButton\n" +
                    "button hide  in=side x=115 y=c0 w=28 h=30 r=7 flat=1 icon=file:eye-off tip=\"Hide things: choose what (H switches on/off)\" ghost=1 click=pellenor:hide\n" +
                    "button help  in=side x=143 y=c0 w=28 h=30 r=7 flat=1 icon=file:help      click=HelpButton\n" +
                    "button look  in=side x=171 y=c0 w=28 h=30 r=7 flat=1 icon=file:palette tip=\"Your colour\" click=pellenor:menu:look\n" +
                    "\n" +
                    "# interface settings: the player's own tint (chosen and pointed-at parts). Opens above the pill.\n" +
                    "frame lookmenu menu=look after=bar by=6 x=0 y=b54 w=222 h=40 r=10 a=0.97\n" +
                    "label lt2 menu=look in=lookmenu x=12 y=12 w=60 h=16 text=\"Colour\" font=9 color=dim\n" +
                    "button t0 menu=look in=lookmenu x=78  y=13 w=14 h=14 r=7 swatch=4F8CFF tip=\"Server's colour\" click=pellenor:tint\n" +
                    "button t1 menu=look in=lookmenu x=95  y=13 w=14 h=14 r=7 swatch=2FB5A5 click=pellenor:tint:2FB5A5\n" +
                    "button t2 menu=look in=lookmenu x=112 y=13 w=14 h=14 r=7 swatch=4CAF6A click=pellenor:tint:4CAF6A\n" +
                    "button t3 menu=look in=lookmenu x=129 y=13 w=14 h=14 r=7 swatch=E0A23A click=pellenor:tint:E0A23A\n" +
                    "button t4 menu=look in=lookmenu x=146 y=13 w=14 h=14 r=7 swatch=E5673D click=pellenor:tint:E5673D\n" +
                    "button t5 menu=look in=lookmenu x=163 y=13 w=14 h=14 r=7 swatch=E5484D click=pellenor:tint:E5484D\n" +
                    "button t6 menu=look in=lookmenu x=180 y=13 w=14 h=14 r=7 swatch=D45B9E click=pellenor:tint:D45B9E\n" +
                    "button t7 menu=look in=lookmenu x=197 y=13 w=14 h=14 r=7 swatch=8E6BE0 click=pellenor:tint:8E6BE0\n" +
                    "\n" +
                    "[buypanel1024]\n" +
                    "# buy mode: one flat box above the bottom bar. Left: what kind of thing (or which room). Middle: the catalogue,\n" +
                    "# drawn 1.3 times its own size. Right: search.\n" +
                    "set on=1 canvas=1010x160 at.x=c0 at.y=b54\n" +
                    "hide Background\n" +
                    "hide InventoryButtonBackgroundImage\n" +
                    "hide CatBg\n" +
                    "hide InventoryCatBg\n" +
                    "hide NonRMInventoryCatBg\n" +
                    "hide InventoryCatalogVisitorIcon\n" +
                    "frame box x=0 y=0 w=1010 h=160 r=10 a=0.92\n" +
                    "# by kind\n" +
                    "button k1 in=box x=12  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:sofa      click=SeatingButton\n" +
                    "button k2 in=box x=52  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:desk      click=SurfacesButton\n" +
                    "button k3 in=box x=92  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:photo     click=DecorativeButton\n" +
                    "button k4 in=box x=132 y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:device-tv click=ElectronicsButton\n" +
                    "button k5 in=box x=12  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:fridge    click=AppliancesButton\n" +
                    "button k6 in=box x=52  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:book      click=SkillButton\n" +
                    "button k7 in=box x=92  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:lamp      click=LightingButton\n" +
                    "button k8 in=box x=132 y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:box       click=MiscButton\n" +
                    "# by room (the game shows these instead of the ones above when sorting by room)\n" +
                    "button r1 in=box x=12  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:sofa            click=LivingRoomButton\n" +
                    "button r2 in=box x=52  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:tools-kitchen-2 click=DiningRoomButton\n" +
                    "button r3 in=box x=92  y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:bed             click=BedroomButton\n" +
                    "button r4 in=box x=132 y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:books           click=StudyRoomButton\n" +
                    "button r5 in=box x=12  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:chef-hat        click=KitchenButton\n" +
                    "button r6 in=box x=52  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:bath            click=BathRoomButton\n" +
                    "button r7 in=box x=92  y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:trees           click=OutsideButton\n" +
                    "button r8 in=box x=132 y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:box             click=MiscRoomButton\n" +
                    "button pets in=box x=172 y=34 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:paw      click=PetsButton\n" +
                    "button inv  in=box x=172 y=80 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:backpack click=InventoryButton\n" +
                    "label bsep in=box x=212 y=c0 w=8 h=90 text=\"|\" font=14 color=dim align=cm\n" +
                    "# the catalogue and its page arrows (three sets: shop, own inventory, visitor's inventory)\n" +
                    "# (the twelve tiles are 691 wide; there are 10.6 free on each side between the arrows at 252 and 964)\n" +
                    "put Catalog x=261.3 y=17.4222 scale=1.28889\n" +
                    "button pp1 in=box x=224 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-left  click=ProductCatalogPreviousPageButton\n" +
                    "button pn1 in=box x=964 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-right click=ProductCatalogNextPageButton\n" +
                    "button pp2 in=box x=224 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-left  click=InventoryCatalogRoommatePreviousPageButton\n" +
                    "button pn2 in=box x=964 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-right click=InventoryCatalogRoommateNextPageButton\n" +
                    "button pp3 in=box x=224 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-left  click=InventoryCatalogVisitorPreviousPageButton\n" +
                    "button pn3 in=box x=964 y=c0 w=28 h=84 r=8 flat=1 icon.size=24 icon=file:chevron-right click=InventoryCatalogVisitorNextPageButton\n" +
                    "# the page slider (new look since pellenor-130), under the catalogue; arrows and the mouse wheel turn pages too\n" +
                    "put ProductCatalogSlider x=489 y=141\n" +
                    "put InventoryCatalogRoommateSlider x=489 y=141\n" +
                    "put InventoryCatalogVisitorSlider x=489 y=141\n" +
                    "put ObjLimitLabel x=12 y=136 w=196 h=14 font=8 color=dim align=cm shadow=0\n" +
                    "button srch in=box x=972 y=4 w=28 h=28 r=7 flat=1 icon.size=20 icon=file:search tip=\"Search\" click=SearchButton\n" +
                    "\n" +
                    "[querypanel1024]\n" +
                    "# the object info panel (catalogue item, or an object on the lot): one flat box above the buy / live panel.\n" +
                    "# The game's own arrangement of the texts is kept; box, tabs and buttons are ours.\n" +
                    "set on=1 at.x=c11 at.y=b178\n" +
                    "hide QuerybackPanel\n" +
                    "hide QuerybackCatalog\n" +
                    "hide QuerybackTrade\n" +
                    "hide DescriptionBackgroundImage\n" +
                    "hide MotivesBackgroundImage\n" +
                    "hide GeneralTabImage\n" +
                    "hide SpecificTabImage\n" +
                    "hide BuyerPriceBack\n" +
                    "hide OwnerPriceBack\n" +
                    "hide UpgradeBack\n" +
                    "hide DescriptionScrollUpButton\n" +
                    "hide DescriptionScrollDownButton\n" +
                    "hide MotivesScrollUpButton\n" +
                    "hide MotivesScrollDownButton\n" +
                    "frame qbox x=0 y=0 w=1010 h=114 r=10 a=0.94\n" +
                    "frame qdesc in=qbox x=119 y=7 w=639 h=100 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "frame qmot  in=qbox x=764 y=7 w=159 h=100 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button qup   in=qbox x=930 y=10 w=73 h=26 r=7 flat=1 font=9 text=\"Upgrade\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=UpgradeButton\n" +
                    "button qtab1 in=qbox x=930 y=44 w=73 h=26 r=7 flat=1 font=9 text=\"Item\"    tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SpecificTabButton\n" +
                    "button qtab2 in=qbox x=930 y=76 w=73 h=26 r=7 flat=1 font=9 text=\"About\"   tone=accent tone.edge=0.15 tone.edge.a=0.7 click=GeneralTabButton\n" +
                    "# the object's picture, in the middle of the space left of the text\n" +
                    "frame qthumb in=qbox x=9 y=7 w=102 h=100 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put Thumbnail in=qthumb x=c0 y=c0\n" +
                    "# \"Item\" tab: what can be done with it, as plain buttons (the game shows only the ones that apply)\n" +
                    "hide AsyncSaleButtonBG\n" +
                    "hide AsyncCancelSaleButtonBG\n" +
                    "# old seats behind the wear bar and the old buttons\n" +
                    "hide WearBack\n" +
                    "hide SellBackButtonBG\n" +
                    "hide InventoryButtonBG\n" +
                    "# left box, bottom row: sell it back to the game, and what that pays right now\n" +
                    "button qsell   in=qbox x=329 y=76 w=110 h=26 r=7 font=9 text=\"Sell back\" icon=file:receipt-refund icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SellBackButton\n" +
                    "put SellBackWorth x=449 y=76 w=160 h=26 font=9 color=dim align=lm shadow=0\n" +
                    "# right box: keep it or sell it to other players (the game shows only the ones that apply)\n" +
                    "button qinv    in=qbox x=784 y=24 w=120 h=26 r=7 font=9 text=\"To inventory\" icon=file:backpack icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=InventoryButton\n" +
                    "button qsale   in=qbox x=784 y=64 w=120 h=26 r=7 font=9 text=\"Put on sale\"  icon=file:tag icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AsyncSaleButton\n" +
                    "button qedit   in=qbox x=784 y=64 w=90 h=26 r=7 font=9 text=\"Set price\"    icon=file:pencil icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AsyncEditPriceButton\n" +
                    "button qbuy    in=qbox x=784 y=64 w=120 h=26 r=7 font=9 text=\"Buy\"          icon=file:shopping-cart icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AsyncBuyButton\n" +
                    "button qcancel in=qbox x=878 y=64 w=26 h=26 r=7 tip=\"End sale\" icon=file:tag-off icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AsyncCancelSaleButton\n" +
                    "# the sale price in words, top right of the left box (room for long prices) (the bare yellow number is gone)\n" +
                    "hide ForSalePrice\n" +
                    "put SalePriceText x=548 y=34 w=204 h=18 font=10 color=text align=cm shadow=0\n" +
                    "# the scroll bar of the values list sits inside its own box, not between box and tabs\n" +
                    "put MotivesSlider x=911 y=24\n" +
                    "put MotivesText x=772 y=16\n" +
                    "put DescriptionSlider x=745 y=24\n" +
                    "put DescriptionText x=128 y=16 w=608 h=90\n" +
                    "# the upgrade list hangs above the right end of the popup, by the Upgrade button\n" +
                    "put UpgradeList x=430 y=18\n" +
                    "\n" +
                    "[cityselector]\n" +
                    "# the \"which city\" window after Create a sim: one flat box; the list of cities on top, the chosen city's picture and\n" +
                    "# description under it, Cancel and Continue at the bottom right\n" +
                    "set on=1 caption=hide\n" +
                    "hide Background\n" +
                    "hide CityListBoxBackground\n" +
                    "hide CityDescriptionBackground\n" +
                    "hide ThumbBack\n" +
                    "hide NameSortButton\n" +
                    "hide OnlineSortButton\n" +
                    "hide StatusSortButton\n" +
                    "hide CityListScrollUpButton\n" +
                    "hide CityScrollDownButton\n" +
                    "hide CityDescriptionScrollUpButton\n" +
                    "hide CityDescriptionDownButton\n" +
                    "frame cbox x=0 y=0 w=525 h=480 r=14 a=0.98\n" +
                    "label ctitle in=cbox x=0 y=14 w=525 h=24 text=\"Choose your city\" font=14 color=text align=cm\n" +
                    "# the list\n" +
                    "frame clist in=cbox x=20 y=50 w=485 h=212 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "label ch1 in=cbox x=88  y=56 w=200 h=16 text=\"City\"   font=9 color=dim align=lm\n" +
                    "label ch2 in=cbox x=319 y=56 w=72  h=16 text=\"Online\" font=9 color=dim align=lm\n" +
                    "label ch3 in=cbox x=391 y=56 w=81  h=16 text=\"Status\" font=9 color=dim align=lm\n" +
                    "put CityListBox x=40 y=78\n" +
                    "put CityListSlider x=489 y=58 h=196 look=new\n" +
                    "# the chosen city\n" +
                    "frame cpic in=cbox x=20 y=274 w=200 h=150 r=12 look=tile block=0\n" +
                    "put CityThumb in=cpic x=c0 y=c0\n" +
                    "frame cdesc in=cbox x=230 y=274 w=275 h=150 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "put DescriptionText x=240 y=281 w=238 h=136 look=new wheel=1\n" +
                    "put CityDescriptionSlider x=489 y=282 h=134 look=new\n" +
                    "button ccancel in=cbox x=279 y=437 w=106 h=30 r=8 font=10 text=\"Cancel\"   tone=accent tone.edge=0.15 tone.edge.a=0.7 click=CancelButton\n" +
                    "button cok     in=cbox x=395 y=437 w=110 h=30 r=8 font=10 text=\"Continue\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=OkButton\n" +
                    "\n" +
                    "[personselectionedit1024]\n" +
                    "# Create a Sim: a flat dark page. Left card: the sim, its name, gender and skin, description, Cancel / Create.\n" +
                    "# Right: the head picker on top, the outfit picker under it (their sizes are in pellenor-panel.txt: cas.head.*, cas.body.*).\n" +
                    "set on=1 canvas=screen\n" +
                    "hide Background\n" +
                    "hide DialogBack\n" +
                    "hide TitleLabel\n" +
                    "hide DescriptionScrollUpButton\n" +
                    "hide DescriptionScrollDownButton\n" +
                    "frame back x=0 y=0 w=f h=f r=0 fill=inset edge=none a=1 block=0\n" +
                    "frame cas x=c0 y=c0 w=1040 h=640 r=0 fill=none edge=none a=0 block=0\n" +
                    "label castitle in=cas x=0 y=0 w=1040 h=40 text=\"Create a sim\" font=18 color=text align=cm\n" +
                    "button casexit in=cas x=1008 y=4 w=32 h=32 r=8 flat=1 icon=file:x icon.size=18 tip=\"Exit\" click=m_ExitButton\n" +
                    "# ---- left: the sim\n" +
                    "frame lc in=cas x=0 y=62 w=320 h=576 r=14 a=0.96\n" +
                    "frame lct in=lc x=20 y=20 w=280 h=232 r=12 look=tile block=0\n" +
                    "frame lcs in=lc x=4 y=4 w=312 h=250 r=0 fill=none edge=none a=0 block=0\n" +
                    "put SimBox in=lct x=c0 y=c0 scale=1.08 room=lcs\n" +
                    "label lnl in=lc x=22 y=257 w=120 h=14 text=\"Name\" font=8 color=dim align=lm\n" +
                    "frame lname in=lc x=20 y=280 w=280 h=34 r=8 fill=inset edge=accent a=0.75 block=0\n" +
                    "put NameTextEdit in=lc x=30 y=287 w=260 h=20 look=new font=11\n" +
                    "button gf in=lc x=20 y=326 w=40 h=40 r=20 icon=file:gender-female icon.size=22 tip=\"Female\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=FemaleButton\n" +
                    "button gm in=lc x=68 y=326 w=40 h=40 r=20 icon=file:gender-male   icon.size=22 tip=\"Male\"   tone=accent tone.edge=0.15 tone.edge.a=0.7 click=MaleButton\n" +
                    "button s1 in=lc x=190 y=329 w=34 h=34 r=17 swatch=F1C9A5 icon.scale=0 tip=\"Light skin\"  click=SkinLightButton\n" +
                    "button s2 in=lc x=228 y=329 w=34 h=34 r=17 swatch=C68E5C icon.scale=0 tip=\"Medium skin\" click=SkinMediumButton\n" +
                    "button s3 in=lc x=266 y=329 w=34 h=34 r=17 swatch=6B4226 icon.scale=0 tip=\"Dark skin\"   click=SkinDarkButton\n" +
                    "label ldl in=lc x=22 y=376 w=160 h=14 text=\"About your sim\" font=8 color=dim align=lm\n" +
                    "frame ldesc in=lc x=20 y=399 w=280 h=117 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "put DescriptionTextEdit in=lc x=30 y=407 w=244 h=101 look=new wheel=1\n" +
                    "put DescriptionSlider in=lc x=284 y=407 h=101 look=new\n" +
                    "button cascancel in=lc x=20  y=528 w=110 h=34 r=8 font=10 text=\"Cancel\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=CancelButton\n" +
                    "button casok     in=lc x=138 y=528 w=162 h=34 r=8 font=10 text=\"Create sim\" icon=file:check icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AcceptButton\n" +
                    "# ---- right: head and outfit\n" +
                    "frame hc in=cas x=350 y=62 w=690 h=266 r=14 a=0.96\n" +
                    "label hcl in=hc x=20 y=10 w=200 h=18 text=\"Head\" font=10 color=dim align=lm\n" +
                    "put HeadBrowser in=hc x=33 y=34\n" +
                    "frame bc in=cas x=350 y=342 w=690 h=296 r=14 a=0.96\n" +
                    "label bcl in=bc x=20 y=10 w=200 h=18 text=\"Outfit\" font=10 color=dim align=lm\n" +
                    "put BodyBrowser in=bc x=22 y=34\n" +
                    "\n" +
                    "[personselection1024]\n" +
                    "# the sim selection screen: a flat dark page with three cards, one per sim slot. Parts of slot 1 are S1..., slot 2 S2..., slot 3 S3...\n" +
                    "# Click the city to play in the city view, click the home to go straight to the lot. The two round buttons switch\n" +
                    "# between \"where to play\" and \"about this sim\". Boxes with with=Part are shown only while that part of the screen is.\n" +
                    "set on=1 canvas=screen\n" +
                    "hide Background\n" +
                    "hide DialogBack\n" +
                    "hide CreditsButton\n" +
                    "hide FamilyButton\n" +
                    "hide TitleLabel\n" +
                    "frame back x=0 y=0 w=f h=f r=0 fill=inset edge=none a=1 block=0\n" +
                    "frame sel x=c0 y=c0 w=1020 h=610 r=0 fill=none edge=none a=0 block=0\n" +
                    "label seltitle in=sel x=0 y=0 w=1020 h=40 text=\"Choose your sim\" font=18 color=text align=cm\n" +
                    "button exit in=sel x=988 y=4 w=32 h=32 r=8 flat=1 icon=file:x icon.size=18 tip=\"Exit\" click=m_ExitButton\n" +
                    "button credits in=sel x=948 y=4 w=32 h=32 r=8 flat=1 icon=file:info-circle icon.size=18 tip=\"Credits\" click=CreditsButton\n" +
                    "# ---- slot 1\n" +
                    "hide S1Avatar\n" +
                    "hide S1TabBack\n" +
                    "hide S1TabEnterBack\n" +
                    "hide S1TabDescBack\n" +
                    "hide S1EnterBack\n" +
                    "hide S1DescBack\n" +
                    "hide S1DescUp\n" +
                    "hide S1DescDown\n" +
                    "frame c1 in=sel x=0 y=62 w=320 h=542 r=14 a=0.96\n" +
                    "frame c1t in=c1 x=20 y=20 w=280 h=232 r=12 look=tile block=0\n" +
                    "frame c1s in=c1 x=4 y=4 w=312 h=254 r=0 fill=none edge=none a=0 block=0\n" +
                    "put S1Sim in=c1t x=c0 y=c0 scale=1.08 room=c1s\n" +
                    "put S1Name in=c1 x=0 y=262 w=320 h=24 font=15 shrink=1 color=text align=cm shadow=0\n" +
                    "# where to play: the city and the home, each in its own box (click one to play there)\n" +
                    "frame c1r1 in=c1 x=20 y=296 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S1City\n" +
                    "frame c1r2 in=c1 x=20 y=382 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S1House\n" +
                    "put S1CityThumb  in=c1 x=30 y=306\n" +
                    "put S1CityName   in=c1 x=122 y=306 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "put S1HouseThumb in=c1 x=30 y=392\n" +
                    "put S1HouseName  in=c1 x=122 y=392 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "button c1p in=c1 x=20 y=296 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter the city\" click=S1City\n" +
                    "button c1h in=c1 x=20 y=382 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter your home\" click=S1House\n" +
                    "# about this sim: its description in a box, and the button to delete it\n" +
                    "frame c1r3 in=c1 x=20 y=296 w=280 h=164 r=10 fill=inset edge=edge a=0.7 block=0 with=S1DescText\n" +
                    "put S1DescText   in=c1 x=30 y=304 w=246 h=148 look=new wheel=1\n" +
                    "put S1DescSlider in=c1 x=284 y=304 h=148 look=new\n" +
                    "button c1d in=c1 x=266 y=488 w=34 h=34 r=17 icon=file:user-x icon.size=20 tone=accent tone.col=E5484D sel.a=0.72 tone.edge=0.3 tone.edge.a=0.9 tip=\"Delete this sim\" click=S1Delete\n" +
                    "button c1a in=c1 x=102 y=476 w=46 h=46 r=23 icon=file:player-play icon.size=26 hide.off=1 tip=\"Where to play\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S1EnterTab\n" +
                    "button c1b in=c1 x=172 y=476 w=46 h=46 r=23 icon=file:info-circle icon.size=26 hide.off=1 tip=\"About this sim\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S1DescTab\n" +
                    "button c1n in=c1 x=75 y=481 w=170 h=36 r=8 font=10 text=\"Create a sim\" icon=file:user icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S1New\n" +
                    "# ---- slot 2\n" +
                    "hide S2Avatar\n" +
                    "hide S2TabBack\n" +
                    "hide S2TabEnterBack\n" +
                    "hide S2TabDescBack\n" +
                    "hide S2EnterBack\n" +
                    "hide S2DescBack\n" +
                    "hide S2DescUp\n" +
                    "hide S2DescDown\n" +
                    "frame c2 in=sel x=350 y=62 w=320 h=542 r=14 a=0.96\n" +
                    "frame c2t in=c2 x=20 y=20 w=280 h=232 r=12 look=tile block=0\n" +
                    "frame c2s in=c2 x=4 y=4 w=312 h=254 r=0 fill=none edge=none a=0 block=0\n" +
                    "put S2Sim in=c2t x=c0 y=c0 scale=1.08 room=c2s\n" +
                    "put S2Name in=c2 x=0 y=262 w=320 h=24 font=15 shrink=1 color=text align=cm shadow=0\n" +
                    "# where to play: the city and the home, each in its own box (click one to play there)\n" +
                    "frame c2r1 in=c2 x=20 y=296 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S2City\n" +
                    "frame c2r2 in=c2 x=20 y=382 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S2House\n" +
                    "put S2CityThumb  in=c2 x=30 y=306\n" +
                    "put S2CityName   in=c2 x=122 y=306 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "put S2HouseThumb in=c2 x=30 y=392\n" +
                    "put S2HouseName  in=c2 x=122 y=392 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "button c2p in=c2 x=20 y=296 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter the city\" click=S2City\n" +
                    "button c2h in=c2 x=20 y=382 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter your home\" click=S2House\n" +
                    "# about this sim: its description in a box, and the button to delete it\n" +
                    "frame c2r3 in=c2 x=20 y=296 w=280 h=164 r=10 fill=inset edge=edge a=0.7 block=0 with=S2DescText\n" +
                    "put S2DescText   in=c2 x=30 y=304 w=246 h=148 look=new wheel=1\n" +
                    "put S2DescSlider in=c2 x=284 y=304 h=148 look=new\n" +
                    "button c2d in=c2 x=266 y=488 w=34 h=34 r=17 icon=file:user-x icon.size=20 tone=accent tone.col=E5484D sel.a=0.72 tone.edge=0.3 tone.edge.a=0.9 tip=\"Delete this sim\" click=S2Delete\n" +
                    "button c2a in=c2 x=102 y=476 w=46 h=46 r=23 icon=file:player-play icon.size=26 hide.off=1 tip=\"Where to play\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S2EnterTab\n" +
                    "button c2b in=c2 x=172 y=476 w=46 h=46 r=23 icon=file:info-circle icon.size=26 hide.off=1 tip=\"About this sim\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S2DescTab\n" +
                    "button c2n in=c2 x=75 y=481 w=170 h=36 r=8 font=10 text=\"Create a sim\" icon=file:user icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S2New\n" +
                    "# ---- slot 3\n" +
                    "hide S3Avatar\n" +
                    "hide S3TabBack\n" +
                    "hide S3TabEnterBack\n" +
                    "hide S3TabDescBack\n" +
                    "hide S3EnterBack\n" +
                    "hide S3DescBack\n" +
                    "hide S3DescUp\n" +
                    "hide S3DescDown\n" +
                    "frame c3 in=sel x=700 y=62 w=320 h=542 r=14 a=0.96\n" +
                    "frame c3t in=c3 x=20 y=20 w=280 h=232 r=12 look=tile block=0\n" +
                    "frame c3s in=c3 x=4 y=4 w=312 h=254 r=0 fill=none edge=none a=0 block=0\n" +
                    "put S3Sim in=c3t x=c0 y=c0 scale=1.08 room=c3s\n" +
                    "put S3Name in=c3 x=0 y=262 w=320 h=24 font=15 shrink=1 color=text align=cm shadow=0\n" +
                    "# where to play: the city and the home, each in its own box (click one to play there)\n" +
                    "frame c3r1 in=c3 x=20 y=296 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S3City\n" +
                    "frame c3r2 in=c3 x=20 y=382 w=280 h=78 r=10 fill=inset edge=edge a=0.7 block=0 with=S3House\n" +
                    "put S3CityThumb  in=c3 x=30 y=306\n" +
                    "put S3CityName   in=c3 x=122 y=306 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "put S3HouseThumb in=c3 x=30 y=392\n" +
                    "put S3HouseName  in=c3 x=122 y=392 w=170 h=58 font=11 color=text align=lm shadow=0\n" +
                    "button c3p in=c3 x=20 y=296 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter the city\" click=S3City\n" +
                    "button c3h in=c3 x=20 y=382 w=280 h=78 r=10 flat=1 sel.a=0 over.a=0.16 tip=\"Enter your home\" click=S3House\n" +
                    "# about this sim: its description in a box, and the button to delete it\n" +
                    "frame c3r3 in=c3 x=20 y=296 w=280 h=164 r=10 fill=inset edge=edge a=0.7 block=0 with=S3DescText\n" +
                    "put S3DescText   in=c3 x=30 y=304 w=246 h=148 look=new wheel=1\n" +
                    "put S3DescSlider in=c3 x=284 y=304 h=148 look=new\n" +
                    "button c3d in=c3 x=266 y=488 w=34 h=34 r=17 icon=file:user-x icon.size=20 tone=accent tone.col=E5484D sel.a=0.72 tone.edge=0.3 tone.edge.a=0.9 tip=\"Delete this sim\" click=S3Delete\n" +
                    "button c3a in=c3 x=102 y=476 w=46 h=46 r=23 icon=file:player-play icon.size=26 hide.off=1 tip=\"Where to play\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S3EnterTab\n" +
                    "button c3b in=c3 x=172 y=476 w=46 h=46 r=23 icon=file:info-circle icon.size=26 hide.off=1 tip=\"About this sim\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S3DescTab\n" +
                    "button c3n in=c3 x=75 y=481 w=170 h=36 r=8 font=10 text=\"Create a sim\" icon=file:user icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=S3New\n" +
                    "\n" +
                    "[gizmo]\n" +
                    "# the panel at the bottom right of the map: your sim on a card (click the sim for your own page), and next to it the\n" +
                    "# lots by category, the search and the top 100 lists. Places are measured from the panel's own corner, which sits 430\n" +
                    "# from the right and 230 from the bottom of the screen (so the sim card starts left of zero). With the big box closed\n" +
                    "# the game moves the whole panel right by gizmo.closed.dx, so the card sits at the edge.\n" +
                    "# Parts: Filter<Name> the twelve category buttons, Search... the search view, Top... the top 100 view.\n" +
                    "# The top 100 category buttons are made by the game: gizmo.cat.x / y / size / gap / cols / icon in pellenor-panel.txt.\n" +
                    "set on=1\n" +
                    "hide BackgroundImageGizmo\n" +
                    "hide BackgroundImageGizmoPanel\n" +
                    "hide BackgroundImagePanel\n" +
                    "hide PeopleTab\n" +
                    "hide HousesTab\n" +
                    "hide NHoodTab\n" +
                    "hide PeopleTabBackground\n" +
                    "hide HousesTabBackground\n" +
                    "hide NHoodTabBackground\n" +
                    "hide FilterBack\n" +
                    "hide SearchBack\n" +
                    "hide SearchUp\n" +
                    "hide SearchDown\n" +
                    "hide TopBack\n" +
                    "hide TopUp\n" +
                    "hide TopDown\n" +
                    "hide TopCatUp\n" +
                    "hide TopCatDown\n" +
                    "hide TopCats\n" +
                    "# ---- one box at the screen's edge: a rail of buttons on its left (categories, search, top 100, and your own sim\n" +
                    "# page at the bottom), the tabs and the chosen view right of it. The sim card of the old game is gone.\n" +
                    "hide PIP\n" +
                    "hide SimName\n" +
                    "hide ExpandButton\n" +
                    "hide ContractButton\n" +
                    "frame gwrap x=52 y=0 w=368 h=220 r=12 a=0.96\n" +
                    "frame gbox x=90 y=0 w=330 h=220 r=0 fill=none edge=none a=0 block=0\n" +
                    "button gv1 in=gwrap x=9 y=8   w=30 h=30 r=8 icon=file:layout-grid icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=FiltersButton\n" +
                    "button gv2 in=gwrap x=9 y=44  w=30 h=30 r=8 icon=file:search icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SearchButton\n" +
                    "button gv3 in=gwrap x=9 y=80  w=30 h=30 r=8 icon=file:trophy icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=Top100ListsButton\n" +
                    "button gme in=gwrap x=9 y=182 w=30 h=30 r=8 icon=file:user icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 tip=\"Your sim's page\" click=MySim\n" +
                    "button gt1 in=gbox x=9   y=8 w=92  h=26 r=7 font=9 text=\"People\"        tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PeopleTabButton\n" +
                    "button gt2 in=gbox x=105 y=8 w=100 h=26 r=7 font=9 text=\"Properties\"    tone=accent tone.edge=0.15 tone.edge.a=0.7 click=HousesTabButton\n" +
                    "button gt3 in=gbox x=209 y=8 w=112 h=26 r=7 font=9 text=\"Neighborhoods\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=NHoodTabButton\n" +
                    "# ---- lots by category: click one to see those lots on the map, click it again to clear\n" +
                    "button gf1  in=gbox x=9   y=44  w=72 h=50 r=9 icon=file:home icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Home lots on the map\" click=FilterResidence when=FiltersProperty\n" +
                    "button gf2  in=gbox x=89  y=44  w=72 h=50 r=9 icon=file:seedling icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Farm lots on the map\" click=FilterOffbeat when=FiltersProperty\n" +
                    "button gf3  in=gbox x=169 y=44  w=72 h=50 r=9 icon=file:tools-kitchen-2 icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Restaurant lots on the map\" click=FilterGames when=FiltersProperty\n" +
                    "button gf4  in=gbox x=249 y=44  w=72 h=50 r=9 icon=file:hammer icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Workshop lots on the map\" click=FilterMoney when=FiltersProperty\n" +
                    "button gf5  in=gbox x=9   y=102 w=72 h=50 r=9 icon=file:palette icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Studio lots on the map\" click=FilterRomance when=FiltersProperty\n" +
                    "button gf6  in=gbox x=89  y=102 w=72 h=50 r=9 icon=file:masks-theater icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Entertainment lots on the map\" click=FilterEntertainment when=FiltersProperty\n" +
                    "button gf7  in=gbox x=169 y=102 w=72 h=50 r=9 icon=file:school icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Academy lots on the map\" click=FilterSkills when=FiltersProperty\n" +
                    "button gf8  in=gbox x=249 y=102 w=72 h=50 r=9 icon=file:bath icon.size=22 icon.dy=-7 tip=\"Show the 10 busiest open Spa lots on the map\" click=FilterServices when=FiltersProperty\n" +
                    "button gf9  in=gbox x=89  y=160 w=72 h=50 r=9 icon=file:town-hall icon.size=22 icon.dy=-7 tip=\"Show community lots on the map\" click=FilterCommunity when=FiltersProperty\n" +
                    "button gf10 in=gbox x=169 y=160 w=72 h=50 r=9 icon=file:walk icon.size=22 icon.dy=-7 tip=\"Show the last 10 lots you visited\" click=FilterBeen when=FiltersProperty\n" +
                    "label gl1  in=gbox x=9   y=76  w=72 h=14 text=\"Home\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl2  in=gbox x=89  y=76  w=72 h=14 text=\"Farm\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl3  in=gbox x=169 y=76  w=72 h=14 text=\"Restaurant\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl4  in=gbox x=249 y=76  w=72 h=14 text=\"Workshop\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl5  in=gbox x=9   y=134 w=72 h=14 text=\"Studio\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl6  in=gbox x=89  y=134 w=72 h=14 text=\"Entertainment\" font=7 color=text align=cm with=FiltersProperty\n" +
                    "label gl7  in=gbox x=169 y=134 w=72 h=14 text=\"Academy\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl8  in=gbox x=249 y=134 w=72 h=14 text=\"Spa\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl9  in=gbox x=89  y=192 w=72 h=14 text=\"Community\" font=8 color=text align=cm with=FiltersProperty\n" +
                    "label gl10 in=gbox x=169 y=192 w=72 h=14 text=\"Visited\"   font=8 color=text align=cm with=FiltersProperty\n" +
                    "put HoodHint in=gbox x=20 y=90 w=290 h=60 font=10 color=dim align=cm shadow=0\n" +
                    "# ---- search\n" +
                    "frame gsf in=gbox x=9 y=44 w=176 h=28 r=8 fill=inset edge=accent a=0.8 block=0 with=Search\n" +
                    "put SearchField in=gbox x=17 y=50 w=160 h=17 look=new font=9\n" +
                    "button gs1 in=gbox x=191 y=44 w=72 h=28 r=7 font=9 text=\"Search\" icon=file:search icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SearchGo when=Search\n" +
                    "button gs2 in=gbox x=267 y=44 w=54 h=28 r=7 font=9 text=\"Exact\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SearchExact when=Search\n" +
                    "frame gsl in=gbox x=9 y=78 w=312 h=134 r=10 fill=inset edge=edge a=0.7 block=0 with=Search\n" +
                    "put SearchList in=gbox x=15 y=81 w=286 h=128\n" +
                    "put SearchBar in=gbox x=307 y=84 h=122 look=new\n" +
                    "put SearchEmpty in=gbox x=15 y=81 w=286 h=128 font=9 color=dim align=cm shadow=0\n" +
                    "# ---- top 100\n" +
                    "put TopTitle in=gbox x=83 y=44 w=236 h=18 font=10 color=text align=lm shadow=0\n" +
                    "frame gtl in=gbox x=81 y=66 w=240 h=148 r=10 fill=inset edge=edge a=0.7 block=0 with=Top100\n" +
                    "put TopList in=gbox x=87 y=68 w=214 h=144\n" +
                    "put TopBar in=gbox x=307 y=72 h=136 look=new\n" +
                    "\n" +
                    "[personpage]\n" +
                    "# a sim's page (your own from the map panel's \"My sim\" button, anyone's by clicking them). A small card with the sim,\n" +
                    "# and next to it the big box with four tabs while the page is open. Both boxes can be dragged. Places are measured\n" +
                    "# from the page's own corner. In the right half of the screen the page is mirrored (alt=RightSide): the big box\n" +
                    "# opens to the left of the card and the open/close button changes sides. Lbl... are the old page's texts that had no name; StatusText says who this is to you.\n" +
                    "# Bars: page.rel.w (width of the relationship bars), colours page.col.lock / like / dislike / online in pellenor-panel.txt.\n" +
                    "set on=1\n" +
                    "hide BackgroundContractedImage\n" +
                    "hide BackgroundExpandedImage\n" +
                    "hide BackgroundNameImage\n" +
                    "hide SelfRimImage\n" +
                    "hide FriendRimImage\n" +
                    "hide EnemyRimImage\n" +
                    "hide NeutralRimImage\n" +
                    "hide OfflineSelfBackgroundImage\n" +
                    "hide OfflineFriendBackgroundImage\n" +
                    "hide OfflineEnemyBackgroundImage\n" +
                    "hide OfflineNeutralBackgroundImage\n" +
                    "hide DescriptionTabBackgroundImage\n" +
                    "hide DescriptionTabImage\n" +
                    "hide DescriptionBackgroundReadImage\n" +
                    "hide DescriptionBackgroundWriteImage\n" +
                    "hide AccomplishmentsTabBackgroundImage\n" +
                    "hide AccomplishmentsTabImage\n" +
                    "hide AccomplishmentsBackgroundImage\n" +
                    "hide SkillsSubTabBackgroundImage\n" +
                    "hide SkillsSubTabImage\n" +
                    "hide SkillsBackgroundImage\n" +
                    "hide JobsSubTabBackgroundImage\n" +
                    "hide JobsSubTabImage\n" +
                    "hide JobsBackgroundImage\n" +
                    "hide JobsHelpButtonBackgroundImage\n" +
                    "hide RelationshipsTabBackgroundImage\n" +
                    "hide RelationshipsTabImage\n" +
                    "hide RelationshipsBackgroundImage\n" +
                    "hide OutgoingSubTabBackgroundImage\n" +
                    "hide OutgoingSubTabImage\n" +
                    "hide IncomingSubTabBackgroundImage\n" +
                    "hide IncomingSubTabImage\n" +
                    "hide OptionsTabBackgroundImage\n" +
                    "hide OptionsTabImage\n" +
                    "hide OptionsBackgroundImage\n" +
                    "hide DescriptionScrollUpButton\n" +
                    "hide DescriptionScrollDownButton\n" +
                    "hide JobsScrollUpButton\n" +
                    "hide JobsScrollDownButton\n" +
                    "# ---- the card with the sim: always there\n" +
                    "frame pc x=0 y=0 w=190 h=276 r=12 a=0.96 drag=1\n" +
                    "button pexp in=pc x=164 y=36 w=20 h=20 r=6 flat=1 icon=file:chevrons-right icon.size=14 click=ExpandButton alt=RightSide x.alt=6 icon.alt=file:chevrons-left\n" +
                    "button pcon in=pc x=164 y=36 w=20 h=20 r=6 flat=1 icon=file:chevrons-left icon.size=14 click=ContractButton alt=RightSide x.alt=6 icon.alt=file:chevrons-right\n" +
                    "# the X is always at the top right of the sim card, open or closed; the open/close button sits under it, or at the\n" +
                    "# same height on the left edge when the page is in the right half of the screen\n" +
                    "button pcx in=pc x=164 y=8 w=20 h=20 r=6 icon=file:x icon.size=14 click=ContractedCloseButton\n" +
                    "button pcx2 in=pc x=164 y=8 w=20 h=20 r=6 icon=file:x icon.size=14 click=ExpandedCloseButton\n" +
                    "put NameText in=pc x=28 y=3 w=134 h=30 font=11 shrink=1 wrap.font=9 color=text align=cm shadow=0\n" +
                    "frame pct in=pc x=38 y=36 w=114 h=176 r=12 look=tile block=0\n" +
                    "# the sim may step out of its tile (wings, hats) but never out of this box; it goes under the name and the buttons\n" +
                    "frame psr in=pc x=2 y=2 w=186 h=210 r=0 fill=none edge=none a=0 block=0\n" +
                    "put SimBox in=pct x=c0 y=c0 room=psr\n" +
                    "hide ProfileBadge\n" +
                    "put StatusText in=pc x=8 y=212 w=174 h=20 align=cm\n" +
                    "button pa1 in=pc x=8   y=238 w=30 h=30 r=15 icon=file:affiliate icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=FriendshipWebButton\n" +
                    "button pa2 in=pc x=44  y=238 w=30 h=30 r=15 icon=file:mail icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=MessageButton\n" +
                    "# the bookmark button: grey with an empty bookmark = not bookmarked; your colour with a filled bookmark = bookmarked\n" +
                    "button pa3 in=pc x=80  y=238 w=30 h=30 r=15 icon=file:bookmark icon.size=18 tip=\"Bookmark this sim\" click=BookmarkButton alt=Bookmarked icon.alt=file:bookmark-filled tone.alt=accent tone.edge.alt=0.15 tone.edge.a.alt=0.7 tip.alt=\"Bookmarked (click to remove)\"\n" +
                    "# finds where a sim is. Greyed out on your own page (privacy is the lock at the side of the card, not this button)\n" +
                    "button pa4 in=pc x=116 y=238 w=30 h=30 r=15 icon=file:map-pin icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 tip=\"Find where this sim is\" click=FindSimButton\n" +
                    "button pa5 in=pc x=152 y=238 w=30 h=30 r=15 icon=file:home icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=FindHouseButton\n" +
                    "# your own page only: two switches at the side of the card, on the other side from the open/close button.\n" +
                    "# Privacy (lock): nobody can find where you are. Incognito (spy, staff only): nobody sees you are staff.\n" +
                    "# Grey = off, your colour = on. Each is there twice: once for the left side, once for the right (mirrored page).\n" +
                    "button pv1 in=pc x=6 y=36 w=20 h=20 r=6 icon=file:lock-open icon.size=14 tip=\"Privacy is off: people can find where you are (click to turn on)\" click=PrivacyButton when=LeftSide alt=PrivacyOn icon.alt=file:lock tone.alt=accent tone.edge.alt=0.15 tone.edge.a.alt=0.7 tip.alt=\"Privacy is on: nobody can find where you are (click to turn off)\"\n" +
                    "button pv2 in=pc x=164 y=36 w=20 h=20 r=6 icon=file:lock-open icon.size=14 tip=\"Privacy is off: people can find where you are (click to turn on)\" click=PrivacyButton when=RightSide alt=PrivacyOn icon.alt=file:lock tone.alt=accent tone.edge.alt=0.15 tone.edge.a.alt=0.7 tip.alt=\"Privacy is on: nobody can find where you are (click to turn off)\"\n" +
                    "button pi1 in=pc x=6 y=62 w=20 h=20 r=6 icon=file:spy-off icon.size=14 tip=\"Incognito is off: everybody sees you are staff (click to turn on)\" click=IncognitoButton when=LeftSide alt=IncognitoOn icon.alt=file:spy tone.alt=accent tone.edge.alt=0.15 tone.edge.a.alt=0.7 tip.alt=\"Incognito is on: nobody sees you are staff (click to turn off)\"\n" +
                    "button pi2 in=pc x=164 y=62 w=20 h=20 r=6 icon=file:spy-off icon.size=14 tip=\"Incognito is off: everybody sees you are staff (click to turn on)\" click=IncognitoButton when=RightSide alt=IncognitoOn icon.alt=file:spy tone.alt=accent tone.edge.alt=0.15 tone.edge.a.alt=0.7 tip.alt=\"Incognito is on: nobody sees you are staff (click to turn off)\"\n" +
                    "# ---- the big box: only while the page is open\n" +
                    "frame pb x=196 y=0 w=330 h=276 r=12 a=0.96 drag=1 with=BackgroundExpandedImage alt=RightSide x.alt=-336\n" +
                    "button pt1 in=pb x=10  y=8 w=60 h=26 r=7 font=9 text=\"About\"     tone=accent tone.edge=0.15 tone.edge.a=0.7 click=DescriptionTabButton\n" +
                    "button pt2 in=pb x=74  y=8 w=60 h=26 r=7 font=9 text=\"Skills\"    tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AccomplishmentsTabButton\n" +
                    "button pt3 in=pb x=138 y=8 w=82 h=26 r=7 font=9 text=\"Relations\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=RelationshipsTabButton\n" +
                    "button pt4 in=pb x=224 y=8 w=66 h=26 r=7 font=9 text=\"Options\"   tone=accent tone.edge=0.15 tone.edge.a=0.7 click=OptionsTabButton\n" +
                    "# ---- about: the description (your own can be typed in: its box has the coloured edge) and the sim's age\n" +
                    "frame pd1 in=pb x=10 y=42 w=310 h=196 r=10 fill=inset edge=edge a=0.7 block=0 with=DescriptionBackgroundReadImage\n" +
                    "frame pd2 in=pb x=10 y=42 w=310 h=196 r=10 fill=inset edge=accent a=0.8 block=0 with=DescriptionBackgroundWriteImage\n" +
                    "put DescriptionText in=pb x=18 y=48 w=276 h=184 look=new wheel=1 font=9\n" +
                    "put DescriptionSlider in=pb x=304 y=50 h=180 look=new\n" +
                    "put AgeText in=pb x=10 y=244 w=310 h=22 font=9 color=dim align=cm shadow=0\n" +
                    "# ---- skills and jobs\n" +
                    "button ps1 in=pb x=10 y=42 w=70 h=22 r=7 font=9 text=\"Skills\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SkillsSubTabButton\n" +
                    "button ps2 in=pb x=84 y=42 w=70 h=22 r=7 font=9 text=\"Jobs\"   tone=accent tone.edge=0.15 tone.edge.a=0.7 click=JobsSubTabButton\n" +
                    "put LblSkill1 in=pb x=10 y=76  w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put LblSkill2 in=pb x=10 y=103 w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put LblSkill3 in=pb x=10 y=130 w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put LblSkill4 in=pb x=10 y=157 w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put LblSkill5 in=pb x=10 y=184 w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put LblSkill6 in=pb x=10 y=211 w=116 h=18 font=9 color=text align=rm shadow=0\n" +
                    "put MechanicalSkillBar in=pb x=138 y=76\n" +
                    "put CookingSkillBar    in=pb x=138 y=103\n" +
                    "put CharismaSkillBar   in=pb x=138 y=130\n" +
                    "put LogicSkillBar      in=pb x=138 y=157\n" +
                    "put BodySkillBar       in=pb x=138 y=184\n" +
                    "put CreativitySkillBar in=pb x=138 y=211\n" +
                    "put SkillNum1 in=pb x=266 y=76 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put SkillNum2 in=pb x=266 y=103 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put SkillNum3 in=pb x=266 y=130 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put SkillNum4 in=pb x=266 y=157 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put SkillNum5 in=pb x=266 y=184 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put SkillNum6 in=pb x=266 y=211 w=50 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put LockPointsLabel in=pb x=10 y=244 w=310 h=22 font=9 color=dim align=cm shadow=0\n" +
                    "frame pj in=pb x=10 y=70 w=310 h=166 r=10 fill=inset edge=edge a=0.7 block=0 with=JobsText\n" +
                    "put JobsText in=pb x=18 y=76 w=276 h=154 look=new wheel=1 font=9\n" +
                    "put JobsSlider in=pb x=304 y=78 h=150 look=new\n" +
                    "button pjh in=pb x=10 y=244 w=120 h=24 r=7 font=9 text=\"Job details\" icon=file:help icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=JobsHelpButton\n" +
                    "# ---- relationship: how you feel about them (outgoing) and they about you (incoming)\n" +
                    "button pr1 in=pb x=10  y=42 w=84 h=22 r=7 font=9 text=\"Outgoing\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=OutgoingSubTabButton\n" +
                    "button pr2 in=pb x=98  y=42 w=84 h=22 r=7 font=9 text=\"Incoming\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=IncomingSubTabButton\n" +
                    "put LblRelDaily in=pb x=20 y=86 w=240 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put STRBar in=pb x=20 y=106\n" +
                    "put DailyRelationship in=pb x=268 y=103 w=44 h=20 font=10 color=text align=lm shadow=0\n" +
                    "put LblRelLife in=pb x=20 y=142 w=240 h=18 font=9 color=dim align=lm shadow=0\n" +
                    "put LTRBar in=pb x=20 y=162\n" +
                    "put LifetimeRelationship in=pb x=268 y=159 w=44 h=20 font=10 color=text align=lm shadow=0\n" +
                    "# ---- options: tick boxes (the tick shows only while it is on), roommate button, moderator's button\n" +
                    "button po1 in=pb x=14 y=50  w=22 h=22 r=6 icon=file:check icon.size=16 icon.sel=1 click=AdmitCheckBox\n" +
                    "put LblAdmit in=pb x=44 y=50 w=276 h=22 font=9 color=text align=lm shadow=0\n" +
                    "button po2 in=pb x=14 y=82  w=22 h=22 r=6 icon=file:check icon.size=16 icon.sel=1 click=BanCheckBox\n" +
                    "put LblBan in=pb x=44 y=82 w=276 h=22 font=9 color=text align=lm shadow=0\n" +
                    "button po3 in=pb x=14 y=114 w=22 h=22 r=6 icon=file:check icon.size=16 icon.sel=1 click=IgnoreButton\n" +
                    "put LblIgnore in=pb x=44 y=114 w=276 h=22 font=9 color=text align=lm shadow=0\n" +
                    "button po4 in=pb x=14 y=154 w=190 h=28 r=7 font=9 text=\"Invite to be roommate\" icon=file:home icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=InviteButton\n" +
                    "button po5 in=pb x=14 y=154 w=190 h=28 r=7 font=9 text=\"Kick out roommate\" icon=file:user-minus icon.size=15 tone=accent tone.col=E5484D sel.a=0.6 tone.edge=0.3 tone.edge.a=0.9 click=KickOutButton when=OtherMark\n" +
                    "button po7 in=pb x=14 y=50 w=190 h=28 r=7 font=9 text=\"Move out\" icon=file:home icon.size=15 tone=accent tone.col=E5484D sel.a=0.6 tone.edge=0.3 tone.edge.a=0.9 tip=\"Move out of your property\" click=KickOutButton when=MeMark\n" +
                    "button po6 in=pb x=14 y=238 w=120 h=26 r=7 font=9 text=\"Moderate\" icon=file:settings icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=ModButton\n" +
                    "\n" +
                    "[housepage]\n" +
                    "# a lot's page (click a lot card or a search result on the map). Built like the sim page: a small card with the lot,\n" +
                    "# and next to it the big box while the page is open. Both can be dragged. In the right half of the screen it is\n" +
                    "# mirrored (alt=RightSide). LotName / HoodName / StatusText / LotThumb / CatButton are made by the game for this look.\n" +
                    "# Picture size: lotpage.thumb.w / .h, where the page first opens: lotpage.x / .y (pellenor-panel.txt).\n" +
                    "set on=1\n" +
                    "hide BackgroundContractedImage\n" +
                    "hide BackgroundExpandedImage\n" +
                    "hide BackgroundDescriptionImage\n" +
                    "hide BackgroundDescriptionEditImage\n" +
                    "hide BackgroundHouseLeaderThumbImage\n" +
                    "hide BackgroundHouseCategoryThumbImage\n" +
                    "hide BackgroundNumOccupantsImage\n" +
                    "hide LotThumbnail\n" +
                    "hide HouseCategoryButton\n" +
                    "hide OccupantsNumberLabel\n" +
                    "hide VisitorsLeftScrollButton\n" +
                    "hide VisitorsRightScrollButton\n" +
                    "hide HouseDescriptionScrollUpButton\n" +
                    "hide HouseDescriptionScrollDownButton\n" +
                    "# ---- the card with the lot: always there\n" +
                    "frame hc x=0 y=0 w=190 h=276 r=12 a=0.96 drag=1\n" +
                    "# the X is always at the top right; the open/close button sits under it, or on the left edge in the right half of the screen\n" +
                    "button hcx in=hc x=164 y=8 w=20 h=20 r=6 icon=file:x icon.size=14 click=ContractedCloseButton\n" +
                    "button hcx2 in=hc x=164 y=8 w=20 h=20 r=6 icon=file:x icon.size=14 click=ExpandedCloseButton\n" +
                    "button hexp in=hc x=164 y=36 w=20 h=20 r=6 flat=1 icon=file:chevrons-right icon.size=14 click=ExpandButton alt=RightSide x.alt=6 icon.alt=file:chevrons-left\n" +
                    "button hcon in=hc x=164 y=36 w=20 h=20 r=6 flat=1 icon=file:chevrons-left icon.size=14 click=ContractButton alt=RightSide x.alt=6 icon.alt=file:chevrons-right\n" +
                    "# the name (the owner clicks it to rename the lot)\n" +
                    "put LotName in=hc x=28 y=3 w=134 h=30 font=11 shrink=1 wrap.font=9 color=text align=cm shadow=0\n" +
                    "button hname in=hc x=28 y=3 w=134 h=30 r=8 flat=1 sel.a=0 over.a=0.14 hide.off=1 tip=\"Rename your property\" click=HouseNameButton\n" +
                    "# the picture: click it to go there\n" +
                    "frame hct in=hc x=27 y=36 w=136 h=118 r=12 look=tile block=0\n" +
                    "put LotThumb in=hct x=c0 y=c0\n" +
                    "button hjoin in=hc x=27 y=36 w=136 h=118 r=12 flat=1 sel.a=0 over.a=0.14 tip=\"Go to this property\" click=LotJoin\n" +
                    "put StatusText in=hc x=8 y=158 w=174 h=20 align=cm\n" +
                    "put HouseValueLabel in=hc x=8 y=178 w=174 h=18 font=10 color=text align=cm shadow=0\n" +
                    "put HoodName in=hc x=8 y=198 w=174 h=18 font=9 shrink=1 wrap=0 color=dim align=cm shadow=0\n" +
                    "button hhood in=hc x=8 y=198 w=174 h=18 r=6 flat=1 sel.a=0 over.a=0.14 tip=\"Open the neighborhood\" click=NeighborhoodNameButton\n" +
                    "# go there, the category (the owner clicks it to change), the owner\n" +
                    "button hgo in=hc x=35 y=238 w=30 h=30 r=15 icon=file:door-enter icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 tip=\"Go to this property\" click=HouseLinkButton\n" +
                    "put CatButton in=hc x=80 y=238\n" +
                    "put OwnerButton in=hc x=123 y=236\n" +
                    "# ---- the big box: only while the page is open\n" +
                    "frame hb x=196 y=0 w=330 h=276 r=12 a=0.96 drag=1 with=BackgroundExpandedImage alt=RightSide x.alt=-336\n" +
                    "label hrl in=hb x=12 y=10 w=200 h=18 text=\"Roommates\" font=9 color=dim align=lm with=BackgroundExpandedImage\n" +
                    "put RoommateList in=hb x=12 y=32\n" +
                    "put SkillGameplayLabel in=hb x=12 y=60 w=306 h=18 font=9 align=lm shadow=0\n" +
                    "# the description (the owner's own has the coloured edge: it can be typed in)\n" +
                    "frame hd1 in=hb x=10 y=86 w=310 h=180 r=10 fill=inset edge=edge a=0.7 block=0 with=BackgroundDescriptionImage\n" +
                    "frame hd2 in=hb x=10 y=86 w=310 h=180 r=10 fill=inset edge=accent a=0.8 block=0 with=BackgroundDescriptionEditImage\n" +
                    "put HouseDescriptionTextEdit in=hb x=18 y=92 w=276 h=168 look=new wheel=1 font=9\n" +
                    "put HouseDescriptionSlider in=hb x=304 y=94 h=164 look=new\n" +
                    "\n" +
                    "[fsoneighpage]\n" +
                    "# a neighborhood's page (map panel > Neighborhoods, or the neighborhood's name on a lot page). One box that can be\n" +
                    "# dragged, four tabs. NeighName / HallName / MayorName / TermText / HallThumb / HallJoin / StatAct / StatRes / StatLot\n" +
                    "# are made by the game for this look. The ten top places are tiles the game lays out itself: neigh.grid.x / .y,\n" +
                    "# neigh.tile.w / .h / .gap; the town hall picture's size: neigh.thumb.w / .h; where the page first opens:\n" +
                    "# neigh.x / .y (pellenor-panel.txt). Every text has shrink=1: a text too long for its place gets smaller letters.\n" +
                    "set on=1\n" +
                    "hide BackgroundImage\n" +
                    "hide InfoTabBackgroundImage\n" +
                    "hide InfoTabImage\n" +
                    "hide TopSTab2BackgroundImage\n" +
                    "hide TopSTab3BackgroundImage\n" +
                    "hide TopSTabImage\n" +
                    "hide TopSTabTab1BackgroundImage\n" +
                    "hide TopSTabTab2BackgroundImage\n" +
                    "hide TopSTabTab3BackgroundImage\n" +
                    "hide TopSTabTab4BackgroundImage\n" +
                    "hide TopSTabTab1SeatImage\n" +
                    "hide TopSTabTab2SeatImage\n" +
                    "hide TopSTabTab3SeatImage\n" +
                    "hide TopSTabTab4SeatImage\n" +
                    "hide MayorTabBackgroundImage\n" +
                    "hide MayorTabImage\n" +
                    "hide MayorTabRateImage\n" +
                    "hide LotThumbnail\n" +
                    "hide TownNameBanner\n" +
                    "hide MayorBanner\n" +
                    "hide TermBanner\n" +
                    "hide DescriptionScrollUpButton\n" +
                    "hide DescriptionScrollDownButton\n" +
                    "hide MayorActionOrdinances\n" +
                    "hide TopTab3Button\n" +
                    "hide TopTab4Button\n" +
                    "hide ActivityRatingLabel\n" +
                    "hide ResidentCountLabel\n" +
                    "hide PropertyCountLabel\n" +
                    "frame nb x=0 y=0 w=496 h=300 r=12 a=0.96 drag=1\n" +
                    "# the name (a moderator clicks it to rename), show on the map, bulletin board, close\n" +
                    "put NeighName in=nb x=16 y=6 w=380 h=28 font=11 shrink=1 wrap=0 color=text align=lm shadow=0\n" +
                    "button nname in=nb x=10 y=6 w=390 h=28 r=8 flat=1 sel.a=0 over.a=0.14 hide.off=1 tip=\"Rename this neighborhood\" click=HouseNameButton\n" +
                    "button ncen in=nb x=408 y=8 w=24 h=24 r=7 flat=1 icon=file:focus-2 icon.size=16 tip=\"Show on the map\" click=CenterButton\n" +
                    "button nbul in=nb x=436 y=8 w=24 h=24 r=7 flat=1 icon=file:news icon.size=16 tip=\"Bulletin board\" click=BulletinButton\n" +
                    "button nx in=nb x=468 y=10 w=20 h=20 r=6 icon=file:x icon.size=14 click=CloseButton\n" +
                    "button nt1 in=nb x=12  y=40 w=60 h=26 r=7 font=9 text=\"About\"      tone=accent tone.edge=0.15 tone.edge.a=0.7 click=InfoButton\n" +
                    "button nt2 in=nb x=76  y=40 w=84 h=26 r=7 font=9 text=\"Properties\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=HouseButton\n" +
                    "button nt3 in=nb x=164 y=40 w=64 h=26 r=7 font=9 text=\"People\"     tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PersonButton\n" +
                    "button nt4 in=nb x=232 y=40 w=60 h=26 r=7 font=9 text=\"Mayor\"      tone=accent tone.edge=0.15 tone.edge.a=0.7 click=MayorButton\n" +
                    "# ---- about, left: the town hall (click it to open its page), its name, three numbers\n" +
                    "frame nht in=nb x=12 y=76 w=204 h=122 r=12 look=tile block=0 with=InfoTabImage\n" +
                    "put HallThumb in=nht x=c0 y=c0\n" +
                    "button nhj in=nb x=12 y=76 w=204 h=122 r=12 flat=1 sel.a=0 over.a=0.14 tip=\"Open the town hall\" click=HallJoin\n" +
                    "put HallName in=nb x=12 y=202 w=204 h=18 font=9 shrink=1 wrap=0 color=text align=cm shadow=0\n" +
                    "frame nc1 in=nb x=12  y=228 w=64 h=58 r=10 fill=inset edge=edge a=0.7 block=0 with=InfoTabImage\n" +
                    "frame nc2 in=nb x=82  y=228 w=64 h=58 r=10 fill=inset edge=edge a=0.7 block=0 with=InfoTabImage\n" +
                    "frame nc3 in=nb x=152 y=228 w=64 h=58 r=10 fill=inset edge=edge a=0.7 block=0 with=InfoTabImage\n" +
                    "put StatAct in=nc1 x=2 y=8 w=60 h=22 font=12 shrink=1 wrap=0 color=text align=cm shadow=0\n" +
                    "put StatRes in=nc2 x=2 y=8 w=60 h=22 font=12 shrink=1 wrap=0 color=text align=cm shadow=0\n" +
                    "put StatLot in=nc3 x=2 y=8 w=60 h=22 font=12 shrink=1 wrap=0 color=text align=cm shadow=0\n" +
                    "label nl1 in=nc1 x=0 y=32 w=64 h=16 text=\"Activity\"   font=8 color=dim align=cm with=InfoTabImage\n" +
                    "label nl2 in=nc2 x=0 y=32 w=64 h=16 text=\"Residents\"  font=8 color=dim align=cm with=InfoTabImage\n" +
                    "label nl3 in=nc3 x=0 y=32 w=64 h=16 text=\"Properties\" font=8 color=dim align=cm with=InfoTabImage\n" +
                    "# ---- about, right: the description, and under it whether land can be bought here\n" +
                    "frame nd in=nb x=226 y=76 w=258 h=184 r=10 fill=inset edge=edge a=0.7 block=0 with=InfoTabImage\n" +
                    "put DescriptionText in=nb x=234 y=82 w=224 h=172 look=new wheel=1 font=9\n" +
                    "put DescriptionSlider in=nb x=468 y=84 h=168 look=new\n" +
                    "put StatusLabel in=nb x=228 y=266 w=256 h=20 font=9 shrink=1 wrap=0 color=dim align=lm shadow=0\n" +
                    "# ---- properties and people: the ten top places (the tiles themselves are laid out by the game)\n" +
                    "button ns1 in=nb x=12 y=76 w=70 h=22 r=7 font=9 text=\"Overall\"     tone=accent tone.edge=0.15 tone.edge.a=0.7 click=TopTab1Button\n" +
                    "button ns2 in=nb x=86 y=76 w=96 h=22 r=7 font=9 text=\"By category\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=TopTab2Button\n" +
                    "put TabTypeLabel in=nb x=190 y=76 w=292 h=22 font=10 shrink=1 wrap=0 color=dim align=rm shadow=0\n" +
                    "# ---- mayor, left: the mayor (click to open the sim page), the name, the stars\n" +
                    "put MayorPersonButton in=nb x=12 y=76\n" +
                    "put MayorName in=nb x=6 y=247 w=126 h=28 font=9 shrink=1 wrap.font=8 color=text align=cm shadow=0\n" +
                    "frame nmc in=nb x=12 y=277 w=114 h=14 r=0 fill=none edge=none a=0 block=0\n" +
                    "put RatingStars in=nmc x=c0 y=c0\n" +
                    "# ---- mayor, right: elections, then what residents say (or the mayor's / moderator's buttons)\n" +
                    "put MayorStatusLabel in=nb x=140 y=76 w=344 h=18 font=9 shrink=1 wrap=0 color=text align=lm shadow=0\n" +
                    "put TermText in=nb x=140 y=96 w=344 h=16 font=9 shrink=1 wrap=0 color=dim align=lm shadow=0\n" +
                    "put MayorElectionLabel in=nb x=140 y=114 w=344 h=16 font=9 shrink=1 wrap=0 color=dim align=lm shadow=0\n" +
                    "put MayorNominationLabel in=nb x=140 y=132 w=344 h=16 font=9 shrink=1 wrap=0 color=dim align=lm shadow=0\n" +
                    "put MayorRatingFlairLabel in=nb x=140 y=158 w=266 h=20 font=10 shrink=1 wrap=0 color=text align=lm shadow=0\n" +
                    "put RateButton in=nb x=414 y=151\n" +
                    "frame nr1 in=nb x=140 y=188 w=168 h=100 r=10 fill=inset edge=edge a=0.7 block=0 with=MayorTabRateImage\n" +
                    "frame nr2 in=nb x=316 y=188 w=168 h=100 r=10 fill=inset edge=edge a=0.7 block=0 with=MayorTabRateImage\n" +
                    "put MayorRatingBox1 in=nb x=160 y=190\n" +
                    "put MayorRatingBox2 in=nb x=336 y=190\n" +
                    "put MayorActionMoveTH in=nb x=140 y=188\n" +
                    "put MayorActionNewTH in=nb x=316 y=188\n" +
                    "put MayorActionMod in=nb x=140 y=224\n" +
                    "put MayorActionReturn in=nb x=316 y=224\n" +
                    "put ModActionSetMayor in=nb x=140 y=188\n" +
                    "put ModActionManageRatings in=nb x=316 y=188\n" +
                    "put ModActionReserved in=nb x=140 y=224\n" +
                    "put ModActionTestCycle in=nb x=316 y=224\n" +
                    "put ModActionReturn in=nb x=140 y=260\n" +
                    "\n" +
                    "[bookmarks]\n" +
                    "# the bookmarks window (bookmark button of the side bar): saved sims and ignored sims. Click a row to open\n" +
                    "# the sim's page. A green dot = online, amber = away. The mouse wheel scrolls the list.\n" +
                    "set on=1\n" +
                    "hide BookmarkBackground\n" +
                    "hide ListBoxBackground\n" +
                    "hide Tab1Background\n" +
                    "hide Tab2Background\n" +
                    "hide SimsTab\n" +
                    "hide IgnoreTab\n" +
                    "hide BookmarkListScrollUpButton\n" +
                    "hide BookmarkScrollDownButton\n" +
                    "frame bb x=0 y=0 w=270 h=306 r=12 a=0.96 drag=1\n" +
                    "label bt in=bb x=16 y=6 w=180 h=28 text=\"Bookmarks\" font=11 color=text align=lm\n" +
                    "button bx in=bb x=242 y=10 w=20 h=20 r=6 icon=file:x icon.size=14 click=CloseButton\n" +
                    "button b1 in=bb x=12 y=40 w=60 h=26 r=7 font=9 text=\"Sims\"    tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SimsTabButton\n" +
                    "button b2 in=bb x=76 y=40 w=74 h=26 r=7 font=9 text=\"Ignored\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=IgnoreTabButton\n" +
                    "frame bl in=bb x=10 y=74 w=250 h=222 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "hide BookmarkListBox\n" +
                    "# the rows with faces are made by the game (bookmarks.rows / .row / .w in pellenor-panel.txt)\n" +
                    "put Rows in=bb x=16 y=80\n" +
                    "hide BookmarkListSlider\n" +
                    "\n" +
                    "[messageinbox]\n" +
                    "# the inbox (envelope button of the side bar). Top: the field to name a sim to write to (its own section,\n" +
                    "# [messageinboxmenu]) and the Write button. The column titles sort the list. Double-click a message to open it.\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide AlertsSortButton\n" +
                    "hide InboxScrollUpButton\n" +
                    "hide InboxScrollDownButton\n" +
                    "frame ib x=0 y=0 w=640 h=384 r=12 a=0.96 drag=1\n" +
                    "label it in=ib x=16 y=6 w=70 h=28 text=\"Inbox\" font=11 color=text align=lm\n" +
                    "label ito in=ib x=86 y=8 w=40 h=26 text=\"To\" font=9 color=dim align=rm\n" +
                    "put Dropdown in=ib x=132 y=8\n" +
                    "button iw in=ib x=482 y=8 w=84 h=26 r=7 font=9 text=\"Write\" icon=file:pencil icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 tip=\"Write a letter to the sim named in the field\" click=MessageButton\n" +
                    "button ix in=ib x=612 y=11 w=20 h=20 r=6 icon=file:x icon.size=14 click=CloseButton\n" +
                    "# column titles: click one to sort by it, again to turn the order round\n" +
                    "button ih0 in=ib x=24  y=44 w=26 h=20 r=6 flat=1 icon=file:layout-grid icon.size=13 tip=\"Sort by kind\" click=IconSortButton\n" +
                    "button ih1 in=ib x=50  y=44 w=50 h=20 r=6 flat=1 font=8 text=\"Time\"    tip=\"Sort by time\"    click=TimeSortButton\n" +
                    "button ih2 in=ib x=190 y=44 w=62 h=20 r=6 flat=1 font=8 text=\"Subject\" tip=\"Sort by subject\" click=SubjectSortButton\n" +
                    "button ih3 in=ib x=411 y=44 w=50 h=20 r=6 flat=1 font=8 text=\"From\"    tip=\"Sort by sender\"  click=NameSortButton\n" +
                    "frame il in=ib x=10 y=68 w=620 h=264 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "put InboxListBox in=ib x=16 y=74 w=590 h=252 row=18\n" +
                    "put InboxSlider in=ib x=616 y=76 h=248 look=new\n" +
                    "button idel in=ib x=10 y=342 w=84 h=28 r=7 font=9 text=\"Delete\" icon=file:trash icon.size=14 tip=\"Delete the chosen message\" click=DeleteButton\n" +
                    "put SummaryInfoTextLabel in=ib x=110 y=344 w=518 h=24 font=9 color=dim align=rm shadow=0\n" +
                    "\n" +
                    "[messageinboxmenu]\n" +
                    "# the \"write to\" field of the inbox: type a name, Enter (or the arrow) lists the sims that match, double-click one\n" +
                    "# to write to it.\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide MenuScrollUpButton\n" +
                    "hide MenuScrollDownButton\n" +
                    "frame df x=0 y=0 w=341 h=26 r=8 fill=inset edge=accent a=0.9 block=0\n" +
                    "frame dl x=0 y=30 w=341 h=206 r=10 fill=body edge=edge a=1 with=MenuListBox\n" +
                    "put MenuTextEdit x=10 y=4 w=300 h=18 look=new font=9\n" +
                    "button dd x=317 y=3 w=20 h=20 r=6 flat=1 icon=file:chevron-down icon.size=14 click=DropDownButton\n" +
                    "put MenuListBox x=8 y=36 w=306 h=190 row=19\n" +
                    "put MenuSlider x=323 y=38 h=188 look=new\n" +
                    "\n" +
                    "[message]\n" +
                    "# a message window: a talk (history on top, your line under it), a letter you read, or a letter you write.\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide TypeBackground\n" +
                    "hide BtnBackground\n" +
                    "hide HistoryScrollUpButton\n" +
                    "hide HistoryScrollDownButton\n" +
                    "hide MessageScrollUpButton\n" +
                    "hide MessageScrollDownButton\n" +
                    "hide LetterScrollUpButton\n" +
                    "hide LetterScrollDownButton\n" +
                    "frame mb x=0 y=0 w=388 h=251 r=12 a=0.96 drag=1\n" +
                    "put PersonButton in=mb x=12 y=9\n" +
                    "put SimNameText in=mb x=40 y=8 w=286 h=22 font=10 shrink=1 wrap=0 color=text align=lm shadow=0\n" +
                    "button mmin in=mb x=336 y=9 w=20 h=20 r=6 flat=1 icon=file:chevron-down icon.size=14 tip=\"Put away\" click=MinimizeButton\n" +
                    "button mx in=mb x=360 y=9 w=20 h=20 r=6 icon=file:x icon.size=14 click=CloseButton\n" +
                    "# ---- a talk\n" +
                    "frame mh in=mb x=10 y=38 w=368 h=120 r=10 fill=inset edge=edge a=0.7 block=0 with=HistoryTextEdit\n" +
                    "put HistoryTextEdit in=mb x=16 y=42 w=340 h=112 look=new wheel=1\n" +
                    "put HistorySlider in=mb x=364 y=44 h=108 look=new\n" +
                    "frame mi in=mb x=10 y=164 w=306 h=58 r=10 fill=inset edge=accent a=0.8 block=0 with=MessageTextEdit\n" +
                    "put MessageTextEdit in=mb x=16 y=168 w=280 h=50 look=new wheel=1\n" +
                    "put MessageSlider in=mb x=302 y=170 h=46 look=new\n" +
                    "button msend in=mb x=322 y=164 w=56 h=58 r=10 font=9 text=\"Send\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SendMessageButton\n" +
                    "# ---- a letter (the coloured edge = you can type in it)\n" +
                    "label mls in=mb x=12 y=38 w=54 h=26 text=\"Subject\" font=9 color=dim align=lm with=LetterSubjectTextEdit\n" +
                    "frame ms1 in=mb x=68 y=38 w=310 h=26 r=8 fill=inset edge=accent a=0.8 block=0 with=SendLetterButton\n" +
                    "frame ms2 in=mb x=68 y=38 w=310 h=26 r=8 fill=inset edge=edge a=0.7 block=0 with=RespondLetterButton\n" +
                    "put LetterSubjectTextEdit in=mb x=74 y=42 w=298 h=18 look=new font=9\n" +
                    "frame ml1 in=mb x=10 y=70 w=368 h=138 r=10 fill=inset edge=accent a=0.8 block=0 with=SendLetterButton\n" +
                    "frame ml2 in=mb x=10 y=70 w=368 h=138 r=10 fill=inset edge=edge a=0.7 block=0 with=RespondLetterButton\n" +
                    "put LetterTextEdit in=mb x=16 y=74 w=340 h=130 look=new wheel=1\n" +
                    "put LetterSlider in=mb x=364 y=76 h=126 look=new\n" +
                    "button mlse in=mb x=298 y=214 w=80 h=28 r=7 font=9 text=\"Send\"  tone=accent tone.edge=0.15 tone.edge.a=0.7 click=SendLetterButton\n" +
                    "button mlre in=mb x=298 y=214 w=80 h=28 r=7 font=9 text=\"Reply\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=RespondLetterButton\n" +
                    "put SpecialButton in=mb x=10 y=212\n" +
                    "\n" +
                    "[buildpanel1024]\n" +
                    "# build mode: the same flat box as buy mode. Left: the twelve tools. Middle: what the chosen tool offers, drawn 1.3\n" +
                    "# times its own size, twelve in a row like buy mode. Right: search. Only the roof tool differs: it shows its\n" +
                    "# steepness box, and eleven in a row (the .alt places).\n" +
                    "set on=1 canvas=1010x160 at.x=c0 at.y=b54\n" +
                    "hide Background\n" +
                    "hide Divider\n" +
                    "hide SubToolBg\n" +
                    "frame box x=0 y=0 w=1010 h=160 r=10 a=0.92\n" +
                    "button t1  in=box x=10  y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:mountain   click=TerrainButton\n" +
                    "button t2  in=box x=46  y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:droplet    click=WaterButton\n" +
                    "button t3  in=box x=82  y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:wall       click=WallButton\n" +
                    "button t4  in=box x=118 y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:wallpaper  click=WallpaperButton\n" +
                    "button t5  in=box x=154 y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:stairs-up  click=StairButton\n" +
                    "button t6  in=box x=190 y=34 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:flame      click=FireplaceButton\n" +
                    "button t7  in=box x=10  y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:plant      click=PlantButton\n" +
                    "button t8  in=box x=46  y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:grid-4x4   click=FloorButton\n" +
                    "button t9  in=box x=82  y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:door       click=DoorButton\n" +
                    "button t10 in=box x=118 y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:window     click=WindowButton\n" +
                    "button t11 in=box x=154 y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:roof       click=RoofButton\n" +
                    "button t12 in=box x=190 y=80 w=34 h=36 r=8 flat=1 icon.size=24 icon=file:hand-grab  click=HandButton\n" +
                    "label tsep in=box x=226 y=c0 w=8 h=90 text=\"|\" font=14 color=dim align=cm\n" +
                    "# the roof's steepness (only while the roof tool is chosen): its own sunk box, named at both ends\n" +
                    "frame rfb in=box x=242 y=18 w=34 h=128 r=8 fill=inset edge=edge a=0.8 block=0 with=RoofSlider\n" +
                    "label rl1 in=box x=242 y=21 w=34 h=12 text=\"Steep\" font=7 color=dim align=cm with=RoofSlider\n" +
                    "button rf1 in=box x=248 y=34 w=22 h=18 r=6 flat=1 icon.size=14 icon=file:chevron-up   tip=\"Steeper roof\"   click=RoofSteepBtn\n" +
                    "put RoofSlider in=box x=255 y=54 h=56 look=new\n" +
                    "button rf2 in=box x=248 y=112 w=22 h=18 r=6 flat=1 icon.size=14 icon=file:chevron-down tip=\"Flatter roof\" click=RoofShallowBtn\n" +
                    "label rl2 in=box x=242 y=131 w=34 h=12 text=\"Flat\" font=7 color=dim align=cm with=RoofSlider\n" +
                    "# what the tool offers, centred between its two page arrows (6 free on each side). Twelve tiles are 691 wide, the roof tool's eleven 633.\n" +
                    "put Catalog x=266.7 y=17.4222 scale=1.28889 alt=RoofSlider x.alt=314.7\n" +
                    "button bp in=box x=238 y=c0 w=24 h=84 r=8 flat=1 icon.size=22 icon=file:chevron-left  click=PreviousPageButton alt=RoofSlider x.alt=286\n" +
                    "button bn in=box x=965 y=c0 w=24 h=84 r=8 flat=1 icon.size=22 icon=file:chevron-right click=NextPageButton alt=RoofSlider x.alt=955\n" +
                    "put SubtoolsSlider x=494 y=141 alt=RoofSlider x.alt=513\n" +
                    "put ObjLimitLabel x=10 y=136 w=214 h=14 font=8 color=dim align=cm shadow=0\n" +
                    "button srch in=box x=972 y=4 w=28 h=28 r=7 flat=1 icon.size=20 icon=file:search tip=\"Search\" click=SearchButton\n" +
                    "\n" +
                    "[housepanel]\n" +
                    "# the property panel (house button of the bottom bar): eight buttons on the left, and to their right whatever the\n" +
                    "# chosen button opens (statistics, log, who may enter, environment, bills, lot size). The first button opens the\n" +
                    "# lot's page; the roommates button opens its own window.\n" +
                    "set on=1 canvas=623x123 at.x=c0 at.y=b54\n" +
                    "hide Background\n" +
                    "hide Divider\n" +
                    "frame box x=0 y=9 w=623 h=114 r=10 a=0.92\n" +
                    "button h1 in=box x=14  y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:info-circle     click=HouseInfoButton\n" +
                    "button h2 in=box x=54  y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:chart-bar       click=StatisticsButton\n" +
                    "button h3 in=box x=94  y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:users           click=RoommatesButton\n" +
                    "button h4 in=box x=134 y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:receipt         click=BillsButton\n" +
                    "button h5 in=box x=14  y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:history         click=LogButton\n" +
                    "button h6 in=box x=54  y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:lock            click=AdmitBanButton\n" +
                    "button h7 in=box x=94  y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:cloud           click=EnvironmentButton\n" +
                    "button h8 in=box x=134 y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:arrows-maximize click=LotResizeButton\n" +
                    "label hsep in=box x=178 y=c0 w=8 h=80 text=\"|\" font=14 color=dim align=cm\n" +
                    "\n" +
                    "[logpanel]\n" +
                    "# property panel > log: three tabs on the left (roommates, visitors, events), the list right of them\n" +
                    "set on=1\n" +
                    "frame lbox x=70 y=16 w=296 h=92 r=6 look=tile block=0\n" +
                    "button lt1 x=36 y=12 w=28 h=28 r=7 flat=1 icon.size=18 icon=file:users   click=RoommatesLogButton\n" +
                    "button lt2 x=36 y=44 w=28 h=28 r=7 flat=1 icon.size=18 icon=file:walk    click=VisitorsLogButton\n" +
                    "button lt3 x=36 y=76 w=28 h=28 r=7 flat=1 icon.size=18 icon=file:history click=EventsLogButtton\n" +
                    "\n" +
                    "[admitbanpanel]\n" +
                    "# property panel > who may enter: four choices on the left, the list of names in the box\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "frame abox x=124 y=12 w=268 h=94 r=6 look=tile block=0\n" +
                    "put AdmitListButton x=101 y=37\n" +
                    "put BanListButtton x=101 y=61\n" +
                    "put AdmitListLabel x=0 y=39 w=93 h=10\n" +
                    "put BanListLabel x=0 y=63 w=93 h=10\n" +
                    "\n" +
                    "[buildableareapanel]\n" +
                    "# property panel > lot size: preview picture on the left, size / floors steppers, costs on the right\n" +
                    "set on=1\n" +
                    "hide BuildableAreaBackground\n" +
                    "frame pv x=38 y=21 w=76 h=76 r=6 look=tile block=0\n" +
                    "frame lv x=126 y=35 w=47 h=22 r=6 look=tile block=0\n" +
                    "put SizeLevelLabel x=129 y=38\n" +
                    "\n" +
                    "[envpanel]\n" +
                    "# property panel > environment: four buttons on the left (daylight colour, light cycle, sounds, weather)\n" +
                    "set on=1\n" +
                    "hide Divider\n" +
                    "button e1 x=4 y=13 w=30 h=24 r=7 flat=1 icon.size=17 icon=file:palette  click=LightColorsButton\n" +
                    "button e2 x=4 y=40 w=30 h=24 r=7 flat=1 icon.size=17 icon=file:sun-moon click=TimeOfDayButton\n" +
                    "button e3 x=4 y=67 w=30 h=24 r=7 flat=1 icon.size=17 icon=file:volume   click=SoundsButton\n" +
                    "button e4 x=4 y=94 w=30 h=24 r=7 flat=1 icon.size=17 icon=file:umbrella click=WeatherButton\n" +
                    "\n" +
                    "[soundspanel]\n" +
                    "# property panel > environment > sounds: six kinds across the top, six sounds per page under them\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide AnimalsTab\n" +
                    "hide MechanicalTab\n" +
                    "hide WeatherTab\n" +
                    "hide PeopleTab\n" +
                    "hide LoopsTab\n" +
                    "hide ThemesTab\n" +
                    "frame sbox x=26 y=48 w=286 h=68 r=6 look=tile block=0\n" +
                    "put ScrollLeftButton x=10 y=69\n" +
                    "put ScrollRightButton x=320 y=69\n" +
                    "frame st1 x=55 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=AnimalsTab\n" +
                    "frame st2 x=95 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=MechanicalTab\n" +
                    "frame st3 x=135 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=WeatherTab\n" +
                    "frame st4 x=175 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=PeopleTab\n" +
                    "frame st5 x=215 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=LoopsTab\n" +
                    "frame st6 x=255 y=15 w=30 h=28 r=7 fill=accent edge=none a=0.5 block=0 with=ThemesTab\n" +
                    "button s1 x=55  y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:paw      click=AnimalsTabButton\n" +
                    "button s2 x=95  y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:settings click=MechanicalTabButton\n" +
                    "button s3 x=135 y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:cloud    click=WeatherTabButtton\n" +
                    "button s4 x=175 y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:users    click=PeopleTabButton\n" +
                    "button s5 x=215 y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:repeat   click=LoopsTabButtton\n" +
                    "button s6 x=255 y=15 w=30 h=28 r=7 flat=1 icon.size=18 icon=file:music    click=ThemesTabButton\n" +
                    "\n" +
                    "[timeofdaypanel]\n" +
                    "# property panel > environment > light cycle: hold the light at night / cloudy / day, or follow the clock\n" +
                    "set on=1\n" +
                    "button t1 x=17  y=38 w=32 h=32 r=8 flat=1 icon.size=20 icon=file:moon     click=NightButton\n" +
                    "button t2 x=59  y=38 w=32 h=32 r=8 flat=1 icon.size=20 icon=file:cloud    click=CloudyDayButton\n" +
                    "button t3 x=101 y=38 w=32 h=32 r=8 flat=1 icon.size=20 icon=file:sun      click=DayButton\n" +
                    "button t4 x=190 y=38 w=32 h=32 r=8 flat=1 icon.size=20 icon=file:sun-moon click=CycleButton\n" +
                    "label tt x=17  y=0  w=205 h=14 text=\"Time of day:\" font=10 align=cm\n" +
                    "label th x=17  y=18 w=116 h=12 text=\"Hold at:\" font=9 color=dim align=cm\n" +
                    "label tc x=166 y=18 w=80  h=12 text=\"Cycle:\" font=9 color=dim align=cm\n" +
                    "\n" +
                    "[optionspanel]\n" +
                    "# options (the dots button of the bottom bar): four buttons on the left (leave, graphics, change sim, sound).\n" +
                    "# Sound opens to their right; graphics and leaving open their own windows. Chat settings live in the chat\n" +
                    "# window's own \"...\" menu.\n" +
                    "set on=1 canvas=440x114 at.x=c0 at.y=b54\n" +
                    "hide Background\n" +
                    "hide Divider\n" +
                    "hide ProfanityButton\n" +
                    "frame box x=0 y=0 w=440 h=114 r=10 a=0.92\n" +
                    "button o1 in=box x=14 y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:logout         click=ExitButton\n" +
                    "button o2 in=box x=54 y=17 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:device-desktop click=GraphicsButton\n" +
                    "button o4 in=box x=14 y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:users-group    click=SelectSimButton\n" +
                    "button o5 in=box x=54 y=61 w=36 h=36 r=8 flat=1 icon.size=24 icon=file:volume         click=SoundButton\n" +
                    "label osep in=box x=96 y=c0 w=8 h=80 text=\"|\" font=14 color=dim align=cm\n" +
                    "\n" +
                    "[graphicspanel]\n" +
                    "set on=1\n" +
                    "\n" +
                    "[exitdialog]\n" +
                    "set on=1\n" +
                    "\n" +
                    "[eod_trade]\n" +
                    "# trade window (inside the object window box): your inventory on top, then your offer and theirs. Done (his word, 25 Nov 2026).\n" +
                    "# Positions are from the window's own top left. Spacing: 10 from the box edge to the wells, 8 inside a well,\n" +
                    "# 8 between parts. Box: x 8..732 (eod.trade.w), wells x 18..722.\n" +
                    "set on=1\n" +
                    "hide InventoryCatalogRoommateImage\n" +
                    "hide InventoryCatalogSecureTradingPreviousPageButton\n" +
                    "hide InventoryCatalogSecureTradingNextPageButton\n" +
                    "hide AcceptButton\n" +
                    "hide OtherAcceptedButton\n" +
                    "# your inventory: arrow | 14 x 2 tiles | arrow, the page slider under the tiles\n" +
                    "frame inv x=18 y=6 w=704 h=128 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put Catalog x=52 y=12\n" +
                    "button tpp x=26 y=14 w=20 h=88 r=6 flat=1 icon.size=18 icon=file:chevron-left  click=InventoryCatalogSecureTradingPreviousPageButton\n" +
                    "button tpn x=694 y=14 w=20 h=88 r=6 flat=1 icon.size=18 icon=file:chevron-right click=InventoryCatalogSecureTradingNextPageButton\n" +
                    "put InventoryCatalogSecureTradingSlider x=250 y=112\n" +
                    "# your offer (row y 142..198, middle 170)\n" +
                    "frame me x=18 y=142 w=704 h=56 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MyPerson x=26 y=150\n" +
                    "frame ms0 look=tile x=74 y=149 w=42 h=42 block=0\n" +
                    "frame ms1 look=tile x=119 y=149 w=42 h=42 block=0\n" +
                    "frame ms2 look=tile x=164 y=149 w=42 h=42 block=0\n" +
                    "frame ms3 look=tile x=209 y=149 w=42 h=42 block=0\n" +
                    "frame ms4 look=tile x=254 y=149 w=42 h=42 block=0\n" +
                    "put OfferCatalog x=73 y=148\n" +
                    "label mlab x=308 y=158 w=150 h=24 text=\"Items to trade\" font=9 color=dim align=lm\n" +
                    "frame amt x=476 y=156 w=130 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put OtherAvatarMoneySymbol x=484 y=162\n" +
                    "put AmountEntry x=500 y=162 w=100 h=15 look=new\n" +
                    "# your accept: grey \"Accept\"; on = the player's colour and \"Accepted\"; a click again takes it back.\n" +
                    "# The game's lock-out count-down sits at the button's right end while it is greyed.\n" +
                    "button acc x=614 y=156 w=100 h=28 r=7 font=9 text=\"Accept\" text.on=\"Accepted\" tip.on=\"You accepted. Click to take it back.\" icon=file:check icon.size=15 click=AcceptButton\n" +
                    "put LockoutTimerLabel x=614 y=156 w=94 h=28 font=8 color=dim shadow=0 align=rm\n" +
                    "# their offer (row y 206..262, middle 234)\n" +
                    "frame them x=18 y=206 w=704 h=56 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put OtherPerson x=26 y=214\n" +
                    "frame os0 look=tile x=74 y=213 w=42 h=42 block=0\n" +
                    "frame os1 look=tile x=119 y=213 w=42 h=42 block=0\n" +
                    "frame os2 look=tile x=164 y=213 w=42 h=42 block=0\n" +
                    "frame os3 look=tile x=209 y=213 w=42 h=42 block=0\n" +
                    "frame os4 look=tile x=254 y=213 w=42 h=42 block=0\n" +
                    "put OtherOfferCatalog x=73 y=212\n" +
                    "label olab x=308 y=222 w=150 h=24 text=\"Items to be received\" font=9 color=dim align=lm\n" +
                    "frame amt2 x=476 y=220 w=130 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put OurAvatarMoneySymbol x=484 y=226\n" +
                    "put OtherAvatarAmount x=500 y=226 w=100 h=15 look=new\n" +
                    "# their side: only their state, lined up with your Accept above it\n" +
                    "put PellenorTheirIcon x=614 y=226\n" +
                    "# the icon stays put; the word is centred in the room right of it (it does not jump when it changes)\n" +
                    "put PellenorTheirState x=636 y=220 w=78 h=28 align=cm\n" +
                    "\n" +
                    "[eod_dresser]\n" +
                    "# dresser (inside the object window box). Positions from the window's own top left. Spacing as in trade: 10 from the\n" +
                    "# box edge to the wells, 8 inside a well, 8 between parts; the first well 6 under the head line.\n" +
                    "# Box x 8..600 (eod.dresser.x / .w, eod.dresser.top=-35: the inside of tall windows starts 35 lower), wells y 6..163.\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide btnDay\n" +
                    "hide btnSleep\n" +
                    "hide btnSwim\n" +
                    "hide btnDecorHead\n" +
                    "hide btnDecorBack\n" +
                    "hide btnDecorShoes\n" +
                    "hide btnDecorTail\n" +
                    "hide btnDelete\n" +
                    "hide btnAccept\n" +
                    "hide btnDefault1\n" +
                    "hide btnDefault2\n" +
                    "hide btnDefault3\n" +
                    "hide btnDefault4\n" +
                    "hide btnDefault5\n" +
                    "# what to show: clothes on the left, accessories on the right (the chosen one is lit; tooltips are the game's)\n" +
                    "frame cats x=18 y=6 w=84 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button tday   x=26 y=14  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:shirt     click=btnDay\n" +
                    "button tsleep x=26 y=45  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:zzz       click=btnSleep\n" +
                    "button tswim  x=26 y=76  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:swimming  click=btnSwim\n" +
                    "button thead  x=62 y=14  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:crown     click=btnDecorHead\n" +
                    "button tback  x=62 y=45  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:butterfly click=btnDecorBack\n" +
                    "button tshoes x=62 y=76  w=32 h=26 r=6 flat=1 icon.size=18 icon=file:shoe      click=btnDecorShoes\n" +
                    "button ttail  x=62 y=107 w=32 h=26 r=6 flat=1 icon.size=18 icon=file:paw       click=btnDecorTail\n" +
                    "# the outfits: arrow | five outfits, each with its \"Default\" switch under it (lit = the default one) | arrow\n" +
                    "frame outfits x=110 y=6 w=384 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorPrev x=118 y=14\n" +
                    "put OutfitBrowser x=129 y=14\n" +
                    "put PellenorNext x=466 y=14\n" +
                    "# the page slider (in the game since pellenor-400), centred under the outfits\n" +
                    "put PellenorSlider x=182 y=141\n" +
                    "button d1 x=146 y=111 w=52 h=22 r=6 font=8 text=\"Default\" click=btnDefault1\n" +
                    "button d2 x=211 y=111 w=52 h=22 r=6 font=8 text=\"Default\" click=btnDefault2\n" +
                    "button d3 x=276 y=111 w=52 h=22 r=6 font=8 text=\"Default\" click=btnDefault3\n" +
                    "button d4 x=341 y=111 w=52 h=22 r=6 font=8 text=\"Default\" click=btnDefault4\n" +
                    "button d5 x=406 y=111 w=52 h=22 r=6 font=8 text=\"Default\" click=btnDefault5\n" +
                    "# what to do with the chosen outfit\n" +
                    "button wear x=502 y=14 w=88 h=28 r=7 font=9 text=\"Wear\" icon=file:hanger icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=btnAccept\n" +
                    "button del  x=502 y=50 w=88 h=28 r=7 font=9 text=\"Delete\" icon=file:trash icon.size=15 click=btnDelete\n" +
                    "\n" +
                    "[eod_door]\n" +
                    "# door (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 8..484 (eod.door.x / .w; eod.door.top=-35: the inside starts 35 lower), wells y 6..122.\n" +
                    "# Left: the kind of door (the chosen one lit). Right: only what belongs to that kind (the game shows / hides its parts).\n" +
                    "set on=1\n" +
                    "hide EntryField\n" +
                    "hide CodeDoorButton\n" +
                    "hide PayDoorButton\n" +
                    "hide PermissionDoorButton\n" +
                    "hide LotMembersCheckButton\n" +
                    "hide Friends2CheckButton\n" +
                    "hide Employees2CheckButton\n" +
                    "hide VisitorsCheckButton\n" +
                    "hide FriendsCheckButton\n" +
                    "hide EmployeesCheckButton\n" +
                    "hide PellenorPetsButton\n" +
                    "hide LotMembers\n" +
                    "hide Visitors\n" +
                    "hide Friends2\n" +
                    "hide Employees2\n" +
                    "hide Friends\n" +
                    "hide Employees\n" +
                    "hide PellenorPetsLabel\n" +
                    "frame kinds x=18 y=6 w=146 h=116 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button kperm x=26 y=14 w=130 h=28 r=7 font=9 text=\"Permission Door\" icon=file:users icon.size=15 click=PermissionDoorButton\n" +
                    "button kcode x=26 y=50 w=130 h=28 r=7 font=9 text=\"Code Door\"       icon=file:lock  icon.size=15 click=CodeDoorButton\n" +
                    "button kpay  x=26 y=86 w=130 h=28 r=7 font=9 text=\"Pay Door\"        icon=file:coin  icon.size=15 click=PayDoorButton\n" +
                    "frame what x=172 y=6 w=302 h=116 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "# permission door: who may pass (lit = may pass)\n" +
                    "put PermissionDoorDirections x=180 y=14 w=286 h=28 color=dim align=lm shadow=0\n" +
                    "button groom x=180 y=50 w=90 h=28 r=7 font=9 text=\"Roommates\" click=LotMembersCheckButton\n" +
                    "button gfrnd x=278 y=50 w=90 h=28 r=7 font=9 text=\"Friends\"   click=Friends2CheckButton\n" +
                    "button gempl x=376 y=50 w=90 h=28 r=7 font=9 text=\"Employees\" click=Employees2CheckButton\n" +
                    "button gvist x=180 y=86 w=90 h=28 r=7 font=9 text=\"Visitors\"  click=VisitorsCheckButton\n" +
                    "# (our own Pets box: the game does not hide it for the other kinds, so it shows only with the permission door's boxes)\n" +
                    "button gpets x=278 y=86 w=90 h=28 r=7 font=9 text=\"Pets\"      click=PellenorPetsButton when=VisitorsCheckButton\n" +
                    "# code door and pay door: the field on the left (the game shares it: the code, or the fee)\n" +
                    "frame fld x=180 y=50 w=140 h=28 r=6 fill=inset edge=edge a=1 block=0 with=CodeTextEntry\n" +
                    "put CodeTextEntry x=200 y=57 w=112 h=15 look=new\n" +
                    "# code door: the game's explanation above the field, where \"Door Fee\" is on the pay door\n" +
                    "put CodeDoorDirections x=180 y=12 w=286 h=34 color=dim align=lm shadow=0\n" +
                    "# pay door: the fee, and who does not pay (lit = does not pay)\n" +
                    "put DoorFee x=180 y=14 w=140 h=28 color=dim align=lm shadow=0\n" +
                    "put SimoleanSymbol x=186 y=57 color=text shadow=0\n" +
                    "put Exempt x=330 y=14 w=136 h=28 color=dim align=lm shadow=0\n" +
                    "button xfrnd x=330 y=50 w=136 h=28 r=7 font=9 text=\"Friends\"   click=FriendsCheckButton\n" +
                    "button xempl x=330 y=86 w=136 h=28 r=7 font=9 text=\"Employees\" click=EmployeesCheckButton\n" +
                    "\n" +
                    "[eod_pizza]\n" +
                    "# pizza maker (inside the object window box). Positions from the window's own top left; the first well 6 under the head line. \n" +
                    "# Box x 7..540 (eod.pizza.x / .w; eod.pizza.top=-35: tall window), wells y 6..146, 10 to the box edges.\n" +
                    "# Left: my hand (three ingredients, click one to put it in). Right: the four places: face, skill, what was put in.\n" +
                    "set on=1\n" +
                    "hide background\n" +
                    "hide PersonBG1\n" +
                    "hide PersonBG2\n" +
                    "hide PersonBG3\n" +
                    "hide PersonBG4\n" +
                    "hide btnIngredient1\n" +
                    "hide btnIngredient2\n" +
                    "hide btnIngredient3\n" +
                    "frame hand x=18 y=6 w=172 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorCard1 x=26 y=26\n" +
                    "put PellenorCard2 x=26 y=62\n" +
                    "put PellenorCard3 x=26 y=98\n" +
                    "frame places x=198 y=6 w=332 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorSeat1 x=206 y=14\n" +
                    "put PellenorSeat2 x=206 y=46\n" +
                    "put PellenorSeat3 x=206 y=78\n" +
                    "put PellenorSeat4 x=206 y=110\n" +
                    "put PellenorSkill1 x=242 y=14 w=96 h=28\n" +
                    "put PellenorSkill2 x=242 y=46 w=96 h=28\n" +
                    "put PellenorSkill3 x=242 y=78 w=96 h=28\n" +
                    "put PellenorSkill4 x=242 y=110 w=96 h=28\n" +
                    "put PellenorIng1 x=346 y=20\n" +
                    "put PellenorIng2 x=346 y=52\n" +
                    "put PellenorIng3 x=346 y=84\n" +
                    "put PellenorIng4 x=346 y=116\n" +
                    "put labelStation1 x=370 y=14 w=152 h=28\n" +
                    "put labelStation2 x=370 y=46 w=152 h=28\n" +
                    "put labelStation3 x=370 y=78 w=152 h=28\n" +
                    "put labelStation4 x=370 y=110 w=152 h=28\n" +
                    "\n" +
                    "[eod_slots]\n" +
                    "# slot machine, player side (inside the object window box). Positions from the window's own top left.\n" +
                    "# Two panels high: box edge lines at x 7..496 (eod.slots.x=7 / .w=-12, .top=-7, .bottom=-53), top edge at y 52, wells from y 86 to 297.\n" +
                    "# Top: the machine's payout table. Bottom: the bet (- amount +), the three reels with the win line, Spin.\n" +
                    "set on=1\n" +
                    "hide Wheelsback\n" +
                    "hide LightsFrame1\n" +
                    "hide LightsFrame2\n" +
                    "hide BetIndents\n" +
                    "hide Chips\n" +
                    "hide ArmButton\n" +
                    "hide SpinButton\n" +
                    "hide SpinnerIncreaseBet\n" +
                    "hide SpinnerDecreaseBet\n" +
                    "# payout table (the game's pictures of the symbols, the game's words)\n" +
                    "frame table x=18 y=86 w=468 h=129 r=8 fill=inset edge=none a=0.55 block=0 with=PayoutText1\n" +
                    "put PayoutTable1 x=26 y=94 w=452 h=20 color=dim align=cm shadow=0 font=9\n" +
                    "put PayoutTable2 x=26 y=94 w=452 h=20 color=dim align=cm shadow=0 font=9\n" +
                    "put PayoutTable3 x=26 y=94 w=452 h=20 color=dim align=cm shadow=0 font=9\n" +
                    "put PayoutTable4 x=26 y=94 w=452 h=20 color=dim align=cm shadow=0 font=9\n" +
                    "put PayoutTable5 x=26 y=94 w=452 h=20 color=dim align=cm shadow=0 font=9\n" +
                    "put PayoutTableColumn1Row1 x=70 y=120\n" +
                    "put PayoutTableColumn1Row2 x=70 y=142\n" +
                    "put PayoutTableColumn1Row3 x=70 y=164\n" +
                    "put PayoutTableColumn1Row4 x=70 y=186\n" +
                    "put PayoutText1 x=128 y=122 w=100 h=17 look=new font=9\n" +
                    "put PayoutText2 x=128 y=144 w=100 h=17 look=new font=9\n" +
                    "put PayoutText3 x=128 y=166 w=100 h=17 look=new font=9\n" +
                    "put PayoutText4 x=128 y=188 w=100 h=17 look=new font=9\n" +
                    "put PayoutTableColumn2Row1 x=282 y=120\n" +
                    "put PayoutTableColumn2Row2 x=282 y=142\n" +
                    "put PayoutTableColumn2Row3 x=282 y=164\n" +
                    "put PayoutTableColumn2Row4 x=282 y=186\n" +
                    "put PayoutText5 x=340 y=122 w=100 h=17 look=new font=9\n" +
                    "put PayoutText6 x=340 y=144 w=100 h=17 look=new font=9\n" +
                    "put PayoutText7 x=340 y=166 w=100 h=17 look=new font=9\n" +
                    "put PayoutText8 x=340 y=188 w=100 h=17 look=new font=9\n" +
                    "# the bet: the game's \"Current Bet\", - amount + (greyed at 1 and 5 coins, and while nothing can be bet)\n" +
                    "frame bet x=18 y=223 w=154 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=BetText\n" +
                    "label betword x=26 y=231 w=138 h=20 text=\"Current Bet\" color=dim align=lm font=9 with=BetText\n" +
                    "button bdown x=26 y=259 w=28 h=28 r=7 icon=file:minus icon.size=14 click=SpinnerDecreaseBet\n" +
                    "frame betfld x=58 y=259 w=74 h=28 r=6 fill=inset edge=edge a=1 block=0 with=BetText\n" +
                    "put BetText x=60 y=265 w=70 h=16 look=new font=10\n" +
                    "button bup x=136 y=259 w=28 h=28 r=7 icon=file:plus icon.size=14 click=SpinnerIncreaseBet\n" +
                    "# the reels (the game's own symbols) and the win line across their middle\n" +
                    "frame reels x=180 y=223 w=206 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=WinningLine\n" +
                    "put PellenorReel1 x=188 y=231\n" +
                    "put PellenorReel2 x=254 y=231\n" +
                    "put PellenorReel3 x=320 y=231\n" +
                    "put WinningLine x=188 y=259\n" +
                    "# spin\n" +
                    "button spin x=394 y=223 w=92 h=74 r=8 font=10 text=\"Spin\" icon=file:player-play icon.size=16 tone=accent click=SpinButton\n" +
                    "\n" +
                    "[livepanel1024]\n" +
                    "# the live panel: only the object windows' old \"show / hide the upper part\" arrow buttons are taken away here\n" +
                    "# (they sat in the old spot, over the window's parts). The new look always shows the upper part (slots: the payout table).\n" +
                    "set on=1\n" +
                    "hide EODExpandButton\n" +
                    "hide EODContractButton\n" +
                    "\n" +
                    "[eod_slotsowner]\n" +
                    "# slot machine, the owner's side (the owner panel inside the slots window; positions from the window's own top left).\n" +
                    "# Normal height: box edge lines at x 7..484 (eod.slotsowner.x=7 / .w=-24, .top=-35, .bottom=-26), wells y 6..116.\n" +
                    "# Left: the cash in the machine and the game's deposit / withdraw question. Right: on / off, the odds.\n" +
                    "# (PellenorDeposit / PellenorWithdraw: two buttons that go straight to the game's deposit / withdraw prompt, not used yet.)\n" +
                    "set on=1\n" +
                    "hide CashOutButtonSeat\n" +
                    "hide MachineBalanceTextBack\n" +
                    "hide PellenorDeposit\n" +
                    "hide PellenorWithdraw\n" +
                    "frame cash x=18 y=6 w=180 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label cashword x=26 y=14 w=164 h=20 text=\"Cash in machine\" color=dim align=lm font=9\n" +
                    "frame cashfld x=26 y=42 w=164 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MachineBalanceText x=30 y=48 w=156 h=17 look=new font=10\n" +
                    "button cashout x=26 y=80 w=164 h=28 r=7 font=9 text=\"Deposit / Withdraw\" icon=file:cash icon.size=15 tone=accent click=CashOutButton\n" +
                    "frame machine x=206 y=6 w=268 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put OnOff x=214 y=14 w=140 h=28 color=dim align=lm font=9 shadow=0\n" +
                    "button power x=366 y=14 w=100 h=28 r=7 font=9 text=\"Off\" text.on=\"On\" tip=\"Turn On\" tip.on=\"Turn Off\" icon=file:power icon.size=15 click=OnOffButton\n" +
                    "put Odds x=214 y=50 w=140 h=20 color=dim align=lm font=9 shadow=0\n" +
                    "put CurrentOdds x=366 y=52 w=100 h=17 look=new font=9\n" +
                    "put OddsSlider x=214 y=74\n" +
                    "put House x=214 y=92 w=100 h=16 color=dim align=lm font=8 shadow=0\n" +
                    "put Player x=366 y=92 w=100 h=16 color=dim align=rm font=8 shadow=0\n" +
                    "\n" +
                    "[eod_roulette]\n" +
                    "# roulette, player side (inside the object window box). Positions from the window's own top left.\n" +
                    "# The table stays where the game puts it (143,50): the game measures bets, shadows and chip stacks from there.\n" +
                    "# Tall window: box edge lines at x -12..570 (eod.roulette.x=-12 / .w=81, .top=1, .bottom=-5), wells y 42..157.\n" +
                    "# Chips: our own (pellenor-409, live roulette.chip.N.col / .text; roulette.chips.new=0 brings the game's back).\n" +
                    "# Left: the chips to drag (the game's own chips) and the total bet. Middle: the table. Right: the result, the wheel,\n" +
                    "# and \"hold down to show all bets\".\n" +
                    "set on=1\n" +
                    "frame chips x=-2 y=42 w=129 h=115 r=8 fill=inset edge=none a=0.55 block=0 with=RouletteTable\n" +
                    "put btnChip1 x=13 y=56\n" +
                    "put FakeChipBtn1 x=13 y=56\n" +
                    "put btnChip2 x=47 y=56\n" +
                    "put FakeChipBtn2 x=47 y=56\n" +
                    "put btnChip3 x=81 y=56\n" +
                    "put FakeChipBtn3 x=81 y=56\n" +
                    "put btnChip4 x=30 y=90\n" +
                    "put FakeChipBtn4 x=30 y=90\n" +
                    "put btnChip5 x=64 y=90\n" +
                    "put FakeChipBtn5 x=64 y=90\n" +
                    "put labelTotalBets x=6 y=126 w=113 h=16 color=text align=cm shadow=0 font=9 shrink=1\n" +
                    "frame table x=135 y=42 w=307 h=115 r=8 fill=inset edge=none a=0.55 block=0 with=RouletteTable\n" +
                    "frame wheel x=450 y=42 w=110 h=115 r=8 fill=inset edge=none a=0.55 block=0 with=RouletteTable\n" +
                    "put labelNumber x=458 y=50 w=94 h=18 color=text align=cm shadow=0 font=10\n" +
                    "put RouletteWheel x=458 y=72\n" +
                    "put btnShowAllBets x=458 y=121\n" +
                    "\n" +
                    "[eod_rouletteowner]\n" +
                    "# roulette, the owner's side (the owner panel; positions from the window's own top left).\n" +
                    "# Normal height: box edge lines at x 7..484 (eod.rouletteowner.x=7 / .w=-24, .top=-35, .bottom=-26), wells y 6..116.\n" +
                    "# Left: the cash in the table and the game's deposit / withdraw question. Right: the smallest and biggest bet, each\n" +
                    "# with the game's \"edit\" (it asks for the amount and explains how much the table must hold).\n" +
                    "set on=1\n" +
                    "hide CashOutButtonSeat\n" +
                    "hide MachineBalanceTextBack\n" +
                    "hide MinimumBetTextBack\n" +
                    "hide MaximumBetTextBack\n" +
                    "hide EditMinimumBetButtonSeat\n" +
                    "hide EditMaximumBetButtonSeat\n" +
                    "hide PellenorDeposit\n" +
                    "hide PellenorWithdraw\n" +
                    "frame cash x=18 y=6 w=180 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MachineBalanceLabel x=26 y=14 w=164 h=20 color=dim align=lm shadow=0 font=9\n" +
                    "frame cashfld x=26 y=42 w=164 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MachineBalanceText x=30 y=48 w=156 h=17 look=new font=10\n" +
                    "button cashout x=26 y=80 w=164 h=28 r=7 font=9 text=\"Deposit / Withdraw\" icon=file:cash icon.size=15 tone=accent click=CashOutButton\n" +
                    "frame bets x=206 y=6 w=268 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MinimumBetLabel x=214 y=29 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame minfld x=318 y=29 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MinimumBetText x=322 y=35 w=96 h=17 look=new font=10\n" +
                    "button editmin x=430 y=29 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMinimumBetButton\n" +
                    "put MaximumBetLabel x=214 y=65 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame maxfld x=318 y=65 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MaximumBetText x=322 y=71 w=96 h=17 look=new font=10\n" +
                    "button editmax x=430 y=65 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMaximumBetButton\n" +
                    "\n" +
                    "[eod_blackjackowner]\n" +
                    "# blackjack, the owner's side (same as the roulette's) (the owner panel; positions from the window's own top left).\n" +
                    "# Normal height: box edge lines at x 7..484 (eod.blackjackowner.x=7 / .w=-24, .top=-35, .bottom=-26), wells y 6..116.\n" +
                    "# Left: the cash in the table and the game's deposit / withdraw question. Right: the smallest and biggest bet, each\n" +
                    "# with the game's \"edit\" (it asks for the amount and explains how much the table must hold).\n" +
                    "set on=1\n" +
                    "hide CashOutButtonSeat\n" +
                    "hide MachineBalanceTextBack\n" +
                    "hide MinimumBetTextBack\n" +
                    "hide MaximumBetTextBack\n" +
                    "hide EditMinimumBetButtonSeat\n" +
                    "hide EditMaximumBetButtonSeat\n" +
                    "hide PellenorDeposit\n" +
                    "hide PellenorWithdraw\n" +
                    "frame cash x=18 y=6 w=180 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MachineBalanceLabel x=26 y=14 w=164 h=20 color=dim align=lm shadow=0 font=9\n" +
                    "frame cashfld x=26 y=42 w=164 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MachineBalanceText x=30 y=48 w=156 h=17 look=new font=10\n" +
                    "button cashout x=26 y=80 w=164 h=28 r=7 font=9 text=\"Deposit / Withdraw\" icon=file:cash icon.size=15 tone=accent click=CashOutButton\n" +
                    "frame bets x=206 y=6 w=268 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MinimumBetLabel x=214 y=29 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame minfld x=318 y=29 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MinimumBetText x=322 y=35 w=96 h=17 look=new font=10\n" +
                    "button editmin x=430 y=29 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMinimumBetButton\n" +
                    "put MaximumBetLabel x=214 y=65 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame maxfld x=318 y=65 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MaximumBetText x=322 y=71 w=96 h=17 look=new font=10\n" +
                    "button editmax x=430 y=65 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMaximumBetButton\n" +
                    "\n" +
                    "[eod_blackjack]\n" +
                    "# blackjack, player side (inside the object window box). Positions from the window's own top left.\n" +
                    "# Two panels high: box edge lines at x 7..576 (eod.blackjack.x=7 / .w=68, .top=-7, .bottom=49), wells y 86..399.\n" +
                    "# Top: the dealer (left) and the four seats (face, bet under it, cards, their total). Bottom: my chips and bet\n" +
                    "# (left), my hand(s) (the game lays them out from MainCardBack, an invisible place now), Hit / Stand / Double / Split.\n" +
                    "set on=1\n" +
                    "hide EODTallBack\n" +
                    "hide EODTallBackEnd\n" +
                    "hide playerPos1\n" +
                    "hide playerPos2\n" +
                    "hide playerPos3\n" +
                    "hide playerPos4\n" +
                    "hide Player1BetBack\n" +
                    "hide Player2BetBack\n" +
                    "hide Player3BetBack\n" +
                    "hide Player4BetBack\n" +
                    "hide Player1TotalBack\n" +
                    "hide Player2TotalBack\n" +
                    "hide Player3TotalBack\n" +
                    "hide Player4TotalBack\n" +
                    "hide DealerPos\n" +
                    "hide DealerBetBack\n" +
                    "hide DealerTotalBack\n" +
                    "hide BtnDoubleBack\n" +
                    "hide BtnSplitBack\n" +
                    "hide BtnBetBack\n" +
                    "hide betEntryBox\n" +
                    "# the dealer\n" +
                    "frame dealer x=18 y=86 w=162 h=132 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put DealerHead x=26 y=94\n" +
                    "put DealerBetAmount x=60 y=100 w=112 h=17 look=new font=9\n" +
                    "put DealerCardContainer x=26 y=130\n" +
                    "put DealerCardTotal x=146 y=134 w=26 h=20 color=text align=rm shadow=0 font=10\n" +
                    "# seats 1 and 2 (top), 3 and 4 (bottom)\n" +
                    "frame seat1 x=188 y=86 w=185 h=62 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player1Head x=196 y=94\n" +
                    "put Player1BetAmount x=192 y=124 w=36 h=16 color=dim align=cm shadow=0 font=8\n" +
                    "put Player1CardContainer x=232 y=94\n" +
                    "put Player1CardTotal x=339 y=94 w=26 h=20 color=text align=rm shadow=0 font=10\n" +
                    "put Player1SplitLetter x=339 y=114 w=26 h=16 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat2 x=381 y=86 w=185 h=62 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player2Head x=389 y=94\n" +
                    "put Player2BetAmount x=385 y=124 w=36 h=16 color=dim align=cm shadow=0 font=8\n" +
                    "put Player2CardContainer x=425 y=94\n" +
                    "put Player2CardTotal x=532 y=94 w=26 h=20 color=text align=rm shadow=0 font=10\n" +
                    "put Player2SplitLetter x=532 y=114 w=26 h=16 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat3 x=188 y=156 w=185 h=62 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player3Head x=196 y=164\n" +
                    "put Player3BetAmount x=192 y=194 w=36 h=16 color=dim align=cm shadow=0 font=8\n" +
                    "put Player3CardContainer x=232 y=164\n" +
                    "put Player3CardTotal x=339 y=164 w=26 h=20 color=text align=rm shadow=0 font=10\n" +
                    "put Player3SplitLetter x=339 y=184 w=26 h=16 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat4 x=381 y=156 w=185 h=62 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player4Head x=389 y=164\n" +
                    "put Player4BetAmount x=385 y=194 w=36 h=16 color=dim align=cm shadow=0 font=8\n" +
                    "put Player4CardContainer x=425 y=164\n" +
                    "put Player4CardTotal x=532 y=164 w=26 h=20 color=text align=rm shadow=0 font=10\n" +
                    "put Player4SplitLetter x=532 y=184 w=26 h=16 color=dim align=rm shadow=0 font=8\n" +
                    "# my chips and my bet\n" +
                    "frame chips x=18 y=226 w=162 h=173 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put btnChip1 x=49 y=236\n" +
                    "put btnChip2 x=83 y=236\n" +
                    "put btnChip3 x=117 y=236\n" +
                    "put btnChip4 x=66 y=268\n" +
                    "put btnChip5 x=100 y=268\n" +
                    "put labelTotalBet x=26 y=304 w=146 h=16 color=dim align=lm shadow=0 font=9\n" +
                    "frame betfld x=26 y=324 w=146 h=28 r=6 fill=inset edge=edge a=1 block=0 with=EODTallBack\n" +
                    "label betsign x=34 y=324 w=14 h=28 text=\"$\" color=text align=lm font=10 with=EODTallBack\n" +
                    "put TotalBetEntry x=48 y=330 w=116 h=17 look=new font=10\n" +
                    "button bet x=26 y=360 w=146 h=28 r=7 font=9 text=\"Place bet\" icon=file:check icon.size=15 tone=accent click=btnBet\n" +
                    "put InsuredLabel x=26 y=304 w=146 h=16 color=accent align=rm shadow=0 font=9\n" +
                    "# my hand(s)\n" +
                    "frame hand x=188 y=226 w=378 h=121 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put MainCardBack x=196 y=234\n" +
                    "# what I can do\n" +
                    "frame acts x=188 y=355 w=378 h=44 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "button hit x=196 y=363 w=84 h=28 r=7 font=9 text=\"Hit\" click=btnHit\n" +
                    "button stand x=288 y=363 w=84 h=28 r=7 font=9 text=\"Stand\" click=btnStand\n" +
                    "button dbl x=380 y=363 w=84 h=28 r=7 font=9 text=\"Double down\" click=btnDouble\n" +
                    "button split x=472 y=363 w=84 h=28 r=7 font=9 text=\"Split\" click=btnSplit\n" +
                    "\n" +
                    "[eod_holdemowner]\n" +
                    "# hold'em, the owner's side (like the roulette's, with a third row: the biggest side bet) (the owner panel; positions from the window's own top left).\n" +
                    "# Normal height: box edge lines at x 7..484 (eod.holdemowner.x=7 / .w=-24, .top=-35, .bottom=-26), wells y 6..116.\n" +
                    "# Left: the cash in the table and the game's deposit / withdraw question. Right: the smallest and biggest bet, each\n" +
                    "# with the game's \"edit\" (it asks for the amount and explains how much the table must hold).\n" +
                    "set on=1\n" +
                    "hide CashOutButtonSeat\n" +
                    "hide MachineBalanceTextBack\n" +
                    "hide MinimumBetTextBack\n" +
                    "hide MaximumBetTextBack\n" +
                    "hide EditMinimumBetButtonSeat\n" +
                    "hide EditMaximumBetButtonSeat\n" +
                    "hide MaximumSideBetTextBack\n" +
                    "hide EditMaximumSideBetButtonSeat\n" +
                    "hide PellenorDeposit\n" +
                    "hide PellenorWithdraw\n" +
                    "frame cash x=18 y=6 w=180 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MachineBalanceLabel x=26 y=14 w=164 h=20 color=dim align=lm shadow=0 font=9\n" +
                    "frame cashfld x=26 y=42 w=164 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MachineBalanceText x=30 y=48 w=156 h=17 look=new font=10\n" +
                    "button cashout x=26 y=80 w=164 h=28 r=7 font=9 text=\"Deposit / Withdraw\" icon=file:cash icon.size=15 tone=accent click=CashOutButton\n" +
                    "frame bets x=206 y=6 w=268 h=110 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put MinimumBetLabel x=214 y=14 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame minfld x=318 y=14 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MinimumBetText x=322 y=20 w=96 h=17 look=new font=10\n" +
                    "button editmin x=430 y=14 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMinimumBetButton\n" +
                    "put MaximumBetLabel x=214 y=50 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame maxfld x=318 y=50 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MaximumBetText x=322 y=56 w=96 h=17 look=new font=10\n" +
                    "button editmax x=430 y=50 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMaximumBetButton\n" +
                    "put MaximumSideBetLabel x=214 y=86 w=96 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "frame sidefld x=318 y=86 w=104 h=28 r=6 fill=inset edge=edge a=1 block=0\n" +
                    "put MaximumSideBetText x=322 y=92 w=96 h=17 look=new font=10\n" +
                    "button editside x=430 y=86 w=36 h=28 r=7 icon=file:pencil icon.size=15 click=EditMaximumSideBetButton\n" +
                    "\n" +
                    "[eod_holdem]\n" +
                    "# hold'em (casino), player side (inside the object window box). Positions from the window's own top left.\n" +
                    "# Two panels high: box edge lines at x 7..532 (eod.holdem.x=7 / .w=24, .top=-7, .bottom=44), wells y 86..394. \n" +
                    "# Top: the four seats (face, two cards, ante and side bet under). Middle: the dealer, the five table cards.\n" +
                    "# Bottom: my ante and side bet (word, help, amount, clear, chips), my two cards, Place Bet / Call / Fold.\n" +
                    "set on=1\n" +
                    "hide EODTallBack\n" +
                    "hide EODTallBackEnd\n" +
                    "hide LeftDivider\n" +
                    "hide MiddleDivider\n" +
                    "hide RightDivider\n" +
                    "hide Player1AnteBetBack\n" +
                    "hide Player2AnteBetBack\n" +
                    "hide Player3AnteBetBack\n" +
                    "hide Player4AnteBetBack\n" +
                    "hide Player1SideBetBack\n" +
                    "hide Player2SideBetBack\n" +
                    "hide Player3SideBetBack\n" +
                    "hide Player4SideBetBack\n" +
                    "hide DealerBetBack\n" +
                    "hide AnteBetBack\n" +
                    "hide SideBetBack\n" +
                    "hide CallButtonBack\n" +
                    "hide CallAndFoldHelpButtonBack\n" +
                    "hide ClearAnteBetButtonBack\n" +
                    "hide ClearSideBetButtonBack\n" +
                    "hide FoldButtonBack\n" +
                    "hide HelpAnteBetButtonBack\n" +
                    "hide HelpSideBetButtonBack\n" +
                    "hide SubmitBetsButtonBack\n" +
                    "# the four seats\n" +
                    "frame seat1 x=18 y=86 w=120 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player1Head x=26 y=94\n" +
                    "put Player1CardsContainer x=62 y=92\n" +
                    "put Player1AnteBetLabel x=26 y=138 w=50 h=14 color=dim align=lm shadow=0 font=8\n" +
                    "put Player1SideBetLabel x=78 y=138 w=52 h=14 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat2 x=146 y=86 w=120 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player2Head x=154 y=94\n" +
                    "put Player2CardsContainer x=190 y=92\n" +
                    "put Player2AnteBetLabel x=154 y=138 w=50 h=14 color=dim align=lm shadow=0 font=8\n" +
                    "put Player2SideBetLabel x=206 y=138 w=52 h=14 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat3 x=274 y=86 w=120 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player3Head x=282 y=94\n" +
                    "put Player3CardsContainer x=318 y=92\n" +
                    "put Player3AnteBetLabel x=282 y=138 w=50 h=14 color=dim align=lm shadow=0 font=8\n" +
                    "put Player3SideBetLabel x=334 y=138 w=52 h=14 color=dim align=rm shadow=0 font=8\n" +
                    "frame seat4 x=402 y=86 w=120 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put Player4Head x=410 y=94\n" +
                    "put Player4CardsContainer x=446 y=92\n" +
                    "put Player4AnteBetLabel x=410 y=138 w=50 h=14 color=dim align=lm shadow=0 font=8\n" +
                    "put Player4SideBetLabel x=462 y=138 w=52 h=14 color=dim align=rm shadow=0 font=8\n" +
                    "# the dealer and the table's five cards (our sunk places show where they go)\n" +
                    "frame dealer x=18 y=168 w=180 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put DealerHead x=26 y=176\n" +
                    "put DealerCardsContainer x=62 y=174\n" +
                    "put DealerBetAmount x=26 y=220 w=164 h=17 look=new font=8\n" +
                    "frame table x=206 y=168 w=316 h=74 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "frame slot1 x=243 y=180 w=35 h=50 r=4 fill=inset edge=edge a=0.9 block=0 with=EODTallBack\n" +
                    "frame slot2 x=295 y=180 w=35 h=50 r=4 fill=inset edge=edge a=0.9 block=0 with=EODTallBack\n" +
                    "frame slot3 x=346 y=180 w=35 h=50 r=4 fill=inset edge=edge a=0.9 block=0 with=EODTallBack\n" +
                    "frame slot4 x=397 y=180 w=35 h=50 r=4 fill=inset edge=edge a=0.9 block=0 with=EODTallBack\n" +
                    "frame slot5 x=448 y=180 w=35 h=50 r=4 fill=inset edge=edge a=0.9 block=0 with=EODTallBack\n" +
                    "put CommunityHand x=242 y=179\n" +
                    "# my bets\n" +
                    "frame bets x=18 y=250 w=210 h=144 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put AnteBetLabel x=26 y=258 w=64 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "button anthelp x=90 y=263 w=18 h=18 r=5 flat=1 icon=file:help icon.size=14 click=HelpAnteBetButton\n" +
                    "frame antefld x=112 y=258 w=76 h=28 r=6 fill=inset edge=edge a=1 block=0 with=EODTallBack\n" +
                    "label antsign x=118 y=258 w=12 h=28 text=\"$\" color=text align=lm font=10 with=EODTallBack\n" +
                    "put AnteBet x=128 y=264 w=56 h=17 look=new font=10\n" +
                    "button antclr x=192 y=258 w=28 h=28 r=7 icon=file:backspace icon.size=14 click=ClearAnteBetButton\n" +
                    "put Ante1ChipButton x=39 y=292\n" +
                    "put Ante5ChipButton x=73 y=292\n" +
                    "put Ante10ChipButton x=107 y=292\n" +
                    "put Ante25ChipButton x=141 y=292\n" +
                    "put Ante100ChipButton x=175 y=292\n" +
                    "put SideBetLabel x=26 y=326 w=64 h=28 color=dim align=lm shadow=0 font=9\n" +
                    "button sidhelp x=90 y=331 w=18 h=18 r=5 flat=1 icon=file:help icon.size=14 click=HelpSideBetButton\n" +
                    "frame sidefld x=112 y=326 w=76 h=28 r=6 fill=inset edge=edge a=1 block=0 with=EODTallBack\n" +
                    "label sidsign x=118 y=326 w=12 h=28 text=\"$\" color=text align=lm font=10 with=EODTallBack\n" +
                    "put SideBet x=128 y=332 w=56 h=17 look=new font=10\n" +
                    "button sidclr x=192 y=326 w=28 h=28 r=7 icon=file:backspace icon.size=14 click=ClearSideBetButton\n" +
                    "put Side1ChipButton x=39 y=360\n" +
                    "put Side5ChipButton x=73 y=360\n" +
                    "put Side10ChipButton x=107 y=360\n" +
                    "put Side25ChipButton x=141 y=360\n" +
                    "put Side100ChipButton x=175 y=360\n" +
                    "# my two cards\n" +
                    "frame mine x=236 y=250 w=173 h=144 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "put MyCardHand x=244 y=269\n" +
                    "# what I can do\n" +
                    "frame acts x=417 y=250 w=105 h=144 r=8 fill=inset edge=none a=0.55 block=0 with=EODTallBack\n" +
                    "button submit x=425 y=258 w=89 h=28 r=7 font=9 text=\"Place Bet\" icon=file:check icon.size=14 tone=accent click=SubmitBetsButton\n" +
                    "button call x=425 y=294 w=89 h=28 r=7 font=9 text=\"Call\" click=CallButton\n" +
                    "button fold x=425 y=330 w=89 h=28 r=7 font=9 text=\"Fold\" click=FoldButton\n" +
                    "button cfhelp x=460 y=366 w=18 h=18 r=5 flat=1 icon=file:help icon.size=14 click=CallAndFoldHelpButton\n" +
                    "\n" +
                    "[eod_signs]\n" +
                    "# signs (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Tall window: box edge lines at x 7..484 (eod.signs.x=7 / .w=-24, .top=-35, .bottom=-16), wells y 6..146.\n" +
                    "# Owner: left the two modes (the chosen one lit), right the sign's text or who may read / write it.\n" +
                    "# Everybody else: only the text (read only, or to write when allowed).\n" +
                    "set on=1\n" +
                    "hide OwnerWriteTextSubpanel\n" +
                    "hide WriteTextSubpanel\n" +
                    "hide ReadTextSubpanel\n" +
                    "hide OwnerPermissionsSubpanel\n" +
                    "hide TextRRoommates\n" +
                    "hide TextRFriends\n" +
                    "hide TextRVisitors\n" +
                    "hide TextWRoommates\n" +
                    "hide TextWFriends\n" +
                    "hide TextWVisitors\n" +
                    "# owner: modes\n" +
                    "frame modes x=18 y=6 w=146 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=OwnerPermissionsButton\n" +
                    "button mtext x=26 y=14 w=130 h=28 r=7 font=9 text=\"Edit sign text\" icon=file:pencil icon.size=15 click=OwnerWriteTextButton\n" +
                    "button mperm x=26 y=50 w=130 h=28 r=7 font=9 text=\"Permissions\" icon=file:users icon.size=15 click=OwnerPermissionsButton\n" +
                    "frame owner x=172 y=6 w=302 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=OwnerPermissionsButton\n" +
                    "put OwnerWriteTextBox x=180 y=14 w=272 h=124 look=new wheel=1 font=10\n" +
                    "# owner: who may read (left) and write (right); lit = allowed\n" +
                    "put TextRead x=180 y=14 w=136 h=20 color=dim align=lm shadow=0 font=9\n" +
                    "button rroom x=180 y=42 w=136 h=28 r=7 font=9 text=\"Roommates\" click=RoommateReadCheckButton\n" +
                    "button rfrnd x=180 y=76 w=136 h=28 r=7 font=9 text=\"Friends\" click=FriendReadCheckButton\n" +
                    "button rvist x=180 y=110 w=136 h=28 r=7 font=9 text=\"Visitors\" click=VisitorReadCheckButton\n" +
                    "put TextWrite x=330 y=14 w=136 h=20 color=dim align=lm shadow=0 font=9\n" +
                    "button wroom x=330 y=42 w=136 h=28 r=7 font=9 text=\"Roommates\" click=RoommateWriteCheckButton\n" +
                    "button wfrnd x=330 y=76 w=136 h=28 r=7 font=9 text=\"Friends\" click=FriendWriteCheckButton\n" +
                    "button wvist x=330 y=110 w=136 h=28 r=7 font=9 text=\"Visitors\" click=VisitorWriteCheckButton\n" +
                    "# everybody else: the text\n" +
                    "frame read x=18 y=6 w=456 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=ReadTextBox\n" +
                    "put ReadTextBox x=26 y=14 w=426 h=124 look=new wheel=1 font=10\n" +
                    "frame write x=18 y=6 w=456 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=WriteTextBox\n" +
                    "put WriteTextBox x=26 y=14 w=426 h=124 look=new wheel=1 font=10\n" +
                    "\n" +
                    "[eod_dance]\n" +
                    "# dance floor (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..540 (eod.dance.x / .w; tall window), wells y 6..146. Left: the 24 moves (our tiles, the game's pose of each move in one colour,\n" +
                    "# name on mouse over). Right: dance to the music (the game picks the move).\n" +
                    "set on=1\n" +
                    "hide UIBackground\n" +
                    "hide Dance001Button\n" +
                    "hide Dance002Button\n" +
                    "hide Dance003Button\n" +
                    "hide Dance004Button\n" +
                    "hide Dance005Button\n" +
                    "hide Dance006Button\n" +
                    "hide Dance007Button\n" +
                    "hide Dance008Button\n" +
                    "hide Dance009Button\n" +
                    "hide Dance010Button\n" +
                    "hide Dance011Button\n" +
                    "hide Dance012Button\n" +
                    "hide Dance013Button\n" +
                    "hide Dance014Button\n" +
                    "hide Dance015Button\n" +
                    "hide Dance016Button\n" +
                    "hide Dance017Button\n" +
                    "hide Dance018Button\n" +
                    "hide Dance019Button\n" +
                    "hide Dance020Button\n" +
                    "hide Dance021Button\n" +
                    "hide Dance022Button\n" +
                    "hide Dance023Button\n" +
                    "hide Dance024Button\n" +
                    "hide DanceToMusicButton\n" +
                    "frame moves x=18 y=6 w=332 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorMove1 x=26 y=18\n" +
                    "put PellenorMove2 x=66 y=18\n" +
                    "put PellenorMove3 x=106 y=18\n" +
                    "put PellenorMove4 x=146 y=18\n" +
                    "put PellenorMove5 x=186 y=18\n" +
                    "put PellenorMove6 x=226 y=18\n" +
                    "put PellenorMove7 x=266 y=18\n" +
                    "put PellenorMove8 x=306 y=18\n" +
                    "put PellenorMove9 x=26 y=58\n" +
                    "put PellenorMove10 x=66 y=58\n" +
                    "put PellenorMove11 x=106 y=58\n" +
                    "put PellenorMove12 x=146 y=58\n" +
                    "put PellenorMove13 x=186 y=58\n" +
                    "put PellenorMove14 x=226 y=58\n" +
                    "put PellenorMove15 x=266 y=58\n" +
                    "put PellenorMove16 x=306 y=58\n" +
                    "put PellenorMove17 x=26 y=98\n" +
                    "put PellenorMove18 x=66 y=98\n" +
                    "put PellenorMove19 x=106 y=98\n" +
                    "put PellenorMove20 x=146 y=98\n" +
                    "put PellenorMove21 x=186 y=98\n" +
                    "put PellenorMove22 x=226 y=98\n" +
                    "put PellenorMove23 x=266 y=98\n" +
                    "put PellenorMove24 x=306 y=98\n" +
                    "frame music x=358 y=6 w=172 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button tomusic x=366 y=58 w=156 h=36 r=8 tone=accent icon=file:music text=\"Dance to the Music\" click=DanceToMusicButton\n" +
                    "\n" +
                    "[eod_paper]\n" +
                    "# paper chase (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..484 (eod.paper.x / .w), wells y 6..126 (this window is lower: long tips). Left: the three letters to pick (greyed while\n" +
                    "# there is nothing to pick). Right: the three places (Body, Mech, Logic): face, skill, the letter picked now (none for an empty place),\n" +
                    "# and the last guess (how many were right on top).\n" +
                    "set on=1\n" +
                    "hide background\n" +
                    "hide AButton\n" +
                    "hide BButton\n" +
                    "hide CButton\n" +
                    "frame letters x=18 y=6 w=176 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button pa x=26 y=42 w=48 h=48 r=10 tone=accent text=\"A\" font=16 click=AButton\n" +
                    "button pb x=82 y=42 w=48 h=48 r=10 tone=accent text=\"B\" font=16 click=BButton\n" +
                    "button pc x=138 y=42 w=48 h=48 r=10 tone=accent text=\"C\" font=16 click=CButton\n" +
                    "frame places x=202 y=6 w=272 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put kPrevText x=300 y=8 w=104 h=16 look=new font=9 color=dim align=rm\n" +
                    "put kPrevCorrect x=410 y=8 w=56 h=16 look=new font=9 color=dim align=cm\n" +
                    "put PersonBG1 x=210 y=26\n" +
                    "put labelStation1 x=246 y=26 w=118 h=28 look=new font=10 align=lm\n" +
                    "frame cur1 x=372 y=26 w=28 h=28 r=6 look=tile block=0 with=kLetterEntryBody\n" +
                    "put kLetterEntryBody x=372 y=26 w=28 h=28 look=new font=12 align=cm\n" +
                    "put kLetterPrevBody x=410 y=26 w=56 h=28 look=new font=10 color=dim align=cm\n" +
                    "put PersonBG2 x=210 y=58\n" +
                    "put labelStation2 x=246 y=58 w=118 h=28 look=new font=10 align=lm\n" +
                    "frame cur2 x=372 y=58 w=28 h=28 r=6 look=tile block=0 with=kLetterEntryMech\n" +
                    "put kLetterEntryMech x=372 y=58 w=28 h=28 look=new font=12 align=cm\n" +
                    "put kLetterPrevMech x=410 y=58 w=56 h=28 look=new font=10 color=dim align=cm\n" +
                    "put PersonBG3 x=210 y=90\n" +
                    "put labelStation3 x=246 y=90 w=118 h=28 look=new font=10 align=lm\n" +
                    "frame cur3 x=372 y=90 w=28 h=28 r=6 look=tile block=0 with=kLetterEntryLogic\n" +
                    "put kLetterEntryLogic x=372 y=90 w=28 h=28 look=new font=12 align=cm\n" +
                    "put kLetterPrevLogic x=410 y=90 w=56 h=28 look=new font=10 color=dim align=cm\n" +
                    "\n" +
                    "[eod_rack]\n" +
                    "# clothes rack, customer (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 8..600 (eod.rack.x / .w), wells y 6..163. Left: the rack name, arrow | eight outfits with their prices (red: too dear) | arrow,\n" +
                    "# the page slider (more than one page). Right: try on, purchase (greyed: nothing chosen, not for him, too dear).\n" +
                    "set on=1\n" +
                    "hide controlBackground\n" +
                    "hide btnTryOn\n" +
                    "hide btnPurchase\n" +
                    "frame outfits x=18 y=6 w=444 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put RackName x=26 y=12 w=428 h=18 look=new font=10\n" +
                    "put PellenorPrev x=26 y=34\n" +
                    "put OutfitBrowser x=46 y=34\n" +
                    "put PellenorNext x=434 y=34\n" +
                    "put Outfit1Price x=50 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit2Price x=98 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit3Price x=146 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit4Price x=194 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit5Price x=242 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit6Price x=290 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit7Price x=338 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit8Price x=386 y=114 w=44 h=18 look=new font=8 align=cm\n" +
                    "put PellenorSlider x=122 y=140\n" +
                    "frame act x=470 y=6 w=120 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button tryon x=478 y=14 w=104 h=28 r=7 font=9 text=\"Try On\" icon=file:hanger icon.size=15 click=btnTryOn\n" +
                    "button buy x=478 y=50 w=104 h=28 r=7 font=9 text=\"Purchase\" icon=file:shopping-cart icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=btnPurchase\n" +
                    "\n" +
                    "[eod_rackowner]\n" +
                    "# clothes rack, owner (since pellenor-428 racks sell the game's whole catalogue; no stocking). One box like the shopper's:\n" +
                    "# the rack name to type, arrow | every outfit with the price shoppers pay (\"Hidden\" if hidden) | arrow, the page slider.\n" +
                    "# Right: hide the chosen outfit from shoppers (lit = hidden, click again to sell it), his share in percent (0..100).\n" +
                    "set on=1\n" +
                    "hide OwnerBackground\n" +
                    "hide controlBackground\n" +
                    "hide btnStock\n" +
                    "hide btnDelete\n" +
                    "hide btnMale\n" +
                    "hide btnFemale\n" +
                    "hide OutfitBrowserOwner\n" +
                    "hide PellenorPrev2\n" +
                    "hide PellenorNext2\n" +
                    "frame outfits x=18 y=6 w=444 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "frame namef x=26 y=10 w=428 h=22 r=6 fill=body edge=edge block=0\n" +
                    "put RackName x=32 y=12 w=416 h=18 look=new font=10\n" +
                    "put PellenorPrev x=26 y=36\n" +
                    "put OutfitBrowser x=46 y=36\n" +
                    "put PellenorNext x=434 y=36\n" +
                    "put Outfit1Price x=50 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit2Price x=98 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit3Price x=146 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit4Price x=194 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit5Price x=242 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit6Price x=290 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit7Price x=338 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put Outfit8Price x=386 y=116 w=44 h=18 look=new font=8 align=cm\n" +
                    "put PellenorSlider x=122 y=141\n" +
                    "frame act x=470 y=6 w=120 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorHide x=478 y=14\n" +
                    "label share x=478 y=50 w=104 h=16 text=\"Your share\" font=9 color=dim align=lm with=PellenorPctBox\n" +
                    "frame pctf x=478 y=68 w=60 h=24 r=6 fill=body edge=edge block=0 with=PellenorPctBox\n" +
                    "put PellenorPctBox x=480 y=69 w=56 h=22 look=new font=10 align=cm\n" +
                    "label pcts x=542 y=68 w=40 h=24 text=\"%\" font=10 color=dim align=lm with=PellenorPctBox\n" +
                    "\n" +
                    "\n" +
                    "[eod_scoreboard]\n" +
                    "# scoreboard (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..484 (eod.scoreboard.x / .w), wells y 6..126 (this window is low). Each team: its colour (click: pick another in the\n" +
                    "# middle; lit while picking), the score to type, minus / plus. Middle: the 8 colours while picking, otherwise \":\".\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide ColorSelector\n" +
                    "hide ColorLHS\n" +
                    "hide ColorRHS\n" +
                    "hide SpinnerIncreaseLHS\n" +
                    "hide SpinnerDecreaseLHS\n" +
                    "hide SpinnerIncreaseRHS\n" +
                    "hide SpinnerDecreaseRHS\n" +
                    "hide ColorRed\n" +
                    "hide ColorBlue\n" +
                    "hide ColorYellow\n" +
                    "hide ColorGreen\n" +
                    "hide ColorOrange\n" +
                    "hide ColorPurple\n" +
                    "hide ColorWhite\n" +
                    "hide ColorBlack\n" +
                    "frame teamL x=18 y=6 w=160 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorTeamL x=26 y=14\n" +
                    "frame scoreL x=26 y=48 w=144 h=40 r=8 fill=body edge=edge block=0 with=ScoreTextEntryLHS\n" +
                    "put ScoreTextEntryLHS x=30 y=50 w=136 h=36 look=new font=22 align=cm\n" +
                    "button decL x=26 y=94 w=70 h=24 r=7 icon=file:minus icon.size=16 click=SpinnerDecreaseLHS\n" +
                    "button incL x=100 y=94 w=70 h=24 r=7 icon=file:plus icon.size=16 click=SpinnerIncreaseLHS\n" +
                    "frame teamR x=314 y=6 w=160 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorTeamR x=322 y=14\n" +
                    "frame scoreR x=322 y=48 w=144 h=40 r=8 fill=body edge=edge block=0 with=ScoreTextEntryRHS\n" +
                    "put ScoreTextEntryRHS x=326 y=50 w=136 h=36 look=new font=22 align=cm\n" +
                    "button decR x=322 y=94 w=70 h=24 r=7 icon=file:minus icon.size=16 click=SpinnerDecreaseRHS\n" +
                    "button incR x=396 y=94 w=70 h=24 r=7 icon=file:plus icon.size=16 click=SpinnerIncreaseRHS\n" +
                    "frame mid x=186 y=6 w=120 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button cred x=194 y=13 w=50 h=22 r=6 swatch=E5484D icon=none click=ColorRed\n" +
                    "button cblue x=248 y=13 w=50 h=22 r=6 swatch=3E63DD icon=none click=ColorBlue\n" +
                    "button cyellow x=194 y=40 w=50 h=22 r=6 swatch=F5D90A icon=none click=ColorYellow\n" +
                    "button cgreen x=248 y=40 w=50 h=22 r=6 swatch=30A46C icon=none click=ColorGreen\n" +
                    "button corange x=194 y=67 w=50 h=22 r=6 swatch=F76808 icon=none click=ColorOrange\n" +
                    "button cpurple x=248 y=67 w=50 h=22 r=6 swatch=8E4EC6 icon=none click=ColorPurple\n" +
                    "button cwhite x=194 y=94 w=50 h=22 r=6 swatch=EDEEF0 icon=none click=ColorWhite\n" +
                    "button cblack x=248 y=94 w=50 h=22 r=6 swatch=1C2024 icon=none click=ColorBlack\n" +
                    "put PellenorVs x=226 y=46\n" +
                    "put Loading x=186 y=54 w=120 h=24 look=new font=10 align=cm\n" +
                    "\n" +
                    "\n" +
                    "[eod_trunk]\n" +
                    "# costume trunk (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 8..600 (eod.trunk.x / .w, like the dresser), wells y 6..163. Left: the chosen costume. Middle: arrow | costumes | arrow\n" +
                    "# (mouse wheel too). Right: change outfit (greyed until one is chosen).\n" +
                    "set on=1\n" +
                    "hide SubpanelBackground\n" +
                    "hide AcceptButton\n" +
                    "frame chosen x=18 y=6 w=92 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "frame chosent x=30 y=26 w=68 h=116 r=10 look=tile block=0\n" +
                    "put LargeThumbnail x=36 y=32\n" +
                    "frame costumes x=118 y=6 w=338 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorPrev x=126 y=10\n" +
                    "put CostumeOptions x=148 y=10\n" +
                    "put PellenorNext x=428 y=10\n" +
                    "# the page slider, centred under the costumes (hidden with one page)\n" +
                    "put PellenorSlider x=166 y=141\n" +
                    "frame act x=464 y=6 w=126 h=157 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button wear x=472 y=14 w=110 h=28 r=7 font=9 text=\"Change Outfit\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=AcceptButton\n" +
                    "\n" +
                    "[eod_war]\n" +
                    "# war game (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..540 (eod.war.x / .w, tall window), wells y 6..146. Left: the five pieces (greyed while you can't play; a lost one\n" +
                    "# stays greyed). Middle: blue and red player, the piece each played, the bar (who has more pieces left). Right: the round's result.\n" +
                    "set on=1\n" +
                    "hide MoveSelectionBkgnd\n" +
                    "hide ResultsBkgnd\n" +
                    "hide ResultVictoryImg\n" +
                    "hide ResultDefeatImg\n" +
                    "hide BlueMoveBorder\n" +
                    "hide RedMoveBorder\n" +
                    "hide MoveIconBlue\n" +
                    "hide MoveIconRed\n" +
                    "frame pieces x=18 y=6 w=200 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button p1 x=26 y=13 w=184 h=22 r=6 font=9 text=\"Artillery\" icon=file:bomb icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 click=ArtilleryButton\n" +
                    "button p2 x=26 y=39 w=184 h=22 r=6 font=9 text=\"Cavalry\" icon=file:chess-knight icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 click=CavalryButton\n" +
                    "button p3 x=26 y=65 w=184 h=22 r=6 font=9 text=\"Command\" icon=file:flag icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 click=CommandButton\n" +
                    "button p4 x=26 y=91 w=184 h=22 r=6 font=9 text=\"Infantry\" icon=file:sword icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 click=InfantryButton\n" +
                    "button p5 x=26 y=117 w=184 h=22 r=6 font=9 text=\"Intel\" icon=file:spy icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 click=IntelButton\n" +
                    "frame battle x=226 y=6 w=200 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put BluePlayerPos x=254 y=14\n" +
                    "label vs x=306 y=24 w=40 h=24 text=\"vs\" font=10 color=dim align=cm\n" +
                    "put RedPlayerPos x=358 y=14\n" +
                    "frame mvb x=254 y=66 w=40 h=40 r=8 look=tile block=0\n" +
                    "put PellenorMoveBlue x=261 y=73\n" +
                    "frame mvr x=358 y=66 w=40 h=40 r=8 look=tile block=0\n" +
                    "put PellenorMoveRed x=365 y=73\n" +
                    "put PellenorBarBlue x=242 y=124\n" +
                    "frame result x=434 y=6 w=96 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorResult x=434 y=61\n" +
                    "\n" +
                    "[eod_timer]\n" +
                    "# timer (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..484 (eod.timer.x / .w), wells y 6..126 (this window is low). Left: Stopwatch / Countdown (the one on is lit).\n" +
                    "# Middle: Countdown between rounds: minutes : seconds to type, up / down over and under each. Otherwise the big digits\n" +
                    "# (the same as on the timer). Right: Play / Pause (one button), Reset (while paused: ends the round; Countdown back to the\n" +
                    "# time picked, Stopwatch back to 00 : 00).\n" +
                    "set on=1\n" +
                    "hide SubpanelBackground\n" +
                    "hide SetTimerStaticText\n" +
                    "hide StopwatchStaticText\n" +
                    "hide CountdownStaticText\n" +
                    "frame mode x=18 y=6 w=132 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button sw x=26 y=14 w=116 h=48 r=7 font=10 text=\"Stopwatch\" icon=file:stopwatch icon.size=16 click=StopwatchButton\n" +
                    "button cd x=26 y=70 w=116 h=48 r=7 font=10 text=\"Countdown\" icon=file:hourglass icon.size=16 click=CountdownButton\n" +
                    "frame time x=158 y=6 w=176 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button mu x=166 y=14 w=68 h=24 r=7 icon=file:chevron-up icon.size=16 click=MinUpButton\n" +
                    "button su x=258 y=14 w=68 h=24 r=7 icon=file:chevron-up icon.size=16 click=SecUpButton\n" +
                    "frame minf x=166 y=44 w=68 h=44 r=8 fill=body edge=edge block=0 with=MinTextEntry\n" +
                    "put MinTextEntry x=170 y=46 w=60 h=40 look=new font=22 align=cm\n" +
                    "put ColonStaticText x=234 y=44 w=24 h=44 font=22 color=dim align=cm\n" +
                    "frame secf x=258 y=44 w=68 h=44 r=8 fill=body edge=edge block=0 with=SecTextEntry\n" +
                    "put SecTextEntry x=262 y=46 w=60 h=40 look=new font=22 align=cm\n" +
                    "button md x=166 y=94 w=68 h=24 r=7 icon=file:chevron-down icon.size=16 click=MinDownButton\n" +
                    "button sd x=258 y=94 w=68 h=24 r=7 icon=file:chevron-down icon.size=16 click=SecDownButton\n" +
                    "put PellenorRunning x=158 y=51 w=176 h=30\n" +
                    "frame run x=342 y=6 w=132 h=120 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "button play x=350 y=14 w=116 h=48 r=7 font=10 text=\"Play\" icon=file:player-play icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PlayButton\n" +
                    "button pause x=350 y=14 w=116 h=48 r=7 font=10 text=\"Pause\" icon=file:player-pause icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PauseButton\n" +
                    "button reset x=350 y=70 w=116 h=48 r=7 font=10 text=\"Reset\" icon=file:rotate icon.size=16 click=PellenorReset\n" +
                    "\n" +
                    "[eod_card]\n" +
                    "# draw a card (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..598 (eod.card.x / .w, tall window), wells y 6..146.\n" +
                    "# Owner (manage): left Cards / Game info / New card (the one open is lit). Middle what is open: the cards (double-click one\n" +
                    "# to change it), one card (its text, how many copies of it are in the deck), or the game's name, rules and counts.\n" +
                    "# Right: Save / Delete (greyed when they do nothing), the previous / next card while one card is open.\n" +
                    "# Draw: the card drawn. Game info (read): name, rules and counts across the whole box (PellenorInfoMode).\n" +
                    "set on=1\n" +
                    "hide SelectCardBack\n" +
                    "hide ManageGameBack\n" +
                    "hide EditCardBack\n" +
                    "hide NewCardBack\n" +
                    "hide ViewDrawInfoBack\n" +
                    "hide SelectCardText\n" +
                    "hide UniqueCardsText\n" +
                    "hide NumCardsText\n" +
                    "hide UniqueCardsTextEdit\n" +
                    "hide NumCardsTextEdit\n" +
                    "hide BetterLabel\n" +
                    "# owner: what to open\n" +
                    "frame modes x=18 y=6 w=120 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=EditCardBtn\n" +
                    "button bcards x=26 y=14 w=104 h=28 r=7 font=9 text=\"Cards\" icon=file:cards icon.size=15 click=EditCardBtn\n" +
                    "button bgame x=26 y=50 w=104 h=28 r=7 font=9 text=\"Game info\" icon=file:info-circle icon.size=15 click=EditGameBtn\n" +
                    "button bnew x=26 y=86 w=104 h=28 r=7 font=9 text=\"New card\" icon=file:plus icon.size=15 click=NewCardBtn\n" +
                    "frame mid x=146 y=6 w=336 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=EditCardBtn\n" +
                    "frame acts x=490 y=6 w=100 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=EditCardBtn\n" +
                    "button save x=498 y=14 w=84 h=28 r=7 font=9 text=\"Save\" icon=file:device-floppy icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 ghost=1 when=BetterLabel click=SaveBtn\n" +
                    "button del x=498 y=50 w=84 h=28 r=7 font=9 text=\"Delete\" icon=file:trash icon.size=15 ghost=1 when=BetterLabel click=DeleteBtn\n" +
                    "button prev x=498 y=110 w=40 h=28 r=7 icon=file:chevron-left icon.size=16 click=EditCardPrevBtn\n" +
                    "button next x=542 y=110 w=40 h=28 r=7 icon=file:chevron-right icon.size=16 click=EditCardNextBtn\n" +
                    "# the cards\n" +
                    "put PellenorHint x=154 y=12 w=320 h=22\n" +
                    "frame listf x=154 y=36 w=320 h=102 r=8 fill=body edge=edge block=0 with=SelectCardList\n" +
                    "put SelectCardList x=162 y=41 w=294 h=92 row=18\n" +
                    "put PellenorCardSlider x=462 y=42 h=90 look=new\n" +
                    "# one card (a new one in the same place)\n" +
                    "frame cardf x=154 y=14 w=320 h=90 r=8 fill=body edge=edge block=0 with=EditCardTextEdit\n" +
                    "put EditCardTextEdit x=162 y=19 w=296 h=80 look=new font=10\n" +
                    "frame newf x=154 y=14 w=320 h=90 r=8 fill=body edge=edge block=0 with=NewCardTextEdit\n" +
                    "put NewCardTextEdit x=162 y=19 w=296 h=80 look=new font=10\n" +
                    "put DrawChancesText x=154 y=112 w=196 h=26 font=9 color=dim align=lm shadow=0\n" +
                    "button cminus x=356 y=112 w=28 h=26 r=7 icon=file:minus icon.size=14 click=SpinnerMinusBtn\n" +
                    "frame copf x=388 y=112 w=54 h=26 r=7 fill=body edge=edge block=0 with=NumDrawChancesTextEdit\n" +
                    "put NumDrawChancesTextEdit x=392 y=115 w=46 h=20 look=new font=10 align=cm\n" +
                    "button cplus x=446 y=112 w=28 h=26 r=7 icon=file:plus icon.size=14 click=SpinnerPlusBtn\n" +
                    "# the game: name, rules, counts (while only read: across the whole box)\n" +
                    "frame infof x=18 y=6 w=572 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorInfoMode\n" +
                    "frame titlef x=154 y=14 w=320 h=26 r=7 fill=body edge=edge block=0 with=ManageGameTitleTextEdit alt=PellenorInfoMode x.alt=-3000\n" +
                    "put ManageGameTitleTextEdit x=162 y=17 w=304 h=20 look=new font=10 alt=PellenorInfoMode x.alt=30 y.alt=14 w.alt=548 h.alt=24 font.alt=12\n" +
                    "frame descf x=154 y=46 w=320 h=58 r=8 fill=body edge=edge block=0 with=ManageGameDescripTextEdit alt=PellenorInfoMode x.alt=-3000\n" +
                    "put ManageGameDescripTextEdit x=162 y=50 w=296 h=50 look=new wheel=1 font=9 alt=PellenorInfoMode x.alt=30 y.alt=42 w.alt=544 h.alt=66\n" +
                    "put PellenorCounts x=154 y=112 w=320 h=26 alt=PellenorInfoMode x.alt=30 y.alt=114 w.alt=548\n" +
                    "# the card drawn\n" +
                    "frame drawf x=18 y=6 w=572 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=ViewDrawInfoTextEdit\n" +
                    "put ViewDrawInfoTextEdit x=30 y=16 w=536 h=120 look=new wheel=1 font=10\n" +
                    "\n" +
                    "[eod_band]\n" +
                    "# band (inside the object window box). Positions from the window's own top left.\n" +
                    "# Waiting (eod.band: box x 7..598, wells y 6..146): the four places, each a face tile (nothing while empty) and its skill.\n" +
                    "# Playing (its own box: eod.bandgame, wells y 113..351): top left the payout (current, minimum, next), top right the skills\n" +
                    "# with their bars (band.bar.*); below the eight notes in their colours (yours bright, the others greyed; the song lights\n" +
                    "# them one by one), one face over each pair of notes (band.note.x / .w / .gap and band.face.y: keep them the same as the\n" +
                    "# notes here), Buzz; right Rock On / Sell Out (greyed until you choose).\n" +
                    "set on=1\n" +
                    "hide ButtonBack\n" +
                    "hide TextMessage\n" +
                    "# waiting\n" +
                    "frame wait x=18 y=6 w=572 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=Player1Wait\n" +
                    "put WaitPlayer1 x=26 y=14\n" +
                    "put Player1Wait x=62 y=14 w=300 h=28 font=10 align=lm shadow=0\n" +
                    "put WaitPlayer2 x=26 y=46\n" +
                    "put Player2Wait x=62 y=46 w=300 h=28 font=10 align=lm shadow=0\n" +
                    "put WaitPlayer3 x=26 y=78\n" +
                    "put Player3Wait x=62 y=78 w=300 h=28 font=10 align=lm shadow=0\n" +
                    "put WaitPlayer4 x=26 y=110\n" +
                    "put Player4Wait x=62 y=110 w=300 h=28 font=10 align=lm shadow=0\n" +
                    "# playing: payout\n" +
                    "frame pay x=18 y=113 w=180 h=110 r=8 fill=inset edge=none a=0.55 block=0 with=CurrentPayoutTextEdit\n" +
                    "put PayoutsTextEdit x=26 y=121 w=164 h=18 look=new font=9 color=dim align=lm\n" +
                    "put CurrentPayoutLabelTextEdit x=26 y=143 w=80 h=20 look=new font=10 align=lm\n" +
                    "put CurrentPayoutTextEdit x=106 y=143 w=84 h=20 look=new font=12 align=rm\n" +
                    "put MinimumPayoutLabelTextEdit x=26 y=169 w=80 h=20 look=new font=10 color=dim align=lm\n" +
                    "put MinimumPayoutTextEdit x=106 y=169 w=84 h=20 look=new font=10 color=dim align=rm\n" +
                    "put PellenorNextLabel x=26 y=195 w=80 h=20 font=10 color=dim align=lm\n" +
                    "put PellenorNextPayout x=106 y=195 w=84 h=20 font=10 color=dim align=rm\n" +
                    "# playing: skills\n" +
                    "frame skills x=206 y=113 w=384 h=110 r=8 fill=inset edge=none a=0.55 block=0 with=CurrentPayoutTextEdit\n" +
                    "put TotalSkillLevelsTextEdit x=214 y=121 w=368 h=18 look=new font=9 color=dim align=lm\n" +
                    "put CharismaLevelTextEdit x=214 y=143 w=150 h=18 look=new font=10 align=lm\n" +
                    "put BodyLevelTextEdit x=214 y=162 w=150 h=18 look=new font=10 align=lm\n" +
                    "put Creativity1LevelTextEdit x=214 y=181 w=150 h=18 look=new font=10 align=lm\n" +
                    "put Creativity2LevelTextEdit x=214 y=200 w=150 h=18 look=new font=10 align=lm\n" +
                    "# playing: the notes\n" +
                    "frame notes x=18 y=231 w=472 h=120 r=8 fill=inset edge=none a=0.55 block=0 with=CurrentPayoutTextEdit\n" +
                    "button n1 x=26 y=277 w=40 h=66 r=8 swatch=E5484D icon=none click=DOH\n" +
                    "button n2 x=72 y=277 w=40 h=66 r=8 swatch=F76808 icon=none click=RE\n" +
                    "button n3 x=118 y=277 w=40 h=66 r=8 swatch=F5D90A icon=none click=MI\n" +
                    "button n4 x=164 y=277 w=40 h=66 r=8 swatch=99D52A icon=none click=FA\n" +
                    "button n5 x=210 y=277 w=40 h=66 r=8 swatch=30A46C icon=none click=SO\n" +
                    "button n6 x=256 y=277 w=40 h=66 r=8 swatch=0090FF icon=none click=LA\n" +
                    "button n7 x=302 y=277 w=40 h=66 r=8 swatch=3E63DD icon=none click=TI\n" +
                    "button n8 x=348 y=277 w=40 h=66 r=8 swatch=8E4EC6 icon=none click=DOH2\n" +
                    "button buzz x=394 y=277 w=88 h=66 r=8 font=10 text=\"Buzz\" icon=file:bolt icon.size=16 click=BUZZ\n" +
                    "# playing: go on or take the money\n" +
                    "frame decide x=498 y=231 w=92 h=120 r=8 fill=inset edge=none a=0.55 block=0 with=CurrentPayoutTextEdit\n" +
                    "button rock x=506 y=239 w=76 h=48 r=7 font=9 text=\"Rock On\" icon=file:music icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=CONTINUE\n" +
                    "button sell x=506 y=295 w=76 h=48 r=7 font=9 text=\"Sell Out\" icon=file:cash icon.size=15 click=CASHOUT\n" +
                    "\n" +
                    "[eod_maze]\n" +
                    "# maze (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..598 (eod.maze.x / .w), wells y 6..146.\n" +
                    "# Logic player: the whole maze on one well (maze.cell, maze.x / .y: its cells and top left corner), the coloured cells,\n" +
                    "# the exit (chequered), at the end the way out as dots; \"waiting\" until the maze comes.\n" +
                    "# Charisma player: left the cell (a tile, its walls as bars, its colour as a big square: maze.box.x / .y) and the four\n" +
                    "# arrows around it (greyed where a wall is); right the cell's colour by name.\n" +
                    "set on=1\n" +
                    "hide UIPlayBackground\n" +
                    "hide UIWaitBackground\n" +
                    "# logic player\n" +
                    "frame map x=18 y=6 w=572 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=UIWaitBackground\n" +
                    "put Waiting x=18 y=64 w=572 h=24 font=10 color=dim align=cm shadow=0\n" +
                    "# charisma player\n" +
                    "frame cellw x=18 y=6 w=200 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=North\n" +
                    "frame tile x=86 y=44 w=64 h=64 r=6 fill=body edge=edge block=0 with=North\n" +
                    "put NorthWall x=86 y=44\n" +
                    "put SouthWall x=86 y=103\n" +
                    "put WestWall x=86 y=44\n" +
                    "put EastWall x=145 y=44\n" +
                    "button gon x=93 y=14 w=50 h=24 r=7 icon=file:chevron-up icon.size=16 click=North\n" +
                    "button gos x=93 y=114 w=50 h=24 r=7 icon=file:chevron-down icon.size=16 click=South\n" +
                    "button gow x=50 y=51 w=30 h=50 r=7 icon=file:chevron-left icon.size=16 click=West\n" +
                    "button goe x=156 y=51 w=30 h=50 r=7 icon=file:chevron-right icon.size=16 click=East\n" +
                    "frame info x=226 y=6 w=364 h=140 r=8 fill=inset edge=none a=0.55 block=0 with=North\n" +
                    "put PayoutCaption x=242 y=44 w=330 h=24 font=10 color=dim align=lm shadow=0\n" +
                    "put PayoutField x=242 y=70 w=330 h=36 font=16 align=lm shadow=0\n" +
                    "\n" +
                    "[eod_ncdance]\n" +
                    "# nightclub dance platform (inside the object window box). Positions from the window's own top left; the first well 6 under the\n" +
                    "# head line. Box x 7..540 (eod.ncdance.x / .w; tall window), wells y 6..146. Left: the 24 moves (as the dance floor: our tiles,\n" +
                    "# the game's pose of each move in one colour, name on mouse over). Right: your team's colour.\n" +
                    "set on=1\n" +
                    "hide UIBackground\n" +
                    "hide TeamMedallion\n" +
                    "hide Dance001Button\n" +
                    "hide Dance002Button\n" +
                    "hide Dance003Button\n" +
                    "hide Dance004Button\n" +
                    "hide Dance005Button\n" +
                    "hide Dance006Button\n" +
                    "hide Dance007Button\n" +
                    "hide Dance008Button\n" +
                    "hide Dance009Button\n" +
                    "hide Dance010Button\n" +
                    "hide Dance011Button\n" +
                    "hide Dance012Button\n" +
                    "hide Dance013Button\n" +
                    "hide Dance014Button\n" +
                    "hide Dance015Button\n" +
                    "hide Dance016Button\n" +
                    "hide Dance017Button\n" +
                    "hide Dance018Button\n" +
                    "hide Dance019Button\n" +
                    "hide Dance020Button\n" +
                    "hide Dance021Button\n" +
                    "hide Dance022Button\n" +
                    "hide Dance023Button\n" +
                    "hide Dance024Button\n" +
                    "frame moves x=18 y=6 w=332 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorMove1 x=26 y=18\n" +
                    "put PellenorMove2 x=66 y=18\n" +
                    "put PellenorMove3 x=106 y=18\n" +
                    "put PellenorMove4 x=146 y=18\n" +
                    "put PellenorMove5 x=186 y=18\n" +
                    "put PellenorMove6 x=226 y=18\n" +
                    "put PellenorMove7 x=266 y=18\n" +
                    "put PellenorMove8 x=306 y=18\n" +
                    "put PellenorMove9 x=26 y=58\n" +
                    "put PellenorMove10 x=66 y=58\n" +
                    "put PellenorMove11 x=106 y=58\n" +
                    "put PellenorMove12 x=146 y=58\n" +
                    "put PellenorMove13 x=186 y=58\n" +
                    "put PellenorMove14 x=226 y=58\n" +
                    "put PellenorMove15 x=266 y=58\n" +
                    "put PellenorMove16 x=306 y=58\n" +
                    "put PellenorMove17 x=26 y=98\n" +
                    "put PellenorMove18 x=66 y=98\n" +
                    "put PellenorMove19 x=106 y=98\n" +
                    "put PellenorMove20 x=146 y=98\n" +
                    "put PellenorMove21 x=186 y=98\n" +
                    "put PellenorMove22 x=226 y=98\n" +
                    "put PellenorMove23 x=266 y=98\n" +
                    "put PellenorMove24 x=306 y=98\n" +
                    "frame team x=358 y=6 w=172 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorTeamLabel x=366 y=34 w=156 h=20\n" +
                    "put PellenorTeamTile x=416 y=62\n" +
                    "\n" +
                    "[eod_dj]\n" +
                    "# dj station (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Box x 7..598 (eod.dj.x / .w; tall window), wells y 6..146. Drums, Bass, Synth, Vox: each its three columns of switches\n" +
                    "# (the pattern letter A-D and its two numbers 1-4; the playing ones lit) and what plays now under them. Right: your team.\n" +
                    "set on=1\n" +
                    "hide DrumsLabel\n" +
                    "hide DrumsPanel\n" +
                    "hide DrumsText\n" +
                    "hide BassLabel\n" +
                    "hide BassPanel\n" +
                    "hide BassText\n" +
                    "hide SynthLabel\n" +
                    "hide SynthPanel\n" +
                    "hide SynthText\n" +
                    "hide VoxLabel\n" +
                    "hide VoxPanel\n" +
                    "hide VoxText\n" +
                    "hide TeamMedallion\n" +
                    "frame wdrums x=18 y=6 w=110 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label ndrums x=26 y=12 w=94 h=18 text=\"Drums\" font=10 color=text align=lm\n" +
                    "button bdrumsabutton x=26 y=34 w=30 h=20 r=6 font=9 text=\"A\" click=DrumsAButton\n" +
                    "button bdrumsbbutton x=26 y=56 w=30 h=20 r=6 font=9 text=\"B\" click=DrumsBButton\n" +
                    "button bdrumscbutton x=26 y=78 w=30 h=20 r=6 font=9 text=\"C\" click=DrumsCButton\n" +
                    "button bdrumsdbutton x=26 y=100 w=30 h=20 r=6 font=9 text=\"D\" click=DrumsDButton\n" +
                    "button bdrums10button x=58 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Drums10Button\n" +
                    "button bdrums20button x=58 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Drums20Button\n" +
                    "button bdrums30button x=58 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Drums30Button\n" +
                    "button bdrums40button x=58 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Drums40Button\n" +
                    "button bdrums01button x=90 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Drums01Button\n" +
                    "button bdrums02button x=90 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Drums02Button\n" +
                    "button bdrums03button x=90 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Drums03Button\n" +
                    "button bdrums04button x=90 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Drums04Button\n" +
                    "put DrumsSample x=26 y=124 w=94 h=18 font=10 color=dim align=cm shadow=0\n" +
                    "frame wbass x=136 y=6 w=110 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label nbass x=144 y=12 w=94 h=18 text=\"Bass\" font=10 color=text align=lm\n" +
                    "button bbassabutton x=144 y=34 w=30 h=20 r=6 font=9 text=\"A\" click=BassAButton\n" +
                    "button bbassbbutton x=144 y=56 w=30 h=20 r=6 font=9 text=\"B\" click=BassBButton\n" +
                    "button bbasscbutton x=144 y=78 w=30 h=20 r=6 font=9 text=\"C\" click=BassCButton\n" +
                    "button bbassdbutton x=144 y=100 w=30 h=20 r=6 font=9 text=\"D\" click=BassDButton\n" +
                    "button bbass10button x=176 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Bass10Button\n" +
                    "button bbass20button x=176 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Bass20Button\n" +
                    "button bbass30button x=176 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Bass30Button\n" +
                    "button bbass40button x=176 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Bass40Button\n" +
                    "button bbass01button x=208 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Bass01Button\n" +
                    "button bbass02button x=208 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Bass02Button\n" +
                    "button bbass03button x=208 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Bass03Button\n" +
                    "button bbass04button x=208 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Bass04Button\n" +
                    "put BassSample x=144 y=124 w=94 h=18 font=10 color=dim align=cm shadow=0\n" +
                    "frame wsynth x=254 y=6 w=110 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label nsynth x=262 y=12 w=94 h=18 text=\"Synth\" font=10 color=text align=lm\n" +
                    "button bsynthabutton x=262 y=34 w=30 h=20 r=6 font=9 text=\"A\" click=SynthAButton\n" +
                    "button bsynthbbutton x=262 y=56 w=30 h=20 r=6 font=9 text=\"B\" click=SynthBButton\n" +
                    "button bsynthcbutton x=262 y=78 w=30 h=20 r=6 font=9 text=\"C\" click=SynthCButton\n" +
                    "button bsynthdbutton x=262 y=100 w=30 h=20 r=6 font=9 text=\"D\" click=SynthDButton\n" +
                    "button bsynth10button x=294 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Synth10Button\n" +
                    "button bsynth20button x=294 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Synth20Button\n" +
                    "button bsynth30button x=294 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Synth30Button\n" +
                    "button bsynth40button x=294 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Synth40Button\n" +
                    "button bsynth01button x=326 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Synth01Button\n" +
                    "button bsynth02button x=326 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Synth02Button\n" +
                    "button bsynth03button x=326 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Synth03Button\n" +
                    "button bsynth04button x=326 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Synth04Button\n" +
                    "put SynthSample x=262 y=124 w=94 h=18 font=10 color=dim align=cm shadow=0\n" +
                    "frame wvox x=372 y=6 w=110 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label nvox x=380 y=12 w=94 h=18 text=\"Vox\" font=10 color=text align=lm\n" +
                    "button bvoxabutton x=380 y=34 w=30 h=20 r=6 font=9 text=\"A\" click=VoxAButton\n" +
                    "button bvoxbbutton x=380 y=56 w=30 h=20 r=6 font=9 text=\"B\" click=VoxBButton\n" +
                    "button bvoxcbutton x=380 y=78 w=30 h=20 r=6 font=9 text=\"C\" click=VoxCButton\n" +
                    "button bvoxdbutton x=380 y=100 w=30 h=20 r=6 font=9 text=\"D\" click=VoxDButton\n" +
                    "button bvox10button x=412 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Vox10Button\n" +
                    "button bvox20button x=412 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Vox20Button\n" +
                    "button bvox30button x=412 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Vox30Button\n" +
                    "button bvox40button x=412 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Vox40Button\n" +
                    "button bvox01button x=444 y=34 w=30 h=20 r=6 font=9 text=\"1\" click=Vox01Button\n" +
                    "button bvox02button x=444 y=56 w=30 h=20 r=6 font=9 text=\"2\" click=Vox02Button\n" +
                    "button bvox03button x=444 y=78 w=30 h=20 r=6 font=9 text=\"3\" click=Vox03Button\n" +
                    "button bvox04button x=444 y=100 w=30 h=20 r=6 font=9 text=\"4\" click=Vox04Button\n" +
                    "put VoxSample x=380 y=124 w=94 h=18 font=10 color=dim align=cm shadow=0\n" +
                    "frame team x=490 y=6 w=100 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PellenorTeamLabel x=498 y=34 w=84 h=20\n" +
                    "put PellenorTeamTile x=512 y=62\n" +
                    "\n" +
                    "[eod_news]\n" +
                    "# newspaper (inside the object window box). Positions from the window's own top left. Box x 7..598 (eod.news.x / .w).\n" +
                    "# Below (wells y 229..351): left the three pages (front, bars, graph; the open one lit), right the page (its places are in\n" +
                    "# the code: front columns x 110 / 338, bars from x 152, graph at x 164). Above, while a news item is open (the box grows):\n" +
                    "# its text (wells y 93..221).\n" +
                    "set on=1\n" +
                    "hide TopBg\n" +
                    "frame tabs x=18 y=229 w=48 h=122 r=8 fill=inset edge=none a=0.55 block=0 with=FrontTabBtn\n" +
                    "button tfront x=26 y=237 w=32 h=32 r=7 icon=file:news icon.size=16 click=FrontTabBtn\n" +
                    "button tbars x=26 y=275 w=32 h=32 r=7 icon=file:chart-bar icon.size=16 click=BarTabBtn\n" +
                    "button tgraph x=26 y=313 w=32 h=32 r=7 icon=file:chart-line icon.size=16 click=GraphTabBtn\n" +
                    "frame page x=74 y=229 w=516 h=122 r=8 fill=inset edge=none a=0.55 block=0 with=FrontTabBtn\n" +
                    "frame item x=18 y=93 w=572 h=128 r=8 fill=inset edge=none a=0.55 block=0 with=TopText\n" +
                    "put TopText x=26 y=97 w=544 h=120 look=new font=10\n" +
                    "put TopSlider x=574 y=103 h=108 look=new\n" +
                    "\n" +
                    "[eod_bulletin]\n" +
                    "# bulletin board object (inside the object window box): only a line that the board is open (the board is its own window).\n" +
                    "# Box x 7..484 (eod.bulletin.x / .w), wells y 6..126.\n" +
                    "set on=1\n" +
                    "frame line x=18 y=6 w=456 h=120 r=8 fill=inset edge=none a=0.55 block=0 with=SeeDialog\n" +
                    "put SeeDialog x=26 y=14 w=440 h=104 font=11 color=dim align=cm shadow=0\n" +
                    "\n" +
                    "[eod_buzzer]\n" +
                    "# gameshow buzzer, player (inside the object window box). Positions from the window's own top left; the first well 6 under the\n" +
                    "# head line. Box x 7..484 (eod.buzzer.x / .w; tall window), wells y 6..146. Left: the buzzer (greyed while it can't be\n" +
                    "# pressed) in a ring that shows the state (red: wait, blue: ready, flashing gold: you buzzed first; buzzer.ring.*).\n" +
                    "# Right: your score.\n" +
                    "set on=1\n" +
                    "hide PlayerBuzzerBack\n" +
                    "hide PlayerScoreBack\n" +
                    "frame main x=18 y=6 w=300 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put PlayerLightFrame x=78 y=26\n" +
                    "button buzz x=94 y=42 w=148 h=68 r=10 font=14 text=\"Buzz!\" icon=file:bell icon.size=18 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PlayerBuzzer\n" +
                    "frame scorew x=326 y=6 w=148 h=140 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "label sl x=334 y=40 w=132 h=20 text=\"Score\" font=10 color=dim align=cm\n" +
                    "put PlayerScore x=334 y=62 w=132 h=40 look=new font=22 align=cm\n" +
                    "\n" +
                    "[eod_buzzerhost]\n" +
                    "# gameshow buzzer, host (inside the object window box). Positions from the window's own top left. Box x 7..598\n" +
                    "# (eod.buzzerhost.x / .w; extra tall), wells y 63..351. Main page (PellenorMainPage): top the question's value, the player\n" +
                    "# buzzers switch (lit while on), Options and Winner; below the four places, each in a ring of its state (red: off, blue:\n" +
                    "# allowed, flashing: buzzed first): face (buzzerhost.face.*), move left / right, Allow (lit), Find a player, right / wrong,\n" +
                    "# the score. Options page (PellenorOptionsPage): the times and the three switches, Go back.\n" +
                    "set on=1\n" +
                    "hide EODBuzzersBack\n" +
                    "hide EODMoreOptionsBack\n" +
                    "hide BuzzerToggledOnImage\n" +
                    "hide BuzzerToggledOffImage\n" +
                    "hide BuzzerEnabledLabel\n" +
                    "hide BuzzerDisabledLabel\n" +
                    "hide EnablePlayersLabel\n" +
                    "hide OptionsButtonLabel\n" +
                    "hide GoBackLabel\n" +
                    "hide Player1PersonBtnBack\n" +
                    "hide Player2PersonBtnBack\n" +
                    "hide Player3PersonBtnBack\n" +
                    "hide Player4PersonBtnBack\n" +
                    "hide SetAnswerTimeBack\n" +
                    "hide SetBuzzerTimeBack\n" +
                    "hide GoBackbtnBack\n" +
                    "# main page: top\n" +
                    "frame qv x=18 y=63 w=160 h=60 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put GlobalScoreLabel x=26 y=69 w=144 h=18 look=new font=9 color=dim align=cm\n" +
                    "frame qvf x=58 y=91 w=80 h=26 r=7 fill=body edge=edge block=0 with=PellenorMainPage\n" +
                    "put GlobalScore x=62 y=94 w=72 h=20 look=new font=11 align=cm\n" +
                    "frame mb x=186 y=63 w=200 h=60 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put BuzzerMasterLabel x=194 y=69 w=184 h=18 look=new font=9 color=dim align=cm\n" +
                    "button master x=212 y=91 w=148 h=26 r=7 font=9 text=\"Buzzers off\" text.on=\"Buzzers on\" icon=file:bell icon.size=14 when=PellenorMainPage click=MasterBuzzerbtn\n" +
                    "frame ow x=394 y=63 w=196 h=60 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "button opts x=402 y=71 w=86 h=44 r=7 font=9 text=\"Options\" icon=file:settings icon.size=14 when=PellenorMainPage click=Optionsbtn\n" +
                    "button win x=496 y=71 w=86 h=44 r=7 font=9 text=\"Winner\" icon=file:trophy icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 when=PellenorMainPage click=DeclareWinnerbtn\n" +
                    "# main page: the four places\n" +
                    "frame p1 x=18 y=131 w=137 h=220 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put PellenorRing1 x=18 y=131\n" +
                    "button l1 x=28 y=145 w=26 h=40 r=7 icon=file:chevron-left icon.size=14 when=PellenorMainPage click=PellenorLeft1\n" +
                    "button r1 x=119 y=145 w=26 h=40 r=7 icon=file:chevron-right icon.size=14 when=PellenorMainPage click=PellenorRight1\n" +
                    "button a1 x=26 y=195 w=121 h=24 r=7 font=9 text=\"Allow\" icon=file:check icon.size=13 when=PellenorMainPage click=PellenorAllow1\n" +
                    "button f1 x=26 y=225 w=121 h=24 r=7 font=9 text=\"Find player\" icon=file:search icon.size=13 when=PellenorMainPage click=PellenorFind1\n" +
                    "button y1 x=26 y=257 w=58 h=30 r=7 icon=file:check icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 when=PellenorMainPage click=PellenorYes1\n" +
                    "button n1 x=89 y=257 w=58 h=30 r=7 icon=file:ban icon.size=15 when=PellenorMainPage click=PellenorNo1\n" +
                    "frame s1 x=26 y=299 w=121 h=36 r=7 fill=body edge=edge block=0 with=PellenorMainPage\n" +
                    "put PellenorScore1 x=30 y=302 w=113 h=30 look=new font=14 align=cm\n" +
                    "frame p2 x=163 y=131 w=137 h=220 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put PellenorRing2 x=163 y=131\n" +
                    "button l2 x=173 y=145 w=26 h=40 r=7 icon=file:chevron-left icon.size=14 when=PellenorMainPage click=PellenorLeft2\n" +
                    "button r2 x=264 y=145 w=26 h=40 r=7 icon=file:chevron-right icon.size=14 when=PellenorMainPage click=PellenorRight2\n" +
                    "button a2 x=171 y=195 w=121 h=24 r=7 font=9 text=\"Allow\" icon=file:check icon.size=13 when=PellenorMainPage click=PellenorAllow2\n" +
                    "button f2 x=171 y=225 w=121 h=24 r=7 font=9 text=\"Find player\" icon=file:search icon.size=13 when=PellenorMainPage click=PellenorFind2\n" +
                    "button y2 x=171 y=257 w=58 h=30 r=7 icon=file:check icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 when=PellenorMainPage click=PellenorYes2\n" +
                    "button n2 x=234 y=257 w=58 h=30 r=7 icon=file:ban icon.size=15 when=PellenorMainPage click=PellenorNo2\n" +
                    "frame s2 x=171 y=299 w=121 h=36 r=7 fill=body edge=edge block=0 with=PellenorMainPage\n" +
                    "put PellenorScore2 x=175 y=302 w=113 h=30 look=new font=14 align=cm\n" +
                    "frame p3 x=308 y=131 w=137 h=220 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put PellenorRing3 x=308 y=131\n" +
                    "button l3 x=318 y=145 w=26 h=40 r=7 icon=file:chevron-left icon.size=14 when=PellenorMainPage click=PellenorLeft3\n" +
                    "button r3 x=409 y=145 w=26 h=40 r=7 icon=file:chevron-right icon.size=14 when=PellenorMainPage click=PellenorRight3\n" +
                    "button a3 x=316 y=195 w=121 h=24 r=7 font=9 text=\"Allow\" icon=file:check icon.size=13 when=PellenorMainPage click=PellenorAllow3\n" +
                    "button f3 x=316 y=225 w=121 h=24 r=7 font=9 text=\"Find player\" icon=file:search icon.size=13 when=PellenorMainPage click=PellenorFind3\n" +
                    "button y3 x=316 y=257 w=58 h=30 r=7 icon=file:check icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 when=PellenorMainPage click=PellenorYes3\n" +
                    "button n3 x=379 y=257 w=58 h=30 r=7 icon=file:ban icon.size=15 when=PellenorMainPage click=PellenorNo3\n" +
                    "frame s3 x=316 y=299 w=121 h=36 r=7 fill=body edge=edge block=0 with=PellenorMainPage\n" +
                    "put PellenorScore3 x=320 y=302 w=113 h=30 look=new font=14 align=cm\n" +
                    "frame p4 x=453 y=131 w=137 h=220 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorMainPage\n" +
                    "put PellenorRing4 x=453 y=131\n" +
                    "button l4 x=463 y=145 w=26 h=40 r=7 icon=file:chevron-left icon.size=14 when=PellenorMainPage click=PellenorLeft4\n" +
                    "button r4 x=554 y=145 w=26 h=40 r=7 icon=file:chevron-right icon.size=14 when=PellenorMainPage click=PellenorRight4\n" +
                    "button a4 x=461 y=195 w=121 h=24 r=7 font=9 text=\"Allow\" icon=file:check icon.size=13 when=PellenorMainPage click=PellenorAllow4\n" +
                    "button f4 x=461 y=225 w=121 h=24 r=7 font=9 text=\"Find player\" icon=file:search icon.size=13 when=PellenorMainPage click=PellenorFind4\n" +
                    "button y4 x=461 y=257 w=58 h=30 r=7 icon=file:check icon.size=16 tone=accent tone.edge=0.15 tone.edge.a=0.7 when=PellenorMainPage click=PellenorYes4\n" +
                    "button n4 x=524 y=257 w=58 h=30 r=7 icon=file:ban icon.size=15 when=PellenorMainPage click=PellenorNo4\n" +
                    "frame s4 x=461 y=299 w=121 h=36 r=7 fill=body edge=edge block=0 with=PellenorMainPage\n" +
                    "put PellenorScore4 x=465 y=302 w=113 h=30 look=new font=14 align=cm\n" +
                    "# options page\n" +
                    "frame op x=18 y=63 w=572 h=288 r=8 fill=inset edge=none a=0.55 block=0 with=PellenorOptionsPage\n" +
                    "put MoreOptionsTitle x=26 y=71 w=556 h=20 look=new font=10 color=dim align=cm\n" +
                    "put SetBuzzerTimeLabel x=60 y=105 w=300 h=26 look=new font=10 align=rm\n" +
                    "frame bx0 x=372 y=103 w=64 h=26 r=7 fill=body edge=edge block=0 with=PellenorOptionsPage\n" +
                    "put SetBuzzerTimeTextEdit x=376 y=106 w=56 h=20 look=new font=10 align=cm\n" +
                    "put SetAnswerTimeLabel x=60 y=141 w=300 h=26 look=new font=10 align=rm\n" +
                    "frame bx1 x=372 y=139 w=64 h=26 r=7 fill=body edge=edge block=0 with=PellenorOptionsPage\n" +
                    "put SetAnswerTimeTextEdit x=376 y=142 w=56 h=20 look=new font=10 align=cm\n" +
                    "put AutoDeductWrongPointsLabel x=60 y=177 w=300 h=26 look=new font=10 align=rm\n" +
                    "button sw2 x=372 y=175 w=64 h=26 r=7 icon=file:check icon.size=14 when=PellenorOptionsPage click=AutoDeductWrongPointsbtn\n" +
                    "put AutoDisableOnWrongLabel x=60 y=213 w=300 h=26 look=new font=10 align=rm\n" +
                    "button sw3 x=372 y=211 w=64 h=26 r=7 icon=file:check icon.size=14 when=PellenorOptionsPage click=AutoDisableOnWrongbtn\n" +
                    "put AutoEnableAllOnRightLabel x=60 y=249 w=300 h=26 look=new font=10 align=rm\n" +
                    "button sw4 x=372 y=247 w=64 h=26 r=7 icon=file:check icon.size=14 when=PellenorOptionsPage click=AutoEnableAllOnRightbtn\n" +
                    "button back x=26 y=309 w=120 h=34 r=7 font=9 text=\"Go back\" icon=file:arrow-left icon.size=14 when=PellenorOptionsPage click=GoBackbtn\n" +
                    "\n" +
                    "[eod_property]\n" +
                    "# property select (inside the object window box). Positions from the window's own top left; the first well 6 under the head line.\n" +
                    "# Extra tall window, made shorter: box x 7..484 (eod.property.x / .w / .top / .bottom), wells y 6..226.\n" +
                    "# Left: the chosen lot's picture (a tile; click opens the lot's page; house icon while no picture) and name. Right: the search (type a name; Search = names that start with it,\n" +
                    "# Exact = only that name) and the lots found (wheel or slider; dim text when nothing was found).\n" +
                    "set on=1\n" +
                    "hide Background\n" +
                    "hide PropertyButtonBG\n" +
                    "hide SearchScrollUpButton\n" +
                    "hide SearchScrollDownButton\n" +
                    "frame lotw x=18 y=6 w=160 h=220 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "put LotThumbButton x=26 y=50\n" +
                    "put PropertyButtonName x=26 y=158 w=144 h=20 look=new font=11 align=cm\n" +
                    "frame findw x=186 y=6 w=288 h=220 r=8 fill=inset edge=none a=0.55 block=0\n" +
                    "frame sf x=194 y=14 w=136 h=28 r=8 fill=inset edge=accent a=0.8 block=0\n" +
                    "put SearchText x=202 y=20 w=122 h=17 look=new font=9\n" +
                    "button ps1 x=336 y=14 w=72 h=28 r=7 font=9 text=\"Search\" icon=file:search icon.size=14 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=WideSearchUpButton\n" +
                    "button ps2 x=412 y=14 w=54 h=28 r=7 font=9 text=\"Exact\" tone=accent tone.edge=0.15 tone.edge.a=0.7 click=NarrowSearchButton\n" +
                    "frame sl x=194 y=50 w=272 h=168 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "put SearchResult x=200 y=53 w=246 h=162\n" +
                    "put SearchSlider x=452 y=56 h=156 look=new\n" +
                    "put NoSearchResultsText x=200 y=53 w=246 h=162 font=9 color=dim align=cm shadow=0\n" +
                    "\n" +
                    "[bulletinboard]\n" +
                    "# bulletin board (the board side of the bulletin window; bulletin.list=1). Positions from the window's own top left.\n" +
                    "# Top: the three sections as tabs (the open one lit) and Post at the right; under them what the section is for;\n" +
                    "# then the posts as rows (title, start of the text, who and when at the right), wheel to scroll, click to read.\n" +
                    "# Row size and count: bulletin.row.w / .h, bulletin.rows, bulletin.row.meta (width of who/when); window: bulletin.h.\n" +
                    "set on=1\n" +
                    "hide PostButton\n" +
                    "button tm x=20 y=44 w=104 h=30 r=7 font=10 text=\"Mayor\" icon=file:crown icon.size=15 click=PellenorTabMayor\n" +
                    "button ts x=130 y=44 w=104 h=30 r=7 font=10 text=\"System\" icon=file:info-circle icon.size=15 click=PellenorTabSystem\n" +
                    "button tc x=240 y=44 w=124 h=30 r=7 font=10 text=\"Community\" icon=file:users icon.size=15 click=PellenorTabCommunity\n" +
                    "button post x=480 y=44 w=100 h=30 r=7 font=10 text=\"Post\" icon=file:pencil icon.size=15 tone=accent tone.edge=0.15 tone.edge.a=0.7 click=PostButton\n" +
                    "put PellenorSub x=22 y=80 w=556 h=18\n" +
                    "frame listw x=20 y=104 w=560 h=426 r=10 fill=inset edge=edge a=0.7 block=0\n" +
                    "put PellenorPosts x=26 y=110\n" +
                    "\n" +
                    "[bulletinpost]\n" +
                    "# bulletin post page (reading one post or writing a new one; bulletin.list=1). Positions from the window's own top left.\n" +
                    "# Top: Back at the left; Post / Promote (player's colour) or Delete at the right, where the board's Post is; staff's\n" +
                    "# Delete left of it. Under them the title (a framed field while writing), the text (paper while reading, its bar only\n" +
                    "# when there is more), date (or letters typed) and kind under it. Right column: the sim, then the linked property.\n" +
                    "set on=1\n" +
                    "put BackButton x=20 y=44 w=90 h=30\n" +
                    "put MiddleButton x=374 y=44 w=100 h=30\n" +
                    "put RightButton x=480 y=44 w=100 h=30\n" +
                    "frame tf x=20 y=84 w=388 h=32 r=8 fill=inset edge=accent a=0.8 block=0 with=PellenorWriting\n" +
                    "put TitleEdit x=20 y=84 w=388 h=32\n" +
                    "# (the hint follows the title's text by itself)\n" +
                    "put BodyText x=20 y=124 w=388 h=368\n" +
                    "put TimeLabel x=24 y=498 w=180 h=18\n" +
                    "put TypeLabel x=224 y=498 w=180 h=18\n" +
                    "put PersonButton x=450 y=124\n" +
                    "put PersonButtonName x=432 y=296 w=148 h=18\n" +
                    "put LotThumbButton x=439 y=326\n" +
                    "put PropertyButtonName x=432 y=420 w=148 h=18\n" +
                    "\n" +
                    "[visitorbonusdialog]\n" +
                    "# achievement bonus history (from the sim page). Column names as quiet texts in place of the old header bars; the list\n" +
                    "# in the theme's colours (code); the old arrows hidden, a thin bar at the list's right end, the wheel scrolls.\n" +
                    "set on=1\n" +
                    "hide ColumnButton1\n" +
                    "hide ColumnButton2\n" +
                    "hide ColumnButton3\n" +
                    "hide ColumnButton4\n" +
                    "hide ColumnButton5\n" +
                    "hide BonusListScrollUpButton\n" +
                    "hide BonusListScrollDownButton\n" +
                    "label h1 x=30 y=88 w=100 h=20 text=\"Date\" font=9 color=dim align=lm\n" +
                    "label h2 x=130 y=88 w=100 h=20 text=\"Visitor Bonus\" font=9 color=dim align=lm\n" +
                    "label h3 x=230 y=88 w=100 h=20 text=\"Property Bonus\" font=9 color=dim align=lm\n" +
                    "label h4 x=330 y=88 w=100 h=20 text=\"Sim Bonus\" font=9 color=dim align=lm\n" +
                    "label h5 x=430 y=88 w=100 h=20 text=\"Total Bonus\" font=9 color=dim align=lm\n" +
                    "put BonusListSlider x=530 y=114 h=130 look=new\n" +
                    "# shot 1795748541\n" +
                    "# shot 1795749567\n" +
                    "# shot 1795750405\n" +
                    "# shot 1795750468\n" +
                    "# shot 1795750556\n" +
                    "# shot 1795750612\n" +
                    "# shot 1795779694\n" +
                    "# shot 1795780536\n" +
                    "# shot 1795780594\n" +
                    "# shot 1795780969\n" +
                    "# shot2 1795780999\n" +
                    "# s 1795781043\n" +
                    "# s 1795781055\n" +
                    "# s 1795781090\n" +
                    "# s 1795781143\n" +
                    "# s 1795782438\n" +
                    "# s 1795783154\n" +
                    "# s 1795783566\n" +
                    "# s 1795783596\n" +
                    "# s 1795783650\n" +
                    "# s 1795790106\n" +
                    "# s 1795790526\n" +
                    "# s 1795791137\n" +
                    "# s 1795793976\n" +
                    "# s 1795803327\n" +
                    "# s 1795803427\n" +
                    "# s 1795804133\n" +
                    "# s 1795812239\n" +
                    "# s 1795812437\n" +
                    "# s 1795813286\n" +
                    "# s 1795814577\n" +
                    "# s 1795814771\n" +
                    "# s 1795815946\n" +
                    "# s 1795818101\n" +
                    "# s 1795869852\n" +
                    "# s 1795869999\n" +
                    "# s 1795870193\n" +
                    "# s 1795870329\n" +
                    "# s 1795870812\n" +
                    "# s 1795871277\n" +
                    "# s 1795871387\n" +
                    "# s 1795871494\n" +
                    "# s 1795871600\n" +
                    "# s 1795871705\n" +
                    "# s 1795892523\n" +
                    "# s 1795892633\n" +
                    "# s 1795899432\n" +
                    "# s 1795899733\n" +
                    "# s 1795900242\n" +
                    "# s 1795900360\n" +
                    "# s 1795901575\n" +
                    "# s 1795901821\n" +
                    "# s 1795902745\n" +
                    "# s 1795903466\n" +
                    "# s 1795903517\n" +
                    "# s 1795903871\n" +
                    "# s 1795904010\n" +
                    "# s 1795904104\n" +
                    "# s 1795904834\n" +
                    "# s 1795905129\n" +
                    "# s 1795907266");
            }
            catch (Exception) { }
        }
    }
}
