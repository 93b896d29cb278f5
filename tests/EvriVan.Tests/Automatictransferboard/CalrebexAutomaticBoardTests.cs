using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Automatic_transfer_board;
using Automatic_transfer_board.Helper;
using EvriVan.Tests.Support;
using PinBoard;
using Xunit;

namespace EvriVan.Tests.Automatictransferboard
{
    public class CalrebexAutomaticBoardTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the pty pair already exists when
        /// the device opens its Far end.
        /// </summary>
        readonly SocatPty pty = new SocatPty("COM5");
        readonly PinBoardDevice device;
        readonly CalrebexAutomaticBoard board = new CalrebexAutomaticBoard();
        string code = "", error = "";

        public CalrebexAutomaticBoardTests()
        {
            device = new PinBoardDevice(pty.Far);
        }

        public void Dispose()
        {
            // The return value is ignored here. A board that was never initialised returns 1, as
            // the last check of UnInitializeStopsTheWorkerAndFailsWhenNeverInitialized shows.
            board.UnInitialize(ref code, ref error);
            device.Dispose();
            pty.Dispose();
        }

        /// <summary>
        /// Channel numbers start at 1 and follow argument order: Map("COM10", "COM11") gives
        /// channel 1 = COM10 and channel 2 = COM11. Map() gives an empty list.
        /// </summary>
        static List<PinboradChannel2COM> Map(params string[] coms)
        {
            var list = new List<PinboradChannel2COM>();
            for (int i = 0; i < coms.Length; i++)
                list.Add(new PinboradChannel2COM { Channelnum = i + 1, COMname = coms[i] });
            return list;
        }

        [Fact]
        public void InitSendsTheBoardTypesPins()
        {
            // Every board type from 0 to 4 is initialised on the same device. B15 must be sent for
            // all types, and A12 only for types 1 and 3.
            for (int boardtype = 0; boardtype <= 4; boardtype++)
            {
                var fresh = new CalrebexAutomaticBoard();
                Assert.Equal(0, fresh.CalrebexAutomaticBoardInit(5, boardtype, Map("COM10"), ref code, ref error));
                Assert.Contains("B15", device.Pins);
                Assert.Equal(boardtype == 1 || boardtype == 3, device.Pins.Contains("A12"));
                // Each board is uninitialised before the next one is made on the same device.
                fresh.UnInitialize(ref code, ref error);
            }
        }

