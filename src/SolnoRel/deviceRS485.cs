using System                    ;
using System.IO                 ;
using System.IO.Ports           ;
using System.Runtime.InteropServices;
using System.Threading          ;

namespace SolnoRel
{
/// <summary>
/// Half-duplex driver: DTR and RTS high means transmit, low means receive, and every byte sent must
/// come back as an echo before the next operation.
/// </summary>
public class deviceRS485:
    device
{
    [DllImport("Kernel32.dll", EntryPoint = "GetTickCount")]
    static extern uint GetTickCount();

    string[] portNames = new string[0];

    // Echo control: every byte written comes back on the half-duplex line.
    bool waitEcho = false; // True while the echo of the last written byte is pending.
    byte waitEchoWhat;     // The byte whose echo is expected.
    byte[] oneByteArray = new byte[1];

    // Input buffer.
    const uint inBufferSize = 64; // Maximum number of bytes to return at once.
    byte[] inBuffer = new byte[inBufferSize]; // Storage for bytes read at once.
    uint inBufferNext    =0; // The next unused byte of the input buffer.
    uint inBufferLength  =0; // The index greater than the last pre-fetched char.

    public string[] listDevices()
    {
        portNames = SerialPort.GetPortNames();
        // Simple-minded sort for speed.
        for( int i=0;   i<(portNames.Length-1);    i++ )
        {
            for( int j=i+1;   j<(portNames.Length);    j++ )
            {
                if( portNames[i].CompareTo(portNames[j]) > 0 )
                {
                    String swap =   portNames[i];
                    portNames[i] = portNames[j];
                    portNames[j] = swap;
                }
            }
        }

        return portNames;
    }

    SerialPort port;
    uint   baudRate;
    public bool open( int device, uint baud )
    {
        close();
        waitEcho = false;

        // Let the line settle before opening.
        uint start = GetTickCount();
        // Unsigned subtraction stays correct when the tick counter wraps around.
        while( GetTickCount() - start < 100 )
            ;

        try
        {
            // Device is an index into the list from the last listDevices call; an index out of
            // range lands in the catch and gives false.
            port = new SerialPort( portNames[device], (int)baud );
            port.Open();
            port.ReadTimeout  = 0;
            // Start in receive mode.
            port.DtrEnable = false;
            port.RtsEnable = false;

            baudRate = baud;

            // Let the line settle after opening.
            start = GetTickCount();
            while( GetTickCount() - start < 100 )
                ;
            return true;
        }
        catch( Exception )
        {
            // A port that failed to open is not kept, so later calls see no port.
            port = null;
            return false;
        }
    }

    public bool close()
    {
        if( port==null )
            return true;
        if( port.IsOpen)
        {
            port.DtrEnable = false;
            port.Close();
        }
        port=null;
        return true;
    }

    // Read back the echo of the last written byte, if one is pending.
    bool checkEcho()
    {
        if( !waitEcho )
            return true;
        // Cleared before reading, so a missing or wrong echo is reported only once and the next
        // call does not wait for it again.
        waitEcho = false;

        uint start   = GetTickCount();
        // The wait grows as the speed drops, e.g. at 9600 baud it is 90000/9600 = 9 ms plus 200
        // ms. Integer division makes it 200 ms at speeds above 90000.
        uint timeout = (uint)(90000 / port.BaudRate + 200);
        do
        {
            try
            {
                // With ReadTimeout at zero a read with nothing waiting throws TimeoutException, so
                // this loop polls until a byte arrives or the time runs out.
                if( port.Read( oneByteArray, 0, 1 ) == 1 )
                    return oneByteArray[0] == waitEchoWhat;
            }
            catch( TimeoutException )
            {
            }
            catch( IOException )
            {
            }
        }
        while( GetTickCount() - start <= timeout );

        return false;
    }

    // Send a byte, switching the line to transmit mode if needed.
    public bool putByte( byte b )
    {
        if( port==null )
            return false;

        // Switch to transmit only once per run of writes; the 1 ms sleep gives the line time to
        // turn around before the first byte.
        if( !port.DtrEnable )
        {
            port.DtrEnable = true;
            port.RtsEnable = true;
            Thread.Sleep(1);
        }

        // The echo of the previous byte must be read before sending, or it would later be taken as
        // incoming data.
        if( !checkEcho() )
            return false;

        oneByteArray[0] = b;
        port.Write( oneByteArray, 0, 1 );
        // Remember this byte so the next putByte or getByte can verify its echo.
        waitEchoWhat = b;
        waitEcho = true;
        return true;
    }

    void fillInBuffer()
    {
        inBufferNext   = 0;
        try
        {
            inBufferLength = (uint)port.Read( inBuffer, 0, (int)inBufferSize );
        }
        catch( TimeoutException )
        {
            inBufferLength = 0;
        }
        catch( IOException )
        {
            inBufferLength = 0;
        }
    }

    // Get a byte from the input, switching the line to receive mode if needed.
    public bool getByte( ref byte b )
    {
        if( port==null )
            return false;

        // A pending echo is consumed here so it never appears as received data; it is read
        // before the line turns around, so the last byte has left the transmitter.
        if( !checkEcho() )
            return false;

        // Drop to receive mode before reading, otherwise the other side cannot answer.
        if( port.DtrEnable )
        {
            port.DtrEnable = false;
            port.RtsEnable = false;
            Thread.Sleep(1);
        }

        // Get a new set of data if needed.
        if( inBufferNext >= inBufferLength )
        {   fillInBuffer();
            // Nothing arrived, so the buffer stays empty and the next call reads again.
            if( inBufferNext >= inBufferLength )
                return false;
        }

        // Get the byte
        b = inBuffer[ inBufferNext++ ];

        return true;
    }

    // Erase I/O buffers in order to force full Write/Read processes in sync.
    public bool flush()
    {
        if( port==null )
            return false;
        port.DiscardOutBuffer();
        port.DiscardInBuffer();
        inBufferNext = inBufferLength = 0;
        // Any pending echo was discarded with the input buffer, so it must not be waited for.
        waitEcho = false;
        return true;
    }

    public bool synchronize() { return true; }

    // Change the DTR and RTS signals of the device
    public bool signal( bool on )
    {
        if( port==null )
            return false;
        port.DtrEnable = on;
        port.RtsEnable = on;
        return true;
    }
}
}
