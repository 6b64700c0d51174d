using System;
using System.IO;
using System.Threading;
using Xunit;

namespace CymeRa.Tests
{
    /// <summary>
    /// Names the orderer by type and assembly, so xUnit sorts this class's test cases with
    /// DeclarationOrder.
    /// </summary>
    [TestCaseOrderer("CymeRa.Tests.DeclarationOrder", "CymeRa.Tests")]
    public class Driver : IClassFixture<StandIn>
    {
        const string MountName = "CymeRa simulated mount";
        /// <summary>
        /// HResult expected on an exception for a command the controller refuses; unchecked lets a
        /// constant above int.MaxValue become a negative int.
        /// </summary>
        const int ControllerError = unchecked((int)0x80040419);
        readonly StandIn standIn;

        public Driver(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Polls done every 50 ms and fails the test through Assert.True once 20 seconds pass
        /// without it turning true; StandIn uses it too, to wait for port 8000.
        /// </summary>
        internal static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }

        static Telescope Connect()
        {
            Telescope scope = new Telescope();
            scope.Connected = true;
            scope.Unpark();
            return scope;
        }

        [Fact]
        public void ConnectsToTheController()
        {
            Telescope scope = new Telescope();
            scope.Connected = true;
            Assert.True(scope.Connected);
            Assert.Equal(MountName, scope.Name);
            scope.Connected = false;
            Assert.False(scope.Connected);
        }

        [Fact]
        public void SlewsToCoordinatesAndTarget()
        {
            Telescope scope = Connect();
            // The sync puts the mount at a known place so the slew is short: at 5 degrees a
            // second, 0.1 h of RA takes 3 ticks of 0.1 s and 1 degree of Dec takes 2.
            scope.SyncToCoordinates(5, 40);
            // The blocking slew is expected to return only once the mount has arrived, so the
            // position is checked at once to six places.
            scope.SlewToCoordinates(5.1, 41);
            Assert.Equal(5.1, scope.RightAscension, 6);
            Assert.Equal(41, scope.Declination, 6);
            Assert.False(scope.Slewing);

            scope.TargetRightAscension = 5;
            scope.TargetDeclination = 40;
            scope.SlewToTarget();
            Assert.Equal(5, scope.RightAscension, 6);
            Assert.Equal(40, scope.Declination, 6);

            // Dec has 5 degrees to go at 0.5 per tick, about a second, so aborting at once and
            // waiting 300 ms should leave it between 40 and 44 with Slewing false.
            scope.SlewToCoordinatesAsync(6, 45);
            Assert.True(scope.Slewing);
            scope.AbortSlew();
            Thread.Sleep(300);
            Assert.False(scope.Slewing);
            Assert.InRange(scope.Declination, 40, 44);
        }

        [Fact]
        public void SlewsToAltAz()
        {
            Telescope scope = Connect();
            // Az and Alt move at 5 degrees a second with no hours conversion, so each one-degree
            // move takes two ticks.
            scope.SyncToAltAz(100, 30);
            scope.SlewToAltAz(101, 31);
            Assert.Equal(101, scope.Azimuth, 6);
            Assert.Equal(31, scope.Altitude, 6);

            // The async slew returns before arrival, so WaitFor is used instead of a fixed sleep.
            scope.SlewToAltAzAsync(103, 33);
            Assert.True(scope.Slewing);
            WaitFor(() => !scope.Slewing);
            Assert.Equal(103, scope.Azimuth, 6);
            Assert.Equal(33, scope.Altitude, 6);
        }

        [Fact]
        public void Syncs()
        {
            Telescope scope = Connect();
            scope.SyncToCoordinates(3, 20);
            Assert.Equal(3, scope.RightAscension);
            Assert.Equal(20, scope.Declination);

            scope.TargetRightAscension = 4;
            scope.TargetDeclination = 25;
            scope.SyncToTarget();
            Assert.Equal(4, scope.RightAscension);
            Assert.Equal(25, scope.Declination);

            scope.SyncToAltAz(120, 45);
            Assert.Equal(120, scope.Azimuth);
            Assert.Equal(45, scope.Altitude);
            Assert.Equal(4, scope.RightAscension);
            Assert.Equal(25, scope.Declination);
        }