        [Fact]
        public void ModesSwitchTheChannelPinsAndPowerItBackOn()
        {
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 0, Map("COM10", "COM11"), ref code, ref error));
            // Each row holds the A6 and A7 levels expected after that mode on COM10 (channel 1).
            // Only PreBurnMode leaves both at 1.
            var modes = new (Func<string, int> run, int a6, int a7)[]
            {
                (c => board.PreBurnMode(c, ref code, ref error), 1, 1),
                (c => board.RFMode(c, ref code, ref error), 0, 0),
                (c => board.AuthorizationMode(c, ref code, ref error), 0, 0),
                (c => board.UpgradeMode(c, ref code, ref error), 0, 0),
            };
            foreach (var mode in modes)
            {
                Assert.Equal(0, mode.run("COM10"));
                Assert.Equal(mode.a6, device.Level("A6"));
                Assert.Equal(mode.a7, device.Level("A7"));
                Assert.Equal(1, device.Level("B12"));
            }
            // No mode on COM10 drives B13, so Level gives -1 for it.
            Assert.Equal(-1, device.Level("B13"));
        }

        [Fact]
        public void PreBurnOnAFourWayBoardRunsThePresetsFirst()
        {
            // On board type 1, PreBurnMode for channel 2 (COM11) leaves A8 and B13 at 1.
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 1, Map("COM10", "COM11"), ref code, ref error));
            Assert.Equal(0, board.PreBurnMode("COM11", ref code, ref error));
            Assert.Equal(1, device.Level("A8"));
            Assert.Equal(1, device.Level("B13"));
        }

        [Fact]
        public void PowerControlDrivesOnePinAndReportsARefusedPin()
        {
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 0, Map("COM10"), ref code, ref error));
            Assert.Equal(0, board.PowerControl("B14", 1, ref code, ref error));
            Assert.Equal(1, device.Level("B14"));
            Assert.Equal(0, board.PowerControl("B14", 0, ref code, ref error));
            Assert.Equal(0, device.Level("B14"));

            // After a type-0 init, the device refuses A12 (InitSendsTheBoardTypesPins shows it
            // only for types 1 and 3). PowerControl then returns 1 and sets this error text.
            Assert.Equal(1, board.PowerControl("A12", 1, ref code, ref error));
            Assert.Equal("Pinboard hardware failed to execute instruction", error);
        }

        [Fact]
        public void AllChannelResetPowersEveryMappedChannel()
        {
            // Three channels on board type 1 power B12, B13 and B14. A11 ends at 0, and B15 stays
            // at -1.
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 1, Map("COM10", "COM11", "COM12"), ref code, ref error));
            Assert.Equal(0, board.AllChannelReset(ref code, ref error));
            foreach (string pin in new[] { "B12", "B13", "B14" })
                Assert.Equal(1, device.Level(pin));
            Assert.Equal(0, device.Level("A11"));
            Assert.Equal(-1, device.Level("B15"));
        }

        [Fact]
        public void AllChannelResetWithNoChannelsFails()
        {
            // An empty channel map still initialises, but the reset then fails with the count
            // message.
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 0, Map(), ref code, ref error));
            Assert.Equal(1, board.AllChannelReset(ref code, ref error));
            Assert.Equal("Pinboard select channel count< 0", error);
        }

        [Fact]
        public void UnInitializeStopsTheWorkerAndFailsWhenNeverInitialized()
        {
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 0, Map("COM10"), ref code, ref error));
            Assert.Equal(0, board.UnInitialize(ref code, ref error));

            var idle = new CalrebexAutomaticBoard();
            Assert.Equal(1, idle.UnInitialize(ref code, ref error));
            Assert.Equal("UnInitialize", error);
        }

        [Fact]
        public void ModesFailWhenTheComIsNotMappedOrTheSwitchIsRefused()
        {
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 3, Map("COM10"), ref code, ref error));
            // COM13 is not in the map, so every mode returns 1.
            var modes = new Func<string, int>[]
            {
                c => board.PreBurnMode(c, ref code, ref error),
                c => board.RFMode(c, ref code, ref error),
                c => board.AuthorizationMode(c, ref code, ref error),
                c => board.UpgradeMode(c, ref code, ref error),
            };
            foreach (var mode in modes)
                Assert.Equal(1, mode("COM13"));

            // A type-0 board set up on the same device leaves it without the A1 pin that type 3 switches.
            var other = new CalrebexAutomaticBoard();
            // Initialising this second board as type 0 on the same device leaves the type-3
            // board's later mode switches refused.
            Assert.Equal(0, other.CalrebexAutomaticBoardInit(5, 0, Map("COM10"), ref code, ref error));
            other.UnInitialize(ref code, ref error);
            foreach (var mode in modes)
            {
                Assert.Equal(1, mode("COM10"));
                Assert.Equal("Pinboard hardware failed to execute instruction", error);
                // After a refused switch, B12 still reads 1.
                Assert.Equal(1, device.Level("B12"));
            }
        }

        [Fact]
        public void TwoBoardsWorkAtOnceEachOnItsOwnPort()
        {
            using var pty7 = new SocatPty("COM7");
            using var device7 = new PinBoardDevice(pty7.Far);
            var other = new CalrebexAutomaticBoard();
            Assert.Equal(0, board.CalrebexAutomaticBoardInit(5, 0, Map("COM10"), ref code, ref error));
            Assert.Equal(0, other.CalrebexAutomaticBoardInit(7, 0, Map("COM10"), ref code, ref error));
            // Each board is on its own pty (COM5 and COM7) and makes 20 PowerControl calls in
            // parallel, alternating 0 and 1. A sum of 0 means every call succeeded.
            var results = new[] { board, other }.AsParallel().Select(b =>
            {
                string c = "", e = "";
                return Enumerable.Range(0, 20).Sum(i => b.PowerControl("B14", i % 2, ref c, ref e));
            }).ToList();
            other.UnInitialize(ref code, ref error);
            Assert.Equal(new[] { 0, 0 }, results);
            // The one frame beyond the 20 power frames comes from init, so each device saw only
            // its own board's frames.
            Assert.Equal(20, device.Frames - 1);
            Assert.Equal(20, device7.Frames - 1);
        }

        [Fact]
        public void ABoardThatDoesNotAnswerOrIsAbsentFailsInit()
        {
            // No device answers on this pty's far end, so init times out with the receive error.
            using var silent = new SocatPty("COM6");
            var other = new CalrebexAutomaticBoard();
            Assert.Equal(1, other.CalrebexAutomaticBoardInit(6, 0, Map("COM10"), ref code, ref error));
            Assert.Equal("Pinboard data receive fail", error);
            other.UnInitialize(ref code, ref error);

            var absent = new CalrebexAutomaticBoard();
            // COM8 has no pty at all. Running init on a task with a 10-second wait turns a hang
            // into a failed assertion instead of a stalled test run.
            var init = Task.Run(() => absent.CalrebexAutomaticBoardInit(8, 0, Map("COM10"), ref code, ref error));
            Assert.True(init.Wait(10000), "init still waits on a port that cannot be opened");
            Assert.Equal(1, init.Result);
            Assert.Equal("Pinboard data receive fail", error);
            absent.UnInitialize(ref code, ref error);
        }
    }
}
