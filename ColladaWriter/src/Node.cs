/*
 * Represents one node of a scene hierarchy and writes it, with its children, under a visual_scene.
 * PreSave emits the node's transform as a matrix. It then writes one instance_geometry per
 * geometry id, with a material binding looked up in the owning ColladaDocument. Finally it
 * recurses into Children, so the XML nesting follows the Children lists, and nodes with neither
 * geometry nor children are left out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using Autodesk.Revit.DB;

namespace ColladaWriter
{
    public class Node
    {
        public String Id { get; set; }
        public String Name { get; set; }
        private ColladaDocument Document { get; set; }

        /// <summary>
        /// When null or identity, no matrix element is written.
        /// </summary>
        public Transform Transform { get; set; }

        /// <summary>
        /// Each id must be a key of the document's Geometries, since PreSave indexes that
        /// dictionary and a missing key throws KeyNotFoundException.
        /// </summary>
        public List<String> GeometryIds { get; set; }

        public Node Parent { get; set; }
        public List<Node> Children { get; set; }

        public Node(ColladaDocument document, String id, String name)
        {
            Document = document;
            Id = id;
            Name = name;
            Parent = null;
            Children = new List<Node>();
            GeometryIds = new List<string>();

        }

        public void PreSave(XmlDocument doc, XmlElement parent)
        {
            // Only a node with no geometry and no children is skipped; a node whose children are
            // all skipped is still written, empty.
            if (GeometryIds.Count == 0 && Children.Count == 0)
                return;
            
            CultureInfo customCulture = System.Globalization.CultureInfo.GetCultureInfo("en");

            XmlElement node = doc.CreateElement("node");
            parent.AppendChild(node);
            node.SetAttribute("id", Id);
            node.SetAttribute("name", ColladaDocument.CleanInvalidXmlChars(Name));

            if (Transform != null && !Transform.IsIdentity)
            {
                XmlElement matrix = doc.CreateElement("matrix");

                // Each row takes one component from BasisX, BasisY, BasisZ and Origin, so the
                // bases become the first three matrix columns and Origin the last. A pure move by
                // (5,0,0) writes 1 0 0 5, then 0 1 0 0, then 0 0 1 0, then 0 0 0 1.
                matrix.InnerText +=
                    Transform.BasisX.X.ToString("0.### ", customCulture) +
                    Transform.BasisY.X.ToString("0.### ", customCulture) +
                    Transform.BasisZ.X.ToString("0.### ", customCulture) +
                    Transform.Origin.X.ToString("0.### ", customCulture);

                matrix.InnerText +=
                   Transform.BasisX.Y.ToString("0.### ", customCulture) +
                   Transform.BasisY.Y.ToString("0.### ", customCulture) +
                   Transform.BasisZ.Y.ToString("0.### ", customCulture) +
                   Transform.Origin.Y.ToString("0.### ", customCulture);

                matrix.InnerText +=
                  Transform.BasisX.Z.ToString("0.### ", customCulture) +
                  Transform.BasisY.Z.ToString("0.### ", customCulture) +
                  Transform.BasisZ.Z.ToString("0.### ", customCulture) +
                  Transform.Origin.Z.ToString("0.### ", customCulture);

                matrix.InnerText += " 0 0 0 1";

                node.AppendChild(matrix);
            }

            foreach (String geoID in GeometryIds)
            {
                XmlElement instance_geometry = doc.CreateElement("instance_geometry");
                instance_geometry.SetAttribute("url", "#" + geoID);
                node.AppendChild(instance_geometry);

                // The binding's symbol is MatId, matching the material attribute Geometry writes
                // on its triangles, and its target is "#" plus MatId plus "-material", the id
                // Material gives its material element.
                if (Document.Geometries[geoID].MatId != "")
                {
                    XmlElement bind_material = doc.CreateElement("bind_material");
                    instance_geometry.AppendChild(bind_material);

                    XmlElement technique_common = doc.CreateElement("technique_common");
                    bind_material.AppendChild(technique_common);

                    XmlElement instance_material = doc.CreateElement("instance_material");

                    instance_material.SetAttribute("target", "#" + Document.Geometries[geoID].MatId + "-material");
                    instance_material.SetAttribute("symbol", Document.Geometries[geoID].MatId);

                    technique_common.AppendChild(instance_material);
                }

            }

            // Children are written inside this node's element, so in COLLADA their matrices apply
            // within this node's transform.
            foreach (Node child in Children)
                child.PreSave(doc, node);

        }
    }
}
