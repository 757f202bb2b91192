/*
 * Runs the add-in the way the host does, through the command and availability classes named in the
 * Collada141.addin manifest in the test output folder. The written .dae is inspected with LINQ to
 * XML. The tests cover a model with a glass pane and a door instance, availability by view type
 * and document, and the failure for an unsaved model.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;
using Xunit;

namespace Collada141.Tests
{
    /// <summary>
    /// The add-in as Revit starts it: through the classes that its manifest names.
    /// </summary>
    public class AddInTests
    {
        /// <summary>
        /// Every element of the written file is in this namespace, so each lookup qualifies its
        /// names with it.
        /// </summary>
        private static readonly XNamespace Ns = "http://www.collada.org/2005/11/COLLADASchema";
        /// <summary>
        /// Shared by every test in the class and built on first use. A manifest or class that
        /// cannot be loaded makes each test fail.
        /// </summary>
        private static readonly AddIn AddIn = new AddIn(Path.Combine(AppContext.BaseDirectory, "Collada141.addin"));

        private static Result Run(Document document, ref String message)
        {
            return AddIn.Command.Execute(new ExternalCommandData(new UIApplication(new UIDocument(document))), ref message, new ElementSet());
        }

        [Fact]
        public void CommandWritesTheViewsElementsInMetresWithTheirMaterials()
        {
            // A new GUID name in the temp folder keeps runs apart. Only the path matters: the
            // command writes the same name with .dae.
            String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rvt");
            Document document = new Document(path);
            Autodesk.Revit.DB.Material glass = new Autodesk.Revit.DB.Material(document, "Glass");
            glass.Color = new Color(0, 0, 255);
            glass.Transparency = 75;
            // The pane is 10 by 1 by 1 ft, so its positions should include 3.048 m and 0.3048 m,
            // which the test expects written as 0.305.
            new Element(document, "Pane", new GeometryElement(Program.Box(new XYZ(), new XYZ(10, 1, 1), glass.Id)));
            // A type must not become a node; the two-name check below confirms it is left out.
            new ElementType(document, "Door type");
            // The door's box is reached only through a GeometryInstance and carries no material.
            new Element(document, "Door", new GeometryElement(new GeometryInstance(
                new GeometryElement(Program.Box(new XYZ(), new XYZ(1, 1, 1), ElementId.InvalidElementId)))));
            document.ActiveView = new View(document, "{3D}", ViewType.ThreeD);

            String message = "";
            Assert.Equal(Result.Succeeded, Run(document, ref message));

            XElement root = XDocument.Load(Path.ChangeExtension(path, ".dae")).Root;
            XElement scene = root.Descendants(Ns + "visual_scene").Single();
            Assert.Equal("{3D}", scene.Attribute("name").Value);
            // Nodes appear in the order their elements were added to the document.
            Assert.Equal(new[] { "Pane", "Door" }, scene.Elements(Ns + "node").Select(n => n.Attribute("name").Value));

            XElement pane = scene.Elements(Ns + "node").First();
            // The url is "#" plus the geometry id. Substring(1) drops the "#" so the
            // "<id>-positions-array" array can be found.
            String paneGeometry = pane.Element(Ns + "instance_geometry").Attribute("url").Value.Substring(1);
            String[] positions = root.Descendants(Ns + "float_array").First(a => a.Attribute("id").Value == paneGeometry + "-positions-array").Value.Split(' ');
            // 10 ft and 1 ft.
            Assert.Contains("3.048", positions);
            Assert.Contains("0.305", positions);
            // No unconverted foot value may remain.
            Assert.DoesNotContain("10", positions);

            String target = pane.Descendants(Ns + "instance_material").Single().Attribute("target").Value;
            XElement material = root.Descendants(Ns + "material").Single();
            Assert.Equal("#" + material.Attribute("id").Value, target);
            Assert.Equal("Glass", material.Attribute("name").Value);
            XElement effect = root.Descendants(Ns + "effect").Single();
            // The test reads the second color in the effect. Blue (0, 0, 255) becomes "0 0 1 1":
            // each channel divided by 255, with alpha 1.
            Assert.Equal("0 0 1 1", effect.Descendants(Ns + "color").ElementAt(1).Value);
            // Revit transparency 75 becomes 1 - 0.75 = 0.25.
            Assert.Equal("0.25", effect.Descendants(Ns + "transparency").Single().Value.Trim());

            XElement door = scene.Elements(Ns + "node").Last();
            Assert.Empty(door.Descendants(Ns + "bind_material"));
            // The door's geometry is written last: one box of six faces with two triangles each
            // gives 12.
            Assert.Equal("12", root.Descendants(Ns + "triangles").Last().Attribute("count").Value);
        }

        [Fact]
        public void CommandIsAvailableInThreeDViewsOnly()
        {
            Document document = new Document("");
            UIApplication application = new UIApplication(new UIDocument(document));
            document.ActiveView = new View(document, "{3D}", ViewType.ThreeD);
            Assert.True(AddIn.Availability.IsCommandAvailable(application, new CategorySet()));
            // The answer follows the active view, so changing it flips the result.
            document.ActiveView = new View(document, "Level 1", ViewType.FloorPlan);
            Assert.False(AddIn.Availability.IsCommandAvailable(application, new CategorySet()));
            // No document open.
            Assert.False(AddIn.Availability.IsCommandAvailable(new UIApplication(null), new CategorySet()));
        }

        [Fact]
        public void UnsavedModelFailsAndAsksToSaveFirst()
        {
            // An empty PathName marks the model as never saved.
            Document document = new Document("");
            document.ActiveView = new View(document, "{3D}", ViewType.ThreeD);
            String message = "";
            Assert.Equal(Result.Failed, Run(document, ref message));
            Assert.Contains("Save the model first", message);
        }
    }
}
