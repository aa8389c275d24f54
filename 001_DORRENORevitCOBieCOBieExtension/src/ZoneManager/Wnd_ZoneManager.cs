/*
 * Builds a WPF window for grouping Revit rooms and spaces into zones. The constructor creates a
 * ZoneManagerVM from the document and sets it as the data context. If the preview is kept, it also
 * commits two transactions: the first prepares a temporary 3D view, material and floor type, and
 * the second draws one translucent slab per room to show in a PreviewControl. Routed commands and
 * mouse handlers then change the view model's zones. Spaces are dragged as a List<SpaceData> from
 * a source grid onto a zone grid, and each change to a zone raises TopItems so the tree redraws.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    /// <summary>
    /// Interaction logic for Wnd_ZoneManager.xaml
    /// </summary>
    public partial class Wnd_ZoneManager : Window
    {
        /// <summary>
        /// Set together in Grid_MouseLeftButtonDown and read by Grid_MouseMove, so a drag only
        /// starts from the element that got the press.
        /// </summary>
        FrameworkElement _mouseDownSource;
        System.Windows.Point _initialClickPoint;
        public ZoneManagerVM myVM;

        /// <summary>
        /// Each command below that gets a CommandBinding in the constructor runs through an exec_
        /// handler, and its avail_ handler decides when it is enabled.
        /// </summary>
        public RoutedCommand cmdNewZone = new RoutedCommand();
        public RoutedCommand cmdRename = new RoutedCommand();
        public RoutedCommand cmdDelete = new RoutedCommand();
        public RoutedCommand cmdAll = new RoutedCommand();

        public RoutedCommand cmdCatBrowse = new RoutedCommand();

        public RoutedCommand cmdCancel = new RoutedCommand();
        public RoutedCommand cmdSave = new RoutedCommand();
        public RoutedCommand cmdSaveFinish = new RoutedCommand();

        public RoutedCommand cmdRemoveFromZone = new RoutedCommand();

        #region <<Constructors>>
        /// <summary>
        /// The order matters: the view model must exist before AllSpaces is counted, and
        /// ShowPreview must be decided before any transaction starts.
        /// </summary>
        public Wnd_ZoneManager(Document doc)
        {
            InitializeComponent();
            
            //Create the VM and bind to the DataContext
            myVM = new ZoneManagerVM(doc, null);
            // Everything the XAML binds to comes from myVM, so the data context has to be set
            // before the window is shown.
            this.DataContext = myVM;

            //warn if the model is large that this operation could take a while
            if (myVM.AllSpaces.Count > 100)
            {
                // Only models with more than 100 spaces are asked; smaller models always get the
                // preview.
                string sMsg = "This model has a large number of Rooms/Spaces and may take several minutes to generate the Zone Manager preview.  Please select an option below to proceed.";
                TaskDialog td = new TaskDialog("Show Preview?");
                // With cancellation off, the user must pick one of the two links. Only the Skip
                // link turns the preview off; any other result keeps it.
                td.AllowCancellation = false;
                td.MainContent = sMsg;
                td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                td.MainInstruction = "Would you like to skip preview generation?";
                td.TitleAutoPrefix = false;
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Skip Preview", "Do not generate the preview window, allowing the dialog to load faster.");
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Load Preview", "Generate the preview window.  This will take additional load time but will allow visualization of the rooms/spaces on the dialog.");
                TaskDialogResult response = td.Show();
                if (response == TaskDialogResult.CommandLink1)
                    myVM.ShowPreview = false;
            }

            //list of categories to set halftone on when the preview is being calculated
            List<BuiltInCategory> halftoneCats = new List<BuiltInCategory> { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows };

            // The preview branch changes the document in committed transactions, so the view, the
            // material and the floor types it creates stay in the model.
            if (myVM.ShowPreview)
            {
                using Transaction t1 = new Transaction(doc);
                t1.SetName("Temp Mods");
                t1.Start();

                //create a new view to hold the rooms
                View3D idView = View3D.CreateIsometric(doc, new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().Where(x => x.ViewFamily == ViewFamily.ThreeDimensional).First().Id);
                // The view is unlocked and its template cleared so the category and element
                // overrides below can be set on it directly.
                if (idView.IsLocked) idView.Unlock();
                if (idView.ViewTemplateId != ElementId.InvalidElementId) idView.ViewTemplateId = ElementId.InvalidElementId;

                //set the preview window background colors
                idView.SetBackground(ViewDisplayBackground.CreateGradient(
                    new Autodesk.Revit.DB.Color(189, 209, 208), //top
                    new Autodesk.Revit.DB.Color(242, 242, 242), //mid
                    new Autodesk.Revit.DB.Color(165, 165, 165))); //bottom

                //set up the view to display by category
                List<Category> lCats = new List<Category>();
                // Holds the integer category ids already seen, so each category goes into lCats
                // once even when many elements share it.
                List<int> lCatInts = new List<int>();
                // Only categories of non-type elements visible in the new view that allow bound
                // parameters are considered.
                foreach (Element x in new FilteredElementCollector(doc, idView.Id).WhereElementIsNotElementType().
                    Where(x => x.Category != null && x.Category.AllowsBoundParameters))
                {
                    if (!lCatInts.Contains(x.Category.Id.IntegerValue))
                    { lCats.Add(x.Category); lCatInts.Add(x.Category.Id.IntegerValue); }
                }
                OverrideGraphicSettings ogsHalftone = new OverrideGraphicSettings();
                // One settings object is shared by every override: halftone, coarse detail and 70
                // percent surface transparency.
                ogsHalftone.SetHalftone(true); ogsHalftone.SetDetailLevel(ViewDetailLevel.Coarse); ogsHalftone.SetSurfaceTransparency(70);
                foreach (Category c in lCats)
                {
                    // Floors are handled apart from the rest: the category stays visible, and each
                    // existing floor element is halftoned on its own.
                    if (c.Id.IntegerValue != (int)BuiltInCategory.OST_Floors)
                    {
                        // Walls, roofs, doors and windows stay visible but faded; every other
                        // category is hidden, so the green slabs stand out.
                        if (halftoneCats.Contains((BuiltInCategory)c.Id.IntegerValue))
                        {
                            // A category that rejects an override or hiding is skipped silently,
                            // and the loop moves on to the next one.
                            try
                            { idView.SetCategoryOverrides(c.Id, ogsHalftone); }
                            catch { }
                        }
                        else
                        {
                            try
                            { idView.SetCategoryHidden(c.Id, true); }
                            catch { }
                        }
                    }
                    else
                    {
                        try
                        {
                            idView.SetCategoryHidden(c.Id, false);
                            foreach (Element x in new FilteredElementCollector(doc, idView.Id).OfCategoryId(c.Id).WhereElementIsNotElementType())
                                idView.SetElementOverrides(x.Id, ogsHalftone);   //halftone the original floors in the background
                        }
                        catch { }
                    }
                }

                // Shaded display with edges lets the translucent material show its colour in the
                // preview.
                idView.DisplayStyle = DisplayStyle.ShadingWithEdges;

                myVM.PreviewView = idView;

                //create a temp surface of the room
                FloorType slabType = new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>()
                    .Where(x => x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors && FloorHasCompoundStructure(x)).FirstOrDefault();
                
                // GetCompoundStructure returns a copy, so the layers are deleted on one copy that
                // is then set back, leaving layer 0 alone so the slab thickness is the height set.
                if (slabType != null)
                    if (slabType.GetCompoundStructure().LayerCount > 1)
                    {
                        // For example, a type with three layers loses layer 1 twice and ends with
                        // layer 0 alone.
                        CompoundStructure single = slabType.GetCompoundStructure();
                        while (single.LayerCount > 1)
                            single.DeleteLayer(1);
                        slabType.SetCompoundStructure(single);
                    }

                // The material is found by this exact name, so later runs reuse the one created
                // earlier instead of adding another.
                string tempMaterialName = "##COBie Temp Display Material##";
                Material dispMat = new FilteredElementCollector(doc).OfClass(typeof(Material)).Where(x => x.Name == tempMaterialName).Cast<Material>().FirstOrDefault();

                if (dispMat == null)
                {
                    ElementId mtlID = Material.Create(doc, tempMaterialName);
                    dispMat = doc.GetElement(mtlID) as Material;
                }
                // Transparency and colour are reset on every run, even when the material already
                // existed: 60 percent transparent, pure green.
                dispMat.Transparency = 60;
                dispMat.Color = new Autodesk.Revit.DB.Color(0, 255, 0);
                
                // Same copy-edit-set pattern: layer 0 gets the display material, and the copy is
                // written back to the type.
                CompoundStructure cs = slabType.GetCompoundStructure();
                cs.SetMaterialId(0, dispMat.Id);
                slabType.SetCompoundStructure(cs);
                

                // Maps a slab thickness to the floor type that has it, seeded with the base type's
                // current layer-0 width.
                Dictionary<double, FloorType> dHeightGroups = new Dictionary<double, FloorType>
                { { slabType.GetCompoundStructure().GetLayerWidth(0),
                slabType}};


                // The first transaction is committed so the view, material and base type exist
                // before slabs are created against them.
                t1.Commit();

                using (Transaction t2 = new Transaction(doc, "Create Temporary Roofs"))
                {
                    t2.Start();

                    // Failures raised while this transaction creates floors go to
                    // FloorsFailureProcessor rather than the default failure handling.
                    FailureHandlingOptions failureHandlingOptions = t2.GetFailureHandlingOptions();
                    FloorsFailureProcessor preproc = new FloorsFailureProcessor();
                    failureHandlingOptions.SetFailuresPreprocessor(preproc);
                    t2.SetFailureHandlingOptions(failureHandlingOptions);

                    // Only spaces whose view-model data reports a valid outline are tried.
                    foreach (SpaceData room in myVM.AllSpaces.Where(x => x.HasValidOutline))
                    {
                        // Skips IDs that no longer resolve to a spatial element, and skips spaces
                        // with no area.
                        if (!(doc.GetElement(room.ID) is SpatialElement spatial)) continue;
                        if (spatial.Area <= 0) continue;

                        // A failure on one room, whether in boundaries, type duplication or floor
                        // creation, drops only that room; the loop continues.
                        try
                        {
                            //calculate the roof perimeter
                            CurveArray outline = new CurveArray();
                            // Only the first boundary loop returned is used for the slab outline.
                            foreach (Curve y in spatial.GetBoundarySegments(new SpatialElementBoundaryOptions())[0].Select(y => y.GetCurve()))
                                outline.Append(y);

                            // The height is rounded to one decimal in internal units before
                            // grouping. For example, 9.84 and 9.76 both become 9.8 and share one
                            // floor type.
                            double roofHeight = Math.Round(spatial.get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble(), 1);

                            //first height group, apply to all other rooms with the same height
                            if (dHeightGroups.ContainsKey(roofHeight))
                            {
                                //do nothing
                            }
                            else
                            {
                                //create new type with param value
                                FloorType newSlabType = (FloorType)slabType.Duplicate("height " + roofHeight);

                                // The duplicated type gets a layer-0 width equal to the rounded
                                // room height, so the slab is as thick as the room is tall.
                                CompoundStructure cs2 = newSlabType.GetCompoundStructure();
                                cs2.SetLayerWidth(0, roofHeight);
                                newSlabType.SetCompoundStructure(cs2);

                                dHeightGroups.Add(roofHeight, newSlabType);
                            }

                            // The slab goes on the room's own level and is non-structural, built
                            // from that group's type.
                            Floor roof = doc.Create.NewFloor(outline, dHeightGroups[roofHeight], (Level)doc.GetElement(spatial.LevelId), false);
                            // The map ties a room's UniqueId to its slab's ElementId.
                            myVM.RoomRoofMap.Add(spatial.UniqueId, roof.Id);

                            // The slab's height offset is set to its own thickness. The top sits
                            // at the room height above the level, so the slab fills the room's
                            // height.
                            roof.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(dHeightGroups[roofHeight].GetCompoundStructure().GetLayerWidth(0));
                        }
                        catch { }
                    }

                    // The control shows the prepared 3D view, and manipulation is enabled so the
                    // user can orbit and zoom it.
                    PreviewControl pc = new PreviewControl(doc, idView.Id); pc.IsManipulationEnabled = true;
                    t2.Commit();

                    // The control goes into the grid cell, and the preview column is widened to
                    // 380.
                    gd_PreviewControl.Children.Add(pc);
                    col_Preview.Width = new GridLength(380);
                }
            }
            else
            {
                // Without a preview, the preview grid, its splitter and the highlight and isolate
                // controls are collapsed.
                gd_PreviewControl.Visibility = System.Windows.Visibility.Collapsed;
                tb_Highlight.Visibility = System.Windows.Visibility.Collapsed;
                tb_Isolate.Visibility = System.Windows.Visibility.Collapsed;
                gs_Preview.Visibility = System.Windows.Visibility.Collapsed;
            }

            CommandBinding cbNew = new CommandBinding(cmdNewZone, exec_NewZone, avail_Always);
            CommandBinding cbRename = new CommandBinding(cmdRename, exec_Rename, avail_Always);
            // Delete is the only bound command with a condition: it needs at least one selected
            // zone.
            CommandBinding cbDelete = new CommandBinding(cmdDelete, exec_Delete, avail_ZoneSelected);
            CommandBinding cbAll = new CommandBinding(cmdAll, exec_All, avail_Always);

            CommandBinding cbCatBrowse = new CommandBinding(cmdCatBrowse, exec_CatBrowse, avail_Always);

            CommandBinding cbCancel = new CommandBinding(cmdCancel, exec_Cancel, avail_Always);
            CommandBinding cbSave = new CommandBinding(cmdSave, exec_Save, avail_Always);
            CommandBinding cbSaveFinish = new CommandBinding(cmdSaveFinish, exec_SaveFinish, avail_Always);

            CommandBindings.Add(cbNew);
            CommandBindings.Add(cbRename);
            CommandBindings.Add(cbDelete);
            CommandBindings.Add(cbAll);
            CommandBindings.Add(cbCatBrowse);
            CommandBindings.Add(cbCancel);
            CommandBindings.Add(cbSave);
            CommandBindings.Add(cbSaveFinish);

            btn_NewZone.Command = cmdNewZone;
            btn_Delete.Command = cmdDelete;
            btn_All.Command = cmdAll;

            btn_Cancel.Command = cmdCancel;
            btn_Save.Command = cmdSave;
            btn_SaveFinish.Command = cmdSaveFinish;
        }
        #endregion

        #region <<Command Handlers>>

        /// <summary>
        /// Names the new zone with the lowest free number, filling gaps. With "Zone 1" and "Zone 3"
        /// present, idx 1 is taken and idx 2 is free, so "Zone 2" is made.
        /// </summary>
        private void exec_NewZone(object sender, ExecutedRoutedEventArgs e)
        {
            //assign zone a name (ZoneX where X is the next number that is unavailable)
            int idx = 1;
            while (true)
            {
                string zName = "Zone " + idx.ToString();
                // Names are compared by exact, case-sensitive string equality.
                ZoneData zd = myVM.Zones.Where(x => x.Name == zName).FirstOrDefault();

                if (zd == null)
                {
                    zd = new ZoneData(zName, "");
                    // The creator and creation time are stamped from the view model's user and
                    // SharedData.DateTimeFormat.
                    zd.CreatedBy = myVM.CurrentUser;
                    zd.CreatedOn = DateTime.Now.ToString(SharedData.DateTimeFormat);
                    myVM.Zones.Add(zd);
                    break;
                }

                idx++;
            }
        }
        private void exec_Rename(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Rename");
        }
        private void exec_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is removed unless the user answers Yes.
            if (System.Windows.MessageBox.Show("Selected Zones will be permanently deleted, would you like to proceed?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            foreach (ZoneData z in myVM.SelectedZones)
                myVM.Zones.Remove(z);
        }
        private void exec_All(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears every filter at once: both rooms and spaces are shown, there is no level
            // grouping, and assigned spaces show again.
            myVM.RoomOptionValue = ZoneManagerVM.RoomOption.All;
            myVM.GroupByLevel = false;
            myVM.UnassignedOnly = false;
        }
        public void exec_CatBrowse(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Category Browse");
        }
        
        private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            // Writes the zones through the view model; the window stays open.
            myVM.SaveTempData();
            System.Windows.MessageBox.Show("Zones saved to project.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        private void exec_SaveFinish(object sender, ExecutedRoutedEventArgs e)
        {
            // Close raises Window_Closing, which still runs CheckDirty after this save.
            myVM.SaveTempData();
            this.Close();
        }

        #endregion

        #region <<Can Execute Handlers>>
        /// <summary>
        /// Marks the event handled so WPF stops looking for other CanExecute handlers.
        /// </summary>
        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void avail_ZoneSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF queries this again when commands are requeried, so the Delete button follows the
            // zone selection.
            e.CanExecute = myVM.SelectedZones.Count > 0;
            e.Handled = true;
        }

        private void avail_SpaceSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myVM.SelectedSpaces.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when closing may go on. Yes saves first, No discards the changes, and
        /// Cancel returns false to keep the window open.
        /// </summary>
        private bool CheckDirty()
        {
            if (!myVM.Dirty)
                return true;

            string sMsg = "You have made unsaved changes; if you close without saving you will lose these changes.  Would you like to save before proceeding?";
            MessageBoxResult mbr = System.Windows.MessageBox.Show(sMsg, "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            switch (mbr)
            {
                case MessageBoxResult.Yes:
                    // exec_Save ignores its arguments, so nulls are enough. It still shows its
                    // success message before the close goes on.
                    exec_Save(null, null);
                    return true;

                case MessageBoxResult.No:
                    return true;

                case MessageBoxResult.Cancel:
                    return false;

            }

            // Reached only for a result not listed above, and it lets the close go ahead.
            return true;
        }
        #endregion

        #region <<Button Handlers>>
        /// <summary>
        /// Cycles the filter All, then Rooms, then Spaces, then back to All. Any other value is
        /// left unchanged.
        /// </summary>
        private void btn_RoomSwitch_Click(object sender, RoutedEventArgs e)
        {
            switch (myVM.RoomOptionValue)
            {
                case ZoneManagerVM.RoomOption.All:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.Rooms;
                    break;
                case ZoneManagerVM.RoomOption.Rooms:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.Spaces;
                    break;
                case ZoneManagerVM.RoomOption.Spaces:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.All;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region <<Event Handlers>>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the event keeps the window open when the user picks Cancel in CheckDirty.
            if (!CheckDirty())
                e.Cancel = true;
        }
        /// <summary>
        /// A drag starts only with the left button held, over the element that got the press, after
        /// the pointer moves more than 5 units from the press point.
        /// </summary>
        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
                && sender is FrameworkElement src && _mouseDownSource == src &&
                GetMouseDistance(e.GetPosition(this)) > 5)
            {
                // Dragging an unselected item replaces the selection with it; dragging a selected
                // item carries the whole selection.
                if (!myVM.SelectedItems.Contains(src.DataContext))
                {
                    myVM.SelectedItems.Clear();
                    myVM.SelectedItems.Add(src.DataContext);
                }

                List<SpaceData> dragging = myVM.SelectedSpaces;
                // Dragging a level group also brings in every space of that level not already in
                // the list, compared by ID.
                if (src.DataContext is LevelGrouping lg)
                {
                    List<string> spaceIds = dragging.Select(x => x.ID).ToList();
                    dragging.AddRange(lg.Spaces.Where(x => !spaceIds.Contains(x.ID)));
                }

                // The payload is a List<SpaceData>, the type that Grid_DragOver and Grid_Drop
                // check for.
                DragDrop.DoDragDrop(src, dragging, DragDropEffects.Copy);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The zone (or space) clicked in the zones tree becomes the selection that Delete uses.
            myVM.SelectedItems.Clear();
            // NewValue is null when the tree selection is cleared, and then the selection stays
            // empty.
            if (e.NewValue != null)
                myVM.SelectedItems.Add(e.NewValue);
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            // The default is no drop; it is only allowed when the target is a zone and the data is
            // a space list.
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (!(sender is FrameworkElement src) || !(src.DataContext is ZoneData zd) ||
                !e.Data.GetDataPresent(typeof(List<SpaceData>)))
                    return;

                //get list of dropped spaces from the datacontext
                List<SpaceData> dragging = (List<SpaceData>)e.Data.GetData(typeof(List<SpaceData>));
                List<string> targetSpaces = zd.Spaces.Select(x => x.ID).ToList();

                // Copy is allowed if at least one dragged space is not in the zone yet. For a zone
                // holding A and B, dragging A and B gives None, while dragging A and C gives Copy.
                e.Effects = dragging?.FirstOrDefault(x => !targetSpaces.Contains(x.ID)) == null ? DragDropEffects.None : DragDropEffects.Copy;
                e.Handled = true;
        }
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            if (!(sender is FrameworkElement src) || !(src.DataContext is ZoneData zd) ||
                !e.Data.GetDataPresent(typeof(List<SpaceData>)))
                return;

            //get list of dropped spaces from the datacontext
            List<SpaceData> dragging = (List<SpaceData>)e.Data.GetData(typeof(List<SpaceData>));
            // The zone's IDs are taken before adding, so a space already in the zone is never
            // added twice.
            List<string> targetSpaces = zd.Spaces.Select(x => x.ID).ToList();

            //ignore spacedata included in the zone (only process if not)
            if (dragging != null)
                dragging.Where(x => !targetSpaces.Contains(x.ID)).ToList().ForEach(x => zd.Spaces.Add(x));
            // Raised even when nothing was added, so the tree always redraws after a drop.
            myVM.OnPropertyChanged(nameof(myVM.TopItems));
        }

        private void btn_RemoveFromZone_Click(object sender, RoutedEventArgs e)
        {
            // The sender's data context is the space to remove; the zone has to be found by
            // walking up the visual tree.
            if (!(sender is FrameworkElement src) || !(src.DataContext is SpaceData sd))
                return;

            //need to get the zone from parent if child, otherwise use zone
            ZoneData zd = FindZoneData(src);
            if (zd == null)
                return;

            zd.Spaces.Remove(sd);
            myVM.OnPropertyChanged(nameof(myVM.TopItems));
        }

        /// <summary>
        /// Climbs TreeViewItem ancestors, skipping those whose data context is not a ZoneData, such
        /// as space rows. It returns null if no zone item is found above.
        /// </summary>
        private ZoneData FindZoneData(Visual child)
        {
            Visual parent = child;
            ZoneData dataContext;
            do
            {
                parent = FindParent(parent, typeof(TreeViewItem));
                if (parent == null)
                    return null;

                TreeViewItem tvi = (TreeViewItem)parent;
                dataContext = tvi.DataContext as ZoneData;
            }
            while (dataContext == null);

            return dataContext;
        }

        /// <summary>
        /// Walks up VisualTreeHelper parents, not including the child itself. It returns the first
        /// one of the given type, or null at the root.
        /// </summary>
        private Visual FindParent(Visual child, Type typeOfParent)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !typeOfParent.IsInstanceOfType(parent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as Visual;
        }

        /// <summary>
        /// A type counts as having a structure unless GetCompoundStructure throws.
        /// </summary>
        private bool RoofHasCompoundStructure(RoofType rt)
        {
            try
            {
                rt.GetCompoundStructure();
            }
            catch { return false; }

            return true;
        }

        private bool FloorHasCompoundStructure(FloorType ft)
        {
            try
            {
                ft.GetCompoundStructure();
            }
            catch { return false; }

            return true;
        }
        /// <summary>
        /// Does the same as btn_RemoveFromZone_Click, but on a mouse press over a space's text.
        /// </summary>
        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement src) || !(src.DataContext is SpaceData sd))
                return;

            //need to get the zone from parent if child, otherwise use zone
            ZoneData zd = FindZoneData(src);
            if (zd == null)
                return;

            zd.Spaces.Remove(sd);
            myVM.OnPropertyChanged(nameof(myVM.TopItems));
        }
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _mouseDownSource = sender as FrameworkElement;
            // Measured against the window, the same reference Grid_MouseMove uses, so the two
            // points can be compared.
            _initialClickPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Straight-line distance. A move of (3, 4) gives exactly 5, which is not over the
        /// threshold, so no drag starts.
        /// </summary>
        private double GetMouseDistance(System.Windows.Point currentLocation)
        {
            double xDiff = currentLocation.X - _initialClickPoint.X;
            double yDiff = currentLocation.Y - _initialClickPoint.Y;
            return Math.Sqrt((xDiff * xDiff) + (yDiff * yDiff));
        }
        #endregion
    }
}
