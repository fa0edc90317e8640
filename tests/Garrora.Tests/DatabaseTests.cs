/*
 * Checks that the freshly built test database needs no schema repair, and how a query on a table
 * the application database lacks fails for callers, both directly and through an async summary
 * report. A last test checks that the action list print binder resolves an answer field name to a
 * yes/no value. The NewDatabase fixture is kept so that the first test can read its creation
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Data.SchemaManagement;
using Garrora.Data_Classes.X;
using Garrora.ReportClasses;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class DatabaseTests
    {
        private readonly NewDatabase _db;

        public DatabaseTests(NewDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void NewDatabaseIsCreatedWithASchemaThatNeedsNoRepair()
        {
            // The failure message joins the error code with Db.ErrorMessage, so a failed build
            // says why it failed.
            Assert.True(_db.Created == Core.Db.Errors.NoErrors, _db.Created + ": " + Db.ErrorMessage);

            // The start-up check as Init.Initalize runs it, stopped once the schema is validated.
            List<string> issues = null;
            // The callback copies the message of every planned DataBaseActions entry; an empty
            // list means validation found nothing to repair.
            new RestructureDatabase(null, null, eDatabaseTypeRequired.StandardApplication, m =>
            {
                issues = m.DataBaseActions.Select(o => o.Message).ToList();
                return false;
            });
            // If the callback never ran, issues stays null and this assert fails.
            Assert.Empty(issues);
        }

        [Fact]
        public void UpdatePermissionGroupSaveFailureReachesTheCaller()
        {
            // The application database has no UpdatePermissionGroup table, so the save fails.
            Assert.ThrowsAny<System.Exception>(() => new TUpdatePermissionGroup().Add());
        }

        [Fact]
        public void SummaryReportWhoseQueryFailsReportsTheError()
        {
            // As above, the list query fails on the missing table.
            var done = new System.Threading.ManualResetEventSlim();
            // The report calls back on another thread; the event lets the test wait for that call,
            // and outcome holds what it delivered.
            LoadData_XGenericSUMMARY_ASync_Info<XUpdatePermissionGroup> outcome = null;
            var report = new XGenericReport_ASyncWrapper<XUpdatePermissionGroup> { Callback = o => { outcome = o; done.Set(); return 0; } };
            report.DoStuff(new List<string> { "Name" }, false, false, null, new List<PropertyContainer>(), new List<PropertyContainer>(), XReportSuperObject.eMultipleClassificationGroupingMode.Combine, null);
            // Waiting at most 20 seconds turns a callback that never comes into a failure instead
            // of a hang.
            Assert.True(done.Wait(20000));
            // The failed query reaches the caller as eResult.Error through the callback, not as an
            // exception.
            Assert.Equal(LoadData_XGenericSUMMARY_ASync_Info<XUpdatePermissionGroup>.eResult.Error, outcome.Result);
        }

        [Fact]
        public void AnActionListAnswerFieldSavedByA64BitDesignerIsPrinted()
        {
            // The template asks "Yes"; its answer column was saved as {{AL_ITEM_INDEX_IDX_n}}, n the
            // absolute "Yes".GetHashCode() of a 64-bit .NET Framework process.
            TActionList template = new TActionList();
            template.Add();
            template.Update();
            TActionListItemLink question = new TActionListItemLink();
            question.Add();
            question.ActionListID = template.ID;
            question.ParentItemID = 1;
            question.QuestionText = "Yes";
            question.Update();
            TActionList list = new TActionList();
            list.Add();
            list.TemplateID = template.ID;
            list.Update();
            TActionListItem item = new TActionListItem();
            item.Add();
            item.Answer = "Yes";
            item.Update();
            // This constructor links the answered item to the list; the object it creates is not
            // kept.
            new TActionListItemLink(list.ID, item.ID, 1, true);

            // The list is read back with Any_USE_WITH_CARE before it is given to the binder.
            var binder = new Garrora.Print.Binders.Simple_ActionListBinder(new TActionList(list.ID, TBase.eReadOptions.Any_USE_WITH_CARE), false);
            // A "Yes" answer binds as the boolean true, not as the text.
            Assert.Equal(true, binder.GetValue("{{AL_ITEM_INDEX_IDX_1273337393}}", 0));
        }
    }
}
