/*
 * Carries focuser commands and status through text files in Utils.HomeDir instead of calling the
 * server: Move and Halt append command lines to FCommands.txt, while Position and IsMoving read
 * the first two lines of FPosition.txt. Positions cross that file boundary divided by 10000, so
 * integer steps become fractional file values and back. When the status file is missing, cannot be
 * opened or does not parse, the readers return the value they cached last. IsMoving also reports
 * true for 1.2 s after each Move and after construction, whatever the file says. MyException, used
 * by the telescope code as well, logs its message to a file and throws itself from its
 * constructor, so every new MyException(...) statement is a throw.
 */
using STelescopeDef;
using System.Security.Permissions; //New for V4
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using System.IO;
using System.Windows.Forms;
using System;

namespace CymeRa
{
    /// <summary>
    /// The fixed Guid gives this class a stable COM class identifier, so its registration does not
    /// change from build to build.
    /// </summary>
    [System.Runtime.InteropServices.Guid("562C981A-868A-4422-AFDD-CA39146C81D4")]
    public class Focuser : IFocuser
    {

        /// <summary>
        /// Counts Focuser constructions across all instances; log lines carry its current value,
        /// which is the total so far, not the number of the instance making the call.
        /// </summary>
        static private int Instance = 0;

        /// <summary>
        /// Ticks (100 ns units) of the last Move, or of construction; IsMoving measures the elapsed
        /// time from here.
        /// </summary>
        private long TimeStamp;

        /// <summary>
        /// Last moving state parsed from FPosition.txt, returned whenever the file cannot be read
        /// or parsed.
        /// </summary>
        private bool bIsMoving;
        private bool bLink;
        private int iMaxStep;
        private int iPosition;
        private double dStepSize;
        private bool bTempComp;
        private bool bTempCompAvailable;
        private long LastStc = 0;
        private double dTemperature;
        /// <summary>
        /// False and never set in this class, so LogFunctionCall returns at once and no focuser log
        /// is written.
        /// </summary>
        bool Logging = false;

        public Focuser()
        {
            Instance++;
            LogFunctionCall("Constructor", Instance);
            bLink = false;
            iMaxStep = 100000;
            iPosition = 0;
            // One step of 0.0001 matches the factor of 10000 that Move and Position use between
            // steps and file values.
            dStepSize = .0001;
            bTempComp = false;
            bTempCompAvailable = false;
            dTemperature = 10.0;

            // Setting the clock here makes IsMoving report true for the first 1.2 s after
            // construction.
            TimeStamp = DateTime.Now.Ticks;
        }

        //
        // PUBLIC COM INTERFACE IFocuser IMPLEMENTATION
        //

        #region IFocuser Members

        public void SetupDialog()
        {
            LogFunctionCall("FocuserSetupDialog", Instance);
            MessageBox.Show("There is nothing to setup in the CymeRa Focuser Setup! \nYou may have to use ServoConfig to set up the 2nd controller.", "Setup The Focuser");
        }

        public void Move(int position)
        {

            // With Link false the move is dropped without an error and without a log entry.
            if (!bLink)
                return;

            LogFunctionCall("Move=" + position.ToString(), Instance);
            // Resetting the timestamp forces IsMoving to true for the next 1.2 s, whatever
            // FPosition.txt still says.
            TimeStamp = DateTime.Now.Ticks;
            double dPos;
            // Steps become file units: 25000 is written as MoveTo=2.5. Dividing by 10000.0 keeps
            // the fraction, where integer division by 10000 would give 2.
            dPos = position / 10000.0;


            try
            {
                // The file is opened, written and closed for each command, so it is not held open
                // between commands and lines queue in the order the calls arrive.
                StreamWriter sw = File.AppendText(Utils.HomeDir + "FCommands.txt");
                sw.WriteLine("MoveTo=" + dPos.ToString());
                sw.Close();
            }
            catch
            {
                // A second failure is thrown to the caller, so a lost command is not silent.
                //If it fails once just try it again! We are appending to the command file!
                StreamWriter sw = File.AppendText(Utils.HomeDir + "FCommands.txt");
                sw.WriteLine("MoveTo=" + dPos.ToString());
                sw.Close();
            }

        }

