/*
 * Defines the data-transfer shapes the template editor exchanges over the network: search
 * settings, print templates and customer print templates with their request and response wrappers,
 * tag file uploads, live share setup, reconnect, upload and download messages, and a document
 * package. The classes that take a data-layer record in their constructor copy fields from
 * TPrintTemplate, GalbeZoCustomerPrintTemplate or GalbeZoCustomerPrintShareSession. Computed flags
 * carry JsonIgnore, so they are left out of the JSON. Live share messages that derive from
 * LiveShareBase each carry a ShareStatus. DocumentPackage alone uses XmlSerializer to turn a
 * DocumentOutline into bytes and back.
 */
using System.Collections.Generic;
using RestSharp;
using Garrora.Data;
using Newtonsoft.Json;
using System;
using System.IO;
using Garrora.Printing.Shared.Document;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.Network
{
	/// <summary>
	/// A new instance starts in Single mode with an empty, non-null OrderRefs list.
	/// </summary>
	public class SearchModeInfo
	{
		public enum eSearchMode
		{
			Single,
			Multi
		}

		public eSearchMode SearchMode { get; set; } = eSearchMode.Single;
		public List<string> OrderRefs { get; set; } = new List<string>();
	}

	public class TemplateEditorTransports
	{
        #region "Print Templates"
        /// <summary>
        /// Template summary sent with GetPrintTemplateResponse; Preview and TemplateData hold raw
        /// bytes.
        /// </summary>
        public class PrintTemplateObject
        {
            public int ID { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            public byte[] Preview { get; set; }
            public string InternalType { get; set; }
            public byte[] TemplateData { get; set; }
            public string SyncGuid { get; set; }
			/// <summary>
			/// True only when InternalType is wrapped in square brackets, e.g. "[Orders]" is true
			/// and "Orders" or "[Orders" is false; InternalType must be set before this is read.
			/// </summary>
			[JsonIgnore]
			public bool IsDbObject
			{
				get { return InternalType.StartsWith("[") && InternalType.EndsWith("]"); }
			}
			/// <summary>
			/// Needs both ID -1 and an empty SyncGuid; the parameterless constructor leaves ID at
			/// 0, so a new object is not blank until ID is set to -1.
			/// </summary>
			[JsonIgnore]
			public bool IsBlank
			{
				get { return ID == -1 && string.IsNullOrEmpty(SyncGuid); }
			}


			public PrintTemplateObject()
            {
                
            }

            /// <summary>
            /// The record's Type fills both Category and InternalType, and Preview and TemplateData
            /// stay null.
            /// </summary>
            public PrintTemplateObject(TPrintTemplate template)
            {
                Category = template.Type;
                Description = template.Description;
                ID = template.ID;
                InternalType = template.Type;
                Title = template.Title;
                SyncGuid = template.SyncGUID;
            }
        }
        #endregion

        #region "Print Templates For Customer"
        public class CustomerPrintTemplateObject
        {
            public int ID { get; set; }
            public int Garrora4ID { get; set; }
            public string Title { get; set; }
            public string Category { get; set; }
            public string CompanyName { get; set; }
            public byte[] Preview { get; set; }
            public string ProductCode { get; set; }
            public byte[] TemplateData { get; set; }
            public string SyncGuid { get; set; }
            public bool Published { get; set; }
            
            public CustomerPrintTemplateObject()
            {
                
            }

            /// <summary>
            /// Title comes from TemplateTitle and Category from TemplateType; Preview and
            /// TemplateData stay null.
            /// </summary>
            public CustomerPrintTemplateObject(GalbeZoCustomerPrintTemplate template)
            {
                ID = template.ID;
                Garrora4ID = template.Garrora4ID;
                Title = template.TemplateTitle;
                CompanyName = template.CompanyName;
                ProductCode = template.ProductCode;
                Published = template.Published;
                SyncGuid = template.SyncGUID;
                Category = template.TemplateType;
            }
        }

        /// <summary>
        /// Identifies the customer by Garrora4ID, CompanyName and ProductCode.
        /// </summary>
        public class CustomerPrintTemplateRequest
        {
            public int Garrora4ID { get; set; }
            public string CompanyName { get; set; }
            public string ProductCode { get; set; }

            public CustomerPrintTemplateRequest()
            {
                
            }
        }

        public class CustomerPrintTemplateResponse
        {
            /// <summary>
            /// Starts as an empty list, so a response with no templates can be iterated without a
            /// null check.
            /// </summary>
            public List<CustomerPrintTemplateObject> Templates { get; set; } = new List<CustomerPrintTemplateObject>();
        }
        #endregion

        #region "Save Template"

        public class UploadCustomerPrintTemplateResponse
        {
            public bool Success { get; set; }
            public int Version { get; set; }
        }
        #endregion

        #region "Print Templates General"
        public class GetPrintTemplateResponse
        {
            public bool Success { get; set; }
            
            /// <summary>
            /// Starts empty, so Success may be false with an empty list rather than a null one.
            /// </summary>
            public List<PrintTemplateObject> PrintTemplates { get; set; } = new List<PrintTemplateObject>();
        }
        
        #endregion

		#region "Tag File Upload"

		/// <summary>
		/// A tag file is sent as its name plus its raw content bytes.
		/// </summary>
		public class TagFile
		{
			public string FileName { get; set; }
			public byte[] Content { get; set; }
		}

		public class TagFileResponse
		{
			public bool Success { get; set; }
			public string ErrorMessage { get; set; }
		}

        #endregion

        #region "LiveShare Requests"
        public class LiveShareSetupRequest
        {
            public string ProductCode { get; set; }
            public string CompanyName { get; set; }
            public string ContactEmail { get; set; }
            public string TemplateGUID { get; set; }
        }

        /// <summary>
        /// ShareCode and SyncGUID are returned alongside CanShare.
        /// </summary>
        public class LiveShareSetupResponse
        {
            public bool CanShare { get; set; }
            public string ShareCode { get; set; }
            public string SyncGUID { get; set; }
        }

        /// <summary>
        /// Reconnects with the share pin plus the customer and template identifiers.
        /// </summary>
        public class LiveShareReconnectReqeust : LiveShareBase
        {
            public string SharePin { get; set; }
            public string ProductCode { get; set; }
            public string CompanyName { get; set; }
            public string TemplateSyncGUID { get; set; }
        }

        public class LiveShareUploadReqeust : LiveShareBase
        {
            public byte[] DocumentPackage { get; set; }
            public string SyncGUID { get; set; }
            public string SharePin { get; set; }
		}

        /// <summary>
        /// Status and AssignedAgent are each paired with a bool flag, ChangeStatus and ChangeAgent.
        /// </summary>
        public class ShareStatus
        {
            public GalbeZoCustomerPrintShareSession.eShareStatus Status { get; set; }
            public bool ChangeStatus { get; set; }
            public string AssignedAgent { get; set; }
            public bool ChangeAgent { get; set; }
        }

        /// <summary>
        /// Adds no members, so a download response has the same shape as an upload request:
        /// DocumentPackage, SyncGUID, SharePin and Status.
        /// </summary>
        public class LiveShareDownloadResponse : LiveShareUploadReqeust
        {

        }
        public class LiveShareBase
        {
            /// <summary>
            /// Initialised so every derived message carries a non-null ShareStatus after
            /// construction.
            /// </summary>
            public ShareStatus Status { get; set; } = new ShareStatus();
        }

        public class LiveShareRequest : LiveShareBase
        {
            public string Pin { get; set; }
            public string SyncGuid { get; set; }
        }

        public class LiveShareClient
        {
            public GalbeZoCustomerPrintShareSession.eShareStatus Status { get; set; }
            public string AssignedAgent { get; set; }
            public LiveShareClient()
            {
                
            }

            /// <summary>
            /// Copies only the status and assigned agent from the session.
            /// </summary>
            public LiveShareClient(GalbeZoCustomerPrintShareSession session)
            {
                Status = session.Status;
                AssignedAgent = session.AssignedAgent;
            }
        }

        public class LiveShareAgent
        {
			public GalbeZoCustomerPrintShareSession.eShareStatus Status { get; set; }
			public string AssignedAgent { get; set; }
			public string CompanyName { get; set; }
			public string ContactEmail { get; set; }
			public string Pin { get; set; }
            public string SyncGuid { get; set; }

            public LiveShareAgent()
            {
                
            }

            /// <summary>
            /// Copies the contact details too, and the session's ServerPin becomes Pin.
            /// </summary>
            public LiveShareAgent(GalbeZoCustomerPrintShareSession session)
            {
                Status = session.Status;
                AssignedAgent = session.AssignedAgent;
                CompanyName = session.CompanyName;
                ContactEmail = session.ContactEmail;
                Pin = session.ServerPin;
                SyncGuid = session.SyncGUID;
            }
        }

        public class LiveShareUploadResponse
        {
            public bool Success { get; set; }
            public string ServerHash { get; set; }
        }
        #endregion

        #region "Document Package"
        

        public class DocumentPackage
        {
            public DocumentOutline Document { get; set; }

            public static byte[] GetBytes(DocumentPackage package)
            {
                // XmlSerializer writes public properties and needs a parameterless constructor,
                // which this class has implicitly.
                XmlSerializer x = new XmlSerializer(typeof(DocumentPackage));

                using (var ms = new MemoryStream())
                {
                    x.Serialize(ms, package);
                    return ms.ToArray();
                }
            }

            public static DocumentPackage GetPackage(byte[] data)
            {
                XmlSerializer x = new XmlSerializer(typeof(DocumentPackage));

                using (var ms = new MemoryStream(data))
                {
                    // The "as" cast yields null for a root that is not a DocumentPackage;
                    // malformed XML makes Deserialize throw InvalidOperationException instead.
                    DocumentPackage doc = x.Deserialize(ms) as DocumentPackage;
                    if (doc != null) return doc;
                }
                return null;
            }
        }
        #endregion
    }
}
