/*
 * Callback type taking an int progress and a LoaderCallback passed by reference.
 */
namespace GalroRa.WinMLib.Loaders
{
    public delegate void CallbackLoaderDelegate(int progress, ref LoaderCallback callbackData);
}
