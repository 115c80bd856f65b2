using System                    ;
using System.Linq               ;
using System.IO.Ports           ;
using System.Windows.Forms           ;

namespace  SolnoRel
{
/// <summary>
/// Full-duplex driver: writes are collected in a buffer and only sent when it fills or before a
/// read.
/// </summary>
public class deviceRS232:
    device
{
    string[] portNames = new string[0];

    // Output buffer.
    const uint outBufferSize = 64; // Max bytes that can be added at once to the output buffer
    byte[] outBuffer = new byte[outBufferSize]; // Storage for bytes to send 
    uint outBufferNext    =0; // Next free byte of outBuffer to use as output.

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
        try
        {
            // Device indexes the list from the last listDevices call; a bad index or busy port
            // makes open return false.
            port = new SerialPort( portNames[device], (int)baud );
            port.Open();
            // A zero timeout makes reads return at once, so getByte never blocks.
            port.ReadTimeout  = 0;
            // Activate use of the DTR signal by the peripheral device.
            port.DtrEnable = true;

            baudRate = baud;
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

    // Erease I/O buffers in order to force full Write/Read prpcesses in sync.
    public bool flush()
    {
        if( port==null )
            return false;
        port.DiscardOutBuffer();
        port.DiscardInBuffer();
        inBufferNext = inBufferLength = 0;
        // Unsent buffered output is dropped, not written.
        outBufferNext = 0;
        return true;
    }

    public bool synchronize() { return true; }

    // Change the DTR signal of the device
    public bool signal( bool on )
    {
        if( port==null )
            return false;
        port.DtrEnable = on;
        return true;
    }

    // Write whatever we have in the out buffer.
    bool sendOutBuffer()
    {
        // Don't bother if the buffer is empty.
        if( outBufferNext == 0 ) return true;

        // Bytes are written one at a time rather than in a single call.
        for( int i=0;   i<outBufferNext;  i+=1 )
            port.Write( outBuffer, i, 1 );
        outBufferNext = 0;
        return true;
    }

    // Add a byte to the output buffer
    public bool putByte( byte b )
    { 
        // Buffered bytes are kept only while the port is open; without a port nothing is stored.
        if( port==null )
            return false;

        // Add the byte to the output buffer.
        outBuffer[outBufferNext++] = b;  

        // Send the data when the buffer is full
        if( outBufferNext == outBufferSize ) return sendOutBuffer();

        // Nothing to return yet.
        return true;
    } 

    void fillInBuffer()
    {
        inBufferNext   = 0;
        try
        {
            // Reads at most 64 bytes, whatever is already available; a timeout means none waiting.
            inBufferLength = (uint)port.Read( inBuffer, 0, (int)inBufferSize );
        }
        catch( TimeoutException )
        {
            inBufferLength = 0;
        }
    }

    // Get a byte from the input
    public bool getByte( ref byte b )
    {
        if( port==null )
            return false;

        // Necessary to flush any pending output data?
        if( !sendOutBuffer() ) 
            return false;

        // Get a new set of data if needed.
        if( inBufferNext >= inBufferLength )
        {   fillInBuffer();
            // Empty read leaves the buffer empty, so false means no data yet, not a closed port.
            if( inBufferNext >= inBufferLength )
                return false;
        }

        // Get the byte
        b = inBuffer[ inBufferNext++ ];

        return true;
    }
}
}
