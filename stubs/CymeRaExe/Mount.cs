// Stand-in for the telescope control program CymeRaExe.exe: a simulated mount behind
// ISTelescope, moved by the program's timer tick. It commands no hardware.
using System;
using System.Collections.Generic;
using System.Threading;
using STelescopeDef;

namespace CymeRaExe
{
    public class Mount : MarshalByRefObject, ISTelescope
    {
        const double SlewRate = 5; // degrees a second
        const double CountsPerDegree = 10000;
        static readonly DateTime J2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        readonly object sync = new object();
        double ra = 6, dec = 45, az = 180, alt = 45;
        int slewFrame; // 0 none, 1 RA/Dec, 2 Az/Alt
        double goal1, goal2;
        readonly double[] axisRate = new double[2];
        int guideDirection;
        double guideMs;
        double parkAz = 180, parkAlt = 0;
        const double HomeAz = 0, HomeAlt = 0;
        bool atPark, atHome;
        double? siderealTime;
        TimeSpan utcOffset;
        readonly List<double[]> mappingStars = new List<double[]>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public static double Toward(double x, double goal, double step)
        {
            return Math.Abs(goal - x) <= step ? goal : x + Math.Sign(goal - x) * step;
        }

        public void Tick(double dt)
        {
            lock (sync)
            {
                double step = SlewRate * dt;
                if (slewFrame == 1)
                {
                    ra = Toward(ra, goal1, step / 15);
                    dec = Toward(dec, goal2, step);
                    if (ra == goal1 && dec == goal2)
                        slewFrame = 0;
                }
                else if (slewFrame == 2)
                {
                    az = Toward(az, goal1, step);
                    alt = Toward(alt, goal2, step);
                    if (az == goal1 && alt == goal2)
                        slewFrame = 0;
                }
                ra += axisRate[0] * dt / 15;
                dec += axisRate[1] * dt;
                if (guideMs > 0)
                {
                    double seconds = Math.Min(guideMs / 1000, dt);
                    guideMs -= seconds * 1000;
                    if (guideDirection < 2)
                        dec += (guideDirection == 0 ? 1 : -1) * GuideRateDeclination * seconds;
                    else
                        ra += (guideDirection == 2 ? 1 : -1) * GuideRateRightAscension * seconds / 15;
                }
            }
        }

        // Sets eMessage and clears Busy when the input is refused; frame 1 is RA/Dec, 2 is Az/Alt.
        bool Refused(int frame, double a, double b)
        {
            string why = null;
            if (atPark)
                why = "The mount is parked; unpark it first.";
            else if (frame == 1 && (a < 0 || a > 24))
                why = "Right ascension " + a + " is outside 0 to 24 hours.";
            else if (frame == 1 && (b < -90 || b > 90))
                why = "Declination " + b + " is outside -90 to +90 degrees.";
            else if (frame == 2 && (a < 0 || a > 360))
                why = "Azimuth " + a + " is outside 0 to 360 degrees.";
            else if (frame == 2 && (b < 0 || b > 90))
                why = "Altitude " + b + " is outside 0 to 90 degrees.";
            if (why == null)
                return false;
            eMessage = why;
            Busy = false;
            return true;
        }

        int StartSlew(int frame, double a, double b)
        {
            lock (sync)
            {
                if (Refused(frame, a, b))
                    return 1;
                slewFrame = frame;
                goal1 = a;
                goal2 = b;
                atHome = false;
                return 0;
            }
        }

        int Slew(int frame, double a, double b)
        {
            int status = StartSlew(frame, a, b);
            while (Slewing)
                Thread.Sleep(20);
            Busy = false;
            return status;
        }

        int Sync(int frame, double a, double b)
        {
            lock (sync)
            {
                if (Refused(frame, a, b))
                    return 1;
                if (frame == 1)
                {
                    ra = a;
                    dec = b;
                }
                else
                {
                    az = a;
                    alt = b;
                }
                Busy = false;
                return 0;
            }
        }

        static double Hours(double h)
        {
            return (h % 24 + 24) % 24;
        }

        static double Encoder(double degrees, bool raw)
        {
            return raw ? Math.Round(degrees * CountsPerDegree) : degrees;
        }

        public int OffsetSync(double RightAscension, double Declination) { return Sync(1, RightAscension, Declination); }

        public int LoadStarSync(double RightAscension, double Declination)
        {
            lock (sync)
            {
                if (Refused(1, RightAscension, Declination))
                    return 1;
                mappingStars.Add(new[] { RightAscension, Declination });
                Busy = false;
                return 0;
            }
        }

        public double RotatorAngle { get; set; }
        public string eMessage { get; set; } = "";

        public int Unpark()
        {
            atPark = false;
            return 0;
        }

        public int SyncToTarget() { return Sync(1, TargetRightAscension, TargetDeclination); }
        public int SyncToCoordinates(double RightAscension, double Declination) { return Sync(1, RightAscension, Declination); }

        public int DestinationSideOfPier(double RA, double DE)
        {
            return Hours(SiderealTime - RA) < 12 ? 0 : 1;
        }

        public int SlewToTarget() { return Slew(1, TargetRightAscension, TargetDeclination); }
        public int SlewToTargetAsync() { return StartSlew(1, TargetRightAscension, TargetDeclination); }
        public int SlewToCoordinatesAsync(double RightAscension, double Declination) { return StartSlew(1, RightAscension, Declination); }
        public int SlewToCoordinates(double RightAscension, double Declination) { return Slew(1, RightAscension, Declination); }

