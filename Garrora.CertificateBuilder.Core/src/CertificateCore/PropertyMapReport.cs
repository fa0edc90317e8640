/*
 * Base for reports built from a property tree: the root is kept at construction, Process builds
 * the result, and GetReport returns it.
 */
namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// Abstract dervied report class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class PropertyMapReport<T>
    {
        protected GarroraProperty root;

        public PropertyMapReport(GarroraProperty rootProperty)
        {
            this.root = rootProperty;
        }

        public abstract T GetReport();
        public abstract void Process();
    }
}
