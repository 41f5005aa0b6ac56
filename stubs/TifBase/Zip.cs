// Stand-in for the maker's device library TifBase (not served by any registry): bundle archives.
using System.IO.Compression;

namespace TifBase.Zip;

public class ZipBundle
{
    public void Extract(string zipFile, string folder)
    {
        ZipFile.ExtractToDirectory(zipFile, folder, true);
    }
}
