// Stand-in for Revit itself: the part that loads an add-in from its .addin manifest.
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Reads a command's manifest and creates the command and availability classes that it names,
    /// from the assembly beside it, as Revit does.
    /// </summary>
    public class AddIn
    {
        public IExternalCommand Command { get; private set; }
        public IExternalCommandAvailability Availability { get; private set; }

        public AddIn(String manifestPath)
        {
            XmlDocument manifest = new XmlDocument();
            manifest.Load(manifestPath);
            XmlNode addIn = manifest.SelectSingleNode("/RevitAddIns/AddIn[@Type='Command']");

            String folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn["Assembly"].InnerText));
            Command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(addIn["FullClassName"].InnerText, true));
            Availability = (IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(addIn["AvailabilityClassName"].InnerText, true));
        }
    }
}
