/*
 * Holds the plain records a CSV import passes around: a warning tied to an imported object and its
 * source line, a set of import choices, and a wrapper pairing a company with a status string. Each
 * class only stores values; the warning and options types fix theirs at construction through
 * private setters.
 */
using Garrora.Data;

namespace Garrora.CSV
{
    public class ImportWarning
    {
        public enum eImportWarningLevel
        {
            Normal,
            High
        }

        public TBase ImportObject { get; private set; }

        public int LineNumber { get; private set; }
        public string Warning { get; private set; }
        public string ActionTaken { get; private set; }

        public eImportWarningLevel Level { get; private set; }

        /// <summary>
        /// Defaults the level to Normal; both constructors route through Init so the assignments
        /// live in one place.
        /// </summary>
        public ImportWarning(TBase importObject, string warning, int lineNumber, string actionTaken)
        {
            Init(importObject, warning, lineNumber, actionTaken, eImportWarningLevel.Normal);
        }

        public ImportWarning(TBase importObject, string warning, int lineNumber, string actionTaken, eImportWarningLevel level)
        {
            Init(importObject, warning, lineNumber, actionTaken, level);
        }

        private void Init(TBase importObject, string warning, int lineNumber, string actionTaken, eImportWarningLevel level)
        {
            ImportObject = importObject;
            Warning = warning;
            LineNumber = lineNumber;
            ActionTaken = actionTaken;
            Level = level;
        }


    }

    public class ImportOptions
    {
        public bool ImportDuplicates { get; private set; }
        public string DuplicateField { get; private set; }
        public bool CreateCompany { get; private set; }
        public string LinkBy { get; private set; }

        public bool UpdateDuplicates { get; private set; }

        /// <summary>
        /// The parameter order differs from the property order: updateDuplicates comes second, so
        /// positional callers must match this signature.
        /// </summary>
        public ImportOptions(bool importDuplicates, bool updateDuplicates, string duplicateField, bool createCompany, string linkBy)
        {
            ImportDuplicates = importDuplicates;
            UpdateDuplicates = updateDuplicates;
            DuplicateField = duplicateField;
            CreateCompany = createCompany;
            LinkBy = linkBy;
        }
    }

    public class TCompanyImportContainer
    {
        public TCompanyImportContainer(TCompany company)
        {
            this.company = company;
        }

        public TCompany company { get; private set; }
        /// <summary>
        /// Status is the container's only publicly settable member and can change after
        /// construction.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Returns an empty string rather than throwing when no company is held, so a container
        /// built with null yields "".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (company == null) { return ""; }
                return company.DisplayName;
            }
        }
    }
}
