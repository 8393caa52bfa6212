/*
 * Connects to a USB load-cell device by serial number, resets it, reads its scaling parameters,
 * and turns raw readings into force. The constructor runs init, which connects, resets the board,
 * reads the parameters and then takes a tare reading. After that, getCurrentForce reads a raw
 * value and scales it. connect sets deviceHandle, which every later device call uses, and
 * calculateValues needs the parameters to be read first. A failed connect, reset or data read ends
 * the process through Module1.exit.
 */
using System;
using Futek_USB_DLL;

class futekController
{
    private USB_DLL futek;
    private int serialNumber;
    /// <summary>
    /// Converts calibratedValue into force_mN. The constructor sets it to 9.8.
    /// </summary>
    private double g;

    private string deviceStatus;
    private string deviceHandle;
    private string resetBoard;
    private string offsetValueS;
    private string fullscaleValueS;
    private string fullscaleLoadS;
    private string decimalPointS;
    private string unitCodeS;
    private string normalDataS;

    private double offsetValue;
    private double fullscaleValue;
    private double fullscaleLoad;
    private double decimalPoint;
    private double unitCode;
    private double normalData;

    private double calc;
    /// <summary>
    /// Holds the calc value from the tare reading and is subtracted from every later calc. It stays
    /// 0 until the last step of init.
    /// </summary>
    private double tare;
    private double calibratedValue;
    private double force_mN;

    private void update()
    {
        getNormalData();
        calculateValues();
    }

    private void tareReading()
    {
        getNormalData();
        calculateValues();
        tare = calc;
    }

    private void calculateValues()
    {
        // Scales the raw reading linearly between offset and fullscale. For example, normalData
        // 600000, offset 100000, fullscale 1100000, load 5000 and decimalPoint 3 give 0.5 * 5000 /
        // 1000 = 2.5. If fullscaleValue equals offsetValue, the double division yields infinity or
        // NaN instead of throwing.
        calc = (normalData - offsetValue) / (fullscaleValue - offsetValue) * fullscaleLoad / Math.Pow(10, decimalPoint);
        calibratedValue = calc - tare;
        force_mN = g * calibratedValue;
    }

    private void getOffset()
    {
        // Retries with no limit and no delay until the reply is not "Error". Int32.Parse then
        // throws FormatException if the reply is not an integer.
        do
        {
            System.Console.Write("getting offset value...");
            offsetValueS = futek.Get_Offset_Value(deviceHandle);
            System.Console.WriteLine("offset value = " + offsetValueS + "\n");
        } while (offsetValueS.Equals("Error"));

        offsetValue = Int32.Parse(offsetValueS);
    }

    private void getFullscaleValue()
    {
        do
        {
            System.Console.Write("getting fullscale value...");
            fullscaleValueS = futek.Get_Fullscale_Value(deviceHandle);
            System.Console.WriteLine("fullscale value = " + fullscaleValueS + "\n");
        } while (fullscaleValueS.Equals("Error"));

        fullscaleValue = Int32.Parse(fullscaleValueS);
    }

    private void getFullscaleLoad()
    {
        do
        {
            System.Console.Write("getting fullscale load...");
            fullscaleLoadS = futek.Get_Fullscale_Load(deviceHandle);
            System.Console.WriteLine("fullscale load = " + fullscaleLoadS + "\n");
        } while (fullscaleLoadS.Equals("Error"));

        fullscaleLoad = Int32.Parse(fullscaleLoadS);
    }

    private void getDecimalPoint()
    {
        do
        {
            System.Console.Write("getting decimal point...");
            decimalPointS = futek.Get_Decimal_Point(deviceHandle);
            System.Console.WriteLine("decimal point = " + decimalPointS + "\n");
        } while (decimalPointS.Equals("Error"));

        decimalPoint = Int32.Parse(decimalPointS);
    }

    private void getUnitCode()
    {
        // Uses the same unbounded retry as the other parameter reads.
        do
        {
            System.Console.Write("getting unit code...");
            unitCodeS = futek.Get_Unit_Code(deviceHandle);
            System.Console.WriteLine("unit code = " + unitCodeS + "\n");
        } while (unitCodeS.Equals("Error"));
    }

    private void getNormalData()
    {
        string nd;
        int errors = 0;
        do
        {
            nd = futek.Normal_Data_Request(deviceHandle);
            normalDataS = nd;
            // Error replies are asked again for about a second, then the device is taken as gone.
            if (nd.Equals("Error"))
            {
                // The process exits on the 20th error before sleeping, so at most 19 pauses of 50
                // ms happen.
                if (++errors == 20)
                {
                    System.Console.WriteLine("could not read normal data...quitting");
                    Module1.exit(-1);
                }
                Module1.Sleep(50);
            }
        } while(nd.Equals("Error"));
        
        normalData = Int32.Parse(normalDataS);
    }

    private void populateParameters()
    {
        getNormalData();
        getOffset();
        getFullscaleValue();
        getFullscaleLoad();
        getDecimalPoint();
        getUnitCode();
    }

    private void doResetBoard()
    {
        System.Console.Write("resetting board...");
        string re = futek.Reset_Board(deviceHandle);
        resetBoard = re;
        // Any reply other than "0" counts as a failed reset.
        if (!re.Equals("0"))
        {
            System.Console.WriteLine("could not reset board...quitting");
            Module1.exit(-1);
        }
        System.Console.WriteLine("board reset.\n");
    }

    private void connect()
    {
        System.Console.WriteLine("opening connection to s/n " + serialNumber + "...\n");
        futek.Open_Device_Connection(serialNumber);

        System.Console.Write("getting device status...");
        string dStatus = futek.DeviceStatus;
        deviceStatus = dStatus;
        System.Console.WriteLine("device status: " + dStatus + "\n");

        System.Console.Write("getting device handle...");
        string dHandle = futek.DeviceHandle;
        deviceHandle = dHandle;
        System.Console.WriteLine("device handle: " + dHandle + "\n");

        // A handle of "0" means the connection failed. The program waits for Enter so the message
        // stays visible before exit.
        if (deviceHandle.Equals("0"))
        {
            System.Console.WriteLine("couldn't connect, quitting...");
            System.Console.Write("press enter to quit");
            System.Console.ReadLine();
            Module1.exit(-1);
        }

        System.Console.WriteLine("connected.\n");
    }

    private void init()
    {
        connect();

        doResetBoard();

        // Reads a raw value and all parameters before calculateValues, which needs them.
        getNormalData();
        getOffset();
        getFullscaleValue();
        getFullscaleLoad();
        getDecimalPoint();
        getUnitCode();

        calculateValues();

        // Pauses 500 ms before the reading that becomes the tare.
        Module1.Sleep(500);

        getNormalData();
        calculateValues();
        // From here on, calibratedValue and force_mN are relative to this reading. The
        // calculateValues call just before it still subtracted a tare of 0.
        tare = calc;
    }

    /// <summary>
    /// Performs blocking device I/O through init and may end the process if the device cannot be
    /// reached.
    /// </summary>
    public futekController(int serialNumber)
    {
        futek = new USB_DLL();

        this.serialNumber = serialNumber;
        this.g = 9.8;

        calc = 0;
        tare = 0;
        calibratedValue = 0;
        force_mN = 0;

        init();
    }

    /// <summary>
    /// Each call makes one device read, retrying errors as in getNormalData, and returns g * (calc
    /// - tare).
    /// </summary>
    public double getCurrentForce()
    {
        getNormalData();
        calculateValues();
        return force_mN;
    }
}
