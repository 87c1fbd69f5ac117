/*
 * Bundles a SafeFileHandle and a FileStream as public fields, with no logic.
 */
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.IO.Pipes;

namespace AlmeVio
{
    public class CoreViewerPipeClient
    {
        public SafeFileHandle handle;
        public FileStream stream;       
    }
}
