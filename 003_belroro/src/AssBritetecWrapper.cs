/*
 * Locates an executable: its folder comes from a registry value and its file name is fixed.
 */
using System.IO.Abstractions;
using System.Xml;

namespace belroro
{
    public class AssBritetecWrapper : CustomAssembly
    {
        public override void setLocation(XmlElement root)
        {
            // The XML root is unused here; only the registry entry sets the location.
            location = AppData.GetRegistryValue(@"MivoNo WebDriver", "Path");
        }

        public override string getFilename()
        {
            return "MivoNoWebDriver.exe";
        }
    }
}
