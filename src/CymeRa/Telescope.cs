using System.Diagnostics;
using STelescopeDef;
using System.Security.Permissions; //New for V4
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using System.IO;
using System.Windows.Forms;
using System.Collections;
using System;
using System.Threading;
using System.ComponentModel;

namespace CymeRa
{
	/// <summary>
	/// The fixed Guid gives this class a stable COM class identifier, so its registration does not
	/// change from build to build.
	/// </summary>
	[System.Runtime.InteropServices.Guid("562C981A-868A-4422-AFDD-CA39146C81D0")]
	public class Telescope : ITelescope
	{

		public Telescope()
		{
			// Instance is static, so this counts Telescope objects created in the process and the
			// value written below is that running total.
			Instance++;
            try
            {
                //Create a writeable file to see which version of the DLL is loaded
                StreamWriter sw = File.CreateText(Utils.HomeDir + "CymeRaDLLVersion.txt");
                // File.CreateText replaces any earlier file, so it shows the most recent
                // construction; a write failure is swallowed so construction still reaches the
                // connection test.
                sw.WriteLine("CymeRaDll version=0.51.  Instance=" + Instance.ToString());
                sw.Close();
            }
            catch
            {
            }
            // Every new instance runs the full probe, including a process lookup, even when
            // another instance already holds a working proxy.
            TestConnection();
		}

