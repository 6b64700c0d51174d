using System;

namespace STelescopeDef
{
	/// <summary>
	/// This interface represents an abstracted telescope object between the user and real telescope driver.
	/// All function defined in ASCOM are also defined here verbatim, and similar behavior should be expected.
	/// The functions between the 'proprietary functions' and the ASCOM functions define the expanded functionality between the software and the telescope.
	/// </summary>
	public interface ISTelescope
	{

		#region "Proprietary Functions"

		#region "Point Mapping"

		/// <summary>
		/// Returns an int status rather than throwing, like most commands on this interface;
		/// callers must check it.
		/// </summary>
		int OffsetSync(double RightAscension, double Declination);

		int LoadStarSync(double RightAscension, double Declination);

        double RotatorAngle { get; set; }

		/// <summary>
		/// The control program's error text for the last command. The driver clears it before a
		/// command and throws it as an exception when it holds more than one character.
		/// </summary>
		string eMessage { get; set; }

		#endregion

		#region "OLD ASCOM FUNCTIONS"


		int Unpark();

		int SyncToTarget();

		int SyncToCoordinates(double RightAscension, double Declination);

		/// <summary>
		/// Takes the same coordinate pair as the slew and sync calls and returns the side of pier
		/// as an int, so no enum guards the range.
		/// </summary>
		int DestinationSideOfPier(double RA, double DE);

		/// <summary>
		/// Slew the telescope to the defined target.
		/// </summary>
		int SlewToTarget();

		/// <summary>
		/// Begin a slew to the defined target, return immediately.
		/// </summary>
		int SlewToTargetAsync();

		/// <summary>
		/// The Async variant is declared beside the blocking one; both return an int status, so
		/// completion is not reported through the return value.
		/// </summary>
		int SlewToCoordinatesAsync(double RightAscension, double Declination);

		int SlewToCoordinates(double RightAscension, double Declination);

		int SetupDialog();

		int SetPark();

		/// <summary>
		/// Direction and Duration are plain ints; the interface fixes no units or valid range for
		/// either.
		/// </summary>
		void PulseGuide(int Direction, int Duration);

		int Park();

		int FindHome();

		/// <summary>
		/// Send a command to the telescope and return a string response. This allows direct communications with the telescope against spec.
		/// </summary>
		string CommandString(string Command);

		/// <summary>
		/// Send a command to the telescope and return bool response.
		/// </summary>
		bool CommandBool(string Command);

		/// <summary>
		/// Send a command to the telescope and no response.
		/// </summary>
		void CommandBlind(string Command);

		int AbortSlew();

		/// <summary>
		/// Parameter order is azimuth first, then altitude, the reverse of the method name; keep
		/// callers consistent.
		/// </summary>
		void SlewToAltAz(double Az, double Al);

		void SlewToAltAzAsync(double Az, double Al);

		void SyncToAltAz(double Az, double Al);
		#endregion

		#endregion

		#region "ASCOM Normal"

		bool CanMoveAxis(int Axis);
		void MoveAxis(int Axis, double dps);

		/// <summary>
		/// Set by the driver before a command; the control program clears it when the command is done.
		/// </summary>
		bool Busy { get; set; }

		bool CanSlewAltAz { get; }

		bool CanSlewAltAzAsync { get; }

		bool CanSyncAltAz { get; }

		/// <summary>
		/// The tracking rate is an int code rather than a rate value; TrackingRates lists the
		/// values the driver reports.
		/// </summary>
		int TrackingRate { get; set; }

		bool CanSetGuideRates { get; }

		bool CanSetGuideMode { get; }

		bool CanSetPierSide { get; }

		int EquatorialSystem { get; }

		int InterfaceVersion { get; }

		DateTime UTCDate { get; set; }

		bool Tracking { get; set; }

		bool DoesRefraction { get; set; }

		int SideOfPier { get; set; }

		bool GuideMode { get; set; }

		bool CanPulseGuide { get; }

		bool CanSetDeclinationRate { get; }

		bool CanSetRightAscensionRate { get; }

		bool IsPulseGuiding { get; }

		bool AtPark { get; }

		bool AtHome { get; }

		double GuideRateRightAscension { get; set; }

		double GuideRateDeclination { get; set; }

		double TargetRightAscension { get; set; }

		double TargetDeclination { get; set; }

		Int16 SlewSettleTime { get; set; }

		bool Slewing { get; }

		double SiteLongitude { get; set; }

		double SiteLatitude { get; set; }

		double SiteElevation { get; set; }

		/// <summary>
		/// Sidereal time is settable on this interface, so it need not come from the clock alone.
		/// </summary>
		double SiderealTime { get; set; }

		double RightAscensionRate { get; set; }

		double RightAscension { get; }

		/// <summary>
		/// Raw selects between the unprocessed encoder reading and a converted one; each of the
		/// four encoder getters takes the same flag.
		/// </summary>
		double PriMotorEncoder(bool Raw);

		double SecMotorEncoder(bool Raw);

		double PriScopeEncoder(bool Raw);

		double SecScopeEncoder(bool Raw);

		string Name { get; }

		double FocalLength { get; }

		string Description { get; }

		string DriverInfo { get; }

		string DriverVersion { get; }

		double DeclinationRate { get; set; }

		double Declination { get; }

		bool Connected { get; set; }

		bool CanUnpark { get; }

		/// <summary>
		/// Read-only bool that shares its name with the CanSetPierSide capability; it is not a
		/// setter.
		/// </summary>
		bool SetPierSide { get; }

		bool CanSync { get; }

		bool CanSlewAsync { get; }

		bool CanSlew { get; }

		bool CanSetTracking { get; }

		bool CanSetPark { get; }

		bool CanPark { get; }

		bool CanFindHome { get; }

		#endregion

		#region "ASCOM Unimplemented"

		double Azimuth { get; }

		double ApertureDiameter { get; }

		double ApertureArea { get; }

		double Altitude { get; }

		int AlignmentMode { get; }


		/// <summary>
		/// Returns double arrays, where the COM interface returns MyArrayList; converting between
		/// the two interfaces needs a mapping.
		/// </summary>
		double[] AxisRates(int axis);

		double[] TrackingRates();

		#endregion

	}

}
