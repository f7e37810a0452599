// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have. Written for this project
// from its callers: the one storage device keeps each container as a real folder under the user's local
// application data folder, so saved files really persist.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        // Where the containers live; a test may point it elsewhere.
        public static string sRootPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TeltaNexSaves");

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string aTitleName)
        {
            string lFolder = aTitleName;
            foreach (char lBad in System.IO.Path.GetInvalidFileNameChars())
            {
                lFolder = lFolder.Replace(lBad, '_');
            }
            lFolder = lFolder.Replace(':', '_');
            return new StorageContainer(System.IO.Path.Combine(sRootPath, lFolder));
        }
    }

    public class StorageContainer : IDisposable
    {
        public StorageContainer(string aPath)
        {
            Path = aPath;
            Directory.CreateDirectory(aPath);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