        /// <summary>
        /// Set before the registration call, so a registration that throws is not attempted again
        /// by later instances.
        /// </summary>
        private static bool AlreadyTried = false;
        /// <summary>
        /// Reason text for this instance, reset by each probe and shown in the exception Connected
        /// throws when no proxy can be obtained.
        /// </summary>
        private string TestConnMess = "";
        private void TestConnection() //This will set a variable up so we know if we can connect or not!
        {
            TestConnMess = "";

            Process[] cmdServer = null;
            try
            {
                // A lookup failure is treated like finding no process, which leads to an attempt
                // to start one.
                cmdServer = Process.GetProcessesByName("CymeRaExe");
            }
            catch
            {
                cmdServer = null;
            }
            if ((cmdServer==null) || (cmdServer.Length == 0))
            {
                //We will try to start CymeRaExe.exe, use default telescope
                try
                {
                    // A missing or failing executable in Utils.HomeDir throws here and lands in
                    // the catch, which also clears OldRemoteScope.
                    Process.Start(Utils.HomeDir + "CymeRaExe.exe");
                    cmdServer = Process.GetProcessesByName("CymeRaExe");
                    // If the process is not yet listed right after Start, both waits are skipped
                    // and the probe below may run before the server is listening.
                    if (cmdServer.Length > 0)
                    {
                        // WaitForInputIdle waits up to 9 s for the new process's message loop and
                        // throws if it has none, landing in the catch; the extra 2 s sleep delays
                        // the first remote call further.
                        cmdServer[0].WaitForInputIdle(9000);
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                catch
                {
                    OldRemoteScope = null;
                    remoteScope = null;
                    TestConnMess = "Couldn't Start CymeRaExe!";
                }
                // Cleared even after a successful start, so the proxy is taken again from the
                // registration branch or OldRemoteScope and checked by the probe below.
                remoteScope = null;  //So we will attempt to connect!
            }

            // A channel can be registered only once per AppDomain; registering it again throws.
            // AlreadyTried is static like remoteScope, so a later instance skips the registration
            // and reuses OldRemoteScope.
            if (!AlreadyTried)
            {
                try
                {
                    AlreadyTried = true; //Always register the channel!
                    ChannelServices.RegisterChannel(new TcpClientChannel());
                    // Activator.GetObject only builds a transparent proxy without contacting the
                    // server, so reaching the next line proves nothing about the connection.
                    remoteScope = (STelescopeDef.ISTelescope)System.Activator.GetObject(typeof(STelescopeDef.ISTelescope), "tcp://localhost:8000/STelescope"); //Port 8000
                    // Kept so later instances, later probes and SetupDialog can restore
                    // remoteScope after it has been cleared.
                    OldRemoteScope = remoteScope;
                }
                catch
                {
                    // Appended to whatever message a failed start left, with no separator between
                    // them.
                    TestConnMess = TestConnMess + "CymeRa is Running, but we couldn't connect!  Maybe a permission problem!";
                    remoteScope = null;
                }
            }
            else
            {
                if (OldRemoteScope != null)
                    remoteScope = OldRemoteScope;
            }

            try
            {
                // Reading a remote property makes the first real round trip, so this is the actual
                // connection test. A null remoteScope also throws here and takes the same catch,
                // so that case gets the same appended text.
                string sTemp = remoteScope.eMessage;
            }
            catch
            {
                // remoteScope is static, so a failed probe leaves every instance without a proxy
                // until a later probe succeeds.
                remoteScope = null;
                TestConnMess = TestConnMess + " RemoteScope is invalid";
            }
        }

        #region Telescope Interface implementations

        /// <summary>
        /// Moves the telescope in Right Ascension.
        /// <param name ="Axis">The axis for which rates are required.  0=Right Ascension   1=Declination</param>
        /// <param name ="dPS">The rate of motion (deg/sec) around the RA or Dec axis, Positive values for a Normal slew rate...</param>
        /// </summary>
        public void MoveAxis(int Axis, double dps)
		{
            try
            {
                // With no proxy the call does nothing; a remote failure is rethrown as MyException
                // carrying the server's eMessage.
                if (remoteScope != null)
                {
                    remoteScope.MoveAxis(Axis, dps);
                }
            }
            catch
            { //There was an error, connection lost?
                // MyException throws from its constructor, so this statement is the throw and
                // nothing after the catch runs.
                new MyException(remoteScope.eMessage, 0x80040419);
            }

		}

		/// <summary>
		/// Returns a one-based list: the placeholder MyArrayList inserts sits at index 0, the
		/// single Rates entry at index 1, and Count reports 1.
		/// </summary>
		public MyArrayList AxisRates(int Axis)
		{
			Rates oRate = new Rates(); //Create a new rate object
			MyArrayList oRateList = new MyArrayList();     //Create a new MyArrayList
			double[] Limits = new double [2];

            if (remoteScope != null)
            {
                // With no proxy the limits stay 0 and 0, so a client sees one rate range from 0 to
                // 0.
                Limits = remoteScope.AxisRates(Axis);
            }
            else
            {
                Limits[0] = 0;
                Limits[1] = 0;
            }
            // Index 0 of the server's array is the maximum and index 1 the minimum, the reverse of
            // the order a reader might expect.
            oRate.Maximum = Limits[0];
            oRate.Minimum = Limits[1];
            oRateList.Add(oRate); //Add our Rates to the array list!

            return oRateList;
		}

		public MyArrayList TrackingRates
		{
			get 
			{
				//We will get the double array back and convert it to a MyArrayList here for
				//server inter-op!

				MyArrayList TRates = new MyArrayList();
				double[] TRateslimit;

                if (remoteScope != null)
                {
                    TRateslimit = remoteScope.TrackingRates();
                }
                else
                {
                    // With no proxy the list holds the drive codes 0 to 3 from Utils, stored as
                    // 0.0 to 3.0 because the array is double[].
                    TRateslimit = new double[4];
                    TRateslimit[0] = Utils.driveSidereal;
                    TRateslimit[1] = Utils.driveLunar;
                    TRateslimit[2] = Utils.driveSolar;
                    TRateslimit[3] = Utils.driveKing;
                }
				// Exactly four entries are copied after the placeholder, at indices 1 to 4, so
				// Count reports 4; a server array with fewer than four elements throws
				// IndexOutOfRangeException here.
				TRates.Add (TRateslimit[0]);
				TRates.Add (TRateslimit[1]);
				TRates.Add (TRateslimit[2]);
				TRates.Add (TRateslimit[3]);
				return TRates;
			}
		}

		public bool CanMoveAxis(int Axis)
		{

            // Like most members below, with no proxy this returns a neutral value (false here)
            // instead of throwing.
            if (remoteScope != null)
			    return remoteScope.CanMoveAxis(Axis);
            else
                return false;
		}

		/// <summary>
		/// Getters fall back to 0 with no proxy and setters then drop the value without error; the
		/// same pattern repeats for the forwarded properties that follow.
		/// </summary>
		public double GuideRateRightAscension
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.GuideRateRightAscension;
                else
                    return 0;
			}
			set 
			{ 
                if (remoteScope != null)            
				    remoteScope.GuideRateRightAscension = value;
			}
		}