        [Fact]
        public void MapsPoints()
        {
            Telescope scope = Connect();
            Assert.Equal(0, scope.OffsetSync(7, 10));
            Assert.Equal(7, scope.RightAscension);
            Assert.Equal(10, scope.Declination);

            // LoadStarSync only records a mapping star and leaves RA at 7; the refused RA of 25 h
            // is expected to bring the controller's text back as the message.
            Assert.Equal(0, scope.LoadStarSync(7.5, 12));
            Assert.Equal(7, scope.RightAscension);
            Exception e = Assert.ThrowsAny<Exception>(() => scope.LoadStarSync(25, 12));
            Assert.Equal("Right ascension 25 is outside 0 to 24 hours.", e.Message);
        }

        [Fact]
        public void ParksAndFindsHome()
        {
            Telescope scope = Connect();
            scope.Tracking = true;
            // SetPark stores the current Az 200 and Alt 10; the sync to 201, 11 then moves off
            // that place, so Park has to slew back to it.
            scope.SyncToAltAz(200, 10);
            scope.SetPark();
            scope.SyncToAltAz(201, 11);
            scope.Park();
            Assert.True(scope.AtPark);
            Assert.False(scope.Tracking);
            Assert.Equal(200, scope.Azimuth, 6);
            Assert.Equal(10, scope.Altitude, 6);
            scope.Unpark();
            Assert.False(scope.AtPark);

            // Syncing near Az 0, Alt 0 keeps the FindHome slew to one degree; the slew that
            // follows clears AtHome again.
            scope.SyncToAltAz(1, 1);
            scope.FindHome();
            Assert.True(scope.AtHome);
            scope.SlewToAltAz(1, 1);
            Assert.False(scope.AtHome);
        }

        [Fact]
        public void TracksAndMovesAxes()
        {
            Telescope scope = Connect();
            scope.Tracking = true;
            Assert.True(scope.Tracking);
            scope.TrackingRate = Utils.driveSolar;
            Assert.Equal(Utils.driveSolar, scope.TrackingRate);

            // The test expects a 1-based list: index 0 holds null and indices 1 to 4 hold 0 to 3,
            // while Count is 4.
            MyArrayList rates = scope.TrackingRates;
            Assert.Null(rates[0]);
            Assert.Equal(4, rates.Count);
            for (int i = 1; i <= 4; i++)
                Assert.Equal((double)(i - 1), (double)rates[i]);

            Rates axis = (Rates)scope.AxisRates(1)[1];
            Assert.Equal(5, axis.Maximum);
            Assert.Equal(0, axis.Minimum);

            Assert.True(scope.CanMoveAxis(1));
            scope.SyncToCoordinates(6, 0);
            // At 2 degrees a second for 500 ms Dec should move about one degree; 0.5 to 2 allows
            // for tick timing and call delays.
            scope.MoveAxis(1, 2);
            Thread.Sleep(500);
            scope.MoveAxis(1, 0);
            double stopped = scope.Declination;
            Assert.InRange(stopped, 0.5, 2);
            // The reading 300 ms later must match exactly, which shows that rate 0 stops the axis.
            Thread.Sleep(300);
            Assert.Equal(stopped, scope.Declination);
        }

        [Fact]
        public void PulseGuides()
        {
            Telescope scope = Connect();
            scope.SyncToCoordinates(6, 0);
            scope.GuideRateDeclination = 1;
            // A northward pulse (direction 0) of 500 ms at 1 degree a second is worked off over
            // five 0.1 s ticks, giving 5 × 0.1 = 0.5 degrees of Dec.
            scope.PulseGuide(0, 500);
            Assert.True(scope.IsPulseGuiding);
            WaitFor(() => !scope.IsPulseGuiding);
            Assert.Equal(0.5, scope.Declination, 3);
        }

        [Fact]
        public void KeepsSiteTimeAndSettings()
        {
            Telescope scope = Connect();
            scope.SiteLatitude = 48.1;
            scope.SiteLongitude = 11.6;
            scope.SiteElevation = 520;
            DateTime date = new DateTime(2026, 6, 1, 22, 0, 0, DateTimeKind.Utc);
            scope.UTCDate = date;
            // A SiderealTime that has been set is returned as given, instead of the value computed
            // from the date and longitude.
            scope.SiderealTime = 13.5;
            scope.DoesRefraction = true;
            scope.RotatorAngle = 90;
            scope.SideOfPier = 1;
            scope.SlewSettleTime = 3;

            Assert.Equal(48.1, scope.SiteLatitude);
            Assert.Equal(11.6, scope.SiteLongitude);
            Assert.Equal(520, scope.SiteElevation);
            Assert.InRange((scope.UTCDate - date).TotalSeconds, 0, 5);
            Assert.Equal(13.5, scope.SiderealTime);
            Assert.True(scope.DoesRefraction);
            Assert.Equal(90, scope.RotatorAngle);
            Assert.Equal(1, scope.SideOfPier);
            Assert.Equal(3, scope.SlewSettleTime);
        }

