/*
 * Holds optional filters for an email search, each left null until set. The With methods assign
 * one filter and return the same instance so calls can be chained. CriteriaExist reports whether
 * any filter has been set.
 */
using Garrora.Data;
using Microsoft.Graph;
using System;

namespace Garrora.MSGraph
{
    public class MSGraphEmailCriteria
    {
        public TContact ContactFrom { get; set; }
        public TContact ContactTo { get; set; }
        public string EmailAddressFrom { get; set; }
        public string EmailAddressTo { get; set; }
        public string DomainFrom { get; set; }
        public string DomainTo { get; set; }
        public string DomainFromOrTo { get; set; }
        public string SearchText { get; set; }
        public string MailFolderDisplayName { get; set; }
        /// <summary>
        /// Distinct from MailFolderDisplayName: this holds a Graph folder object, while that holds
        /// a name string; either, both or neither may be set.
        /// </summary>
        public MailFolder MailFolder { get; set; }
        /// <summary>
        /// Nullable so an unset bound can be told apart from a real date; the With methods take a
        /// non-null DateTime.
        /// </summary>
        public DateTime? DateSentFrom { get; set; }
        public DateTime? DateSentTo { get; set; }


        public MSGraphEmailCriteria()
        {
        }

        /// <summary>
        /// Checks only for null, so an empty string such as WithSearchText("") still counts as a
        /// criterion and makes this return true.
        /// </summary>
        public bool CriteriaExist()
        {
            return (ContactFrom != null || ContactTo != null || EmailAddressFrom != null || EmailAddressTo != null || DomainFrom != null || DomainTo != null || DomainFromOrTo != null || SearchText != null || MailFolderDisplayName != null || MailFolder != null || DateSentFrom != null || DateSentTo != null);
        }

        /// <summary>
        /// Each With method returns this, not a copy, so a chain like
        /// WithDomainFrom(d).WithSearchText(s) mutates one shared object.
        /// </summary>
        public MSGraphEmailCriteria WithContactFrom(TContact contact)
        {
            ContactFrom = contact;
            return this;
        }

        public MSGraphEmailCriteria WithContactTo(TContact contact)
        {
            ContactTo = contact;
            return this;
        }

        public MSGraphEmailCriteria WithEmailAddressFrom(string emailAddress)
        {
            EmailAddressFrom = emailAddress;
            return this;
        }

        public MSGraphEmailCriteria WithEmailAddressTo(string emailAddress)
        {
            EmailAddressTo = emailAddress;
            return this;
        }

        public MSGraphEmailCriteria WithDomainFrom(string domain)
        {
            DomainFrom = domain;
            return this;
        }

        public MSGraphEmailCriteria WithDomainTo(string domain)
        {
            DomainTo = domain;
            return this;
        }

        public MSGraphEmailCriteria WithDomainFromOrTo(string domain)
        {
            DomainFromOrTo = domain;
            return this;
        }

        public MSGraphEmailCriteria WithSearchText(string search)
        {
            SearchText = search;
            return this;
        }

        public MSGraphEmailCriteria WithMailFolderDisplayName(string folder)
        {
            MailFolderDisplayName = folder;
            return this;
        }

        public MSGraphEmailCriteria WithMailFolder(MailFolder folder)
        {
            MailFolder = folder;
            return this;
        }

        /// <summary>
        /// Passing a DateTime wraps it in the nullable property, so after this call CriteriaExist
        /// is always true.
        /// </summary>
        public MSGraphEmailCriteria WithDateSentFrom(DateTime from)
        {
            DateSentFrom = from;
            return this;
        }

        public MSGraphEmailCriteria WithDateSentTo(DateTime to)
        {
            DateSentTo = to;
            return this;
        }

    }
}
