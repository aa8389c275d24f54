/*
 * Backs a Revit window whose buttons write values into the model's COBie parameters. The identify
 * handler opens a dialog and, inside one transaction, stores each instance's and type's checked
 * state as 1 or 0 in a Yes/No parameter. It collects category and parameter problems and shows
 * them as warnings after commit. The fields handler runs each chosen field through GetElements to
 * pick target elements and SetElemParam to write a computed value, then shows its errors after
 * commit. The zone handler runs the zone manager inside a transaction group that is always rolled
 * back, then saves zones through the shared COBieXS object that the constructor keeps tied to the
 * open document's path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Modify;
using static DORRENO.Revit.COBie.COBieExtension.Settings.Enums;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    public partial class Wnd_Modify {
        /// <summary>
        /// Chooses which elements GetElements collects: non-type instances, element types, or both
        /// together with no type filter.
        /// </summary>
        private enum Heirarchy { Instance, Type, Both }

        /// <summary>
        /// Document that every handler reads from and writes to; assigned once in the constructor.
        /// </summary>
        private readonly Document _revDoc;

        public Wnd_Modify(Document doc)
        {
            InitializeComponent();
            _revDoc = doc;

            // The shared COBieXS is rebuilt only when none exists or it belongs to a document at
            // another path, so reopening the window on the same file reuses the cached object and
            // whatever state it holds.
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != _revDoc.PathName) {
                SharedData.myXS = new COBieXS(doc);
            }

            // Path.GetDirectoryName can throw for some path strings; any exception is swallowed
            // here and ProjectPath keeps its previous value.
            try {
                SharedData.ProjectPath = Path.GetDirectoryName(doc.PathName);
            } catch { /* Don't do anything! */ }
        }

        /// <summary>
        /// Writes the identify dialog's checked state into each element's single mapped Yes/No
        /// parameter, first for instances and then for types, all in one transaction. Progress is
        /// split so each pass fills 50 percent: with 4 instance categories each adds 12.5. Problems
        /// go into three de-duplicated lists that are reported as Revit task dialogs only after the
        /// commit.
        /// </summary>
        private void btn_SelectElems_Click(object sender, System.Windows.RoutedEventArgs e) {
            Dlg_Identify dlg = new Dlg_Identify(_revDoc);
            bool? diaResult = dlg.ShowDialog();
            // A cancelled or closed dialog yields false or null; either one ends the handler
            // before any transaction starts.
            if (!diaResult.HasValue || !diaResult.Value) {
                return;
            }

            // The progress window is modeless and owned by this window, so it stays in front while
            // the loops below run.
            Dlg_Progress dlgProgress = new Dlg_Progress {Owner = this};
            dlgProgress.Show();
            double percentPerCat = 0;
            double percentCompleted = 0;
            dlgProgress.UpdateProgress(percentCompleted, "Initializing");

            // Categories the dialog context associates with the instance-level root parameter.
            var catList = dlg.myContext.GetCatsByParameter("COBie");

            // Both operands are double, so an empty list gives infinity instead of throwing; the
            // loop then runs zero times and never adds it.
            percentPerCat = 50.0 / catList.Count;
            using (Transaction t = new Transaction(_revDoc, "Set COBie Parameters")) {
                t.Start();

                var sheetErrors = new List<String>();
                var instNotFound = new List<String>();
                var storageErrors = new List<String>();

                // Resolves each root parameter to the single model parameter it maps to; these
                // names are used for every lookup below and in the first warning text.
                string singleParamName = SharedData.ParamMap.GetSingleParamName("COBie");
                string singleTypeName = SharedData.ParamMap.GetSingleParamName("COBie.Type");

                foreach (CategoryData cat in catList) {
                    dlgProgress.UpdateProgress(percentCompleted, "Setting Instances for Category: " + cat.CategoryName);
                    // Instances only; element types of the category are handled in the second
                    // pass.
                    IEnumerable<Element> catElems = new FilteredElementCollector(_revDoc).OfCategory(cat.BIC).WhereElementIsNotElementType();

                    if (dlg.myContext.Ungroup) {
                        // With Ungroup set, every group holding one of these elements is dissolved
                        // so its members can be edited. The same group id can be listed many
                        // times, and the null-conditional call skips any id that no longer
                        // resolves to a Group.
                        List<ElementId> grpIds = catElems.Where(x => x.GroupId.IntegerValue != ElementId.InvalidElementId.IntegerValue).Select(x => x.GroupId).ToList();
                        foreach (ElementId grpId in grpIds) {
                            (_revDoc.GetElement(grpId) as Group)?.UngroupMembers();
                        }
                    }
                    else {
                        // Without ungrouping, grouped instances are left out entirely rather than
                        // edited inside their group.
                        catElems = catElems.Where(x => x.GroupId.IntegerValue == ElementId.InvalidElementId.IntegerValue);
                    }

                    // Instances are bucketed by type id so each type's settings are looked up once
                    // per bucket rather than once per instance.
                    foreach (IGrouping<int, Element> g in catElems.GroupBy(x => x.GetTypeId().IntegerValue)) {
                        TypeData curType;
                        if ((int) cat.BIC == -2008150 || (int) cat.BIC == -2008149) {
                            //These categories use the first type for every instance
                            curType = cat.Types[0];
                        }
                        else {
                            // Other categories match the bucket's type id against the category's
                            // type list; no match leaves curType null.
                            curType = cat.Types.FirstOrDefault(x => x.ElemID == g.Key);
                        }

                        if (curType == null) {
                            Element elemType = _revDoc.GetElement(new ElementId(g.Key));

                            // An unmatched type is always skipped; curtain wall panels whose type
                            // is a WallType are skipped silently, and any other miss records the
                            // category once in instNotFound.
                            if (cat.BIC == BuiltInCategory.OST_CurtainWallPanels && elemType is WallType) {
                                continue;
                            }
                            else if (!instNotFound.Contains(cat.CategoryName)) {
                                instNotFound.Add(cat.CategoryName);
                            }

                            continue;
                        }

                        foreach (Element inst in g) {
                            // Looks up the mapped instance parameter by name; a missing one means
                            // it is not bound to this category, which is recorded once per
                            // category.
                            Parameter p = inst.LookupParameter(singleParamName);
                            if (p == null) {
                                if (!sheetErrors.Contains(cat.CategoryName)) {
                                    sheetErrors.Add(cat.CategoryName);
                                }
                            }
                            else {
                                // Finds this instance's saved entry under the matched type by
                                // element id.
                                InstanceData curInst = curType.Instances.FirstOrDefault(x => x.ElemID == inst.Id.IntegerValue);

                                // Only integer-stored parameters are written. Others are listed
                                // once by parameter name and skipped, and read-only ones are
                                // skipped with no message.
                                if (p.StorageType != StorageType.Integer) {
                                    if (!storageErrors.Contains(p.Definition.Name)) {
                                        storageErrors.Add(p.Definition.Name);
                                    }
                                }
                                else if (p.IsReadOnly == false) {
                                    // Stores 1 when the instance was checked in the dialog and 0
                                    // otherwise.
                                    p.Set(curInst.isChecked ? 1 : 0);
                                }
                            }
                        }
                    }
                    // Each finished category moves the bar by its share of the first 50 percent.
                    percentCompleted += percentPerCat;
                }

                // Second pass: categories for the type-level root parameter, reusing the same
                // error lists so one set of warnings covers both passes.
                catList = dlg.myContext.GetCatsByParameter("COBie.Type");

                // Recomputes the share so the type pass fills the remaining 50 percent; e.g. 5
                // type categories add 10 each.
                percentPerCat = 50.0 / catList.Count;
                foreach (CategoryData cat in catList) {
                    dlgProgress.UpdateProgress(percentCompleted, "Setting Types for Category: " + cat.CategoryName);

                    // Element types only; no group filtering is applied in this pass.
                    var catElems = new FilteredElementCollector(_revDoc).OfCategory(cat.BIC).WhereElementIsElementType();
                    foreach (Element eType in catElems) {
                        Parameter p = eType.LookupParameter(singleTypeName);
                        if (p == null) {
                            if (!sheetErrors.Contains(cat.CategoryName)) {
                                sheetErrors.Add(cat.CategoryName);
                            }
                        }
                        else {
                            // Type entries are matched by element id; a type missing from the
                            // settings adds its category once to instNotFound.
                            var curType = cat.Types.FirstOrDefault(x => x.ElemID == eType.Id.IntegerValue);
                            if (curType == null) {
                                if (!instNotFound.Contains(cat.CategoryName)) {
                                    instNotFound.Add(cat.CategoryName);
                                }
                            }
                            else {
                                if (p.StorageType != StorageType.Integer) {
                                    if (!storageErrors.Contains(p.Definition.Name)) {
                                        storageErrors.Add(p.Definition.Name);
                                    }
                                }
                                else if (p.IsReadOnly == false) {
                                    // Writes 1 or 0 from the type's own checked flag.
                                    p.Set(curType.isChecked ? 1 : 0);
                                }
                            }
                        }
                    }

                    percentCompleted += percentPerCat;
                }

                // Commit comes before any warning, so every value set above is kept even when some
                // categories were reported.
                t.Commit();
                // The progress window closes before the modal warnings appear.
                dlgProgress.Close();

                // Each non-empty list gets its own warning dialog, shown in this order: missing
                // parameters, missing types, wrong storage.
                if (sheetErrors.Count > 0) {
                    string catMsg = "Parameter '" + singleParamName + "' and/or '" + singleTypeName + "' was not found in " +
                        "the following categories, please be sure you have run setup prior to modifying and that " +
                        "all custom parameters are mapped to the required categories:\n\n";

                    foreach (string s in sheetErrors)
                        catMsg += s + "\n";
                    // Drops the newline appended after the last category name.
                    catMsg = catMsg.TrimEnd('\n');
                    new Autodesk.Revit.UI.TaskDialog("Parameter Error") {
                        MainInstruction = "Parameter Not Found",
                        MainContent = catMsg,
                        MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning
                    }.Show();
                }

                // Lists categories where a bucket's type or a type element had no entry in the
                // saved settings.
                if (instNotFound.Count > 0) {
                    string classMsg = "One or more types was not found in the settings for the following categories, " +
                        "please contact the program creators for support:\n\n";

                    foreach (string s in instNotFound)
                        classMsg += s + "\n";
                    classMsg = classMsg.TrimEnd('\n');
                    new Autodesk.Revit.UI.TaskDialog("Types Error") {
                        MainInstruction = "Types Not Found",
                        MainContent = classMsg,
                        MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning
                    }.Show();
                }

                // Lists parameter names whose storage was not integer and were therefore left
                // unset.
                if (storageErrors.Count > 0) {
                    string typeMsg = "The following parameters were not Yes/No parameters and were not set:\n\n";

                    foreach (string s in storageErrors)
                        typeMsg += s + "\n";
                    typeMsg = typeMsg.TrimEnd('\n');
                    new Autodesk.Revit.UI.TaskDialog("Parameter Storage Error") {
                        MainInstruction = "Invalid Parameter Storage Type",
                        MainContent = typeMsg,
                        MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning
                    }.Show();
                }

            }

        }

        /// <summary>
        /// Writes computed values into mapped parameters for every field the fields dialog left at
        /// a setting other than None, dispatching on sheet name and then field name. Each branch
        /// gets target elements from GetElements and passes each with its value to SetElemParam,
        /// which appends to the two lists passed by ref. Both lists are shown in error dialogs
        /// after the single transaction commits.
        /// </summary>
        private void btn_ModifyFields_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Returns early when no contact data can be obtained from the shared COBieXS.
            if (SharedData.myXS.GetContactVM(SharedData.ParamMap) == null) {
                return;
            }
            Dlg_Fields dlg = new Dlg_Fields(this._revDoc);
            bool? diaResult = dlg.ShowDialog();
            if (!diaResult.HasValue || !diaResult.Value) {
                return;
            }
            // The transaction is created here but started only after the field list and progress
            // window are ready.
            using (Transaction t = new Transaction(_revDoc, "Update COBie Parameter Values")) {

                Dlg_Progress dlgProgress = new Dlg_Progress {Owner = this};
                dlgProgress.Show();
                double percentPerField = 0;
                double percentCompleted = 0;
                dlgProgress.UpdateProgress(percentCompleted, "Initializing");

                // Fields set to None are dropped; if none remain, percentPerField is infinity and
                // the loop below does not run.
                List<FieldData> fields = dlg.myVM.AllFields.Where(x => x.FieldSetting != FieldData.FieldSettings.None).ToList();
                percentPerField = 100.0 / fields.Count;
                t.Start();

                // SetElemParam receives these as ref paramErrors then ref setErrors, so
                // paramErrors gathers mapping and missing-parameter messages and setErrors gathers
                // storage and set failures.
                var setErrors = new List<String>();
                var paramErrors = new List<String>();

                foreach (FieldData fd in fields) {
                    dlgProgress.UpdateProgress(percentCompleted, "Setting Field: " + fd.SheetName + " / " + fd.FieldName);

                    switch (fd.SheetName) {
                        // Each sheet and field pair has its own value source; a pair not listed
                        // below is skipped, and the progress still advances.
                        case "All":
                            /* If it's in the 'all' list, we know that it's a root params and has a type and instance version. 
                                * So we know that we can add whatever isn't a type to instance and whatever is a type to type
                                */
                            switch (fd.FieldName) {
                                case "CreatedBy":
                                    // Instances receive the selected contact email, filtered to
                                    // blanks on the instance parameter when OnlyBlanks is chosen.
                                    // Types get no blank-name filter here, so for them only the
                                    // OnlyBlanks check inside SetElemParam applies.
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.CreatedBy")) {
                                        SetElemParam(elem, fd, "COBie.CreatedBy", dlg.myVM.SelectedContactEmail, ref paramErrors, ref setErrors);
                                    }
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup)) {
                                        SetElemParam(elem, fd, "COBie.Type.CreatedBy", dlg.myVM.SelectedContactEmail, ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "CreatedOn":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.CreatedOn")) {
                                        // DateTime.Now is read per element, so elements written in
                                        // one run can carry slightly different times, all
                                        // formatted with SharedData.DateTimeFormat.
                                        SetElemParam(elem, fd, "COBie.CreatedOn", DateTime.Now.ToString(SharedData.DateTimeFormat), ref paramErrors, ref setErrors);
                                    }
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup)) {
                                        SetElemParam(elem, fd, "COBie.Type.CreatedOn", DateTime.Now.ToString(SharedData.DateTimeFormat), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "ExtIdentifier":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.ExternalIdentifier")) {
                                        // UseElementID writes the numeric element id as text;
                                        // otherwise the element's UniqueId string is written.
                                        SetElemParam(elem, fd, "COBie.ExternalIdentifier", dlg.myVM.UseElementID ? elem.Id.IntegerValue.ToString() : elem.UniqueId, ref paramErrors, ref setErrors);
                                    }
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.ExternalIdentifier")) {
                                        SetElemParam(elem, fd, "COBie.Type.ExternalIdentifier", dlg.myVM.UseElementID ? elem.Id.IntegerValue.ToString() : elem.UniqueId, ref paramErrors, ref setErrors);
                                    }
                                    break;
                            }
                            break;
                        case "Facility":
                            switch (fd.FieldName) {
                                case "Name":
                                    // Facility fields go to the single ProjectInformation element,
                                    // copying its building name here and its project name for
                                    // ProjectName.
                                    SetElemParam(_revDoc.ProjectInformation, fd, "COBie.Facility.Name", _revDoc.ProjectInformation.BuildingName, ref paramErrors, ref setErrors);
                                    break;
                                case "ProjectName":
                                    SetElemParam(_revDoc.ProjectInformation, fd, "COBie.Facility.ProjectName", _revDoc.ProjectInformation.Name, ref paramErrors, ref setErrors);
                                    break;
                            }
                            break;
                        case "Floor":
                            switch (fd.FieldName) {
                                case "Elevation":
                                    // Only Level elements are kept; the elevation is passed as a
                                    // boxed double, so SetElemParam can write it only to a
                                    // double-stored parameter.
                                    foreach (Level lvl in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Floor.Elevation").OfType<Level>()) {
                                        SetElemParam(lvl, fd, "COBie.Floor.Elevation", lvl.Elevation, ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Name":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Floor.Name")) {
                                        // Floor name is the element's own Name.
                                        SetElemParam(elem, fd, "COBie.Floor.Name", elem.Name, ref paramErrors, ref setErrors);
                                    }
                                    break;
                            }
                            break;
                        case "Space":
                            switch (fd.FieldName) {
                                case "Name":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Space.Name")) {
                                        SetElemParam(elem, fd, "COBie.Space.Name", SharedData.GetExportName(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "GrossArea":
                                    // Gross and net area both write SpatialElement.Area; elements
                                    // that are not spatial are dropped by OfType.
                                    foreach (SpatialElement elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Space.GrossArea").OfType<SpatialElement>()) {
                                        SetElemParam(elem, fd, "COBie.Space.GrossArea", elem.Area, ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "NetArea":
                                    foreach (SpatialElement elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Space.NetArea").OfType<SpatialElement>()) {
                                        SetElemParam(elem, fd, "COBie.Space.NetArea", elem.Area, ref paramErrors, ref setErrors);
                                    }
                                    break;
                            }
                            break;
                        case "Type":
                            switch (fd.FieldName) {
                                case "Name":
                                    // Name, category and description values come from the
                                    // SharedData export helpers, computed per type element.
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.Name")) {
                                        SetElemParam(elem, fd, "COBie.Type.Name", SharedData.GetExportName(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Category":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.Cateogry")) {
                                        SetElemParam(elem, fd, "COBie.Type.Category", SharedData.GetExportCategory(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Description":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.Description")) {
                                        SetElemParam(elem, fd, "COBie.Type.Description", SharedData.GetExportDescription(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Manufacturer":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.Manufacturer")) {
                                        // Manufacturer and model number are read as strings from
                                        // built-in type parameters.
                                        SetElemParam(elem, fd, "COBie.Type.Manufacturer", elem.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString(), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "ModelNumber":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.ModelNumber")) {
                                        SetElemParam(elem, fd, "COBie.Type.ModelNumber", elem.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString(), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "ReplacementCost":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Type.ReplacementCost")) {
                                        // Replacement cost is read as a double, so it can be
                                        // written only to a double-stored target.
                                        SetElemParam(elem, fd, "COBie.Type.ReplacementCost", elem.get_Parameter(BuiltInParameter.ALL_MODEL_COST).AsDouble(), ref paramErrors, ref setErrors);
                                    }
                                    break;
                            }
                            break;
                        case "Component":
                            switch (fd.FieldName) {
                                case "Name":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Component.Name")) {
                                        SetElemParam(elem, fd, "COBie.Component.Name", SharedData.GetExportName(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Space":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.Component.Space")) {
                                        // Component space receives whatever space name
                                        // SharedData.GetSpaceName computes for each instance.
                                        SetElemParam(elem, fd, "COBie.Component.Space", SharedData.GetSpaceName(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                            }
                            break;
                        case "System":
                            switch (fd.FieldName) {
                                case "Name":
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.System.Name")) {
                                        SetElemParam(elem, fd, "COBie.System.Name", SharedData.GetExportName(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                    }
                                    break;
                                case "Category":
                                    // System category is skipped entirely when the general
                                    // settings choose to leave it blank.
                                    if (SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.General.SystemCategoryOption != SystemCategoryOptions.LeaveBlank) {
                                        foreach (Element elem in GetElements(fd, Heirarchy.Instance, dlg.myVM.COBieElementsOnly, dlg.myVM.Ungroup, "COBie.System.Category")) {
                                            SetElemParam(elem, fd, "COBie.System.Category", SharedData.GetExportSystemCategory(elem, SharedData.myXS, SharedData.ParamMap), ref paramErrors, ref setErrors);
                                        }
                                    }
                                    break;
                            }
                            break;
                    }

                    // Each field adds an equal share; with 4 fields the bar moves 25 percent per
                    // field.
                    percentCompleted += percentPerField;
                }

                // Commit happens before errors are shown, so values that were set are kept.
                t.Commit();
                dlgProgress.Close();

                if (paramErrors.Count > 0) {
                    // Mapping and missing-parameter problems are shown in a modal list, one item
                    // per message.
                    var errMsg = new Dlg_ErrorList("For the indicated category below, the parameters " +
                        "listed are either not an existing type or instance parameter, depending on the specific " +
                        "COBie data. Please check the following:\n" +
                        "You have properly run the COBie Extension Setup.\n" +
                        "All the parameters in Parameter Mapping are spelled correctly.\n" +
                        "You have not listed an instance parameter in a type field, or vice-versa, in Parameter Mapping.\n" +
                        "You have assigned your custom mapped parameter to the proper Revit categories.");

                    foreach (string item in paramErrors) {
                        errMsg.Items.Add(item);
                    }

                    errMsg.ShowDialog();
                }

                // Storage mismatches and exceptions from Set are shown in a second modal list
                // after the first closes.
                if (setErrors.Count > 0) {
                    var errMsg = new Dlg_ErrorList("The parameters listed below could not be properly set on " +
                        "the associated objects.");

                    foreach (string item in setErrors) {
                        errMsg.Items.Add(item);
                    }

                    errMsg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Opens the zone manager only when a reference manager exists and the current Revit user
        /// has a contact. Edits the dialog makes to the document are discarded by rolling back a
        /// transaction group, and zone data is persisted through COBieXS.SaveZones instead.
        /// </summary>
        private void btn_ZoneManager_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (SharedData.myXS.GetRefMgr(SharedData.ParamMap) == null) {
                return;
            }
            // The current Revit username is mapped to a contact reference, whose email must match
            // a stored contact.
            ContactReference userRef = SharedData.myXS.GetRefMgr(SharedData.ParamMap).GetReference(_revDoc.Application.Username);
            if (userRef == null || SharedData.myXS.GetContactVM(SharedData.ParamMap).Contacts.Where(x => x.EmailText == userRef.ContactEmail).FirstOrDefault() == null) {
                System.Windows.MessageBox.Show("You have not created a contact for the current user.  Before creating zones the current user must have a contact " +
                    "defined.  You can define a contact in the 'Setup' dialog.", 
                    "No Contact", 
                    System.Windows.MessageBoxButton.OK, 
                    System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            // The group wraps every transaction the zone manager commits while open, so one
            // RollBack undoes all of them.
            using (TransactionGroup tg = new TransactionGroup(_revDoc, "temp")) {
                tg.Start();

                Wnd_ZoneManager diaZones = new Wnd_ZoneManager(_revDoc);
                bool saveChanges = diaZones.ShowDialog() ?? false;
                // Rolled back in both outcomes; whatever the dialog did to the document is undone
                // before saving.
                tg.RollBack();

                Exception errEx = null;

                // On accept, temporary data is captured and then saved; on cancel, zones are still
                // saved when temporary save data already exists.
                if (saveChanges) {
                    diaZones.myVM.SaveTempData();
                    errEx = SharedData.myXS.SaveZones(diaZones.myVM);
                }
                else if (diaZones.myVM.TempSaveData != null) {
                    errEx = SharedData.myXS.SaveZones(diaZones.myVM);
                }

                if (errEx != null) {
                    // SaveZones reports failure by returning the exception, which is shown in full
                    // through its string form.
                    System.Windows.MessageBox.Show("Failed to save zones:\n\n" + errEx, "Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void btn_Help_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Opens the help page through the shell's default handler.
            Process.Start("http://www.docs-portal.example/cobieextension/help/index.html");
        }

        private void btn_Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Result seen by whoever called ShowDialog on this window.
            this.DialogResult = false;
            this.Close();
        }

        private void btn_Finish_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Result seen by the caller as an accepted window.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Collects the elements a field's values go to. It finds the field's parameter mapping,
        /// gathers elements of the mapped categories at the requested level, and optionally keeps
        /// only exportable ones. It then ungroups or drops grouped elements, and with OnlyBlanks
        /// plus a parameter name keeps only elements whose parameter is blank.
        /// </summary>
        private List<Element> GetElements(FieldData fd, Heirarchy objs, bool COBieOnly, bool UnGroup, string blankParamName = "") {
            List<BuiltInCategory> bics;
            // All-sheet fields have both an instance and a type mapping for one column; a root
            // parameter name containing "type" in any case picks the type mapping, e.g.
            // "COBie.Type.CreatedBy" for Type and "COBie.CreatedBy" otherwise.
            if (fd.SheetName == "All") {
                if (objs == Heirarchy.Type) {
                    bics = SharedData.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName.ToLower().Contains("type") && x.COBieColumn == fd.FieldName).BICategories;
                }
                else {
                    bics = SharedData.ParamMap.Mappings.FirstOrDefault(x => !x.RootParameterName.ToLower().Contains("type") && x.COBieColumn == fd.FieldName).BICategories;
                }
            }
            else {
                // Other sheets match mapping sheet and column to the field directly.
                bics = SharedData.ParamMap.Mappings.FirstOrDefault(x => x.COBieSheet == fd.SheetName && x.COBieColumn == fd.FieldName).BICategories;
            }

            var rtnList = new List<Element>();

            // Each category is collected with a fresh collector that is disposed once its elements
            // are copied into the list.
            switch (objs) {
                case Heirarchy.Both:
                    foreach (BuiltInCategory b in bics) {
                        using (var fec = new FilteredElementCollector(_revDoc)) {
                            rtnList.AddRange(fec.OfCategory(b).ToElements());
                        }
                    }
                    break;
                case Heirarchy.Instance:
                    foreach (BuiltInCategory b in bics) {
                        using (var fec = new FilteredElementCollector(_revDoc)) {
                            rtnList.AddRange(fec.OfCategory(b).WhereElementIsNotElementType().ToElements());
                        }
                    }
                    break;
                case Heirarchy.Type:
                    foreach (BuiltInCategory b in bics) {
                        using (var fec = new FilteredElementCollector(_revDoc)) {
                            rtnList.AddRange(fec.OfCategory(b).WhereElementIsElementType().ToElements());
                        }
                    }
                    break;
            }

            if (COBieOnly) {
                // Keeps only elements that SharedData.ShouldElementExport accepts under the
                // current shared settings.
                rtnList = rtnList.Where(x => SharedData.ShouldElementExport(x, SharedData.myXS, SharedData.ParamMap, true)).ToList();
            }

            if (UnGroup) {
                // Same rule as the identify pass: dissolve groups holding listed elements when
                // ungrouping, otherwise drop grouped elements.
                List<ElementId> grpIds = rtnList.Where(x => x.GroupId.IntegerValue != ElementId.InvalidElementId.IntegerValue).Select(x => x.GroupId).ToList();
                foreach (ElementId grpId in grpIds) {
                    (_revDoc.GetElement(grpId) as Group)?.UngroupMembers();
                }
            }
            else {
                rtnList = rtnList.Where(x => x.GroupId.IntegerValue == ElementId.InvalidElementId.IntegerValue).ToList();
            }

            // Without a parameter name, or when the field is not OnlyBlanks, all non-null elements
            // are returned.
            if (string.IsNullOrEmpty(blankParamName) || fd.FieldSetting != FieldData.FieldSettings.OnlyBlanks) {
                return rtnList.Where(x => x != null).ToList();
            }

            // Otherwise only elements whose parameter, looked up by the given name as is, reads
            // blank are kept.
            return rtnList.Where(x => x != null && IsParamBlank(x, blankParamName)).ToList();
        }

        /// <summary>
        /// Writes one value to the single model parameter that a root parameter maps to, after
        /// checking the mapping, the parameter's presence and the OnlyBlanks setting. A double goes
        /// to double storage, a string or null goes to string storage, and anything else is
        /// reported. The first ref list gets mapping and lookup messages, the second gets storage
        /// and set failures.
        /// </summary>
        private void SetElemParam(Element elem, FieldData fd, string rootParamName, object newValue, ref List<String> catErrors, ref List<String> paramErrors) {
            // Panel types named "Wall" are skipped with no message.
            if (elem is PanelType && elem.Name == "Wall")
                return;

            // Finds the mapping by exact root parameter name.
            ParameterMapping rootParam = SharedData.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParamName);
            if (rootParam == null) {
                string mappingErr = "There is no mapping for the parameter '" + rootParamName + "'";
                if (!catErrors.Contains(mappingErr)) {
                    catErrors.Add(mappingErr);
                    return;
                }
            }
            else {
                // Only fields flagged as parameters count, and exactly one is required; e.g. a
                // root mapped to two parameters is reported with the count 2.
                List<ParameterMappingField> singParams = rootParam.Fields.Where(x => x.IsParameter).ToList();
                if (singParams.Count != 1) {
                    string mappingErr = "The parameter '" + rootParamName + "' is mapped to " + singParams.Count + " parameters.  Values can only be " +
                        "set through the modify dialog for parameters mapped to one and only one other parameter.";
                    if (!catErrors.Contains(mappingErr)) {
                        catErrors.Add(mappingErr);
                        return;
                    }
                }
                else {
                    // Looks up the mapped name on the element itself, so a type is searched for
                    // type parameters and an instance for its own.
                    Parameter p = elem.LookupParameter(SharedData.ParamMap.GetSingleParamName(rootParamName));

                    bool canSet = true;
                    if (p == null) {
                        // The message names the element's category and whether a type or instance
                        // parameter was expected, and each distinct text is listed once.
                        string paramErr = "The parameter '" + SharedData.ParamMap.GetSingleParamName(rootParamName) + "' is not " +
                            ((elem is ElementType) ? "a type" : "an instance") + " parameter assigned to the " + elem.Category.Name +
                            " category";
                        if (!catErrors.Contains(paramErr)) {
                            catErrors.Add(paramErr);
                        }
                        return;
                    }

                    // With OnlyBlanks, a nonzero double or a non-empty string keeps the existing
                    // value; other storage types go on to the switch.
                    if (fd.FieldSetting == FieldData.FieldSettings.OnlyBlanks) {
                        if (p.StorageType == StorageType.Double && p.AsDouble() != 0) {
                            canSet = false;
                        }
                        else if (p.StorageType == StorageType.String && !string.IsNullOrEmpty(p.AsString())) {
                            canSet = false;
                        }
                    }

                    if (!canSet) {
                        return;
                    }

                    try {
                        switch (p.StorageType) {
                            case StorageType.Double:
                                // The as double? cast succeeds only for a boxed double, so a boxed
                                // int or a string here is reported rather than written.
                                var val = newValue as double?;
                                if (val != null)
                                    p.Set(val.GetValueOrDefault());
                                else {
                                    string paramErr = "Parameter '" + p.Definition.Name + "' is not a length or area parameter and could not be set.";
                                    if (!paramErrors.Contains(paramErr)) {
                                        paramErrors.Add(paramErr);
                                    }
                                }
                                break;
                            case StorageType.String:
                                // A null value clears a text parameter to an empty string.
                                if (newValue == null) {
                                    p.Set(string.Empty);
                                }
                                else if (newValue is string) {
                                    p.Set((string) newValue);
                                }
                                else {
                                    string paramErr = "Parameter '" + p.Definition.Name + "' is not a text parameter and could not be set.";
                                    if (!paramErrors.Contains(paramErr)) {
                                        paramErrors.Add(paramErr);
                                    }
                                }
                                break;
                            default:
                                // Any other storage type, such as integer or element id, is
                                // reported and left unchanged.
                                string storageErr = "Parameter '" + p.Definition.Name + "' is not the correct storage type and could not be set.";
                                if (!paramErrors.Contains(storageErr)) {
                                    paramErrors.Add(storageErr);
                                }
                                break;
                        }
                    }
                    catch (Exception ex) {
                        // Exceptions from Set are added without de-duplication, one message per
                        // failing element, including its id.
                        paramErrors.Add("Failed to set '" + SharedData.ParamMap.GetSingleParamName(rootParamName) +
                            "' for element '" + elem.Id.IntegerValue + " - " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A missing parameter, a null string and an empty string all count as blank.
        /// </summary>
        private bool IsParamBlank(Element e, string paramName) {
            Parameter param = e.LookupParameter(paramName);
            return string.IsNullOrEmpty(param == null ? string.Empty : param.AsString());
        }
    }
}
