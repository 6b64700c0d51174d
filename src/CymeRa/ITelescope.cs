/*
 * Declares the telescope contract that COM clients call through late binding: slewing, syncing,
 * parking, homing, pulse guiding, axis motion and raw command passthrough, plus position, site,
 * rate, target, encoder and capability properties. Most action methods return an int. The alt-az
 * slews and sync, pulse guiding, axis moves and blind commands return nothing.
 */
using System;

namespace CymeRa
{

	/// <summary>
	/// Exposes the interface to COM as dispatch-only, so COM clients reach its members through
	/// IDispatch late binding rather than a vtable.
	/// </summary>
	[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	[System.Runtime.InteropServices.GuidAttribute("9ACC3D6D-DF2A-46b3-B3CF-A1536D3C6FD1")]
	public interface ITelescope
	{
		int Unpark();
		int SyncToTarget();
		int SyncToCoordinates(double RightAscension, double Declination);
		int DestinationSideOfPier(double RA, double DE);
		int SlewToTarget();
		int SlewToTargetAsync();
		int SlewToCoordinatesAsync(double RightAscension, double Declination);
		int SlewToCoordinates(double RightAscension, double Declination);
		int SetupDialog();
		int SetPark();
		void PulseGuide(int Direction, int Duration);
		int Park();
		int FindHome();

		/// <summary>
		/// These three command methods differ only in what they return: a string reply, a bool, or
		/// nothing.
		/// </summary>
		string CommandString(string Command);
		bool CommandBool(string Command);
		void CommandBlind(string Command);
		int AbortSlew();
		void SlewToAltAz(double Az, double Al);
		void SlewToAltAzAsync(double Az, double Al);
		void SyncToAltAz(double Az, double Al);

		bool CanMoveAxis(int Axis);
		void MoveAxis(int Axis, double dps);

		bool CanSlewAltAz {get;}
		bool CanSlewAltAzAsync {get;}
		bool CanSyncAltAz {get;}
		MyArrayList AxisRates(int Axis);
		MyArrayList TrackingRates{get;}
		int TrackingRate{get;set;}
		bool CanSetGuideRates {get;}
		bool CanSetGuideMode { get;}
		bool CanSetPierSide { get;}
		int EquatorialSystem { get;}
		int InterfaceVersion { get;}
		DateTime UTCDate{get; set;}
		bool Tracking{get;set;}
		bool DoesRefraction{get;set;}
		int SideOfPier{get;set;}
		bool GuideMode{get; set;}
		bool CanPulseGuide{get;}
		bool CanSetDeclinationRate{get;}
		bool CanSetRightAscensionRate{get;}
		bool IsPulseGuiding{get;}
		bool AtPark{get;}
		bool AtHome{get;}
		double GuideRateRightAscension{get;set;}
		double GuideRateDeclination{get;set;}
		double TargetRightAscension{get;set;}
		double TargetDeclination{get;set;}
		Int16 SlewSettleTime{get;set;}
		bool Slewing{get;}
		double SiteLongitude{get;set;}
		double SiteLatitude{get;set;}
		double SiteElevation{get;set;}
		double SiderealTime{get;set;}
		double RightAscensionRate{get;set;}
		double RightAscension{get;}
		double PriMotorEncoder(bool Raw);
		double SecMotorEncoder(bool Raw);
		double PriScopeEncoder(bool Raw);
		double SecScopeEncoder(bool Raw);
		string Name { get;}
		double FocalLength { get;}
		string Description { get;}
		string DriverInfo { get;}
		string DriverVersion { get;}
		double DeclinationRate{get;set;}
		double Declination{get;}
		bool Connected{get;set;}
		bool CanUnpark{get;}
		bool SetPierSide{get;}
		bool CanSync{get;}
		bool CanSlewAsync{get;}
		bool CanSlew{get;}
		bool CanSetTracking{get;}
			bool CanSetPark{get;}
		bool CanPark{get;}
		bool CanFindHome{get;}
		double Azimuth{get;}
		double ApertureDiameter{get;}
		double ApertureArea{get;}
		double Altitude{get;}
		int AlignmentMode{get;}
	}
}
