/*
 * Declares one method, Clean, that receives a ColladaDocument and returns a bool.
 */
namespace ColladaWriter
{
    public interface ICleanable
    {
        bool Clean(ColladaDocument doc);
    }
}
