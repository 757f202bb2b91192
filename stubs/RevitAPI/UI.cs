// Stand-in for Revit's API (Autodesk.Revit.UI and .Attributes): the types through which Revit
// starts an add-in's command, with only the members that this project calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    /// <summary>
    /// A command that Revit runs from the ribbon.
    /// </summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref String message, ElementSet elements);
    }

    /// <summary>
    /// Tells Revit whether a command's button is enabled.
    /// </summary>
    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    /// <summary>
    /// What Revit hands a command when it runs it.
    /// </summary>
    public class ExternalCommandData
    {
        public UIApplication Application { get; private set; }

        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }
    }

    /// <summary>
    /// The running Revit session, with the document open in front.
    /// </summary>
    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; private set; }

        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
        }
    }

    /// <summary>
    /// An open document.
    /// </summary>
    public class UIDocument
    {
        public Document Document { get; private set; }

        public UIDocument(Document document)
        {
            Document = document;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        ReadOnly
    }

    /// <summary>
    /// How a command changes the model; Revit requires it on every command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}
