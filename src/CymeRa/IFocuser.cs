/*
 * Declares the focuser contract under a fixed COM GUID: halt, move to a position, setup dialog and
 * state reads, with TempComp the only writable property.
 */
namespace CymeRa
{
	[System.Runtime.InteropServices.GuidAttribute("9ACC3D6D-DF2A-46b3-B3CF-A1536D3C6FD2")]
	public interface IFocuser
	{
		void Halt();
		void Move(int position);
		void SetupDialog();
		bool Absolute {get;}
		bool IsMoving {get;}
		bool Link {get;}
		int MaxIncrement {get;}
		int MaxStep {get;}
		int Position{get;}
		double StepSize{get;}
		bool TempComp {get; set;}
		bool TempCompAvailable {get;}
		double Temperature{get;}
	}
}
