/*
 * A WPF dialog that edits one FilterParam in one of two modes: a set of chosen values shown as
 * check boxes or radio buttons, or a lower/upper interval with an include/exclude choice. The
 * constructor runs Init, which loads the current and, where allowed, historic value lists, builds
 * the list items in UpdateContent and shows only the panel for the active mode. Nothing is written
 * back until OK, when SaveContent copies the controls into the same FilterParam; Cancel leaves it
 * untouched. On Loaded the window is moved onto the screen and the wait cursor is cleared, and a
 * native hit-test hook stops the left, right and corner edges from acting as resize handles.
 */
namespace BriraTor.ReportGui.GuiControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;

    using BriraTor.ReportLib;
    using static BriraTor.ReportLib.DbPort;
    using System.Windows.Threading;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Forms;

    public partial class DialogFilterParam : Window
    {
        /// <summary>
        /// Stays false while the constructor fills the controls, so that setting the historic check
        /// box during Init does not run UpdateContent through its Checked handler.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The caller's filter object. SaveContent writes into it only when OK is pressed.
        /// </summary>
        private FilterParam filterParam = null;
        private TimePeriod timePeriod = null;
        /// <summary>
        /// Organisation areas from the caller. GetCurrentSubAreas, GetHistoricSubAreas and
        /// ExistsHistoricSubAreas loop over it with foreach, so it must be non-null for a sub-area
        /// term.
        /// </summary>
        private List<OrgArea> orgAreas = null;
        private List<string> orgAreaNames = new List<string>();
        private List<string> subAreaNames = new List<string>();
        /// <summary>
        /// Value lists for the "now" and "ever" views. Each stays null when the term does not allow
        /// that kind of filtering, and GetListBoxItems then treats it as empty.
        /// </summary>
        private List<string> currentValues = null;
        private List<string> historicValues = null;

        /// <summary>
        /// Used as the list box ItemsSource. It is a plain List, so any later add needs
        /// Items.Refresh before the list box shows it.
        /// </summary>
        private List<MyListBoxItem> currentListBoxItems = new List<MyListBoxItem>();

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out System.Windows.Point pt);

        /// <summary>
        /// The default window procedure, called from WndProc to get the system's own hit-test
        /// result before it is remapped.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg,
            IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// WM_NCHITTEST, the Win32 message that asks which part of the window is under the mouse.
        /// </summary>
        public enum WM
        {
            NCHITTEST = 0x84
        }
        /// <summary>
        /// Standard Win32 hit-test codes. WndProc rewrites the side and corner codes to HTBORDER.
        /// </summary>
        public enum HitTestResult
        {
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18
        }

        /// <summary>
        /// The wait cursor set here is cleared only at the end of PositionWindowBySenderObject,
        /// which runs on Loaded. The owner is dimmed while the dialog is open, and the Closing
        /// handler restores it whether the dialog ends with OK, Cancel or the close box.
        /// </summary>
        public DialogFilterParam(FilterParam fi, TimePeriod timePeriodArg, List<OrgArea> orgAreasArg, List<string> subAreaNamesArg, Window ownerArg)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.InitializeComponent();
            this.Title = Properties.ReportLanguage.WSFILTER_DIALOG_PARAM_TITLE_TEXT;

            this.filterParam = fi;
            this.timePeriod = timePeriodArg;
            this.Owner = ownerArg;
            this.orgAreas = orgAreasArg;
            this.subAreaNames = subAreaNamesArg;

            // Init must run after InitializeComponent, because it reads and changes the named XAML
            // controls, and after the fields above are set.
            this.Init();

            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.title_MouseLeftButtonDown);
            this.Loaded += this.DialogFilterParam_Loaded;

            ownerArg.Opacity = GuiTools.DialogOpacityOff;
            this.Closing += (s, e) => { ownerArg.Opacity = GuiTools.DialogOpacityOn; };
            this.isInitialized = true;
        }

        private void Init()
        {
            // Only the GuiName of each area is collected. FilterGetValueSet receives these names,
            // not the OrgArea objects.
            this.tbName.Text = this.filterParam.GuiName;

            if (this.orgAreas != null)
            {
                foreach (OrgArea oa in this.orgAreas)
                {
                    this.orgAreaNames.Add(oa.GuiName);
                }
            }


            // The order matters: each Init method shows its own panel and collapses the other. If
            // a FilterParam had both terms, the interval panel would win.
            this.InitFilterValues();
            this.InitFilterInterval();

            this.UpdateContent();

            // InitFilterValues makes areaAddValue visible, so it is hidden again here when manual
            // values are not allowed.
            if (!this.filterParam.Term.ManualConfigFiltering)
            {
                this.areaAddValue.Visibility = System.Windows.Visibility.Collapsed;
            }

            // This is only a first position, 100 units up and left of the mouse.
            // PositionWindowBySenderObject starts from it on Loaded and clamps it to the screen.
            WindowStartupLocation = WindowStartupLocation.Manual;
            var deskPoint = Owner.PointToScreen(Mouse.GetPosition(Owner));
            Left = (deskPoint.X - 100);
            Top = (deskPoint.Y - 100);

        }

        /// <summary>
        /// Chooses the current and historic value sources from the term's DbName, turns on the
        /// historic check box only if historic data exists, and picks single-choice radio buttons
        /// or multi-choice check boxes.
        /// </summary>
        private void InitFilterValues()
        {
            if (this.filterParam.FilterValuesTerm == null)
            {
                return;
            }

            this.EnableContentForFilterValues();

            this.showHistoricValuesCheckBox.IsEnabled = false;
            if (this.filterParam.Term.CurrentConfigFiltering)
            {
                this.showHistoricValuesCheckBox.IsEnabled = false;
                if (this.filterParam.ShowHistoricData == false)
                {
                    this.showHistoricValuesCheckBox.IsChecked = false;
                }

                // Organisation and sub-area terms read their lists from the area cache. Any other
                // term asks FilterGetValueSet with the "now" scope.
                if (this.filterParam.Term.DbName == "org_gui_description")
                {
                    this.currentValues = this.GetCurrentOrgAreas();
                }

                else if (this.filterParam.Term.DbName == "subarea_gui_description")
                {
                    this.currentValues = this.GetCurrentSubAreas();
                }
                else
                {
                    this.currentValues = this.filterParam.Term.FilterGetValueSet(
                        this.orgAreaNames, this.subAreaNames, this.timePeriod, "now");
                }
            }
            // The current values must already be loaded at this point, because the org and
            // sub-area historic lists merge them in.
            if (this.filterParam.Term.HistoricConfigFiltering)
            {
                // For terms other than org and sub-area there is no separate check, so it stays
                // true. The null-or-empty test at the end still disables the check box.
                bool historicValuesExist = true;
                if (this.filterParam.Term.DbName == "org_gui_description")
                {
                    this.historicValues = this.GetHistoricOrgAreas();
                    historicValuesExist = ExistsHistoricOrgAreas();
                }
                else if (this.filterParam.Term.DbName == "subarea_gui_description")
                {
                    this.historicValues = this.GetHistoricSubAreas();
                    historicValuesExist = ExistsHistoricSubAreas();
                }
                else
                {
                    this.historicValues = this.filterParam.Term.FilterGetValueSet(
                        this.orgAreaNames, this.subAreaNames, this.timePeriod, "ever");
                }
                if (historicValuesExist)
                {
                    this.showHistoricValuesCheckBox.IsEnabled = true;
                    if (this.filterParam.ShowHistoricData == true)
                    {
                        this.showHistoricValuesCheckBox.IsChecked = true;
                    }
                }
            }

            this.tbValue.IsEnabled = false;
            if (this.filterParam.Term.ManualConfigFiltering)
            {
                this.tbValue.IsEnabled = true;
            }

            // Outside an org-area report, an org-area term allows only one choice. Choose-all is
            // turned off because SelectAll does not apply to a single-selection list.
            if (this.filterParam.Term.DbName == "org_gui_description" && !this.filterParam.IsOrgAreaReport)
            {
                this.lbFilterValues.ItemTemplate = this.Resources["myRadioButtons"] as DataTemplate;
                this.lbFilterValues.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                this.btnChooseAll.IsEnabled = false;
            }
            else
            {
                this.lbFilterValues.ItemTemplate = this.Resources["myCheckBoxes"] as DataTemplate;
                this.lbFilterValues.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
                this.btnChooseAll.IsEnabled = true;
            }

            if (this.historicValues == null || this.historicValues.Count == 0)
            {
                this.showHistoricValuesCheckBox.IsEnabled = false;
            }

            return;
        }


        /// <summary>
        /// Shows the interval panel and loads its fields. Real-valued terms restrict both text
        /// boxes to float characters through GuiTools.IsFloatChar.
        /// </summary>
        private void InitFilterInterval()
        {
            if (this.filterParam.FilterIntervalTerm == null)
            {
                return;
            }

            this.EnableContentForFilterInterval();

            if (this.filterParam.Term.TermDatatype == TermDataType.RealTerm)
            {
                this.tbLowerValue.Update(GuiTools.IsFloatChar);
                this.tbUpperValue.Update(GuiTools.IsFloatChar);
            }

            // rb1 stands for an inclusive interval and rb2 for an exclusive one. SaveContent reads
            // rb1 back in the same way.
            if (this.filterParam.FilterIntervalTerm.Include)
            {
                this.rb1.IsChecked = true;
                this.rb2.IsChecked = false;
            }
            else
            {
                this.rb1.IsChecked = false;
                this.rb2.IsChecked = true;
            }

            this.tbLowerValue.Text = this.filterParam.FilterIntervalTerm.LowerValue;
            this.tbUpperValue.Text = this.filterParam.FilterIntervalTerm.UpperValue;
        }

        /// <summary>
        /// Rebuilds the list items from the chosen value source and scrolls so that the first
        /// preselected item is in view.
        /// </summary>
        private void UpdateContent()
        {
            if (this.filterParam.FilterValuesTerm != null)
            {
                this.currentListBoxItems = this.GetListBoxItems();
                this.lbFilterValues.ItemsSource = this.currentListBoxItems;

                MyListBoxItem selectedItem = null;
                int idx;
                // Each item in Items is the same object as in currentListBoxItems, so setting
                // IsSelected again only confirms the flag. Each item is scrolled to in turn, and
                // the final scroll brings the first selected item back into view.
                foreach (var cli in this.currentListBoxItems.FindAll(v => v.IsSelected == true))
                {
                    idx = this.lbFilterValues.Items.IndexOf(cli);
                    ((MyListBoxItem)this.lbFilterValues.Items[idx]).IsSelected = true;
                    if (selectedItem == null)
                    {
                        selectedItem = (MyListBoxItem)this.lbFilterValues.Items[idx];
                    }
                    this.lbFilterValues.ScrollIntoView(
                        (MyListBoxItem)this.lbFilterValues.Items[idx]);
                }
                if (selectedItem != null)
                {
                    this.lbFilterValues.ScrollIntoView(selectedItem);
                }
            }

            return;
        }

        /// <summary>
        /// Replaces the stored value list with the list box selection and stores the historic
        /// choice and the interval fields. The dialog calls it only from OK.
        /// </summary>
        private void SaveContent()
        {
            if (this.filterParam.FilterValuesTerm != null)
            {
                this.filterParam.FilterValuesTerm.FilterValues.Clear();

                foreach (MyListBoxItem item in this.lbFilterValues.SelectedItems)
                {
                    // A label that appears twice in the list, for example after it was added by
                    // hand a second time, is stored only once.
                    if (this.filterParam.FilterValuesTerm.FilterValues.Find(s => s == item.Label) == null)
                    {
                        this.filterParam.FilterValuesTerm.FilterValues.Add(item.Label);
                    }
                }

                // An indeterminate check box (IsChecked null) leaves ShowHistoricData as it was.
                if (this.showHistoricValuesCheckBox.IsChecked != null)
                {
                    this.filterParam.ShowHistoricData = (bool)this.showHistoricValuesCheckBox.IsChecked;
                }
            }

            if (this.filterParam.FilterIntervalTerm != null)
            {
                if (this.rb1.IsChecked == true)
                {
                    this.filterParam.FilterIntervalTerm.Include = true;
                }
                else
                {
                    this.filterParam.FilterIntervalTerm.Include = false;
                }

                this.filterParam.FilterIntervalTerm.LowerValue = this.tbLowerValue.Text;
                this.filterParam.FilterIntervalTerm.UpperValue = this.tbUpperValue.Text;
            }

            return;
        }


        /// <summary>
        /// Resets only the controls. The FilterParam is not changed unless OK is pressed
        /// afterwards.
        /// </summary>
        private void ClearContent()
        {
            if (this.filterParam.FilterValuesTerm != null)
            {
                this.ChooseNone();
            }

            if (this.filterParam.FilterIntervalTerm != null)
            {
                this.tbLowerValue.Text = "";
                this.tbUpperValue.Text = "";
            }
        }

        /// <summary>
        /// Builds one item per value of the active source, marked selected when it is already in
        /// FilterValues. Stored values missing from the source are appended as selected, so saved
        /// choices never disappear. Example: source [B, A] and FilterValues [A, Z] give B off, A on
        /// and Z on, sorted to A, B, Z.
        /// </summary>
        private List<MyListBoxItem> GetListBoxItems()
        {
            List<string> stringList = null;
            // IsChecked can also be null (indeterminate). Then neither list is chosen and the
            // source is empty, leaving only the stored values.
            if (this.showHistoricValuesCheckBox.IsChecked == false)
            {
                stringList = this.currentValues;
            }
            else if (this.showHistoricValuesCheckBox.IsChecked == true)
            {
                stringList = this.historicValues;
            }
            if (stringList == null)
            {
                stringList = new List<string>();
            }

            List<MyListBoxItem> itemList = new List<MyListBoxItem>();
            bool isSelected;
            foreach (var entry in stringList)
            {
                isSelected = this.filterParam.FilterValuesTerm.FilterValues.Contains(entry);
                itemList.Add(new MyListBoxItem(entry, isSelected));
            }
            foreach (var value in this.filterParam.FilterValuesTerm.FilterValues)
            {
                if (itemList.Find(item => item.Label == value) == null)
                {
                    itemList.Add(new MyListBoxItem(value, true));
                }
            }

            // Days of the week keep their source order, because sorting by label would put them in
            // alphabetical order. All other terms are sorted by label.
            if (this.filterParam.Term.DbName == "interval_start_dayofweek")
            {
                List<MyListBoxItem> sortedItemList =
                    (from i in itemList
                     select i).ToList<MyListBoxItem>();
                return sortedItemList;
            }
            else
            {
                List<MyListBoxItem> sortedItemList =
                    (from i in itemList
                     orderby i.Label
                     select i).ToList<MyListBoxItem>();
                return sortedItemList;
            }
        }

        private List<string> GetCurrentOrgAreas()
        {
            List<OrgArea> orgAreaList;
            // An org-area report lists only directly accessible areas. Other reports also include
            // areas that are implicitly accessible.
            if (this.filterParam.IsOrgAreaReport)
            {
                orgAreaList = DbCache.ReportAccessAreas.ReportDirectExistingOrgAreas();
            }
            else
            {
                orgAreaList = DbCache.ReportAccessAreas.ReportDirectOrImplicitExistingOrgAreas();
            }

            List<string> stringList =
                (from o in orgAreaList
                 select o.GuiName).ToList<string>();

            return stringList;
        }

        private List<string> GetHistoricOrgAreas()
        {
            List<OrgArea> orgAreaList;
            // Both branches ask for directly removed areas, so the report type does not change
            // this list.
            if (this.filterParam.IsOrgAreaReport)
            {
                orgAreaList = DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas();
            }
            else
            {
                orgAreaList = DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas();
            }
            List<string> stringList =
                (from o in orgAreaList
                 select o.GuiName).ToList<string>();

            // Union removes duplicates, so the historic view is removed areas plus current ones,
            // each listed once, then sorted.
            if (this.currentValues != null)
            {
                stringList = stringList.Union(this.currentValues).ToList<string>();
            }
            stringList.Sort();
            return stringList;
        }
        /// <summary>
        /// Looks only at removed areas. Current areas do not count, even though GetHistoricOrgAreas
        /// merges them in.
        /// </summary>
        private bool ExistsHistoricOrgAreas()
        {
            var removedOrgAreas = DbCache.ReportAccessAreas.ReportDirectRemovedOrgAreas();
            var c = removedOrgAreas.Count();
            return c > 0;
        }

        /// <summary>
        /// Collects the existing sub-areas of every passed-in org area and sorts them by GuiName.
        /// Duplicate names across areas are kept.
        /// </summary>
        private List<string> GetCurrentSubAreas()
        {
            List<SubArea> subAreaList = new List<SubArea>();
            foreach (var orgArea in this.orgAreas)
            {
                foreach (var subArea in orgArea.ReportExistingSubAreas())
                {
                    subAreaList.Add(subArea);
                }
            }

            List<string> stringList =
                (from o in subAreaList
                 select o.GuiName).ToList<string>();
            stringList.Sort();

            return stringList;
        }

        /// <summary>
        /// Removed sub-areas of every org area are merged with the current values through Union,
        /// which drops duplicates, and then sorted.
        /// </summary>
        private List<string> GetHistoricSubAreas()
        {
            List<SubArea> subAreaList = new List<SubArea>();
            foreach (var orgArea in this.orgAreas)
            {
                foreach (var subArea in orgArea.ReportRemovedSubAreas())
                {
                    subAreaList.Add(subArea);
                }
            }

            List<string> stringList =
                (from o in subAreaList
                 select o.GuiName).ToList<string>();
            if (this.currentValues != null)
            {
                stringList = stringList.Union(this.currentValues).ToList<string>();
            }
            stringList.Sort();
            return stringList;
        }

        /// <summary>
        /// True as soon as any org area has at least one removed sub-area.
        /// </summary>
        private bool ExistsHistoricSubAreas()
        {
            bool exists = false;
            foreach (var orgArea in this.orgAreas)
            {
                if (orgArea.ReportRemovedSubAreas().Count() > 0)
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// The only rule is a non-empty string, so a value made only of spaces is accepted.
        /// </summary>
        private bool IsValidValue(string value)
        {
            if (value.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ChooseAll()
        {
            this.lbFilterValues.SelectAll();
        }

        /// <summary>
        /// MyListBoxItem does not raise change notifications, so Items.Refresh is needed for the
        /// templates to show the cleared flags.
        /// </summary>
        private void ChooseNone()
        {
            foreach (MyListBoxItem item in this.lbFilterValues.Items)
            {
                item.IsSelected = false;
            }
            this.lbFilterValues.SelectedItem = null;
            this.lbFilterValues.Items.Refresh();
        }

        private void EnableContentForFilterValues()
        {
            this.DisableContentForFilterInterval();
            this.areaAddValue.Visibility = System.Windows.Visibility.Visible;
            this.areaChooseAllNone.Visibility = System.Windows.Visibility.Visible;
            this.showHistoricValuesCheckBox.Visibility = System.Windows.Visibility.Visible;
            this.lbFilterValues.Visibility = System.Windows.Visibility.Visible;
        }

        private void DisableContentForFilterValues()
        {
            this.areaAddValue.Visibility = System.Windows.Visibility.Collapsed;
            this.areaChooseAllNone.Visibility = System.Windows.Visibility.Collapsed;
            this.showHistoricValuesCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            this.lbFilterValues.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void EnableContentForFilterInterval()
        {
            this.DisableContentForFilterValues();
            this.areaFilterInterval.Visibility = System.Windows.Visibility.Visible;
        }

        private void DisableContentForFilterInterval()
        {
            this.areaFilterInterval.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Works only after layout, when ActualWidth is above 0. The list grows to fit the widest
        /// label plus 45 for the scroll bar, otherwise it goes back to automatic width (NaN).
        /// Example: a 200-wide label needs 245; with ActualWidth 180 the list becomes 245 and the
        /// window 253. With NaN the window width is also NaN.
        /// </summary>
        private void AdjustWidthToContent()
        {
            if (this.lbFilterValues.ActualWidth > 0)
            {
                double maxRequiredWidth = 0;

                foreach (MyListBoxItem item in this.lbFilterValues.Items)
                {
                    var ti = GuiTools.MeasureTextSizeInPixels(item.Label.ToString(),
                        this.lbFilterValues.FontFamily, this.lbFilterValues.FontStyle, this.lbFilterValues.FontWeight,
                        this.lbFilterValues.FontStretch, this.lbFilterValues.FontSize);

                    maxRequiredWidth= (ti.Width > maxRequiredWidth) ? ti.Width : maxRequiredWidth;
                }

                int scrollBarWidth = 45;
                maxRequiredWidth += scrollBarWidth;

                this.lbFilterValues.Width = 
                    (maxRequiredWidth > this.lbFilterValues.ActualWidth) ? maxRequiredWidth : Double.NaN;
                this.Width = this.lbFilterValues.Width + 8;
            }
        }

        /// <summary>
        /// A plain holder for a label and its selected flag. It has no change notifications, so
        /// changes to its properties appear only after Items.Refresh.
        /// </summary>
        private class MyListBoxItem
        {
            public bool IsSelected { get; set; }
            public string Label { get; set; }

            public MyListBoxItem(string label, bool isSelected)
            {
                this.Label = label;
                this.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// The values are saved before the dialog closes, so a caller that checks DialogResult true
        /// finds the FilterParam already updated.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.SaveContent();
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// A new value is added selected at the bottom, without sorting or a duplicate check. It
        /// lives only in currentListBoxItems until OK saves it, and any later UpdateContent, such
        /// as toggling the historic check box, rebuilds the list without it.
        /// </summary>
        private void btnAddValue_Click(object sender, RoutedEventArgs e)
        {
            string newValue = this.tbValue.Text;
            if (this.IsValidValue(newValue) == false)
            {
                return;
            }

            this.currentListBoxItems.Add(new MyListBoxItem(newValue, true));
            this.lbFilterValues.Items.Refresh();

            GuiTools.ScrollToListBoxBottom(this.lbFilterValues);
            this.tbValue.Text = "";
            
            this.AdjustWidthToContent();
        }

        private void btnChooseAll_Click(object sender, RoutedEventArgs e)
        {
            this.ChooseAll();
        }
        private void btnChooseNone_Click(object sender, RoutedEventArgs e)
        {
            this.ChooseNone();
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearContent();
        }

        /// <summary>
        /// Ignored during construction. Afterwards the list is rebuilt from the other value source,
        /// and current choices are kept only through FilterValues.
        /// </summary>
        private void ShowHistoricValuesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.isInitialized)
            {
                return;
            }

            this.UpdateContent();
        }

        /// <summary>
        /// Lets the user drag the window by pressing the left mouse button anywhere on it. The
        /// handler is attached in the constructor.
        /// </summary>
        void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Called on Loaded with the window as sender, so p0 becomes the screen point (10,10)
        /// inside the window's first position. The window is centred vertically on that point and
        /// then clamped into the working area with a 15 margin. Example: p0.Y 100 and ActualHeight
        /// 400 give top -100, which is raised to 15.
        /// </summary>
        private void PositionWindowBySenderObject(object sender)
        {
            Point p0 = new Point(0, 0);
            FrameworkElement senderObj = sender as FrameworkElement;
            if (senderObj != null)
            {
                Point p1 = senderObj.TranslatePoint(new Point(10, 10), senderObj);
                p0 = senderObj.PointToScreen(p1);
            }

            int offset = 15;

            Screen scr = this.Owner.GetScreen();
            int screenWidth = scr.WorkingArea.Width;
            int screenHeight = scr.WorkingArea.Height;
            int screenLeft = scr.WorkingArea.X;
            int screenTop = scr.WorkingArea.Y;

            double top, left;
            top = p0.Y - ActualHeight/2;
            left = p0.X;

            // These first checks use the working-area width and height as if the screen started at
            // 0. The checks after them add the screen's own left and top offset.
            if (top < offset)
            {
                top = offset;
            }
            else if(top + ActualHeight > screenHeight)
            {
                top = screenHeight - ActualHeight - offset;
            }

            if (left < offset)
            {
                left = offset;
            }
            else if (left + ActualWidth > screenWidth)
            {
                left = screenWidth - ActualWidth - offset;
            }

            if (top < screenTop + offset)
            {
                top = screenTop + offset;
            }
            if (left < screenLeft + offset)
            {
                left = screenLeft + offset;
            }

            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }

            Top = top;
            Left = left;

            // The width is adjusted before the size limits are set, because the later clamping
            // reads the new Height and ActualWidth.
            AdjustWidthToContent();

            // Switching to manual size stops the window from growing with its content beyond the
            // limits set on the next lines, which keep a 40 margin from the primary screen edges.
            SizeToContent = SizeToContent.Manual;
            this.MaxHeight = SystemParameters.PrimaryScreenHeight - 40;
            this.MaxWidth = SystemParameters.PrimaryScreenWidth - 40;

            // If the bottom edge falls past the height limit, the window moves up by the overflow.
            // Example: Top 700 and Height 500 against MaxHeight 1040 move it up by 160.
            double bottomPos = Top + this.Height;
            if (bottomPos > this.MaxHeight)
            {
                double difference = bottomPos - this.MaxHeight;
                this.Top -= difference;
            }
            if (this.Left > MaxWidth)
            {
                this.Left = MaxWidth - this.ActualWidth;
            }

            if (this.Top < 0)
            {
                this.Top = 0;
            }
            if (this.Left < 0)
            {
                this.Left = 0;
            }

            // Clears the wait cursor set in the constructor, once placement is done.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void DialogFilterParam_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PositionWindowBySenderObject(sender);
        }

        /// <summary>
        /// The native window handle exists only from SourceInitialized on, so the message hook is
        /// added here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// For WM_NCHITTEST the system's result is rewritten: left, right and corner codes become
        /// HTBORDER, so those edges no longer resize the window, while the top, bottom and caption
        /// codes pass through. Setting handled stops WPF from doing its own hit test. Any other
        /// message returns zero with handled left false, so WPF processes it as usual.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case (int)WM.NCHITTEST:
                    handled = true;
                    int result = DefWindowProc(hwnd, msg, wParam, lParam).ToInt32();
                    switch (result)
                    {
                        case (int)HitTestResult.HTTOPLEFT:
                        case (int)HitTestResult.HTTOPRIGHT:
                        case (int)HitTestResult.HTBOTTOMRIGHT:
                        case (int)HitTestResult.HTBOTTOMLEFT:
                        case (int)HitTestResult.HTLEFT:
                        case (int)HitTestResult.HTRIGHT:
                            result = (int)HitTestResult.HTBORDER;
                            break;
                    }
                    return new IntPtr(result);

                default:
                    return IntPtr.Zero;
            }
        }
    }
}
