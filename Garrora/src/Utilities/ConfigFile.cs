/*
 * Reads and rewrites one XML configuration file, whose path comes from
 * CoreSettings.System.ConfigFile and which holds optional Features, Product and DefaultSQLServer
 * sections and a Connections list under a GarroraConfig root. Each reader scans the whole file
 * once with a forward-only XmlTextReader, tracks which element it is inside with boolean flags,
 * and matches element names case-insensitively. Nothing is updated in place: each Write method
 * first reads the sections it is not replacing, then WriteConfigToXMLConfigFile recreates the
 * entire file from those values, so the reads must finish before the write opens the file. When no
 * file exists, the product and features readers first create a default one holding a single Access
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


using Core;
using Core.Exceptions;

////////////////////////////////////////////////////////////////////////////////
//	Provides functions for reading and writing configuration files.
////////////////////////////////////////////////////////////////////////////////

namespace Garrora.Utilities
{
    /// <summary>
    /// Holds no instance state; the nested classes carry one section each between the readers and
    /// WriteConfigToXMLConfigFile.
    /// </summary>
    public class ConfigFile
    {
        ////////////////////////////////////////////////////////////////////////
        public class XMLProduct
        {
            /// <summary>
            /// Set together with ExceptionOccuredReadingFile when the file could not be created or
            /// opened, and set alone when the XML could not be parsed, so the second flag tells the
            /// two cases apart.
            /// </summary>
            public bool ExceptionOccuredReadingXML;
            public bool ExceptionOccuredReadingFile;
            public string MachineName { get; set; }
            /// <summary>
            /// Taken from the last Product element in the file, or from the command line when
            /// ReadProductFromXMLConfigFile is asked to prefer it.
            /// </summary>
            public string CompanyName { get; set; }
            public string ProductCode { get; set; }
        }

        ////////////////////////////////////////////////////////////////////////
        public class XMLFeatures
        {
            public bool ExceptionOccuredReadingXML;
            public bool ExceptionOccuredReadingFile;
            /// <summary>
            /// Values read from the file are lowercased; WriteConfigToXMLConfigFile writes them
            /// back in list order and leaves out the Features section when the list is empty.
            /// </summary>
            public List<string> Features { get; set; }

            public XMLFeatures()
            {
                // Created here so that readers and writers can add to or count Features without
                // checking for null.
                Features = new List<string>();
            }
        }

        ////////////////////////////////////////////////////////////////////////
        public class XMLDefaultSQLServer
        {
            /// <summary>
            /// The writer emits the DefaultSQLServer section only when this is true, so a false
            /// value disappears from the file at the next rewrite.
            /// </summary>
            public bool AllowCreate;
            /// <summary>
            /// Lowercased text from inside DefaultSQLServer; it stays null when the file is missing
            /// and becomes empty after a read failure.
            /// </summary>
            public string Server;
        }

        ////////////////////////////////////////////////////////////////////////
        public static bool Exists()
        {
            // Only checks that the file is present, not that it parses.
            return File.Exists(CoreSettings.System.ConfigFile);
        }

        ////////////////////////////////////////////////////////////////////////
        public static XMLDefaultSQLServer ReadDefaultSQLDatabaseFromXMLConfigFile()
        {
            // Returned unchanged, with AllowCreate false and Server null, when the file does not
            // exist.
            var xMLDefaultSQLSettings = new XMLDefaultSQLServer();
            if (File.Exists(CoreSettings.System.ConfigFile))
            {
                // Declared outside the try so that the finally block can close it.
                XmlTextReader xr = null;
                try
                {
                    xr = new XmlTextReader(CoreSettings.System.ConfigFile);
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities that the file refers to.
                    xr.XmlResolver = null;
                    bool inDefaultSQLServer = false;
                    while (xr.Read())
                    {
                        xr.MoveToElement();
                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "defaultsqlserver")
                        {
                            inDefaultSQLServer = true;
                            try
                            {
                                // A missing AllowCreate attribute makes GetAttribute return null
                                // and ToLower throw, and the catch turns that into false. Any
                                // letter case of "true" counts, so the "True" written by
                                // WriteConfigToXMLConfigFile reads back as true.
                                xMLDefaultSQLSettings.AllowCreate = xr.GetAttribute("AllowCreate").ToLower() == "true";
                            }
                            catch
                            {
                                xMLDefaultSQLSettings.AllowCreate = false;
                            }
                        }
                        
                        // The flag stays set through the nested Server start tag, so the Server
                        // child's text is captured. Indentation between elements arrives as
                        // Whitespace nodes, not Text, and is ignored.
                        if (xr.NodeType == XmlNodeType.Text & inDefaultSQLServer)
                        {
                            xMLDefaultSQLSettings.Server = xr.Value.ToLower();
                        }

                        // Any closing tag clears the flag, so the first one after DefaultSQLServer
                        // opens, normally the Server child's, ends the capture.
                        if (xr.NodeType == XmlNodeType.EndElement)
                        {
                            inDefaultSQLServer = false;
                        }
                    }
                }
                catch
                {
                    // Any failure, including malformed XML, yields AllowCreate false and an empty
                    // Server instead of an exception.
                    xMLDefaultSQLSettings.AllowCreate = false;
                    xMLDefaultSQLSettings.Server = "";
                }
                finally
                {
                    xr.Close();
                }
            }
            return xMLDefaultSQLSettings;
        }

        ////////////////////////////////////////////////////////////////////////
        public static XMLFeatures ReadFeaturesFromXMLConfigFile()
        {
            bool inFeatures = false;
            var retVal = new XMLFeatures
            {
                ExceptionOccuredReadingXML = false,
                ExceptionOccuredReadingFile = false
            };

            // Ensure that there is a config file, if not then create one using the default values

            if (!File.Exists(CoreSettings.System.ConfigFile))
            {
                // The default file holds only this Access connection pointing at the demo
                // database. The other three arguments are null, so no Features, Product or
                // DefaultSQLServer section is written and the read below finds an empty Features
                // list.
                List<ConnectionSectionElement> retVal2 = new List<ConnectionSectionElement>();
                ConnectionSectionElement cse = new ConnectionSectionElement("Demo Access Database");
                cse.DatabaseType = eDatabaseType.Access;
                cse.FileLoc = CoreSettings.System.DemoAccessDatabase;
                retVal2.Add(cse);
                try
                {
                    // Write failures set the exception flags, so the read below is skipped.
                    ConfigFile.WriteConfigToXMLConfigFile(retVal2, null, null, null);
                }
                catch (Core.Exceptions.ConfigException e)
                {
                    retVal.ExceptionOccuredReadingXML = true;
                    retVal.ExceptionOccuredReadingFile = true;
                }
            }
            XmlTextReader xr = null;
            try
            {
                // Constructing the reader can fail, and that failure sets both flags below.
                xr = new XmlTextReader(CoreSettings.System.ConfigFile);
                xr.XmlResolver = null;
            }
            catch
            {
                retVal.ExceptionOccuredReadingXML = true;
                retVal.ExceptionOccuredReadingFile = true;
            }
            // Either a failed default write or a failed reader construction skips parsing, and the
            // method returns an empty Features list with both flags set.
            if (!retVal.ExceptionOccuredReadingXML)
            {
                try
                {
                    while (xr.Read())
                    {
                        xr.MoveToElement();
                        // Features are collected from every text node between the Features tag and
                        // its closing tag; each Feature child closes on its own end tag.
                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "features")
                        {
                            inFeatures = true;
                        }
                        // Only the closing Features tag clears inFeatures, so every Feature child
                        // is collected.
                        if (xr.NodeType == XmlNodeType.Text & inFeatures)
                        {
                            // Lowercasing makes "Reports" and "reports" the same value; duplicates
                            // are kept as separate entries.
                            retVal.Features.Add(xr.Value.ToLower());
                        }
                        if (xr.NodeType == XmlNodeType.EndElement && xr.Name.ToLower() == "features")
                        {
                            inFeatures = false;
                        }
                    }
                }
                catch (XmlException)
                {
                    // Malformed XML sets only the XML flag; Features keeps whatever was collected
                    // before the error.
                    retVal.ExceptionOccuredReadingXML = true;
                }
                finally
                {
                    xr.Close();
                }
            }

            return retVal;
        }

        ////////////////////////////////////////////////////////////////////////
        public static XMLProduct ReadProductFromXMLConfigFile(bool useCommandLineIfPresent)
        {
            bool inCompanyName = false;
            bool inProductCode = false;
            bool productElement = false;
            var retVal = new XMLProduct
            {
                ExceptionOccuredReadingXML = false,
                ExceptionOccuredReadingFile = false
            };


            // Ensure that there is a config file, if not then create one using the default values

            if (!File.Exists(CoreSettings.System.ConfigFile))
            {
                // Same default-file creation as in ReadFeaturesFromXMLConfigFile. The new file has
                // no Product section, so CompanyName and ProductCode stay null unless the command
                // line supplies them.
                List<ConnectionSectionElement> retVal2 = new List<ConnectionSectionElement>();

                ConnectionSectionElement cse = new ConnectionSectionElement("Demo Access Database");
                cse.DatabaseType = eDatabaseType.Access;
                cse.FileLoc = CoreSettings.System.DemoAccessDatabase;
                retVal2.Add(cse);
                try
                {
                    ConfigFile.WriteConfigToXMLConfigFile(retVal2, null, null, null);
                }
                catch (Core.Exceptions.ConfigException e)
                {
                    retVal.ExceptionOccuredReadingXML = true;
                    retVal.ExceptionOccuredReadingFile = true;
                }
            }

            XmlTextReader xr = null;
            try
            {
                xr = new XmlTextReader(CoreSettings.System.ConfigFile);
                xr.XmlResolver = null;
            }
            catch
            {
                retVal.ExceptionOccuredReadingXML = true;
                retVal.ExceptionOccuredReadingFile = true;
            }
            // When setup failed, parsing is skipped, but the command-line overrides below still
            // apply.
            if (!retVal.ExceptionOccuredReadingXML)
            {
                try
                {
                    // Values gather in these locals and are copied to retVal only at a closing
                    // Product tag, so CompanyName or ProductCode text outside a Product element is
                    // never returned.
                    string companyName = "";
                    string productCode = "";
                    while (xr.Read())
                    {
                        xr.MoveToElement();
                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "product")
                        {
                            // Each Product start tag discards earlier values, so the last Product
                            // wins: products A/1 then B/2 give CompanyName B and ProductCode 2. A
                            // Product without a ProductCode child commits an empty string.
                            companyName = "";
                            productCode = "";
                            productElement = false;
                        }

                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "companyname")
                        {
                            inCompanyName = true;
                        }
                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "productcode")
                        {
                            inProductCode = true;
                        }

                        if (xr.NodeType == XmlNodeType.Text & inCompanyName && productElement == false)
                        {
                            companyName = xr.Value;
                        }
                        if (xr.NodeType == XmlNodeType.Text & inProductCode && productElement == false)
                        {
                            productCode = xr.Value;
                        }
                        // Every closing tag, including the CompanyName and ProductCode ones,
                        // clears both flags, so only text directly inside those elements is taken.
                        if (xr.NodeType == XmlNodeType.EndElement)
                        {
                            inCompanyName = false;
                            inProductCode = false;
                            if (xr.Name.ToLower() == "product" && productElement == false)
                            {
                                retVal.CompanyName = companyName;
                                retVal.ProductCode = productCode;
                            }
                        }
                    }
                }
                catch (XmlException)
                {
                    retVal.ExceptionOccuredReadingXML = true;
                }
                finally
                {
                    xr.Close();
                }
            }
            // Command-line values replace file values only when they are non-empty, and each is
            // applied on its own, so a command-line company can pair with the file's product code.
            if (useCommandLineIfPresent)
            {
                if (!String.IsNullOrEmpty(TContext.Current.ConnectionSpecificData.CompanyFromCommandLine))
                {
                    retVal.CompanyName = TContext.Current.ConnectionSpecificData.CompanyFromCommandLine;
                }
                if (!String.IsNullOrEmpty(TContext.Current.ConnectionSpecificData.ProductCodeFromCommandLine))
                {
                    retVal.ProductCode = TContext.Current.ConnectionSpecificData.ProductCodeFromCommandLine;
                }
            }
            return retVal;
        }

        ////////////////////////////////////////////////////////////////////////
        private static void WriteConnectionXML(ref XmlTextWriter tw, ConnectionSectionElement cse)
        {
            // Some children are written only when the value differs from a fixed one
            // (ConnectionTimeout 15, CommandTimeout 30, DebugLevel 5, UseConnect true, v4 true,
            // Encrypted false, IsDevice false). When such a child is absent, the reader leaves the
            // property as ConnectionSectionElement initialises it.
            tw.WriteStartElement("Connection");
            // The reader passes this attribute to the ConnectionSectionElement constructor as the
            // connection's name.
            tw.WriteAttributeString("Name", cse.Name);
            if (!String.IsNullOrEmpty(cse.Pool))
            {
                tw.WriteAttributeString("Pool", cse.Pool);
            }

            if (cse.UpdateDatabaseFilePath)
            {
                // bool.ToString gives "True", which the reader's bool.TryParse accepts; when the
                // value is false the attribute is left out, and TryParse of the missing value
                // yields false.
                tw.WriteAttributeString("UpdateDatabaseFilePath", cse.UpdateDatabaseFilePath.ToString());
            }
            tw.WriteElementString("DatabaseType", cse.DatabaseType.ToString());
            tw.WriteElementString("TransportProtocol", cse.TransportProtocol.ToString());

            // Only written when not "". WriteConfigToXMLConfigFile blanks User and Password for
            // Access connections, so Access entries written through it carry no credentials.
            if (cse.User != "")
            {
                tw.WriteElementString("User", cse.User);
            }
            if (cse.Password != "")
            {
                tw.WriteElementString("Password", cse.Password);
            }
            // SQL Server connections put the database name in Database, and Access connections put
            // the file location in the same element, which is why the reader copies Database into
            // both DbName and FileLoc. Other database types write no Database element.
            if (cse.DatabaseType == eDatabaseType.SQLServer)
            {
                tw.WriteElementString("Database", cse.DbName);
                tw.WriteElementString("Server", cse.Server);
                if (cse.Instance != "")
                {
                    tw.WriteElementString("Instance", cse.Instance);
                }

                if (cse.Other != "")
                {
                    tw.WriteElementString("Other", cse.Other);
                }
            }
            else if (cse.DatabaseType == eDatabaseType.Access)
            {
                tw.WriteElementString("Database", cse.FileLoc);
            }
            // For example, a ConnectionTimeout of 15 writes nothing, while 20 writes a
            // ConnectionTimeout element containing 20.
            if (cse.ConnectionTimeout != 15)
            {
                tw.WriteElementString("ConnectionTimeout", cse.ConnectionTimeout.ToString());
            }
            if (cse.CommandTimeout != 30)
            {
                tw.WriteElementString("CommandTimeout", cse.CommandTimeout.ToString());
            }
            if (cse.DebugLevel != 5)
            {
                tw.WriteElementString("DebugLevel", cse.DebugLevel.ToString());
            }
            if (cse.IsDevice == true)
            {
                // Written as "true" to suit the reader's Convert.ToBoolean. UseConnect, Encrypted
                // and v4 use Yes/No instead, which the reader compares lowercased against "yes".
                tw.WriteElementString("IsDevice", "true");
            }
            if (cse.UseConnect == false)
            {
                tw.WriteElementString("UseConnect", "No");
            }

            if (cse.Encrypted)
            {
                tw.WriteElementString("Encrypted", "Yes");
            }

            // V4
            if (cse.v4 == false)
            {
                tw.WriteElementString("v4", "No");
            }

            // SkyNet is written for every connection with both attributes, so reading it back
            // finds them.
            tw.WriteStartElement("SkyNet");
            tw.WriteAttributeString("DesktopNotifications", cse.DesktopNotification ? "Yes" : "No");
            tw.WriteAttributeString("WriteReadTimes", cse.WriteReadTime ? "Yes" : "No");
            tw.WriteEndElement();

            if (!String.IsNullOrEmpty(cse.ApplicationName))
            {
                tw.WriteElementString("ApplicationName", cse.ApplicationName);
            }
            // Always written. The isolation level is written by enum name and parsed back
            // case-insensitively by Enum.Parse.
            tw.WriteElementString("MaxPoolSize", cse.MaxPoolSize.ToString());
            tw.WriteElementString("TransactionIsolationLevel", cse.TransactionIsolationLevel.ToString());
            if (!String.IsNullOrEmpty(cse.SOAPTransportKey))
            {
                tw.WriteElementString("SOAPTransportKey", cse.SOAPTransportKey);
            }
            // Closes Connection; the caller must already have opened the Connections element.
            tw.WriteEndElement();
        }

        ////////////////////////////////////////////////////////////////////////
        public static void WriteConnectionsToXMLConfigFile(List<ConnectionSectionElement> connections)
        {
            // Reads every other section before WriteConfigToXMLConfigFile truncates the file. The
            // product is read with command-line overrides applied, so those values are saved into
            // the file. If no file exists, this read creates the default one first.
            XMLProduct xProduct = ReadProductFromXMLConfigFile(true);
            XMLFeatures xFeature = ReadFeaturesFromXMLConfigFile();
            XMLDefaultSQLServer xMLDefaultSQLSettings = ReadDefaultSQLDatabaseFromXMLConfigFile();

            try
            {
                WriteConfigToXMLConfigFile(connections, xProduct, xFeature, xMLDefaultSQLSettings);
            }
            catch (Core.Exceptions.ConfigException e)
            {
                // A write failure reaches the caller unchanged; unlike the other two writers, this
                // method reports failure by exception, not by return value.
                throw;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        public static bool WriteProductToXMLConfigFile(XMLProduct product)
        {
            bool retVal = true;
            // This read happens before the features read can create a default file, so when no
            // file exists this list is the single NONE entry and that is what gets written. A
            // malformed file makes it throw ConfigException, which is not caught here.
            List<ConnectionSectionElement> connections = ReadDatabaseConnectionsFromXMLConfigFile(true);
            XMLFeatures xFeatures = ReadFeaturesFromXMLConfigFile();
            XMLDefaultSQLServer xMLDefaultSQLSettings = ReadDefaultSQLDatabaseFromXMLConfigFile();

            try
            {
                retVal = ConfigFile.WriteConfigToXMLConfigFile(connections, product, xFeatures, xMLDefaultSQLSettings);
            }
            catch (Core.Exceptions.ConfigException e)
            {
                // Only ConfigException, raised when the file cannot be opened for writing, turns
                // into false; other exceptions propagate.
                retVal = false;
            }

            return retVal;
        }

        ////////////////////////////////////////////////////////////////////////
        public static bool WriteFeaturesToXMLConfigFile(XMLFeatures features)
        {
            bool retVal = true;
            List<ConnectionSectionElement> connections = ReadDatabaseConnectionsFromXMLConfigFile(true);
            // Read without command-line overrides, so only product values already in the file are
            // kept.
            XMLProduct product = ReadProductFromXMLConfigFile(false);
            XMLDefaultSQLServer xMLDefaultSQLSettings = ReadDefaultSQLDatabaseFromXMLConfigFile();

            try
            {
                retVal = ConfigFile.WriteConfigToXMLConfigFile(connections, product, features, xMLDefaultSQLSettings);
            }
            catch (Core.Exceptions.ConfigException e)
            {
                retVal = false;
            }

            return retVal;
        }

        ////////////////////////////////////////////////////////////////////////
        public static bool WriteConfigToXMLConfigFile(List<ConnectionSectionElement> connections, XMLProduct product, XMLFeatures features, XMLDefaultSQLServer defaultServer)
        {
            // Never set to false; failure to open the file is reported by ConfigException instead.
            bool retVal = true;
            string companyName = "";
            string productCode = "";
            // A null product writes no Product section at all.
            if (product != null)
            {
                companyName = product.CompanyName;
                productCode = product.ProductCode;
            }

            XmlTextWriter xw = null;
            try
            {
                // Creating the writer replaces any existing file, so every section not passed in
                // is lost. Any failure to create it becomes a ConfigException naming the path.
                xw = new XmlTextWriter(CoreSettings.System.ConfigFile, null);
            }
            catch
            {
                throw new Core.Exceptions.ConfigException("Error writing file " + CoreSettings.System.ConfigFile);
            }
            xw.Formatting = Formatting.Indented;
            xw.Indentation = 4;

            xw.WriteStartDocument();

            xw.WriteComment("Garrora 4 configuration file");

            xw.WriteStartElement("GarroraConfig");

            // features

            if (features != null && features.Features.Count > 0)
            {
                xw.WriteStartElement("Features");
                foreach (string f in features.Features)
                {
                	xw.WriteElementString("Feature", f);
                }
                xw.WriteEndElement();
            }

            // Write product
            if (product != null)
            {
                xw.WriteStartElement("Product");

                xw.WriteElementString("CompanyName", companyName);
                xw.WriteElementString("ProductCode", productCode);
                xw.WriteEndElement();
            }
            // Write defaultServer
            if (defaultServer != null && defaultServer.AllowCreate == true)
            {
                // Reached only when AllowCreate is true, so a default server with AllowCreate
                // false is not kept in the file.
                xw.WriteStartElement("DefaultSQLServer");
                if (defaultServer.AllowCreate)
                {
                    xw.WriteAttributeString("AllowCreate", "True");
                }
                else
                {
                    xw.WriteAttributeString("AllowCreate", "False");
                }
                xw.WriteElementString("Server", defaultServer.Server);
                xw.WriteEndElement();
            }

            // Write connections

            if (connections != null)
            {
                foreach (ConnectionSectionElement cse in connections)
                {
                    // Blanks the fields that do not apply to each database type, because the
                    // reader fills both DbName and FileLoc from the one Database element. This
                    // changes the caller's ConnectionSectionElement objects, not copies.
                    if (cse.DatabaseType == eDatabaseType.Access)
                    {
                        cse.User = "";
                        cse.Password = "";
                        cse.DbName = "";
                        cse.Instance = "";
                    }
                    else if (cse.DatabaseType == eDatabaseType.SQLServer)
                    {
                        cse.FileLoc = "";
                    }
                }

                // A null list writes no Connections element; an empty list writes an empty one.
                xw.WriteStartElement("Connections");

                foreach (ConnectionSectionElement cse in connections)
                {
                    WriteConnectionXML(ref xw, cse);
                }
                xw.WriteEndElement();
            }

            // End document            

            xw.WriteEndElement();

            xw.WriteEndDocument();

            // Closing flushes the indented output and releases the file so that the readers can
            // open it again.
            xw.Close();

            return retVal;
        }

        ////////////////////////////////////////////////////////////////////////
        public static List<ConnectionSectionElement> ReadDatabaseConnectionsFromXMLConfigFile(bool addNoneConnection = true)
        {
            // Uses the configured path; the overload below also accepts another file.
            return ReadDatabaseConnectionsFromXMLConfigFile(CoreSettings.System.ConfigFile, addNoneConnection);
        }

        ////////////////////////////////////////////////////////////////////////
        public static List<ConnectionSectionElement> ReadDatabaseConnectionsFromXMLConfigFile(string configFile, bool addNoneConnection = true)
        {
            // Holds the lowercased name of the most recently opened element, which becomes the key
            // for the text that follows it.
            string elementName = "";
            bool inElement = false;
            bool inConnection = false;
            string name = "";
            string pool = "";
            bool updateDatabaseFilePath = false;
            // Collects the child text of the current connection by lowercased element name, and is
            // cleared each time a Connection closes.
            var nameValues = new Dictionary<string, string>();
            var retVal = new List<ConnectionSectionElement>();
            bool desktopNotification;
            bool writeReadTime;

            // A missing file with addNoneConnection returns only the placeholder named NONE;
            // without it, the method falls through and returns an empty list.
            if (File.Exists(configFile) == false)
            {
                if (addNoneConnection)
                {
                    ConnectionSectionElement cse = new ConnectionSectionElement("NONE");
                    cse.DatabaseType = eDatabaseType.None;
                    retVal.Add(cse);
                    return retVal;
                }
            }

            // Both flags start as true and keep that value when no SkyNet element or attribute
            // changes them.
            desktopNotification=true;
            writeReadTime=true;
            
            if (File.Exists(configFile))
            {
                // The resolver is cleared for the same reason as in the other readers.
                XmlTextReader xr = new XmlTextReader(configFile);
                xr.XmlResolver = null;
                try
                {
                    while (xr.Read())
                    {
                        xr.MoveToElement();
                        if (xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "connection")
                        {
                            inConnection = true;
                            // A missing Name or Pool attribute gives null. UpdateDatabaseFilePath
                            // becomes false unless the attribute parses as a boolean, because
                            // TryParse writes false on failure.
                            name = xr.GetAttribute("Name");
                            pool = xr.GetAttribute("Pool");
                            bool.TryParse(xr.GetAttribute("UpdateDatabaseFilePath"), out updateDatabaseFilePath);
                        }
                        if (inConnection && xr.NodeType == XmlNodeType.Element && xr.Name.ToLower() == "skynet")
                        {
                            try
                            {
                                // A missing attribute makes ToLower throw, and the empty catch
                                // leaves the flag unchanged.
                                desktopNotification = (xr.GetAttribute("DesktopNotifications").ToLower() == "yes");
                            }
                            catch
                            {
                            }
                            try
                            {
                                writeReadTime = (xr.GetAttribute("WriteReadTimes").ToLower() == "yes");
                            }
                            catch
                            {
                            }
                        }
                        // Builds the element from the collected values when Connection closes; any
                        // key not collected leaves that property as the constructor set it.
                        if (xr.NodeType == XmlNodeType.EndElement && xr.Name.ToLower() == "connection")
                        {
                            ConnectionSectionElement cse = new ConnectionSectionElement(name);
                            cse.Pool = pool;
                            cse.UpdateDatabaseFilePath = updateDatabaseFilePath;
                            if (nameValues.ContainsKey("user"))
                            {
                                cse.User = nameValues["user"];
                            }
                            if (nameValues.ContainsKey("password"))
                            {
                                cse.Password = nameValues["password"];
                            }
                            if (nameValues.ContainsKey("database"))
                            {
                                cse.DbName = nameValues["database"];
                                // Both fields get the same value; WriteConfigToXMLConfigFile later
                                // blanks the one that does not fit the database type.
                                cse.FileLoc = nameValues["database"];
                            }
                            if (nameValues.ContainsKey("server"))
                            {
                                cse.Server = nameValues["server"];
                            }
                            if (nameValues.ContainsKey("other"))
                            {
                                cse.Other = nameValues["other"];
                            }
                            if (nameValues.ContainsKey("instance"))
                            {
                                cse.Instance = nameValues["instance"];
                            }
                            if (nameValues.ContainsKey("connectiontimeout"))
                            {
                                // Non-numeric text makes Convert.ToInt32 throw FormatException,
                                // and an unknown enum name makes Enum.Parse throw
                                // ArgumentException. Neither is an XmlException, so both leave the
                                // method unwrapped.
                                cse.ConnectionTimeout = Convert.ToInt32(nameValues["connectiontimeout"]);
                            }
                            if (nameValues.ContainsKey("commandtimeout"))
                            {
                                cse.CommandTimeout = Convert.ToInt32(nameValues["commandtimeout"]);
                            }
                            if (nameValues.ContainsKey("encrypted"))
                            {
                                cse.Encrypted = nameValues["encrypted"].ToLower() == "yes";
                            }
                            if (nameValues.ContainsKey("v4"))
                            {
                                cse.v4 = (nameValues["v4"].ToLower() == "yes");
                            }
                            if (nameValues.ContainsKey("temporarydb"))
                            {
                                cse.TemporaryDB = (nameValues["temporarydb"].ToLower() == "yes");
                            }
                            if (nameValues.ContainsKey("useguididentity"))
                            {
                                cse.UseGUIDIdentity = (nameValues["useguididentity"].ToLower() == "yes");
                            }
                            if (nameValues.ContainsKey("soaptransportkey"))
                            {
                                cse.SOAPTransportKey = nameValues["soaptransportkey"];
                            }
                            if (nameValues.ContainsKey("transportprotocol"))
                            {
                                cse.TransportProtocol = (eTransportProtocol)Enum.Parse(typeof(eTransportProtocol), nameValues["transportprotocol"], true);
                            }
                            if (nameValues.ContainsKey("databasetype"))
                            {
                                cse.DatabaseType = (eDatabaseType)Enum.Parse(typeof(eDatabaseType), nameValues["databasetype"], true);
                            }
                            if (nameValues.ContainsKey("debuglevel"))
                            {
                                cse.DebugLevel = Convert.ToInt32(nameValues["debuglevel"]);
                            }
                            if (nameValues.ContainsKey("maxpoolsize"))
                            {
                                cse.MaxPoolSize = Convert.ToInt32(nameValues["maxpoolsize"]);
                            }
                            if (nameValues.ContainsKey("applicationname"))
                            {
                                cse.ApplicationName = nameValues["applicationname"];
                            }
                            if (nameValues.ContainsKey("transactionisolationlevel"))
                            {
                                cse.TransactionIsolationLevel = (eTransactionIsolationLevel)Enum.Parse(typeof(eTransactionIsolationLevel), nameValues["transactionisolationlevel"], true);
                            }
                            if (nameValues.ContainsKey("isdevice"))
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any case and
                                // throws on "Yes".
                                cse.IsDevice = Convert.ToBoolean(nameValues["isdevice"]);
                            }
                            if (nameValues.ContainsKey("connectionpooling"))
                            {
                                cse.ConnectionPooling = Convert.ToBoolean(nameValues["connectionpooling"]);
                            }
                            if (nameValues.ContainsKey("useconnect"))
                            {
                                cse.UseConnect = (nameValues["useconnect"].ToLower() == "yes");
                            }
                            cse.WriteReadTime = writeReadTime;
                            cse.DesktopNotification = desktopNotification;

                            nameValues.Clear();
                            retVal.Add(cse);
                            name = "";
                            inConnection = false;
                        }
                        // Runs for every element, including Connection and SkyNet. Any closing tag
                        // clears the name, so text that follows a nested element's end is not
                        // stored.
                        if (xr.NodeType == XmlNodeType.Element)
                        {
                            elementName = xr.Name.ToLower();
                            inElement = true;
                        }
                        if (xr.NodeType == XmlNodeType.EndElement)
                        {
                            elementName = "";
                            inElement = false;
                        }
                        if (xr.NodeType == XmlNodeType.Text & inElement & inConnection)
                        {
                            // Dictionary.Add throws ArgumentException when the same child element
                            // appears twice in one connection; that exception escapes the
                            // XmlException catch.
                            nameValues.Add(elementName, xr.Value);
                        }
                    }
                }
                catch (XmlException e)
                {
                    // Malformed XML is rethrown as ConfigException carrying the path and the
                    // parser's message.
                    throw new Core.Exceptions.ConfigException("Error reading file " + configFile + ": " + e.Message);
                }
                finally
                {
                    xr.Close();
                }
            }
            // With a file that has no Connection elements, the placeholder is added, so whenever
            // addNoneConnection is true and the method returns, the list has at least one entry.
            if (retVal.Count == 0 & addNoneConnection)
            {
                ConnectionSectionElement cse = new ConnectionSectionElement("NONE");
                cse.DatabaseType = eDatabaseType.None;
                retVal.Add(cse);
            }
            return retVal;
        }
    }
}
