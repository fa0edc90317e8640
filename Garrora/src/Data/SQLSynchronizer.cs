/*
 * Sets up and tears down SQL Server transactional replication by running the replication system
 * procedures as formatted T-SQL. Each public method looks up the current connection's context and
 * calls ElevateConnection with the sa login and the publication database. It runs its procedures
 * and finally hands the returned value to DepressConnection to restore the previous connection.
 * CreatePublication enables publishing, adds the agents and the publication, grants access and
 * adds one article per existing table of the mapped types. CreateSubscription adds a push
 * subscription and its agent, so the publication has to exist first. Every method except
 * CreateSubscription reports progress text through the Feedback delegate.
 */
using System;

using System.Data.SqlClient;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>
    /// Wraps the taking down and set up of SQL replication
    /// between our central office SQL database and local copies
    /// on demo laptops for offline work
    /// </summary>
    public class SQLSynchronizer
	{
        /// <summary>
        /// Login passed as the job login for the log reader, snapshot and push subscription agents,
        /// and granted access to the publication.
        /// </summary>
        private static string username = "sa";
        private static string password = "D3lphin!";
        private static string publicationName = "GarroraCRM";
        private static string publicationDatabase = "Demo_Clikcrm";
        private static string publicationServer = "DEMSQL";
        private static string subscriptionDatabase = "DemoClikcrm";
        /// <summary>
        /// Password given to ElevateConnection for the sa login in every method.
        /// </summary>
        private static string saPassword = "ImDel@wn3r1";
  
        /// <summary>
        /// Describes the delegate used for feedback from the syncronizer
        /// </summary>
        public delegate void FeedBack(string s);

        /// <summary>
        /// Used to add extra level of user friendliness
        /// </summary>
        public FeedBack Feedback;
        

        /// <summary>
        /// Drops a garrora-crm subscription
        /// </summary>
        public void DropSubscription(bool throwOnError)
        {
            // Finds the context of the current connection spec; the same lookup starts every
            // method here.
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(TContext.Current.DbConfig.CurrentConnectionSpec);
            // Elevation happens before the try, so DepressConnection is not called if it throws;
            // once it succeeds, the finally always restores the previous connection info.
            var prevConnInfo = SqlServer.ElevateConnection(ci, "sa", saPassword, publicationDatabase);
            Feedback("Elevating Connection");
            try
            {
                Feedback(string.Format("Dropping subscription {0}", publicationName));
                // Drops every article of the subscription held by the subscriber server;
                // "Dropped." is reported only when Execute returns true.
                if (
                        Sql.Execute(
                                            string.Format(@"EXEC sp_dropsubscription @publication = '{0}', @article = N'all', @subscriber = '{1}'",
                                            publicationName, publicationServer)
                                        )
                    )
                {
                    Feedback(string.Format("Dropped."));
                }

            }
            finally
            {
                SqlServer.DepressConnection(ci, prevConnInfo);
                Feedback("(Connection depressed)");
            }


        }


        /// <summary>
        /// Create a related subscription from the current connection to local Master
        /// </summary>
        public void CreateSubscription()
        {
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(TContext.Current.DbConfig.CurrentConnectionSpec);

            var prevConnInfo = SqlServer.ElevateConnection(ci, "sa", saPassword, publicationDatabase);
            try
            {

                // Adds the subscription first and then its push agent, which refers to that
                // subscription, so the two calls cannot be swapped. No Feedback is sent by this
                // method.
                Sql.Execute(
                                    string.Format(@"exec sp_addsubscription @publication = N'{0}', @subscriber = N'{1}', @destination_db = N'{2}', @subscription_type = N'Push', 
                        @sync_type = N'automatic', @article = N'all', @update_mode = N'read only', @subscriber_type = 0 ",
                                    publicationName, publicationServer, subscriptionDatabase)
                                );


                // Creates the agent job for the subscription just added, running under the
                // configured job login and password.
                Sql.Execute(
                            string.Format(@"exec sp_addpushsubscription_agent @publication = N'{0}', @subscriber = N'{1}', @subscriber_db = N'{2}', @job_login = N'{3}', 
                        @job_password = N'{4}', @subscriber_security_mode = 1, @frequency_type = 64, @frequency_interval = 0, @frequency_relative_interval = 0, 
                        @frequency_recurrence_factor = 0, @frequency_subday = 0, @frequency_subday_interval = 0, @active_start_time_of_day = 0, 
                        @active_end_time_of_day = 235959, @active_start_date = 20130806, @active_end_date = 99991231, @enabled_for_syncmgr = N'False', 
                        @dts_package_location = N'Distributor' ",
                                    publicationName, publicationServer, subscriptionDatabase, username, password)
                                );
            }
            finally
            {
                SqlServer.DepressConnection(ci, prevConnInfo);
            }
        }

        /// <summary>
        /// Drops a garrora-crm publication from Master
        /// </summary>
        public void DropPublication(bool throwOnError)
        {
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(TContext.Current.DbConfig.CurrentConnectionSpec);
            var prevConnInfo = SqlServer.ElevateConnection(ci, "sa", saPassword, publicationDatabase);
            Feedback("Elevating Connection");
            try
            {
                Feedback(string.Format("Dropping publication {0}", publicationName));
                // Removes the publication by name; "Dropped." follows only when Execute returns
                // true.
                if (Sql.Execute(string.Format(@"exec sp_droppublication '{0}'", publicationName)))
                {
                    Feedback(string.Format("Dropped."));
                }

            }
            finally
            {
                SqlServer.DepressConnection(ci, prevConnInfo);
                Feedback("(Connection depressed)");
            }

  
        }

        /// <summary>
        /// Setup a publication on Master
        /// </summary>
        public void CreatePublication(bool throwOnError)
        {
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(TContext.Current.DbConfig.CurrentConnectionSpec);
            var prevConnInfo = SqlServer.ElevateConnection(ci, "sa", saPassword, publicationDatabase);
            Feedback("Elevating Connection");
            try
            {
                Feedback("Setting replication options (sp_replicationdboption)");
                // Enables publishing on the publication database, which the log reader agent and
                // the publication added below depend on.
                Sql.Execute(string.Format(@"exec [Master].sys.sp_replicationdboption @dbname = N'{0}', @optname = N'publish', @value = N'true';", publicationDatabase));

                try
                {
                    // Errors here are only written to the console, so setup continues to the
                    // publication.
                    Feedback("Adding log reader agent (sp_addlogreader_agent)");
                    Sql.Execute(string.Format(@"exec sys.sp_addlogreader_agent @job_login= N'{0}', @job_password = N'{1}', @publisher_security_mode = 1; ", username, password));
                }
                catch (Exception agentE)
                {
                    //System.Exception exists if already set.
                    System.Console.WriteLine(agentE.Message);
                }

                Feedback(string.Format("Adding publication {0}", publicationName));

                // The description embeds the database and server names in single quotes, written
                // doubled inside the N'' literal so the statement still parses.
                Sql.Execute(string.Format(
                            @"exec sp_addpublication @publication = N'{0}', @description = N'Transactional publication of database ''{1}'' from Publisher ''{2}''.', 
                            @sync_method = N'concurrent', @retention = 0, @allow_push = N'true', @allow_pull = N'true', @allow_anonymous = N'true', 
                            @enabled_for_internet = N'false', @snapshot_in_defaultfolder = N'true', @compress_snapshot = N'false', @ftp_port = 21, 
                            @ftp_login = N'anonymous', @allow_subscription_copy = N'false', @add_to_active_directory = N'false', @repl_freq = N'continuous', 
                            @status = N'active', @independent_agent = N'true', @immediate_sync = N'true', @allow_sync_tran = N'false', @autogen_sync_procs = N'false', 
                            @allow_queued_tran = N'false', @allow_dts = N'false', @replicate_ddl = 1, @allow_initialize_from_backup = N'false', @enabled_for_p2p = N'false', 
                            @enabled_for_het_sub = N'false';",
                            publicationName, publicationDatabase, publicationServer)
                            );


                Feedback("Adding snapshot");
                // Adds the snapshot agent for the new publication under the same job login.
                Sql.Execute(string.Format(@"exec sp_addpublication_snapshot @publication = N'{0}', @frequency_type = 1, @frequency_interval = 0, @frequency_relative_interval = 0, 
                            @frequency_recurrence_factor = 0, @frequency_subday = 0, @frequency_subday_interval = 0, @active_start_time_of_day = 0, 
                            @active_end_time_of_day = 235959, @active_start_date = 0, @active_end_date = 0, @job_login = N'{1}', @job_password = N'{2}', 
                            @publisher_security_mode = 1;",
                                                    publicationName, username, password));



                Feedback("Granting user access...");

                // The first two grants use the one-argument Execute. The service-account and
                // distributor_admin grants that follow pass false as the second argument, and each
                // Feedback line appears only when Execute returns true.
                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'sa';", publicationName)))
                    Feedback("...for sa");

                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'{1}';", publicationName, username)))
                    Feedback(string.Format("...for {0}", username));


                // thorw_on error = false for these ones:
                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'NT SERVICE\Winmgmt';", publicationName), false))
                    Feedback(string.Format("...for NT SERVICE\\Winmgmt"));

                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'NT SERVICE\SQLWriter';", publicationName), false))
                    Feedback(string.Format("...for NT SERVICE\\SQLWriter"));

                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'NT SERVICE\SQLSERVERAGENT';", publicationName), false))
                    Feedback(string.Format("...for NT SERVICE\\SQLSERVERAGENT"));

                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'NT Service\MSSQLSERVER';", publicationName), false))
                    Feedback(string.Format("...for NT SERVICE\\MSSQLSERVER"));

                if (Sql.Execute(string.Format(@"exec sp_grant_publication_access @publication = N'{0}', @login = N'distributor_admin';", publicationName), false))
                    Feedback(string.Format("...for distributor_admin"));


                // Walks the type metadata and adds one article per type deriving directly from
                // TBase, except TTEMPLATE. TableExists short-circuits the &&, so a missing table
                // never reaches sp_addarticle and only shows up as its console line.
                foreach (var obj in TConst.ObjectMetadata)
                {
                    if (obj.Key.BaseType == typeof(TBase) && obj.Key != typeof(TTEMPLATE))
                    {
                        Console.WriteLine(obj.Value.DatabaseTable);

                        // Brackets are stripped so the bare name serves as article, source and
                        // destination table and inside the generated procedure names. For example,
                        // [Contact] gives article Contact and insert command CALL
                        // [sp_MSins_dboContact].
                        if (
                                Sql.TableExists(obj.Value.DatabaseTable) 
                                && 
                                Sql.Execute(string.Format(
                                @"exec sp_addarticle @publication = N'{0}', @article = N'{1}', @source_owner = N'dbo', @source_object = N'{1}', 
                                @type = N'logbased', @description = N'', @creation_script = N'', @pre_creation_cmd = N'drop', @schema_option = 0x000000000803509F, 
                                @identityrangemanagementoption = N'manual', @destination_table = N'{1}', @destination_owner = N'dbo', @status = 24, 
                                @vertical_partition = N'false', @ins_cmd = N'CALL [sp_MSins_dbo{1}]', @del_cmd = N'CALL [sp_MSdel_dbo{1}]', 
                                @upd_cmd = N'SCALL [sp_MSupd_dbo{1}]' ",
                                publicationName, obj.Value.DatabaseTable.Replace("[", "").Replace("]", "")))
                                )
                        {
                            Feedback(String.Format("Adding table/article {0} to publication", obj.Value.DatabaseTable.Replace("[", "").Replace("]", "")));
                        }
                    }

                } //end-foreach

                // Reached only when every step above completed without an exception.
                Feedback("");
                Feedback(string.Format("Bish, bash, bosh.  Done."));
                Feedback(string.Format("Publication {0} created on {1}", publicationName, publicationDatabase));
                Feedback("");
            }
            catch (Core.Exceptions.DbException e )
            {
                // The message is kept in the static ERROR_MESSAGE even when throwOnError is false,
                // so callers can read it afterwards. For the eDatabaseAlreadyPublished error the
                // distribution guidance is sent first. Exceptions other than
                // Core.Exceptions.DbException propagate regardless of throwOnError.
                ERROR_MESSAGE = e.Message;
                if (e.Error == Core.Db.Errors.eDatabaseAlreadyPublished)
                    configureDistribution();
                if (throwOnError)
                    throw e;
            }
            finally
            {
                SqlServer.DepressConnection(ci, prevConnInfo);
                Feedback("(Connection depressed)");
            }

        }

        /// <summary>
        /// Configures nothing itself; it only sends the manual instructions to Feedback and the
        /// console.
        /// </summary>
        private void configureDistribution()
        {

            string s = "\r\nSo, the replication needs to be configured, which i haven't done automatically yet. Easiest way, for the moment, is to right\r\nclick on the \"Replication\" folder in SQL, and select \"Configure Distribution\".  At some point, I should do it all via TSQL";

            Feedback(s);
            System.Console.WriteLine(s);
        }


        /// <summary>
        /// Shared by all instances; holds the last DbException message from CreatePublication and
        /// is not reset when a later run succeeds.
        /// </summary>
        public static string ERROR_MESSAGE = "";

    }
}
