/*
 * Tests the writer directly, without the add-in: a full save, normal calculation, bounding box,
 * cubic UV mapping, double-siding, and the XML that materials and nodes write. Triangles builds a
 * bare geometry from vertices. Written runs a PreSave method against an empty parent in a new
 * XmlDocument so its output can be queried with plain XPath. Saved files are read back with LINQ
 * to XML in the COLLADA namespace.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using ColladaWriter;
using Xunit;
using Material = ColladaWriter.Material;

namespace Collada141.Tests
{
    public class WriterTests
    {
        private static readonly XNamespace Ns = "http://www.collada.org/2005/11/COLLADASchema";

        /// <summary>
        /// No indices are added here; each test adds its own.
        /// </summary>
        private static Geometry Triangles(params Vertex[] vertices)
        {
            Geometry geometry = new Geometry(new ColladaDocument(), "geo", "Geo");
            geometry.Vertices.AddRange(vertices);
            return geometry;
        }

        /// <summary>
        /// The parent is returned, so paths like "node/matrix" start at what PreSave wrote under
        /// it.
        /// </summary>
        private static XmlElement Written(Action<XmlDocument, XmlElement> preSave)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement parent = doc.CreateElement("parent");
            doc.AppendChild(parent);
            preSave(doc, parent);
            return parent;
        }

        [Fact]
        public void SaveWritesEveryLibraryAndCanBeRepeated()
        {
            ColladaDocument document = new ColladaDocument();
            // The ampersand checks escaping. The second image with the same id is expected to
            // leave only "a&b.png" written.
            document.AddImage("img", "a&b.png");
            document.AddImage("img", "other.png");
            // U+0001 cannot appear in XML 1.0, so the test expects the written name to be "Mat".
            Material material = new Material(document, "mat", "Mat\u0001");
            material.Diffuse = new Color(0, 0, 0);
            document.Materials.Add(material.Id, material);
            Geometry geometry = new Geometry(document, "geo", "Geo");
            XYZ up = new XYZ(0, 0, 1);
            geometry.Vertices.AddRange(new[] { new Vertex(new XYZ(), up), new Vertex(new XYZ(1, 0, 0), up), new Vertex(new XYZ(0, 1, 0), up) });
            geometry.Indices.AddRange(new UInt32[] { 0, 1, 2 });
            document.Geometries.Add(geometry.Id, geometry);
            Node node = new Node(document, "node", "Node");
            node.GeometryIds.Add(geometry.Id);
            VisualScene scene = new VisualScene(document, "scene", "Scene");
            scene.Nodes.Add(node);
            document.VisualScenes.Add(scene.Id, scene);

            String first = Path.GetTempFileName();
            String second = Path.GetTempFileName();
            // Save writes to Filename and SaveAs to a new path. Equal text shows that saving again
            // gives the same output.
            document.Filename = first;
            document.Save();
            document.SaveAs(second);
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));

            XElement root = XDocument.Load(second).Root;
            Assert.Equal(Ns + "COLLADA", root.Name);
            Assert.Equal("1.4.1", root.Attribute("version").Value);
            // The libraries must come in this order, after asset and before scene.
            Assert.Equal(new[] { "asset", "library_images", "library_effects", "library_materials", "library_geometries", "library_visual_scenes", "scene" },
                root.Elements().Select(e => e.Name.LocalName));
            XElement asset = root.Element(Ns + "asset");
            Assert.NotEmpty(asset.Element(Ns + "contributor").Element(Ns + "authoring_tool").Value);
            Assert.Equal("1", asset.Element(Ns + "unit").Attribute("meter").Value);
            Assert.Equal("Z_UP", asset.Element(Ns + "up_axis").Value);
            Assert.Equal("a&b.png", root.Descendants(Ns + "image").Single().Value);
            Assert.Equal("mat", root.Descendants(Ns + "effect").Single().Attribute("id").Value);
            XElement written = root.Descendants(Ns + "material").Single();
            // The effect takes the given id, the material takes that id plus "-material", and the
            // material points at the effect with "#mat".
            Assert.Equal("mat-material", written.Attribute("id").Value);
            Assert.Equal("Mat", written.Attribute("name").Value);
            Assert.Equal("#mat", written.Element(Ns + "instance_effect").Attribute("url").Value);
            Assert.Equal("0 1 2", root.Descendants(Ns + "p").Single().Value.Trim());
            Assert.Equal("node", root.Descendants(Ns + "visual_scene").Single().Element(Ns + "node").Attribute("id").Value);
            Assert.Equal("#scene", root.Element(Ns + "scene").Element(Ns + "instance_visual_scene").Attribute("url").Value);
        }

        [Fact]
        public void CalculateNormalsFillsOnlyMissingOnesAndRecalculateNormalsRecomputesAll()
        {
            // Vertex 2 already has a normal of (1, 0, 0); the others have none.
            Geometry geometry = Triangles(new Vertex(new XYZ()), new Vertex(new XYZ(1, 0, 0)),
                new Vertex(new XYZ(0, 1, 0), new XYZ(1, 0, 0)), new Vertex(new XYZ(0, 0, 1)));
            // Two faces meet at the edge 0-1; the third triangle has no area and adds nothing.
            geometry.Indices.AddRange(new UInt32[] { 0, 1, 2, 0, 3, 1, 0, 0, 1 });

            // Triangle 0-1-2 has normal (1,0,0)×(0,1,0) = +Z, and 0-3-1 has (0,0,1)×(1,0,0) = +Y.
            // Vertices 0 and 1 average these to (0, √0.5, √0.5). Vertex 2 keeps its given normal,
            // and vertex 3 gets +Y.
            geometry.CalculateNormals();
            double half = Math.Sqrt(0.5);
            AssertXYZ(0, half, half, geometry.Vertices[0].Normal);
            AssertXYZ(0, half, half, geometry.Vertices[1].Normal);
            AssertXYZ(1, 0, 0, geometry.Vertices[2].Normal);
            AssertXYZ(0, 1, 0, geometry.Vertices[3].Normal);

            // Recalculating ignores vertex 2's given normal and gives it its face's +Z.
            geometry.RecalculateNormals();
            AssertXYZ(0, half, half, geometry.Vertices[0].Normal);
            AssertXYZ(0, 0, 1, geometry.Vertices[2].Normal);
        }

        [Fact]
        public void GetBoundingBoxSpansAllPositions()
        {
            XYZ min = null;
            XYZ max = null;
            // Per-axis extremes of (1,-2,3) and (-1,2,0). The null starting values are replaced.
            Triangles(new Vertex(new XYZ(1, -2, 3)), new Vertex(new XYZ(-1, 2, 0))).GetBoundingBox(ref min, ref max);
            AssertXYZ(-1, -2, 0, min);
            AssertXYZ(1, 2, 3, max);
        }

        [Fact]
        public void GenerateUVsCubicProjectsAlongTheDominantNormalAxis()
        {
            // The box runs from the origin to (2, 4, 8); the last vertex has no direction to map by.
            Geometry geometry = Triangles(new Vertex(new XYZ(2, 4, 8), new XYZ(-1, 0.5, 0)),
                new Vertex(new XYZ(1, 2, 0), new XYZ(0, 0, 1)), new Vertex(new XYZ(1, 0, 4), new XYZ(0, 2, 0)),
                new Vertex(new XYZ(), new XYZ()));

            // Vertex 0's normal is largest along X, vertex 1's along Z and vertex 2's along Y, so
            // each is projected for a different axis.
            geometry.GenerateUVsCubic();
            AssertUV(-1, -1, geometry.Vertices[0].Coords);
            AssertUV(-0.5, -0.5, geometry.Vertices[1].Coords);
            AssertUV(0.5, -0.5, geometry.Vertices[2].Coords);
            AssertUV(0, 0, geometry.Vertices[3].Coords);

            // Each of the two optional flags changes the mapping of vertex 1, from (-0.5,-0.5) to
            // (-1,-2) and to (-0.5,1.5).
            geometry.GenerateUVsCubic(true);
            AssertUV(-1, -2, geometry.Vertices[1].Coords);

            geometry.GenerateUVsCubic(false, true);
            AssertUV(-0.5, 1.5, geometry.Vertices[1].Coords);
        }

        [Fact]
        public void MakeDoubleSidedAddsACopyAndReversesTheOriginalWithNegatedNormals()
        {
            Geometry geometry = Triangles(new Vertex(new XYZ()), new Vertex(new XYZ(1, 0, 0)), new Vertex(new XYZ(0, 1, 0)));
            geometry.Indices.AddRange(new UInt32[] { 0, 1, 2 });
            geometry.CalculateNormals();
            geometry.Vertices[1].Coords = new UV(0.25, 0.5);

            // The original triangle is reversed with negated normals; a copy keeps the first
            // winding and normals.
            geometry.MakeDoubleSided();

            // The original triangle becomes 0-2-1, and copies 3 to 5 follow in the original order.
            Assert.Equal(new UInt32[] { 0, 2, 1, 3, 4, 5 }, geometry.Indices);
            Assert.Equal(6, geometry.Vertices.Count);
            AssertXYZ(0, 0, -1, geometry.Vertices[1].Normal);
            AssertXYZ(0, 0, 1, geometry.Vertices[4].Normal);
            // A copy shares the same Position object and carries the original's UV.
            Assert.Same(geometry.Vertices[1].Position, geometry.Vertices[4].Position);
            AssertUV(0.25, 0.5, geometry.Vertices[4].Coords);
        }

        [Fact]
        public void FlatEffectWritesAFourNumberColourAndTheTransparency()
        {
            Material material = new Material(new ColladaDocument(), "mat", "Mat");
            material.Diffuse = new Color(255, 51, 0);
            material.Transparency = 0.25f;

            // Diffuse (255, 51, 0) is expected as "1 0.2 0 1", each channel over 255 with alpha 1.
            // Transparency is written as given.
            XmlElement effect = Written(material.PreSaveEffect);

            // Without a texture, no sampler parameters are written.
            Assert.Null(effect.SelectSingleNode("//newparam"));
            Assert.Equal("1 0.2 0 1", effect.SelectSingleNode("//diffuse/color").InnerText);
            Assert.Equal("0.25", effect.SelectSingleNode("//transparency/float").InnerText);
        }

        [Fact]
        public void TexturedEffectSamplesTheImage()
        {
            Material material = new Material(new ColladaDocument(), "mat", "Mat");
            material.DiffuseTextureId = "img";

            XmlElement effect = Written(material.PreSaveEffect);

            // The image id feeds a "<id>-surface" parameter, which a "<id>-sampler" parameter
            // sources. Diffuse names the sampler and has no colour.
            Assert.Equal("img", effect.SelectSingleNode("//newparam[@sid='img-surface']/surface/init_from").InnerText);
            Assert.Equal("img-surface", effect.SelectSingleNode("//newparam[@sid='img-sampler']/sampler2D/source").InnerText);
            Assert.Equal("img-sampler", effect.SelectSingleNode("//diffuse/texture/@texture").Value);
            Assert.Null(effect.SelectSingleNode("//diffuse/color"));
        }

        [Fact]
        public void NodeWritesMatricesMaterialBindingsAndChildrenButNotEmptyNodes()
        {
            ColladaDocument document = new ColladaDocument();
            // A geometry with MatId "mat" should bind target "#mat-material" under symbol "mat".
            document.Geometries.Add("bound", new Geometry(document, "bound", "Bound") { MatId = "mat" });
            document.Geometries.Add("plain", new Geometry(document, "plain", "Plain"));
            Node root = new Node(document, "root", "Root");
            // An identity transform is expected to write no matrix.
            root.Transform = Transform.Identity;
            root.GeometryIds.Add("bound");
            Node child = new Node(document, "child", "Child");
            child.Transform = Transform.CreateTranslation(new XYZ(2, 3.5, -4));
            child.GeometryIds.Add("plain");
            root.Children.Add(child);
            // A node with neither geometry nor children is dropped, leaving two node elements.
            root.Children.Add(new Node(document, "empty", "Empty"));

            XmlElement written = Written(root.PreSave);

            Assert.Equal(2, written.SelectNodes("//node").Count);
            Assert.Null(written.SelectSingleNode("node/matrix"));
            XmlElement material = (XmlElement)written.SelectSingleNode("node/instance_geometry[@url='#bound']/bind_material/technique_common/instance_material");
            Assert.Equal("#mat-material", material.GetAttribute("target"));
            Assert.Equal("mat", material.GetAttribute("symbol"));
            // The matrix is written row by row with the translation in the fourth column: 2, 3.5
            // and -4 land in the 4th, 8th and 12th places.
            Assert.Equal(new[] { "1", "0", "0", "2", "0", "1", "0", "3.5", "0", "0", "1", "-4", "0", "0", "0", "1" },
                written.SelectSingleNode("node/node[@id='child']/matrix").InnerText.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            // The plain geometry has no MatId, so it gets no binding.
            Assert.Null(written.SelectSingleNode("node/node/instance_geometry[@url='#plain']/bind_material"));
        }

        private static void AssertXYZ(double x, double y, double z, XYZ actual)
        {
            // Six decimal places absorb the rounding in square roots and divisions.
            Assert.Equal(x, actual.X, 6);
            Assert.Equal(y, actual.Y, 6);
            Assert.Equal(z, actual.Z, 6);
        }

        private static void AssertUV(double u, double v, UV actual)
        {
            Assert.Equal(u, actual.U, 6);
            Assert.Equal(v, actual.V, 6);
        }
    }
}