		public double GuideRateDeclination
		{
			get 
			{ 
				if (remoteScope != null)
                    return remoteScope.GuideRateDeclination;
                else
                    return 0;
			}
			set 
			{ 
				if (remoteScope != null)
				    remoteScope.GuideRateDeclination = value;
			}
		}

		public void PulseGuide(int direction,int duration)
		{
			// Forwarded without waiting or error handling; with no proxy the pulse is dropped.
			if (remoteScope != null)        
			    remoteScope.PulseGuide(direction,duration);
		}

		public int SyncToTarget()
		{
            int iReturn = 0;
            try
            {
                // With no proxy the method returns 0 at once and skips the wait below.
                if (remoteScope != null)
				{
                    // Clearing eMessage first means any text found after the wait comes from this
                    // call; Busy is set true before the call so the wait cannot see a false left
                    // over from an earlier operation.
                    remoteScope.eMessage = "";
                    remoteScope.Busy = true;
                    
                iReturn = remoteScope.SyncToTarget();
				}
				else
				{return 0;}
            }
            catch //There was an error, connection lost?
            {
                // The catch is reached only after remoteScope was found non-null, and constructing
                // MyException throws, so the wait below runs only after a successful remote call.
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            // Spins on a remote read of Busy until it is false, so the method returns only after
            // the server finishes; each pass is a remoting round trip and the calling thread is
            // held the whole time.
            while (remoteScope.Busy) { } //Let others run!
            // Any message longer than one character counts as an error and is thrown as
            // MyException, so iReturn is not returned in that case.
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
		}

        public int DestinationSideOfPier(double RA,double DE)
        {
            // Forwarded without the Busy protocol, returning the server's answer directly; 0 is
            // also what comes back with no proxy.
            try
            {
                if (remoteScope != null)
                    return remoteScope.DestinationSideOfPier(RA, DE);
                else
                    return 0;
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
        }

		public int SyncToCoordinates(double RightAscension, double Declination)
		{
			int iReturn = 0;
            try
            {
                if (remoteScope != null)
                {

                    // Same Busy and eMessage protocol as SyncToTarget: clear, mark busy, call,
                    // spin, then throw any message.
                    remoteScope.eMessage = "";
                    remoteScope.Busy = true;

                    iReturn = remoteScope.SyncToCoordinates(RightAscension, Declination);
                }
                else
                {return 0;}
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
		}

        public int OffsetSync(double RightAscension, double Declination)
        {
            int iReturn = 0;
            try
            {
                if (remoteScope != null)
                {

                    // Same blocking protocol as the other sync calls; the server's return code is
                    // passed back only when eMessage stays empty.
                    remoteScope.eMessage = "";
                    remoteScope.Busy = true;

                    iReturn = remoteScope.OffsetSync(RightAscension, Declination);
                }
                else
                { return 0; }
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
        }

        public int LoadStarSync(double RightAscension, double Declination)
        {
            int iReturn = 0;
            try
            {
                if (remoteScope != null)
                {

                    // Same blocking protocol again; with no proxy 0 comes back without waiting.
                    remoteScope.eMessage = "";
                    remoteScope.Busy = true;

                    iReturn = remoteScope.LoadStarSync(RightAscension, Declination);
                }
                else
                { return 0; }
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
        }

		public double RotatorAngle
		{
			get 
			{ 
				// Forwarded like the other properties: 0 with no proxy, and the setter does
				// nothing then.
				if (remoteScope != null)
                    return remoteScope.RotatorAngle;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.RotatorAngle = value;
			}
		}

		public void SyncToAltAz(double Az,double Al )
		{
            try
            {
                if (remoteScope != null)
                {
                    // Azimuth first, then altitude, as ISTelescope.SyncToAltAz takes them.
                    remoteScope.Busy = true;
                    remoteScope.eMessage = "";
                    remoteScope.SyncToAltAz(Az, Al);
                }
                else
                { return; }
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }

            // Waits and checks eMessage like the sync calls; a void method, so success simply
            // means returning without a throw.
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
		}

		public void SlewToAltAz(double Az,double Al)
		{
            try
            {
                if (remoteScope != null)
                {
                    // Blocks until the server clears Busy, unlike SlewToAltAzAsync below, which
                    // returns as soon as the remote call does.
                    remoteScope.Busy = true;
                    remoteScope.eMessage = "";
                    remoteScope.SlewToAltAz(Az, Al);

                }
                else
                { return; }
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }

            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
		}

		public void SlewToAltAzAsync(double Az,double Al)
		{
            try
            {
                // No Busy or eMessage handling: only an exception thrown by the remote call itself
                // is reported.
                if (remoteScope != null)
                    remoteScope.SlewToAltAzAsync(Az, Al);
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
		}

		public int SlewToTargetAsync()
		{
            try
            {
                // Returns the server's code straight away; 0 is also returned with no proxy.
                if (remoteScope != null)
                    return remoteScope.SlewToTargetAsync();
                else
                    return 0;
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
		}

		public int SlewToTarget()
		{
			int iReturn = 0;
            try
            {
                if (remoteScope != null)
                {
                    // Same blocking protocol as SlewToAltAz, but the server's return code is
                    // passed back when eMessage stays empty.
                    remoteScope.Busy = true;
                    remoteScope.eMessage = "";
                    iReturn = remoteScope.SlewToTarget();
                }
                else
                {return 0;}
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;

		}

		public int SlewToCoordinatesAsync(double RightAscension, double Declination)
		{
			//Just like SlewToTarget!
			//return the error codes from the call!
            try
            {
                // Returns without waiting, so the caller has to poll Slewing to learn when the
                // slew ends.
                if (remoteScope != null)
                    return remoteScope.SlewToCoordinatesAsync(RightAscension, Declination);
                else
                    return 0;
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
			
		}

		public int SlewToCoordinates(double RightAscension, double Declination)
		{
			int iReturn = 0;
            try
            {
                if (remoteScope != null)
                {
                    remoteScope.Busy = true;
                    remoteScope.eMessage = "";
                    // LogFunctionCall returns at once because its blog switch is false, so these
                    // start and end markers are not written.
                    LogFunctionCall("SlewToCoordinatesStart", Instance);
                    iReturn = remoteScope.SlewToCoordinates(RightAscension, Declination);
                }
                else
                { return 0; }
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            LogFunctionCall("SlewToCoordinatesEnd", Instance);
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
		}

		public short SlewSettleTime
		{
			get 
			{ 
				// Passed through as a short in both directions; 0 with no proxy.
				if (remoteScope != null)
                    return remoteScope.SlewSettleTime;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.SlewSettleTime = value;
			}
		}

		public int AbortSlew()
		{
            // Not wrapped in try, so a remoting failure reaches the caller as the original
            // exception rather than as MyException.
            if (remoteScope != null)
                return remoteScope.AbortSlew();
            else
                return 0;
			
		}

		public bool Slewing
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.Slewing;
                else
                    return false;
			}
		}

		public int TrackingRate
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.TrackingRate;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.TrackingRate = value;
			}
		}

		public int EquatorialSystem
		{
			get 
			{ 
                if (remoteScope != null)
				    return remoteScope.EquatorialSystem;
                else
                    return 0;
			}
		}

		public int InterfaceVersion
		{
			get 
			{ 
                // With no proxy the interface version is reported as 2 rather than 0.
                if (remoteScope != null)
                    return remoteScope.InterfaceVersion;
                else
                    return 2;
			}		}

		public bool CanSlewAltAz
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSlewAltAz;
                else
                    return false;
			}
		}

		public bool CanSlewAltAzAsync
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.CanSlewAltAzAsync;
                else
                    return false;
			}
		}

		public bool CanSyncAltAz
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSyncAltAz;
                else
                    return false;
			}
		}

