/*
 * Exports the active view as COLLADA. Each element of the view that has geometry and is not a type
 * becomes a scene node. The triangles of every solid face, including faces reached through family
 * instances, go into one geometry per node and material, with positions converted from feet to
 * metres. Execute drives the loop. AddGeometry recurses and appends meshes. GetGeometry finds or
 * creates the geometry for a node and material, and registers each material once in the shared
 * document. Normals are computed only after all of an element's faces have been appended, and the
 * file is saved last, next to the model.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ColladaWriter;

namespace Collada141
{
    /// <summary>
    /// Exports the active view of the active document to a COLLADA file beside the model: one node
    /// per visible element, one geometry per element and material, positions in metres.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class Command : IExternalCommand
    {
        // Revit's lengths are feet; the file declares metres.
        private const double MetresPerFoot = 0.3048;

        public Result Execute(ExternalCommandData commandData, ref String message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            // An unsaved model has an empty PathName, so there is no folder to write beside. The
            // command returns Failed with this message before building anything.
            if (document.PathName == "")
            {
                message = "Save the model first: the COLLADA file is written beside it.";
                return Result.Failed;
            }

            Autodesk.Revit.DB.View view = document.ActiveView;
            ColladaDocument collada = new ColladaDocument();
            // Ids come from Revit element ids, for example view 42 gives "view-42". The view's
            // name becomes the scene name.
            VisualScene scene = new VisualScene(collada, "view-" + view.Id.Value, view.Name);
            collada.VisualScenes.Add(scene.Id, scene);

            // Element types are filtered out. Elements whose geometry is null, such as materials
            // and views, are skipped below.
            foreach (Element element in new FilteredElementCollector(document, view.Id).WhereElementIsNotElementType())
            {
                GeometryElement geometry = element.get_Geometry(new Options { View = view });
                if (geometry == null)
                    continue;

                // A node is made even for an element with no solids. It then has no geometry ids,
                // and the writer leaves such empty nodes out.
                Node node = new Node(collada, "element-" + element.Id.Value, element.Name);
                AddGeometry(collada, document, node, geometry);
                // This runs once per geometry of this node, after all faces are in. Each face adds
                // its own vertices, so normals only average across triangles of the same face.
                foreach (String id in node.GeometryIds)
                    collada.Geometries[id].CalculateNormals();
                scene.Nodes.Add(node);
            }

            // The model's extension is swapped, so house.rvt gives house.dae in the same folder.
            collada.SaveAs(Path.ChangeExtension(document.PathName, ".dae"));
            return Result.Succeeded;
        }

        /// <summary>
        /// Adds the triangles of every solid's faces, family instances' included, to the node's
        /// geometry for the face's material.
        /// </summary>
        private static void AddGeometry(ColladaDocument collada, Document document, Node node, GeometryElement geometry)
        {
            foreach (GeometryObject geometryObject in geometry)
            {
                // An instance's geometry is recursed into with the same node, so its triangles
                // join the element's own. An instance is not a Solid, so the check below then
                // skips it.
                GeometryInstance instance = geometryObject as GeometryInstance;
                if (instance != null)
                    AddGeometry(collada, document, node, instance.GetInstanceGeometry());

                Solid solid = geometryObject as Solid;
                if (solid == null)
                    continue;

                foreach (Face face in solid.Faces)
                {
                    Geometry geo = GetGeometry(collada, document, node, face.MaterialElementId);
                    Mesh mesh = face.Triangulate();
                    // Mesh indices are local to the face's mesh, so each one is shifted by the
                    // geometry's vertex count before this face. For example, after one box face of
                    // 4 vertices, the next face's index 2 becomes 6.
                    uint first = (uint)geo.Vertices.Count;
                    foreach (XYZ p in mesh.Vertices)
                        geo.Vertices.Add(new Vertex(new XYZ(p.X * MetresPerFoot, p.Y * MetresPerFoot, p.Z * MetresPerFoot)));

                    for (int i = 0; i < mesh.NumTriangles; i++)
                    {
                        MeshTriangle triangle = mesh.get_Triangle(i);
                        for (int k = 0; k < 3; k++)
                            geo.Indices.Add(first + triangle.get_Index(k));
                    }
                }
            }
        }

        /// <summary>
        /// The node's geometry for a material, made on first use along with the writer's material.
        /// </summary>
        private static Geometry GetGeometry(ColladaDocument collada, Document document, Node node, ElementId materialId)
        {
            Autodesk.Revit.DB.Material revitMaterial = document.GetElement(materialId) as Autodesk.Revit.DB.Material;
            // A face with no material, or whose id is not a material, gets an empty matId and
            // shares one geometry named "<node id>-geometry". A material face gets an id like
            // "element-5-material-1".
            String matId = revitMaterial == null ? "" : "material-" + materialId.Value;
            String id = node.Id + "-" + (revitMaterial == null ? "geometry" : matId);

            Geometry geo;
            // Lookup is document-wide, but the id contains the node's id, so each geometry belongs
            // to one node and one material.
            if (collada.Geometries.TryGetValue(id, out geo))
                return geo;

            // Several nodes can use the same material, so it is added only once, keyed by matId.
            if (revitMaterial != null && !collada.Materials.ContainsKey(matId))
            {
                ColladaWriter.Material material = new ColladaWriter.Material(collada, matId, revitMaterial.Name);
                // Dividing by 100f keeps the division in floating point: 75 gives 1 - 0.75 = 0.25,
                // where integer division would give 0 and so 1.
                material.Diffuse = revitMaterial.Color;
                // Revit's transparency runs from 0 (opaque) to 100; the writer's 1 is opaque.
                material.Transparency = 1 - revitMaterial.Transparency / 100f;
                collada.Materials.Add(matId, material);
            }

            geo = new Geometry(collada, id, node.Name);
            // An empty MatId makes the writer emit no material binding for this geometry.
            geo.MatId = matId;
            collada.Geometries.Add(id, geo);
            // Recording the id on the node is what lets Execute compute the normals and the writer
            // instance the geometry.
            node.GeometryIds.Add(id);
            return geo;
        }
    }
}
