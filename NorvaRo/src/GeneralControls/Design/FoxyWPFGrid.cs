/*
 * Builds the grid's columns from a FoxyConfig that the host returns through OnRequestFoxyConfig
 * and from the layout the current user saved for that config's context, stored as UTF-8 JSON in a
 * TUserLayout record. On load the grid joins FoxyInstances, snapshots the columns written in XAML
 * and runs LoadContext, which picks the saved layout or the defaults and then passes the visible
 * field names to OnRequestData. Unloading and a context change both save the layout first, so each
 * context keeps its own. The XAML snapshot must be taken before any rebuild clears Columns, since
 * both builders reuse those column objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using Garrora.Data;
using Newtonsoft.Json;

namespace NorvaRo.GeneralControls.Design
{
    /// <summary>
    /// Grid whose columns follow a FoxyConfig from its host (context, row type, default and
    /// excluded fields) and whose layout each user keeps per context in TUserLayout. Once the
    /// columns are set, the host is asked for the data of the visible fields.
    /// </summary>
    public class FoxyWPFGrid : GridControl
    {
        public delegate FoxyConfig RequestFoxyConfigHandler();

        public delegate void RequestDataHandler(List<string> visibleColumnsFieldNames);

        /// <summary>
        /// Every grid that is shown; the program saves their layouts when it closes.
        /// </summary>
        public static List<FoxyWPFGrid> FoxyInstances { get; } = new List<FoxyWPFGrid>();

        public event RequestFoxyConfigHandler OnRequestFoxyConfig;

        public event RequestDataHandler OnRequestData;

        /// <summary>
        /// Null until the host returns one; while null, SaveLayout and LoadDesignTimeLayout do
        /// nothing and the columns are not rebuilt.
        /// </summary>
        private FoxyConfig config;
        /// <summary>
        /// The XAML columns, kept because Columns.Clear would otherwise lose them; the same objects
        /// are put back on each rebuild.
        /// </summary>
        private List<GridColumn> designTimeColumns;

        public FoxyWPFGrid()
        {
            Loaded += FoxyWPFGrid_Loaded;
            Unloaded += FoxyWPFGrid_Unloaded;
        }

        private void FoxyWPFGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (View is IIsFoxyGridView foxyView)
            {
                foxyView.GridControl = this;
            }
            if (!FoxyInstances.Contains(this))
            {
                FoxyInstances.Add(this);
            }
            // Once a config is set, later loads keep the current columns; while the host returns
            // none, each load snapshots the columns again and asks once more.
            if (config == null)
            {
                designTimeColumns = Columns.ToList();
                LoadContext();
            }
        }

        private void FoxyWPFGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saved before leaving the list, under the context of the config still held.
            SaveLayout();
            FoxyInstances.Remove(this);
        }

        /// <summary>
        /// The host's context changed (e.g. another list mode): the layout of the old context is
        /// saved and the new context's layout and data are loaded.
        /// </summary>
        public void NotifyContextChanged()
        {
            // Must run before LoadContext, which replaces config: the layout is written under the
            // old context.
            SaveLayout();
            if (designTimeColumns == null)
            {
                designTimeColumns = Columns.ToList();
            }
            LoadContext();
        }

        /// <summary>
        /// Puts back the default columns of the context and forgets the user's saved layout.
        /// </summary>
        public void LoadDesignTimeLayout()
        {
            if (config == null)
            {
                return;
            }
            // With the record deleted, the next LoadContext for this context also finds no layout
            // and builds the defaults.
            TUserLayout saved = TUserLayout.GetWPFFoxyLayout(config.Context, Garrora.TContext.Current.UserInfo.UserID);
            if (saved != null)
            {
                saved.Delete();
            }
            BuildDefaultColumns();
            RequestData();
        }

        /// <summary>
        /// Writes the current layout for this user and context.
        /// </summary>
        public void SaveLayout()
        {
            if (config == null || string.IsNullOrEmpty(config.Context))
            {
                return;
            }
            UserLayoutInfo layout = new UserLayoutInfo();
            // Every column is written, hidden ones too, with DisplayIndex stored as VisibleIndex
            // so that loading can restore the order.
            foreach (GridColumn column in Columns)
            {
                layout.AllColumns.Add(new FoxyColumn()
                {
                    FieldName = column.FieldName,
                    Heading = column.Header?.ToString(),
                    Visible = column.Visible,
                    VisibleIndex = column.DisplayIndex,
                    Width = column.ActualWidth,
                    SortOrder = column.SortOrder,
                    SortIndex = column.SortIndex,
                    SortMode = column.SortMode,
                    IsSorted = column.IsSorted
                });
            }
            int userID = Garrora.TContext.Current.UserInfo.UserID;
            TUserLayout saved = TUserLayout.GetWPFFoxyLayout(config.Context, userID);
            // The first save for a user and context creates the record; either way Update then
            // writes the layout bytes.
            if (saved == null)
            {
                saved = new TUserLayout();
                saved.UserID = userID;
                saved.FoxyContext = config.Context;
                saved.IsWPFFoxy = true;
                saved.Add(false);
            }
            saved.LayoutData = SaveFoxyContext_Static(layout);
            saved.Update();
        }

        public static byte[] SaveFoxyContext_Static(UserLayoutInfo layout)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(layout));
        }

        public static UserLayoutInfo LoadFoxyContext_Static(byte[] layoutData)
        {
            // Null or empty data gives null, which LoadContext treats like no saved layout.
            if (layoutData == null || layoutData.Length == 0)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<UserLayoutInfo>(Encoding.UTF8.GetString(layoutData));
        }

        private void LoadContext()
        {
            config = OnRequestFoxyConfig?.Invoke();
            if (config == null)
            {
                // Without a config the columns stay as they are, but the host still gets the
                // visible field names.
                RequestData();
                return;
            }
            UserLayoutInfo layout = null;
            TUserLayout saved = TUserLayout.GetWPFFoxyLayout(config.Context, Garrora.TContext.Current.UserInfo.UserID);
            if (saved != null)
            {
                layout = LoadFoxyContext_Static(saved.LayoutData);
            }
            // A saved layout with no columns falls back to the defaults too.
            if (layout == null || layout.AllColumns.Count == 0)
            {
                BuildDefaultColumns();
            }
            else
            {
                BuildColumnsFromLayout(layout);
            }
            RequestData();
        }

        private void RequestData()
        {
            // Field names go in the grid's column order, hidden columns left out.
            OnRequestData?.Invoke(Columns.Where(c => c.Visible).Select(c => c.FieldName).ToList());
        }

        /// <summary>
        /// The columns written in XAML, then the default fields (or, unless the defaults are to
        /// be used alone, every property of the row type, with only the default fields shown),
        /// less the excluded fields.
        /// </summary>
        private void BuildDefaultColumns()
        {
            Columns.Clear();
            // XAML columns come back shown and unsorted, and are not tested against the excluded
            // fields.
            foreach (GridColumn column in designTimeColumns)
            {
                column.Visible = true;
                column.SortOrder = ColumnSortOrder.None;
                Columns.Add(column);
            }
            // The default names are used when the config asks for them or has no type; otherwise
            // every property name of the row type.
            List<string> fields = config.UseDefaultFieldsRatherThanRelfection || config.Type == null
                ? new List<string>(config.DefaultFieldNames ?? new List<string>())
                : GetTypeProperties().Select(p => p.Name).ToList();
            foreach (string field in fields)
            {
                // Skips excluded fields and those that a XAML column already covers.
                if (IsExcluded(field) || Columns.GetColumnByFieldName(field) != null)
                {
                    continue;
                }
                GridColumn column = CreateColumn(field, null);
                // Example: a row type with properties A, B and C, defaults [B] and reflection
                // allowed gives three columns with only B shown; with DefaultFieldNames null all
                // three are shown.
                column.Visible = config.DefaultFieldNames == null || config.DefaultFieldNames.Contains(field);
                Columns.Add(column);
            }
        }

        /// <summary>
        /// The saved columns in their saved order; with DoNotCreateNonExistingColumnsOnLoad only
        /// those that the XAML or the row type still has.
        /// </summary>
        private void BuildColumnsFromLayout(UserLayoutInfo layout)
        {
            Columns.Clear();
            List<string> typeFields = GetTypeProperties().Select(p => p.Name).ToList();
            // Hidden columns with a negative VisibleIndex sort last; OrderBy is stable, so saved
            // indexes 2, -1, 0 give the order 0, 2, -1.
            foreach (FoxyColumn saved in layout.AllColumns.OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex))
            {
                if (IsExcluded(saved.FieldName) || Columns.GetColumnByFieldName(saved.FieldName) != null)
                {
                    continue;
                }
                // A saved field that a XAML column has reuses that column object.
                GridColumn column = designTimeColumns.Find(c => c.FieldName == saved.FieldName);
                if (column == null)
                {
                    // With no row type, typeFields is empty, so this drops every saved field that
                    // XAML lacks.
                    if (config.DoNotCreateNonExistingColumnsOnLoad && !typeFields.Contains(saved.FieldName))
                    {
                        continue;
                    }
                    column = CreateColumn(saved.FieldName, saved.Heading);
                }
                column.Visible = saved.Visible;
                // A width of 0 or less keeps the column's default width.
                if (saved.Width > 0)
                {
                    column.Width = saved.Width;
                }
                column.SortIndex = saved.SortIndex;
                column.SortMode = saved.SortMode;
                // The saved sort order applies only when the column was sorted.
                column.SortOrder = saved.IsSorted ? saved.SortOrder : ColumnSortOrder.None;
                Columns.Add(column);
            }
            // XAML columns missing from the saved layout, or skipped above as excluded, are
            // appended with their current visibility.
            foreach (GridColumn column in designTimeColumns)
            {
                if (!Columns.Contains(column))
                {
                    Columns.Add(column);
                }
            }
        }

        private bool IsExcluded(string field)
        {
            // A null exclusion list excludes nothing.
            return config.ExcludedFieldNames != null && config.ExcludedFieldNames.Contains(field);
        }

        private GridColumn CreateColumn(string field, string heading)
        {
            // A saved heading wins; otherwise the ColumnHeading of a GarroraReportOptions
            // attribute on the property, else the field name.
            if (string.IsNullOrEmpty(heading))
            {
                heading = field;
                PropertyDescriptor property = GetTypeProperties().FirstOrDefault(p => p.Name == field);
                if (property != null)
                {
                    var options = property.Attributes.OfType<Garrora.GarroraReportOptions>().FirstOrDefault();
                    if (options != null && !string.IsNullOrEmpty(options.ColumnHeading))
                    {
                        heading = options.ColumnHeading;
                    }
                }
            }
            return new GridColumn() { FieldName = field, Header = heading };
        }

        /// <summary>
        /// The properties of the row type; for an interface, those of the interfaces it extends
        /// too.
        /// </summary>
        private List<PropertyDescriptor> GetTypeProperties()
        {
            List<PropertyDescriptor> result = new List<PropertyDescriptor>();
            if (config?.Type == null)
            {
                return result;
            }
            IEnumerable<Type> types = new[] { config.Type };
            if (config.Type.IsInterface)
            {
                // TypeDescriptor does not list an interface's inherited members, so the base
                // interfaces are read as well; the first property of a name wins, so the row
                // type's own comes first.
                types = types.Concat(config.Type.GetInterfaces());
            }
            foreach (Type type in types)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type))
                {
                    if (!result.Any(p => p.Name == property.Name))
                    {
                        result.Add(property);
                    }
                }
            }
            return result;
        }
    }
}
