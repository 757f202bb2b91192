/*
 * Builds a small COLLADA document by hand with the writer's API and saves it. It creates an image,
 * a textured material and a flat material, two geometries, and a parent node with a translated
 * child in one visual scene. Each object is created against the document and then added to the
 * dictionary keyed by its id. The objects refer to one another only by those ids, through
 * DiffuseTextureId, MatId and GeometryIds.
 */
using System;
using Autodesk.Revit.DB;
using ColladaWriter;

namespace ColladaWriterExample
{
    /// <summary>
    /// Writes a textured, double-sided quad and, under a child node moved 2 m along X, a red,
    /// partly transparent triangle to the .dae path given on the command line.
    /// </summary>
    public static class Program
    {
        public static void Main(String[] args)
        {
            ColladaDocument document = new ColladaDocument();
            document.AddImage("bricks", "bricks.png");

            ColladaWriter.Material bricks = new ColladaWriter.Material(document, "bricks-effect", "Bricks");
            // The texture is named by the id given to AddImage, not by the file name.
            bricks.DiffuseTextureId = "bricks";
            document.Materials.Add(bricks.Id, bricks);

            ColladaWriter.Material red = new ColladaWriter.Material(document, "red-effect", "Red");
            red.Diffuse = new Color(255, 0, 0);
            // On the writer's scale 1 is opaque, so 0.5 is half see-through.
            red.Transparency = 0.5f;
            document.Materials.Add(red.Id, red);

            Geometry quad = new Geometry(document, "quad", "Quad");
            quad.MatId = bricks.Id;
            quad.Vertices.Add(new Vertex(new XYZ(0, 0, 0)));
            quad.Vertices.Add(new Vertex(new XYZ(1, 0, 0)));
            quad.Vertices.Add(new Vertex(new XYZ(1, 1, 0)));
            quad.Vertices.Add(new Vertex(new XYZ(0, 1, 0)));
            // Triangles 0-1-2 and 0-2-3 split the square along its diagonal, both
            // counter-clockwise seen from +Z.
            quad.Indices.AddRange(new UInt32[] { 0, 1, 2, 0, 2, 3 });
            // The order matters. GenerateUVsCubic picks each vertex's projection by its normal, so
            // normals must exist first. MakeDoubleSided then copies vertices with their UVs and
            // reverses the original with negated normals.
            quad.CalculateNormals();
            quad.GenerateUVsCubic();
            quad.MakeDoubleSided();
            document.Geometries.Add(quad.Id, quad);

            Geometry triangle = new Geometry(document, "triangle", "Triangle");
            triangle.MatId = red.Id;
            triangle.Vertices.Add(new Vertex(new XYZ(0, 0, 0)));
            triangle.Vertices.Add(new Vertex(new XYZ(1, 0, 0)));
            triangle.Vertices.Add(new Vertex(new XYZ(0, 0, 1)));
            triangle.Indices.AddRange(new UInt32[] { 0, 1, 2 });
            triangle.CalculateNormals();
            document.Geometries.Add(triangle.Id, triangle);

            Node root = new Node(document, "root", "Root");
            root.GeometryIds.Add(quad.Id);
            Node child = new Node(document, "child", "Child");
            // The triangle keeps its own coordinates. The offset of 2 along X is written as the
            // node's matrix.
            child.Transform = Transform.CreateTranslation(new XYZ(2, 0, 0));
            child.GeometryIds.Add(triangle.Id);
            root.Children.Add(child);

            VisualScene scene = new VisualScene(document, "scene", "Scene");
            scene.Nodes.Add(root);
            document.VisualScenes.Add(scene.Id, scene);

            // The output path is the first command-line argument.
            document.SaveAs(args[0]);
            Console.WriteLine("Wrote " + args[0]);
        }
    }
}