        public void Halt()
        {
            LogFunctionCall("Halt", Instance);
            // Unlike Move, the call is logged before the Link check, and Halt leaves TimeStamp
            // alone, so it does not start a new 1.2 s moving window.
            if (!bLink)
                return;

            try
            {
                StreamWriter sw = File.AppendText(Utils.HomeDir + "FCommands.txt");
                sw.WriteLine("Halt");
                sw.Close();
            }
            catch
            {
                //If it fails once just try it again! We are appending to the command file!
                StreamWriter sw = File.AppendText(Utils.HomeDir + "FCommands.txt");
                sw.WriteLine("Halt");
                sw.Close();
            }
        }

        public bool Absolute
        {
            get
            {
                LogFunctionCall("Absolute.Get", Instance);
                // Always true: Move takes an absolute step target and Position reports one.
                return true;
            }
        }

        public bool IsMoving
        {
            get
            {
                LogFunctionCall("IsMoving.Get ", Instance);


                // 12,000,000 ticks of 100 ns are 1.2 s; inside that window after the last Move the
                // file is not read at all.
                long ElapsedTicks = DateTime.Now.Ticks - TimeStamp;
                if (ElapsedTicks < 12000000)
                {//1.2 seconds
                    bIsMoving = true;
                    return true;
                }
                

                Boolean blmoving;
                // FPosition.txt holds the position on its first line and the moving flag on its
                // second; the first line is read here only to skip it.
                if (File.Exists(Utils.HomeDir + "FPosition.txt"))
                {
                    StreamReader sr;
                    // Any failure to open the file returns the cached state instead of throwing to
                    // the client.
                    try
                    {
                        sr = File.OpenText(Utils.HomeDir + "FPosition.txt");
                    }
                    catch 
                    { return bIsMoving; }
                    String Line;
                    Line = sr.ReadLine();
                    if (Line != null)
                    {
                        Line = sr.ReadLine();

                        if (Line != null)
                        {
                            try
                            {//Try the conversion!
                                // Convert.ToBoolean accepts only True or False in any letter case,
                                // with surrounding whitespace allowed; anything else, such as 1,
                                // throws and the cached state is returned.
                                blmoving = Convert.ToBoolean(Line);
                            }
                            catch
                            { sr.Close(); return bIsMoving; }

                        }
                        else
                        { sr.Close(); return bIsMoving; }
                    }
                    else
                    { sr.Close(); return bIsMoving; }
                    sr.Close();
                }
                else
                { return bIsMoving; }
                // Only a successful parse updates the cache, so a bad read never overwrites a good
                // earlier value.
                bIsMoving = blmoving;
                return blmoving;
            }
        }

        public bool Link
        {
            get
            {
                LogFunctionCall("Link.Get " + bLink.ToString(), Instance);
                return bLink;
            }
            set
            {
                // The flag is only stored, with no check of the files; Move and Halt are the only
                // other members that read it.
                bLink = value;
                LogFunctionCall("Link.Set" + bLink.ToString(), Instance);
            }
        }

        public int MaxIncrement
        {
            get
            {
                LogFunctionCall("MaxIncrement", Instance);
                // Same value as MaxStep, so a single move may cover the whole step range.
                return iMaxStep;
            }
        }

        public int MaxStep
        {
            get
            {
                LogFunctionCall("MaxStep", Instance);
                return iMaxStep;
            }
        }

        public int Position
        {
            get
            {//It's in millimeters everywhere else!
                // Starting from the cached value means that with no FPosition.txt the last known
                // position comes back unchanged.
                double dtemp = iPosition;
                LogFunctionCall("Position=" + iPosition.ToString(), Instance);

                // Position does not check Link, so it reads the file even when not linked.
                if (File.Exists(Utils.HomeDir + "FPosition.txt"))
                {
                    // As in IsMoving, a sharing conflict with the writer returns the last known
                    // position.
                    StreamReader sr;
                    try
                    {
                        sr = File.OpenText(Utils.HomeDir + "FPosition.txt");
                    }
                    catch
                    { return iPosition; }
                    String Line;
                    Line = sr.ReadLine();
                    if (Line != null)
                    {
                        try
                        {//Try the conversion!
                            dtemp = Convert.ToDouble(Line);
                            // Millimetres become steps: 2.5 mm becomes 25000. The result is
                            // rounded, and more than about 214748 mm overflows int.
                            dtemp = 10000 * dtemp;
                        }
                        catch
                        { sr.Close(); return iPosition; }
                        
                    }
                    else
                    { sr.Close(); return iPosition; }

                    sr.Close();
                }
                // Math.Round rounds halfway values to the even neighbour by default.
                iPosition = (int)Math.Round(dtemp);
                return iPosition;
            }
        }

