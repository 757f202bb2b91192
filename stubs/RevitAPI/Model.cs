// Stand-in for Revit's API (Autodesk.Revit.DB): a model's elements and their geometry under
// Revit's names, with only the members that this project calls and the constructors that let
// the host build a model. It holds the model's data and computes nothing else.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A model: its elements, its active view and the path it was saved at ("" when never saved).
    /// </summary>
    public class Document
    {
        internal List<Element> Elements = new List<Element>();

        public String PathName { get; private set; }
        public View ActiveView { get; set; }

        public Document(String pathName)
        {
            PathName = pathName;
        }

        /// <summary>
        /// The element with that id, or null.
        /// </summary>
        public Element GetElement(ElementId id)
        {
            foreach (Element element in Elements)
            {
                if (element.Id.Value == id.Value)
                    return element;
            }
            return null;
        }
    }

    /// <summary>
    /// An element's number within its document.
    /// </summary>
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public long Value { get; private set; }

        public ElementId(long value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Anything in a model; a new element joins its document and takes the next id.
    /// </summary>
    public class Element
    {
        private readonly GeometryElement _geometry;

        public ElementId Id { get; private set; }
        public String Name { get; private set; }

        public Element(Document document, String name, GeometryElement geometry)
        {
            document.Elements.Add(this);
            Id = new ElementId(document.Elements.Count);
            Name = name;
            _geometry = geometry;
        }

        /// <summary>
        /// The element's geometry, or null when it has none.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            return _geometry;
        }
    }

    /// <summary>
    /// A type that elements are made from (a family's type); it has no place in a view.
    /// </summary>
    public class ElementType : Element
    {
        public ElementType(Document document, String name)
            : base(document, name, null)
        {
        }
    }

    public enum ViewType
    {
        FloorPlan,
        ThreeD
    }

    /// <summary>
    /// A view of the model.
    /// </summary>
    public class View : Element
    {
        public ViewType ViewType { get; private set; }

        public View(Document document, String name, ViewType viewType)
            : base(document, name, null)
        {
            ViewType = viewType;
        }
    }

    /// <summary>
    /// A render material: Transparency runs from 0 (opaque) to 100 (fully see-through).
    /// </summary>
    public class Material : Element
    {
        public Color Color { get; set; }
        public int Transparency { get; set; }

        public Material(Document document, String name)
            : base(document, name, null)
        {
        }
    }

    /// <summary>
    /// The elements of a view; in this stand-in every element is visible in every view.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly List<Element> _elements;

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _elements = new List<Element>(document.Elements);
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _elements.RemoveAll(element => element is ElementType);
            return this;
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// What geometry to compute, and for which view.
    /// </summary>
    public class Options
    {
        public View View { get; set; }
    }

    public class GeometryObject
    {
    }

    /// <summary>
    /// The geometry objects of one element.
    /// </summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        public GeometryElement(params GeometryObject[] objects)
        {
            _objects = new List<GeometryObject>(objects);
        }

        public IEnumerator<GeometryObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A family instance's geometry, held where the instance stands in the model.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _instanceGeometry;

        public GeometryInstance(GeometryElement instanceGeometry)
        {
            _instanceGeometry = instanceGeometry;
        }

        public GeometryElement GetInstanceGeometry()
        {
            return _instanceGeometry;
        }
    }

    public class Solid : GeometryObject
    {
        public List<Face> Faces { get; private set; }

        public Solid(params Face[] faces)
        {
            Faces = new List<Face>(faces);
        }
    }

    /// <summary>
    /// A face of a solid, held already triangulated, with its material (InvalidElementId for none).
    /// </summary>
    public class Face
    {
        private readonly Mesh _mesh;

        public ElementId MaterialElementId { get; private set; }

        public Face(Mesh mesh, ElementId materialElementId)
        {
            _mesh = mesh;
            MaterialElementId = materialElementId;
        }

        public Mesh Triangulate()
        {
            return _mesh;
        }
    }

    /// <summary>
    /// Triangles over a list of vertices.
    /// </summary>
    public class Mesh
    {
        private readonly List<MeshTriangle> _triangles;

        public IList<XYZ> Vertices { get; private set; }

        public int NumTriangles
        {
            get { return _triangles.Count; }
        }

        public Mesh(IList<XYZ> vertices, params MeshTriangle[] triangles)
        {
            Vertices = vertices;
            _triangles = new List<MeshTriangle>(triangles);
        }

        public MeshTriangle get_Triangle(int index)
        {
            return _triangles[index];
        }
    }

    /// <summary>
    /// Three indices into a mesh's vertices.
    /// </summary>
    public class MeshTriangle
    {
        private readonly uint[] _indices;

        public MeshTriangle(uint a, uint b, uint c)
        {
            _indices = new uint[] { a, b, c };
        }

        public uint get_Index(int corner)
        {
            return _indices[corner];
        }
    }

    /// <summary>
    /// The elements selected when a command starts.
    /// </summary>
    public class ElementSet
    {
    }

    /// <summary>
    /// The categories selected when Revit asks whether a command is available.
    /// </summary>
    public class CategorySet
    {
    }
}
