namespace GalroRa.Modbus
{
    /// <summary>
    /// Word and byte order used to map a float onto two 16-bit registers.
    /// </summary>
    public enum FloatValueFormat
    {
        Default = 0, // The value is hex representation of a float.
        ByteSwap = 1, // The value is hex representation of a float, but reversed byte order is used.
        WordSwap = 2, // The value is hex representation of a float, but reversed word order is used.
        ByteWordSwap = 3 // The value is hex representation of a float, but reversed byte order and word order are used.
    }
}
