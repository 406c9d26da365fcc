/*
 * Drives the game's chat commands end to end: each test opens a GameHarness and types a line
 * through PellenorChat.Route as the chat panel would. It then steps the game until the result
 * shows up in one of three places: the list a second Network client fills from OnInstantMessage,
 * the letters held by the kernel's CityServerStub, or PellenorChat.Lines. The second client
 * connects before anything is typed, so the city already counts that avatar online. Replies over
 * the city connection are awaited with StepUntil, while lines the game makes by itself are checked
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Panels.Chat;
using CYVEFEN.Server;
using CYVEFEN.Server.Protocol.Electron.Packets;
using Ninject;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// Whispers, letters, city lines and /who through the city server stand-in, typed as the chat window hands them to
    /// PellenorChat, with a second client connected to the same city as another of its avatars.
    /// </summary>
    [Collection("Game")]
    public class CityChatTests : IDisposable
    {
        /// <summary>
        /// 1001 is the avatar the game itself speaks as, since the tests read it back as From and
        /// SenderID. 1002 logs in through Client, and 1003 is never connected, so whispers to it
        /// take the letter path.
        /// </summary>
        private const uint Robin = 1001, Sasha = 1002, Jules = 1003;

        /// <summary>The game's chat goes back to plain talk on the lot.</summary>
        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so whatever
            // chat mode one test's commands left is reset before the next.
            PellenorChat.SayNow();
        }

        /// <summary>A line typed into the chat window and sent with Enter.</summary>
        private static void Enter(GameHarness g, string text)
        {
            // Route takes the text by ref and reports whether it took the line up, so a command it
            // does not handle fails the test here.
            Assert.True(PellenorChat.Route(ref text, g.Screen.ChatPanel));
        }

        /// <summary>Another client of the game's city, logged in as this avatar, and what the city sends it.</summary>
        private static CYVEFEN.Client.Network.Network Client(uint avatar, List<InstantMessage> got)
        {
            var net = new CYVEFEN.Client.Network.Network(CYVEFENFacade.Kernel.Get<CityServerStub>());
            // The handler is attached before Connect, so a message the city sends right after
            // login is still collected.
            net.OnInstantMessage += got.Add;
            net.CityClient.Connect(avatar);
            return net;
        }

        private static bool Shown(Func<PellenorChatLine, bool> match)
        {
            // The match runs over every line shown so far, including lines from earlier in the
            // same test.
            return PellenorChat.Lines.Any(match);
        }

        [Fact]
        public void AWhisperReachesTheOtherClientAndItsAnswerIsAcknowledged()
        {
            using (var g = new GameHarness())
            {
                var got = new List<InstantMessage>();
                var sasha = Client(Sasha, got);

                Enter(g, "/w Sasha are you at the market?");
                StepUntil(g, () => got.Count > 0);
                Assert.Equal(InstantMessageType.MESSAGE, got[0].Type);
                Assert.Equal(Robin, got[0].From);
                // Only the text after the command and the name travels as Message.
                Assert.Equal("are you at the market?", got[0].Message);
                // The outgoing line is in the history straight after Enter, before any step, and
                // Out marks it as sent by this game.
                Assert.True(Shown(l => l.Out && l.Name == "Sasha" && l.Text == "are you at the market?"));

                // Sasha answers: the game shows the whisper and tells Sasha it arrived.
                sasha.CityClient.Write(new InstantMessage
                {
                    FromType = UserReferenceType.AVATAR, From = Sasha, To = Robin, Type = InstantMessageType.MESSAGE,
                    Message = "on my way", AckID = "sasha-1"
                });
                StepUntil(g, () => got.Count > 1);
                // A whisper carrying an AckID is answered with a RECIEVED message echoing that
                // AckID ("sasha-1") from the game's avatar, so the sender can match it to what it
                // sent.
                Assert.Equal(InstantMessageType.RECIEVED, got[1].Type);
                Assert.Equal("sasha-1", got[1].AckID);
                Assert.Equal(Robin, got[1].From);
                Assert.True(Shown(l => !l.Out && l.UID == Sasha && l.Name == "Sasha" && l.Text == "on my way"));
                Assert.Equal(Sasha, PellenorChat.LastFrom);
            }
        }

        [Fact]
        public void AWhisperToASimNotOnlineBecomesALetterTheCityKeeps()
        {
            using (var g = new GameHarness())
            {
                var city = CYVEFENFacade.Kernel.Get<CityServerStub>();

                Enter(g, "/w Jules the seeds are in");
                StepUntil(g, () => city.LettersTo(Jules).Count > 0);
                // Single also checks that the whisper was stored as exactly one letter.
                var letter = city.LettersTo(Jules).Single();
                Assert.Equal("the seeds are in", letter.Body);
                Assert.Equal(Robin, letter.SenderID);
                Assert.Equal("Robin", letter.SenderName);
                StepUntil(g, () => Shown(l => l.Text == "Jules is not online. Your message was sent as a letter."));
            }
        }

        [Fact]
        public void ACityLineComesBackToEveryClientWithTheSpeakersName()
        {
            using (var g = new GameHarness())
            {
                var got = new List<InstantMessage>();
                Client(Sasha, got);

                Enter(g, "/c anyone selling planks?");
                StepUntil(g, () => got.Count > 0);
                // A city line travels with the tag "pellenor:city|" and the speaker's name in its
                // AckID, here "pellenor:city|Robin".
                Assert.Equal("pellenor:city|Robin", got[0].AckID);
                Assert.Equal("anyone selling planks?", got[0].Message);
                // The speaker's own line is the city's echo, named after the speaker.
                StepUntil(g, () => Shown(l => l.Kind == PellenorChatKind.City && l.Text == "anyone selling planks?"));
                Assert.Equal("Robin", PellenorChat.Lines.Last(l => l.Kind == PellenorChatKind.City).Name);
            }
        }

        [Fact]
        public void WhoAnswersWhoIsHereAndWhoIsOnline()
        {
            using (var g = new GameHarness())
            {
                Client(Sasha, new List<InstantMessage>());

                Enter(g, "/who");
                // The property list is answered without stepping, while the online list needs a
                // round trip to the city.
                Assert.True(Shown(l => l.Text == "On this property (2): Robin, Sasha"));
                StepUntil(g, () => Shown(l => l.Text == "Online in the city (2): Robin, Sasha"));
            }
        }

        [Fact]
        public void AWhisperToANameTheCityDoesNotKnowIsRefused()
        {
            using (var g = new GameHarness())
            {
                var got = new List<InstantMessage>();
                Client(Sasha, got);

                // Only the first word after /w is the name, so "Nobody" is looked up.
                Enter(g, "/w Nobody here hello");
                StepUntil(g, () => Shown(l => l.Text == "No sim called \"Nobody\" was found."));
                // One more step gives any message that did go out time to arrive before checking
                // that none did.
                g.Step();
                Assert.Empty(got);
            }
        }

        [Fact]
        public void AWhisperWrittenWhileOfflineIsReportedNotShown()
        {
            using (var g = new GameHarness())
            {
                var city = CYVEFENFacade.Kernel.Get<CityServerStub>();
                var client = CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Network.Network>().CityClient;
                // The connection is lost.
                client.Session = null;

                Enter(g, "/w Jules back soon");
                StepUntil(g, () => Shown(l => l.Text == "Your whisper could not be sent."));
                Assert.False(Shown(l => l.Out && l.Text == "back soon"));
                // A failed whisper is not stored as a letter either.
                Assert.Empty(city.LettersTo(Jules));
            }
        }
    }
}
