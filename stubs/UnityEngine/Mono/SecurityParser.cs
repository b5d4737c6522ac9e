// Stand-in for Mono.Xml.SecurityParser of Unity's Mono runtime: parses XML text into a
// System.Security.SecurityElement tree, built on System.Xml.
using System.Security;
using System.Xml;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement root;

        public void LoadXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            root = ToElement(doc.DocumentElement);
        }

        public SecurityElement ToXml()
        {
            return root;
        }

        static SecurityElement ToElement(XmlElement node)
        {
            var element = new SecurityElement(node.Name);
            foreach (XmlAttribute attribute in node.Attributes)
                element.AddAttribute(attribute.Name, SecurityElement.Escape(attribute.Value));
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement e)
                    element.AddChild(ToElement(e));
                else if (child is XmlText || child is XmlCDataSection)
                    element.Text = SecurityElement.Escape(child.Value);
            }
            return element;
        }
    }
}