        public int SetupDialog()
        {
            Console.WriteLine("CymeRaExe: setup was asked for; the stand-in has no setup window.");
            Busy = false;
            return 0;
        }

        public int SetPark()
        {
            lock (sync)
            {
                parkAz = az;
                parkAlt = alt;
            }
            return 0;
        }

        public void PulseGuide(int Direction, int Duration)
        {
            lock (sync)
            {
                guideDirection = Direction;
                guideMs = Duration;
                atHome = false;
            }
        }

        public int Park()
        {
            if (atPark)
                return 0;
            Slew(2, parkAz, parkAlt);
            atPark = true;
            Tracking = false;
            return 0;
        }

        public int FindHome()
        {
            int status = Slew(2, HomeAz, HomeAlt);
            atHome = status == 0;
            return status;
        }

        public string CommandString(string Command)
        {
            Console.WriteLine("CymeRaExe: CommandString " + Command);
            return Command;
        }

        public bool CommandBool(string Command)
        {
            Console.WriteLine("CymeRaExe: CommandBool " + Command);
            return !string.IsNullOrEmpty(Command);
        }

        public void CommandBlind(string Command)
        {
            Console.WriteLine("CymeRaExe: CommandBlind " + Command);
        }

        public int AbortSlew()
        {
            lock (sync)
                slewFrame = 0;
            return 0;
        }

        public void SlewToAltAz(double Az, double Al) { Slew(2, Az, Al); }
        public void SlewToAltAzAsync(double Az, double Al) { StartSlew(2, Az, Al); }
        public void SyncToAltAz(double Az, double Al) { Sync(2, Az, Al); }

        public bool CanMoveAxis(int Axis) { return Axis == 0 || Axis == 1; }

        public void MoveAxis(int Axis, double dps)
        {
            if (!CanMoveAxis(Axis))
                return;
            lock (sync)
            {
                axisRate[Axis] = dps;
                if (dps != 0)
                    atHome = false;
            }
        }

        public bool Busy { get; set; }
        public bool CanSlewAltAz { get { return true; } }
        public bool CanSlewAltAzAsync { get { return true; } }
        public bool CanSyncAltAz { get { return true; } }
        public int TrackingRate { get; set; }
        public bool CanSetGuideRates { get { return true; } }
        public bool CanSetGuideMode { get { return true; } }
        public bool CanSetPierSide { get { return true; } }
        public int EquatorialSystem { get { return 1; } }
        public int InterfaceVersion { get { return 2; } }

        public DateTime UTCDate
        {
            get { return DateTime.UtcNow + utcOffset; }
            set { utcOffset = value - DateTime.UtcNow; }
        }

        public bool Tracking { get; set; } = true;
        public bool DoesRefraction { get; set; }
        public int SideOfPier { get; set; }
        public bool GuideMode { get; set; }
        public bool CanPulseGuide { get { return true; } }
        public bool CanSetDeclinationRate { get { return true; } }
        public bool CanSetRightAscensionRate { get { return true; } }
        public bool IsPulseGuiding { get { return guideMs > 0; } }
        public bool AtPark { get { return atPark; } }
        public bool AtHome { get { return atHome; } }
        public double GuideRateRightAscension { get; set; } = 0.0042;
        public double GuideRateDeclination { get; set; } = 0.0042;
        public double TargetRightAscension { get; set; }
        public double TargetDeclination { get; set; }
        public short SlewSettleTime { get; set; }
        public bool Slewing { get { return slewFrame != 0; } }
        public double SiteLongitude { get; set; }
        public double SiteLatitude { get; set; }
        public double SiteElevation { get; set; }

        public double SiderealTime
        {
            get { return siderealTime ?? Hours(18.697374558 + 24.06570982441908 * (UTCDate - J2000).TotalDays + SiteLongitude / 15); }
            set { siderealTime = value; }
        }

        public double RightAscensionRate { get; set; }
        public double RightAscension { get { return ra; } }
        public double PriMotorEncoder(bool Raw) { return Encoder(ra * 15, Raw); }
        public double SecMotorEncoder(bool Raw) { return Encoder(dec, Raw); }
        public double PriScopeEncoder(bool Raw) { return Encoder(ra * 15, Raw); }
        public double SecScopeEncoder(bool Raw) { return Encoder(dec, Raw); }
        public string Name { get { return "CymeRa simulated mount"; } }
        public double FocalLength { get { return 1.0; } }
        public string Description { get { return "Simulated German equatorial mount of the CymeRaExe stand-in"; } }
        public string DriverInfo { get { return "CymeRaExe stand-in: no hardware is commanded"; } }
        public string DriverVersion { get { return "1.0"; } }
        public double DeclinationRate { get; set; }
        public double Declination { get { return dec; } }
        public bool Connected { get; set; }
        public bool CanUnpark { get { return true; } }
        public bool SetPierSide { get { return true; } }
        public bool CanSync { get { return true; } }
        public bool CanSlewAsync { get { return true; } }
        public bool CanSlew { get { return true; } }
        public bool CanSetTracking { get { return true; } }
        public bool CanSetPark { get { return true; } }
        public bool CanPark { get { return true; } }
        public bool CanFindHome { get { return true; } }
        public double Azimuth { get { return az; } }
        public double ApertureDiameter { get { return 0.2; } }
        public double ApertureArea { get { return Math.PI * 0.01; } }
        public double Altitude { get { return alt; } }
        public int AlignmentMode { get { return 2; } }
        public double[] AxisRates(int axis) { return new[] { SlewRate, 0.0 }; }
        public double[] TrackingRates() { return new double[] { 0, 1, 2, 3 }; }
    }
}