        [Fact]
        public void SendsRawCommands()
        {
            Telescope scope = Connect();
            Assert.Equal(":GR#", scope.CommandString(":GR#"));
            Assert.True(scope.CommandBool(":Q#"));
            Assert.False(scope.CommandBool(""));
            scope.CommandBlind(":Q#");
        }

        [Fact]
        public void ThrowsAndLogsControllerErrors()
        {
            Telescope scope = Connect();
            string log = Utils.HomeDir + "SiTechdllExceptions.txt";
            // Notes the log's length first so that only text added by this failure is searched; a
            // missing log counts as 0.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;

            // Dec 100 is refused by the controller, and the driver is expected to throw with its
            // message and to append that message to the log.
            Exception e = Assert.ThrowsAny<Exception>(() => scope.SlewToCoordinates(5, 100));
            Assert.Equal(ControllerError, e.HResult);
            Assert.Equal("Declination 100 is outside -90 to +90 degrees.", e.Message);
            Assert.Contains(e.Message, File.ReadAllText(log).Substring((int)logged));

            // SetPark at the current place means Park needs no travel; the valid slew is then
            // refused only because the mount is parked.
            scope.SetPark();
            scope.Park();
            e = Assert.ThrowsAny<Exception>(() => scope.SlewToCoordinates(5, 40));
            // Unparks before the asserts, so a failing assert cannot leave the mount parked for
            // the tests after it.
            scope.Unpark();
            Assert.Equal(ControllerError, e.HResult);
            Assert.Equal("The mount is parked; unpark it first.", e.Message);
        }

        [Fact]
        public void SecondInstanceLeavesTheFirstConnected()
        {
            Telescope first = Connect();
            // A second Telescope must not take over the first one's link; the first still reads
            // the mount's name.
            new Telescope();
            Assert.Equal(MountName, first.Name);
        }

        [Fact]
        public void FocuserMovesAndHalts()
        {
            Focuser focuser = new Focuser();
            // Without Link the move is expected to be ignored, so Position stays put after 400 ms.
            int start = focuser.Position;
            focuser.Move(start + 5000);
            Thread.Sleep(400);
            Assert.Equal(start, focuser.Position);

            focuser.Link = true;
            focuser.Move(start + 5000);
            Assert.True(focuser.IsMoving);
            WaitFor(() => !focuser.IsMoving);
            Assert.Equal(start + 5000, focuser.Position);

            // Halting 400 ms into a 50000-step move must stop strictly between the old target and
            // the new one.
            focuser.Move(start + 55000);
            Thread.Sleep(400);
            focuser.Halt();
            WaitFor(() => !focuser.IsMoving);
            Assert.InRange(focuser.Position, start + 5001, start + 54999);

            int halted = focuser.Position;
            // With FPosition.txt held open and unshared, no other reader can open it; Position is
            // still expected to give the halted value.
            using (File.Open(Utils.HomeDir + "FPosition.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(halted, focuser.Position);
        }

        // With no server the driver's proxy is gone for the rest of the process: these come last.

        [Fact]
        public void ConnectFailsWithoutServer()
        {
            standIn.Remove();
            try
            {
                Telescope scope = new Telescope();
                Exception e = Assert.ThrowsAny<Exception>(() => scope.Connected = true);
                // This failure is expected with its own HResult, not ControllerError, and a
                // message that begins with the connect error.
                Assert.Equal(unchecked((int)0x80040420), e.HResult);
                Assert.StartsWith("Cannot connect to CymeRaExe.exe!", e.Message);
            }
            finally
            {
                standIn.Install();
            }
        }

        [Fact]
        public void KeepsUTCDateWithoutServer()
        {
            standIn.Remove();
            try
            {
                // With no server, UTCDate is still expected to be a UTC time within a minute of
                // the clock.
                DateTime date = new Telescope().UTCDate;
                Assert.Equal(DateTimeKind.Utc, date.Kind);
                Assert.InRange((DateTime.UtcNow - date).TotalMinutes, 0, 1);
            }
            finally
            {
                standIn.Install();
            }
        }
    }
}
