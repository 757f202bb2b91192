/*
 * Collects materials, geometries, visual scenes and image paths in dictionaries keyed by id, then
 * writes them out as one COLLADA 1.4.1 XML file. SaveAs clears the shared XmlDocument and creates
 * the root element, then hands it to PreSave. PreSave appends the asset block and each library in
 * a fixed order, asking every Material, Geometry and VisualScene to append its own XML, before the
 * document is written to disk. The libraries refer to each other by plain "#id" strings, so ids
 * must agree across the dictionaries. CleanInvalidXmlChars is shared with the other classes to
 * strip characters that XML cannot hold from names.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ColladaWriter
{
    public class ColladaDocument
    {
        /// <summary>
        /// Each dictionary is keyed by the id written to the file; Images maps an image id to a
        /// texture path that becomes the init_from content.
        /// </summary>
        public Dictionary<String, Material> Materials { get; set; }
        public Dictionary<String, Geometry> Geometries { get; set; }
        public Dictionary<String, VisualScene> VisualScenes { get; set; }
        public Dictionary<String, String> Images { get; set; }

        public String Filename { get; set; }

        private readonly XmlDocument _document = new XmlDocument();

        public XmlDocument Document { get { return _document; } }

        public ColladaDocument()
        {
            VisualScenes = new Dictionary<string, VisualScene>();
            // The capacities 1000 and 100 only presize the dictionaries; they do not limit how
            // many entries can be added.
            Geometries = new Dictionary<string, Geometry>(1000);
            Materials = new Dictionary<string, Material>(100);
            Images = new Dictionary<string, string>();
        }

        /// <summary>
        /// The first path registered for an id wins, and later calls with the same id are ignored
        /// instead of throwing as Dictionary.Add would.
        /// </summary>
        public void AddImage(String id, String texture_path)
        {
            if (!Images.ContainsKey(id))
                Images.Add(id, texture_path);
        }

        /// <summary>
        /// Writes to whatever Filename holds, and SaveAs sets it, so calling Save after SaveAs
        /// rewrites the same file.
        /// </summary>
        public bool Save()
        {
            return SaveAs(Filename);
        }


        /// <summary>
        /// Rebuilds the XML into the same XmlDocument, emptied first, on every call.
        /// </summary>
        public bool SaveAs(String filename)
        {
            Filename = filename;
            CleanFile();
            // The XmlDocument is reused, so RemoveAll is needed; without it a second save would
            // append a second declaration and a second root, which XmlDocument rejects.
            _document.RemoveAll();

            // The root is created detached, and PreSave appends it after the XML declaration so
            // the declaration comes first.
            XmlElement rootElement = _document.CreateElement("COLLADA");

            PreSave(_document, rootElement);
            // Returns true once the write finishes; a write failure surfaces as an exception from
            // XmlDocument.Save, not as false.
            _document.Save(filename);
            return true;
        }

        private void CleanFile()
        { }

        private void PreSave(XmlDocument doc, XmlElement parent)
        {
            XmlDeclaration node = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(node);

            parent.SetAttribute("version", "1.4.1");
            doc.AppendChild(parent);

            XmlElement asset_element = doc.CreateElement("asset");
            parent.AppendChild(asset_element);

            XmlElement contributor_element = doc.CreateElement("contributor");

            XmlElement authoring_tool_element = doc.CreateElement("authoring_tool");
            authoring_tool_element.InnerText = "Lordero - Revit COLLADA exporter.";
            contributor_element.AppendChild(authoring_tool_element);

            asset_element.AppendChild(contributor_element);

            XmlElement unit_element = doc.CreateElement("unit");
            XmlAttribute name_attr = doc.CreateAttribute("name");
            name_attr.Value = "meter";
            unit_element.Attributes.Append(name_attr);
            XmlAttribute meter_attr = doc.CreateAttribute("meter");
            meter_attr.Value = "1";
            unit_element.Attributes.Append(meter_attr);

            asset_element.AppendChild(unit_element);

            XmlElement up_axis_element = doc.CreateElement("up_axis");
            up_axis_element.InnerText = "Z_UP";
            asset_element.AppendChild(up_axis_element);


            XmlElement images_element = doc.CreateElement("library_images");
            parent.AppendChild(images_element);

            foreach (String id in Images.Keys)
            {

                XmlElement image_element = doc.CreateElement("image");
                image_element.SetAttribute("id", id);

                images_element.AppendChild(image_element);

                XmlElement init_from_element = doc.CreateElement("init_from");
                // InnerXml parses its value as markup, so a bare & in a path would break parsing;
                // wrapping each & in a CDATA section keeps it literal, so "a&b.png" reads back as
                // the text a&b.png.
                init_from_element.InnerXml = Images[id].Replace("&", "<![CDATA[&]]>");
                image_element.AppendChild(init_from_element);


            }


            // Effects are written before materials because each material element points at its
            // effect by "#" plus the material's Id.
            XmlElement effectsElement = doc.CreateElement("library_effects");
            parent.AppendChild(effectsElement);

            foreach (Material mat in Materials.Values)
                mat.PreSaveEffect(doc, effectsElement);

            XmlElement materialsElement = doc.CreateElement("library_materials");
            parent.AppendChild(materialsElement);

            foreach (Material mat in Materials.Values)
                mat.PreSaveMaterial(doc, materialsElement);

            XmlElement geometriesElement = doc.CreateElement("library_geometries");
            parent.AppendChild(geometriesElement);

            foreach (Geometry geo in Geometries.Values)
                geo.PreSave(doc, geometriesElement);

            XmlElement libraryVisualScenesElement= doc.CreateElement("library_visual_scenes");
            parent.AppendChild(libraryVisualScenesElement);

            foreach (VisualScene vscene in VisualScenes.Values)
                vscene.PreSave(doc, libraryVisualScenesElement);

            // One scene element is appended for each visual scene, and each instances its scene by
            // "#" plus its Id.
            foreach (VisualScene vscene in VisualScenes.Values)
            { 
                XmlElement sceneElement = doc.CreateElement("scene");
                parent.AppendChild(sceneElement);

                XmlElement instance_visual_scene = doc.CreateElement("instance_visual_scene");
                instance_visual_scene.SetAttribute("url", "#" + vscene.Id);

                sceneElement.AppendChild(instance_visual_scene);
            }

            parent.SetAttribute("xmlns", "http://www.collada.org/2005/11/COLLADASchema");
        }

        public static String CleanInvalidXmlChars(String text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            // Characters above FFFF are surrogate pairs in a String, so only unpaired surrogates go.
            String re = @"[^\x09\x0A\x0D\x20-\uD7FF\uD800-\uDFFF\uE000-\uFFFD]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            return System.Text.RegularExpressions.Regex.Replace(text, re, "");
        }
    }

}