		public bool CanSetGuideRates
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSetGuideRates;
                else
                    return false;
			}
		}

		public bool CanSetGuideMode
		{
			get
			{ 
				if (remoteScope != null)
					return remoteScope.CanSetGuideMode;
				else
					return false;
			
			}
		}

		public bool CanSetPierSide
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSetPierSide;
                else
                    return false;
			}
		}

		public int SetupDialog()
		{
            int iReturn = 0;
            try
            {
                // Unlike the other members, this restores the proxy from OldRemoteScope after a
                // probe cleared it; since remoteScope is static, the restored proxy serves every
                // instance afterwards.
                if (remoteScope == null)
                    if (OldRemoteScope != null)
                        remoteScope = OldRemoteScope;
                if (remoteScope != null)
                {
                    remoteScope.eMessage = "";
                    remoteScope.Busy = true;
                    // The Busy wait below then lasts for as long as the server keeps Busy true
                    // after this call.
                    iReturn = remoteScope.SetupDialog();
                }
                else
                {return 0;}

            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            while (remoteScope.Busy) { } //Let others run!
            if (remoteScope.eMessage.Length > 1)
                new MyException(remoteScope.eMessage, 0x80040419);
            return iReturn;
		}

		public int SetPark()
		{
            try
            {
                // Forwarded without waiting: the server's code comes back as soon as the remote
                // call returns, and a remote failure becomes MyException.
                if (remoteScope != null)
                    return remoteScope.SetPark();
                else
                    return 0;

            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
			
		}

		public int Park()
		{
            try
            {
                // Park and Unpark follow the same pattern and do not wait for the mount to finish.
                if (remoteScope != null)
                    return remoteScope.Park();
                else
                    return 0;

            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
			
		}

		public int Unpark()
		{
            try
            {
                if (remoteScope != null)
                    return remoteScope.Unpark();
                else
                    return 0;
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;
			
		}

		public bool AtPark
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.AtPark;
                else
                    return false;
			}
		}	

		public bool AtHome
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.AtHome;
                else
                    return false;
			}
		}

		public int FindHome()
		{
            try
            {
                // Forwarded without waiting, so AtHome has to be polled for the result.
                if (remoteScope != null)
                    return remoteScope.FindHome();
                else
                    return 0;
            }
            catch //There was an error, connection lost?
            {
                new MyException(remoteScope.eMessage, 0x80040419);
            }
            return 0;


		}

		/// <summary>
		/// Per instance and captured when the object is created; it does not advance with the
		/// clock, so with no proxy UTCDate returns that fixed moment or the last value set.
		/// </summary>
		private System.DateTime myUTCDate = System.DateTime.UtcNow;
		/// <summary>
		/// With no server, the date is kept locally; it starts as UTC from DateTime.UtcNow.
		/// </summary>
		public System.DateTime UTCDate
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.UTCDate;
                else
                    return myUTCDate;
			}
			set
			{
				// With no proxy the value is kept locally instead of being dropped, unlike the
				// other setters.
				if (remoteScope != null)
				    remoteScope.UTCDate = value;
               else
                   myUTCDate=value;
			}
		}

		public int SideOfPier
		{
			get
            {
                if (remoteScope != null)
                {
                    // The server's pier side code is returned unchanged; with no proxy the answer
                    // is 0.
                    return remoteScope.SideOfPier;
                }
                else
                    return 0;

            }
			set
			{
				if (remoteScope != null)
				    remoteScope.SideOfPier = value;
			}
		}

		public bool DoesRefraction
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.DoesRefraction;
                else
                    return false;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.DoesRefraction = value;
			}
		}

		public bool Tracking
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.Tracking;
                else
                    return false;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.Tracking = value;
			}
		}		

		public double TargetRightAscension
		{
			get 
			{ 
                if (remoteScope != null)
				    return remoteScope.TargetRightAscension;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.TargetRightAscension = value;
			}
		}

		public double TargetDeclination
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.TargetDeclination;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.TargetDeclination = value;
			}
		}

		public double SiteLongitude
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.SiteLongitude;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.SiteLongitude = value;
			}
		}

		public double SiteLatitude
		{
			get
			{
                if (remoteScope != null)
                    return remoteScope.SiteLatitude;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.SiteLatitude = value;
			}
		}

		public double SiteElevation
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.SiteElevation;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.SiteElevation = value;
			}
		}

        /// <summary>
        /// Settable as well as readable here, with the value forwarded to the server unchanged.
        /// </summary>
        public double SiderealTime
        {
            get
            {
                if (remoteScope != null)
                    return remoteScope.SiderealTime;
                else
                    return 0;
            }
            set
            {
                if (remoteScope != null)
                    remoteScope.SiderealTime = value;
            }
        }

		public double RightAscensionRate
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.RightAscensionRate;
                else
                    return 0;
			}
			set 
			{
				if (remoteScope != null)
				    remoteScope.RightAscensionRate  = value;
			}
		}

		public double DeclinationRate
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.DeclinationRate;
                else
                    return 0;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.DeclinationRate = value;
			}
		}

		public double RightAscension
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.RightAscension;
                else
                    return 0;
			}
		}

		/// <summary>
		/// Raw is passed through unchanged; with no proxy each of the four encoder readers returns
		/// 0.
		/// </summary>
		public double PriMotorEncoder(bool Raw)
		{
			if (remoteScope != null)
				return remoteScope.PriMotorEncoder(Raw);
            else
                return 0;
		}

		public double SecMotorEncoder(bool Raw)
		{
			if (remoteScope != null)
				return remoteScope.SecMotorEncoder(Raw);
            else
                return 0;
		}

		public double PriScopeEncoder(bool Raw)
		{
			if (remoteScope != null)
				return remoteScope.PriScopeEncoder(Raw);
            else
                return 0;
		}

		public double SecScopeEncoder(bool Raw)
		{
			if (remoteScope != null)
				return remoteScope.SecScopeEncoder(Raw);
            else
                return 0;
		}

		public bool GuideMode
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.GuideMode;
                else
                    return false;
			}
			set
			{
				if (remoteScope != null)
				    remoteScope.GuideMode = value;
			}
		}

		public string Name
		{
			get 
			{
                // Text members fall back to empty strings with no proxy, except DriverVersion
                // below.
                if (remoteScope != null)
                    return remoteScope.Name;
                else
                    return "";
			}
		}

		public double FocalLength
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.FocalLength;
                else
                    return 0;
			}
		}

		public string Description
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.Description;
                else
                    return "";
			}
		}

		public string DriverInfo
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.DriverInfo;
                else
                    return "";			
            }
		}

		public string DriverVersion
		{
			get 
			{ 
                // With no proxy the version comes from Utils.Version.
                if (remoteScope != null)
                    return remoteScope.DriverVersion;
                else
                    return Utils.Version;		
            }
		}

		public double Declination
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.Declination;
                else
                    return 0;		
            }
		}

        /// <summary>
        /// Static, so connecting through one instance marks every instance connected, and the
        /// getter reports this flag without contacting the server.
        /// </summary>
        public static bool bConnected = false;
        public bool Connected
        {
            get
            {
                return bConnected;
            }
            set
            {
                //NOTE: This is where you add your code to establish or disconnect from
                //control of the hardware
                if (value == true) //Do we them want to connect
                {
                    // Probes again only when no proxy is held; a held proxy is trusted without a
                    // new round trip.
                    if (remoteScope == null)
                        TestConnection();
                    if (remoteScope == null)
                    {
                        bConnected = false;
                        // MyException throws, so the assignment below is reached only when a proxy
                        // exists; the message carries TestConnMess from the latest probe.
                        new MyException("Cannot connect to CymeRaExe.exe! Reason: " + TestConnMess, 0x80040420);
                    }
                   bConnected = true;
                }
                else
                {//Disconnect here
                    // Disconnecting only clears the flag: the proxy, channel and server process
                    // stay as they are, and the forwarding members keep sending calls.
                    bConnected = value;
                }
            }
        }

		public bool CanUnpark
		{
			get 
			{
                // Capability flags from here down report false with no proxy, so a client that
                // checks them before connecting sees no capability.
                if (remoteScope != null)
                    return remoteScope.CanUnpark;
                else
                    return false;
			}
		}

		public bool SetPierSide
		{
			get 
			{
                // Read-only, forwarding the server's flag; it is separate from the SideOfPier
                // setter, which sends a value whenever a proxy exists.
                if (remoteScope != null)
                    return remoteScope.SetPierSide;
                else
                    return false;
			}
		}

		public bool CanSync
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSync;
                else
                    return false;
			}
		}

		public bool CanSlewAsync
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSlewAsync;
                else
                    return false;
			}
		}

		public bool CanSlew
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSlew;
                else
                    return false;
			}
		}

		public bool CanSetTracking
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSetTracking;
                else
                    return false;
			}
		}

		public bool CanSetPark
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanSetPark;
                else
                    return false;
			}
		}

		public bool CanPulseGuide
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanPulseGuide;
                else
                    return false;
			}
		}

		public bool IsPulseGuiding
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.IsPulseGuiding;
                else
                    return false;
			}
		}

		public bool CanSetRightAscensionRate
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.CanSetRightAscensionRate;
                else
                    return false;
			}
		}

		public bool CanSetDeclinationRate
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.CanSetDeclinationRate;
                else
                    return false;
			}
		}

		public bool CanPark
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.CanPark;
                else
                    return false;
			}
		}

		public bool CanFindHome
		{
			get 
			{
                if (remoteScope != null)
                    return remoteScope.CanFindHome;
                else
                    return false;
			}

		}
	
		public double Azimuth
		{
			get 
			{ 
                // Position readings from here down report 0 with no proxy, which a client cannot
                // tell apart from a real reading of 0.
                if (remoteScope != null)
                    return remoteScope.Azimuth;
                else
                    return 0;
			}
		}

		public double ApertureDiameter
		{
			get  
			{ 
                if (remoteScope != null)
                    return remoteScope.ApertureDiameter;
                else
                    return 0;
			}
		}

		public double ApertureArea
		{
			get  
			{ 
                if (remoteScope != null)
                    return remoteScope.ApertureArea;
                else
                    return 0;
			}
		}

		public double Altitude
		{
			get 
			{ 
                if (remoteScope != null)
                    return remoteScope.Altitude;
                else
                    return 0;
			}

		}

		public int AlignmentMode
		{
			get {
                if (remoteScope != null)
                    return remoteScope.AlignmentMode;
                else
                    return 0;
			}
		}

        // Start new functions for V4


        public string CommandString(string Command)
        {
            // The command text goes to the server unchanged; with no proxy nothing is sent and the
            // reply is an empty string.
            if (remoteScope != null)
                return remoteScope.CommandString(Command);
            else
                return "";			
        }

        public bool CommandBool(string Command)
        {
            if (remoteScope != null)
                return remoteScope.CommandBool(Command);
            else
                return false;			
        }


        /// <summary>
        /// With no proxy the command is dropped and no error is raised.
        /// </summary>
        public void CommandBlind(string Command)
        {
            if (remoteScope != null)
                remoteScope.CommandBlind(Command);
        }

       
        #endregion
        #region Some utilities for vb talk!
        //Off by one arrays can give me hell in VB when I don't know things return
        //so I wrote these.

        static private int Instance = 0;

        //I'm going to hold the connection in a static so that all instances of the derived
        //class can test the connection with more efficiency!  Calling GetProcessesByName is
        //slow!

        public void LogFunctionCall(string fc, int instance)
        {
            // blog is a local false, so every call returns here and the file writing below never
            // runs.
            bool blog = false;
            if (!blog) { return; }

            long useTickCount = Environment.TickCount;
            StreamWriter sw = File.AppendText(Utils.HomeDir + "FCallsA.txt");
            if (LastStc == 0)
            {
                LastStc = useTickCount;
            }

            // Gaps of more than 40 ms start a new block headed by local time and tick count,
            // grouping bursts of calls.
            if (useTickCount - LastStc > 40) //More than 40 Milliseconds!
            {
                LastStc = useTickCount;
                sw.WriteLine("");
                sw.WriteLine("TimeStamp=" + DateTime.Now + " " + useTickCount.ToString());
            }

            // Each line carries the current static Instance count, the total created so far, not
            // the number of the calling object.
            string sLog = fc + " " + DateTime.Now + " " + useTickCount.ToString() +
                    "  Instance = " + instance.ToString();
            sw.WriteLine(sLog);
            sw.Close();
        }

        /// <summary>
        /// Static, so all Telescope instances share one proxy; null means no usable connection and
        /// makes every forwarding member fall back.
        /// </summary>
        private static ISTelescope remoteScope = null;
        /// <summary>
        /// Holds the proxy made at channel registration; a failed probe leaves it set and only a
        /// failed server start clears it, so TestConnection and SetupDialog can restore remoteScope
        /// from it.
        /// </summary>
        private static ISTelescope OldRemoteScope = null;
        /// <summary>
        /// Per instance, unlike the static proxy, so each object groups its own log lines.
        /// </summary>
        private long LastStc = 0;
  
        #endregion
    }


	#region Other Utilities
	public class Utils
	{
		/// <summary>
		/// Drive codes 0 to 3, used by TrackingRates as its list when no proxy is held.
		/// </summary>
		internal const int driveSidereal = 0;
		internal const int driveLunar = 1;
		internal const int driveSolar = 2;
		internal const int driveKing = 3;
		private static string CommonFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
		/// <summary>
		/// Ends with a backslash so file names can be appended directly; every command, status, log
		/// and version file of the driver lives here.
		/// </summary>
		internal static string HomeDir = CommonFilesDir + "\\ASCOM\\Telescope\\CymeRa\\";
		/// <summary>
		/// Returned by DriverVersion only when no proxy is held.
		/// </summary>
		internal static string Version = "0.38";
	}

	/// <summary>
	/// ArrayList that reserves index 0 with a null so items start at index 1 for clients that index
	/// from one.
	/// </summary>
	public class MyArrayList : ArrayList
	{
		public MyArrayList()
		{
			// The placeholder is the first element, so the first Add lands at index 1.
			base.Insert(0,null);
		}

		public override int Count
		{
			get 
			{
				// Hides the placeholder once real items exist: [null, a, b] has a base Count of 3
				// and reports 2. With only the placeholder it reports 1, the same as with one real
				// item.
				if (base.Count > 1)
					return base.Count-1;
				else
					return base.Count;
			}
		}	

	}

	/// <summary>
	/// Plain holder for one axis rate range; AxisRates fills Maximum and Minimum from the server's
	/// two-element array.
	/// </summary>
	public class Rates
	{
		private double MyMax,MyMin;
		public double Maximum
		{
			get 
			{ 
				return MyMax; 
			}
			set
			{
				MyMax = value;
			}
		
		}
		public double Minimum
		{
			get 
			{ 
				return MyMin; 
			}
			set
			{
				MyMin = value;
			}
		}
	}

	


	#endregion
}
