/*
 * Holds the top-level nodes under one id and name and writes them as a visual_scene element.
 * ColladaDocument lists that element in library_visual_scenes and instances it from a scene
 * element by "#" plus Id.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ColladaWriter
{
    public class VisualScene
    {
        public String Id { get; set; }
        public String Name { get; set; }
        private ColladaDocument Document { get; set; }


        public List<Node> Nodes { get; private set; }

        public VisualScene(ColladaDocument document, String id, String name)
        {
            Document = document;
            Id = id;
            Name = name;

            Nodes = new List<Node>();

        }

        public void PreSave(XmlDocument doc, XmlElement parent)
        {
            XmlElement vscene = doc.CreateElement("visual_scene");
            parent.AppendChild(vscene);
            vscene.SetAttribute("id", Id);
            vscene.SetAttribute("name", ColladaDocument.CleanInvalidXmlChars(Name));

            // Each Node writes its own subtree, or nothing if it is empty.
            foreach (Node node in Nodes)
                node.PreSave(doc, vscene);

        }

    }
}