        public double StepSize
        {
            get
            {
                LogFunctionCall("StepSize=" + dStepSize.ToString(), Instance);
                return dStepSize;
            }
        }

        public bool TempComp
        {
            get
            {
                LogFunctionCall("TempComp.Get", Instance);
                return bTempComp;
            }
            set
            {
                // The value is stored and returned by the getter but drives nothing else in this
                // class.
                bTempComp = value;
                LogFunctionCall("TempComp.Set", Instance);
            }
        }

        public bool TempCompAvailable
        {
            get
            {
                // The field is reset on every read, so this always reports false even after
                // TempComp has been set true.
                bTempCompAvailable = false;
                LogFunctionCall("TempCompAvailable.Get", Instance);
                return bTempCompAvailable;
            }
        }

        #endregion
        #region Some utilities for vb talk!

        public void LogFunctionCall(string fc, int instance)
        {
            if (!Logging) { return; }

            long useTickCount = Environment.TickCount;
            StreamWriter sw = File.AppendText(Utils.HomeDir + "FFCalls.txt");
            // The first call seeds LastStc, so no block header is written before the first log
            // line.
            if (LastStc == 0)
            {
                LastStc = useTickCount;
            }

            // Environment.TickCount counts milliseconds; calls more than 40 ms apart start a new
            // block with a blank line and a TimeStamp header, so bursts of calls stay grouped.
            if (useTickCount - LastStc > 40) //More than 40 Milliseconds!
            {
                LastStc = useTickCount;
                sw.WriteLine("");
                sw.WriteLine("TimeStamp={0}", useTickCount);
            }

            string sLog = fc + " " + Convert.ToString(useTickCount) + "  Instance = " + instance.ToString();
            sw.WriteLine(sLog);
            sw.Close();
        }
        #endregion
        #region New for V2
        /// <summary>
        /// Utilities for Focus Server!
        /// </summary>
        public double Temperature
        {
            get
            {
                LogFunctionCall("Temperature", Instance);
                // Stays at the 10.0 set in the constructor; no member of this class changes it.
                return dTemperature;
            }
        }

        #endregion
    }
    #region Custom Exception
    /// <summary>
    /// Raised only through its own constructors: each one logs the message and then throws itself,
    /// so the caller's next statement never runs.
    /// </summary>
    class MyException : System.Exception
    {
        string MyMess;

        public override string Message
        {
            get
            {
                return MyMess;
            }

        }

        internal MyException(string msg, uint hResult)
        {
            // Concatenating with empty strings turns a null msg into an empty string, so Message
            // and Source are not null after this line.
            MyMess = Source = "" + msg + "";
            LogException(msg);
            // The cast keeps the bit pattern, so 0x80040419 becomes a negative int with the same
            // 32 bits.
            HResult = (int)hResult;
            throw this;
        }

        internal MyException(string msg)
        {
            // Here the log is written before the message is stored; in both constructors an IO
            // failure while logging escapes in place of this exception.
            LogException(msg);
            MyMess = Source = "" + msg + "";
            throw this;
        }

        private void LogException(string fc)
        {
            long useTickCount = Environment.TickCount;
            // File.AppendText creates the file if it is missing, and each exception adds a blank
            // line and a line with local time and tick count.
            StreamWriter sw = File.AppendText(Utils.HomeDir + "SiTechdllExceptions.txt");
            sw.WriteLine("");
            sw.WriteLine(System.DateTime.Now + " Exception Message=" + fc + " " + useTickCount);
            sw.Close();
        }

    }
    #endregion
}
