/*
 * Shows a list of validation results in a WPF window and lets the user jump to each result's
 * related elements in the Revit model. The results list is set as the DataContext for the XAML
 * bindings. The stored UIDocument lets the Show handler resolve ids, expand element types into
 * their placed instances, and then select and frame them. Errors in that handler are logged and
 * shown in a Revit task dialog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
    public partial class Dlg_Validation : Window
    {
        //Must store a local copy so that UIDocument is preserved for iteration of exception "show element in model" feature.
        private readonly UIDocument _revitDoc;

        public Dlg_Validation(UIDocument doc, List<ValidationResult> results)
        {
            InitializeComponent();
            _revitDoc = doc;
            this.DataContext = results;
        }

        private void btn_Show_Click(object sender, RoutedEventArgs e)
        {
            // The handler acts only when the clicked button's DataContext is a ValidationResult.
            // Any other sender or context makes the click do nothing.
            if (sender is Button btn && btn.DataContext is ValidationResult val)
            {
                try
                {
                    var elementIds = new List<ElementId>();
                    foreach (ElementId id in val.RelatedElements)
                    {
                        Element element = _revitDoc.Document.GetElement(id);
                        if (element is ElementType)
                        {
                            // A type id is swapped for the ids of the non-type elements in the
                            // type's category whose type id matches. For example, a door type
                            // placed three times adds three instance ids and not the type itself.
                            elementIds.AddRange(
                                new FilteredElementCollector(_revitDoc.Document)
                                    .OfCategoryId(element.Category.Id)
                                    .WhereElementIsNotElementType()
                                    .Where(x => x.GetTypeId().IntegerValue == id.IntegerValue)
                                    .Select(x => x.Id));
                        }
                        else
                        {
                            elementIds.Add(id);
                        }    
                    }
                    // Selection is set before zooming so the same ids are highlighted and framed;
                    // if a type has no placed instances, the list is empty and there is nothing
                    // to show.
                    if (elementIds.Count == 0) return;
                    _revitDoc.Selection.SetElementIds(elementIds);
                    _revitDoc.ShowElements(elementIds);
                }
                catch (Exception exc)
                {
                    // Any exception from the lookup, selection or zoom is logged with its full
                    // text. It is then shown as the expandable detail of a warning dialog, and the
                    // window stays open.
                    SharedData.Log.AddLine("Exception showing element from validation:\r\n" + exc, "Exp", true);
                    var errTaskDialog = new TaskDialog("Autodesk COBie Extension for Revit | Error")
                    {
                        CommonButtons = TaskDialogCommonButtons.Ok,
                        MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                        MainInstruction = "Failed to show element",
                        MainContent = "COBie extension encountered an error trying to show the related elements; please contact the program creators for support.",
                        TitleAutoPrefix = false,
                        ExpandedContent = (exc.ToString())
                    };

                    errTaskDialog.Show();
                }
            }
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Closing only dismisses the window; the model selection set by Show is left as it is.
            Close();
        }
    }
}
