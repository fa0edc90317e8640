/*
 * Static helpers for building widget choice lists and for linking or unlinking widgets to a remote
 * user. The list methods start from TWidget.GetList and filter in memory. The add and remove
 * methods work through TLinker records using the UserToTemplateReport reason, and each change
 * clears the container's UserItems_CACHED flag.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Remote;
namespace Garrora.Widgets
{
    public class WidgetUtilities
    {

        //--------------------------------------------------------------------------------
        public static List<TWidget> GetNonDiaryNonCustomWidgets()
        {
            List<TWidget> widgets = TWidget.GetList();
            // Removes only widgets that are both of Diary custom type and of Custom widget type;
            // plain Custom widgets stay in the list.
            widgets.RemoveAll(o => o.CustomType == TWidget.eCustomType.Diary && o.WidgetTypeAsEnum == TWidget.eWidgetType.Custom);
            return widgets;
        }
        //--------------------------------------------------------------------------------
        public static List<TWidget> GetNonSelectedNonDiaryNonCustomWidgets(List<TWidget> selectedWidgets)
        {
            // A fresh list is fetched on each call, so removals below do not affect other callers.
            List<TWidget> widgets = GetNonDiaryNonCustomWidgets();
            if (selectedWidgets != null)
            {
                for (int i = 0; i < selectedWidgets.Count; i++)
                {
                    // Removes only the first match per selected ID, so duplicate IDs in the source
                    // list would leave copies behind.
                    if (widgets.Find(o => o.ID == selectedWidgets[i].ID) != null)
                        widgets.Remove(widgets.Find(o => o.ID == selectedWidgets[i].ID));
                }

            }
            return widgets;
        }
        //--------------------------------------------------------------------------------
        public static bool RemoveRemoteUserWidget(GarroraRemoteuserContainer userContainer, int widgetId)
        {
            // The widget is loaded by ID with Active read options before its link is looked up.
            return RemoveRemoteUserWidget(userContainer, new TWidget(widgetId, TBase.eReadOptions.Active));
        }

        //--------------------------------------------------------------------------------
        public static bool RemoveRemoteUserWidget(GarroraRemoteuserContainer userContainer, TWidget widget)
        {
            bool removed = false;
            // Widget links share the UserToTemplateReport link reason, so lookups must use that
            // same reason to find them.
            TLinker widgetLink = TLinker.GetLinker(TUser.DatabaseTableName, userContainer.User.ID, widget.DatabaseTable, widget.ID, TLinker.eLinkReason.UserToTemplateReport);
            if (widgetLink != null)
            {
                widgetLink.Delete();
                // The flag is cleared only when a link was deleted; otherwise nothing changes and
                // false is returned.
                userContainer.UserItems_CACHED = false;
                removed = true;
            }
            return removed;
        }

        //--------------------------------------------------------------------------------
        public static void AddRemoteUserWidgets(GarroraRemoteuserContainer userContainer, List<int> widgetIds)
        {
            // Each ID is loaded as an Active widget; a null ID list throws at ConvertAll.
            AddRemoteUserWidgets(userContainer, widgetIds.ConvertAll(id => new TWidget(id, TBase.eReadOptions.Active)));
        }

        //--------------------------------------------------------------------------------
        public static void AddRemoteUserWidgets(GarroraRemoteuserContainer userContainer, List<TWidget> widgets)
        {
            foreach(TWidget widget in widgets)
            {
                // Uses the same link reason as RemoveRemoteUserWidget, so links made here can be
                // found and deleted there.
                TLinker widgetLink = new TLinker(userContainer.User, widget, TLinker.eLinkReason.UserToTemplateReport);
                // Cleared once per widget; an empty list leaves the flag unchanged.
                userContainer.UserItems_CACHED = false;
            }
        }

    }
}
