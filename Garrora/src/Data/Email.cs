/*
 * Two plain data holders: one pairs a module record with an optional print template, and the other
 * carries an item's type, ID, description, title, created and modified dates, and emailed flag.
 */
using System;

namespace Garrora.Data
    {

    #region EmailPrintTemplateWrapper
    public class EmailPrintTemplateWrapper
        {
        public TBase ModuleBaseObject { get; set; }
        public TPrintTemplate PrintTemplate { get; set; }
        /// <summary>
        /// The constructor never sets this, so it stays false until a caller assigns it.
        /// </summary>
        public bool IsBaseObject { get; set; }

        /// <summary>
        /// printTemplate may be omitted, which leaves PrintTemplate null.
        /// </summary>
        public EmailPrintTemplateWrapper(TBase moduleBaseObject, TPrintTemplate printTemplate = null)
            {
            ModuleBaseObject = moduleBaseObject;
            PrintTemplate = printTemplate;
            }

        }
    #endregion

    #region ObjectForSelectionmodel Class
    public class ObjectForSelectionModel
        {
        public Type ItemType { get; set; }
        public string ItemTypeFriendly { get; set; }
        public int ItemID { get; set; }
        public string ItemDescription { get; set; }
        public string ItemTitle { get; set; }
        public DateTime ItemDateCreated { get; set; }
        public DateTime ItemDateModified { get; set; }
        public bool ItemIsEmailed { get; set; }

        /// <summary>
        /// itemTitle is the last parameter and optional, so callers that omit it get a null
        /// ItemTitle; every other value is stored exactly as passed.
        /// </summary>
        public ObjectForSelectionModel(Type itemType, string itemTypeFriendly, int itemID, string itemDescription, DateTime itemDateCreated, DateTime itemDateModified, bool itemIsEmailed, string itemTitle = null)
            {
            ItemType = itemType;
            ItemTypeFriendly = itemTypeFriendly;
            ItemID = itemID;
            ItemDescription = itemDescription;
            ItemDateCreated = itemDateCreated;
            ItemDateModified = itemDateModified;
            ItemIsEmailed = itemIsEmailed;
            ItemTitle = itemTitle;
            }
        }
    #endregion
    }
