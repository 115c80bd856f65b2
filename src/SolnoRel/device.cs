namespace SolnoRel
{
/// <summary>
/// A serial line driver: the reader port that communication exchanges packets through.
/// </summary>
public interface device
{
    string[] listDevices();
    bool open( int device, uint baud );
    bool close();
    bool flush();
    bool synchronize();
    bool signal( bool on );
    bool putByte( byte b );
    bool getByte( ref byte b );
}
}
