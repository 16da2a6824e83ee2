/*
 * Tells whether a path names a folder or a file.
 */
using System.IO;
using System.Xml.XPath;

namespace SvgConverter
{
    public enum PathIs
    {
        Folder,
        File
    }
}
