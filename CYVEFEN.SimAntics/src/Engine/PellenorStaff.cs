/*
 * Runs shop staff sims that stand for posts on community lots. A post is a computer or a helper
 * post, and it stores a look (sex, skin, head and body indexes) in two of its attributes: EncodeA
 * and EncodeB pack it, and Read unpacks it. Spawn turns that look into an avatar, names it, binds
 * it to the post with PellenorSetStaff and places it near the post, deleting it if no tile fits.
 * Tick runs per VM and sends staff commands. It first sends a Kind 3 command for each staff sim
 * that no longer qualifies, then a Kind 0 command for each looked post that has no sim. It then
 * schedules the kept sims: helper-post workers through PellenorMaid.Step, and computer workers
 * through chair attempts with a backoff, or else standing. Per-sim Job records live in a table
 * keyed weakly by the VM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using CYVEFEN.SimAntics.Primitives;
using CYVEFEN.Files.Formats.IFF.Chunks;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// Staff sims whose looks are stored in the attributes of a shop's posts (laptops and
    /// helper posts): spawning, placing and scheduling them on community lots.
    /// </summary>
    public static class PellenorStaff
    {
        public const int Slot = 107;
        public const int LookA = 6;     // set | 4096 female | skin<<10 | head
        public const int LookB = 7;     // body index
        /// <summary>
        /// Look slots on computer objects other than the file named by LaptopFile.
        /// </summary>
        public const int PcLookA = 14;
        public const int PcLookB = 15;
        /// <summary>Look slots on helper posts.</summary>
        public const int BinLookA = 40;
        public const int BinLookB = 41;
        /// <summary>
        /// Marker bit in the first look slot; HasLook tests it, so a post only counts as looked
        /// once EncodeA has written a value carrying it.
        /// </summary>
        public const int Set = 0x2000;
        /// <summary>
        /// Bit 12 of the first look slot; Read and EncodeA use it to choose between the male and
        /// female tables.
        /// </summary>
        public const int Female = 0x1000;
        /// <summary>
        /// The file check comes first, so the laptop file uses slots 6/7 even if
        /// PellenorMaid.IsHelperPost would also accept it; helper posts use 40/41 and every other
        /// object uses 14/15.
        /// </summary>
        public static int SlotA(VMEntity e) => IsLaptopFile(e) ? LookA : PellenorMaid.IsHelperPost(e) ? BinLookA : PcLookA;
        public static int SlotB(VMEntity e) => IsLaptopFile(e) ? LookB : PellenorMaid.IsHelperPost(e) ? BinLookB : PcLookB;
        public static bool IsPost(VMEntity e) => IsLaptop(e) || PellenorMaid.IsHelperPost(e);
        /// <summary>
        /// Writes both halves of a look into the slots chosen by SlotA/SlotB for this object, so
        /// the same look lands on different attributes for a laptop, a helper post or another
        /// computer.
        /// </summary>
        public static void WriteLook(VMEntity e, short a, short b) { e.SetAttribute(SlotA(e), a); e.SetAttribute(SlotB(e), b); }
        /// <summary>
        /// Exact file name compared case-insensitively by IsLaptopFile; IsLaptop instead accepts
        /// any file starting with "computers" and ending in ".iff".
        /// </summary>
        public const string LaptopFile = "computerslaptop.iff";
        /// <summary>
        /// Default value Open writes to the post's Graphic variable.
        /// </summary>
        public const short OpenGraphic = 2;
        public const int NameSlot = 42; // index+1 into the name table; 0 = draw one deterministically
        public const short CounterHeightBit = 1 << 3;
        /// <summary>
        /// One job table per VM; because ConditionalWeakTable holds its keys weakly, a VM's records
        /// are dropped with the VM and never need explicit cleanup.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VM, Dictionary<short, Job>> Jobs = new System.Runtime.CompilerServices.ConditionalWeakTable<VM, Dictionary<short, Job>>();
        /// <summary>
        /// Scheduling state for one computer worker, keyed by the sim's ObjectID. NextTry is the
        /// earliest second for a chair attempt, Fails counts chair attempts judged failed, and
        /// TriedAt is the second of the last attempt (0 when none is pending). LapAt and LapDir
        /// hold the post's position and direction when first seen, and Standing is set after a Kind
        /// 2 command.
        /// </summary>
        private class Job { public int NextTry, Fails, TriedAt; public CYVEFEN.LotView.Model.LotTilePos LapAt = CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD; public Direction LapDir; public bool Standing; }
        /// <summary>
        /// Indexed by Look.Skin, which Valid limits to 0..2.
        /// </summary>
        public static string[] SkinNames = { "Light", "Medium", "Dark" };
        public static readonly string[] MaleNames = {
            "Adam","Ben","Carlos","Daniel","Elias","Filip","Gabriel","Hugo","Ivan","Jonas",
            "Karlo","Leo","Luka","Marco","Marko","Mateo","Nico","Noah","Oliver","Oscar",
            "Paul","Petar","Rafael","Sam","Simon","Theo","Tomas","Victor","William","Zane",
            "Aaron","Alex","Andrew","Anton","Arthur","Bruno","Caleb","Dario","David","Dominik",
            "Edward","Emil","Felix","Frank","George","Henry","Isaac","Jack","James","Josip",
            "Julian","Kevin","Lucas","Martin","Max","Nikola","Oskar","Patrik","Robert","Ryan",
            "Stefan","Tin","Toni","Vito","Zoran"
        };
        public static readonly string[] FemaleNames = {
            "Ana","Bella","Clara","Daria","Elena","Emma","Eva","Fiona","Grace","Hana",
            "Ines","Iva","Julia","Karla","Lana","Laura","Lea","Lucia","Maja","Mia",
            "Nina","Nora","Olivia","Petra","Rosa","Sara","Sofia","Tara","Vera","Zoe",
            "Adriana","Alice","Amelia","Andrea","Anja","Chloe","Diana","Dora","Ella","Ema",
            "Gabriela","Helena","Irena","Ivana","Jana","Kate","Katarina","Lara","Lily","Lina",
            "Lucy","Marta","Matea","Mila","Monika","Natalie","Paula","Rita","Ruby","Sandra",
            "Tea","Tina","Valentina","Vesna","Zara"
        };
        /// <summary>
        /// Outfit ids passed to VMOutfitReference by Spawn; Look.Head indexes this table or
        /// FemaleHeads, and Valid rejects an index past the end.
        /// </summary>
        public static readonly UInt64[] MaleHeads = {
            3990024617997, 3994319585293, 3998614552589, 4002909519885, 4007204487181, 4011499454477, 4015794421773, 4020089389069, 4024384356365, 4028679323661, 
            4032974290957, 4045859192845, 4050154160141, 4054449127437, 4058744094733, 4063039062029, 4067334029325, 4071628996621, 4075923963917, 4080218931213, 
            4084513898509, 4088808865805, 4093103833101, 4097398800397, 4101693767693, 4105988734989, 4110283702285, 4114578669581, 4118873636877, 4123168604173, 
            4127463571469, 4131758538765, 4136053506061, 4140348473357, 4157528342541, 4161823309837, 4166118277133, 4183298146317, 4187593113613, 4200478015501, 
            4204772982797, 4209067950093, 4213362917389, 4217657884685, 4221952851981, 4230542786573, 4234837753869, 4252017623053, 4256312590349, 4260607557645, 
            4264902524941, 5076651343885, 4806068404237, 4810363371533, 4814658338829, 4831838208013, 4836133175309, 4853313044493, 4844723109901, 4857608011789, 
            4861902979085, 5085241278477, 4277787426829, 4282082394125, 4316442132493, 4325032067085, 4329327034381, 4333622001677, 4337916968973, 4342211936269, 
            4346506903565, 4350801870861, 4355096838157, 4359391805453, 4363686772749, 4367981740045, 4372276707341, 4376571674637, 4380866641933, 4385161609229, 
            4389456576525, 4393751543821, 4398046511117, 4402341478413, 4406636445709, 4428111282189, 4432406249485, 4436701216781, 5484673237005, 5493263171597, 
            5497558138893, 5501853106189, 5506148073485, 5510443040781, 5514738008077, 5519032975373, 5523327942669, 5536212844557, 5544802779149, 5553392713741, 
            5557687681037, 5561982648333, 5566277615629, 5570572582925, 5579162517517, 5583457484813, 4466765987853, 4471060955149, 4475355922445, 4479650889741, 
            4483945857037, 4488240824333, 4496830758925, 4501125726221, 4514010628109, 4522600562701, 4526895529997, 4531190497293, 4535485464589, 4539780431885, 
            5982889443341, 4037269258253, 4041564225549, 4144643440653, 4148938407949, 4153233375245, 4170413244429, 4174708211725, 4179003179021, 4191888080909, 
            4196183048205, 4226247819277, 4239132721165, 4243427688461, 4247722655757, 5974299508749, 4269197492237, 4273492459533, 4818953306125, 4823248273421, 
            4827543240717, 4840428142605, 4849018077197, 4866197946381, 5080946311181, 5089536245773, 4870492913677, 4874787880973, 4879082848269, 4286377361421, 
            4290672328717, 4294967296013, 4299262263309, 4303557230605, 4307852197901, 4312147165197, 4320737099789, 4410931413005, 4415226380301, 4419521347597, 
            4423816314893, 4440996184077, 4445291151373, 4449586118669, 4453881085965, 4458176053261, 5978594476045, 5488968204301, 5527622909965, 5531917877261, 
            5540507811853, 5549097746445, 5574867550221, 4462471020557, 4492535791629, 4505420693517, 4509715660813, 4518305595405, 4544075399181, 4548370366477, 
            4552665333773, 4556960301069, 4561255268365, 4565550235661, 4569845202957, 4574140170253, 4578435137549, 4582730104845, 4587025072141
        };
        public static readonly UInt64[] FemaleHeads = {
            1670742278157, 1675037245453, 1679332212749, 1683627180045, 1687922147341, 1692217114637, 1696512081933, 1700807049229, 1705102016525, 1709396983821, 
            1713691951117, 1726576853005, 1730871820301, 1739461754893, 1743756722189, 1748051689485, 1752346656781, 1756641624077, 1760936591373, 1765231558669, 
            1769526525965, 1773821493261, 1778116460557, 1782411427853, 1791001362445, 1795296329741, 1808181231629, 1812476198925, 1816771166221, 1821066133517, 
            1825361100813, 1829656068109, 1833951035405, 1838246002701, 1842540969997, 1846835937293, 1851130904589, 1855425871885, 1864015806477, 1868310773773, 
            1872605741069, 1894080577549, 1898375544845, 1902670512141, 1906965479437, 1911260446733, 1915555414029, 1919850381325, 1924145348621, 1928440315917, 
            1932735283213, 1937030250509, 1958505086989, 1962800054285, 1967095021581, 1988569858061, 1992864825357, 1997159792653, 2005749727245, 2010044694541, 
            2014339661837, 2018634629133, 2022929596429, 2027224563725, 2031519531021, 2035814498317, 2040109465613, 2044404432909, 2048699400205, 2057289334797, 
            2061584302093, 2070174236685, 2074469203981, 2078764171277, 2083059138573, 2087354105869, 2091649073165, 2095944040461, 2100239007757, 2104533975053, 
            2108828942349, 4960687226893, 4964982194189, 4969277161485, 4973572128781, 4977867096077, 4982162063373, 2126008811533, 2130303778829, 2134598746125, 
            2138893713421, 2143188680717, 2147483648013, 2151778615309, 2156073582605, 2168958484493, 2173253451789, 2177548419085, 2181843386381, 2186138353677, 
            2190433320973, 2194728288269, 2199023255565, 2203318222861, 2211908157453, 2216203124749, 2220498092045, 2229088026637, 2237677961229, 2241972928525, 
            2246267895821, 2250562863117, 2267742732301, 2272037699597, 2276332666893, 2280627634189, 2284922601485, 2289217568781, 2293512536077, 2297807503373, 
            2302102470669, 2306397437965, 2310692405261, 2314987372557, 2319282339853, 2336462209037, 2340757176333, 2345052143629, 2388001816589, 2396591751181, 
            5239860101133, 5244155068429, 5248450035725, 5252745003021, 5257039970317, 5261334937613, 5265629904909, 5269924872205, 5274219839501, 5278514806797, 
            5282809774093, 5287104741389, 5299989643277, 5291399708685, 5295694675981, 5312874545165, 5304284610573, 5330054414349, 5334349381645, 5338644348941, 
            5342939316237, 5347234283533, 5351529250829, 2405181685773, 2409476653069, 2413771620365, 2422361554957, 2430951489549, 2435246456845, 2439541424141, 
            2461016260621, 2465311227917, 2469606195213, 2478196129805, 2482491097101, 1717986918413, 1722281885709, 1735166787597, 1786706395149, 1799591297037, 
            1803886264333, 1859720839181, 1876900708365, 1881195675661, 1885490642957, 1889785610253, 1941325217805, 1945620185101, 1949915152397, 1954210119693, 
            1971389988877, 1975684956173, 1979979923469, 1984274890765, 2001454759949, 2052994367501, 2065879269389, 2113123909645, 2117418876941, 2121713844237, 
            4698694221837, 4702989189133, 4707284156429, 4986457030669, 2160368549901, 2164663517197, 2207613190157, 2224793059341, 2233382993933, 2254857830413, 
            2259152797709, 2263447765005, 2323577307149, 2327872274445, 2332167241741, 2349347110925, 2353642078221, 2357937045517, 2362232012813, 2366526980109, 
            2370821947405, 2375116914701, 2379411881997, 2383706849293, 2392296783885, 5235565133837, 5308579577869, 5325759447053, 5317169512461, 5321464479757, 
            2400886718477, 2418066587661, 2426656522253, 2443836391437, 2448131358733, 2452426326029, 2456721293325, 2473901162509, 2486786064397, 2491081031693, 
            5991479377933, 2495375998989, 2499670966285, 2503965933581, 2508260900877
        };
        /// <summary>
        /// Outfit ids used for Daywear and BodyOutfit in Spawn, indexed by Look.Body; because
        /// EncodeB keeps only 8 bits, only the first 256 entries of this table or FemaleBodies can
        /// be reached.
        /// </summary>
        public static readonly UInt64[] MaleBodies = {
            2564095475725, 2568390443021, 2581275344909, 2611340115981, 2615635083277, 2624225017869, 2628519985165, 2637109919757, 2641404887053, 2645699854349, 
            2649994821645, 2675764625421, 5815385718797, 2684354560013, 2688649527309, 2692944494605, 2697239461901, 2761663971341, 2765958938637, 2808908611597, 
            3320009719821, 3324304687117, 3328599654413, 3423088934925, 3431678869517, 5368709120013, 5373004087309, 5377299054605, 5446018531341, 5450313498637, 
            5454608465933, 5458903433229, 5463198400525, 5467493367821, 3977139716109, 2516850835469, 4990751997965, 4995046965261, 2521145802765, 2529735737357, 
            2538325671949, 2542620639245, 2546915606541, 2551210573837, 2559800508429, 2572685410317, 2576980377613, 2585570312205, 2589865279501, 2598455214093, 
            2602750181389, 2607045148685, 2632814952461, 2658584756237, 2662879723533, 2667174690829, 2671469658125, 2680059592717, 2701534429197, 2714419331085, 
            2731599200269, 2735894167565, 2740189134861, 2744484102157, 2748779069453, 2757369004045, 2770253905933, 2774548873229, 2778843840525, 2783138807821, 
            2787433775117, 2800318677005, 2791728742413, 2796023709709, 2804613644301, 2813203578893, 2817498546189, 2933462663181, 2937757630477, 2942052597773, 
            2946347565069, 2950642532365, 2954937499661, 2963527434253, 3002182139917, 3178275799053, 3229815406605, 3238405341197, 4999341932557, 5003636899853, 
            5007931867149, 5012226834445, 5016521801741, 5020816769037, 5025111736333, 5029406703629, 5033701670925, 5037996638221, 5042291605517, 5046586572813, 
            5050881540109, 5055176507405, 5059471474701, 5063766441997, 3298534883341, 5068061409293, 5072356376589, 3315714752525, 3337189589005, 3354369458189, 
            3414499000333, 3418793967629, 3427383902221, 5355824218125, 5360119185421, 5364414152717, 5381594021901, 5385888989197, 5390183956493, 5394478923789, 
            5398773891085, 5403068858381, 5407363825677, 5411658792973, 5415953760269, 5420248727565, 5424543694861, 5428838662157, 5433133629453, 5437428596749, 
            5441723564045, 5471788335117, 5476083302413, 5480378269709, 3813930958861, 3818225926157, 3822520893453, 3826815860749, 3831110828045, 3835405795341, 
            3839700762637, 3843995729933, 3848290697229, 3852585664525, 3856880631821, 3861175599117, 3865470566413, 3869765533709, 3874060501005, 3878355468301, 
            3882650435597, 3886945402893, 3891240370189, 3895535337485, 3899830304781, 3904125272077, 3908420239373, 3912715206669, 3917010173965, 3921305141261, 
            3925600108557, 3929895075853, 3934190043149, 3938485010445, 3942779977741, 3947074945037, 3951369912333, 3955664879629, 3959959846925, 3964254814221, 
            3968549781517, 3972844748813
        };
        public static readonly UInt64[] FemaleBodies = {
            120259084301, 141733920781, 150323855373, 163208757261, 167503724557, 171798691853, 236223201293, 4758823763981, 4763118731277, 4767413698573, 
            4660039516173, 4664334483469, 4668629450765, 4672924418061, 4677219385357, 4681514352653, 4771708665869, 4776003633165, 4780298600461, 4685809319949, 
            4690104287245, 4694399254541, 5222680231949, 5226975199245, 5231270166541, 1653562408973, 1657857376269, 1662152343565, 8589934605, 17179869197, 
            21474836493, 25769803789, 30064771085, 34359738381, 38654705677, 42949672973, 55834574861, 60129542157, 64424509453, 68719476749, 
            73014444045, 77309411341, 81604378637, 85899345933, 90194313229, 94489280525, 98784247821, 107374182413, 111669149709, 115964117005, 
            124554051597, 128849018893, 133143986189, 137438953485, 146028888077, 154618822669, 158913789965, 176093659149, 180388626445, 188978561037, 
            193273528333, 201863462925, 206158430221, 219043332109, 223338299405, 227633266701, 231928233997, 4887672782861, 240518168589, 244813135885, 
            249108103181, 257698037773, 261993005069, 279172874253, 292057776141, 296352743437, 300647710733, 304942678029, 309237645325, 313532612621, 
            317827579917, 326417514509, 330712481805, 335007449101, 4715874091021, 4720169058317, 4724464025613, 4728758992909, 386547056653, 4733053960205, 
            4737348927501, 4741643894797, 545460846605, 4595615006733, 4599909974029, 4604204941325, 652835029005, 657129996301, 661424963597, 665719930893, 
            670014898189, 700079669261, 704374636557, 708669603853, 4608499908621, 4612794875917, 4617089843213, 4891967750157, 712964571149, 4896262717453, 
            4900557684749, 4904852652045, 4909147619341, 4913442586637, 4917737553933, 4922032521229, 4926327488525, 4930622455821, 4934917423117, 4939212390413, 
            4943507357709, 4745938862093, 4750233829389, 4947802325005, 4754528796685, 760209211405, 764504178701, 781684047885, 798863917069, 816043786253, 
            820338753549, 833223655437, 837518622733, 841813590029, 846108557325, 850403524621, 863288426509, 4621384810509, 4625679777805, 4629974745101, 
            4634269712397, 4638564679693, 4642859646989, 4647154614285, 4651449581581, 4655744548877, 4784593567757, 4788888535053, 4793183502349, 944892805133, 
            962072674317, 966367641613, 970662608909, 974957576205, 979252543501, 996432412685, 1000727379981, 1005022347277, 1009317314573, 1013612281869, 
            1022202216461, 5093831213069, 5098126180365, 5102421147661, 5106716114957, 5111011082253, 5115306049549, 5119601016845, 5123895984141, 5128190951437, 
            5132485918733, 5136780886029, 5141075853325, 5145370820621, 5149665787917, 5153960755213, 5158255722509, 5162550689805, 5166845657101, 5171140624397, 
            5175435591693, 5179730558989, 5184025526285, 5188320493581, 5192615460877, 5196910428173, 5201205395469, 5205500362765, 5218385264653, 5209795330061, 
            5214090297357, 1503238553613, 1507533520909, 1511828488205, 1516123455501, 1520418422797, 1524713390093, 1529008357389, 1533303324685, 1537598291981, 
            1541893259277, 1546188226573, 1550483193869, 1554778161165, 1559073128461, 1563368095757, 1567663063053, 1571958030349, 1576252997645, 1580547964941, 
            1584842932237, 1589137899533, 1593432866829, 1597727834125, 1602022801421, 1606317768717, 1610612736013, 1614907703309, 1619202670605, 1623497637901, 
            1627792605197, 1632087572493, 1636382539789, 1640677507085, 1644972474381, 1649267441677
        };
        /// <summary>
        /// A decoded look; Skin, Head and Body are table indexes, not outfit ids.
        /// </summary>
        public struct Look { public bool Female; public int Skin; public int Head; public int Body; }
        /// <summary>
        /// Decodes by masks. For example, a = 0x3805 (14341) gives Female true, Skin (0x3805
        /// &gt;&gt; 10) &amp; 3 = 2 and Head 0x3805 &amp; 0x3FF = 5. The Set bit is not reported
        /// here; HasLook checks it.
        /// </summary>
        public static Look Read(VMEntity laptop)
        {
            short a = laptop.GetAttribute(SlotA(laptop)); short b = laptop.GetAttribute(SlotB(laptop));
            return new Look { Female = (a & Female) != 0, Skin = (a >> 10) & 3, Head = a & 0x3FF, Body = b & 0xFF };
        }
        /// <summary>
        /// Packs a look and always sets the Set bit. For example, female, skin 2, head 5 gives
        /// 0x2000 | 0x1000 | 0x800 | 5 = 14341, which still fits in a short. Out-of-range skin or
        /// head values are masked, not rejected.
        /// </summary>
        public static short EncodeA(Look l) { return (short)(Set | (l.Female ? Female : 0) | ((l.Skin & 3) << 10) | (l.Head & 0x3FF)); }
        public static short EncodeB(Look l) { return (short)(l.Body & 0xFF); }
        /// <summary>
        /// Spawn calls this before indexing the outfit tables, so a post holding a head or body
        /// number beyond the table for its sex yields no sim rather than an exception.
        /// </summary>
        public static bool Valid(Look l) { return l.Skin >= 0 && l.Skin <= 2 && l.Head >= 0 && l.Head < Heads(l.Female).Length && l.Body >= 0 && l.Body < Bodies(l.Female).Length; }
        public static UInt64[] Heads(bool female) { return female ? FemaleHeads : MaleHeads; }
        public static UInt64[] Bodies(bool female) { return female ? FemaleBodies : MaleBodies; }
        public static string[] Names(bool female) { return female ? FemaleNames : MaleNames; }
        /// <summary>
        /// Agrees with NameFor. A stored NameSlot value v &gt; 0 maps to (v - 1) % count in both,
        /// so v = 1 means the first name, and values past the end wrap around. When v is 0 or
        /// negative, the drawn name is looked up in the list and its position returned.
        /// </summary>
        public static int NameIndex(VMEntity post, Look l)
        {
            var names = Names(l.Female);
            int v = post.GetAttribute(NameSlot);
            if (v > 0) return (v - 1) % names.Length;
            return Array.IndexOf(names, NameFor(post, l));
        }
        /// <summary>
        /// The checks run in order and the first match wins, so a computer is always "Cashier" even
        /// if a later test would also match.
        /// </summary>
        public static string Profession(VMEntity post)
        {
            // There is no helper-post enum; each concrete object already knows its own worker.
            if (IsLaptop(post)) return "Cashier";
            if (PellenorMaid.IsBin(post)) return "Maid";
            if (PellenorMaid.IsFlower(post)) return "Gardener";
            if (PellenorChef.IsStove(post)) return "Chef";
            return "Employee";
        }
        /// <summary>An unset post gets a name derived from its id and the look.</summary>
        public static string NameFor(VMEntity laptop, Look l)
        {
            var names = l.Female ? FemaleNames : MaleNames;
            int v = laptop.GetAttribute(NameSlot);
            if (v > 0) return names[(v - 1) % names.Length];
            // Mixes the object id with the look, so two posts with the same look usually draw
            // different names, while the same post and look always give the same name.
            uint h = (uint)(laptop.ObjectID * 7919 + l.Head * 131 + l.Body * 31 + l.Skin * 7 + (l.Female ? 1 : 0));
            // Shift-xor and multiply steps spread the low-order differences of the sum across all
            // bits before the modulo.
            h ^= h >> 13; h *= 0x5bd1e995u; h ^= h >> 15;
            // The draw uses modulo 30, so a name is only ever drawn from the first 30 entries of
            // each list; later entries are reached only through NameSlot.
            return names[h % 30u];
        }
        /// <summary>
        /// Matches any object whose main file name starts with "computers" and ends in ".iff", not
        /// only the laptop file. Any exception while reading the resource makes the result false.
        /// </summary>
        public static bool IsLaptop(VMEntity e) { try { return e is VMGameObject && (e.Object.Resource.MainIff?.Filename ?? "").StartsWith("computers", StringComparison.OrdinalIgnoreCase) && (e.Object.Resource.MainIff?.Filename ?? "").EndsWith(".iff", StringComparison.OrdinalIgnoreCase); } catch (Exception) { return false; } }
        public static bool IsLaptopFile(VMEntity e) { try { return string.Equals(e?.Object?.Resource?.MainIff?.Filename, LaptopFile, StringComparison.OrdinalIgnoreCase); } catch (Exception) { return false; } }
        /// <summary>
        /// A staff sim is an avatar with PersistID 0 and a nonzero owning post id, and PellenorSetStaff
        /// is what sets that id.
        /// </summary>
        public static bool IsStaff(VMEntity e) { var a = e as VMAvatar; return a != null && a.PersistID == 0 && a.PellenorStaffOf != 0; }
        /// <summary>
        /// Returns true in two cases: a queued action on a looked computer, or an action on an
        /// object whose semi-global file name contains "lightglobals" and whose routine name starts
        /// with "SG - Interaction - Turn O". A missing callee, any other object, or any exception
        /// gives false.
        /// </summary>
        public static bool AdminOnly(VMQueuedAction action)
        {
            try
            {
                var callee = action?.Callee as VMGameObject;
                if (callee == null) return false;
                if (IsLaptop(callee)) return HasLook(callee);
                if ((callee.Object.Resource.SemiGlobal?.Iff?.Filename ?? "").IndexOf("lightglobals", StringComparison.OrdinalIgnoreCase) < 0) return false;
                var rti = action.ActionRoutine?.Rti?.Name ?? "";
                // Routine names can carry trailing NUL characters, which would not break
                // StartsWith but are trimmed so the comparison reads only the visible text.
                return rti.TrimEnd('\0').StartsWith("SG - Interaction - Turn O", StringComparison.OrdinalIgnoreCase);
            } catch (Exception) { return false; }
        }

        /// <summary>
        /// Returns the tile step tiles ahead of the post along its direction; a negative step goes
        /// behind it. For example, a post at (10,5) facing EAST gives (11,5) for step 1 and (9,5)
        /// for step -1. Directions other than the four listed leave the offset at zero, so the
        /// post's own tile comes back.
        /// </summary>
        public static LotTilePos Front(VMEntity laptop, int step = 1)
        {
            int ox = 0, oy = 0;
            switch (laptop.Direction)
            {
                case Direction.NORTH: oy = -1; break;
                case Direction.EAST: ox = 1; break;
                case Direction.SOUTH: oy = 1; break;
                case Direction.WEST: ox = -1; break;
            }
            return CYVEFEN.LotView.Model.LotTilePos.FromBigTile((short)(laptop.Position.TileX + ox * step), (short)(laptop.Position.TileY + oy * step), laptop.Position.Level);
        }

        /// <summary>
        /// The opposite of the post's direction, so a sim standing on the Front tile faces the
        /// post; WEST and any non-cardinal direction fall through to EAST.
        /// </summary>
        public static Direction Facing(VMEntity laptop)
        {
            switch (laptop.Direction)
            {
                case Direction.NORTH: return Direction.SOUTH;
                case Direction.EAST: return Direction.WEST;
                case Direction.SOUTH: return Direction.NORTH;
                default: return Direction.EAST;
            }
        }

        /// <summary>
        /// Tiles on the outer lot border (coordinate 0 or Width/Height - 1) are rejected before the
        /// room lookup. If anything throws, the answer is true rather than false.
        /// </summary>
        public static bool SameRoom(VM vm, VMEntity post, short tx, short ty)
        {
            try
            {
                var arch = vm.Context.Architecture;
                if (tx < 1 || ty < 1 || tx >= arch.Width - 1 || ty >= arch.Height - 1) return false;
                return vm.Context.GetRoomAt(CYVEFEN.LotView.Model.LotTilePos.FromBigTile(tx, ty, post.Position.Level)) == vm.Context.GetRoomAt(post.Position);
            }
            catch (Exception) { return true; }
        }

        public static VMAvatar Spawn(VM vm, VMEntity laptop)
        {
            // Both checks are needed: a post without the Set bit has no look, and a non-post has
            // no slot scheme for Read.
            if (!IsPost(laptop) || !HasLook(laptop)) return null;
            var l = Read(laptop);
            if (!Valid(l)) return null;
            // The avatar is created out of the world and only placed after its look and name are
            // set, so every early return below must delete it or leave it unplaced.
            var group = vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD, Direction.NORTH);
            var sim = group?.Objects?.FirstOrDefault() as VMAvatar;
            if (sim == null) return null;
            // Any failure while applying gender, skin or outfits is swallowed, so the sim still
            // spawns with whatever was set before the failure.
            try
            {
                sim.SetPersonData(VMPersonDataVariable.Gender, (short)(l.Female ? 1 : 0));
                sim.SkinTone = (CYVEFEN.Vitaboy.AppearanceType)l.Skin;
                sim.DefaultSuits.Daywear = new VMOutfitReference(Bodies(l.Female)[l.Body]);
                sim.BodyOutfit = sim.DefaultSuits.Daywear;
                sim.HeadOutfit = new VMOutfitReference(Heads(l.Female)[l.Head]);
            }
            catch (Exception) { }
            // For example, a female look whose NameFor result is "Ana", on a computer post, is
            // named "Ana the Cashier".
            sim.Name = NameFor(laptop, l) + " the " + Profession(laptop);
            if (PellenorChef.IsStove(laptop)) sim.SetPersonData(VMPersonDataVariable.CookingSkill, 1000);
            sim.AvatarState.Permissions = Model.TSOPlatform.VMTSOAvatarPermissions.Admin;
            // Binding the post id is what makes IsStaff true, so Tick picks this sim up from now
            // on.
            sim.PellenorSetStaff(laptop.ObjectID);
            bool placed = false;
            if (PellenorMaid.IsHelperPost(laptop))
            {
                // For a stove, the tile in front facing the stove is tried first; otherwise, or if
                // that fails, PlaceInRoom searches the post's room. Only when both fail does
                // FindLocationFor run. Short-circuiting means PlaceInRoom is skipped once the
                // front tile succeeds.
                if (!(PellenorChef.IsStove(laptop) && sim.SetPosition(Front(laptop, 1), Facing(laptop), vm.Context).Status == CYVEFEN.SimAntics.Model.VMPlacementError.Success) && !PlaceInRoom(vm, sim, laptop)) VMFindLocationFor.FindLocationFor(sim, laptop, vm.Context, VMPlaceRequestFlags.Default, false);
                // A sim still out of the world was not placed by any step, so it is deleted and
                // null is returned, and the caller gets no half-made staff.
                if (sim.Position == CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD)
                {
                    sim.Delete(true, vm.Context);
                    return null;
                }
                return sim;
            }
            // Try the tile in front of the laptop, then the one behind it.
            foreach (var pos in new[] { Front(laptop, 1), Front(laptop, -1) })
            {
                if (sim.SetPosition(pos, pos == Front(laptop, 1) ? Facing(laptop) : laptop.Direction, vm.Context).Status == CYVEFEN.SimAntics.Model.VMPlacementError.Success) { placed = true; break; }
            }
            // If neither tile is free, the search is anchored on the chair in front when there is
            // one, otherwise on the post itself.
            if (!placed)
            {
                int unused; var sit = Chair(vm, laptop, out unused);
                if (!PlaceInRoom(vm, sim, sit ?? laptop)) VMFindLocationFor.FindLocationFor(sim, sit ?? laptop, vm.Context, VMPlaceRequestFlags.Default, false);
            }
            // The post's graphic is switched before the placement check, so it is changed even
            // when the sim is then deleted.
            Open(laptop);
            if (sim.Position == CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD)
            {
                sim.Delete(true, vm.Context);
                return null;
            }
            return sim;
        }

        /// <summary>
        /// Only the front tile is tried directly; the one-element array keeps the loop shape of
        /// Spawn.
        /// </summary>
        public static bool Stand(VM vm, VMAvatar sim, VMEntity laptop)
        {
            foreach (var pos in new[] { Front(laptop) })
            {
                if (sim.SetPosition(pos, Facing(laptop), vm.Context).Status == Model.VMPlacementError.Success)
                {
                    Open(laptop);
                    return true;
                }
            }
            // A laptop can be under a wall or pushed into a corner by unrelated lot use. Re-find
            // a nearby standing tile when possible; otherwise retain the existing safe fallback.
            bool room = PlaceInRoom(vm, sim, laptop);
            // FindLocationFor only runs when PlaceInRoom fails. The position check on the return
            // guards against a call that reports success but leaves the sim out of the world.
            bool ok = room || VMFindLocationFor.FindLocationFor(sim, laptop, vm.Context, VMPlaceRequestFlags.Default, false);
            if (ok) Open(laptop);
            return ok && sim.Position != CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD;
        }

        /// <summary>
        /// Returns early for non-game objects and when the graphic already matches, so
        /// RefreshGraphic only runs on a real change.
        /// </summary>
        public static void Open(VMEntity laptop, short graphic = OpenGraphic)
        {
            var g = laptop as VMGameObject;
            if (g == null || g.GetValue(VMStackObjectVariable.Graphic) == graphic) return;
            g.SetValue(VMStackObjectVariable.Graphic, graphic);
            g.RefreshGraphic();
        }

        /// <summary>
        /// Builds the chair's interaction with the given index for this sim, marks it CodeOwner
        /// with priority 50 and queues it. A missing action or any exception returns false with
        /// nothing queued.
        /// </summary>
        public static bool Work(VM vm, VMAvatar sim, VMEntity chair, int interaction)
        {
            try
            {
                var action = chair.GetAction(interaction, sim, vm.Context, false, null);
                if (action == null) return false;
                action.Flags |= TTABFlags.CodeOwner;
                action.Priority = 50;
                sim.Thread.EnqueueAction(action);

                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Null-checked first, since SlotA would otherwise read attributes from a null post.
        /// </summary>
        public static bool HasLook(VMEntity laptop) { return laptop != null && (laptop.GetAttribute(SlotA(laptop)) & Set) != 0; }
        /// <summary>
        /// A sim inside a container counts as busy at once. Otherwise it is busy if its queue holds
        /// an action on the post or on the chair in front. A sim without a thread, and so without a
        /// VM to find the chair, is not busy.
        /// </summary>
        public static bool Busy(VMAvatar staff, VMEntity laptop)
        {
            if (staff.Container != null) return true;
            int unused;
            var chair = Chair(staff.Thread?.Context?.VM, laptop, out unused);
            return staff.Thread != null && staff.Thread.Queue.Any(q => q.Callee == laptop || (chair != null && q.Callee == chair));
        }
        /// <summary>
        /// Compares raw position coordinates rather than tiles: squared distance at most 1600 means
        /// within 40 position units on the same level. An out-of-world sim is never near.
        /// </summary>
        public static bool Near(VMEntity staff, VMEntity laptop)
        {
            if (staff.Position == LotTilePos.OUT_OF_WORLD || staff.Position.Level != laptop.Position.Level) return false;
            int dx = staff.Position.x - laptop.Position.x, dy = staff.Position.y - laptop.Position.y;
            return dx * dx + dy * dy <= 1600;
        }
        /// <summary>
        /// Scans the objects on the post's Front tile and returns the first whose tree table has an
        /// interaction named "Sit", compared trimmed and case-insensitively. sit receives that
        /// interaction's index, or -1 with a null result when none is found or the VM or post is
        /// null.
        /// </summary>
        public static VMEntity Chair(VM vm, VMEntity laptop, out int sit)
        {
            sit = -1;
            if (vm == null || laptop == null) return null;
            foreach (var seat in vm.Context.ObjectQueries.GetObjectsAt(Front(laptop)) ?? new List<VMEntity>())
            {
                // A multitile seat is resolved to its interaction leader before asking.
                var target = seat.MultitileGroup?.GetInteractionGroupLeader(seat) ?? seat;
                // Avatars on the tile are skipped, as are objects without a tree table or its
                // strings, since the interaction names cannot be read without both.
                if (target is VMAvatar || target.TreeTable == null || target.TreeTableStrings == null) continue;
                foreach (var ir in target.TreeTable.Interactions)
                {
                    var name = (((STR)target.TreeTableStrings).GetString((int)ir.TTAIndex) ?? "").Trim();
                    if (!name.Equals("Sit", StringComparison.OrdinalIgnoreCase)) continue;
                    sit = (int)ir.TTAIndex;
                    return target;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches a 13 x 13 tile square around the post (168 tiles, skipping the post's own tile)
        /// for tiles in the same room and inside the lot border. It places the sim on the first
        /// one, in cost order, that SetPosition accepts. Any exception ends the search with false.
        /// </summary>
        public static bool PlaceInRoom(VM vm, VMAvatar sim, VMEntity post)
        {
            // Each candidate's cost is its squared tile distance, plus 100000 when a wall lies
            // between it and the post, so every clear tile is tried before any blocked one. For
            // example, offset (-2, 1) costs 5 when clear and 100005 when blocked.
            try { var ctx = vm.Context; var arch = ctx.Architecture; var wanted = post.Position; if (wanted == CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD) return false; ushort room = ctx.GetRoomAt(wanted); var cand = new List<KeyValuePair<int, CYVEFEN.LotView.Model.LotTilePos>>(); for (int dx = -6; dx <= 6; dx++) for (int dy = -6; dy <= 6; dy++) { if (dx == 0 && dy == 0) continue; int tx = wanted.TileX + dx, ty = wanted.TileY + dy; if (tx < 1 || ty < 1 || tx >= arch.Width - 1 || ty >= arch.Height - 1) continue; var pos = CYVEFEN.LotView.Model.LotTilePos.FromBigTile((short)tx, (short)ty, wanted.Level); if (ctx.GetRoomAt(pos) != room) continue; // Check the whole walked tile line rather than only doorway endpoints.
                        // The sort breaks cost ties by TileX and then TileY, so every machine
                        // picks the same tile. The sim faces the post along the larger offset
                        // axis, and equal offsets use the vertical axis; for example, a tile 2
                        // west and 1 south of the post faces EAST.
                        bool wall = arch.RaycastWall(new Point(tx, ty), new Point(wanted.TileX, wanted.TileY), wanted.Level) || CYVEFEN.SimAntics.Model.PellenorQuarterArch.LineHits(arch, wanted.Level, pos.x, pos.y, wanted.x, wanted.y, null); cand.Add(new KeyValuePair<int, CYVEFEN.LotView.Model.LotTilePos>((wall ? 100000 : 0) + dx * dx + dy * dy, pos)); } foreach (var c in cand.OrderBy(c => c.Key).ThenBy(c => c.Value.TileX).ThenBy(c => c.Value.TileY)) { int fdx = c.Value.TileX - wanted.TileX, fdy = c.Value.TileY - wanted.TileY; var dir = (Math.Abs(fdx) > Math.Abs(fdy)) ? (fdx < 0 ? Direction.EAST : Direction.WEST) : (fdy < 0 ? Direction.SOUTH : Direction.NORTH); if (sim.SetPosition(c.Value, dir, ctx).Status == CYVEFEN.SimAntics.Model.VMPlacementError.Success) return true; } } catch (Exception) { } return false;
        }
        /// <summary>
        /// Converts ticks to whole seconds at 30 ticks each; tick 900 gives 30. All Job timing
        /// below is in these seconds.
        /// </summary>
        public static int Seconds(VM vm) { return (int)(vm.Scheduler.CurrentTickID / 30); }
        public static void Tick(VM vm)
        {
            // The work is skipped entirely in TS1 mode or when there is no TSO state, since the
            // community-lot flag comes from that state.
            if (vm.TS1 || vm.TSOState == null) return;
            var jobs = Jobs.GetOrCreateValue(vm);
            var staff = vm.Entities.Where(IsStaff).Cast<VMAvatar>().ToList();
            bool community = vm.TSOState.CommunityLot;
            // Off community lots the list stays empty, so every existing staff sim fails the keep
            // test and no new staff are requested. Only a multitile group's base object in the
            // world counts, so a post is listed once.
            var shops = community ? vm.Entities.Where(e => IsPost(e) && e.MultitileGroup?.BaseObject == e && e.Position != LotTilePos.OUT_OF_WORLD).ToList() : new List<VMEntity>();
            // taken holds post ids that already have a kept sim, so a second sim bound to the same
            // post is not kept. kept holds the ids of the sims that stay.
            var taken = new HashSet<short>();
            var kept = new HashSet<short>();
            foreach (var s in staff)
            {
                var laptop = vm.GetObjectById(s.PellenorStaffOf);
                bool keep = community && laptop != null && shops.Contains(laptop) && HasLook(laptop) && !taken.Contains(laptop.ObjectID) && !s.Dead;
                // A cashier whose laptop was moved or turned is dismissed.
                if (keep && IsLaptop(laptop)) { Job j; if (!jobs.TryGetValue(s.ObjectID, out j)) { j = new Job(); jobs[s.ObjectID] = j; } if (j.LapAt == CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD) { j.LapAt = laptop.Position; j.LapDir = laptop.Direction; } else if (j.LapAt != laptop.Position || j.LapDir != laptop.Direction) keep = false; }
                // A sim that is not kept gets a Kind 3 command, and its Job and PellenorMaid state
                // are dropped, so a later sim with the same ID starts fresh.
                if (!keep) { vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 3, Target = s.ObjectID }); jobs.Remove(s.ObjectID); PellenorMaid.Forget(vm, s.ObjectID); }
                else { taken.Add(laptop.ObjectID); kept.Add(s.ObjectID); }
            }
            int sec = Seconds(vm);
            // This holds the kept helper-post workers, which PellenorMaid.Step receives together.
            var bins = staff.Where(s => !s.Dead && kept.Contains(s.ObjectID) && PellenorMaid.IsHelperPost(vm.GetObjectById(s.PellenorStaffOf))).ToList();
            foreach (var laptop in shops)
            {
                // Only looked posts without a kept sim get a Kind 0 command, and it is sent again
                // on every Tick until one is kept.
                if (!HasLook(laptop) || taken.Contains(laptop.ObjectID)) continue;
                vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 0, Target = laptop.ObjectID });
            }
            foreach (var sim in staff)
            {
                if (sim.Dead || !kept.Contains(sim.ObjectID)) continue;
                var laptop = vm.GetObjectById(sim.PellenorStaffOf);
                // Helper-post workers are scheduled by PellenorMaid.Step and never use a Job record.
                if (PellenorMaid.IsHelperPost(laptop)) { PellenorMaid.Step(vm, sim, laptop, sec, bins); continue; }
                Job j; if (!jobs.TryGetValue(sim.ObjectID, out j)) { j = new Job(); jobs[sim.ObjectID] = j; }
                // A computer whose graphic is 0 and that is not in use gets a Kind 4 command.
                if (laptop.GetValue(VMStackObjectVariable.Graphic) == 0 && !laptop.IsInUse(vm.Context, true)) vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 4, Target = laptop.ObjectID });
                // While busy, no new command is sent. Once 20 seconds have passed since the last
                // chair attempt, the failure count resets, so a sim that stays seated clears its
                // backoff.
                if (Busy(sim, laptop)) { if (sec - j.TriedAt > 20) j.Fails = 0; continue; }
                // An attempt made less than 20 seconds ago that left the sim not busy is counted
                // as failed. The next try waits 60 seconds per failure, capped at 600: 60 after
                // the first, 120 after the second, and 600 from the tenth on. Zeroing TriedAt
                // stops the same attempt from being counted twice.
                if (j.TriedAt > 0 && sec - j.TriedAt < 20 && !j.Standing) { j.Fails++; j.NextTry = sec + Math.Min(600, 60 * j.Fails); j.TriedAt = 0; }
                int sit; var chair = Chair(vm, laptop, out sit);
                // A chair attempt needs a chair in front, the backoff time reached, and the chair
                // not in use. NextTry is pushed 20 seconds ahead at once, so two Ticks in a row do
                // not both send Kind 1.
                if (chair != null && sec >= j.NextTry && !chair.IsInUse(vm.Context, true))
                {
                    j.TriedAt = sec; j.Standing = false; j.NextTry = sec + 20;
                    // The Kind 1 command carries the chair's ObjectID and the Sit interaction
                    // index found by Chair.
                    vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 1, Target = sim.ObjectID, Other = chair.ObjectID, Interaction = (short)sit });
                    continue;
                }
                // A sim already marked standing, within 40 units and facing the post, is left
                // alone, so Kind 2 is not re-sent every Tick.
                if (j.Standing && Near(sim, laptop) && sim.Direction == Facing(laptop)) continue;
                j.Standing = true;
                vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 2, Target = sim.ObjectID });
            }
        }
    }
}
