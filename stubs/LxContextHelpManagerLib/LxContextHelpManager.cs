// Stand-in for the maker's help-item COM server (LxContextHelpManagerLib, class LXContextHelpManager).
// It reads the help items from the context-help files that the run names in the environment variable
// LXCONTEXTHELP_FILES (paths separated by the platform's path separator). A file is XML holding
// <helpitem> elements, each named by its <dialogid>; an item is returned as its XML. Only the members
// the projects call.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LxContextHelpManagerLib
{
    public enum DebugDialog { None }

    public interface ILXContextHelpManager
    {
        int HasHelpItem(string bstrHelpItemID);
        string GetHelpItemXml(string bstrIndex, int lFlags);
    }

    public interface LXContextHelpManager : ILXContextHelpManager
    {
    }

    public class LXContextHelpManagerClass : LXContextHelpManager
    {
        public const string FilesVariable = "LXCONTEXTHELP_FILES";

        private static XElement Find(string id)
        {
            var files = (Environment.GetEnvironmentVariable(FilesVariable) ?? "")
                .Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            return files.Where(File.Exists)
                .SelectMany(file => XDocument.Load(file).Descendants("helpitem"))
                .FirstOrDefault(item => (string)item.Element("dialogid") == id);
        }

        public int HasHelpItem(string bstrHelpItemID) => Find(bstrHelpItemID) == null ? 0 : 1;

        public string GetHelpItemXml(string bstrIndex, int lFlags) => Find(bstrIndex)?.ToString();
    }
}
