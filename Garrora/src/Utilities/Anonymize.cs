/*
 * Replaces personal and business values in the current database with placeholders, deletes audit
 * rows and object packages, and clears stored file contents, through a fixed sequence of SQL
 * statements. DoAnonymization first drops and recreates a SQL scalar function that returns filler
 * text sized from its input, then passes each statement to sqlStep. sqlStep records the step
 * number and label in public fields before executing, so a polling thread can show progress. The
 * static Sql.allowCASTs flag is raised for the whole run and lowered in the finally block, and the
 * function must exist before any statement that calls it.
 */
using System;
using Garrora.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace Garrora.Utilities
{
    /// <summary>
    /// Wipes or replaces personal and business data in the current database, one SQL statement per
    /// step. Another thread can poll CurrentStep, CurrentStatus and Finished to show progress.
    /// </summary>
    public class Anonymize
    {
        /// <summary>
        /// Holds the number of the step started most recently, counted against NumberOfSteps for
        /// progress, for example 42 of 84 is 50%. It is written by the worker and read by the
        /// poller without any locking.
        /// </summary>
        public int CurrentStep;
        /// <summary>
        /// Starts as an empty string rather than null, so a poller that reads it before the first
        /// step gets a usable label.
        /// </summary>
        public string CurrentStatus = "";
        /// <summary>
        /// This must match the number passed to the last step() call, so that the progress reaches
        /// 100%.
        /// </summary>
        public int NumberOfSteps = 84;

        /// <summary>
        /// This is set only in the finally block. True means the run has stopped, not that every
        /// step succeeded.
        /// </summary>
        public bool Finished = false;

        /// <summary>
        /// The constructor sets nothing. An instance starts at step 0 with an empty status and
        /// Finished false, all from the field initializers.
        /// </summary>
        public Anonymize()
        {
        }

        /// <summary>
        /// The steps run in order and stop at the first statement that throws. Everything already
        /// updated stays changed, and the exception reaches the caller after the finally block
        /// runs.
        /// </summary>
        public void DoAnonymization()
        {
            // There is no catch block. Any SQL error jumps straight to finally, which overwrites
            // CurrentStatus with the final message, so the label of the step that failed does not
            // stay visible to the poller.
            try
            {

                // The statements below build values with CAST, so CAST must be allowed for the
                // whole run. The finally block turns it off again.
                Sql.allowCASTs = true;
                // Steps 1 and 2 only update progress and run no SQL through sqlStep, so they share
                // one label and the poller sees the same text while the function is dropped and
                // recreated.
                step(1, "Creating required stored procedures");

                // The old function is dropped before the new one is created. CREATE FUNCTION fails
                // if a function with that name already exists, for example one left by an earlier
                // run.
                dropSP();
                // Step 2 is set before createSP runs. If the create fails, the poller is left on
                // step 2 until finally moves it to 84.
                step(2, "Creating required stored procedures");

                // Every later step that calls dbo.SP_AnonymizeText depends on this function.
                createSP();
                // The WHERE clause keeps stock answers such as 'N/A', 'yes' and 'No' as they are,
                // along with placeholder answers. Only free-text answers are replaced.
                sqlStep(3, "Anonymizing ActionListItem", "update ActionListItem set Answer = dbo.SP_AnonymizeText(Answer, 'Anonymized answer, sometimes long, sometimes short') where Answer  <> '' and Answer is not null and Answer <> 'N/A' and Answer <> 'yes' and Answer <> '<Answer Question>' and Answer <> 'No';");
                // Most replacements follow the pattern prefix + row id, for example 'Desc-42'.
                // This keeps values distinct per row and traceable to their row. The standard
                // descriptions such as '<default address>' are left unchanged.
                sqlStep(4, "Anonymizing Address, part 1", "update Address set [Description] = 'Desc-'+CAST(id as varchar(100)) where [Description] <> '' and [Description] is not null and [Description] <> '<default address>' and [Description] <> 'Owner address' and [Description] <> 'Home' and [Description] <> 'Main address' and [Description] <> 'Invoice address';");
                // Same prefix plus id pattern as the Description step. Row 42 with a non-empty
                // postcode becomes 'Postcode-42', while empty and null postcodes are skipped by
                // the WHERE clause.
                sqlStep(5, "Anonymizing Address, part 2", "update [Address] set Postcode = 'Postcode-'+CAST(id as varchar(100)) where Postcode <> '' and Postcode is not null;");
                // Each Address column gets its own UPDATE and its own step, so each is a separate
                // pass over the table, and progress moves once per column.
                sqlStep(6, "Anonymizing Address, part 3", "update [Address] set [County] = 'County-'+CAST(id as varchar(100)) where County <> '' and County is not null;");
                sqlStep(7, "Anonymizing Address, part 4", "update [Address] set [Line1] = 'Line1-'+CAST(id as varchar(100)) where [Line1] <> '' and [Line1] is not null;");
                sqlStep(8, "Anonymizing Address, part 5", "update [Address] set [Line2] = 'Line2-'+CAST(id as varchar(100)) where [Line2] <> '' and [Line2] is not null;");
                sqlStep(9, "Anonymizing Address, part 6", "update [Address] set [Line3] = 'Line3-'+CAST(id as varchar(100)) where [Line3] <> '' and [Line3] is not null;");
                sqlStep(10, "Anonymizing Address, part 7", "update [Address] set [Town] = 'Town-'+CAST(id as varchar(100)) where Town <> '' and [Town] is not null;");
                // Audit rows are deleted outright rather than rewritten.
                sqlStep(11, "Clearing audit data", "delete from Audit;");
                // This has no WHERE clause, so Debug becomes null on every chksum row whatever it
                // held before.
                sqlStep(12, "Clearing chksum data", "update chksum set Debug = null;");
                // This has no WHERE clause, but rows whose values are null stay null, because
                // SP_AnonymizeText returns null when its input is null. Empty strings come back as
                // empty strings.
                sqlStep(13, "Anonymizing classifications", "update ClassificationLink set UserValueText = dbo.SP_AnonymizeText(UserValueText, 'Anonymized answer, sometimes long, sometimes short'), UserValueMemo = dbo.SP_AnonymizeText(UserValueMemo, 'Anonymized answer, sometimes long, sometimes short'), UserValueMemo_HTML = dbo.SP_AnonymizeText(UserValueMemo_HTML, 'Anonymized answer, sometimes long, sometimes short'), UserValueMemo_PlainText = dbo.SP_AnonymizeText(UserValueMemo_PlainText, 'Anonymized answer, sometimes long, sometimes short');");
                // MessageBody passes null as the filler, so the function falls back to its long
                // built-in passage. The CASE keeps null or empty FromAddress values as they are
                // and sets every other value to one fixed address.
                sqlStep(14, "Anonymizing communication", "update CommunicationTemplate set MessageBody = dbo.SP_AnonymizeText(MessageBody, null), Title = dbo.SP_AnonymizeText(Title, 'Anonymized title, sometimes long, sometimes short'), Subject = dbo.SP_AnonymizeText(Subject, 'Anonymized subject, sometimes long, sometimes short'), FromAddress = case when FromAddress is null or FromAddress = '' then FromAddress else 'null@anonymized.example' end;");
                // From here on, Company fields use short fixed prefixes. For example, company row
                // 7 gets CompanyName 'company-7' and CustomerAccountCode 'CUST-7'.
                sqlStep(15, "Anonymizing companies, part 1", "update Company set CompanyName = 'company-'+CAST(id as varchar(100)) where CompanyName <> '' and CompanyName is not null;");
                sqlStep(16, "Anonymizing companies, part 2", "update Company set CustomerAccountCode = 'CUST-'+CAST(id as varchar(100)) where CustomerAccountCode <> '' and CustomerAccountCode is not null;");
                sqlStep(17, "Anonymizing companies, part 3", "update Company set FirstName = 'first-'+CAST(id as varchar(100)) where FirstName <> '' and FirstName is not null;");
                sqlStep(18, "Anonymizing companies, part 4", "update Company set SupplierAccountCode = 'SUPP-'+CAST(id as varchar(100)) where SupplierAccountCode <> '' and SupplierAccountCode is not null;");
                sqlStep(19, "Anonymizing companies, part 5", "update Company set Surname = 'last-'+CAST(id as varchar(100)) where Surname <> '' and Surname is not null;");
                // The emergency contact name and its phone number use different prefixes ('ICE-'
                // and 'ICETEL-'), so the two stay distinguishable after replacement.
                sqlStep(20, "Anonymizing contacts, part 1", "update Contact set EmergencyContact = 'ICE-'+CAST(id as varchar(100)) where EmergencyContact <> '' and EmergencyContact is not null;");
                sqlStep(21, "Anonymizing contacts, part 2", "update Contact set EmergencyContactTelNumber = 'ICETEL-'+CAST(id as varchar(100)) where EmergencyContactTelNumber <> '' and EmergencyContactTelNumber is not null;");
                sqlStep(22, "Anonymizing contacts, part 3", "update Contact set FirstName = 'First-'+CAST(id as varchar(100)) where FirstName <> '' and FirstName is not null;");
                sqlStep(23, "Anonymizing contacts, part 4", "update Contact set MiddleName = 'Middle-'+CAST(id as varchar(100)) where MiddleName <> '' and MiddleName is not null;");
                // Identity document numbers such as NINumber and PassportNo are replaced outright
                // with prefix plus id, so none of the original value remains.
                sqlStep(24, "Anonymizing contacts, part 5", "update Contact set NINumber = 'NI-'+CAST(id as varchar(100)) where NINumber <> '' and NINumber is not null;");
                sqlStep(25, "Anonymizing contacts, part 6", "update Contact set PassportNo = 'Passport-'+CAST(id as varchar(100)) where PassportNo <> '' and PassportNo is not null;");
                sqlStep(26, "Anonymizing contacts, part 7", "update Contact set Surname = 'Last-'+CAST(id as varchar(100)) where Surname <> '' and Surname is not null;");
                // The contact type is kept as the prefix, so each value still shows what kind of
                // item it was, followed by the row id.
                sqlStep(27, "Anonymizing contacts, part 8", "update ContactItem set Value = ContactType+'-'+CAST(id as varchar(100)) where Value <> '' and Value is not null;");
                // Value2 uses the same ContactType prefix as Value, so a row with both filled gets
                // the same string in both columns.
                sqlStep(28, "Anonymizing contacts, part 9", "update ContactItem set Value2 = ContactType+'-'+CAST(id as varchar(100)) where Value2 <> '' and Value2 is not null;");
                sqlStep(29, "Anonymizing contracts, part 1", "update Contract set CustomerReference = 'CustRef-'+CAST(id as varchar(100))  where CustomerReference <> '' and CustomerReference is not null;");
                // Both description forms are rewritten in one UPDATE using the built-in passage.
                // Each result is as long as its own input minus that input's spaces and line
                // breaks, capped at the passage length.
                sqlStep(30, "Anonymizing contracts, part 2", "update Contract set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // This has no WHERE clause. An empty title yields LEFT(filler, 0), which is an
                // empty string, so empty titles stay empty.
                sqlStep(31, "Anonymizing contracts, part 3", "update ContractItem set Title = dbo.SP_AnonymizeText(Title, 'Anonymized contract title, sometimes long, sometimes short');");
                sqlStep(32, "Anonymizing contracts, part 4", "update ContractProduct set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                sqlStep(33, "Anonymizing credit items", "update CreditItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                sqlStep(34, "Anonymizing diary, part 1", "update Diary set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // Only Diary subjects that are non-empty get the 'Subject-' plus id value. Null
                // and empty subjects are left as they were.
                sqlStep(35, "Anonymizing diary, part 2", "update Diary set Subject = 'Subject-'+CAST(id as varchar(100))  where Subject <> '' and Subject is not null;");
                // Setting Data to null removes the stored file contents. Rows keep their ids.
                sqlStep(36, "Anonymizing documents, part 1", "update Document set Data = null;");
                // The filler here is 27 characters, so any description whose length minus its
                // spaces and line breaks is 27 or more comes back as the whole phrase. Shorter
                // ones come back as a truncated part of it.
                sqlStep(37, "Anonymizing documents, part 2", "update Document set Description = dbo.SP_AnonymizeText(Description, 'Anonymized file description');");
                // The C# escapes leave SQL with a single path value starting with two backslashes.
                // Every non-empty FileLocation gets this same path.
                sqlStep(38, "Anonymizing documents, part 3", "update Document set FileLocation= '\\\\AnonymizedServer\\dev\\null' where FileLocation <> '' and FileLocation is not null;");
                // Each filename starts with the row id, so names stay unique even when the
                // anonymized text is the same. Every filename gets a '.pdf' extension whatever the
                // original type was.
                sqlStep(39, "Anonymizing documents, part 4", "update Document set filename = CAST(id as varchar(100))+'-'+dbo.SP_AnonymizeText(filename, 'AnonymousFile')+'.pdf';");
                // GoodsInward.ReceivedBy follows the same skip-empty, prefix plus id rule as the
                // earlier name fields.
                sqlStep(40, "Anonymizing goods", "update GoodsInward set ReceivedBy = 'ReceivedBy-'+CAST(id as varchar(100))  where ReceivedBy <> '' and ReceivedBy is not null;");
                sqlStep(41, "Anonymizing invoices, part 1", "update Invoice set InvoiceReference = 'InvRef-'+CAST(id as varchar(100))  where InvoiceReference <> '' and InvoiceReference is not null;");
                sqlStep(42, "Anonymizing invoices, part 2", "update Invoice set OrderReference = 'OrderRef-'+CAST(id as varchar(100))  where OrderReference <> '' and OrderReference is not null;");
                // With a null filler, SageDescription is replaced by a truncated part of the
                // built-in passage, and null values stay null.
                sqlStep(43, "Anonymizing invoices, part 3", "update Invoice set SageDescription= dbo.SP_AnonymizeText(SageDescription, null);");
                sqlStep(44, "Anonymizing invoices, part 4", "update InvoiceItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // Job columns are rewritten one per statement, so the Job table is scanned once
                // for each of the Job steps up to 56.
                sqlStep(45, "Anonymizing jobs, part 1", "update Job set ActualWorkDone_HTML = dbo.SP_AnonymizeText(ActualWorkDone_HTML, null);");
                sqlStep(46, "Anonymizing jobs, part 2", "update Job set ActualWorkDone_PlainText = dbo.SP_AnonymizeText(ActualWorkDone_PlainText, null);");
                sqlStep(47, "Anonymizing jobs, part 3", "update Job set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null);");
                sqlStep(48, "Anonymizing jobs, part 4", "update Job set Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // JobRef and OrderRef get distinct prefixes but the same id. Job row 9 therefore
                // ends up with 'JobRef-9' and 'OrderRef-9'.
                sqlStep(49, "Anonymizing jobs, part 5", "update Job set JobRef = 'JobRef-'+CAST(id as varchar(100))  where JobRef <> '' and JobRef is not null;");
                sqlStep(50, "Anonymizing jobs, part 6", "update Job set Notes_Template_HTML = dbo.SP_AnonymizeText(Notes_Template_HTML, null);");
                sqlStep(51, "Anonymizing jobs, part 7", "update Job set Notes_Template_PlainText = dbo.SP_AnonymizeText(Notes_Template_PlainText, null);");
                sqlStep(52, "Anonymizing jobs, part 8", "update Job set OrderRef = 'OrderRef-'+CAST(id as varchar(100))  where OrderRef <> '' and OrderRef is not null;");
                // Only 10 characters are allowed for the id here, while other steps allow 100.
                sqlStep(53, "Anonymizing jobs, part 9", "update Job set Title = dbo.SP_AnonymizeText(Title, cast(id as varchar(10))+'-Anonymized title, sometimes long, sometimes short') where Title <> '' and Title is not null;");
                // The template columns for work to be done get the same treatment as the notes
                // templates in steps 50 and 51.
                sqlStep(54, "Anonymizing jobs, part 10", "update Job set WorkToBeDone_Template_HTML = dbo.SP_AnonymizeText(WorkToBeDone_Template_HTML, null);");
                sqlStep(55, "Anonymizing jobs, part 11", "update Job set WorkToBeDone_Template_PlainText = dbo.SP_AnonymizeText(WorkToBeDone_Template_PlainText, null);");
                // v3Address is a single column on Job, so it gets one prefix plus id value rather
                // than the per-line split used for the Address table.
                sqlStep(56, "Anonymizing jobs, part 12", "update Job set v3Address = 'v3Address-'+CAST(id as varchar(100))  where v3Address <> '' and v3Address is not null;");
                // Line-item descriptions on JobCostingItem and JobItem are handled like the other
                // *Item tables, with both HTML and plain text in one statement.
                sqlStep(57, "Anonymizing jobs, part 13", "update JobCostingItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                sqlStep(58, "Anonymizing jobs, part 14", "update JobItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // The prefix depends on Transport, so email and SMS rows get different
                // placeholders. Rows with any other transport are left unchanged.
                sqlStep(59, "Anonymizing message queue, part 1", "update MessageQueue set [From] = 'FromEmail-'+CAST(id as varchar(100)) where [Transport]='Outlook' and [From] <> '' and [From] is not null;");
                // The SMS rows get a 'FromPhone-' prefix, the counterpart of 'FromEmail-' for
                // Outlook rows in the previous step.
                sqlStep(60, "Anonymizing message queue, part 2", "update MessageQueue set [From] = 'FromPhone-'+CAST(id as varchar(100)) where [Transport]='SMS' and [From] <> '' and [From] is not null;");
                // The [To] column is split by transport in the same way as [From], in two
                // statements.
                sqlStep(61, "Anonymizing message queue, part 3", "update MessageQueue set [To] = 'ToEmail-'+CAST(id as varchar(100)) where [Transport]='Outlook' and [To] <> '' and [To] is not null;");
                sqlStep(62, "Anonymizing message queue, part 4", "update MessageQueue set [To] = 'ToPhone-'+CAST(id as varchar(100)) where [Transport]='SMS' and [To] <> '' and [To] is not null;");
                sqlStep(63, "Anonymizing notes", "update Note set Notes_PlainText = dbo.SP_AnonymizeText(Notes_PlainText, null), Notes_HTML = dbo.SP_AnonymizeText(Notes_HTML, null);");
                // All rows of objectPackage are removed, not rewritten, in the same way as Audit.
                sqlStep(64, "Clearing object packages", "delete from objectPackage;");
                sqlStep(65, "Anonymizing payments, part 1", "update Payment set [Reference] = 'Ref-'+CAST(id as varchar(100)) where [Reference] <> '' and [Reference] is not null;");
                // Unlike most steps, this has no WHERE clause, so all four bank fields get a
                // prefix plus id value even where they were null or empty.
                sqlStep(66, "Anonymizing payments, part 2", "update PaymentBank set [AccountNo] = 'Acc-'+CAST(id as varchar(100)),[SortCode] = 'SC-'+CAST(id as varchar(100)),[SageCode] = 'Sage-'+CAST(id as varchar(100)),[AccountName] = 'AccountName-'+CAST(id as varchar(100));");
                // Only locations whose LocationType is 'Vehicle' are changed, and their
                // Description becomes 'Reg-' plus id. Every other location type keeps its
                // Description.
                sqlStep(67, "Anonymizing product location", "update ProductLocation set [Description] = 'Reg-'+CAST(id as varchar(100)) where LocationType='Vehicle' and [Description] <> '' and [Description] is not null;");
                sqlStep(68, "Anonymizing project, part 1", "update Project set CustomerRef = 'Ref-'+CAST(id as varchar(100)) where CustomerRef <> '' and CustomerRef is not null;");
                // Description and Ref get different fillers, so the two columns can still be told
                // apart after anonymization.
                sqlStep(69, "Anonymizing project, part 2", "update Project set [Description] = dbo.SP_AnonymizeText([Description], 'Anonymized description , sometimes long, sometimes short'), Ref = dbo.SP_AnonymizeText(ref, 'Anonymized ref, sometimes long, sometimes short');");
                sqlStep(70, "Anonymizing purchases, part 1", "update PurchaseCreditItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                sqlStep(71, "Anonymizing purchases, part 2", "update PurchaseInvoiceItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                sqlStep(72, "Anonymizing purchases, part 3", "update PurchaseOrderItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // Quote titles use the built-in passage, while Job titles in step 53 use a fixed
                // phrase with the id.
                sqlStep(73, "Anonymizing quotes, part 1", "update Quote set Title = dbo.SP_AnonymizeText(Title, null);");
                sqlStep(74, "Anonymizing quotes, part 2", "update QuoteItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // Reminder values are split by NotificationType. Only 'EMAIL' and 'TEXT_MESSAGE'
                // rows are changed, and any other type is left alone.
                sqlStep(75, "Anonymizing reminderd, part 1", "update ReminderNotification set NotificationValue = 'anonymized-email-'+CAST(id as varchar(100)) where NotificationType = 'EMAIL' and NotificationValue <> '' and NotificationValue is not null;");
                sqlStep(76, "Anonymizing reminderd, part 2", "update ReminderNotification set NotificationValue = 'anonymized-phone-'+CAST(id as varchar(100)) where NotificationType = 'TEXT_MESSAGE' and NotificationValue <> '' and NotificationValue is not null;");
                sqlStep(77, "Anonymizing sales orders", "update SalesOrderItem set Description_HTML = dbo.SP_AnonymizeText(Description_HTML, null), Description_PlainText = dbo.SP_AnonymizeText(Description_PlainText, null);");
                // Caller phone and name on service incidents are replaced in two separate passes,
                // each skipping empty values.
                sqlStep(78, "Anonymizing service incidents, part 1", "update ServiceIncident set CallerContactTelephone= 'anonymized-phone-'+CAST(id as varchar(100)) where CallerContactTelephone <> '' and CallerContactTelephone is not null;");
                sqlStep(79, "Anonymizing service incidents, part 2", "update ServiceIncident set CallerName= 'anonymized-name-'+CAST(id as varchar(100)) where CallerName <> '' and CallerName is not null;");
                // This has no WHERE clause, so every signature loses its date, including rows
                // whose name is empty.
                sqlStep(80, "Anonymizing signatures, part 1", "update Signature set SignatureDate = null;");
                sqlStep(81, "Anonymizing signatures, part 2", "update Signature set SignatureName = 'anonymized-name-'+CAST(id as varchar(100)) where SignatureName <> '' and SignatureName is not null;");
                // Any user name containing 'Admin' is kept, so an admin login still works on the
                // copy. Every other name becomes a random GUID.
                sqlStep(82, "Anonymizing users", "update [User] set UserName = NEWID() where UserName not like '%Admin%' and UserName <> '' and UserName is not null;");
                // This is the last statement, step 83. Step 84 is reached only through the finally
                // block, so NumberOfSteps counts that final status step too.
                sqlStep(83, "Anonymizing vechicles", "update Vehicle set Registration = 'anonymized-reg-'+CAST(id as varchar(100)) where Registration <> '' and Registration is not null;");
            }
            finally
            {
                // This runs even after a failure, so the status always ends on the last step and
                // CAST is switched off again.
                step(84, "Finished.  Database anonymized");
                // Finished is set after the final status, so a poller that sees Finished true also
                // sees step 84 and its message.
                Finished = true;
                // CAST is switched off again whether the run succeeded or threw.
                Sql.allowCASTs = false;
            }

        }

        /// <summary>
        /// Updates only the two progress fields and runs nothing. It is used for the steps that do
        /// their work outside sqlStep.
        /// </summary>
        void step(int stepNumber, string stepDescription)
        {
            // The status is written before the step number. A poller can briefly read the new
            // label with the old number.
            CurrentStatus = stepDescription;
            CurrentStep = stepNumber;
        }

        /// <summary>
        /// Updates the progress before running the statement, so the status shows the step that is
        /// running. The timeout of 600 gives large tables time to finish.
        /// </summary>
        void sqlStep(int stepNumber, string stepDescription, string sql)
        {
            // This repeats the body of step(), so both must be kept in line if progress reporting
            // changes.
            CurrentStatus = stepDescription;
            CurrentStep = stepNumber;
            // The statement runs on the connection context of TContext.Current, unlike dropSP and
            // createSP, which call the Execute overload without a context.
            Sql.Execute(TContext.Current, sql, true, false, 600);
        }


        /// <summary>
        /// Removes the text function so that createSP can define it again. It runs between the
        /// progress updates for steps 1 and 2.
        /// </summary>
        void dropSP()
        {
            // The drop and create name the function without a schema, while every UPDATE calls it
            // as dbo.SP_AnonymizeText.
            Sql.Execute("drop function SP_AnonymizeText", false);
        }

        /// <summary>
        /// Creates the scalar function that every text-replacing UPDATE depends on. It must run
        /// after dropSP and before step 3.
        /// </summary>
        void createSP()
        {
            // The function returns the first N characters of the filler, where N is the input
            // length minus its carriage returns, line feeds and spaces. With a null filler it uses
            // the built-in passage. For example, 'Hello world' (11 characters, 1 space) with the
            // filler 'Anonymized title, ...' gives LEFT(filler, 10), which is 'Anonymized'. A null
            // input makes LEN null, so the result is null. An empty input returns an empty string.
            // The result is never longer than the chosen filler.
            Sql.Execute(@"
create function SP_AnonymizeText(@input varchar(max), @textToUse varchar(max))
returns varchar(max)
as begin
    declare @Work VARCHAR(max)

    declare @AnonimizedText VARCHAR(max)

    if (@textToUse is null)
                set @AnonimizedText = 'To be, or not to be, that is the question: Whether ''tis nobler in the mind to suffer The slings and arrows of outrageous fortune, Or to take Arms against a Sea of troubles, And by opposing end them: to die, to sleep No more; and by a sleep, to say we end The heart-ache, and the thousand natural shocks That Flesh is heir to? ''Tis a consummation Devoutly to be wished. To die, to sleep, To sleep, perchance to Dream; aye, there''s the rub, For in that sleep of death, what dreams may come, When we have shuffled off this mortal coil, Must give us pause. There''s the respect That makes Calamity of so long life: For who would bear the Whips and Scorns of time, The Oppressor''s wrong, the proud man''s Contumely,  The pangs of despised Love, the Law’s delay,  The insolence of Office, and the spurns That patient merit of the unworthy takes, When he himself might his Quietus make With a bare Bodkin? Who would Fardels bear, To grunt and sweat under a weary life, But that the dread of something after death, The undiscovered country, from whose bourn No traveller returns, puzzles the will, And makes us rather bear those ills we have, Than fly to others that we know not of. Thus conscience does make cowards of us all, And thus the native hue of Resolution Is sicklied o''er, with the pale cast of Thought, And enterprises of great pitch and moment, With this regard their Currents turn awry, And lose the name of Action. Soft you now, The fair Ophelia? Nymph, in thy Orisons Be all my sins remember''d.';
	else
		set @AnonimizedText = @textToUse


    set @Work = LEFT(@AnonimizedText, len(@input) - (LEN(@input) - LEN(REPLACE(@input, CHAR(13), '')) + LEN(@input) - LEN(REPLACE(@input, CHAR(10), '')) + LEN(@input) - LEN(REPLACE(@input, ' ', ''))))


    return @work
end;");
        }
    }
}
