/*
 * Common contract for byte channels: open, close, write a count and read.
 */
namespace GalroRa.WinMLib.CommChannels
{
    public interface ICommChannell
    {
        void Open();
        void Close();

        void Write(byte[] Data, int Count);
        byte[] Read(int Count);

        byte[] Read();
    }
}
