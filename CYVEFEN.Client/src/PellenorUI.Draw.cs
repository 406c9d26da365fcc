/*
 * Collects frame-timing and engine counters and writes diagnostic files from the draw path.
 * PerfDraw accumulates per-call frame gaps. Every ten seconds, when DesignOn is set, it appends
 * one line to pellenor-perf.txt. That line holds the per-window differences of networking, GC, VM,
 * render, blueprint, mesh and sound counters, after which the shared maxima are reset. AfterDraw
 * runs Sweep, a multi-frame state machine kept in the static Sweep* fields. Sweep forces a series
 * of times of day and saves a downscaled back-buffer image per step, with sun-off and sun-on
 * phases. AfterDraw then counts ShotIn down to a full screenshot and an optional lightmap dump.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CYVEFEN.LotView.LMap;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        public static void PerfDraw()
        {
            // PerfLastDraw below zero marks that there is no earlier call, so the first gap is
            // measured but not counted.
            long ticks = PerfWatch.ElapsedTicks;
            // Tick difference converted to milliseconds; for example 1,000,000 ticks at a
            // Frequency of 10,000,000 gives 100 ms.
            double ms = (ticks - PerfLastDraw) * 1000.0 / Stopwatch.Frequency;
            if (PerfLastDraw >= 0)
            {
                PerfFrames++;
                if (ms > PerfMax) PerfMax = ms;
                // The thresholds are cumulative, so a 60 ms gap counts in both over25 and over50
                // but not over100.
                if (ms > 25) PerfLong25++;
                if (ms > 50) PerfLong50++;
                if (ms > 100) PerfLong100++;
            }
            PerfLastDraw = ticks;
            long now = PerfWatch.ElapsedMilliseconds;
            // Until 10,000 ms have passed since PerfWindow this returns early, and the counters
            // keep growing; they are only cleared at the end of a window.
            if (now - PerfWindow < 10000) return;
            PerfWindow = now;
            try
            {
                // With DesignOn false nothing is written, but the window counters are still reset
                // below.
                if (DesignOn)
                {
                    // Snapshot of the driver's running totals in a fixed index order; the log line
                    // prints each minus the PerfLast snapshot of the previous write, giving
                    // per-window counts.
                    int[] cur = new int[]
                    {
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatUnderruns,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatHalf,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatDouble,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatFlush,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatTicks,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatLateGaps,
                        CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatPackets,
                        0
                    };
                    // CollectionCount is cumulative for the process, so the logged gc figures are
                    // differences against PerfG0..PerfG2.
                    int g0 = GC.CollectionCount(0), g1 = GC.CollectionCount(1), g2 = GC.CollectionCount(2);
                    // The Interlocked.Exchange calls read and zero each counter in one step. avgms
                    // converts the summed draw ticks to milliseconds and divides by the frame
                    // count, with Math.Max(1, …) keeping an empty window from dividing by zero.
                    string line = DateTime.Now.ToString("HH:mm:ss")
                        + " frames=" + PerfFrames + " updates=" + PerfUpdates + " maxms=" + PerfMax.ToString("0", CultureInfo.InvariantCulture)
                        + " over25=" + PerfLong25 + " over50=" + PerfLong50 + " over100=" + PerfLong100
                        + " | steps=" + (cur[4] - PerfLast[4]) + " dry=" + (cur[0] - PerfLast[0])
                        + " half=" + (cur[1] - PerfLast[1]) + " double=" + (cur[2] - PerfLast[2]) + " flush=" + (cur[3] - PerfLast[3])
                        + " line=" + CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatBufferCount + "/" + CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatBufferSize
                        + " | packets=" + (cur[6] - PerfLast[6]) + " gapmax=" + CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatGapMaxMs + " late=" + (cur[5] - PerfLast[5])
                        + " | gc=" + (g0 - PerfG0) + "/" + (g1 - PerfG1) + "/" + (g2 - PerfG2)
                        + " v" + PellenorLive.Version
                        + " | upd=" + PerfMs(PerfMaxUpdate) + " draw=" + PerfMs(PerfMaxDraw) + " vm=" + PerfMs(PerfMaxVm)
                            + " sched=" + PerfMs(CYVEFEN.SimAntics.VM.PellenorSlowSched) + " light=" + PerfMs(CYVEFEN.SimAntics.VM.PellenorSlowLight)
                            + " obj=" + PerfMs(CYVEFEN.SimAntics.VM.PellenorSlowEntTicks) + " " + CYVEFEN.SimAntics.VM.PellenorSlowEnt
                        + " | uiPre=" + PerfMs(CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorPreMax[0])
                            + " worldPre=" + PerfMs(CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorPreMax[1])
                            + " worldDraw=" + PerfMs(CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorDrawMax[0])
                            + " uiDraw=" + PerfMs(CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorDrawMax[1])
                        + " | changes=" + PerfMs(CYVEFEN.LotView.BlueprintChanges.PellenorStatChanges)
                            + " relight=" + PerfMs(CYVEFEN.LotView.BlueprintChanges.PellenorStatLight)
                            + " static=" + PerfMs(CYVEFEN.LotView.BlueprintChanges.PellenorStatStatic)
                            + " world=" + PerfMs(CYVEFEN.LotView.BlueprintChanges.PellenorStatWorld)
                            + " redraws=" + CYVEFEN.LotView.BlueprintChanges.PellenorStatStaticRedraws
                            + " lightsteps=" + CYVEFEN.LotView.BlueprintChanges.PellenorStatLightSteps
                            + " subs=" + PerfMs(CYVEFEN.LotView.BlueprintChanges.PellenorStatSubs)
                        + " snd=" + PerfMs(PerfMaxSound)
                        + " hurry=" + System.Threading.Interlocked.Exchange(ref CYVEFEN.SimAntics.VMAvatar.PellenorStatHurry, 0)
                        + " mesh=" + System.Threading.Interlocked.Exchange(ref CYVEFEN.Files.RC.DGRP3DMesh.PellenorStatBuilt, 0)
                            + "/" + System.Threading.Interlocked.Exchange(ref CYVEFEN.Files.RC.DGRP3DMesh.PellenorStatLoaded, 0)
                            + "/" + PerfMs(System.Threading.Interlocked.Exchange(ref CYVEFEN.Files.RC.DGRP3DMesh.PellenorStatStageMax, 0L))
                            + "/" + PerfMs(System.Threading.Interlocked.Exchange(ref CYVEFEN.Files.RC.DGRP3DMesh.PellenorStatLoadMax, 0L))
                        + " ack=" + PellenorAckState
                        + " slow=" + CYVEFEN.Client.UI.Framework.UIContainer.PellenorSlowNote
                        + " avgms=" + ((double)PerfDrawSum * 1000.0 / Stopwatch.Frequency / Math.Max(1, PerfFrames)).ToString("0.0", CultureInfo.InvariantCulture)
                        + "\r\n";
                    // All four slots of both GameScreen arrays are cleared, while the line above
                    // reads only slots 0 and 1.
                    for (int pi = 0; pi < 4; pi++)
                    {
                        CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorPreMax[pi] = 0;
                        CYVEFEN.Common.Rendering.Framework.GameScreen.PellenorDrawMax[pi] = 0;
                    }
                    PerfDrawSum = PerfMaxSound = CYVEFEN.LotView.BlueprintChanges.PellenorStatSubs = 0;
                    CYVEFEN.Client.UI.Framework.UIContainer.PellenorSlowNote = "";
                    CYVEFEN.LotView.BlueprintChanges.PellenorStatChanges = CYVEFEN.LotView.BlueprintChanges.PellenorStatLight = CYVEFEN.LotView.BlueprintChanges.PellenorStatStatic = CYVEFEN.LotView.BlueprintChanges.PellenorStatWorld = 0;
                    CYVEFEN.LotView.BlueprintChanges.PellenorStatStaticRedraws = CYVEFEN.LotView.BlueprintChanges.PellenorStatLightSteps = 0;
                    PerfMaxUpdate = PerfMaxDraw = PerfMaxVm = 0;
                    CYVEFEN.SimAntics.VM.PellenorSlowSched = CYVEFEN.SimAntics.VM.PellenorSlowLight = CYVEFEN.SimAntics.VM.PellenorSlowEntTicks = 0; CYVEFEN.SimAntics.VM.PellenorSlowEnt = "";
                    // The current snapshot becomes the baseline for the next window's differences.
                    PerfLast = cur; PerfG0 = g0; PerfG1 = g1; PerfG2 = g2;
                    CYVEFEN.SimAntics.NetPlay.Drivers.VMClientDriver.StatGapMaxMs = 0;
                    string p = Path.Combine(Dir, "pellenor-perf.txt");
                    // Once the log exceeds 300,000 bytes it is deleted and restarts with this
                    // line; a failed check or delete is ignored.
                    try { if (File.Exists(p) && new FileInfo(p).Length > 300000) File.Delete(p); } catch (Exception) { }
                    // Stops logged by the VM thread are drained into the periodic write.
                    try
                    {
                        string[] st;
                        // Copy and clear happen inside one lock on the list, so the entries
                        // written are exactly those removed; each gets its own time-stamped line.
                        lock (CYVEFEN.SimAntics.Engine.VMThread.PellenorStopLog) { st = CYVEFEN.SimAntics.Engine.VMThread.PellenorStopLog.ToArray(); CYVEFEN.SimAntics.Engine.VMThread.PellenorStopLog.Clear(); }
                        foreach (string s in st) line += DateTime.Now.ToString("HH.mm.ss") + " " + s + "\r\n";
                    }
                    catch (Exception) { }
                    // Any failure here only drops the sound line; the rest is still written.
                    try { line += DateTime.Now.ToString("HH.mm.ss") + " " + CYVEFEN.SimAntics.VMEntity.PellenorSoundTake() + "\r\n"; }
                    catch (Exception) { }
                    // The current master volumes of the sliders.
                    try
                    {
                        var hv = CYVEFEN.HIT.HITVM.Get(); var cv = System.Globalization.CultureInfo.InvariantCulture;
                        // Each master volume is printed with two decimals in invariant culture,
                        // next to the MP3 player's own report.
                        line += DateTime.Now.ToString("HH.mm.ss") + " " + CYVEFEN.Common.Audio.MP3Player.PellenorTake() + " | sliders fx=" + hv.GetMasterVolume(CYVEFEN.HIT.Model.HITVolumeGroup.FX).ToString("0.00", cv) + " music=" + hv.GetMasterVolume(CYVEFEN.HIT.Model.HITVolumeGroup.MUSIC).ToString("0.00", cv) + " voice=" + hv.GetMasterVolume(CYVEFEN.HIT.Model.HITVolumeGroup.VOICE).ToString("0.00", cv) + " amb=" + hv.GetMasterVolume(CYVEFEN.HIT.Model.HITVolumeGroup.AMBIENCE).ToString("0.00", cv) + "\r\n";
                    }
                    catch (Exception) { }
                    // A failed append falls to the outer catch, and the per-window counters are
                    // still reset below.
                    File.AppendAllText(p, line);
                }
            }
            catch (Exception) { }
            PerfFrames = PerfLong25 = PerfLong50 = PerfLong100 = PerfUpdates = 0; PerfMax = 0;
        }

        /// <summary>
        /// Sweep is idle while SweepStep is -1. Each step first sets a time override, then runs
        /// phase 0 with sun strength zero and phase 1 with the saved strength. Each phase is set up
        /// on one call and captured on a later call, once the sun map has redrawn and the wait has
        /// run out.
        /// </summary>
        static void Sweep(Microsoft.Xna.Framework.Graphics.GraphicsDevice gd)
        {
            float on = PellenorLive.F("sun.sweep", 0);
            var screen = CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.IGameScreen;
            string sdir = Path.Combine(Dir, "pellenor-sweep");
            if (SweepStep < 0)
            {
                // Only a change of "sun.sweep" starts a sweep. When a sweep ends with the value
                // still 1, SweepLast is 1 and nothing restarts until the value is changed and set
                // again.
                if (on == SweepLast) return;
                SweepLast = on;
                if (on <= 0 || screen?.vm == null) return;
                Directory.CreateDirectory(sdir);
                // Images from an earlier sweep are removed; a file that cannot be deleted is left
                // in place.
                foreach (string f in Directory.GetFiles(sdir)) { try { File.Delete(f); } catch (Exception) { } }
                SweepStep = 0; SweepPhase = 0; SweepWait = -1;
                // The strength in force before the sweep is kept so the end and error paths can
                // restore it.
                SweepStrengthWas = LMapBatch.PellenorSunStrength;
            }
            // Settings are clamped: steps 1–400, wait 5–600 calls, scale 1–4.
            int steps = Math.Max(1, Math.Min(400, (int)PellenorLive.F("sun.sweep.steps", 24)));
            float from = PellenorLive.F("sun.sweep.from", 0.2f), to = PellenorLive.F("sun.sweep.to", 0.9f);
            int wait = Math.Max(5, Math.Min(600, (int)PellenorLive.F("sun.sweep.wait", 30)));
            int scale = Math.Max(1, Math.Min(4, (int)PellenorLive.F("sun.sweep.scale", 2)));
            bool paired = PellenorLive.F("sun.sweep.mode", 0) >= 1;
            // In paired mode phase 0 is never used, so each step captures only the sun-on image.
            if (paired && SweepPhase == 0) SweepPhase = 1;
            // A sweep ends when all steps are done, or early if the setting drops to zero or the
            // VM screen goes away. The time override and strength are restored and done.txt
            // records how many steps were reached.
            if (SweepStep >= steps || screen?.vm == null || on <= 0)
            {
                VMArchitecture.PellenorTimeOverride = -1;
                LMapBatch.PellenorSunStrength = SweepStrengthWas;
                // Out of the sweep, request a redo.
                PellenorLive.PellenorSpillRedo = Math.Max(PellenorLive.PellenorSpillRedo, 1);
                try { screen?.vm?.Context?.Architecture?.SetTimeOfDay(); } catch (Exception) { }
                try { File.WriteAllText(Path.Combine(sdir, "done.txt"), "steps=" + SweepStep + "\n"); } catch (Exception) { }
                SweepStep = -1; SweepWait = -1;
                return;
            }
            // Linear spread over from..to. With the defaults 0.2, 0.9 and 24 steps, step 0 gives
            // 0.2, step 1 gives about 0.2304 and step 23 gives 0.9. steps == 1 avoids dividing by
            // zero.
            double t = steps == 1 ? from : from + (double)((to - from) * SweepStep) / (steps - 1);
            VMArchitecture.PellenorTimeOverride = t;
            // screen is non-null here, since the check above returned otherwise.
            try { screen.vm.Context.Architecture.SetTimeOfDay(); } catch (Exception) { }
            var map = screen.vm.Context.World?.State?.Light;
            // A negative SweepWait means this phase is not yet set up. Setting it up records the
            // current sun map count and returns, so capture waits for later calls.
            if (SweepWait < 0)
            {
                // Phase A: sun off, same clock; phase B: the saved strength.
                LMapBatch.PellenorSunStrength = SweepPhase == 0 ? 0 : SweepStrengthWas;
                PellenorLive.PellenorSpillRedo = Math.Max(PellenorLive.PellenorSpillRedo, 1);
                SweepWait = wait;
                SweepMapWas = map?.PellenorSunMapCount ?? 0;
                SweepFrames = 0;
                return;
            }
            // Let the sun map redraw first so the image is of this time.
            SweepFrames++;
            // Waits until the sun map count differs from the recorded one, giving up after 600
            // calls. With wait 30, the countdown then returns 30 more times and captures on the
            // next call.
            if (map != null && map.PellenorSunMapCount == SweepMapWas && SweepFrames < 600) return;
            if (SweepWait-- > 0) return;
            int bw = gd.PresentationParameters.BackBufferWidth, bh = gd.PresentationParameters.BackBufferHeight;
            Microsoft.Xna.Framework.Color[] px = new Microsoft.Xna.Framework.Color[bw * bh];
            gd.GetBackBufferData(px);
            // Downscaling keeps every scale-th pixel in both directions without averaging;
            // 1920×1080 at scale 2 gives 960×540. Channels are stored as B, G, R with alpha 255,
            // the same order used for every PNG written here.
            int W = bw / scale, H = bh / scale;
            byte[] o = new byte[W * H * 4];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++)
            {
                var c = px[y * scale * bw + x * scale]; int i = (y * W + x) * 4;
                o[i] = c.B; o[i + 1] = c.G; o[i + 2] = c.R; o[i + 3] = 255;
            }
            // Files are named by three-digit step, with -a for the sun-off phase and -b for the
            // sun-on phase.
            string name = SweepStep.ToString("000");
            using (var fs = File.Create(Path.Combine(sdir, name + (SweepPhase == 0 ? "-a" : "-b") + ".png")))
                CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc(o, W, H, fs);
            // The sun map of this frame, beside the image.
            if (SweepPhase == 1 && PellenorLive.F("sun.sweep.map", 0) > 0)
            {
                var mt = screen.vm.Context.World?.State?.Light?.PellenorSunMapTarg;
                if (mt != null && !mt.IsDisposed && mt.Format == SurfaceFormat.Color)
                {
                    var cp = new Microsoft.Xna.Framework.Color[mt.Width * mt.Height];
                    mt.GetData(cp);
                    byte[] mo = new byte[cp.Length * 4];
                    // For a Color target the red channel alone is written as grey.
                    for (int i = 0; i < cp.Length; i++) { byte v = cp[i].R; mo[i * 4] = v; mo[i * 4 + 1] = v; mo[i * 4 + 2] = v; mo[i * 4 + 3] = 255; }
                    using (var mfs = File.Create(Path.Combine(sdir, name + "-map.png")))
                        CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc(mo, mt.Width, mt.Height, mfs);
                }
                else if (mt != null && !mt.IsDisposed && mt.Format == SurfaceFormat.HalfVector4)
                {
                    var hp = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4[mt.Width * mt.Height];
                    mt.GetData(hp);
                    byte[] mo = new byte[hp.Length * 4];
                    for (int i = 0; i < hp.Length; i++) {
                        var v = hp[i].ToVector4();
                        // Brightest channel, ×4 so a small amount is visible.
                        float bright = Math.Max(Math.Max(v.X, v.Y), Math.Max(v.Z, v.W));
                        byte g = (byte)Math.Max(0, Math.Min(255, (int)(bright * 4f * 255f)));
                        mo[i * 4] = g; mo[i * 4 + 1] = g; mo[i * 4 + 2] = g; mo[i * 4 + 3] = 255;
                    }
                    using (var mfs = File.Create(Path.Combine(sdir, name + "-map.png")))
                        CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc(mo, mt.Width, mt.Height, mfs);
                }
            }
            // Phase B's settings, recorded beside the image.
            if (SweepPhase == 1)
            {
                // The phase-B text file records the forced time, sun direction, falloff, shadow
                // multiplier, rotation and sun map size for comparison with its image.
                var mapS = screen.vm.Context.World?.State?.Light;
                if (mapS != null) File.WriteAllText(Path.Combine(sdir, name + ".txt"), string.Format(CultureInfo.InvariantCulture,
                    "time={0}\nlightdir={1} {2}\nfalloff={3}\nshadowmul={4}\nsunvec={5} {6}\nrotation={7}\nrealactive={8}\nmapcount={9}\nmapsize={10}\n",
                    t, mapS.PellenorSunDirNow.X, mapS.PellenorSunDirNow.Y, mapS.PellenorSunFalloff, mapS.PellenorSunShadowMul,
                    mapS.PellenorSunVec.X, mapS.PellenorSunVec.Y, screen.vm.Context.World.State.Rotation, mapS.PellenorRealActive, mapS.PellenorSunMapCount,
                    mapS.PellenorSunMapTarg?.Width ?? 0) + "pier=" + CYVEFEN.LotView.LMap.LMapBatch.PellenorPierDiag + "\n");
            }
            // Resetting SweepWait makes the next call set up the next phase. Phase 1 goes to 0
            // with the step advanced, and paired mode then forces phase 1 again.
            SweepWait = -1;
            if (++SweepPhase > 1) { SweepPhase = 0; SweepStep++; }
            if (paired && SweepPhase == 0) SweepPhase = 1;
        }

        /// <summary>
        /// A failure in Sweep ends the sweep, clears the time override and, if a sweep was running,
        /// restores the saved sun strength. The screenshot logic still runs afterwards.
        /// </summary>
        public static void AfterDraw(GraphicsDevice gd)
        {
            try { Sweep(gd); }
            catch (Exception) { if (SweepStep >= 0) LMapBatch.PellenorSunStrength = SweepStrengthWas; SweepStep = -1; VMArchitecture.PellenorTimeOverride = -1; }
            // A negative ShotIn means no screenshot is pending. A positive value counts down once
            // per call, so ShotIn = 2 takes the shot on the third call.
            if (ShotIn < 0) return;
            if (ShotIn-- > 0) return;
            ShotIn = -1;
            // The pending shot is consumed even when DesignOn is off, so turning it on later does
            // not take a stale shot.
            if (!DesignOn) return;
            try
            {
                // Unlike the sweep, the screenshot is full resolution with no downscaling.
                int W = gd.PresentationParameters.BackBufferWidth, H = gd.PresentationParameters.BackBufferHeight;
                Color[] px = new Color[W * H];
                gd.GetBackBufferData(px);
                byte[] o = new byte[W * H * 4];
                for (int i = 0; i < px.Length; i++)
                {
                    o[i * 4] = px[i].B; o[i * 4 + 1] = px[i].G; o[i * 4 + 2] = px[i].R; o[i * 4 + 3] = 255;
                }
                // The image is written to a temporary file first so pellenor-shot.png is never
                // half-written. File.Move will not overwrite an existing file, hence the delete.
                string tmp = Path.Combine(Dir, "pellenor-shot.tmp");
                using (var fs = File.Create(tmp)) CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc(o, W, H, fs);
                string final = Path.Combine(Dir, "pellenor-shot.png");
                if (File.Exists(final)) File.Delete(final);
                File.Move(tmp, final);
                // Opt-in read-back of the rendered lightmap itself.
                try
                {
                    // A light.dump of 1 selects the rendered LightMap; 2 or more selects the sun
                    // map target instead.
                    if (PellenorLive.F("light.dump", 0) > 0)
                    {
                        var sscreen = CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.IGameScreen;
                        var lmt = sscreen?.vm?.Context?.World?.State?.Light?.LightMap;
                        if (PellenorLive.F("light.dump", 0) >= 2) lmt = sscreen?.vm?.Context?.World?.State?.Light?.PellenorSunMapTarg;
                        // The sun settings and the lot's size, beside the picture.
                        try
                        {
                            var wsL = sscreen?.vm?.Context?.World?.State;
                            var mapL = wsL?.Light;
                            var bpL = sscreen?.vm?.Context?.Blueprint;
                            // The sun settings file is written only when a light state exists;
                            // null blueprint fields print as empty.
                            if (mapL != null)
                                File.WriteAllText(Path.Combine(Dir, "pellenor-sun.txt"), string.Format(CultureInfo.InvariantCulture,
                                    "rotation={0}\ntime={1}\nlightdir={2} {3}\nfalloff={4}\nshadowmul={5}\nsunvec={6}\nsuncol={7}\nsunopt={8}\nrealactive={9}\nreal={10} strength={11} debug={12} lean={13}\nlot={14}x{15}\noutside={16}\n",
                                    wsL.Rotation, bpL?.OutsideTime, mapL.PellenorSunDirNow.X, mapL.PellenorSunDirNow.Y,
                                    mapL.PellenorSunFalloff, mapL.PellenorSunShadowMul, mapL.PellenorSunVec, mapL.PellenorSunCol, mapL.PellenorSunOptNow, mapL.PellenorRealActive, LMapBatch.PellenorSunReal, LMapBatch.PellenorSunStrength, LMapBatch.PellenorSunDebug, LMapBatch.PellenorWallLean,
                                    bpL?.Width, bpL?.Height, bpL?.OutsideColor));
                        }
                        catch (Exception) { }
                        if (lmt != null)
                        {
                            Color[] lp = new Color[lmt.Width * lmt.Height];
                            if (lmt.Format == SurfaceFormat.HalfVector4)
                            {
                                var hp = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4[lp.Length];
                                lmt.GetData(hp);
                                // Half-float texels go through Color(Vector4), which clamps each
                                // component to 0..1, so values above 1 appear as full brightness.
                                for (int i = 0; i < hp.Length; i++) lp[i] = new Color(hp[i].ToVector4());
                            }
                            else lmt.GetData(lp);
                            byte[] lo = new byte[lp.Length * 4];
                            for (int i = 0; i < lp.Length; i++)
                            {
                                lo[i * 4] = lp[i].B; lo[i * 4 + 1] = lp[i].G; lo[i * 4 + 2] = lp[i].R; lo[i * 4 + 3] = 255;
                            }
                            using (var fs = File.Create(Path.Combine(Dir, "pellenor-light.png")))
                                CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc(lo, lmt.Width, lmt.Height, fs);
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
            // Reached after every screenshot attempt while DesignOn is set, including ones that
            // failed.
            ReportIn = 2;
        }
    }
}
