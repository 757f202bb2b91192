// Stand-in for Revit's API (Autodesk.Revit.DB): the vector, colour and transform types under
// Revit's names, with only the members that this project calls. The vector math is real.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An immutable point or vector; every operation returns a new one.
    /// </summary>
    public class XYZ
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ operator +(XYZ a, XYZ b)
        {
            return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static XYZ operator -(XYZ a, XYZ b)
        {
            return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public XYZ CrossProduct(XYZ v)
        {
            return new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        public bool IsZeroLength()
        {
            return Length() < 1e-9;
        }

        /// <summary>
        /// A unit vector in the same direction; a zero-length vector is returned as it is.
        /// </summary>
        public XYZ Normalize()
        {
            if (IsZeroLength())
                return this;
            double length = Length();
            return new XYZ(X / length, Y / length, Z / length);
        }

        public XYZ Negate()
        {
            return new XYZ(-X, -Y, -Z);
        }

        private double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }
    }

    /// <summary>
    /// A 2D texture coordinate.
    /// </summary>
    public class UV
    {
        public double U { get; private set; }
        public double V { get; private set; }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }
    }

    /// <summary>
    /// An RGB colour with byte channels.
    /// </summary>
    public class Color
    {
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    /// <summary>
    /// An affine transform: three basis vectors and an origin.
    /// </summary>
    public class Transform
    {
        public XYZ Origin { get; private set; }
        public XYZ BasisX { get; private set; }
        public XYZ BasisY { get; private set; }
        public XYZ BasisZ { get; private set; }

        public static Transform Identity
        {
            get { return CreateTranslation(new XYZ()); }
        }

        public static Transform CreateTranslation(XYZ vector)
        {
            Transform transform = new Transform();
            transform.Origin = vector;
            transform.BasisX = new XYZ(1, 0, 0);
            transform.BasisY = new XYZ(0, 1, 0);
            transform.BasisZ = new XYZ(0, 0, 1);
            return transform;
        }

        public bool IsIdentity
        {
            get
            {
                return Origin.IsZeroLength()
                    && (BasisX - new XYZ(1, 0, 0)).IsZeroLength()
                    && (BasisY - new XYZ(0, 1, 0)).IsZeroLength()
                    && (BasisZ - new XYZ(0, 0, 1)).IsZeroLength();
            }
        }
    }
}
