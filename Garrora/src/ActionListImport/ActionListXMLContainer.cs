/*
 * Holds an action list in a serializable shape: an ID, short code and description, plus a list of
 * items and a list of links. Every member is a plain field-backed property with no checks, so
 * whatever is assigned is stored and read back as is. Links are flat records that tie an action
 * list to one of its items through ActionListID and ActionListItemID, and they carry a ParentID,
 * an Order, a LinkType string and optional question text.
 */
using System;
using System.Collections.Generic;

namespace Garrora.ActionListImport
{
    [Serializable()]
    public class ActionListXMLContainer
    {
        private int id;
        private string shortCode;
        private string description;
        /// <summary>
        /// No initializer, so Links and Items stay null until a caller or a deserializer assigns
        /// them, and readers must allow for that.
        /// </summary>
        private System.Collections.Generic.List<ActionListXMLContainer.ActionListItemLinkXMLContainer> links;
        private System.Collections.Generic.List<ActionListXMLContainer.ActionListItemXMLContainer> items;

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string ShortCode
        {
            get
            {
                return shortCode;
            }
            set
            {
                shortCode = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole list reference rather than copying entries into an
        /// existing list.
        /// </summary>
        public System.Collections.Generic.List<ActionListXMLContainer.ActionListItemLinkXMLContainer> Links
        {
            get
            {
                return links;
            }
            set
            {
                links = value;
            }
        }

        public System.Collections.Generic.List<ActionListXMLContainer.ActionListItemXMLContainer> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        /// <summary>
        /// One link row: which list and which item it joins, its position among siblings, and the
        /// ID of a parent link.
        /// </summary>
        public class ActionListItemLinkXMLContainer
        {
            private int id;
            private int actionListID;
            private int actionListItemID;
            /// <summary>
            /// Position value kept as given; nothing here sorts by it or checks it for uniqueness.
            /// </summary>
            private int order;
            /// <summary>
            /// Stored as a plain int with no nullable form, so a link with no parent has to use
            /// some int value agreed with whatever reads the container.
            /// </summary>
            private int parentID;
            /// <summary>
            /// Free-text kind of link; no values are enforced here.
            /// </summary>
            private string linkType;
            private string questionText;

            public int ID
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            public int ActionListID
            {
                get
                {
                    return actionListID;
                }
                set
                {
                    actionListID = value;
                }
            }

            public int ActionListItemID
            {
                get
                {
                    return actionListItemID;
                }
                set
                {
                    actionListItemID = value;
                }
            }

            public int Order
            {
                get
                {
                    return order;
                }
                set
                {
                    order = value;
                }
            }

            public int ParentID
            {
                get
                {
                    return parentID;
                }
                set
                {
                    parentID = value;
                }
            }

            public string LinkType
            {
                get
                {
                    return linkType;
                }
                set
                {
                    linkType = value;
                }
            }

            public string QuestionText
            {
                get
                {
                    return questionText;
                }
                set
                {
                    questionText = value;
                }
            }
        }

        /// <summary>
        /// One item of the list, only an ID and a description; links point at it by
        /// ActionListItemID.
        /// </summary>
        public class ActionListItemXMLContainer
        {
            private int id;
            private string description;

            public int ID
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                }
            }
        }
    }
}
