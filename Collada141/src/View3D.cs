using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
namespace Collada141
{
  /// <summary>
  /// Ribbon availability check; the class name shadows Autodesk.Revit.DB.View3D, so that type must
  /// be written fully qualified here.
  /// </summary>
  class View3D : IExternalCommandAvailability
  {
    public bool IsCommandAvailable(Autodesk.Revit.UI.UIApplication applicationData, Autodesk.Revit.DB.CategorySet selectedCategories)
    {
      Autodesk.Revit.DB.View v = applicationData.ActiveUIDocument?.Document.ActiveView;
      // Only true 3D views enable the command; plans, sections and other view types return false,
      // and so does the case with no document open.
      if (v != null && ViewType.ThreeD == v.ViewType)
      {
        return true;
      }
      return false;
    }

  }
}
