// Stands in for the Windows Runtime API Windows.System.Launcher. Nothing is opened here: the
// launched address is written to standard output and the launch reports success.
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: {uri}");
            return Task.FromResult(true).AsAsyncOperation();
        }
    }
}
