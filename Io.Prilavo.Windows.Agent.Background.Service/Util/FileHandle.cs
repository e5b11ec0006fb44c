using System.IO;

namespace Io.Prilavo.Windows.Agent.Background.Service.Util
{
    internal class FileHandle
    {
        public static void WriteTokenToFile(string token)
        {
            // WriteAllText makes no folders, so the folder is created first; an existing token
            // file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(ServiceConstants.tokenFileLocation));
            File.WriteAllText(ServiceConstants.tokenFileLocation, token);
        }
    }
}
