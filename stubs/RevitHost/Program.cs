// Stand-in for Revit itself: builds a small model saved at the path given (none: never saved),
// with a 3D view active, then does what Revit does when the add-in's button is pressed.
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Asks the add-in's availability class, runs its command when it says yes, and prints the
    /// result with the file's path or the command's message.
    /// </summary>
    public static class Program
    {
        public static int Main(String[] args)
        {
            Document document = BuildModel(args.Length > 0 ? args[0] : "");
            AddIn addIn = new AddIn(Path.Combine(AppContext.BaseDirectory, "Collada141.addin"));
            UIApplication application = new UIApplication(new UIDocument(document));
            if (!addIn.Availability.IsCommandAvailable(application, new CategorySet()))
            {
                Console.WriteLine("The command is not available in this view.");
                return 1;
            }

            String message = "";
            Result result = addIn.Command.Execute(new ExternalCommandData(application), ref message, new ElementSet());
            Console.WriteLine(result + ": " + (result == Result.Succeeded ? Path.ChangeExtension(document.PathName, ".dae") : message));
            return result == Result.Succeeded ? 0 : 1;
        }

        /// <summary>
        /// A concrete floor, a glass pane and a door (a family instance of a door type), in feet.
        /// </summary>
        public static Document BuildModel(String pathName)
        {
            Document document = new Document(pathName);
            Material concrete = new Material(document, "Concrete");
            concrete.Color = new Color(160, 160, 150);
            Material glass = new Material(document, "Glass");
            glass.Color = new Color(120, 180, 220);
            glass.Transparency = 60;

            new Element(document, "Floor", new GeometryElement(Box(new XYZ(0, 0, -1), new XYZ(20, 10, 0), concrete.Id)));
            new Element(document, "Window", new GeometryElement(Box(new XYZ(2, 0, 3), new XYZ(6, 0.1, 7), glass.Id)));
            new ElementType(document, "Door 3' x 7'");
            new Element(document, "Door", new GeometryElement(new GeometryInstance(
                new GeometryElement(Box(new XYZ(10, 0, 0), new XYZ(13, 0.2, 7), ElementId.InvalidElementId)))));
            document.ActiveView = new View(document, "{3D}", ViewType.ThreeD);
            return document;
        }

        /// <summary>
        /// A box from min to max: six faces of two outward-wound triangles each.
        /// </summary>
        public static Solid Box(XYZ min, XYZ max, ElementId materialId)
        {
            // Corner i takes max on X, Y and Z where bit 0, 1 and 2 of i is set.
            XYZ[] corners = new XYZ[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new XYZ((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);

            int[,] quads = { { 0, 2, 3, 1 }, { 4, 5, 7, 6 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 4, 6, 2 }, { 1, 3, 7, 5 } };
            Face[] faces = new Face[6];
            for (int f = 0; f < 6; f++)
            {
                XYZ[] vertices = { corners[quads[f, 0]], corners[quads[f, 1]], corners[quads[f, 2]], corners[quads[f, 3]] };
                faces[f] = new Face(new Mesh(vertices, new MeshTriangle(0, 1, 2), new MeshTriangle(0, 2, 3)), materialId);
            }
            return new Solid(faces);
        }
    }
}
