/*
 * Describes one action offered for a property: its title, the root property and value it acts on,
 * what kind of action it is, and whether the user must confirm before it runs.
 */
namespace Garrora.CertificateBuilder.Core
{
    public class PropertyActionMenuItem
    {
        public string RootProperty
        {
            get;
            set;
        }
        public string ActionValue
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public ePropertyActionType ActionType
        {
            get;
            set;
        }

        public bool RequestUserConfirmation
        {
            get;
            set;
        }

        public enum ePropertyActionType
        {
            PopulateFields,
            GeneratePDF,
            ShowMaxZs,
            ApplyDefinition,
        }
    }
}
