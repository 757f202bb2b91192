/*
 * Holds a triangle mesh for export, with positions, normals and texture coordinates in Vertex
 * objects and triangle corners in Indices. Callers fill Vertices and Indices first. They can then
 * derive normals with CalculateNormals or RecalculateNormals, and box-projected coordinates with
 * GenerateUVsCubic, which reads the normals and so must come after them. MakeDoubleSided adds a
 * reversed copy of every triangle. PreSave writes the mesh as one COLLADA geometry whose position,
 * normal and map sources share a single index, so each corner's attributes come from one Vertex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Autodesk.Revit.DB;
using System.Globalization;
using XYZ = Autodesk.Revit.DB.XYZ;
using UV = Autodesk.Revit.DB.UV;

namespace ColladaWriter
{
    /// <summary>
    /// A single triangle mesh with one optional material; every three entries in Indices form one
    /// triangle that indexes into Vertices.
    /// </summary>
    public class Geometry
    {
        public String Id { get; set; }
        public String Name { get; set; }
        private ColladaDocument Document { get; set; }


        /// <summary>
        /// Empty means no material: PreSave then omits the material attribute, and Node writes no
        /// bind_material for this geometry.
        /// </summary>
        public String MatId { get; set; }

        public List<Vertex> Vertices { get; set; }
        /// <summary>
        /// The count must be a multiple of three, since every method here reads indices three at a
        /// time and would index past the end otherwise.
        /// </summary>
        public List<UInt32> Indices { get; set; }

        public Geometry(ColladaDocument document, String id, String name)
        {
            Document = document;
            Id = id;
            Name = name;
            MatId = "";

            Vertices = new List<Vertex>();
            Indices = new List<UInt32>();

        }

        /// <summary>
        /// Needs every vertex normal set, because Negate is called on each one. Both lists double
        /// in size; a mesh with 3 vertices and the triangle (0,1,2) ends with the triangles (0,2,1)
        /// and (3,4,5).
        /// </summary>
        public void MakeDoubleSided()
        {
            int vc = Vertices.Count;

            // The appended copies keep the normals; the originals, whose winding is reversed
            // below, get them negated.
            for (int i = 0; i < vc; i++)
                Vertices.Add(new Vertex(Vertices[i].Position, Vertices[i].Normal) { Coords = Vertices[i].Coords });

            for (int i = 0; i < vc; i++)
                Vertices[i].Normal = Vertices[i].Normal.Negate();

            int ic = Indices.Count;

            // Each appended index is offset by vc so that it points at the copy of its vertex; the
            // bound ic keeps the loop from reading the entries it appends.
            for (int i = 0; i < ic; i++)
                Indices.Add(Indices[i] + (uint)vc);

            UInt32 tmp = 0;
            // Only the original ic indices are reordered. Each triangle (a,b,c) becomes (a,c,b),
            // which reverses its winding so it faces the way of the negated normals.
            for (int i = 0; i < ic; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        break;
                    case 1:
                        tmp = Indices[i];
                        Indices[i] = Indices[i + 1];
                        break;
                    case 2:
                        Indices[i] = tmp;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills only vertices whose Normal is null and leaves set normals alone. For each such
        /// vertex it scans every triangle, so the cost grows with vertices times triangles. The
        /// result is the normalized sum of the unit face normals of the triangles that use the
        /// vertex.
        /// </summary>
        public void CalculateNormals()
        {
            int vc = Vertices.Count;

            for (int i = 0; i < vc; i++)
            {
                if (Vertices[i].Normal == null)
                {
                    Vertices[i].Normal = new XYZ(0, 0, 0);

                    int ic = Indices.Count;

                    for (int j = 0; j < ic; j += 3)
                    {
                        if (Indices[j] == i || Indices[j + 1] == i || Indices[j + 2] == i)
                        {
                            XYZ P1 = Vertices[(int)Indices[j + 0]].Position;
                            XYZ P2 = Vertices[(int)Indices[j + 1]].Position;
                            XYZ P3 = Vertices[(int)Indices[j + 2]].Position;

                            XYZ V1 = P2 - P1;
                            XYZ V2 = P3 - P1;

                            XYZ N = V1.CrossProduct(V2);

                            // A degenerate triangle, with collinear or repeated corners, has a
                            // zero cross product and adds nothing, so a zero vector is never
                            // normalized here.
                            if (!N.IsZeroLength())
                            {
                                N = N.Normalize();

                                Vertices[i].Normal += N;
                            }
                        }
                    }

                    Vertices[i].Normal = Vertices[i].Normal.Normalize();

                }
            }
        }

        /// <summary>
        /// Overwrites every normal in one pass over the triangles, adding each unit face normal to
        /// all three corners. Each adjacent triangle therefore counts equally whatever its area; a
        /// vertex shared by faces with normals (0,0,1) and (1,0,0) ends with about (0.707,0,0.707).
        /// </summary>
        public void RecalculateNormals()
        {
            int vc = Vertices.Count;

            for (int i = 0; i < vc; i++)
                Vertices[i].Normal = new XYZ(0, 0, 0);


            int ic = Indices.Count;

            int p1, p2, p3;

            for (int i = 0; i < ic; i += 3)
            {
                p1 = (int)Indices[i + 0];
                p2 = (int)Indices[i + 1];
                p3 = (int)Indices[i + 2];

                XYZ P1 = Vertices[p1].Position;
                XYZ P2 = Vertices[p2].Position;
                XYZ P3 = Vertices[p3].Position;

                XYZ V1 = P2 - P1;
                XYZ V2 = P3 - P1;

                XYZ N = V1.CrossProduct(V2);

                if (!N.IsZeroLength())
                {
                    N = N.Normalize();

                    Vertices[p1].Normal += N;
                    Vertices[p2].Normal += N;
                    Vertices[p3].Normal += N;
                }

            }

            for (int i = 0; i < vc; i++)
            {
                if (Vertices[i].Normal != null)
                    Vertices[i].Normal = Vertices[i].Normal.Normalize();
            }

        }


        /// <summary>
        /// Returns the axis-aligned bounds of all positions through min and max, and always returns
        /// 0. With no vertices the starting values survive: min holds float.MaxValue and max holds
        /// float.MinValue on every axis.
        /// </summary>
        public int GetBoundingBox(ref XYZ min, ref XYZ max)
        {
            XYZ pos;

            double x_min = float.MaxValue;
            double y_min = float.MaxValue;
            double z_min = float.MaxValue;
            double x_max = float.MinValue;
            double y_max = float.MinValue;
            double z_max = float.MinValue;

            int vc = Vertices.Count;

            for (int i = 0; i < vc; i++)
            {
                pos = Vertices[i].Position;

                if (pos.X < x_min)
                    x_min = pos.X;

                if (pos.Y < y_min)
                    y_min = pos.Y;

                if (pos.Z < z_min)
                    z_min = pos.Z;

                if (pos.X > x_max)
                    x_max = pos.X;

                if (pos.Y > y_max)
                    y_max = pos.Y;

                if (pos.Z > z_max)
                    z_max = pos.Z;
            }

            min = new XYZ(x_min, y_min, z_min);
            max = new XYZ(x_max, y_max, z_max);

            return 0;
        }

        /// <summary>
        /// Box projection: each vertex is projected onto the plane facing its dominant normal axis,
        /// so normals must already be set. Dividing by the bounding box extent makes the
        /// coordinates span one unit across the mesh. keepDensity replaces the extents with 1, so
        /// coordinates are in model units instead. Returns 0.
        /// </summary>
        public int GenerateUVsCubic(bool keepDensity = false, bool flipHorizontal = false)
        {
            XYZ min = new XYZ();
            XYZ max = new XYZ();

            GetBoundingBox(ref min, ref max);

            double DX = max.X - min.X;
            double DY = max.Y - min.Y;
            double DZ = max.Z - min.Z;

            if (keepDensity)
            {
                const double scale = 1;
                DZ = scale;
                DY = scale;
                DX = scale;
            }



            int vc = Vertices.Count;
            for (int i = 0; i < vc; i++)
            {
                double U = 0;
                double V = 0;

                XYZ pos = Vertices[i].Position;
                XYZ normal = Vertices[i].Normal;

                // A vertex with a zero normal has no dominant axis, so it keeps its previous
                // Coords.
                if (normal.IsZeroLength()) continue;

                // Ties go to X first, then to Z; a normal of (0.6,0,0.6) takes this branch.
                if (Math.Abs(normal.X) >= Math.Abs(normal.Y) && Math.Abs(normal.X) >= Math.Abs(normal.Z))
                {
                    // The sign of the dominant normal component mirrors U on opposite faces. With
                    // normal (-1,0,0), pos.Z - min.Z = 2 and DZ = 4, U is -0.5.
                    U = normal.X / Math.Abs(normal.X) * ((pos.Z - min.Z) / DZ);
                    V = -((pos.Y - min.Y) / DY);
                }
                else if (Math.Abs(normal.Z) >= Math.Abs(normal.Y) && Math.Abs(normal.Z) >= Math.Abs(normal.X))
                {
                    U = -(normal.Z / Math.Abs(normal.Z)) * ((pos.X - min.X) / DX);
                    V = -((pos.Y - min.Y) / DY);
                }
                else if (Math.Abs(normal.Y) >= Math.Abs(normal.Z) && Math.Abs(normal.Y) >= Math.Abs(normal.X))
                {
                    U = normal.Y / Math.Abs(normal.Y) * ((pos.X - min.X) / DX);
                    V = -((pos.Z - min.Z) / DZ);
                }

                // flipHorizontal stores 1 - V instead of V, so V = -0.25 becomes 1.25.
                Vertices[i].Coords = new UV(U, (flipHorizontal) ? 1 - V : V);


            }

            return 0;

        }

        /// <summary>
        /// Builds the mesh content as one string and assigns it to InnerXml, which parses it into
        /// child elements. Every vertex needs a non-null Normal, because each normal component is
        /// formatted.
        /// </summary>
        public void PreSave(XmlDocument doc, XmlElement parent)
        {
            XmlElement geometryElement = doc.CreateElement("geometry");
            parent.AppendChild(geometryElement);
            geometryElement.SetAttribute("id", Id);
            geometryElement.SetAttribute("name", ColladaDocument.CleanInvalidXmlChars(Name));

            XmlElement meshElement = doc.CreateElement("mesh");
            geometryElement.AppendChild(meshElement);

            StringBuilder SB = new StringBuilder(1024);

            SB.Append("<source id='" + Id + "-positions'>");
            // This count is the number of floats, three per vertex, while the accessor count below
            // is the number of vertices.
            SB.Append("<float_array id='" + Id + "-positions-array' count='" + Vertices.Count * 3 + "'>");

            // The "en" culture fixes the decimal separator to a period whatever the machine's
            // culture is, so the values are written as COLLADA floats.
            CultureInfo customCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en");

            // The format "0.### " rounds to at most three decimals and adds the separating space,
            // so 1.23456 is written as "1.235 " and 2.0 as "2 ".
            foreach (Vertex vert in Vertices)
                SB.Append(vert.Position.X.ToString("0.### ", customCulture)
                    + vert.Position.Y.ToString("0.### ", customCulture)
                    + vert.Position.Z.ToString("0.### ", customCulture));

            SB.Append(@"</float_array>
                    <technique_common>");

            SB.Append("<accessor source='#" + Id + "-positions-array' count='" + Vertices.Count + "' stride='3'>");
            SB.Append(@"<param name='X' type='float'/>
                        <param name='Y' type='float'/>
                        <param name='Z' type='float'/>
                        </accessor>
                        </technique_common>
                        </source>");

            SB.Append("<source id='" + Id + "-normals'>");
            SB.Append("<float_array id='" + Id + "-normals-array' count='" + Vertices.Count * 3 + "'>");

            foreach (Vertex vert in Vertices)
                SB.Append(vert.Normal.X.ToString("0.### ", customCulture) + 
                    vert.Normal.Y.ToString("0.### ", customCulture) + 
                    vert.Normal.Z.ToString("0.### ", customCulture));

            SB.Append(@"</float_array>
                    <technique_common>");

            SB.Append("<accessor source='#" + Id + "-normals-array' count='" + Vertices.Count + "' stride='3'>");
            SB.Append(@"<param name='X' type='float'/>
                        <param name='Y' type='float'/>
                        <param name='Z' type='float'/>
                        </accessor>
                        </technique_common>
                        </source>");

            SB.Append("<source id='" + Id + "-map'>");
            SB.Append("<float_array id='" + Id + "-map-array' count='" + Vertices.Count * 2 + "'>");

            foreach (Vertex vert in Vertices)
                SB.Append(vert.Coords.U.ToString("0.### ", customCulture) + 
                    vert.Coords.V.ToString("0.### ", customCulture));

            SB.Append(@"</float_array>
                    <technique_common>");

            SB.Append("<accessor source='#" + Id + "-map-array' count='" + Vertices.Count + "' stride='2'>");
            SB.Append(@"<param name='S' type='float'/>
                        <param name='T' type='float'/>
                        </accessor>
                        </technique_common>
                        </source>");

            SB.Append("<vertices id='" + Id + "-vertices'>");
            SB.Append("<input semantic='POSITION' source='#" + Id + "-positions'/>");
            SB.Append("</vertices>");

            // The triangle count is Indices.Count / 3, and the material attribute names the symbol
            // that Node binds to a material.
            SB.Append("<triangles count='" + (Indices.Count / 3) + "' ");

            if (MatId != "")
                SB.Append("material='" + MatId + "'");

            SB.Append(">");

            // All three inputs use offset 0, so each entry in p indexes position, normal and map
            // at once; a corner that needs a different normal or coordinate needs its own Vertex.
            SB.Append("<input semantic='VERTEX' source='#" + Id + "-vertices' offset='0'/>");
            SB.Append("<input semantic='NORMAL' source='#" + Id + "-normals' offset='0'/>");
            SB.Append("<input semantic='TEXCOORD' source='#" + Id + "-map' offset='0' set='0'/>");

            SB.Append("<p>");
            foreach (UInt32 i in Indices)
                SB.Append(" " + i);
            SB.Append(@"</p>
                        </triangles>");

            meshElement.InnerXml = SB.ToString();


        }
    }


    /// <summary>
    /// After the one-argument constructor, Normal is null, which CalculateNormals treats as not yet
    /// computed; Coords starts at (0,0).
    /// </summary>
    public class Vertex
    {
        public XYZ Position { get; set; }
        public XYZ Normal { get; set; }
        public UV Coords { get; set; }

        public Vertex(XYZ position)
        {
            Position = position;
            Normal = null;
            Coords = new UV(0, 0);
        }

        public Vertex(XYZ position, XYZ normal)
        {
            Position = position;
            Normal = normal;
            Coords = new UV(0, 0);
        }
    }
}
