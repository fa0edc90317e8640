/*
 * Holds an ID paired with a description; ToString returns only the description, so formatting an
 * instance as text shows the description, not the ID.
 */
namespace Garrora.CertificateBuilder.Core
{
    public class CategoryContainer
    {
        public string ID
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public CategoryContainer(string id, string descrption)
        {
            ID = id;
            Description = descrption;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
