/*
 * Keeps a table of live settings read from key=value text and pushes them into static fields of
 * the renderer, lighting, simulation, network and audio code. The static constructor gives Load a
 * built-in default text. Load is public, so a later caller can pass new text, and text equal to
 * the previous call's is skipped. Load rebuilds the key table, reads each setting through F or S
 * and writes it to its target field. When a changed value makes cached data stale, Load raises
 * PellenorSpillRedo, sets PellenorHoleRedo or bumps a shared version counter. Version is bumped
 * last, so a new Version number means a whole pass was applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// Live settings in data.txt format: '#' starts a comment, every other line is key=value.
    /// The same text is not parsed twice.
    /// </summary>
    public static class PellenorLive
    {
        /// <summary>
        /// The key-to-value table that F and S read. Load builds a fresh dictionary and assigns it
        /// here in one step, so a reader never sees a half-filled table. Before the first
        /// successful Load it is empty, and every F or S call returns its default.
        /// </summary>
        static Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// The text of the last Load call that got past the null check. The next call compares its
        /// text with this one by content and returns at once on a match, so feeding the same text
        /// again leaves every field, flag and counter untouched.
        /// </summary>
        static string LastText = null;
        /// <summary>
        /// Raised by one at the very end of each Load that gets past the early return. A reader
        /// that kept an older number can tell that a new settings text has been applied. It starts
        /// at 0, and the static constructor's Load takes it to 1 if that call runs to its end.
        /// </summary>
        public static int Version = 0;

        /// <summary>
        /// 0 = ei muutosta, 1 = tarvitaan uusi valomappi, 2 = pitää myös hävittää vanhat.
        /// </summary>
        public static int PellenorSpillRedo = 0;

        /// <summary>
        /// Seinien aukot pitää lukea uudelleen.
        /// </summary>
        public static bool PellenorHoleRedo = false;

        /// <summary>
        /// Runs once, before the class is first used, and applies the built-in text, so every
        /// target field holds these values even if no other text is ever loaded. An exception from
        /// Load is swallowed here, so a failure does not become a TypeInitializationException that
        /// would leave the whole class unusable.
        /// </summary>
        static PellenorLive()
        {
            try
            {
                // In this verbatim string a doubled quote stands for one literal quote. Lines are
                // split on '\n', so each key=value pair must stay on a line of its own. Entries
                // that Load itself never reads, such as the layout, chat and theme keys, are still
                // stored in Values, where any F or S call can reach them.
                Load(@"# Pellenor live panel settings. The game re-reads this every 10 seconds while in a lot.
# Positions are in pixels: x grows to the right, y grows downwards.

# --- Daylight colour (Light Colors tab) ---
# colours as hex, the first one is ""normal daylight""; up to 64
tint.colors=FFFFFF,FFE2B8,FFC98A,FFA872,FF9E9E,FFB8E0,D9B8FF,B8C8FF,A8E4FF,A8FFE6,C2FFB0,F6FFA8
# how strongly the colour tints the light: 0 = not at all, 1 = fully
tint.strength=0.6
tint.x=135
tint.y=18
tint.title=Daylight colour:
tint.title.x=16
tint.title.y=6
tint.title.w=157
tint.title.size=10
tint.sw.x=16
tint.sw.y=26
tint.sw.size=22
tint.sw.gap=5
tint.sw.cols=6

# --- Time of Day tab ---
tod.x=96
tod.y=14
tod.buttons.dy=7
tod.labels.y=20
tod.title.y=0
tod.title.size=10

# --- ""Light through"" buttons on windows and doors ---
lt.dx=44
lt.dy=-7
lt.label.dy=-22

# --- Turning the view in 2D: hold the scroll button and drag left/right ---
# pixels of drag for one quarter turn (0 = off); rot.invert=1 swaps the direction
rot.px=80
rot.invert=0

# --- Property Stats (owner and roommates) ---
# move the whole panel
stats.dx=0
stats.dy=0
# what fills each bar completely (10 out of 10)
# indoor tiles
stats.size.full=600
# total value of all objects
stats.furn.full=100000
# value of outdoor objects plus pool (each pool tile counts as stats.yard.pooltile)
stats.yard.full=15000
stats.yard.pooltile=150
# average room score
stats.layout.full=60
# upkeep: starts at 10, drops as average wear rises from ""from"" over ""range"" percent, and per broken object / per mess
stats.upkeep.wear.from=20
stats.upkeep.wear.range=60
stats.upkeep.broken=1
stats.upkeep.mess=0.5
# a room is a bedroom / bathroom when it holds an object whose internal name contains one of these words
stats.bed.names=Bed
stats.bath.names=Toilet,Shower,Tub
stats.mess.names=Trash,Puddle,Ash,Flood,Roach,Dead
# lot size level up to which the lot is called Small / Medium (above = Large)
stats.lot.small=2
stats.lot.medium=5

# Property Stats layout (positions inside the panel)
stats.title.show=1
stats.title.x=0
stats.title.y=4
stats.title.w=340
stats.title.font=10
stats.font=8
# first row and distance between rows
stats.rows.y=27
stats.rows.gap=14
# left block: names (right-aligned in a box x..x+w), then the values
stats.l.x=0
stats.l.w=95
stats.v.x=102
stats.v.w=55
# right block: bar names (right-aligned in a box), the bars, the number after each bar
stats.bl.x=150
stats.bl.w=90
stats.bar.x=247
stats.bar.dy=3
stats.num.show=1
stats.num.x=315
# bar drawing: number of steps, and fine adjustment of the lit part
stats.bar.steps=10
stats.bar.inset=0
stats.bar.front.dx=0
stats.bar.front.dy=0

# --- Property Log (owner and roommates) ---
log.lines=6
log.line.h=13
log.font=7
log.step=3
log.time=d MMM HH:mm
log.empty=Nothing yet.
log.list.x=74
log.list.y=24
log.list.w=262
log.title.x=74
log.title.y=6
log.title.w=262
log.title.font=9
log.up.x=342
log.up.y=24
log.down.x=342
log.down.y=88
log.tabs.dx=0
log.tabs.dy=0
# the original list background graphic and the small ""Log"" word (0 = hidden)
log.bg.show=0
log.bg.x=68
log.bg.y=16
log.name.show=0
# each tab button: Roommates, Visitors, Events
log.tab1.x=42
log.tab1.y=10
log.tab2.x=42
log.tab2.y=43
log.tab3.x=42
log.tab3.y=78
# wrapping of long entries: spaces before continued lines, and room kept free at the right edge
log.indent=6
log.wrap.margin=4

# --- Bills card (owner and roommates) ---
# Every text has .x .y .w .font .align (0 left, 1 centre, 2 right) .show and .text
# Words in {braces} are filled in: {due} {misses} {limit} {last} {week} {house} {days} {hours} {play} {cap}
bills.title.y=3
bills.title.x=16
bills.title.font=10
# left column
bills.due.x=30
bills.due.y=24
bills.due.font=10
bills.missed.x=30
bills.missed.y=41
bills.missed.font=8
bills.last.x=30
bills.last.y=55
bills.last.font=8
# right column
bills.week.x=196
bills.week.y=24
bills.week.font=10
bills.next.x=196
bills.next.y=41
bills.next.font=8
bills.play.x=196
bills.play.y=55
bills.play.font=8
bills.btn.font=9
bills.btn.pay.x=30
bills.btn.pay.y=76
bills.btn.pay.w=110
bills.btn.pay.text=Pay now
bills.btn.auto.x=196
bills.btn.auto.y=76
bills.btn.auto.w=130
bills.btn.auto.on=Auto-pay: on
bills.btn.auto.off=Auto-pay: off
# sounds for the people who live there: when bills are paid, and when a bill arrives (empty = none)
bills.sound.paid=ui_object_place
bills.sound.arrived=ui_letter_rec

# --- Sim shadow ---
# pulls the sim and its floor shadow slightly towards the camera so the shadow does not flicker when the view moves (0 = off; try -0.0002 to -0.002)
sim.shadow.bias=-0.0002
# whether the daylight glow from windows and doors makes sims cast a shadow (1 = yes, 0 = only lamps and the sun)
sim.shadow.windows=1
# sound when the collector takes something
repo.sound.take=ui_moneyback

# --- Scroll wheel zoom ---
# 1 = the wheel carries on from one view into the next (whole city, close city view, lot); notches past the end of a view before it changes
zoom.wheel=1
zoom.notches=2
# pellenor-744: zoom a property opens at (1 = Near, 0.5 = Medium, 0.25 = Far; 0.841 = one notch out from Near)
zoom.default=0.841
# 1 = a property a player left at their own zoom opens at that zoom again; 0 = always zoom.default
zoom.remember=0
# pellenor-745: 1 = a property stays hidden until the map has zoomed into it, then fades in once; 0 = as before (shows, vanishes, fades in)
enter.hide=1

# Catalog search (buy and build mode)
search.all=1
search.dx=163
search.dy=0
search.none.text=Nothing found
search.none.dx=12
search.none.dy=38
search.none.font=10

# Name shown as the sender of messages that come from the city itself
system.name=Pellenor

# Free placement: hold Alt while placing or moving an object (place.step = snap in sixteenths of a tile;
# place.surface = 1 lets the mouse point at the top of a table or counter)
place.free=1
place.step=1
place.surface=1
# Works for everything of buy mode, the staff's own list and windows; not for the other build mode things.
# Alt + mouse wheel while placing or moving raises and lowers the object (place.lift = 0 switches it off;
# place.lift.step = how far one notch moves it, 500 = one tile; place.lift.max = the highest, 1400 = just under the ceiling)
place.lift=1
place.lift.step=40
place.lift.max=1400
# pellenor-713/714: while Alt + Ctrl is held in buy/build mode the grid shows 3 more lines inside each tile (quarter tiles)
# and Alt + Ctrl locks to their crossings (place.grid.step = the lock in sixteenths of a tile: 4 = quarters, 16 = tile
# middles only). grid.fine = 0 turns the lines off; grid.fine.alpha = how dark they are (0..1);
# grid.fine.thick = extra pixels on the whole-tile lines while the quarter lines are up (0 = normal)
grid.fine=1
grid.fine.alpha=1
grid.fine.thick=1
# pellenor-722: grid.fine.thick.up = extra pixels on the other side of the whole-tile lines (above on screen)
grid.fine.thick.up=1
place.grid.step=4
# pellenor-718 (his wish: buy mode as build mode): 1 = holding a thing, Alt locks it to the quarter grid (lines shown) and
# Ctrl + Alt places it freely; 0 = the old way round (Alt free, Ctrl + Alt grid)
place.alt.grid=1
# pellenor-715: walls and floors on the quarter grid. Wall tool + Alt: quarter walls (Ctrl + Alt takes away, Shift + Alt a
# rectangle); floor tool + Alt: quarter floors (Ctrl + Alt back to the tile's own floor). build.quarter=0 turns the Alt modes off
build.quarter=1
# the lowest: below 0 = lower than the object normally stands or hangs (-1400 = as far down as up)
place.lift.min=-1400
# while the wheel has set a height: 0 = the mouse points at the spot on the floor and the object goes straight up and down
# above it; 1 = the mouse points at the raised object itself
place.lift.point=0
# the hole in the wall goes up and down with a window put higher or lower, and with it the sunshine through it
# (0 = the hole stays where it always was)
place.lift.hole=1
# Alt + Ctrl: like Alt, but the object keeps to the tiles (the middle of the tile under the mouse); the wheel still
# raises and lowers it (0 = Ctrl makes no difference)
place.grid=1

# The object held on the mouse (buy and build mode): 1 = its normal colours, fully lit; 0 = colours turned inside out
# (the game's own way). Shows at the next pick-up.
hold.look=1
# While an object already standing is held on the mouse: 1 = the real one is not drawn until it is put down
# (no two pictures over each other); 0 = both are drawn, as before.
hold.hide=1
# The tile marks under a held object: 1 = green where it can be put down, red where it cannot; 0 = always yellow,
# as before. The two colours are RRGGBB.
hold.tile=1
hold.tile.ok=3CDC5A
hold.tile.bad=F03C3C

# Chat window, modern look (chat.skin = 0 brings the original window back at the next lot visit).
# Colours are RRGGBB. The background strength is each player's own setting (right click on the title).
chat.skin=1
chat.col.body=10141B
chat.col.title=1B222D
chat.col.entry=0A0D12
chat.col.border=2C3443
chat.col.accent=4F8CFF
chat.col.text=E7EAF0
chat.col.dim=8C95A6
chat.col.close=E5484D
chat.col.button=2A3342
chat.col.button.over=364154
chat.col.scroll=5B6577
chat.col.menu=1B222D
chat.col.menu.edge=364154
# sizes: corner radius, title height, space around, space between, typing box height
chat.radius=9
chat.entry.radius=7
chat.title.h=28
chat.pad=10
chat.gap=6
chat.entry.h=26
chat.tabs.h=20
chat.toptabs.dim=0
chat.min.w=300
chat.min.h=170
# how much more solid than the background: title strip, typing box, outline
chat.title.plus=0.12
chat.entry.plus=0.2
chat.border.plus=0.25
# fonts and small shifts
chat.title.font=10
chat.title.dy=0
chat.count.font=8
chat.count.gap=8
chat.count.dy=1
chat.entry.font=9
chat.entry.dy=0
chat.hint.dy=0
chat.text.shadow=1
chat.scroll.w=9
chat.scroll.bar=5
chat.scroll.handle=36
chat.scroll.track=0.07
chat.grip=0.2
# texts
chat.count=%n here
chat.hint=Type a message
# Enter in the empty typing box takes the cursor out of the chat again (1 = yes)
chat.enter.leave=1
# after a line is sent with Enter: 0 = the cursor leaves the chat (as in WoW), 1 = it stays in for the next line
chat.enter.keep=0
# your own lines in the chat: 0 = written with your sim's name like everybody else's, 1 = ""You say:"" as the game had it
chat.me.you=0
# the typing box shows whether it is typed in (lit, border in the colour of where the text goes) or idle (dimmed)
chat.focus.show=1
chat.hint.idle=Press Enter to chat
chat.focus.edge=0.9
chat.focus.edge.w=1.5
chat.focus.plus=0.15
chat.idle.edge=0.55
chat.idle.fill=0.55
chat.idle.text=0.45
chat.menu.tip=Chat options
chat.menu.back=Background
chat.menu.size=Text size
chat.menu.stamps=Time stamps
chat.menu.on=On
chat.menu.off=Off
chat.menu.reset=Reset position and size
# options menu layout
chat.menu.w=250
chat.menu.pad=12
chat.menu.top=10
chat.menu.row=30
chat.menu.font=9
chat.menu.radius=8
chat.menu.slider.dy=19
chat.menu.slider.h=24
chat.menu.bottom=12
chat.menu.lock=Lock window
emoji.gap=6
emoji.radius=8
emoji.mark=0.3

# ---- the flat dark look for the whole game (theme.skin=0 = the original look, from the next start)
theme.skin=1
# 1 = windows, standard buttons, text boxes and sliders are painted new; 0 = they are only recoloured
theme.paint=1
theme.col.inset=0A0D12
theme.col.body=161B24
theme.col.raised=2E3849
theme.col.title=1E2531
theme.col.edge=2C3443
theme.col.text=E7EAF0
theme.col.dim=8C95A6
theme.col.accent=4F8CFF
theme.col.close=E5484D
theme.col.button=2A3342
theme.col.button.over=364154
theme.col.button.edge=3A4558
theme.col.scroll=5B6577
theme.col.tip=1B222D
theme.col.tip.edge=364154
# written text colours that are swapped (from:to, comma separated)
theme.textmap=FFF99D:E7EAF0
# windows
theme.dialog.radius=12
theme.dialog.title=30
theme.dialog.title.tall=34
theme.dialog.close.x=27
theme.dialog.close.y=7
theme.dialog.caption.y=6
theme.button.radius=8
theme.entry.radius=7
# pictures left as they are / forced to be treated as a background or as a button (16-digit ids, comma separated)
theme.skip=
theme.unskip=
theme.panel=
theme.glyph=
# how the original blue pictures are read (brightness 0..1)
theme.l0=0.27
theme.l1=0.36
theme.lw=0.315
theme.l2=0.72
theme.l3=0.86
theme.hue0=168
theme.hue1=245
theme.huefade=18
theme.yellow=1
theme.ylight=0.2
theme.edge=1
theme.welledge=1
theme.wellmin=4
theme.otherskip=0.25
theme.panel.h=60
theme.panel.w=300
theme.skip.h=400

# --- head pictures in the face tiles (drawn by the game from the 3D model) ---
# lean the model back so the camera, which looks down from above, sees the face straight on
head.tilt=-30
head.turn=35
head.size=0.235
head.top=0.05

# --- catalogue: how custom content is marked (all live) ---
# tab = a coloured corner | asterisk = white asterisk on a dark disc | dot | none
catalog.mark=tab
# RRGGBB, or the word tint for the player's own colour
catalog.mark.col=FFFFFF
# how solid, 0..1
catalog.mark.a=1
# the tab's sides (or the dot's width) in pixels
catalog.mark.size=9
# which corner: br bl tr tl
catalog.mark.corner=br
# custom content pictures drawn fresh by the game (1) or the painted ones (0); .ours = only our own items
catalog.cut.two=1
catalog.fresh=1
catalog.fresh.ours=1

# the catalogue is drawn this many times its own size (same number as scale= on the Catalog line in pellenor-ui.txt);
# tiles, outlines and the custom content mark are made at that size so they stay sharp (pellenor-140)
catalog.px=1.28889

# further objects to treat as custom content: fresh picture and our mark (hex GUIDs, comma separated)
catalog.custom.also=C8EE6E7D,02A976DF,2BABD2BC,2A43CFC6
query.w=1010
# Create a Sim: the head and outfit pickers (w/h = whole grid, tw/th = one tile, mx/my = gaps, pages.h = room for the page numbers)
cas.head.w=624
cas.head.h=194
cas.head.tw=48
cas.head.th=54
cas.head.pages.h=26
cas.body.w=646
cas.body.h=224
cas.body.tw=50
cas.body.th=100
cas.body.pages.h=26

# the profile panel on the map (section [gizmo] of pellenor-ui.txt): 1 = new look
gizmo.new=1
gizmo.pip.w=102
gizmo.pip.h=150
gizmo.pip.foot=6
gizmo.cat.x=99
gizmo.cat.y=44
gizmo.cat.size=30
gizmo.cat.gap=4
gizmo.cat.cols=2
gizmo.cat.icon=18
gizmo.closed.dx=0
people.bottom=250

# interface scale: ui.sharp=1 paints the new interface for the chosen scale (0 = stretch as before);
# scale.auto=1 lets ""Auto fit"" pick the scale from the window: 100% at scale.ref.w x scale.ref.h, never under scale.min
ui.sharp=1
scale.auto=1
scale.ref.w=1900
scale.ref.h=1000
scale.min=0.7
scale.max=3

# the sim page (section [personpage] of pellenor-ui.txt): 1 = new look
page.new=1
page.rel.w=240
page.x=20
page.y=70
page.card.w=190
page.born=Born:
page.age=Age:

# the text a new sim's description starts with (create a sim), lines separated by |
cas.desc.text=Fav. movie:|From:|Quote:

# the lot page (section [housepage] of pellenor-ui.txt): 1 = new look; person.tile=1 the small people pictures on our tile
lotpage.new=1
lotpage.x=20
lotpage.y=360
lotpage.thumb.w=132
lotpage.thumb.h=112
person.tile=1

# away from keyboard: minutes without a click or key (0 = never), and the dot's colour
afk.minutes=5
afk.col=E8B339

# general windows: band=1 brings the title strip back, tone=1 standard buttons in the player's colour
theme.dialog.band=0
theme.button.tone=1

# neighborhood page (new look)
neighpage.new=1
neigh.grid.x=16
neigh.grid.y=106
neigh.tile.w=88
neigh.tile.h=88
neigh.tile.gap=6
neigh.thumb.w=192
neigh.thumb.h=110
neigh.x=230
neigh.y=70

# bulletin board (new look: flat cards instead of paper notes)
bulletin.new=1
bulletin.list=1
bulletin.preview=sample
bulletin.title.dy=-1

# online / away dots (dots.on=0 switches them all off; sizes in pixels)
dots.on=1
dots.list=8
dots.people=10

# inbox, message windows, bookmarks (new look)
mail.new=1

# head pictures: a row is head when its longest stretch is at least head.thin of the widest stretch in the upper head.look of the sim
head.thin=0.3
head.look=0.35
head.bone=1
head.bone.up=0.2
head.bone.size=1.4
# pets (dog, cat): their own framing. turn / tilt of the model, the cut: how far past the head bone towards the nose (up), its width in head-to-neck lengths (size), a shift (dx, dy, in cut widths)
head.pet.turn=40
head.pet.tilt=-10
head.pet.up=0.12
head.pet.size=3.4
head.pet.dx=0
head.pet.dy=0
# 1 = the whole drawing of a pet with the cut marked is written next to the game (pellenor-head-full.png); 2 = for people too
head.dump=1

# bookmarks list: rows with a face
bookmarks.rows=5
bookmarks.row=42
bookmarks.w=234
bookmarks.star=16
bookmarks.star.col=F2C230

# friendship web window (new look)
web.new=1

# build mode: twelve catalogue tiles in a row like buy mode (ten for the roof tool)
build.wide=1
lotsize.label.dy=16
options.new=1
options.chat.x=150
options.sound.x=96
options.chat.y1=16
options.chat.y2=47
options.chat.y3=79
options.chat.value=138
light.sub.frames=1
light.sub.diff=5
light.sub.gap=6
cache.keep=12

# ---- the task queue (the row of tasks at the top left while playing): tiles in the new look
# queue.new=0 gives the old look back. queue.keep = room kept free left of the screen's middle (a long row is pushed together).
queue.new=1
queue.x=14
queue.y=14
queue.tile=52
# the two answer buttons under a task (accept / decline): size, gap between them, the face as a share of the button
queue.answer=26
queue.answer.gap=2
# their colours (tick, cross), how thick the mark is (share of the button), how solid the dark plate is
queue.yes.col=30A46C
queue.no.col=E5484D
queue.answer.thick=0.13
queue.answer.plate=0.96
queue.gap=6
queue.keep=150

# how long the money stays in your colour after it changes, in seconds (the original game: 0.75)
money.flash=0.25

# ---- the click menu (the circle of options around the head). pie.new=0 gives the old one back.
# pie.font = size of the words, pie.h = height of a pill, pie.pad = room left and right of the words,
# pie.r = how far the pills stand from the middle, pie.disc = size of the round tile under the head
pie.new=1
pie.font=12
pie.h=30
pie.pad=14
pie.r=70
pie.disc=84
pie.name.pad=5
pie.name.min=9
pie.name.dy=0
world.dyn.px=-0.5
world.sprite.bias=0

# --- Music loudness ---
# makes every piece of music play at the same loudness, so the music slider means the same for all of it (1 = on, 0 = off: every file as loud as it was made)
music.level=1
# the loudness all music is brought to (LUFS, the broadcast measure; lower = quieter). Loud pieces are turned down to it, quiet ones up.
music.level.target=-17
# the most a quiet piece is turned up and a loud one is turned down (dB). A piece is never turned up past the point where it would distort.
music.level.boost=8
music.level.cut=14
# the leveller: keeps music at one loudness while it plays. Quiet stretches inside a tune (soft openings, fade-outs) are
# turned up and loud ones down; it listens half a second ahead and leaves silence alone. (1 = on, 0 = off)
music.agc=1
# the loudness it aims for (percent of full loudness; the same numbers as ""loud="" in the game's sound record)
music.agc.target=12
# the most a quiet stretch is turned up and a loud one down (times)
music.agc.up=8
music.agc.down=4
# below this (percent) it counts as silence and is not turned up
music.agc.gate=0.4
# how fast it comes down when it gets loud, and how slowly it comes back up (seconds)
music.agc.attack=0.12
music.agc.release=3
# single tunes set by ear, after the leveller: music.trim.<file>=dB (minus = quieter). Heard within seconds, no update.
music.trim.tsosas5.mp3=-5
# how loud each music file is as it was made: loudness (LUFS), highest peak (dB). Measured from the files with the game's own mp3 reader.
music.loud.tsocas1_v2.mp3=-16.5,0.0
music.loud.build2.mp3=-16.5,-0.1
music.loud.build5.mp3=-14.7,0.0
music.loud.buy1.mp3=-15.2,-0.5
music.loud.buy2.mp3=-12.2,-0.8
music.loud.buy3.mp3=-16.3,-1.5
music.loud.buy4.mp3=-12.3,-0.3
music.loud.tsobuild1.mp3=-14.2,-0.6
music.loud.tsobuild3.mp3=-14.3,0.0
music.loud.tsomap2_v2.mp3=-12.5,0.0
music.loud.tsomap3.mp3=-12.5,0.0
music.loud.tsomap4_v1.mp3=-13.3,-1.8
music.loud.tsosas1_v2.mp3=-14.2,0.0
music.loud.tsosas2_v2.mp3=-13.5,0.0
music.loud.tsosas3.mp3=-14.2,-1.5
music.loud.tsosas4.mp3=-13.3,0.0
music.loud.tsosas5.mp3=-10.7,0.0
music.loud.beach1_1df26aa5.mp3=-13.1,-0.3
music.loud.beach2_fdf26aaf.mp3=-13.5,0.0
music.loud.beach3_5df26ab1.mp3=-11.6,0.0
music.loud.beach4_3df26ab2.mp3=-10.6,0.0
music.loud.beach5_ddf26ab4.mp3=-11.9,0.0
music.loud.bbmaj_bdf26ab6.mp3=-16.4,0.0
music.loud.cmaj_3df26ab8.mp3=-16.6,-1.5
music.loud.ebmaj_ddf26aba.mp3=-14.5,-0.7
music.loud.fmaj_9df26abb.mp3=-16.9,-0.6
music.loud.gmaj_fdf26abd.mp3=-15.1,0.0
music.loud.beaumont_3df26abf.mp3=-14.8,0.0
music.loud.devilsdr_3df26ac1.mp3=-14.9,0.0
music.loud.downroad_7df26ac3.mp3=-13.9,0.0
music.loud.downyon_fdf26ac5.mp3=-14.3,0.0
music.loud.sallygoo_5df26acb.mp3=-14.1,0.0
music.loud.splatter_bdf26acc.mp3=-14.1,-0.1
music.loud.turkey_bdf26ace.mp3=-13.8,-0.2
music.loud.cntryd1_5df26ad0.mp3=-12.4,-0.1
music.loud.cntryd2_1df26ad2.mp3=-12.9,0.0
music.loud.cntryd3_ddf26ad4.mp3=-13.9,0.0
music.loud.cntryd4_7df26ad6.mp3=-13.0,-0.1
music.loud.cntryd5_fdf26b71.mp3=-12.4,-0.1
music.loud.disco1_7df26b76.mp3=-13.3,0.0
music.loud.disco2_9df26b78.mp3=-14.8,0.0
music.loud.disco3_fdf26b7b.mp3=-13.3,0.0
music.loud.disco4_5df26b7c.mp3=-13.8,0.0
music.loud.disco5_5df26b7e.mp3=-15.1,0.0
music.loud.shd_dt_cheap1_be188f7d.mp3=-18.7,-4.2
music.loud.shd_dt_cheap2_de188f7f.mp3=-18.7,-4.1
music.loud.shd_dt_cheap3_1e188f80.mp3=-18.6,-4.3
music.loud.shd_dt_cheap4_fe188f82.mp3=-20.3,-4.2
music.loud.shd_dt_cheap5_de188f83.mp3=-17.6,-4.1
music.loud.shd_dt_exp1_9e188f14.mp3=-17.6,-4.1
music.loud.shd_dt_exp3_5e188f18.mp3=-19.9,-4.1
music.loud.shd_dt_exp4_7e188f19.mp3=-17.4,-4.1
music.loud.shd_dt_exp5_fe188f1b.mp3=-19.2,-4.2
music.loud.shd_dt_exp6_fe188f1c.mp3=-17.8,-4.1
music.loud.tsohor1_ea3c8889.mp3=-13.9,-0.2
music.loud.tsohor3_0a3c88a3.mp3=-14.8,-0.3
music.loud.tsohor4_0a3c88ac.mp3=-17.0,-0.4
music.loud.tsohor5_2a3c88b5.mp3=-21.7,-6.3
music.loud.tsohor6_2a3c88bd.mp3=-17.3,-0.2
music.loud.tsohor7_2a3c88c4.mp3=-15.1,-0.1
music.loud.latin1_bdf26b80.mp3=-15.8,0.0
music.loud.latin2_3df26b83.mp3=-16.0,-0.7
music.loud.latin3_7df26b84.mp3=-17.0,-0.1
music.loud.latin4_7df26b86.mp3=-16.4,-0.5
music.loud.latin5_3df26b88.mp3=-18.4,-1.4
music.loud.latin6_4a551da0.mp3=-16.2,0.0
music.loud.latin7_7df26b89.mp3=-16.5,0.0
music.loud.tsoold1_v1_4a3c88e8.mp3=-11.8,0.0
music.loud.tsoold2_v1_6a3c88ef.mp3=-10.0,0.0
music.loud.tsoold4_v1_6a3c88f5.mp3=-10.5,0.0
music.loud.tsoold6_6a3c88fd.mp3=-10.7,0.0
music.loud.tsoold7_6a3c88fe.mp3=-10.9,0.0
music.loud.tsoold7_v1_6a3c88fc.mp3=-11.0,0.0
music.loud.shp_rap1_7df26b8b.mp3=-15.0,0.0
music.loud.shp_rap2_1df26b8d.mp3=-14.8,0.0
music.loud.shp_rap3_7df26b8f.mp3=-14.0,0.0
music.loud.shp_rap4_3df26b91.mp3=-15.0,0.0
music.loud.shp_rap5_1df26b93.mp3=-13.1,0.0
music.loud.rave1_7df26b94.mp3=-14.9,0.0
music.loud.rave2_5df26b96.mp3=-11.8,0.0
music.loud.rave3_5df26b98.mp3=-12.8,0.0
music.loud.rave4_bdf26b9a.mp3=-12.9,-0.2
music.loud.rave5_ddf26bcd.mp3=-12.3,0.0
music.loud.rock1_ddf26bcf.mp3=-14.9,0.0
music.loud.rock2_1df26bd0.mp3=-15.6,0.0
music.loud.rock3_5df26bd2.mp3=-15.8,0.0
music.loud.rock4_5df26bd3.mp3=-12.3,-0.3
music.loud.rock5_ddf26bd5.mp3=-12.7,0.0
music.loud.tsosci1_8a4a80d0.mp3=-12.1,0.0
music.loud.tsosci2_8a4a80cc.mp3=-13.6,0.0
music.loud.tsosci3_8a4a80c5.mp3=-14.6,0.0
music.loud.tsosci4_8a4a80c2.mp3=-13.6,0.0
music.loud.tsosciint1_8a4a80be.mp3=-18.8,-3.0
music.loud.tsosciint2_6a4a80b7.mp3=-19.2,-3.3
music.loud.tsosciint3_6a4a80b4.mp3=-16.9,-3.1
music.loud.tsosciint4_6a4a80b0.mp3=-15.2,-3.2
music.loud.tsosciint5_6a4a80ab.mp3=-21.2,-3.2
music.loud.tsosciint6_4a4a809a.mp3=-18.3,-3.1

# --- Build tools: the try-out picture ---
# while a build tool is held, only what that tool can change is rebuilt (a floor tool leaves walls and light alone), and the
# same try-out is not rebuilt twice. 0 = rebuild everything each time, as the game did before (slow)
build.preview.narrow=1

# the mouse over the property is the eyedropper's own pointer while it is on (0 = the game's usual pointers)
pick.cursor=1
# Esc goes back from buy / build / house mode and the options to live mode (0 = off)
esc.back=1
# how many workers build the shadow shapes of things at the same time (more = shapes ready sooner, but the game stutters while they are made)
mesh.workers=2
# lamp light shines through windows and doors: into the next room, and at night out onto the ground outside (0 = off)
spill=1
# how strong (next to the lamps' own light), how far (1 = about six tiles), how close to the opening it starts (0..7 sixteenths of a tile)
spill.strength=1
spill.reach=1
spill.near=5
# each opening gives what the lamps near it give (by closeness) plus this share of the room's general lamp light; never more than spill.max
spill.ambient=0.5
spill.max=0.8
# a row of windows: 0 = their light simply adds up (glare), 1 = a row is no brighter than one window
spill.even=1
# outdoors it is only drawn when it is dark: daylight brighter than this (0..1) and it is gone, full from a quarter below
spill.day=0.75
spill.min=0.04

# ---- speech bubbles over the sims (made new in pellenor-338; everything here is live)
# the box: space around the words (from the letters themselves to the box, the same measure on every side when pad.x = pad.y), round corners, how see-through (1 = solid), outline width
bubble.pad.x=13
bubble.pad.y=13
bubble.radius=10
bubble.a=0.85
bubble.edge.w=1
bubble.edge.plus=0.08
bubble.min.w=28
# colours (RRGGBB): the box, its outline, the words
bubble.col.fill=10141B
bubble.col.edge=364154
bubble.col.text=E7EAF0
# who speaks shows in the outline (1) or not (0): staff, visitors, sims that are not players
bubble.role=1
bubble.col.admin=E5484D
bubble.col.visitor=30A46C
bubble.col.npc=8C95A6
# the words: size; 1 = in the colour the speaker picked for their chat, 0 = all in bubble.col.text; a dark shadow under them (1)
bubble.font=11
bubble.text.own=1
bubble.shadow=0
bubble.text.dy=0
# the empty room a line of text has above its capitals and under the line it stands on, as parts of the line's height
# (so the space around the words can be measured from the letters; change only if another font or size looks off)
bubble.ink.top=0.24
bubble.ink.bottom=0.06
# how wide a line may get: bubble.wrap, plus bubble.wrap.per for every letter of the message, never under .min or over .max
bubble.wrap=190
bubble.wrap.per=1.4
bubble.wrap.min=60
bubble.wrap.max=340
# the pointer towards the sim: width, length, the gap between its point and the sim's head; no pointer when the bubble
# was pushed further than bubble.tail.far from its sim
bubble.tail.w=14
bubble.tail.h=8
bubble.gap=4
bubble.fade.out=0
bubble.fade.in=10
bubble.tail.far=70
# where bubbles may not lie: a margin at the sides, top (the pills) and bottom, and a box in the bottom middle for the
# bar (bubble.keep.bar high) and, while a panel is open, the panel above it (bubble.keep.panel high in all)
bubble.keep.edge=6
bubble.keep.top=40
bubble.keep.bottom=6
bubble.keep.mid.w=700
bubble.keep.bar=52
bubble.keep.panel=150
# a sample bubble that stays over your own sim while you change these (empty = off); bubble.test.all=1: over every sim
bubble.test=
bubble.test.all=0

# ---- the map (world view) ----
# around the map: the interface's dark background instead of the sky (map.sky=1: the game's sky again).
# map.col.back: a colour of its own (RRGGBB); empty = the theme's darkest
map.sky=0
map.col.back=
# pointers to a place on the map (from the two markers, the property page, the property cards)
map.arrow.new=1
map.arrow.w=2.5
map.arrow.edge=1.25
map.arrow.edge.a=1
map.arrow.col.edge=0A0D12
map.arrow.head=12
map.arrow.head.w=11
map.arrow.a=1
# the property page's pointer
map.arrow.col=E7EAF0
# the two markers: where you are (here) and your own property (home). A colour is RRGGBB or a theme name (accent = the player's colour)
map.pin.new=1
map.pin.size=46
map.pin.radius=12
map.pin.edge.w=1.5
map.pin.a=0.94
map.pin.icon=26
map.pin.here.col=accent
map.pin.here.icon=map-pin
map.pin.home.col=30A46C
map.pin.home.icon=home
# the window is dark from the first moment at the start of the game (0 = as before)
start.dark=1
load.font=14
load.font.small=12
load.line=1.9
load.dy=0
undo.on=1
undo.key=1
undo.steps=30
neigh.new=1
stars.col=FFD45E
stars.col.off=3A4A63
ui.preview=
eod.trade.oldbg=0
eod.trade.x=158
eod.trade.w=-145
eod.trade.bottom=40
eod.dresser.x=7
eod.dresser.w=90
eod.dresser.bottom=0
eod.dresser.top=-35
eod.new=1
eod.door.x=7
eod.door.w=-26
eod.door.top=-35
eod.door.bottom=-21
eod.pizza.x=7
eod.pizza.w=32
eod.pizza.top=-35
eod.pizza.bottom=-16
eod.makeover.x=7
eod.makeover.w=90
eod.makeover.top=-35
eod.makeover.bottom=-23
eod.cashier.x=7
eod.cashier.w=90
eod.cashier.top=-35
eod.cashier.bottom=0
eod.dance.x=7
eod.dance.w=32
eod.dance.top=-35
eod.dance.bottom=-16
eod.paper.x=7
eod.paper.w=-24
eod.paper.top=-35
eod.paper.bottom=-16
eod.rack.x=7
eod.rack.w=90
eod.rack.top=-35
eod.rack.bottom=1
eod.rackowner.x=7
eod.rackowner.w=90
eod.rackowner.top=-35
eod.rackowner.bottom=1
eod.scoreboard.x=7
eod.scoreboard.w=-24
eod.scoreboard.top=-35
eod.scoreboard.bottom=-16
scoreboard.team.w=144
eod.trunk.x=7
eod.trunk.w=90
eod.trunk.top=-35
eod.trunk.bottom=0
trunk.thumb.h=58
trunk.grid.h=125
trunk.arrow.h=125
eod.war.x=7
eod.war.w=32
eod.war.top=-35
eod.war.bottom=-16
eod.timer.x=7
eod.timer.w=-24
eod.timer.top=-35
eod.timer.bottom=-16
eod.card.x=7
eod.card.w=90
eod.card.top=-35
eod.card.bottom=-16
card.preview=manage
band.preview=game
maze.preview=charisma
news.preview=item
eod.maze.x=7
eod.maze.w=90
eod.maze.top=-35
eod.maze.bottom=-16
eod.ncdance.x=7
eod.ncdance.w=32
eod.ncdance.top=-35
eod.ncdance.bottom=-16
eod.dj.x=7
eod.dj.w=90
eod.dj.top=-35
eod.dj.bottom=-16
eod.news.x=7
eod.news.w=90
eod.bulletin.x=7
eod.bulletin.w=-24
eod.bulletin.top=-35
eod.bulletin.bottom=-16
eod.buzzer.x=7
eod.buzzer.w=-24
eod.buzzer.top=-35
eod.buzzer.bottom=-16
buzzer.preview=ready
buzzerhost.preview=main
eod.buzzerhost.x=7
eod.buzzerhost.w=90
buzzerhost.face.x=66
buzzerhost.face.dx=145
buzzerhost.face.y=145
buzzerhost.ring.w=137
buzzerhost.ring.h=220
eod.band.x=7
eod.band.w=90
eod.band.top=-35
eod.band.bottom=-16
eod.bandgame.x=7
eod.bandgame.w=90
eod.bandgame.top=20
eod.bandgame.bottom=0
band.face.y=241
band.note.x=26
band.note.w=40
band.note.gap=6
pizza.icon.dough=baguette
pizza.icon.pepperoni=meat
eod.slots.x=7
eod.slots.w=-12
eod.slots.bottom=-53
eod.slots.top=-7
eod.slotsowner.x=7
eod.slotsowner.w=-24
eod.slotsowner.top=-35
eod.slotsowner.bottom=-26
eod.roulette.x=-12
eod.roulette.w=81
eod.roulette.top=1
eod.roulette.bottom=-5
eod.rouletteowner.x=7
eod.rouletteowner.w=-24
eod.rouletteowner.top=-35
eod.rouletteowner.bottom=-26
eod.blackjackowner.x=7
eod.blackjackowner.w=-24
eod.blackjackowner.top=-35
eod.blackjackowner.bottom=-26
eod.blackjack.x=7
eod.blackjack.w=68
eod.blackjack.top=-7
eod.blackjack.bottom=49
roulette.chip.100.col=8E4EC6
eod.holdemowner.x=7
eod.holdemowner.w=-24
eod.holdemowner.top=-35
eod.holdemowner.bottom=-26
eod.holdem.x=7
eod.holdem.w=24
eod.holdem.top=-7
eod.holdem.bottom=44
eod.property.x=7
eod.property.w=-24
eod.property.top=-57
eod.property.bottom=-124
eod.signs.x=7
eod.signs.w=-24
eod.signs.top=-35
eod.signs.bottom=-16
swatch.lit=0.4
modmenu.h=222
needtip.x=16
credits.h=296
eod.side.force=0
zoom.sharp=0
zoom.smooth=0
zoom.settle=0
zoom.fine=1
zoom.debug=0
zoom.test=0
stand.sample.owner=0
# garden plots are drawn darker the wetter they are (0.3 = 30 % darker when full of water; 0 = off)
garden.wet.dark=0.3
# walls tried out with the wall / fence tool redo the light at every step (1) or only when really built (0, faster)
build.preview.light=0
debug.pose=0
# strip of ground kept free of the sun shadow on the shadow side of a free-standing wall, in tiles (0 = off)
wall.free=0
# how soft the edges of the sun patches in closed rooms are, in tiles (0 = hard edges)
sun.soft=0.1

# REAL SUN (pellenor-545): floors, walls, things and sims take the sun from the sun map (1), or the old way (0)
sun.real=1
sun.strength=1
sun.gap.floor=0.06
sun.gap.thing=0.01
# pellenor-744: fixed height (floors) added to the gap of things and sims; keeps a top from speckling itself
sun.gap.thing.up=0.02
sun.thing.h=1
sun.gap.wall=0.065
sun.face=5
light.dump=0
wall.lean=0
sun.debug=0
sun.sweep=7456
sun.sweep.mode=0
sun.sweep.from=0.30
sun.sweep.to=0.70
sun.sweep.steps=5
sun.sweep.wait=30
sun.sweep.scale=1
sun.sweep.map=0
sun.snap=0
sun.passes=1
sun.flat=1
sun.pro=1
light.dbg=0
wall.light.face=0
wall.light.flat=0
wall.light.floor=0
sun.share=0.75
sun.sky=0
sun.pro.dump=0
sun.pro.mode=0
sun.pro.res=1.5
wall.light.corner=0
sun.fade.start=2
sun.fade.end=6
town.icon=town-hall
town.icon.col=accent
sun.blur=1
sun.blur.grow=0.01
sun.blur.max=2.5
sun.windows=1
sun.glass=1
sun.glass.boost=1.5
sun.glass.panel=0.08
sun.windows.depth=0
sun.windows.cut=0.5
sun.windows.sliver=0
sun.windows.base=0
sun.windows.dump=1
debug.floors=0
debug.perf=0

# pellenor-736: plant box thickness in tiles (screen crop of the plant fence pictures)
plant.thick=0.33
counter.fill=1

# pellenor-757 fix (6 Dec 2026): needs panel. Rows back to 20 / box 100 high (it sat on the bottom bar);
# more room BETWEEN THE TWO COLUMNS for the honey timer (""53m""): col 190 -> 216, box 478 -> 504 wide (centred).
live.needs.row=20
live.h=100
live.needs.col=216
live.w=504
pier.shadow.deck=0.3
pier.shadow.pad=0.26
pier.step.lead=0.35
pier.step.face=0.22
pier.cut=3
pier.cut.z=1
pier.cut.band=0.55
pier.land.band=0.75");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Parses the text and applies it to the target fields. Each setting takes its value from
        /// the new table, or from the default written beside its F call when the key is missing or
        /// unreadable. Removing a line from the text therefore resets that setting to its default;
        /// it does not keep the previous value.
        /// </summary>
        public static void Load(string text)
        {
            // The == on strings compares content, not reference, so a new string object holding
            // the same text still counts as a repeat.
            if (text == null || text == LastText) return;
            LastText = text;

            // A new dictionary on every call. Keys dropped from the text disappear instead of
            // lingering from an older load.
            var dict = new Dictionary<string, string>();
            // Splitting on '\n' alone handles both line-ending styles, because the Trim below
            // removes a trailing '\r'.
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                // Only a '#' at the start of the trimmed line marks a comment. A '#' further along
                // the line stays part of the value, so a colour written as #RRGGBB inside a value
                // survives.
                if (line.Length == 0 || line[0] == '#') continue;
                int eq = line.IndexOf('=');
                // eq <= 0 skips lines with no '=' at all (IndexOf gives -1) and lines that start
                // with '=' (no key). Only the first '=' splits the line, so a=b=c stores key a
                // with the value b=c.
                if (eq <= 0) continue;
                // Assignment by index rather than Add, so a repeated key keeps the last value seen
                // and throws no exception.
                dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            // From here on, every F and S call in this method reads the new table.
            Values = dict;

            Color[] palette = null;
            // A null default tells a missing key apart from one present with an empty value. An
            // empty value goes through the loop and yields no colours.
            string tintTable = S("tint.colors", null);
            if (tintTable != null)
            {
                var list = new List<Color>();
                foreach (string part in tintTable.Split(','))
                {
                    // Each entry is trimmed and may carry a leading '#'. Only exactly six hex
                    // digits count, so three-digit or eight-digit entries are skipped without
                    // error. Example: 12AB34 gives v = 0x12AB34, which the shifts split into red
                    // 18, green 171 and blue 52.
                    string hex = part.Trim().TrimStart('#');
                    uint v;
                    if (hex.Length == 6 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                        list.Add(new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255));
                }
                // An empty list, like a missing key, leaves palette null, and PellenorSetPalette
                // receives null in that case.
                if (list.Count > 0) palette = list.ToArray();
            }
            // tint.strength falls back to 0.6 when it is missing or unreadable. The palette and
            // strength are handed over on every load, with no change check.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSetPalette(palette, F("tint.strength", 0.6f));
            CYVEFEN.LotView.Utils.Camera.CameraController2D.PellenorDragRotatePx = F("rot.px", 80f);
            // Any non-zero value turns inversion on here, negative values included. Most switches
            // below use > 0, where a negative value means off.
            CYVEFEN.LotView.Utils.Camera.CameraController2D.PellenorDragInvert = F("rot.invert", 0f) != 0f;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSimShadowBias = F("sim.shadow.bias", -0.0002f);
            // Like rot.invert, any non-zero value counts as on, so -1 enables the window-glow
            // shadow.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorGlowSimShadow = F("sim.shadow.windows", 1f) != 0f;
            // The cast truncates toward zero, so 1.7 becomes 1 and -0.5 becomes 0.
            CYVEFEN.LotView.Components.ObjectComponent.PellenorHeldLook = (int)F("hold.look", 1f);
            // The old value is read before the write so the two can be compared. This read, write
            // and compare pattern recurs for most keys below that feed cached data.
            bool holeOld = CYVEFEN.LotView.Components.PellenorWallHoles.Enabled;
            CYVEFEN.LotView.Components.PellenorWallHoles.Enabled = F("place.lift.hole", 1f) > 0f;
            if (holeOld != CYVEFEN.LotView.Components.PellenorWallHoles.Enabled)
                CYVEFEN.Client.UI.Panels.PellenorLive.PellenorHoleRedo = true;
            // This old value is compared further down, after the door-clip, counter-fill and plant
            // settings have been written.
            bool bhOld = CYVEFEN.LotView.Components.PellenorWallHoles.BackShapes;
            CYVEFEN.LotView.Components.PellenorWallHoles.BackShapes = F("wall.backshape", 1f) > 0f;
            // The door-clip and counter-fill values are only written. None of them raises a redo
            // flag or bumps a version, and the keys missing from the text use the defaults shown.
            CYVEFEN.LotView.Components.ObjectComponent.PellenorJunctionClip = F("wall.doorclip", 1f) > 0f;
            CYVEFEN.LotView.Components.ObjectComponent.PellenorJunctionMargin = F("wall.doorclip.margin", 0.25f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorJunctionDebug = (int)F("wall.doorclip.debug", 0f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillOn = F("counter.fill", 1f) > 0f;
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillShift = F("counter.fill.shift", 0.3f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillBox = F("counter.fill.box", 0.2f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillPush = F("counter.fill.push", -4f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillNear = F("counter.fill.near", 0f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillSide = F("counter.fill.side", 0f);
            CYVEFEN.LotView.Components.ObjectComponent.PellenorFillRot = F("counter.fill.rot", 1f) > 0f;
            float thickOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorCropThick;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorCropThick = F("plant.thick", 0.33f);
            // A plant.thick change bumps PellenorPlantFence.ParamVersion; an unchanged value
            // leaves it alone.
            if (thickOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorCropThick)
                CYVEFEN.SimAntics.Model.PellenorPlantFence.ParamVersion++;
            if (bhOld != CYVEFEN.LotView.Components.PellenorWallHoles.BackShapes)
                CYVEFEN.Client.UI.Panels.PellenorLive.PellenorHoleRedo = true;
            // spillOld and nearOld are held until the final spill check, where a change to either
            // of them asks for the highest redo level.
            bool spillOld = CYVEFEN.SimAntics.VMContext.PellenorSpill;
            CYVEFEN.SimAntics.VMContext.PellenorSpill = F("spill", 1f) > 0f;
            float nearOld = CYVEFEN.SimAntics.VMContext.PellenorSpillNear;
            CYVEFEN.SimAntics.VMContext.PellenorSpillNear = F("spill.near", 5f);

            // Strength, reach, day and min are captured here, before any of them is written. Day
            // and min are written much later, so the final check still compares them with the
            // values from before this load.
            float stOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillStrength, reachOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillReach,
                  dayOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillDay, minOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMin;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillStrength = F("spill.strength", 1f);
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillReach = F("spill.reach", 1f);
            float ambOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillAmbient;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillAmbient = F("spill.ambient", 0.5f);
            float evenOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillEven;
            float maxOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMax;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMax = F("spill.max", 0.8f);
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillEven = F("spill.even", 1f);
            // Example: if spill.max goes from 0.8 to 0.9 while PellenorSpillRedo is 0, it becomes
            // 1. If it was already 2, Math.Max keeps 2.
            if (ambOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillAmbient || maxOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMax || evenOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillEven)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            // Only written here. Its change is detected in the final spill check through minOld.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMin = F("spill.min", 0.04f);
            bool sunMapOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunMapOn;
            // sun.map has no line in the built-in text, so its default of 1 keeps the sun map on.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunMapOn = F("sun.map", 1f) > 0f;
            if (sunMapOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunMapOn)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float shareOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunShare;
            // sun.share and sun.sky share one test. A change to either asks for a level-1 redo.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunShare = F("sun.share", 0.75f);
            float skyOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSkyMin;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSkyMin = F("sun.sky", 0.00f);
            if (shareOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunShare || skyOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSkyMin)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float proResOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorProRes;
            // sun.pro.res changes the resolution of what is built, so any difference asks for
            // level 1.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorProRes = F("sun.pro.res", 1.5f);
            if (proResOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorProRes)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float fadeStart = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeStart;
            float fadeEnd = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeEnd;
            // Both fade bounds are written before the test, which catches a change to either one.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeStart = F("sun.fade.start", 2f);
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeEnd = F("sun.fade.end", 6f);
            if (fadeStart != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeStart || fadeEnd != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFadeEnd)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            // The three blur values are packed into one Vector4 whose fourth component is 0.
            // Unlike the settings around it, this write never raises a redo flag.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorProSoft = new Vector4(F("sun.blur", 0.6f), F("sun.blur.grow", 0.04f), F("sun.blur.max", 8f), 0f);
            float maskOld = CYVEFEN.LotView.RC.WallComponentRC.PellenorMaskCut;
            // A changed window cut asks for a level-1 redo, not for PellenorHoleRedo.
            CYVEFEN.LotView.RC.WallComponentRC.PellenorMaskCut = F("sun.windows.cut", 0.5f);
            if (maskOld != CYVEFEN.LotView.RC.WallComponentRC.PellenorMaskCut)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            // sun.windows.lower, debug.perf and sun.thing.h are written with no change check and
            // raise nothing.
            CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowLower = F("sun.windows.lower", 0f);
            CYVEFEN.Common.Utils.PellenorPerf.Enabled = F("debug.perf", 0f) > 0f;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorThingH = F("sun.thing.h", 1f);
            int reOld = CYVEFEN.LotView.Components.PellenorWallHoles.RightEdge;
            // The value is truncated to int, so 0.9 becomes 0 and counts as unchanged when the
            // stored value was already 0.
            CYVEFEN.LotView.Components.PellenorWallHoles.RightEdge = (int)F("sun.windows.edge", 0.0f);
            if (reOld != CYVEFEN.LotView.Components.PellenorWallHoles.RightEdge)
                PellenorHoleRedo = true;
            bool ffOld = CYVEFEN.LotView.Components._3DFloorGeometry.PellenorFloorDump;
            CYVEFEN.LotView.Components._3DFloorGeometry.PellenorFloorDump = F("debug.floors", 0f) > 0f;
            // Only an off-to-on switch of debug.floors clears PellenorFloorSeen; staying on keeps
            // what it holds. The same key also sets PellenorFloorLog as a whole number, so
            // debug.floors=2 gives dump on and log level 2.
            if (!ffOld && CYVEFEN.LotView.Components._3DFloorGeometry.PellenorFloorDump)
                CYVEFEN.LotView.Components._3DFloorGeometry.PellenorFloorSeen.Clear();
            CYVEFEN.LotView.Components._3DFloorGeometry.PellenorFloorLog = (int)F("debug.floors", 0f);
            float panelOld = CYVEFEN.LotView.Components.PellenorWallHoles.PanelFrac;
            // The glass panel fraction and the door switch below each set PellenorHoleRedo on
            // their own test, so either change is enough.
            CYVEFEN.LotView.Components.PellenorWallHoles.PanelFrac = F("sun.glass.panel", 0.08f);
            if (panelOld != CYVEFEN.LotView.Components.PellenorWallHoles.PanelFrac)
                PellenorHoleRedo = true;
            bool doorBitsOld = CYVEFEN.LotView.Components.PellenorWallHoles.DoorBits;
            CYVEFEN.LotView.Components.PellenorWallHoles.DoorBits = F("sun.glass.door", 1f) > 0f;
            if (doorBitsOld != CYVEFEN.LotView.Components.PellenorWallHoles.DoorBits)
                PellenorHoleRedo = true;
            bool exactOld = CYVEFEN.LotView.RC.WallComponentRC.PellenorExact;
            // exact and dump share one test below. A change in either one sets PellenorHoleRedo.
            CYVEFEN.LotView.RC.WallComponentRC.PellenorExact = F("sun.windows.exact", 1f) > 0f;
            bool dumpOld = CYVEFEN.LotView.RC.WallComponentRC.PellenorDumpMasks;
            CYVEFEN.LotView.RC.WallComponentRC.PellenorDumpMasks = F("sun.windows.dump", 0f) > 0f;
            if (exactOld != CYVEFEN.LotView.RC.WallComponentRC.PellenorExact || dumpOld != CYVEFEN.LotView.RC.WallComponentRC.PellenorDumpMasks)
                PellenorHoleRedo = true;
            bool groupOld = CYVEFEN.LotView.RC.WallComponentRC.PellenorGroupFit;
            CYVEFEN.LotView.RC.WallComponentRC.PellenorGroupFit = F("sun.windows.group", 0f) > 0f;
            if (groupOld != CYVEFEN.LotView.RC.WallComponentRC.PellenorGroupFit)
                PellenorHoleRedo = true;
            int baseOld = CYVEFEN.LotView.Components.PellenorWallHoles.BaseRows;
            // base and sliver are truncated to int before the compare, so 2.4 and 2 count as the
            // same value.
            CYVEFEN.LotView.Components.PellenorWallHoles.BaseRows = (int)F("sun.windows.base", 0f);
            if (baseOld != CYVEFEN.LotView.Components.PellenorWallHoles.BaseRows)
                PellenorHoleRedo = true;
            int sliverOld = CYVEFEN.LotView.Components.PellenorWallHoles.SliverSize;
            CYVEFEN.LotView.Components.PellenorWallHoles.SliverSize = (int)F("sun.windows.sliver", 0f);
            if (sliverOld != CYVEFEN.LotView.Components.PellenorWallHoles.SliverSize)
                PellenorHoleRedo = true;
            bool depthOld = CYVEFEN.LotView.Components.PellenorWallHoles.Reproject;
            // sun.windows.depth defaults to 1 here when the line is missing; the built-in text
            // sets 0.
            CYVEFEN.LotView.Components.PellenorWallHoles.Reproject = F("sun.windows.depth", 1f) > 0f;
            if (depthOld != CYVEFEN.LotView.Components.PellenorWallHoles.Reproject)
                PellenorHoleRedo = true;
            bool glassOld = CYVEFEN.LotView.Components.PellenorWallHoles.GlassOn;
            float glassBoostOld = CYVEFEN.LotView.Components.PellenorWallHoles.GlassBoost;
            // Both glass fields are written before one shared test, so a change to the switch or
            // to the boost alone sets PellenorHoleRedo.
            CYVEFEN.LotView.Components.PellenorWallHoles.GlassOn = F("sun.glass", 1f) > 0f;
            CYVEFEN.LotView.Components.PellenorWallHoles.GlassBoost = F("sun.glass.boost", 1.5f);
            if (glassOld != CYVEFEN.LotView.Components.PellenorWallHoles.GlassOn || glassBoostOld != CYVEFEN.LotView.Components.PellenorWallHoles.GlassBoost)
                PellenorHoleRedo = true;
            // sun.windows picks a mode by range. Up to 0.5 means off, 1 means window shapes, 2
            // means window shapes on both faces, and above 2.5 means PellenorSunWindows instead of
            // shapes; for example, 3 turns shapes and both faces off. A change to shapes or faces
            // asks for wall holes again. A change to PellenorSunWindows asks for a new light map.
            float win = F("sun.windows", 0f);
            // All three old values are read before any of them is written. Each comparison below
            // sees the value left by the previous load, even though the three fields are set in a
            // different order.
            bool winOk = CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowShapes;
            bool winAll = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSunWindows;
            bool winFaces = CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowBothFaces;
            CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowBothFaces = win > 1.5f && win < 2.5f;
            if (winFaces != CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowBothFaces)
                PellenorHoleRedo = true;
            CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowShapes = win > 0.5f && win < 2.5f;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSunWindows = win > 2.5f;
            if (winOk != CYVEFEN.LotView.RC.WallComponentRC.PellenorWindowShapes)
                PellenorHoleRedo = true;
            if (winAll != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSunWindows)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);

            // promodeOld holds the value just read from the table. The field is written, and a
            // level-1 redo asked for, only when it differs from the stored value, so the same
            // value twice does nothing.
            int promodeOld = (int)F("sun.pro.mode", 0f);
            if (promodeOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorProMode) { CYVEFEN.LotView.LMap.LMapBatch.PellenorProMode = promodeOld; PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1); }
            // Same pattern as sun.pro.mode: the new value is truncated to int, and the field is
            // written only when it differs.
            int produmpOld = (int)F("sun.pro.dump", 0f);
            if (produmpOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorProDumpWant) { CYVEFEN.LotView.LMap.LMapBatch.PellenorProDumpWant = produmpOld; PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1); }
            // Four wall-light values in one Vector4, in the order face, flat, floor, corner. No
            // redo follows a change to them.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorWallLight = new Vector4(F("wall.light.face", 0f), F("wall.light.flat", 0f), F("wall.light.floor", 0f), F("wall.light.corner", 0f));
            float leanOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorWallLean;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorWallLean = F("wall.lean", 0f);
            // wall.lean and sun.debug each ask for level 1 when their float value differs from the
            // last load's.
            if (leanOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorWallLean) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float sunDbgOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunDebug;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunDebug = F("sun.debug", 0f);
            if (sunDbgOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunDebug) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);

            bool proLiveOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorProLive;
            // sun.pro, sun.flat and sun.passes default to on. sun.snap defaults to off. Each one
            // asks for level 1 only when its on/off state flips, so 1 and 2 count as the same
            // state.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorProLive = F("sun.pro", 1f) > 0f;
            if (proLiveOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorProLive) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            bool proFlatOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFlat;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFlat = F("sun.flat", 1f) > 0f;
            if (proFlatOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunFlat) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            bool proPassOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunPasses;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunPasses = F("sun.passes", 1f) > 0f;
            if (proPassOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunPasses) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            bool proSnapOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunSnap;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunSnap = F("sun.snap", 0f) > 0f;
            if (proSnapOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunSnap) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            bool proOnOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunReal;
            float stOldS = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunStrength;
            // sun.real defaults to 0 here, so removing its line turns the real sun off, while
            // sun.pro and sun.flat default to on.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunReal = F("sun.real", 0f) > 0f;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunStrength = F("sun.strength", 1f);
            var optOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorSunOpt;
            var thUpOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorThingUp;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorThingUp = F("sun.gap.thing.up", 0.02f);
            // Only the sign of sun.face is kept: any negative value gives -1, and zero or a
            // positive value gives 1. So sun.face=5 and sun.face=1 store the same vector and ask
            // for no redo. The != on Vector4 compares all four components, so a change to any of
            // the three gaps asks for level 1.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSunOpt = new Vector4(F("sun.gap.floor", 0.010f), F("sun.gap.thing", 0.010f), F("sun.gap.wall", 0.065f), F("sun.face", 1f) < 0f ? -1f : 1f);
            if (proOnOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunReal || stOldS != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunStrength || optOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSunOpt || thUpOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorThingUp)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float ceilOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilMode;
            // ceil.cut and ceil.allow have no line in the built-in text, so 1 and 0.03 apply.
            // Either one changing asks for level 1.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilMode = F("ceil.cut", 1f);
            float ceilAllowOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilAllow;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilAllow = F("ceil.allow", 0.03f);
            if (ceilOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilMode || ceilAllowOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorCeilAllow) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            bool coverPreOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverPre;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverPre = F("sun.pre", 1f) > 0f;
            if (coverPreOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverPre) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float softOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverSoft;
            // The built-in text sets sun.soft to 0.1. The 0.3 applies only when the line is
            // missing or unreadable.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverSoft = F("sun.soft", 0.3f);
            if (softOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorCoverSoft) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            float freeOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorWallFree;
            // The built-in text sets wall.free to 0, which differs from this default of 0.12.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorWallFree = F("wall.free", 0.12f);
            if (freeOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorWallFree) PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);
            // spill.day is written last of the spill values, right before the check that compares
            // it with dayOld.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillDay = F("spill.day", 0.75f);
            // Turning spill on or off, or moving spill.near, sets the highest level, 2. Strength,
            // reach, day and min only ask for level 1. Every other request in this method goes
            // through Math.Max. This class only ever raises PellenorSpillRedo and only ever sets
            // PellenorHoleRedo to true; it never lowers or clears either.
            if (spillOld != CYVEFEN.SimAntics.VMContext.PellenorSpill || nearOld != CYVEFEN.SimAntics.VMContext.PellenorSpillNear)
                PellenorSpillRedo = 2;
            else if (stOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillStrength || reachOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillReach
                || dayOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillDay || minOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorSpillMin)
                PellenorSpillRedo = Math.Max(PellenorSpillRedo, 1);

            // A missing key gives the default shown. A key present with an empty value gives an
            // empty string, because S returns the stored value as it is.
            CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorRepoCmd.TakeSound = S("repo.sound.take", "ui_moneyback");
            CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorBillCmd.PaidSound = S("bills.sound.paid", "ui_object_place");
            CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorBillCmd.ArrivedSound = S("bills.sound.arrived", "");

            // This try covers the music gains and trims, the mesh workers and the automatic gain
            // settings. An exception inside it skips only the rest of this block; the lines after
            // it still run, and Version is still bumped.
            try
            {
                // The gain table is built new and assigned even when music.level is off, so
                // switching levelling off hands over an empty table, not null.
                var gains = new System.Collections.Generic.Dictionary<string, float>();
                if (F("music.level", 1f) > 0f)
                {
                    float target = F("music.level.target", -17f);
                    float boost = F("music.level.boost", 8f);
                    float cut = F("music.level.cut", 14f);
                    var ci = System.Globalization.CultureInfo.InvariantCulture;
                    // Walks every key in the current table, and any key starting with music.loud.
                    // counts. A new file is added with a new line and no code change. Each key
                    // writes its own entry, so the order of the walk does not matter.
                    foreach (var kv in Values)
                    {
                        if (!kv.Key.StartsWith("music.loud.")) continue;
                        // The value has the form lufs,peak. float.TryParse sets peak to 0 when it
                        // fails, so a missing or unreadable peak both mean 0 dB, which leaves no
                        // headroom for a boost.
                        var parts = (kv.Value ?? "").Split(',');
                        float lufs;
                        float peak = 0f;
                        // An unreadable loudness skips the file, which then has no entry in the
                        // gain table.
                        if (!float.TryParse(parts[0], System.Globalization.NumberStyles.Float, ci, out lufs)) continue;
                        if (parts.Length > 1) float.TryParse(parts[1], System.Globalization.NumberStyles.Float, ci, out peak);
                        // A positive db means the file is quieter than the target, so it is turned
                        // up. The boost is capped by music.level.boost and by the headroom -peak,
                        // and a positive peak gives a headroom of 0. Example: target -17 and
                        // tsosciint5 at -21.2 LUFS with peak -3.2 give db 4.2, capped to 3.2 by
                        // the headroom.
                        float db = target - lufs;
                        if (db > 0f) db = System.Math.Min(db, System.Math.Min(boost, System.Math.Max(0f, -peak)));
                        else db = System.Math.Max(db, -cut);
                        // Converts decibels to a linear amplitude factor as 10^(db/20): -6.3 dB
                        // gives about 0.484 and 3.2 dB about 1.445. The key is the part after the
                        // prefix, in lower case, such as tsosas5.mp3, so lookups do not depend on
                        // letter case.
                        gains[kv.Key.Substring("music.loud.".Length).ToLowerInvariant()] = (float)System.Math.Pow(10.0, db / 20.0);
                    }
                }
                // Trims are built and applied below independently of music.level, so they still
                // apply with levelling switched off.
                CYVEFEN.Common.Audio.MP3Player.PellenorGains = gains;
                var trims = new System.Collections.Generic.Dictionary<string, float>();
                {
                    var ci = System.Globalization.CultureInfo.InvariantCulture;
                    foreach (var kv in Values)
                    {
                        if (!kv.Key.StartsWith("music.trim.")) continue;
                        float db;
                        // The value is trimmed again before parsing. An unreadable value is
                        // skipped, so that file gets no trim.
                        if (!float.TryParse((kv.Value ?? "").Trim(), System.Globalization.NumberStyles.Float, ci, out db)) continue;
                        // Clamped to -24..+3 dB before use, so music.trim.x=-30 acts as -24. A
                        // trim of exactly 0 is left out, since its factor would be 1.
                        db = System.Math.Max(-24f, System.Math.Min(3f, db));
                        if (db == 0f) continue;
                        // Example: the built-in -5 dB trim becomes 10^(-5/20), about 0.562.
                        trims[kv.Key.Substring("music.trim.".Length).ToLowerInvariant()] = (float)System.Math.Pow(10.0, db / 20.0);
                    }
                    CYVEFEN.Common.Audio.MP3Player.PellenorTrims = trims;
                }
                // Clamped to 1..16 and then truncated, so 0 becomes 1, 2.7 becomes 2 and 40
                // becomes 16.
                CYVEFEN.Files.RC.DGRP3DMesh.PellenorMaxActive = (int)System.Math.Max(1f, System.Math.Min(16f, F("mesh.workers", 2f)));
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcOn = F("music.agc", 1f) > 0f;
                // A percentage divided by 100 and clamped to 0.01..0.5. The default 12 gives 0.12,
                // and 80 would give 0.5.
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcTarget = System.Math.Max(0.01f, System.Math.Min(0.5f, F("music.agc.target", 12f) / 100f));
                // The up and down factors are both clamped to 1..16, so a value below 1 cannot
                // turn a boost into a cut.
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcUp = System.Math.Max(1f, System.Math.Min(16f, F("music.agc.up", 8f)));
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcDown = System.Math.Max(1f, System.Math.Min(16f, F("music.agc.down", 4f)));
                // The gate percentage becomes a fraction that is never negative: 0.4 gives 0.004.
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcGate = System.Math.Max(0f, F("music.agc.gate", 0.4f) / 100f);
                // Attack and release are passed on in seconds with no clamp.
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcAttack = F("music.agc.attack", 0.12f);
                CYVEFEN.Common.Audio.MP3Player.PellenorAgcRelease = F("music.agc.release", 3f);
            }
            catch (Exception) { }
            // Neither build-preview switch raises a redo flag. Their values are simply written.
            CYVEFEN.SimAntics.VMArchitecture.PellenorNarrow = F("build.preview.narrow", 1f) > 0f;
            CYVEFEN.SimAntics.VMArchitecture.PellenorTryLight = F("build.preview.light", 0f) > 0f;
            // The int defaults are converted to float for F, and the result is truncated back to
            // int. The vm.buffer keys have no line in the built-in text, so these fields start at
            // 4, 90 and 1.
            CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.PellenorMinBuffer = (int)F("vm.buffer.min", 4);
            CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.PellenorStableTicks = (int)F("vm.buffer.stable", 90);
            CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.PellenorGrow = (int)F("vm.buffer.grow", 1);
            CYVEFEN.SimAntics.VM.PellenorHoldFraction = F("vm.fraction.hold", 1f) > 0f;
            // light.step has a floor of 0.0002, so a zero or negative entry still leaves a
            // positive step.
            CYVEFEN.LotView.BlueprintChanges.PellenorLightStep = System.Math.Max(0.0002f, F("light.step", 0.001f));
            CYVEFEN.LotView.BlueprintChanges.PellenorLightDefer = F("light.defer", 1f) > 0f;
            // The built-in text sets frames 1, gap 6 and diff 5. The defaults here, 2, 4 and 4,
            // apply only when a line is missing.
            CYVEFEN.LotView.Components.SubWorldComponent.PellenorSubFrames = (int)F("light.sub.frames", 2f);
            CYVEFEN.LotView.Components.SubWorldComponent.PellenorSubGap = (int)F("light.sub.gap", 4f);
            CYVEFEN.LotView.Components.SubWorldComponent.PellenorSubDiff = (int)F("light.sub.diff", 4f);
            CYVEFEN.LotView.Components.SubWorldComponent.PellenorSubEvery = F("light.sub.every", 0.75f);
            CYVEFEN.LotView.BlueprintChanges.PellenorSubRoundRobin = F("light.sub.rr", 0f) > 0f;
            // cache.keep is 12 in the built-in text. The 1 applies only when the line is missing
            // or unreadable.
            CYVEFEN.Common.Utils.TimedReferenceController.PellenorKeep = F("cache.keep", 1f);
            CYVEFEN.LotView.Model.TimedDynamicStaticLayers.PellenorHold = F("world.dyn.hold", 0f) > 0f;
            CYVEFEN.LotView.Model.TimedDynamicStaticLayers.PellenorAll = F("world.dyn.all", 0f) > 0f;
            CYVEFEN.LotView.WorldEntities.PellenorDynBias = F("world.dyn.bias", 0f);
            // light.dbg is truncated to int before the compare, so 1.5 and 1 count as the same
            // value and bump nothing.
            int lightDbgOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorDbg;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorDbg = (int)F("light.dbg", 0f);
            // PellenorDbgVersion is shared. A change to light.dbg, pier.shadow, pier.shadow.deck
            // or pier.shadow.pad each bumps it once.
            if (lightDbgOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorDbg) CYVEFEN.LotView.LMap.LMapBatch.PellenorDbgVersion++;
            float sbOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBias;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBias = F("world.sprite.bias", 0f);
            // PellenorSpriteBiasVersion is shared by world.sprite.bias, pier.depth, pier.cut,
            // pier.land.band, pier.cut.band and pier.cut.z. One load bumps it once per changed
            // key.
            if (sbOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBias) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;
            float pullOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierPull;
            // pier.depth has no line in the built-in text, so 10 applies. A change to it bumps the
            // sprite-bias version.
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierPull = F("pier.depth", 10.0f);
            if (pullOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierPull) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;

            // Clamped to 0..0.5. pier.step has no line in the built-in text, so 0.085 is used.
            CYVEFEN.LotView.Components.AvatarComponent.PellenorPierStep = System.Math.Max(0f, System.Math.Min(0.5f, F("pier.step", 0.085f)));
            int shadowOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorPierShadow;
            // Truncated to int and compared with the stored value. A change bumps
            // PellenorDbgVersion, not the sprite-bias counter.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorPierShadow = (int)F("pier.shadow", 1f);
            if (shadowOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorPierShadow) CYVEFEN.LotView.LMap.LMapBatch.PellenorDbgVersion++;
            float cutOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutKeep;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutKeep = F("pier.cut", 3f);
            if (cutOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutKeep) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;
            // The ramp has a floor of 0.01, which keeps it above zero. The lead is held to 0..1
            // and the face to -0.5..0.5. None of the three bumps a version.
            CYVEFEN.LotView.Components.AvatarComponent.PellenorPierStepRamp = System.Math.Max(0.01f, System.Math.Min(0.5f, F("pier.step.ramp", 0.15f)));
            CYVEFEN.LotView.Components.AvatarComponent.PellenorPierStepLead = System.Math.Max(0f, System.Math.Min(1f, F("pier.step.lead", 0.3f)));
            CYVEFEN.LotView.Components.AvatarComponent.PellenorPierStepFace = System.Math.Max(-0.5f, System.Math.Min(0.5f, F("pier.step.face", 0.15f)));
            // cutZOld is read here and compared only after pier.land.band and pier.cut.band are
            // set. Each key still bumps the counter at most once.
            bool cutZOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutZ;
            float landOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierLandBand;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierLandBand = F("pier.land.band", 0.75f);
            if (landOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierLandBand) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;
            float bandOld = CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutBand;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutBand = F("pier.cut.band", 0.55f);
            if (bandOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutBand) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;
            // Any value above 0 turns the cut on. 0 or a negative value turns it off.
            bool cutZ = F("pier.cut.z", 1f) > 0f;
            CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutZ = cutZ;
            if (cutZOld != CYVEFEN.LotView.Utils.DGRPRenderer.PellenorPierCutZ) CYVEFEN.LotView.Utils.DGRPRenderer.PellenorSpriteBiasVersion++;
            float deckOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorPierDeckH;
            // The deck height is clamped to 0..1.5 and the pad to 0..1 before the compare. A value
            // that clamps to the stored one counts as unchanged: 2 and 1.5 both store 1.5.
            CYVEFEN.LotView.LMap.LMapBatch.PellenorPierDeckH = System.Math.Max(0f, System.Math.Min(1.5f, F("pier.shadow.deck", 0.3f)));
            if (deckOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorPierDeckH) CYVEFEN.LotView.LMap.LMapBatch.PellenorDbgVersion++;
            float padOld = CYVEFEN.LotView.LMap.LMapBatch.PellenorPierPad;
            CYVEFEN.LotView.LMap.LMapBatch.PellenorPierPad = System.Math.Max(0f, System.Math.Min(1f, F("pier.shadow.pad", 0.26f)));
            if (padOld != CYVEFEN.LotView.LMap.LMapBatch.PellenorPierPad) CYVEFEN.LotView.LMap.LMapBatch.PellenorDbgVersion++;
            // world.dyn.py has no line in the built-in text, so the y offset is 0 unless a line is
            // added. The pair is written on every load with no change check.
            CYVEFEN.LotView.WorldEntities.PellenorDynPx = new Vector2(F("world.dyn.px", -0.5f), F("world.dyn.py", 0f));
            // Reached only after every assignment above, so a reader that sees a new Version can
            // rely on all the fields of that load being in place.
            Version++;
        }

        /// <summary>
        /// Looks up the key and parses it with the invariant culture, so a decimal point always
        /// works and a decimal comma never does. NumberStyles.Float accepts a sign, an exponent and
        /// surrounding blanks. A missing key or text that does not parse returns def; for example
        /// sun.sweep.from=0,30 would give def.
        /// </summary>
        public static float F(string key, float def)
        {
            string s; float v;
            if (!Values.TryGetValue(key, out s) || !float.TryParse(s, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return def;
            return v;
        }

        /// <summary>
        /// Returns the stored value as it is, an empty string included. def comes back only when
        /// the key is missing, so bubble.test= yields an empty string, not def.
        /// </summary>
        public static string S(string key, string def)
        {
            string s;
            return Values.TryGetValue(key, out s) ? s : def;
        }
    }
}
