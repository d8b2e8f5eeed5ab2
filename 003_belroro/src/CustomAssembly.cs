using System.Xml;

namespace belroro
{
    /// <summary>
    /// An installed product the suite works with: where it is installed (location) and the file to
    /// run there. Each product's wrapper finds its own location, from the setup XML or elsewhere.
    /// </summary>
    public abstract class CustomAssembly
    {
        /// <summary>The product's install folder; null until setLocation has found it.</summary>
        public string location { get; protected set; }

        public abstract void setLocation(XmlElement root);

        public abstract string getFilename();
    }
}
