/*
 * Turns one material into two COLLADA entries. PreSaveEffect writes a phong effect whose id is the
 * material Id, using either a texture sampler or a flat diffuse colour. PreSaveMaterial writes a
 * material whose id is Id plus "-material" and which instances that effect by "#" plus Id.
 * ColladaDocument runs the effect writer for all materials before the material writer, and Node
 * binds any Geometry whose MatId equals this Id to that "-material" id.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace ColladaWriter
{
    public class Material
    {
        public String Id { get; set; }
        public String Name { get; set; }
        private ColladaDocument Document { get; set; }
        /// <summary>
        /// Read only when DiffuseTextureId is empty, and it must then be set, since its channels
        /// are read directly.
        /// </summary>
        public Autodesk.Revit.DB.Color Diffuse { get; set; }
        /// <summary>
        /// Empty means untextured; otherwise it becomes a surface init_from, which COLLADA resolves
        /// to an image id, so it should match an id passed to AddImage.
        /// </summary>
        public String DiffuseTextureId { get; set; }
        /// <summary>
        /// Defaults to 1.0 and is written as the transparency float, so 0.5f is written as "0.5".
        /// </summary>
        public float Transparency { get; set; }


        public Material(ColladaDocument document, String id, String name)
        {
            Document = document;
            Id = id;
            Name = name;
            Transparency = 1.0f;
            DiffuseTextureId = "";


        }

        public void PreSaveEffect(XmlDocument doc, XmlElement parent)
        {
            XmlElement effect = doc.CreateElement("effect");
            parent.AppendChild(effect);
            effect.SetAttribute("id", Id);

            CultureInfo customCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en");

            StringBuilder SB = new StringBuilder(512);
            SB.Append(@"<profile_COMMON>");

            if(DiffuseTextureId != "")
            {
                // The two newparam entries chain together: the sampler's source names the
                // "-surface" param, and the diffuse texture below names the "-sampler" param.
                SB.Append(@"<newparam sid='" + DiffuseTextureId + @"-surface'> <surface type='2D'> <init_from>" + DiffuseTextureId + @"</init_from> </surface> </newparam>");

                SB.Append(@"<newparam sid='" + DiffuseTextureId + @"-sampler'> <sampler2D> <source>" + DiffuseTextureId + @"-surface</source> </sampler2D> </newparam>");
            }

            SB.Append(@"<technique sid='common'>
              <phong>
                <ambient>
                  <color>0.1 0.1 0.1 1</color>
                </ambient>");

            SB.Append("<diffuse>");

            if (DiffuseTextureId != "")
            {
                SB.Append("<texture texture='"+ DiffuseTextureId+ @"-sampler' texcoord='CHANNEL1'/>");
            
            }
            else
            {
                // Revit colour channels are bytes 0 to 255, scaled to 0 to 1; alpha is 1.
                SB.Append(@"<color>" 
                    + (Diffuse.Red / 255f).ToString(customCulture) + @" " 
                    + (Diffuse.Green / 255f).ToString(customCulture) + @" " 
                    + (Diffuse.Blue / 255f).ToString(customCulture) + @" 1</color>");
            
            }

            SB.Append("</diffuse>");
            SB.Append(@"
                <specular>
                  <color>1 1 1 1</color>
                </specular>
                <shininess>
                  <float>10</float>
                </shininess>
                <reflective>
                  <color>0 0 0 1</color>
                </reflective>
                <transparent>
                  <color>1 1 1 1</color>
                </transparent>");

            SB.Append("<transparency> <float>");
            SB.Append(Transparency.ToString(customCulture));
            SB.Append("</float> </transparency>");

            SB.Append(@"
                    </phong>
                    </technique>
                    </profile_COMMON>");

            effect.InnerXml = SB.ToString();
        }

        public void PreSaveMaterial(XmlDocument doc, XmlElement parent)
        {
            XmlElement material = doc.CreateElement("material");
            parent.AppendChild(material);
            material.SetAttribute("id", Id + "-material");
            // The "-material" suffix keeps the material id distinct from the effect id, which is
            // the bare Id.
            material.SetAttribute("name", ColladaDocument.CleanInvalidXmlChars(Name));

            XmlElement instance_effect = doc.CreateElement("instance_effect");
            instance_effect.SetAttribute("url", "#" + Id);

            material.AppendChild(instance_effect);

        }
    }

}
